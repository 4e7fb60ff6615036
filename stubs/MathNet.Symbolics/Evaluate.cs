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
            { "abs", Math.Abs }, { "ln", Math.Log }, { "log", Math.Log10 }, { "exp", Math.Exp },
            { "sin", Math.Sin }, { "cos", Math.Cos }, { "tan", Math.Tan },
            { "sinh", Math.Sinh }, { "cosh", Math.Cosh }, { "tanh", Math.Tanh },
            { "asin", Math.Asin }, { "acos", Math.Acos }, { "atan", Math.Atan },
            { "asinh", Math.Asinh }, { "acosh", Math.Acosh }, { "atanh", Math.Atanh }
        };

        private static readonly Dictionary<string, Func<Complex, Complex>> ComplexFunctions = new Dictionary<string, Func<Complex, Complex>>
        {
            { "abs", z => Complex.Abs(z) }, { "ln", Complex.Log }, { "log", Complex.Log10 }, { "exp", Complex.Exp },
            { "sin", Complex.Sin }, { "cos", Complex.Cos }, { "tan", Complex.Tan },
            { "sinh", Complex.Sinh }, { "cosh", Complex.Cosh }, { "tanh", Complex.Tanh },
            { "asin", Complex.Asin }, { "acos", Complex.Acos }, { "atan", Complex.Atan },
            { "asinh", z => Complex.Log(z + Complex.Sqrt(z * z + 1)) },
            { "acosh", z => Complex.Log(z + Complex.Sqrt(z + 1) * Complex.Sqrt(z - 1)) },
            { "atanh", z => (Complex.Log(1 + z) - Complex.Log(1 - z)) / 2 }
        };

        private static readonly Dictionary<string, FloatingPoint> Constants = new Dictionary<string, FloatingPoint>
        {
            { "pi", Math.PI }, { "e", Math.E }, { "j", Complex.ImaginaryOne }, { "Infinity", FloatingPoint.PosInf },
            { "ComplexInfinity", FloatingPoint.ComplexInf }, { "Undefined", FloatingPoint.Undef }
        };

        static EvaluationBase()
        {
            // The reciprocal functions: cot(x) is 1/tan(x) and acot(x) is atan(1/x).
            foreach (string pair in new[] { "cot tan", "sec cos", "csc sin", "coth tanh", "sech cosh", "csch sinh" })
            {
                string[] names = pair.Split(' ');
                Func<double, double> real = RealFunctions[names[1]], realInverse = RealFunctions["a" + names[1]];
                Func<Complex, Complex> complex = ComplexFunctions[names[1]], complexInverse = ComplexFunctions["a" + names[1]];
                RealFunctions[names[0]] = x => 1 / real(x);
                RealFunctions["a" + names[0]] = x => realInverse(1 / x);
                ComplexFunctions[names[0]] = z => 1 / complex(z);
                ComplexFunctions["a" + names[0]] = z => complexInverse(1 / z);
            }
        }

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
                    return Apply(e.Name, e.Args.Select(arg => Evaluate(symbols, arg)).ToArray());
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

        private static FloatingPoint Apply(string name, FloatingPoint[] args)
        {
            if (args.Any(arg => arg.IsUndef))
                return FloatingPoint.Undef;
            if (args.Length == 2 && name == "log")
            {
                // log(b, x) is the logarithm of x to base b.
                return Combine(Apply("ln", new[] { args[1] }), Apply("ln", new[] { args[0] }), (x, y) => x / y, (x, y) => x / y);
            }
            if (args.Length == 2)
                return args.All(arg => arg.IsRealLike) ? Math.Atan2(args[0].Value.Real, args[1].Value.Real) : FloatingPoint.Undef;
            if (args[0].IsRealLike)
                return ((FloatingPoint)RealFunctions[name](args[0].Value.Real)).Normalize();
            return ((FloatingPoint)ComplexFunctions[name](args[0].Value)).Normalize();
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
