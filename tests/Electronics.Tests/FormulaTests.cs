using System;
using System.Collections.Generic;
using MathNet.Symbolics;
using Xunit;

namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// Formulas as the program evaluates and solves them through ExpressionHelper.
    /// </summary>
    public class FormulaTests
    {
        [Theory]
        [InlineData("2*pi*f*1e-9", 6.283185307179586, 0)]
        [InlineData("EllipticK(0.5)", 1.685750354812596, 0)]
        [InlineData("EllipticK(0.3+0.4*j)", 1.685750354812596, 0)]
        [InlineData("EllipticCK(0.6)", 1.9953027776647299, 0)]
        public void EvaluateGivesTheValueOfAFormula(string formula, double real, double imaginary)
        {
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

            Assert.Equal(NumericalHelper.Bisection(2, 1, 3, 1), value.ComplexValue);
        }

        [Fact]
        public void UnknownVariableGivesZeroButBadSyntaxThrows()
        {
            var variables = new Dictionary<string, FloatingPoint> { { "f", 1e9 } };

            Assert.Equal(0, ExpressionHelper.Evaluate(variables, "2*W1+f").RealValue);
            Assert.ThrowsAny<Exception>(() => ExpressionHelper.Evaluate(variables, "2W1+f"));
        }

        [Fact]
        public void SolverFindsTheRootOfOneUnknown()
        {
            Expression x = Expression.Symbol("x");

            Expression root = ExpressionHelper.Solver(x, Infix.ParseOrThrow("2*x+4"));

            Assert.Equal(-2, MathNet.Symbolics.Evaluate.Evaluate(null, root).RealValue);
            Assert.Equal(0.5, ExpressionHelper.SolveOneVariable(x, Infix.ParseOrThrow("1/x + 1/(x-1)")).Real, 1e-12);
        }
    }
}
