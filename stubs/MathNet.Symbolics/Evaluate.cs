// Stand-in for the MathNet.Symbolics library, which the package registry here does not serve:
// numeric evaluation of an expression, written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace MathNet.Symbolics
{
    /// <summary>
    /// Holds the static Evaluate method, so that callers can write Evaluate.Evaluate(...): a
    /// class may not have a member of its own name.
    /// </summary>
    public abstract class EvaluationBase
    {
        private static readonly Dictionary<string, Func<double, double>> RealFunctions = new Dictionary<string, Func<double, double>>
        {
            { "ln", Math.Log }, { "log", Math.Log10 }, { "exp", Math.Exp },
            { "sin", Math.Sin }, { "cos", Math.Cos }, { "tan", Math.Tan }
        };

        private static readonly Dictionary<string, Func<Complex, Complex>> ComplexFunctions = new Dictionary<string, Func<Complex, Complex>>
        {
            { "ln", Complex.Log }, { "log", Complex.Log10 }, { "exp", Complex.Exp },
            { "sin", Complex.Sin }, { "cos", Complex.Cos }, { "tan", Complex.Tan }
        };

        private static readonly Dictionary<string, FloatingPoint> Constants = new Dictionary<string, FloatingPoint>
        {
            { "pi", Math.PI }, { "e", Math.E }, { "j", Complex.ImaginaryOne }, { "Infinity", FloatingPoint.PosInf },
            { "ComplexInfinity", FloatingPoint.ComplexInf }, { "Undefined", FloatingPoint.Undef }
        };

        internal static bool IsFunction(string name)
        {
            return RealFunctions.ContainsKey(name);
        }

        /// <summary>
        /// Evaluates with the identifiers bound in symbols, which may be null when there are none.
        /// Real inputs stay real; j makes results complex; an unbound identifier throws.
        /// </summary>
        public static FloatingPoint Evaluate(IDictionary<string, FloatingPoint> symbols, Expression e)
        {
            switch (e.Kind)
            {
                case ExpressionKind.Number:
                    return ((FloatingPoint)e.Value).Normalize();
                case ExpressionKind.Identifier:
                    if (symbols == null || !symbols.TryGetValue(e.Name, out FloatingPoint value))
                        throw new KeyNotFoundException("Unknown variable " + e.Name + ".");
                    return value.Normalize();
                case ExpressionKind.Constant:
                    return Constants[e.Name];
                case ExpressionKind.Sum:
                    return e.Args.Select(term => Evaluate(symbols, term)).Aggregate((a, b) => Combine(a, b, (x, y) => x + y, (x, y) => x + y));
                case ExpressionKind.Function:
                    return Apply(e.Name, Evaluate(symbols, e.Args[0]));
                case ExpressionKind.Power:
                    if (!e.IsReciprocal)
                        return Power(Evaluate(symbols, e.Args[0]), Evaluate(symbols, e.Args[1]));
                    break;
            }
            // A product divides once by its denominator, so 1/f at f = 0 is +infinity.
            FloatingPoint numerator = 1.0, denominator = 1.0;
            foreach (Expression factor in e.Factors)
            {
                if (factor.IsReciprocal)
                    denominator = Multiply(denominator, Evaluate(symbols, Expression.Pow(factor.Args[0], -factor.Args[1])));
                else
                    numerator = Multiply(numerator, Evaluate(symbols, factor));
            }
            return Combine(numerator, denominator, (x, y) => x / y, (x, y) => x / y);
        }

        private static FloatingPoint Multiply(FloatingPoint a, FloatingPoint b)
        {
            return Combine(a, b, (x, y) => x * y, (x, y) => x * y);
        }

        /// <summary>
        /// Applies the real operation when both sides are real (infinities included), otherwise
        /// the complex one.
        /// </summary>
        private static FloatingPoint Combine(FloatingPoint a, FloatingPoint b, Func<double, double, double> real, Func<Complex, Complex, Complex> complex)
        {
            if (a.IsUndef || b.IsUndef)
                return FloatingPoint.Undef;
            if (a.IsRealLike && b.IsRealLike)
                return ((FloatingPoint)real(a.Value.Real, b.Value.Real)).Normalize();
            return ((FloatingPoint)complex(a.Value, b.Value)).Normalize();
        }

        private static FloatingPoint Power(FloatingPoint a, FloatingPoint b)
        {
            double x = a.Value.Real, y = b.Value.Real;
            bool integer = b.IsRealLike && y == Math.Floor(y);
            if (a.IsRealLike && b.IsRealLike && x < 0 && !integer)
            {
                // The principal value of a negative base, so sqrt(-4) is exactly 2j.
                double magnitude = Math.Pow(-x, y);
                return ((FloatingPoint)new Complex(magnitude * double.CosPi(y), magnitude * double.SinPi(y))).Normalize();
            }
            if (!a.IsRealLike && integer && Math.Abs(y) <= 64)
            {
                // Repeated multiplication keeps j^2 exactly -1.
                Complex result = Complex.One;
                for (int i = 0; i < Math.Abs(y); i++)
                    result *= a.Value;
                return ((FloatingPoint)(y < 0 ? 1 / result : result)).Normalize();
            }
            return Combine(a, b, Math.Pow, Complex.Pow);
        }

        private static FloatingPoint Apply(string name, FloatingPoint arg)
        {
            if (arg.IsUndef)
                return FloatingPoint.Undef;
            if (arg.IsRealLike)
                return ((FloatingPoint)RealFunctions[name](arg.Value.Real)).Normalize();
            return ((FloatingPoint)ComplexFunctions[name](arg.Value)).Normalize();
        }
    }

    /// <summary>
    /// Numeric evaluation, called as Evaluate.Evaluate(symbols, expression).
    /// </summary>
    public sealed class Evaluate : EvaluationBase
    {
        private Evaluate()
        {
        }
    }
}
