/*
 * Static numeric helpers for signal and circuit work: decibel and magnitude conversions,
 * significant-digit rounding, ternary and exponent text, complex hyperbolic functions, two-point
 * interpolation and group delay. A lazy recursive generator yields k-element combinations in input
 * order. Symbolic determinants of 2 by 2 up to 4 by 4 matrices are built with MathNet.Symbolics by
 * cofactor expansion, each size calling the next smaller one down to GetModulusExpression. LU
 * factors a square double matrix into L and a unit-diagonal U without swapping rows, and Inverse
 * solves against each unit vector with those factors. GenerateLatex writes a complex matrix as
 * LaTeX rows through PrintComplex, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Numerics;
using MathNet.Numerics.LinearAlgebra.Factorization;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Symbolics;
using MathNet.Numerics;

namespace Peltania.Electronics
{
    /// <summary>
    /// provides mathamatical utilities 
    /// </summary>
    public class MathUtil
    {
        /// <summary>
        /// Twenty times the base-10 log of the modulus, the amplitude-ratio decibel form: a modulus
        /// of 10 gives 20, and a modulus of 0 gives negative infinity.
        /// </summary>
        public static double ToScalar20LogGain(Complex complex)
        {
            return 20 * Math.Log10(Complex.Abs(complex));
        }

        #region combination gnerators
        /// <summary>
        /// Generates "items" tree of "count" depth via recursion
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items">items</param>
        /// <param name="count">count</param>
        /// <returns></returns>
        private static IEnumerable<IEnumerable<T>> GetCombinations<T>(IEnumerable<T> items, int count)
        {
            // i counts the items already visited, so the recursive call sees only the items after
            // the current one; this keeps each combination in input order and produces no repeats.
            int i = 0;
            foreach (var item in items)
            {
                // At depth 1 each remaining item is a combination on its own. A count of 0 or less
                // never reaches this branch and the recursion runs out of items, so the result is
                // empty; so is any count larger than the number of items.
                if (count == 1)
                {
                    yield return new T[] { item };
                }
                else
                {
                    // Nothing is buffered: each level enumerates items again through Skip, and
                    // results are produced only as the caller iterates.
                    foreach (var result in GetCombinations(items.Skip(i + 1), count - 1))
                    {
                        // Prefixes the current item to each shorter combination; for items 1,2,3,4
                        // and count 2 the order is {1,2},{1,3},{1,4},{2,3},{2,4},{3,4}.
                        yield return new T[] { item }.Concat(result);
                    }
                }
                ++i;
            }
        }

        /// <summary>
        /// Generates combination of (n "C" k)
        /// </summary>
        /// <param name="n"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        /// <remarks>
        /// Uses GetCombinations, which recurses k levels deep
        /// </remarks>
        public static IEnumerable<IEnumerable<int>> GenerateCombinations(int n, int k)
        {
            // Builds the values 1 to n, so combinations hold 1-based numbers; an n of 0 or less
            // leaves the source empty and nothing is yielded.
            List<int> source = new List<int>();
            for (int i = 0; i < n; i++) source.Add(i + 1);
            return GetCombinations(source, k);
        }

        /// <summary>
        /// Generates combination of (items "C" k)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        /// <remarks>
        /// Uses GetCombinations, which recurses k levels deep
        /// </remarks>
        public static IEnumerable<IEnumerable<int>> GenerateCombinations(List<int> source, int k)
        {
            // The list is used as given, so its order and any duplicate values carry into the
            // combinations as separate items.
            return GetCombinations(source, k);
        }
        #endregion

        /// <summary>
        /// Converts a complex value to 10dB Gain
        /// </summary>
        /// <param name="complex">Any complex value</param>
        /// <returns>10dB Gain</returns>
        public static double ToScalar10LogGain(Complex complex)
        {
            // Power-ratio form of decibels: a modulus of 10 gives 10 here but 20 from TodB.
            return 10 * Math.Log10(Complex.Abs(complex));
        }

        /// <summary>
        /// Gets the magnitude
        /// </summary>
        /// <param name="real">real part of the complex number</param>
        /// <param name="imaginary">imaginary part of the complex number</param>
        /// <returns>magnitude value</returns>
        public static double GetMagnitude(double real, double imaginary)
        {
            return Math.Sqrt(real * real + imaginary * imaginary);
        }


        /// <summary>
        /// converts to decibel gain
        /// </summary>
        /// <param name="real">value</param>
        /// <returns>decibel g ain</returns>
        public static double TodB(double real, double imaginary)
        {
            // Wraps the parts in a Complex so the result matches TodB(Complex) and
            // ToScalar20LogGain.
            return TodB(new Complex(real, imaginary));
        }
        
        /// <summary>
        /// converts to decibel gain
        /// </summary>
        /// <param name="complex">value</param>
        /// <returns>decibel gain</returns>
        public static double TodB(Complex complex)
        {
            return 20 * Math.Log10(Complex.Abs(complex));
        }

        /// <summary>
        /// convertes dB to magnitude
        /// </summary>
        /// <param name="dB">decibel value</param>
        /// <returns>magnitude value</returns>
        public static double dBToMagnitude(double dB)
        {
            // Inverse of TodB for a positive modulus: 20 dB gives 10, and -6 dB gives about 0.501.
            return Math.Pow(10, dB / 20);
        }

        /// <summary>
        /// Rounds number to n significant digits
        /// </summary>
        /// <param name="d">value</param>
        /// <param name="digits">digits</param>
        /// <returns></returns>
        public static double RoundToSignificantDigits(double d, int digits)
        {
            // Zero has no logarithm, so it is returned before Log10 is taken.
            if (d == 0)
                return 0;

            // A negative value is rounded as its magnitude and the sign is restored afterwards, so
            // -1234.5 with 2 digits gives -1200.
            if (d < 0)
            {
                d = -d;
                // The factor is the power of ten just above the magnitude, so d / factor falls in
                // [0.1, 1) and rounding to digits decimals keeps that many significant digits.
                double factor = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d)))+ 1);
                return -(factor * Math.Round(d / factor, digits));
            }
            else
            {
                // Example: 1234.5 with 2 digits gives a factor of 10000; 0.12345 rounds to 0.12,
                // and the result is 1200. Math.Round here uses its default midpoint rule, which
                // rounds halves to the even digit.
                double factor = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
                return factor * Math.Round(d / factor, digits);
            }
        }

        /// <summary>
        /// converts value to it's ternary form
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>ternary form</returns>
        public static string ToTernary(int value)
        {
            // Zero is returned directly because the loop below would leave the builder empty.
            if (value == 0)
                return 0.ToString();
            var sb = new StringBuilder();
            bool is_negative = false;

            if (value < 0)
            {
                is_negative = true;
                value = -value;
            }

            while (value > 0)
            {
                // Each remainder is the next ternary digit from the right, so it is inserted at
                // the front: 5 gives remainder 2 and then 1, producing "12".
                sb.Insert(0, value % 3);
                value /= 3;
            }

            // Negative input is converted as its magnitude and then given a leading minus, so -5
            // gives "-12".
            if (is_negative)
                sb.Insert(0, '-');
            return sb.ToString();
        }

        /// <summary>
        /// hyberbolic tangent for complex numbers
        /// </summary>
        /// <param name="radian">input number</param>
        /// <returns></returns>
        public static Complex Tanh(Complex radian)
        {
            // Uses (e^z - e^-z)/(e^z + e^-z); the factors of 2 in sinh and cosh cancel, so neither
            // is halved.
            var sinh = Complex.Pow((Complex)Math.E, radian) - Complex.Pow((Complex)Math.E, -radian);
            var cosh = Complex.Pow((Complex)Math.E, radian) + Complex.Pow((Complex)Math.E, -radian);
            return sinh / cosh;
        }

        /// <summary>
        /// hyperbolic sine for complex numbers
        /// </summary>
        /// <param name="radian">input number</param>
        /// <returns></returns>
        public static Complex Sinh(Complex radian)
        {
            var sinh = Complex.Pow((Complex)Math.E, radian) - Complex.Pow((Complex)Math.E, -radian);
            // Dividing by two completes sinh(z) = (e^z - e^-z)/2.
            var two = (Complex)2;
            return sinh / two;
        }

        /// <summary>
        /// Approximates a value on the input parameter f
        /// by using f1 y function
        /// and f2 y function.
        /// </summary>
        /// <param name="x1">f1 x function</param>
        /// <param name="y1">f1 y function</param>
        /// <param name="x2">f2 x function</param>
        /// <param name="y2">f2 y function</param>
        /// <param name="f">input value</param>
        /// <returns></returns>
        public static Complex Approximate(Complex x1, Complex y1, Complex x2, Complex y2, double f)
        {
            // Slope and intercept of the line through (x1, y1) and (x2, y2), evaluated at f as a
            // complex with zero imaginary part. For the points (1, 2) and (3, 6), a is 2 and b is
            // 0, so f = 5 gives 10.
            Complex a = (y1 - y2) / (x1 - x2);
            Complex b = y1 - a * x1;

            return a * (Complex)f + b;
        }

        public static double GetGroupDelay(DataPoint f1, DataPoint f2)
        {
            // Phase difference over frequency difference times 360: with F of 1000 and 2000 and
            // angles -90 and -180, yvalue is -90, xvalue is -360000 and the result is 0.00025. The
            // 360 turns the phase into cycles when the angles are in degrees.
            double yvalue = (f2.Angle - f1.Angle);
            double xvalue = (f1.F - f2.F) * 360;
            return yvalue / xvalue;
        }

        /// <summary>
        /// Converts the number to exponential expression.
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static string ConvertExpression(double num)
        {
            // ToString uses the current culture and writes an E exponent only for very large or
            // very small magnitudes. The mantissa is rounded to 3 decimals and the exponent is
            // kept as text, so 1.23456E-07 gives "1.235*10^-07".
            var number = num.ToString();
            if (number.Contains("E"))
            {
                string[] splitNumber = number.Split('E');
                return Math.Round(Convert.ToDouble(splitNumber[0]),3) + "*10^" + splitNumber[1];
            }
            // Without an exponent the number is rounded to 3 decimals, so 1234.56789 gives
            // 1234.568.
            return Math.Round(num,3).ToString();
        }


        /// <summary>
        /// Crout-style factorisation A = L·U, in which U has ones on its diagonal. A is taken as
        /// square with its size from RowCount, and no rows are swapped.
        /// </summary>
        public static void LU(Matrix<Double> A, out Matrix<Double> L, out Matrix<Double> U)
        {
            var size = A.RowCount;
            L = Matrix<Double>.Build.Dense(size, size);
            var firstColumn = new double[L.RowCount];

            for (int i = 0; i < L.RowCount; i++)
            {
                // Column 0 of L equals column 0 of A, because U[0,0] is 1.
                firstColumn[i] = A.Row(i)[0];
            }

            L.SetColumn(0, firstColumn);

            // U starts as the identity, so its diagonal stays 1 and the entries below it stay 0;
            // only the entries above the diagonal are filled in later.
            U = Matrix<Double>.Build.DenseIdentity(size, size);
            var firstRow = new double[A.ColumnCount];

            for (int i = 0; i < A.ColumnCount; i++)
            {
                // Row 0 of U is row 0 of A divided by L[0,0], which is A[0,0], so U[0,0] becomes
                // 1. A zero A[0,0] gives infinite or NaN entries, since double division does not
                // throw.
                firstRow[i] = A.Row(0)[i] / L.Row(0)[0];
            }
            U.SetRow(0, firstRow);

            // The work goes row by row. Row i of L needs U entries only from earlier rows, and the
            // entries of row i of U right of the diagonal then need the L[i,i] just computed, so
            // this order must be kept.
            for (int i = 1; i < A.RowCount; i++)
            {
                for (int j = 1; j <= i; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < j; k++)
                    {
                        sum += L[i, k] * U[k, j];
                    }
                    // L[i,j] is what remains of A[i,j] after the products already accounted for by
                    // earlier columns.
                    L[i, j] = A[i, j] - sum;
                }
                for (int k = i + 1; k < A.RowCount; k++)
                {
                    double sum = 0;
                    for (int r = 0; r < i; r++)
                    {
                        sum += L[i, r] * U[r, k];
                    }
                    // Dividing by L[i,i] keeps U's diagonal at 1.
                    U[i, k] = (A[i, k] - sum) / L[i, i];
                }
            }
        }

        /// <summary>
        /// Gets the determinant of a 2 by 2 matrix.
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public static Expression Get2By2DeterminantExpression(string[][] matrix)
        {
            var number = 2;
            var error = Infix.ParseOrThrow("0");

            // Fewer than 2 rows, or a first or second row shorter than 2, returns the expression
            // 0, which looks the same as a real zero determinant.
            if (matrix.Length < number) return error;
            for (int i = 0;i < number;i++)
                if (matrix[i].Length < number) return error;

            // Each entry is parsed as infix text; a string that is not valid infix makes
            // ParseOrThrow throw.
            var a = Infix.ParseOrThrow(matrix[0][0]);
            var b = Infix.ParseOrThrow(matrix[0][1]);
            var c = Infix.ParseOrThrow(matrix[1][0]);
            var d = Infix.ParseOrThrow(matrix[1][1]);

            // Swapping a and d and negating b and c forms the adjugate. Its determinant, da -
            // (-b)(-c), equals ad - bc, so the result is the determinant of the input.
            var temp = a;
            a = d;
            d = temp;
            b = Operators.negate(b);
            c = Operators.negate(c);

            return GetModulusExpression(new Expression[][] {
                          new Expression[]{a, b },
                          new Expression[]{c, d }});
        }

        /// <summary>
        /// Gets the determinant of a 2 by 2 matrix.
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public static Expression Get2By2DeterminantExpression(Expression[][] matrix)
        {
            var number = 2;
            var error = Infix.ParseOrThrow("0");

            if (matrix.Length < number) return error;
            for (int i = 0; i < number; i++)
                if (matrix[i].Length < number) return error;

            // The entries are used as given, with no parsing; the adjugate step below gives the
            // same ad - bc as the string overload.
            var a = matrix[0][0];
            var b = matrix[0][1];
            var c = matrix[1][0];
            var d = matrix[1][1];

            var temp = a;
            a = d;
            d = temp;
            b = Operators.negate(b);
            c = Operators.negate(c);

            return GetModulusExpression(new Expression[][] {
                          new Expression[]{a, b },
                          new Expression[]{c, d }});
        }

        public static Expression Get3By3DeterminantExpression(Expression[][] matrix)
        {
            var number = 3;
            var error = Infix.ParseOrThrow("0");

            // Fewer than 3 rows, or one of the first three rows shorter than 3, yields the
            // expression 0; extra rows and columns are ignored.
            if (matrix.Length < number) return error;
            for (int i = 0; i < number; i++)
                if (matrix[i].Length < number) return error;

            // Minor k drops row 0 and column k-1.
            var minor1 = new Expression[][] {
                          new Expression[]{matrix[1][1], matrix[1][2]},
                          new Expression[]{matrix[2][1], matrix[2][2]}
            };
            var minor2 = new Expression[][] {
                          new Expression[]{matrix[1][0], matrix[1][2] },
                          new Expression[]{matrix[2][0], matrix[2][2] }};
            var minor3 = new Expression[][] {
                          new Expression[]{matrix[1][0], matrix[1][1] },
                          new Expression[]{matrix[2][0], matrix[2][1] } };

            // Cofactor expansion along row 0, with signs +, -, +.
            return (matrix[0][0] * GetModulusExpression(minor1)) -
                            (matrix[0][1] * GetModulusExpression(minor2)) +
                            (matrix[0][2] * GetModulusExpression(minor3));
        }

        public static Expression Get4By4DeterminantExpression(Expression[][] matrix)
        {
            var number = 4;
            var error = Infix.ParseOrThrow("0");

            if (matrix.Length < number) return error;
            for (int i = 0; i < number; i++)
                if (matrix[i].Length < number) return error;

            // Each 3 by 3 minor drops row 0 and one column; Get3By3DeterminantExpression expands
            // it further into 2 by 2 minors.
            var minor1 = new Expression[][] {
                          new Expression[]{matrix[1][1], matrix[1][2], matrix[1][3]},
                          new Expression[]{matrix[2][1], matrix[2][2], matrix[2][3]},
                          new Expression[]{matrix[3][1], matrix[3][2], matrix[3][3]}
            };
            var minor2 = new Expression[][] {
                          new Expression[]{matrix[1][0], matrix[1][2], matrix[1][3]},
                          new Expression[]{matrix[2][0], matrix[2][2], matrix[2][3]},
                          new Expression[]{matrix[3][0], matrix[3][2], matrix[3][3]}};
            var minor3 = new Expression[][] {
                          new Expression[]{matrix[1][0], matrix[1][1], matrix[1][3] },
                          new Expression[]{matrix[2][0], matrix[2][1], matrix[2][3] },
                          new Expression[]{matrix[3][0], matrix[3][1], matrix[3][3] }};
            var minor4 = new Expression[][] {
                          new Expression[]{matrix[1][0], matrix[1][1], matrix[1][2] },
                          new Expression[]{matrix[2][0], matrix[2][1], matrix[2][2] },
                          new Expression[]{matrix[3][0], matrix[3][1], matrix[3][2] } };


            // The signs alternate +, -, +, - along row 0.
            return (matrix[0][0] * Get3By3DeterminantExpression(minor1)) -
                            (matrix[0][1] * Get3By3DeterminantExpression(minor2)) +
                            (matrix[0][2] * Get3By3DeterminantExpression(minor3)) - 
                            (matrix[0][3] * Get3By3DeterminantExpression(minor4));
        }

        public static Expression GetModulusExpression(string[][] matrix)
        {
            var number = 2;
            var error = Infix.ParseOrThrow("0");

            if (matrix.Length < number) return error;
            for (int i = 0; i < number; i++)
                if (matrix[i].Length < number) return error;

            // Parses the four entries and returns ad - bc directly, without the adjugate step of
            // Get2By2DeterminantExpression; both give the same determinant.
            var a = Infix.ParseOrThrow(matrix[0][0]);
            var b = Infix.ParseOrThrow(matrix[0][1]);
            var c = Infix.ParseOrThrow(matrix[1][0]);
            var d = Infix.ParseOrThrow(matrix[1][1]);

            return GetModulusExpression(new Expression[][] {
                          new Expression[]{a, b },
                          new Expression[]{c, d }});
        }

        /// <summary>
        /// Gets the determinant of a 2 by 2
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public static Expression GetModulusExpression(Expression[][] matrix)
        {
            int number = 2;
            var error = Infix.ParseOrThrow("0");

            if (matrix.Length < number) return error;
            for (int i = 0; i < number; i++)
                if (matrix[i].Length < number) return error;

            // The plain 2 by 2 determinant ad - bc, which the 3 by 3 expansion and both
            // Get2By2DeterminantExpression overloads rely on.
            return (matrix[0][0] * matrix[1][1]) - (matrix[0][1] * matrix[1][0]);
        }


        /// <summary>
        /// Each column of B is found by forward substitution with L against a unit vector, then by
        /// back substitution with U.
        /// </summary>
        public static Matrix<Double> Inverse(Matrix<Double> A)
        {
            // A is taken as square. The solve follows LU's convention that L holds the pivots and
            // U has a unit diagonal.
            int size = A.RowCount;
            //Inverse Matrix
            Matrix<Double> B = Matrix<Double>.Build.Dense(size, size);
            // These matrices are replaced by the out arguments of LU.
            Matrix<Double> L = Matrix<Double>.Build.Dense(size, size);
            Matrix<Double> U = Matrix<Double>.Build.Dense(size, size);

            //LU matricies
            LU(A, out L, out U);

            //Identity matricies
            Matrix<Double>[] I = new Matrix<Double>[size];
            for (int i = 0; i < size; i++)
            {
                // I[i] is the unit column vector e_i, the right-hand side for column i of the
                // inverse.
                I[i] = Matrix<Double>.Build.Dense(size, 1);
                I[i][i, 0] = 1;
            }

            //Linear equation solving
            for (int Ic = 0; Ic < size; Ic++)
            {
                // Forward substitution of L·y = e_Ic writes y into column Ic of B.
                B[0, Ic] = (I[Ic][0, 0] / L[0, 0]);
                for (int Br = 1; Br < size; Br++)
                {
                    double sum = 0;
                    for (int k = 0; k < Br; k++) sum += (L[Br, k] * B[k, Ic]);
                    B[Br, Ic] = (I[Ic][Br, 0] - sum) / L[Br, Br];
                }
                // Back substitution of U·x = y overwrites the same column in place, from the
                // second-last row upward. The last row needs no change because U's last row is
                // zero except for the 1 on its diagonal.
                for (int Br = size - 2; Br >= 0; Br--)
                {
                    double sum = 0;
                    for (int k = Br + 1; k < size; k++) sum += (U[Br, k] * B[k, Ic]);
                    B[Br, Ic] = (B[Br, Ic] - sum) / U[Br, Br];
                }

            }

            return B;
        }


        /// <summary>
        /// converts tangent angle to gain polarity
        /// even tangents yield to false
        /// odd tangents yield to true
        /// </summary>
        /// <param name="angle">any angle value</param>
        /// <returns></returns>
        public static bool ConvertTangentToBoolean(double angle)
        {
            // angle % 90 keeps the sign of angle, so the subtraction leaves an exact multiple of
            // 90 and the quotient truncates toward zero. 135 gives 1 (true) and 200 gives 2
            // (false); -100 gives -1, and -1 % 2 is nonzero, so it returns true.
            int quadrants = Convert.ToInt32((angle - (angle % 90)) / 90);
            if (quadrants % 2 != 0)
                return true;
            return false;
        }

        /// <summary>
        /// With a non-empty prefix the rows are wrapped in \begin{prefix} and \end{prefix}, so
        /// prefix is a LaTeX environment name such as pmatrix.
        /// </summary>
        public static string GenerateLatex(string prefix, MathNet.Numerics.LinearAlgebra.Matrix<Complex> matrix)
        {
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(prefix))
            {
                builder.AppendLine(@"\begin{" + prefix + @"}");
            }
            for (int i = 0; i < matrix.RowCount; i++)
            {
                string row = string.Empty;
                // Each row after the first starts with the \\ row break, so each break sits at the
                // start of a line rather than at the end of the line before it.
                if (i > 0) row += @"\\";
                for (int j = 0; j < matrix.ColumnCount; j++)
                {
                    // Cells are separated by & as LaTeX rows expect.
                    if (j > 0) row += " & ";
                    row += PrintComplex(matrix[i, j]);
                }


                builder.AppendLine(row);
            }
            if (!string.IsNullOrEmpty(prefix))
            {
                builder.Append(@"\end{" + prefix + @"}");
            }
            return builder.ToString();
        }

        private static string PrintComplex(Complex value)
        {
            // A positive imaginary part needs an explicit plus, so 3 and 2 give "3+2i".
            if (value.Imaginary > 0)
            {
                return string.Format("{0}+{1}i", value.Real, value.Imaginary);
            }
            if (value.Imaginary < 0)
            {
                // A negative imaginary part prints its own minus, so 3 and -2 give "3-2i".
                return string.Format("{0}{1}i", value.Real, value.Imaginary);
            }

            // A zero or NaN imaginary part prints only the real part, formatted in the current
            // culture.
            return value.Real.ToString();
        }

  
    }
}
