/*
 * Performs matrix algebra on cells that are formula strings, building each result cell as
 * parenthesized text and passing it through ExpressionHelper.Simplify. Static helpers create and
 * fill jagged arrays, print them, multiply them, swap rows or columns in place, and invert a
 * square matrix by LU decomposition followed by one forward and back substitution per identity
 * column. An instance keeps coefficients a, right-hand side z and unknowns xExpressions. Solve
 * repeatedly multiplies the coefficient rows by the current unknowns and assigns a right-hand
 * value wherever a row reduces to a single bare variable. ToMatrix evaluates a string grid into a
 * complex matrix.
 */
namespace Peltania.Electronics
{
    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Symbolics;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Numerics;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Reference : https://msdn.microsoft.com/en-us/magazine/mt736453.aspx
    /// </summary>
    public class StringMatrix
    {
        /// <summary>
        /// Coefficient formulas; ReplaceEquations multiplies cell [i][j] by xExpressions[j], so the
        /// unknowns need at least as many entries as a row has columns.
        /// </summary>
        private string[][] a;
        /// <summary>
        /// Set to true by FindSingleVariable when a row holds exactly one x but is more than a bare
        /// variable name.
        /// </summary>
        private bool isSolvedByOnline;
        /// <summary>
        /// Current unknowns; an entry whose formatted text still contains an x counts as unsolved.
        /// </summary>
        private ObservableCollection<Expression> xExpressions;
        /// <summary>
        /// Right-hand side; only the first cell of each row is read.
        /// </summary>
        private string[][] z;

        public string[][] A { get { return a; } }
        public string[][] Z { get { return z; } }

        public StringMatrix()
        {
        }

        /// <summary>
        /// The cells start out null; Initial fills them with "0".
        /// </summary>
        public static string[][] MatrixCreate(int rows, int cols)
        {
            string[][] r = new string[rows][];
            for (int i = 0; i < rows; ++i)
                r[i] = new string[cols];
            return r;
        }

        public static Expression[][] MatrixCreateExpression(int rows, int cols)
        {
            Expression[][] r = new Expression[rows][];
            for (int i = 0; i < rows; ++i)
                r[i] = new Expression[cols];
            return r;
        }

        public static string[][] Initial(int row, int col)
        {
            string[][] result = MatrixCreate(row, col);
            for (int i = 0; i < row; i++)
            {
                for (int j = 0; j < col; j++)
                {
                    result[i][j] = "0";
                }
            }
            return result;
        }

        public static Expression[][] InitialExpression(int row, int col)
        {
            Expression[][] result = MatrixCreateExpression(row, col);
            for (int i = 0; i < row; i++)
            {
                for (int j = 0; j < col; j++)
                {
                    result[i][j] = Infix.ParseOrThrow("0");
                }
            }
            return result;
        }

        /// <summary>
        /// Null, zero rows, zero columns and a matrix whose cells are all "0" count as empty.
        /// </summary>
        public static bool IsNullOrEmpty(string[][] matrix)
        {
            if (matrix == null) return true;

            int row = GetRowCount(matrix);
            if (row == 0) return true;

            int col = GetColumnCount(matrix);
            if (col == 0) return true;

            // IsNullOrEmpty compares against this all-"0" grid.
            string[][] initial = Initial(row, col);
            // Compares the flattened cells as text in row order, so "0.0" or " 0" is not treated
            // as empty. A ragged array whose cell count differs from rows times first-row width
            // never matches.
            if (matrix.SelectMany(cells => cells).SequenceEqual(initial.SelectMany(cells => cells)))
                return true;

            return false;
        }

        /// <summary>
        /// Each value is written with three decimals in the current culture, left-padded to 8
        /// characters and followed by a space; 1.5 becomes "   1.500 ".
        /// </summary>
        public static string MatrixAsString(double[][] matrix)
        {
            string s = "";
            for (int i = 0; i < matrix.Length; ++i)
            {
                for (int j = 0; j < matrix[i].Length; ++j)
                    s += matrix[i][j].ToString("F3").PadLeft(8) + " ";
                s += Environment.NewLine;
            }
            return s;
        }

        public static string PrintString(string[][] matrix)
        {
            var buffer = string.Empty;
            foreach (var row in matrix)
            {
                foreach (var col in row)
                {
                    // Every cell, including the last in a row, is followed by a tab.
                    buffer += $"{col}\t";
                }
                buffer += $"\n";
            }

            return buffer;
        }

        /// <summary>
        /// Removes every leading minus sign, so "--x" becomes "x"; the rest of the text is
        /// untouched.
        /// </summary>
        private static string StringAbs(string text)
        {
            return text.TrimStart('-');
        }

        /// <summary>
        /// Performs no pivoting, so perm stays the identity and toggle stays 1. Multipliers are
        /// stored below the diagonal and U on and above it. For [[a,b],[c,d]], the cell [1][0]
        /// becomes c/a and [1][1] becomes d-(c/a)*b.
        /// </summary>
        private static string[][] MatrixDecompose(string[][] matrix, out int[] perm, out int toggle)
        {
            // Doolittle LU decomposition
            int rows = matrix.Length;
            int cols = matrix[0].Length;

            // Squareness is judged by the first row's length only.
            if (rows != cols)
                throw new Exception("Attempt to MatrixDecompose a non-square mattrix");

            int n = rows;

            // Works on a copy, so the caller's matrix keeps its cells.
            string[][] result = MatrixDuplicate(matrix);
            perm = new int[n];
            for (int i = 0; i < n; ++i) { perm[i] = i; }

            toggle = 1;

            for (int j = 0; j < n - 1; ++j)
            {

                for (int i = j + 1; i < n; ++i)
                {
                    result[i][j] = $"({result[i][j]})/({result[j][j]})";
                    result[i][j] = ExpressionHelper.Simplify(result[i][j]);
                    for (int k = j + 1; k < n; ++k)
                    {
                        result[i][k] = $"({result[i][k]})-({result[i][j]})*({result[j][k]})";
                        result[i][k] = ExpressionHelper.Simplify(result[i][k]);
                    }
                }

            } // main j column loop
            return result;
        }

        public static string[][] Inverse(string[][] matrix)
        {
            int n = matrix.Length;
            // Used only for its shape; Inverse overwrites every cell column by column.
            string[][] result = MatrixDuplicate(matrix);

            int[] perm;
            int toggle;
            string[][] lum = MatrixDecompose(matrix, out perm, out toggle);
            if (lum == null)
                throw new Exception("Unable to compute inverse");

            string[] b = new string[n];
            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < n; ++j)
                {
                    // Because perm is the identity, b becomes unit vector i, and x solved from it
                    // is column i of the inverse.
                    if (i == perm[j])
                        b[j] = "1";
                    else
                        b[j] = "0";
                }
                string[] x = HelperSolve(lum, b);
                for (int j = 0; j < n; ++j)
                    result[j][i] = x[j];
            }

            return result;
        }

        /// <summary>
        /// Forward substitution assumes a unit diagonal in L, so it subtracts without dividing.
        /// Back substitution then divides each row by U's diagonal cell.
        /// </summary>
        private static string[] HelperSolve(string[][] luMatrix, string[] b)
        {
            // before calling this helper, permute b using the perm array
            // from MatrixDecompose that generated luMatrix
            int n = luMatrix.Length;

            string[] x = new string[n];
            // Works on a copy, so the caller's b is left as passed.
            b.CopyTo(x, 0);

            for (int i = 1; i < n; ++i)
            {
                string sum = x[i];
                for (int j = 0; j < i; ++j)
                {
                    sum = $"({sum})-({luMatrix[i][j]})*({(x[j])})";
                }
                x[i] = ExpressionHelper.Simplify(sum);
            }

            // The last unknown gets its division here because the back-substitution loop below
            // starts at n - 2.
            x[n - 1] = $"({(x[n - 1])})/({(luMatrix[n - 1][n - 1])})";

            for (int i = n - 2; i >= 0; --i)
            {
                string sum = x[i];
                for (int j = i + 1; j < n; ++j)
                {
                    sum = $"({sum})-({luMatrix[i][j]})*({x[j]})";
                }
                x[i] = $"({sum})/({(luMatrix[i][i])})";
                x[i] = ExpressionHelper.Simplify(x[i]);
            }
            return x;
        } // Helper

        private static string[][] MatrixDuplicate(string[][] matrix)
        {
            string[][] result = MatrixCreate(matrix.Length, matrix[0].Length);
            for (int r = 0; r < matrix.Length; ++r)
                for (int c = 0; c < matrix[r].Length; ++c)
                    result[r][c] = matrix[r][c];
            return result;
        }

        /// <summary>
        /// Substitutes 1 for s, j and f and returns only the real part of the result.
        /// </summary>
        private static double Evaluate(string expression)
        {
            var expDictionary = new Dictionary<string, FloatingPoint>();
            expDictionary.Add("s", 1);
            expDictionary.Add("j", 1);
            expDictionary.Add("f", 1);

            Expression expr = Infix.ParseOrThrow(expression);
            var value = MathNet.Symbolics.Evaluate.Evaluate(expDictionary, expr);
            return value.RealValue;
        }

        public static int GetRowCount(string[][] matrix)
        {
            // Count on a null array throws rather than returning zero.
            return matrix.Count();
        }

        public static int GetColumnCount(string[][] matrix)
        {
            // Width is taken from the first row; a matrix with no rows reports 0.
            if (matrix.Count() > 0)
                return matrix[0].Count();
            else
                return 0;
        }

        public static string[][] Multiplication(string[][] matrix1, string[][] matrix2)
        {
            string[][] result = new string[0][];

            // Check matrix is valid for multiplication
            if (GetColumnCount(matrix1) != GetRowCount(matrix2))
                return result;

            int rowCount = GetRowCount(matrix1);
            int colCount = GetColumnCount(matrix2);
            int innerCount = GetColumnCount(matrix1);
            result = MatrixCreate(rowCount, colCount);

            for (int i = 0; i < rowCount; i++)
            {
                for (int k = 0; k < colCount; k++)
                {
                    string equation = "0";
                    for (int j = 0; j < innerCount; j++)
                    {
                        // Cell text grows as "(0)+(a)*(c)", then "((0)+(a)*(c))+(b)*(d)", and is
                        // simplified once after the inner loop.
                        equation = $"({equation})+({matrix1[i][j]})*({matrix2[j][k]})";
                    }
                    result[i][k] = ExpressionHelper.Simplify(equation);
                }
            }

            return result;
        }

        /// <summary>
        /// Each copy is a symbol named by the formatted text, not a re-parsed expression tree.
        /// </summary>
        private List<Expression> CloneExpression(List<Expression> from)
        {
            var result = new List<Expression>();
            foreach (var exp in from)
            {
                result.Add(Expression.Symbol(Infix.Format(exp)));
            }
            return result;
        }

        /// <summary>
        /// Loops until no unknown's text contains "x", and throws when a pass replaces no unknown;
        /// xExpressions must be set before the call.
        /// </summary>
        public void Solve()
        {
            var equations = ToExpression(a);
            var values = ToVector(z);

            List<Expression> appliedEquations = new List<Expression>();
            // Each pass rebuilds every row product from the current unknowns, so values assigned
            // in one pass take part in the next.
            while (!HasSolved())
            {
                appliedEquations = ReplaceEquations();
                // The snapshot is taken before FindSingleVariable because that method replaces
                // entries in xExpressions in place.
                List<Expression> before = xExpressions.ToList();
                FindSingleVariable(appliedEquations);
                if (xExpressions.SequenceEqual(before))
                    throw new Exception("Unable to solve the system");
            }
        }

        /// <summary>
        /// Any lowercase x in the text counts, including one inside a longer name such as exp. An
        /// empty collection counts as solved.
        /// </summary>
        private bool HasSolved()
        {
            bool isSolved = true;
            for (int i = 0; i < xExpressions.Count; i++)
            {
                var xExpression = xExpressions[i];
                var equation = Infix.Format(xExpression);
                isSolved &= !equation.Contains("x");
            }

            return isSolved;
        }

        /// <summary>
        /// Only rows present in both a and z are processed. Each row's products are joined by
        /// AppendExpression, and a row with no cells yields a null entry.
        /// </summary>
        private List<Expression> ReplaceEquations()
        {
            List<Expression> replaceds = new List<Expression>();
            var equations = ToExpression(a);
            var values = ToVector(z);

            for (int i = 0; i < Math.Min(equations.Count(), values.Count); i++)
            {
                Expression sum = null;
                for (int j = 0; j < equations[i].Count(); j++)
                {
                    // Spaces are removed from the formatted text before it is re-parsed inside
                    // parentheses.
                    string equation = ExpressionHelper.RemoveSpace(Infix.Format(equations[i][j]));
                    string equation2 = ExpressionHelper.RemoveSpace(Infix.Format(xExpressions[j]));
                    Expression replaced = Infix.ParseOrThrow($"({equation})*({equation2})");
                    sum = AppendExpression(sum, replaced);
                }
                replaceds.Add(sum);
            }

            return replaceds;
        }

        /// <summary>
        /// Row k's right-hand value becomes the unknown only when row k's sum is a bare name such
        /// as x1. A sum such as 2*x1 has one x but falls through to the other branch.
        /// </summary>
        private void FindSingleVariable(List<Expression> equations)
        {
            for (int k = 0; k < equations.Count; k++)
            {
                string equation = string.Empty;
                equation = Infix.Format(equations[k]); // x0+x1+x2
                // Formats, strips spaces, re-parses and formats again, so CountX and
                // IsSingleVariable see normalized text.
                equation = Infix.Format(Infix.ParseOrThrow(ExpressionHelper.RemoveSpace(equation)));

                // Counts characters, so "x10" has one x and "x0+x1" has two.
                if (CountX(equation) == 1)
                {
                    if (IsSingleVariable(equation))
                    {
                        int index = LookupVariableX(equation);
                        if (index > -1)
                        {
                            // Assigns the raw z text of the same row as a symbol.
                            xExpressions[index] = (ToVector(z))[k];
                        }
                    }
                    else
                    {
                        isSolvedByOnline = true;
                        var DebugDictionary = new Dictionary<string, string>();
                        foreach (var debug in DebugDictionary)
                        {
                            if (IsSingleVariable(debug.Key))
                            {
                                var index = LookupVariableX(debug.Key);
                                if (index > -1)
                                {
                                    xExpressions[index] = Expression.Symbol(debug.Value);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches the exact text "x" followed by an index inside the collection, so "x01", or an
        /// index past the end, returns -1.
        /// </summary>
        private int LookupVariableX(string variable)
        {
            for (int i = 0; i < xExpressions.Count; i++)
            {
                if (variable == "x" + i.ToString())
                    return i;
            }
            return -1;
        }

        private string UnionExpression(Expression expression1, Expression expression2)
        {
            string e1 = Infix.Format(expression1);
            string e2 = Infix.Format(expression2);

            // Joins the two texts with "+" and no parentheses, then strips spaces and re-parses.
            return Infix.Format(Infix.ParseOrThrow(ExpressionHelper.RemoveSpace($"{e1}+{e2}")));
        }

        /// <summary>
        /// Only lowercase x is counted.
        /// </summary>
        private int CountX(string equation)
        {
            int result = 0;
            char[] chars = equation.ToCharArray();
            for (int i = 0; i < equation.Length; i++)
            {
                if (chars[i] == 'x')
                    result++;
            }
            return result;
        }

        /// <summary>
        /// A null first argument returns the second unchanged, which lets ReplaceEquations start
        /// each sum from null.
        /// </summary>
        private Expression AppendExpression(Expression sender, Expression target)
        {
            if (sender == null)
                return target;

            string e1 = ExpressionHelper.RemoveSpace(Infix.Format(sender));
            string e2 = ExpressionHelper.RemoveSpace(Infix.Format(target));

            Expression sum = Infix.ParseOrThrow($"({e1})+({e2})");
            return sum;
        }

        private bool ExpressionEquals(List<Expression> expression)
        {
            bool result = false;
            // Returns true as soon as one position matches, compared over the shorter length; if
            // either list is empty the result is false.
            int max = Math.Min(xExpressions.Count, expression.Count);
            for (int i = 0; i < max; i++)
            {
                result |= xExpressions[i].Equals(expression[i]);
            }
            return result;
        }

        private int GetRow(Expression xExpression)
        {
            int result = -1;
            string variable = Infix.Format(xExpression);
            // Takes the first run of digits in the formatted text, so "x12" gives 12. Text with no
            // digit gives -1, and a run too large for an int throws.
            Regex regex = new Regex(@"[0-9]+");
            Match match = regex.Match(variable);
            if (match.Success)
            {
                result = Convert.ToInt32(match.Groups[0].Value);
            }
            return result;
        }

        private List<Expression> ToVector(string[][] vector)
        {
            var result = new List<Expression>();
            for (int row = 0; row < vector.Count(); row++)
            {
                // Each entry is a symbol named by the raw cell text, so "2+3" stays one symbol and
                // is not parsed.
                result.Add(Expression.Symbol(vector[row][0]));
            }
            return result;
        }

        public static Matrix<Complex> ToMatrix(string[][] stringMatrix)
        {
            int rowCount = stringMatrix.Length;
            // Width is taken from the first row, so an empty array throws here.
            int colCount = stringMatrix[0].Length;
            Matrix<Complex> result = Matrix<Complex>.Build.Dense(rowCount, colCount);
            // One buffer serves every row, because SetRow copies its values into the matrix.
            Complex[] array = new Complex[colCount];
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    array[j] = ExpressionHelper.EvaluateExpression(stringMatrix[i][j], 1);
                }
                result.SetRow(i, array);
            }
            return result;
        }

        private ObservableCollection<Expression> ToCollection(string[][] vector)
        {
            var result = new ObservableCollection<Expression>();
            for (int row = 0; row < vector.Count(); row++)
            {
                // Same conversion as ToVector, but returns the collection type used for
                // xExpressions.
                result.Add(Expression.Symbol(vector[row][0]));
            }
            return result;
        }

        private Expression[][] ToExpression(string[][] vector)
        {
            var result = new List<Expression[]>();
            for (int i = 0; i < vector.Count(); i++)
            {
                List<Expression> each = new List<Expression>();
                for (int j = 0; j < vector[i].Count(); j++)
                {
                    // Cells become symbols named by their raw text; ragged row lengths are kept.
                    each.Add(Expression.Symbol(vector[i][j]));
                }
                result.Add(each.ToArray());
            }
            return result.ToArray();
        }

        private static bool ContainsOperator(string expression)
        {
            if (expression.Contains('+')) return true;
            // A leading sign counts as well, so "-3" is reported as containing an operator.
            if (expression.Contains('-')) return true;
            if (expression.Contains('*')) return true;
            if (expression.Contains('/')) return true;
            if (expression.Contains('^')) return true;
            return false;
        }

        private bool IsSingleVariable(string variable)
        {
            // Requires letters followed by digits and nothing else: "x1" and "ab12" match, while
            // "x", "1x" and "2*x1" do not.
            var regex = new Regex("^[a-zA-Z]+[0-9]+$");
            var match = regex.Match(variable);
            return match.Success;
        }

        private string ConvertToExponential(string expression)
        {
            // Text without a dot skips replacement and is only parsed and formatted strictly.
            if (expression.Contains("."))
            {
                Regex regex = new Regex(@"(?:\d*\.)?\d+");
                MatchCollection matches = regex.Matches(expression);
                foreach (Match match in matches)
                {
                    if (match.Success)
                    {
                        foreach (Group group in match.Groups)
                        {
                            // string.Replace substitutes every occurrence of the matched number
                            // text with ExpressionHelper.ToFraction's result.
                            expression = expression.Replace(group.Value, ExpressionHelper.ToFraction(group.Value));
                        }
                    }
                }
            }
            return Infix.FormatStrict(Infix.ParseOrThrow(expression));
        }

        public static string[][] SwapRow(string[][] matrix, int from, int to)
        {
            // Mutates the passed array and returns that same array; the saved copy of row "to"
            // ends up as row "from".
            var savedRow = new string[matrix[0].Count()];

            // temp => from
            for (int i = 0; i < matrix[0].Count(); i++)
            {
                savedRow[i] = matrix[to][i];
            }
            // from = .. => to
            matrix[to] = matrix[from];

            // .. = temp
            matrix[from] = savedRow;

            return matrix;
        }

        public static string[][] SwapColumn(string[][] matrix, int from, int to)
        {
            // The buffer holds one cell of column to for each row.
            var savedColumn = new string[matrix.Count()];

            // temp => from
            for (int i = 0; i < matrix.Count(); i++)
            {
                savedColumn[i] = matrix[i][to];
            }

            // from = .. => to
            for (int i = 0; i < matrix.Count(); i++)
            {
                // Cells are copied row by row in place, so the caller's rows themselves are
                // changed.
                matrix[i][to] = matrix[i][from];
            }

            // .. = temp
            for (int i = 0; i < savedColumn.Length; i++)
            {
                matrix[i][from] = savedColumn[i];
            }

            return matrix;
        }

        private ExpressionValue SeparateFactors(string[][] matrix, List<Expression> X, int row, Expression equalsTo)
        {
            string sum = string.Empty;
            for (int i = 0; i < matrix[row].Count(); i++)
            {
                if (sum.Length > 0)
                    sum += "+";
                sum += $"({matrix[row][i]})*({Infix.Format(X[i])})";
            }

            var expression = Expression.Symbol(sum);
            expression = equalsTo;

            // Scans the unknowns in order and returns the first whose split of equalsTo has a
            // first part that ExpressionHelper.IsReal rejects. If none qualifies, the result pairs
            // Zero with an empty formula.
            foreach (var expr in X)
            {
                var separated = Algebraic.SeparateFactors(expr, expression);
                if (!ExpressionHelper.IsReal(Infix.Format(separated.Item1)))
                {
                    var formula = Infix.Format(separated.Item1);
                    return new ExpressionValue(expr, formula);
                }
            }

            return new ExpressionValue(Expression.Zero, string.Empty);
        }

        /// <summary>
        /// The caller's solves list is appended to, and the returned row indexes follow the order
        /// of the additions. A row appears once for each unknown that qualifies in it.
        /// </summary>
        private int[] SeparateFactors(List<Expression> from, List<Expression> equalsTos, List<Expression> unknowns, List<ExpressionValue> solves)
        {
            var result = new List<int>();
            var clonedUnknowns = CloneExpression(unknowns);
            var clonedFrom = CloneExpression(from);

            int row = Math.Min(clonedFrom.Count, equalsTos.Count);
            for (int i = 0; i < row; i++)
            {
                // The cloned row is replaced by the matching equalsTos entry, so that entry is
                // what gets split for every unknown.
                clonedFrom[i] = equalsTos[i];
                foreach (Expression unknown in clonedUnknowns)
                {
                    var separated = Algebraic.SeparateFactors(unknown, clonedFrom[i]);
                    string oldFormula = Infix.Format(unknown);
                    string convertFormula = Infix.Format(separated.Item1);

                    // Only unknowns whose text contains an x and whose first split part is not
                    // real, as judged by ExpressionHelper.IsReal, are recorded.
                    if (oldFormula.Contains("x") && !ExpressionHelper.IsReal(convertFormula))
                    {
                        solves.Add(new ExpressionValue(unknown, convertFormula));
                        result.Add(i);
                    }
                }
            }

            return result.ToArray();
        }
    }
}
