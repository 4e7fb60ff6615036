/*
 * Converts between formula text, MathNet.Symbolics expressions and numbers. Text passes through
 * cleaners such as RemoveSpace, ReplaceNaturalE and Fractionize before Infix parsing, so exponent
 * letters and decimals reach the parser as products and fractions; ParseExpression chains them in
 * that order. Evaluate and EvaluateExpression turn formulas into values, with a few named special
 * functions handled outside the parser's evaluator. Solver and SolveOneVariable find the root of
 * expressions of degree at most one. The remaining methods write complex and real numbers back as
 * parseable text, optionally split into a mantissa and a power-of-ten prefix; ExpressionHelper's
 * members are static and keep no state.
 */
using MathNet.Symbolics;
using Meta.Numerics.Functions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using Expression = MathNet.Symbolics.Expression;
using Complex = System.Numerics.Complex;

namespace Peltania.Electronics
{
    public class ExpressionHelper
    {
        public const string SPACE = " ";
        /// <summary>
        /// Custom numeric format that keeps at least one digit before the point and drops trailing
        /// zeros after it.
        /// </summary>
        public const string FULL_DOUBLE_FORMAT = "#######################0.########################";
        public const string DECIMAL_FORMAT = "### ### ### ### ### ### ### ##0.### ### ### ### ### ### ### ###";

        /// <summary>
        /// Returns the real part unless it is exactly zero, then the magnitude, so 3-4j gives 3 and
        /// -4j gives 4; a purely imaginary value loses its sign.
        /// </summary>
        public static double ToDouble(Complex complex)
        {
            return complex.Real != 0 ? complex.Real : complex.Magnitude;
        }

        /// <summary>
        /// Any text containing "infinity" in any letter case, signed or not, becomes "0".
        /// </summary>
        private static String HandleInfinity(string expression)
        {
            return expression.ToLower().Contains("infinity") ? "0" : expression;
        }

        /// <summary>
        /// Parses the input with spaces removed and formats it back, so the result is MathNet's own
        /// infix form of the input; parse errors are thrown, and a result mentioning infinity comes
        /// back as "0".
        /// </summary>
        public static String Simplify(string expression)
        {
            expression = expression.Replace(SPACE, string.Empty);
            Expression exp = MathNet.Symbolics.Infix.ParseOrThrow(expression);
            string v = MathNet.Symbolics.Infix.Format(exp);
            return HandleInfinity(v);
        }

        /// <summary>
        /// Only the ASCII space is removed; tabs and other whitespace stay.
        /// </summary>
        public static string RemoveSpace(string expression)
        {
            return expression.Replace(SPACE, string.Empty);
        }

        /// <summary>
        /// Turns decimal text into a fraction over a power of ten by dropping the point and adding
        /// one zero per digit after it: "0.75" gives count 2, numerator "075" and "(075/100)",
        /// while ".5" gives "(5/10)". Text without a point is returned unchanged.
        /// </summary>
        public static string ToFraction(string deci)
        {
            var result = deci;
            var count = deci.Length;
            var index = deci.IndexOf('.');
            if (index > -1)
            {
                count -= index;
                count--;
                var num = deci.Substring(0, index) + deci.Substring(index + 1, count);
                var den = "1";
                for (var i = 0; i < count; i++)
                {
                    den += "0";
                }
                result = string.Format("({0}/{1})", num, den);
            }
            return result;
        }

        /// <summary>
        /// Match callback for Fractionize, passing each matched number's text to ToFraction.
        /// </summary>
        public static String ToRational(Match match)
        {
            return ToFraction(match.Value);
        }

        //0.7 -> (7/10)
        public static String Fractionize(String expression)
        {
            String result = expression;
            if (expression.Contains(".")) //don't attempt regex if it's not getting results anyway
            {
                // Matches each number with an optional integer part and point, so "2*1.5+.25"
                // becomes "2*(15/10)+(25/100)"; integers also match but come back from ToFraction
                // unchanged.
                String pattern = @"(?:\d*\.)?\d+";
                MatchEvaluator evaluator = new MatchEvaluator(ToRational);
                result = System.Text.RegularExpressions.Regex.Replace(expression, pattern, evaluator);
            }
            return result;
        }

        /// <summary>
        /// Rewrites "mantissaEexponent" text as a product with a power of ten: "2.5E-3" gives
        /// "2.5*(1/1000)" and "4E2" gives "4*100". The text must contain an 'E' followed by an
        /// integer, or the index or the conversion throws.
        /// </summary>
        private static String ToDigit(String expression)
        {
            String result = expression;
            String[] split = expression.Split('E');
            int digit = System.Math.Abs(Convert.ToInt32(split[1]));
            if (split[1].Contains("-"))
            {
                result = split[0] + "*(1/" + AppendDigit(digit) + ")";
            }
            else
            {
                result = split[0] + "*" + AppendDigit(digit);
            }
            return result;
        }

        /// <summary>
        /// Builds "1" followed by digit zeros, so 3 gives "1000" and 0 or a negative count gives
        /// "1"; the text is exact, unlike a computed double power.
        /// </summary>
        private static string AppendDigit(int digit)
        {
            var result = "1";
            for (var i = 0; i < digit; i++)
            {
                result = result + "0";
            }
            return result;
        }

        /// <summary>
        /// Puts value in place of each whole identifier name, so "s" is replaced in "2*s" but not
        /// inside "sqrt" or "s1".
        /// </summary>
        public static string ReplaceIdentifier(string expression, string name, string value)
        {
            // The lambda makes value literal text, so a '$' in it is not read as a substitution,
            // just as Regex.Escape keeps special characters in name literal.
            return Regex.Replace(expression, @"\b" + Regex.Escape(name) + @"\b", match => value);
        }

        /// <summary>
        /// Yields " + (expression)" for appending a term to a sum; the parentheses keep a negative
        /// or compound term as one operand.
        /// </summary>
        public static string AppendExpression(string expression)
        {
            return string.Format(" + ({0})", expression);
        }



        /// <summary>
        /// Anchored at both ends: an optional sign, optional digits and point, then at least one
        /// digit. "-.5" and "42" pass; "5.", "1e3" and "" fail.
        /// </summary>
        public static bool IsReal(string variable)
        {
            Regex regex = new Regex(@"^[+-]?(?:\d*\.)?\d+$");
            Match match = regex.Match(variable);
            return match.Success;
        }

        /// <summary>
        /// Group 0 of the first match comes first in Groups and the loop returns on it, so the
        /// result is whether the first identifier-like run is the whole text: "x1" and "_a" pass,
        /// "2x" fails because its first match is "x". A failed match has an empty group 0, so ""
        /// returns true.
        /// </summary>
        public static bool IsVariable(string variable)
        {
            Regex regex = new Regex("[a-zA-Z_]+([a-zA-Z0-9_]*)");
            Match match = regex.Match(variable);
            foreach (Group group in match.Groups)
            {
                String value = group.Value;
                return variable == value;
            }
            return match.Success;
        }

        public static readonly string[] CONSTANTS = new string[] {"pi","e","E","j"};
        /// <summary>
        /// Names that Evaluate looks for, each used directly as a regex pattern; a formula
        /// containing one is computed by that special function rather than by the parser's
        /// evaluator.
        /// </summary>
        public static readonly string[] CUSTOM_FORMULAS= new string[] { "EllipticK", "EllipticCK", "BisectionS" };

        /// <summary>
        /// Lowers the first letter of Tan, Sin, Cos and Log wherever they occur as substrings,
        /// case-sensitively, so "Sinh(x)" becomes "sinh(x)" while "SIN(x)" is left alone.
        /// </summary>
        public static string NormalizeExpression(string expression)
        {
            string result = expression;
            var lowerCase = new string[] { "Tan", "Sin","Cos","Log" };
            foreach(var lower in lowerCase)
            {
                result = result.Replace(lower, lower.ToLower());
            }
            return result;
        }

        // the exponent letter 'E' would be wrongly parsed,
        // so each exponent is replaced with a multiplication
        // by a power of ten or by its reciprocal
        public static string ReplaceNaturalE(string expression)
        {
            string result = expression;
            // This check is case-sensitive, so text with only lowercase exponents is returned
            // unchanged; once scanning starts, the pattern converts both E and e forms.
            if (expression.Contains("E"))
            {
                Regex regex = new Regex(@"[Ee][+-]?[0-9]+");
                MatchCollection matches = regex.Matches(expression);
                foreach (Match match in matches)
                {
                    if (match.Success)
                    {
                        // The pattern has no capture groups, so this loop runs once per match, on
                        // group 0. A later match of the same text finds it already replaced and
                        // changes nothing.
                        foreach (Group group in match.Groups)
                        {
                            // The exponent text keeps its letter and sign, such as "E3", "E+3" or
                            // "E-3", and is replaced everywhere it occurs in the result, but not
                            // inside a longer exponent such as "E30".
                            var exponent = 0;
                            var buffer = "*";
                            var parts = group.Value.Split('+');
                            // A '+' or the absence of '-' means a positive exponent: "E+3" splits
                            // in two, Substring(1) is "+3", which converts to 3, giving "*1000",
                            // and "E3" gives the same, so "2E3" becomes "2*1000". Otherwise "E-3"
                            // gives "*(1/1000)".
                            if (parts.Length > 1 || !group.Value.Contains("-"))
                            {//propagation
                                exponent = Convert.ToInt32(group.Value.Substring(1));
                                buffer += "1";
                                for (var i = 0; i < exponent; i++)
                                    buffer += "0";
                            }
                            else
                            {
                                parts = group.Value.Split('-');
                                exponent = Convert.ToInt32(parts[1]);
                                buffer += "(1/1";
                                for (var i = 0; i < exponent; i++)
                                    buffer += "0";
                                buffer += ")";

                            }
                            result = Regex.Replace(result, Regex.Escape(group.Value) + "(?![0-9])", buffer);
                        }
                    }
                }
            }
      
            return result;
        }

        /// <summary>
        /// Wraps each number in exponent form as a power-of-ten product: "1.5E-7" becomes
        /// "(1.5*10^-7)". Only an uppercase E is rewritten, so a match written with e is merely
        /// parenthesized.
        /// </summary>
        public static string ReplaceScientificNotation(string expression)
        {
            string result = expression;
            if (expression.Contains("E"))
            {
                // The optional '-' and leading '.' belong to the match so the sign stays inside
                // the parentheses: "-2E5" becomes "(-2*10^5)".
                Regex regex = new Regex(@"-?\.?(\d+((\.|,| )\d+)?)[Ee][+-]?[0-9]+");
                MatchCollection matches = regex.Matches(expression);
                foreach (Match match in matches)
                {
                    if (match.Success)
                    {
                        string scienceNotation = match.Value.Replace("E", "*10^");
                        scienceNotation = "(" + scienceNotation + ")";
                        // Every occurrence of the matched text is replaced at once; a later
                        // identical match finds no E form left, so it changes nothing.
                        result = result.Replace(match.Value, scienceNotation);
                    }
                }
            }
            return result;
        }

        //this complex cleaner is important
        public static String ParseExpression(string expression)
        {
            // Spaces go first so numbers are contiguous for the regexes; then "1.5E-3" becomes
            // "1.5*(1/1000)" and Fractionize turns that into "(15/10)*(1/1000)" before parsing and
            // formatting.
            Expression exp = MathNet.Symbolics.Infix.ParseOrThrow(Fractionize(ReplaceNaturalE(RemoveSpace(expression))));
            return MathNet.Symbolics.Infix.Format(exp);
        }

        /// <summary>
        /// Real and imaginary parts are wrapped in parentheses with j as the imaginary unit, so a
        /// negative or exponent-form part stays one operand. Numbers are written with a decimal
        /// point whatever the culture, as the parser reads them.
        /// </summary>
        public static String ComplexToString(Complex complex)
        {
            string result = string.Empty;
            // Zero is tested first so it gives "0" rather than "(0)*j". Examples: 2j gives
            // "(2)*j", 3-4j gives "((3) + (-4)*j)", and a real 1E-07 gives "((1*10^-07))".
            if (complex.Equals(Complex.Zero))
                result = "0";
            else if (complex.Real == 0) //its imaginary
                result = "(" + ReplaceScientificNotation(complex.Imaginary.ToString(CultureInfo.InvariantCulture)) + ")*j";
            else if (complex.Imaginary == 0)
                result = "(" + ReplaceScientificNotation(complex.Real.ToString(CultureInfo.InvariantCulture)) + ")";
            else 
                result = "((" + ReplaceScientificNotation(complex.Real.ToString(CultureInfo.InvariantCulture)) + ") + (" + ReplaceScientificNotation(complex.Imaginary.ToString(CultureInfo.InvariantCulture)) + ")*j)";
            return result;
        }

        /// <summary>
        /// Each part becomes a symbol named by its number text, not a numeric constant, so 2+3j
        /// gives symbol "2" plus symbol "3" times j, and 1E-07 gives a symbol named "(1*10^-07)".
        /// Zero gives Expression.Zero.
        /// </summary>
        public static Expression ComplexToExpression(Complex complex)
        {
            Expression result = Expression.Zero;
            Expression j = Expression.Symbol("j");
            if (complex.Equals(Complex.Zero))
                result = Expression.Zero;
            else if (complex.Real == 0) //its imaginary
                result = Expression.Symbol(ReplaceScientificNotation(complex.Imaginary.ToString(CultureInfo.InvariantCulture))) * j;
            else if (complex.Imaginary == 0)
                result = Expression.Symbol(ReplaceScientificNotation(complex.Real.ToString(CultureInfo.InvariantCulture)));
            else
                result = Expression.Symbol(ReplaceScientificNotation(complex.Real.ToString(CultureInfo.InvariantCulture))) + Expression.Symbol(ReplaceScientificNotation(complex.Imaginary.ToString(CultureInfo.InvariantCulture))) * j;
            return result;
        }

        /// <summary>
        /// Each CUSTOM_FORMULAS name found in the formula is deleted from it and all remaining text
        /// is evaluated as that function's argument: "EllipticK(0.5)" evaluates "(0.5)", and
        /// "2*EllipticK(x)" uses "2*(x)" as the argument. If several names match, the last one
        /// processed sets the result, and errors on this path are not caught.
        /// </summary>
        public static FloatingPoint Evaluate(Dictionary<string, FloatingPoint> variables, string formula)
        {
            FloatingPoint result = 0;
            bool custom = false;
            for (int c = 0; c < CUSTOM_FORMULAS.Length; c++)
            {
                Regex regex = new Regex(CUSTOM_FORMULAS[c]);
                Match match = regex.Match(formula);
                if (match.Success)
                {
                    custom = true;
                    foreach (Group group in match.Groups)
                    {
                        string argumentText = formula.Replace(group.Value, string.Empty);
                        Expression expression = MathNet.Symbolics.Infix.ParseOrThrow(argumentText);
                        FloatingPoint argument = MathNet.Symbolics.Evaluate.Evaluate(variables, expression);

                        switch (CUSTOM_FORMULAS[c])
                        {
                            case "EllipticK":
                                if (argument.IsReal)
                                {
                                    // Only the modulus of the argument reaches EllipticK, so -0.5
                                    // and 0.5 give the same value.
                                    result = Meta.Numerics.Functions.AdvancedMath.EllipticK(System.Numerics.Complex.Abs((System.Numerics.Complex)argument.RealValue));
                                }
                                else
                                {
                                    result = Meta.Numerics.Functions.AdvancedMath.EllipticK(System.Numerics.Complex.Abs(argument.ComplexValue));
                                }
                                break;
                            case "EllipticCK":
                                var val = 0.0;
                                if (argument.IsReal)
                                {
                                    val = argument.RealValue;
                                }
                                else
                                {
                                    val = System.Numerics.Complex.Abs(argument.ComplexValue);
                                }
                                // Complementary form: the argument k becomes sqrt(1 - k*k), so k =
                                // 0.6 gives EllipticK(0.8); a modulus above 1 makes the square
                                // root NaN.
                                result = Meta.Numerics.Functions.AdvancedMath.EllipticK(Math.Sqrt(1 - val * val));
                                break;
                            case "BisectionS":
                                // Needs "r", "b" and "t" in variables, or the dictionary lookup
                                // throws KeyNotFoundException.
                                result = NumericalHelper.Bisection(argument.RealValue, variables["r"].RealValue, variables["b"].RealValue, variables["t"].RealValue);
                                break;

                        }
                    }
                }
            }
            if (!custom)
            {
                // Parse errors propagate to the caller. Evaluation errors are swallowed and the
                // result is undefined.
                Expression expression = MathNet.Symbolics.Infix.ParseOrThrow(formula);
                try
                { 
                    result = MathNet.Symbolics.Evaluate.Evaluate(variables, expression);
                }
                catch (Exception)
                {
                    result = FloatingPoint.Undef;
                }
            }
            return result;
        }

        /// <summary>
        /// Only null, "" and the exact text "0" count; "0.0", " 0" and "-0" return false.
        /// </summary>
        public static bool IsNullOrZero(String value)
        {
            if (string.IsNullOrEmpty(value))
                return true;
            if (value == "0")
                return true;
            return false;
        }

        /// <summary>
        /// True only for the undefined, positive, negative and complex infinity sentinels.
        /// </summary>
        public static bool IsUndefinedOrInfinity(FloatingPoint result)
        {
            if (result == FloatingPoint.Undef)
                return true;
            if (result == FloatingPoint.PosInf)
                return true;
            if (result == FloatingPoint.NegInf)
                return true;
            if (result == FloatingPoint.ComplexInf)
                return true;
            return false;
        }

        /// <summary>
        /// A new dictionary is built on each call, so callers may add entries, as the frequency
        /// overload does with "f", without affecting other calls.
        /// </summary>
        public static Dictionary<string, FloatingPoint> GetBuildInVariables()
        {
            return new Dictionary<string, FloatingPoint>() { { "planck", 6.62607004E-34 } };
        }

        /// <summary>
        /// Undefined and positive infinity both map to zero and negative infinity to (-infinity,
        /// 0); other results, complex infinity included, go through ComplexValue. Parse and
        /// evaluation exceptions propagate.
        /// </summary>
        public static Complex EvaluateExpression(string formula)
        {
            Expression expression = MathNet.Symbolics.Infix.ParseOrThrow(formula);
            FloatingPoint result = MathNet.Symbolics.Evaluate.Evaluate(GetBuildInVariables(), expression);
            if (result.IsUndef)
                return Complex.Zero;
            if (result.IsPosInf)
                return Complex.Zero;
            if (result.IsNegInf)
                return new Complex(System.Double.NegativeInfinity, 0);
            return result.ComplexValue;
        }

        /// <summary>
        /// Same mapping, with f bound to the given value next to planck; Add cannot collide because
        /// the dictionary is fresh.
        /// </summary>
        public static Complex EvaluateExpression(string formula, double f)
        {
            Expression expression = MathNet.Symbolics.Infix.ParseOrThrow(formula);
            var variables = GetBuildInVariables();
            variables.Add("f", f);

            FloatingPoint result = MathNet.Symbolics.Evaluate.Evaluate(variables, expression);
            if (result.IsUndef)
                return Complex.Zero;
            if (result.IsPosInf)
                return Complex.Zero;
            if (result.IsNegInf)
                return new Complex(System.Double.NegativeInfinity, 0);
            return result.ComplexValue;
        }

        /// <summary>
        /// Solves the text "a*factor + b" for the factor by splitting on "*factor + " and returning
        /// -b/a: factor x with "3*x + 6" splits into "3" and "6" and returns -6/3. The spacing must
        /// match exactly; with no split it returns One, and pieces past the second are ignored.
        /// </summary>
        public static Expression ExtractWithFactor(Expression factor, string equation)
        {
            string symbol = MathNet.Symbolics.Infix.Format(factor);
            Expression expression = MathNet.Symbolics.Expression.One;
            var split = equation.Split(new[] { string.Format("*{0} + ",symbol) }, System.StringSplitOptions.RemoveEmptyEntries);
            if (split.Length > 1)
            {
                Expression numerator = MathNet.Symbolics.Infix.ParseOrThrow(split[0]);
                Expression denominator = MathNet.Symbolics.Infix.ParseOrThrow(split[1]);
                expression = -denominator / numerator;
            }
            return expression;
        }

        public static Expression Solver(Expression x, Expression expr)
        {
            var e = Rational.Simplify(x, expr);  // perform symbolic transformations to make solving easier
            e = Algebraic.Expand(e);              // expand powers and products for easier pattern-matching

            if (!Polynomial.IsPolynomial(x, e)) // only general polynomials supported by this function
                throw new Exception("only general polynomial expressions supported for now");


            var coefficients = Polynomial.Coefficients(x, e); // determine the polynomial coefficients 
            if (coefficients?.Length == 0)
                return Expression.Undefined;
            if (coefficients?.Length == 1)
            {
                // degenerate polynomial case
                return x; // equation has an indeterminate solution and is true for any x
            }
            // Coefficients run from the lowest degree up, so 2*x + 4 gives [4, 2] and the root
            // -4/2 = -2.
            if (coefficients?.Length == 2)
            {
                var b = coefficients[1]; // partial derivative of e with respect to x, evaluated at x=0
                var a = coefficients[0]; // value of e at x=0
                return -a / b;           // solution of a+bx==0
            }
           
            // Quadratics and higher throw here, whereas SolveSimpleRoot returns Undefined for
            // them.
            throw new Exception($"higher polynomials not supported");
        }

        /// <summary>
        /// A numeric equation skips solving and is evaluated as is, so the number itself comes
        /// back. Otherwise the root from SolveSimpleRoot is evaluated with no variable bindings:
        /// x/2 - 3 simplifies to numerator x - 6, coefficients [-6, 1], and root 6.
        /// </summary>
        public static Complex SolveOneVariable(Expression variable, Expression equation)
        {
            var exp = equation;
            if (!equation.IsNumber)
            {
                exp = SolveSimpleRoot(variable, equation);
            }
            // No solution (Undefined) and an equation true for every value (the variable itself)
            // have no single root, so both give NaN.
            if (exp.Equals(Expression.Undefined) || exp.Equals(variable))
                return Complex.NaN;
            FloatingPoint result = MathNet.Symbolics.Evaluate.Evaluate(null,exp);
            // A complex root returns its complex value; a real one is widened to Complex.
            if (result.IsComplex)
                return result.ComplexValue;
            return (Complex)result.RealValue;
        }

        /// <summary>
        /// Simplifies to one fraction, keeps only its numerator and expands it, so roots come from
        /// the numerator alone: (x - 2)/(x + 1) yields x - 2 and root 2. A degree-zero numerator
        /// gives the variable when it is zero and Undefined otherwise; degree two or more gives
        /// Undefined instead of throwing as Solver does.
        /// </summary>
        static Expression SolveSimpleRoot (Expression variable, Expression expression)
        {
            var expr = Algebraic.Expand(Rational.Numerator(Rational.Simplify(variable, expression))); // combine and expand and remove denominators to maximize solveability
            var coefficients = Polynomial.Coefficients(variable, expr);
            switch (coefficients.Length)
            { 
                case 1:
                    if (Expression.Zero.Equals(coefficients[0]))
                        return variable; //cannot be reduced since denominator might be zero or coefficient might be zero
                    //since its a simple fraction, could be shortened where a simple fraction = 0
                    return Expression.Undefined;
                case 2:
                    var a = coefficients[0];
                    var b = coefficients[1];
                    return Rational.Simplify(variable, Algebraic.Expand((-a / b)));
                default:
                    return Expression.Undefined;
            }
        }

        /// <summary>
        /// Returns the last power-of-ten prefix text found, such as "10^-6" in "(4.7)*10^-6", or ""
        /// when there is none. Two-digit exponents are tried before single digits, and the match is
        /// not bounded on the right, so "10^30" yields "10^3".
        /// </summary>
        public static string ExtractUnitPrefix(string expression)
        {
            string result = string.Empty;
            Regex regex = new Regex(@"10\^[-]{0,1}(12|15|18|21|24|[0,1,2,3,6,9])");
            MatchCollection matches = regex.Matches(expression);
            foreach (Match match in matches)
            {
                if (match.Success)
                {
                    result = match.Value;
                }
            }
            return result;
        }


        /// <summary>
        /// Splits "(inner)*10^n" into the inner text and "10^n": "(4.7)*10^3" gives inner "4.7" and
        /// prefix "10^3". Input must start with '(' and contain that shape, or the method returns
        /// false with innerExpression unchanged and an empty prefix.
        /// </summary>
        public static bool TryExtractUnitPrefix(string expression, out string innerExpression, out string prefix)
        {
            bool result = false;
            innerExpression = expression;
            prefix = string.Empty;
            if (string.IsNullOrEmpty(expression))
                return result;
            if (expression.Substring(0, 1) != "(")
                return result;
            Regex outerGroup = new Regex(@"\(.+\)\*10\^[-]{0,1}(12|15|18|21|24|[0,1,2,3,6,9])");
            var outerMatch = outerGroup.Match(expression);
            if (!outerMatch.Success)
                return result;

            Regex regex = new Regex(@"\)\*10\^[-]{0,1}(12|15|18|21|24|[0,1,2,3,6,9])");
            Match match = regex.Match(expression);
            MatchCollection matches = regex.Matches(expression);
            foreach (Match m in matches)
            {
                if (m.Success)
                {
                    result = true;
                    prefix = m.Value;
                    // Drops the leading ")*", leaving for example "10^3"; with several matches the
                    // last one wins.
                    prefix = prefix.Substring(2, prefix.Length - 2);

                }
            }
            innerExpression = expression.Substring(1, expression.Length -1);
            // TrimEnd removes trailing characters from the prefix's character set, not the prefix
            // as a string; it stops at the '*' of ")*", which the next line cuts off. For
            // "4.7)*10^3" this leaves "4.7)*" and then "4.7".
            innerExpression = innerExpression.TrimEnd(prefix.ToCharArray());
            innerExpression = innerExpression.Substring(0, innerExpression.Length - 2);
            try
            {
                MathNet.Symbolics.Expression f = MathNet.Symbolics.Infix.ParseOrThrow(innerExpression);
            }
            catch (Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Scales a floating-point expression by steps of 1000 into roughly 1 to 1000, returning
        /// that mantissa with the prefix text: 4700.5 gives about 4.7 with "10^3", and 500.5 gives
        /// 500.5 with no prefix. Exact expressions, parse failures, values needing more than nine
        /// steps and values at or below zero return 0 with an empty prefix.
        /// </summary>
        private static double TryParseDouble(string innerExpression, out string prefix)
        {
            bool largeNumber = false;
            double large = 0;
            prefix = string.Empty;
            try
            {
                Expression f = MathNet.Symbolics.Infix.ParseOrThrow(innerExpression);
                // Only approximate values are scaled; an exact expression returns 0 straight away.
                if (!f.IsApproximation)
                {
                    return large;
                }
                var evaluated = MathNet.Symbolics.Evaluate.Evaluate(null, f);
                large = evaluated.RealValue;

                if (large < 1)
                {
                    for (var i = 0; i < 9; i++)
                    {
                        var pow = -(i + 1) * 3;
                        prefix = "10^" + pow;
                        large = large * Math.Pow(10, 3);

                        if (large > 1)
                        {
                            largeNumber = true;
                            break;
                        }

                    }
                }
                else
                {
                    for (var i = 0; i < 9; i++)
                    {
                        // The prefix is set after the below-one test, so it names the last
                        // division that still left at least 1, and multiplying by 1000 undoes the
                        // division that went below.
                        large = large * Math.Pow(10, -3);
                        if (large < 1)
                        {
                            largeNumber = true;
                            large = large * 1000;
                            innerExpression = large.ToString();
                            break;
                        }
                        var pow = (i + 1) * 3;
                        prefix = "10^" + pow;
                    }
                }
            }
            catch (Exception)
            {
                prefix = string.Empty;
            }

            // Without a break inside nine steps the scaled value is discarded.
            if (!largeNumber)
            {
                prefix = string.Empty;
                large = 0;
            }
            return large;
        }

        /// <summary>
        /// Writes a number as "(mantissa)*10^n" with n a multiple of three, for example 4700 gives
        /// "(4.7)*10^3". Values between 1 and 1000 and out-of-range values are returned as plain
        /// text. The text is a formula, so it takes a decimal point whatever the culture.
        /// </summary>
        public static string ParseDoubleWithPrefix(double real)
        {
            bool largeNumber = false;
            double large = 0;
            string prefix = string.Empty;
            // Below 1 the value is scaled up by 10^3, 10^6 and so on, stopping at the first
            // product above 1: 0.5 gives 500 and "(500)*10^-3". Zero and negative values never
            // exceed 1 and come back as plain text.
            if (real < 1)
            {
                for (var i = 0; i < 9; i++)
                {
                    var pow = -(i + 1) * 3;
                    large = real * Math.Pow(10, (-pow));
                    prefix = "10^" + pow;
                    if (large > 1)
                    {
                        largeNumber = true;
                        break;
                    }
                }
            }
            else
            {
                // At or above 1 the value is divided by growing powers of 1000 until it drops
                // below 1, then that step is multiplied back by 1000. The prefix still holds the
                // previous step, so 2500000 ends with "10^6" and a mantissa of about 2.5.
                for (var i = 0; i < 9; i++)
                {
                    var pow = (i + 1) * 3;
                    large = real * Math.Pow(10, -pow);

                    if (large < 1)
                    {
                        largeNumber = true;
                        large = large * 1000;
                        break;
                    }
                    prefix = "10^" + pow;
                }
            }

            // Both conditions are needed because a value from 1 up to 1000 breaks with largeNumber
            // set but no prefix.
            if (largeNumber && prefix.Length > 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "({0})*{1}", large, prefix);
            }
            return real.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Pairs a symbolic expression with a text value; both properties stay settable after
    /// construction.
    /// </summary>
    public class ExpressionValue
    {
        public Expression Expression { get; set; }
        public string Value { get; set; }
        public ExpressionValue(Expression expression, string value)
        {
            Expression = expression;
            Value = value;
        }

    }

 
}
