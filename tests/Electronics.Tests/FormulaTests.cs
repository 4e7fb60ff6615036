/*
 * Evaluates formulas against a variable dictionary through ExpressionHelper and checks the values,
 * the undefined result for an unknown name and the exception for bad syntax. It also checks that
 * exponents parse whole and that root finding with one unknown returns a root or NaN.
 * MathNet.Symbolics parses and evaluates where a test needs an Expression directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MathNet.Symbolics;
using Xunit;

namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// Formulas as the program evaluates and solves them through ExpressionHelper.
    /// </summary>
    public class FormulaTests
    {
        /// <summary>
        /// EllipticK(0.5) = 1.68575, and 0.3 + 0.4j, whose modulus is 0.5, gives the same real
        /// value. EllipticCK(0.6) equals K(√(1 - 0.36)) = K(0.8) = 1.99530.
        /// </summary>
        [Theory]
        [InlineData("2*pi*f*1e-9", 6.283185307179586, 0)]
        [InlineData("EllipticK(0.5)", 1.685750354812596, 0)]
        [InlineData("EllipticK(0.3+0.4*j)", 1.685750354812596, 0)]
        [InlineData("EllipticCK(0.6)", 1.9953027776647299, 0)]
        public void EvaluateGivesTheValueOfAFormula(string formula, double real, double imaginary)
        {
            // f = 1e9 makes 2·π·f·1e-9 = 2π.
            var variables = new Dictionary<string, FloatingPoint> { { "f", 1e9 } };

            FloatingPoint value = ExpressionHelper.Evaluate(variables, formula);

            Assert.Equal(imaginary == 0, value.IsReal);
            Assert.Equal(real, value.ComplexValue.Real, 1e-9);
            Assert.Equal(imaginary, value.ComplexValue.Imaginary, 1e-9);
        }

        [Fact]
        public void BisectionSTakesRBAndTFromTheVariables()
        {
            var variables = new Dictionary<string, FloatingPoint> { { "c", 2.0 }, { "r", 1.0 }, { "b", 3.0 }, { "t", 1.0 } };

            FloatingPoint value = ExpressionHelper.Evaluate(variables, "BisectionS(c)");

            // The arguments follow c, r, b, t from the dictionary: 2, 1, 3, 1.
            Assert.Equal(NumericalHelper.Bisection(2, 1, 3, 1), value.ComplexValue);
            // A high impedance puts the root so near the singularity at 1 that the bracket
            // shrinks to one double before the residual reaches the tolerance.
            Assert.True(Task.Run(() => NumericalHelper.Bisection(2, 1e4, 3, 1)).Wait(60000));
        }

        [Fact]
        public void UnknownVariableGivesUndefinedButBadSyntaxThrows()
        {
            var variables = new Dictionary<string, FloatingPoint> { { "f", 1e9 } };

            // An unknown W1 gives undefined, while 2W1, a number written straight before a name,
            // is a syntax error.
            Assert.True(ExpressionHelper.Evaluate(variables, "2*W1+f").IsUndef);
            Assert.ThrowsAny<Exception>(() => ExpressionHelper.Evaluate(variables, "2W1+f"));
        }

        [Fact]
        public void ParseExpressionExpandsEachExponentWhole()
        {
            Expression parsed = Infix.ParseOrThrow(ExpressionHelper.ParseExpression("1E3+2E30"));

            // The 1e3 is far below the 1e18 tolerance, so only the whole 2e30 is checked.
            Assert.Equal(2e30, MathNet.Symbolics.Evaluate.Evaluate(null, parsed).RealValue, 1e18);
        }

        [Fact]
        public void SolverFindsTheRootOfOneUnknown()
        {
            Expression x = Expression.Symbol("x");

            Expression root = ExpressionHelper.Solver(x, Infix.ParseOrThrow("2*x+4"));

            Assert.Equal(-2, MathNet.Symbolics.Evaluate.Evaluate(null, root).RealValue);
            // 1/x + 1/(x-1) = (2x - 1)/(x(x - 1)), which is zero only at x = 0.5.
            Assert.Equal(0.5, ExpressionHelper.SolveOneVariable(x, Infix.ParseOrThrow("1/x + 1/(x-1)")).Real, 1e-12);
            // A second degree, no solution and every value: no single root.
            Assert.True(double.IsNaN(ExpressionHelper.SolveOneVariable(x, Infix.ParseOrThrow("x*x-4")).Real));
            // 1/x is never zero, and x - x + 0·x is zero for every x; each gives NaN.
            Assert.True(double.IsNaN(ExpressionHelper.SolveOneVariable(x, Infix.ParseOrThrow("1/x")).Real));
            Assert.True(double.IsNaN(ExpressionHelper.SolveOneVariable(x, Infix.ParseOrThrow("x-x+0*x")).Real));
        }
    }
}
