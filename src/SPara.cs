/*
 * Turns a grid of formula strings into a complex-valued matrix. Each cell is parsed with
 * MathNet.Symbolics, evaluated against a variable table and stored at the same row and column. The
 * table is either ExpressionHelper's built-in one or a dictionary the caller supplies, and a third
 * constructor wraps an existing matrix directly. GetYMatrix passes the whole object, together with
 * z, to CircuitManager.
 */
namespace Peltania.Electronics
{
    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Symbolics;
    using System.Collections.Generic;
    using System.Numerics;

    public class SPara
    {
        /// <summary>
        /// The source formulas as passed in; the constructor that wraps a ready matrix leaves this
        /// null.
        /// </summary>
        private string[][] sPara;
        public Matrix<Complex> Matrix { get; set; }

        /// <summary>
        /// Reads the count from Matrix rather than sPara, so it also works for an object built from
        /// a ready matrix.
        /// </summary>
        public int GetSize()
        {
            return Matrix.RowCount;
        }

        public SPara(string[][] sPara)
        {
            this.sPara = sPara;

            int rows = StringMatrix.GetRowCount(sPara);
            int cols = StringMatrix.GetColumnCount(sPara);
            Matrix = Matrix<Complex>.Build.Dense(cols, rows);

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    // Each cell is evaluated on its own, and a malformed formula throws from
                    // ParseOrThrow part way through the fill.
                    this.Matrix[i, j] = this.EvaluateExpression(sPara[i][j]);
                }
            }
        }

        public SPara(string[][] sPara, Dictionary<string, FloatingPoint> variables)
        {
            this.sPara = sPara;

            int rows = StringMatrix.GetRowCount(sPara);
            int cols = StringMatrix.GetColumnCount(sPara);
            Matrix = Matrix<Complex>.Build.Dense(cols, rows);

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    this.Matrix[i, j] = this.EvaluateExpression(sPara[i][j], variables);
                }
            }
        }

        public SPara(Matrix<Complex> matrix)
        {
            this.Matrix = matrix;
        }

        /// <summary>
        /// Undefined and positive-infinite results both become zero. Negative infinity becomes a
        /// complex value whose real part is negative infinity, and any other result is returned as
        /// its complex value. The built-in table is fetched again on every call.
        /// </summary>
        private Complex EvaluateExpression(string formula)
        {
            Dictionary<string, FloatingPoint> variables = ExpressionHelper.GetBuildInVariables();
            Expression expression = Infix.ParseOrThrow(formula);
            FloatingPoint value = MathNet.Symbolics.Evaluate.Evaluate(variables, expression);

            if (value.IsUndef)
            {
                return Complex.Zero;
            }
            if (value.IsPosInf)
            {
                return Complex.Zero;
            }
            if (value.IsNegInf)
            {
                return new Complex(double.NegativeInfinity, 0);
            }
            return value.ComplexValue;
        }

        /// <summary>
        /// Maps undefined and infinite results the same way as the overload above, but evaluates
        /// against the caller's dictionary instead of the built-in table.
        /// </summary>
        private Complex EvaluateExpression(string formula, Dictionary<string, FloatingPoint> variables)
        {
            Expression expression = Infix.ParseOrThrow(formula);
            FloatingPoint value = MathNet.Symbolics.Evaluate.Evaluate(variables, expression);

            if (value.IsUndef)
            {
                return Complex.Zero;
            }
            if (value.IsPosInf)
            {
                return Complex.Zero;
            }
            if (value.IsNegInf)
            {
                return new Complex(double.NegativeInfinity, 0);
            }
            return value.ComplexValue;
        }

        public Matrix<Complex> GetYMatrix(double z)
        {
            return CircuitManager.ConvertToYMatrixApproximate(this, z);
        }
    }
}
