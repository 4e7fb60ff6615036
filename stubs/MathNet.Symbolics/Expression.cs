// Stand-in for the MathNet.Symbolics library, which the package registry here does not serve:
// the symbolic expression tree and its operators, written from the callers in src/.
using System.Collections.Generic;
using System.Linq;

namespace MathNet.Symbolics
{
    internal enum ExpressionKind
    {
        Number, Identifier, Constant, Sum, Product, Power, Function
    }

    /// <summary>
    /// An immutable expression tree. Sums and products are n-ary, a-b is a+(-1)*b and a/b is
    /// a*b^(-1); numbers are folded and the identities 0*x, 1*x, x+0, x^1 and x^0 applied.
    /// </summary>
    public class Expression
    {
        public static readonly Expression Zero = Number(0, false);
        public static readonly Expression One = Number(1, false);
        public static readonly Expression Undefined = new Expression(ExpressionKind.Constant, 0, false, "Undefined");

        internal readonly ExpressionKind Kind;
        internal readonly double Value;
        internal readonly bool Approximate;
        internal readonly string Name;
        internal readonly Expression[] Args;

        internal Expression(ExpressionKind kind, double value, bool approximate, string name, params Expression[] args)
        {
            this.Kind = kind;
            this.Value = value;
            this.Approximate = approximate;
            this.Name = name;
            this.Args = args;
        }

        /// <summary>
        /// True for an exact number, such as 15.
        /// </summary>
        public bool IsNumber => this.Kind == ExpressionKind.Number && !this.Approximate;

        /// <summary>
        /// True for a decimal number, such as 1.5 or 1E-05.
        /// </summary>
        public bool IsApproximation => this.Kind == ExpressionKind.Number && this.Approximate;

        internal bool IsInteger => this.Kind == ExpressionKind.Number && this.Value == System.Math.Floor(this.Value);
        internal IEnumerable<Expression> Terms => this.Kind == ExpressionKind.Sum ? this.Args : new[] { this };
        internal IEnumerable<Expression> Factors => this.Kind == ExpressionKind.Product ? this.Args : new[] { this };

        /// <summary>
        /// A negative number, or a product led by one: a sum prints it after " - ".
        /// </summary>
        internal bool IsNegative => this.Factors.First().Kind == ExpressionKind.Number && this.Factors.First().Value < 0;

        /// <summary>
        /// A power with a negative numeric exponent: a denominator.
        /// </summary>
        internal bool IsReciprocal => this.Kind == ExpressionKind.Power && this.Args[1].Kind == ExpressionKind.Number && this.Args[1].Value < 0;

        /// <summary>
        /// An identifier whose name is kept verbatim, whatever text it holds.
        /// </summary>
        public static Expression Symbol(string name)
        {
            return new Expression(ExpressionKind.Identifier, 0, false, name);
        }

        internal static Expression Number(double value, bool approximate)
        {
            return new Expression(ExpressionKind.Number, value, approximate, null);
        }

        internal static Expression Add(Expression a, Expression b)
        {
            var terms = new List<Expression>();
            var constant = Number(0, false);
            foreach (Expression term in a.Terms.Concat(b.Terms))
            {
                if (term.Kind == ExpressionKind.Number)
                    constant = Number(constant.Value + term.Value, constant.Approximate || term.Approximate);
                else
                    terms.Add(term);
            }
            if (constant.Value != 0 || terms.Count == 0)
                terms.Add(constant);
            return terms.Count == 1 ? terms[0] : new Expression(ExpressionKind.Sum, 0, false, null, terms.ToArray());
        }

        internal static Expression Multiply(Expression a, Expression b)
        {
            var factors = new List<Expression>();
            var coefficient = Number(1, false);
            foreach (Expression factor in a.Factors.Concat(b.Factors))
            {
                // A number divides rather than multiplies by its reciprocal, so 1.5*10^-5 is
                // exactly 1.5E-05.
                Expression divisor = factor.IsReciprocal && factor.Args[0].Kind == ExpressionKind.Number ? Pow(factor.Args[0], -factor.Args[1]) : null;
                if (factor.Kind == ExpressionKind.Number)
                    coefficient = Number(coefficient.Value * factor.Value, coefficient.Approximate || factor.Approximate);
                else if (divisor != null && divisor.Kind == ExpressionKind.Number && divisor.Value != 0)
                    coefficient = Number(coefficient.Value / divisor.Value, coefficient.Approximate || divisor.Approximate);
                else
                    factors.Add(factor);
            }
            if (coefficient.Value == 0)
                return factors.Any(f => f.IsReciprocal && f.Args[0].Equals(Zero)) ? Undefined : coefficient;
            if (coefficient.Value != 1 || factors.Count == 0)
                factors.Insert(0, coefficient);
            return factors.Count == 1 ? factors[0] : new Expression(ExpressionKind.Product, 0, false, null, factors.ToArray());
        }

        internal static Expression Pow(Expression b, Expression exponent)
        {
            if (exponent.Kind == ExpressionKind.Number && (exponent.Value == 0 || exponent.Value == 1))
                return exponent.Value == 0 ? One : b;
            if (exponent.Kind == ExpressionKind.Number && exponent.Value > 0 && b.Kind == ExpressionKind.Number)
            {
                // Folded only to a finite real, so (-4)^0.5 stays a power.
                double value = System.Math.Pow(b.Value, exponent.Value);
                if (double.IsFinite(value))
                    return Number(value, b.Approximate || exponent.Approximate);
            }
            return new Expression(ExpressionKind.Power, 0, false, null, b, exponent);
        }

        public static Expression operator +(Expression a, Expression b) => Add(a, b);
        public static Expression operator -(Expression a, Expression b) => Add(a, -b);
        public static Expression operator *(Expression a, Expression b) => Multiply(a, b);

        public static Expression operator -(Expression a)
        {
            return a.Kind == ExpressionKind.Number ? Number(-a.Value, a.Approximate) : Multiply(Number(-1, false), a);
        }

        public static Expression operator /(Expression a, Expression b)
        {
            if (a.Kind == ExpressionKind.Number && b.Kind == ExpressionKind.Number && b.Value != 0)
                return Number(a.Value / b.Value, a.Approximate || b.Approximate);
            return Multiply(a, Pow(b, Number(-1, false)));
        }

        /// <summary>
        /// Structural equality: same kind, value, name and arguments in the same order.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Expression;
            return other != null && other.Kind == this.Kind && other.Value.Equals(this.Value) && other.Name == this.Name
                && other.Args.Length == this.Args.Length && other.Args.Zip(this.Args, (x, y) => x.Equals(y)).All(same => same);
        }

        public override int GetHashCode()
        {
            return this.Args.Aggregate(System.HashCode.Combine(this.Kind, this.Value, this.Name), System.HashCode.Combine);
        }
    }

    /// <summary>
    /// Operators under their F#-style lower-case names.
    /// </summary>
    public static class Operators
    {
        public static Expression negate(Expression x)
        {
            return -x;
        }
    }
}
