// Stand-in for the MathNet.Symbolics library, which the package registry here does not serve:
// structure queries and the little algebra the solver needs, written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MathNet.Symbolics
{
    /// <summary>
    /// An identifier found in an expression; Item is its name.
    /// </summary>
    public sealed class Symbol
    {
        internal Symbol(string item)
        {
            this.Item = item;
        }

        public string Item { get; }
    }

    public static class Structure
    {
        /// <summary>
        /// The distinct identifiers in x. The constants pi, e and j are not identifiers.
        /// </summary>
        public static IEnumerable<Symbol> CollectIdentifierSymbols(Expression x)
        {
            return Identifiers(x).Distinct().Select(name => new Symbol(name)).ToList();
        }

        private static IEnumerable<string> Identifiers(Expression x)
        {
            return x.Kind == ExpressionKind.Identifier ? new[] { x.Name } : x.Args.SelectMany(Identifiers);
        }

        internal static bool DependsOn(Expression x, Expression symbol)
        {
            return x.Equals(symbol) || x.Args.Any(arg => DependsOn(arg, symbol));
        }
    }

    public static class Algebraic
    {
        /// <summary>
        /// Splits the factors of x into those free of symbol and those that depend on it.
        /// </summary>
        public static Tuple<Expression, Expression> SeparateFactors(Expression symbol, Expression x)
        {
            ILookup<bool, Expression> parts = x.Factors.ToLookup(factor => Structure.DependsOn(factor, symbol));
            return Tuple.Create(parts[false].Aggregate(Expression.One, Expression.Multiply), parts[true].Aggregate(Expression.One, Expression.Multiply));
        }

        /// <summary>
        /// Multiplies out products of sums and positive integer powers of sums, recursively.
        /// </summary>
        public static Expression Expand(Expression x)
        {
            switch (x.Kind)
            {
                case ExpressionKind.Sum:
                    return x.Args.Select(Expand).Aggregate(Expression.Add);
                case ExpressionKind.Product:
                    return x.Args.Select(Expand).Aggregate(Distribute);
                case ExpressionKind.Power:
                    Expression power = Expand(x.Args[0]);
                    if (power.Kind == ExpressionKind.Sum && x.Args[1].IsInteger && x.Args[1].Value > 0)
                        return Enumerable.Repeat(power, (int)x.Args[1].Value).Aggregate(Distribute);
                    return Expression.Pow(power, x.Args[1]);
                default:
                    return x;
            }
        }

        private static Expression Distribute(Expression a, Expression b)
        {
            return a.Terms.SelectMany(s => b.Terms.Select(t => s * t)).Aggregate(Expression.Add);
        }
    }

    public static class Rational
    {
        /// <summary>
        /// The product of the factors of x that have no negative numeric exponent.
        /// </summary>
        public static Expression Numerator(Expression x)
        {
            return x.Factors.Where(factor => !factor.IsReciprocal).Aggregate(Expression.One, Expression.Multiply);
        }

        /// <summary>
        /// Brings x to one fraction N/D over a common denominator, with N and D expanded.
        /// </summary>
        public static Expression Simplify(Expression symbol, Expression x)
        {
            Tuple<Expression, Expression> fraction = Fraction(x);
            return Algebraic.Expand(fraction.Item1) / Algebraic.Expand(fraction.Item2);
        }

        private static Tuple<Expression, Expression> Fraction(Expression x)
        {
            switch (x.Kind)
            {
                case ExpressionKind.Sum:
                    return x.Args.Select(Fraction).Aggregate((a, b) => Tuple.Create(a.Item1 * b.Item2 + b.Item1 * a.Item2, a.Item2 * b.Item2));
                case ExpressionKind.Product:
                    return x.Args.Select(Fraction).Aggregate((a, b) => Tuple.Create(a.Item1 * b.Item1, a.Item2 * b.Item2));
                case ExpressionKind.Power when x.Args[1].IsInteger:
                    Tuple<Expression, Expression> inner = Fraction(x.Args[0]);
                    Expression k = Expression.Number(Math.Abs(x.Args[1].Value), false);
                    return x.Args[1].Value > 0 ? Tuple.Create(Expression.Pow(inner.Item1, k), Expression.Pow(inner.Item2, k)) : Tuple.Create(Expression.Pow(inner.Item2, k), Expression.Pow(inner.Item1, k));
                default:
                    return Tuple.Create(x, Expression.One);
            }
        }
    }

    public static class Polynomial
    {
        /// <summary>
        /// True when every term of x is c*symbol^k with c free of symbol and k a whole number.
        /// </summary>
        public static bool IsPolynomial(Expression symbol, Expression x)
        {
            return x.Terms.All(term => Degree(symbol, term) >= 0);
        }

        /// <summary>
        /// The coefficients by ascending power of symbol; missing powers are zero.
        /// </summary>
        public static Expression[] Coefficients(Expression symbol, Expression x)
        {
            var coefficients = new List<Expression>();
            foreach (Expression term in x.Terms)
            {
                int degree = Degree(symbol, term);
                if (degree < 0)
                    throw new ArgumentException("Not a polynomial in " + Infix.Format(symbol) + ": " + Infix.Format(x));
                while (coefficients.Count <= degree)
                    coefficients.Add(Expression.Zero);
                coefficients[degree] = coefficients[degree] + Algebraic.SeparateFactors(symbol, term).Item1;
            }
            return coefficients.ToArray();
        }

        /// <summary>
        /// The power k of symbol in a term c*symbol^k, or -1 when the term has another form.
        /// </summary>
        private static int Degree(Expression symbol, Expression term)
        {
            int degree = 0;
            foreach (Expression factor in term.Factors)
            {
                if (factor.Equals(symbol))
                    degree++;
                else if (factor.Kind == ExpressionKind.Power && factor.Args[0].Equals(symbol) && factor.Args[1].IsInteger && factor.Args[1].Value > 0)
                    degree += (int)factor.Args[1].Value;
                else if (Structure.DependsOn(factor, symbol))
                    return -1;
            }
            return degree;
        }
    }
}
