// Stand-in for the MathNet.Symbolics library, which the package registry here does not serve:
// the infix parser and printer, written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MathNet.Symbolics
{
    /// <summary>
    /// Reads and writes formulas such as "-j/((50)*tan((90)*pi/180))". Numbers use the invariant
    /// culture; pi, e and j are constants; function names are lower-case.
    /// </summary>
    public static class Infix
    {
        /// <summary>
        /// Names that are constants when not followed by "(", with the constant each stands for.
        /// </summary>
        private static readonly Dictionary<string, string> Reserved = new Dictionary<string, string>
        {
            { "pi", "pi" }, { "e", "e" }, { "j", "j" }, { "Infinity", "Infinity" }, { "∞", "Infinity" },
            { "ComplexInfinity", "ComplexInfinity" }, { "Undefined", "Undefined" }
        };

        public static Expression ParseOrThrow(string text)
        {
            return new Parser(text ?? throw new ArgumentNullException(nameof(text))).ParseAll();
        }

        /// <summary>
        /// Writes text that parses back to the same expression, sums joined with " + " or " - ".
        /// </summary>
        public static string Format(Expression x)
        {
            switch (x.Kind)
            {
                case ExpressionKind.Number:
                    return x.Value.ToString("R", CultureInfo.InvariantCulture);
                case ExpressionKind.Identifier:
                case ExpressionKind.Constant:
                    return x.Name;
                case ExpressionKind.Function:
                    return x.Name + "(" + Format(x.Args[0]) + ")";
                case ExpressionKind.Sum:
                    var text = new StringBuilder(Format(x.Args[0]));
                    foreach (Expression term in x.Args.Skip(1))
                        text.Append(term.IsNegative ? " - " + Wrap(-term, 2) : " + " + Wrap(term, 2));
                    return text.ToString();
                case ExpressionKind.Power:
                    if (!x.IsReciprocal)
                        return Wrap(x.Args[0], 4) + "^" + Wrap(x.Args[1], 3);
                    break;
            }
            // A product, or a power with a negative exponent, prints as a fraction.
            var numerator = new List<string>();
            var denominator = new List<Expression>();
            string sign = string.Empty;
            foreach (Expression factor in x.Factors)
            {
                if (factor.IsReciprocal)
                    denominator.Add(Expression.Pow(factor.Args[0], -factor.Args[1]));
                else if (numerator.Count == 0 && factor.IsNegative)
                {
                    sign = "-";
                    if (factor.Value != -1)
                        numerator.Add(Format(-factor));
                }
                else
                    numerator.Add(Wrap(factor, 3));
            }
            string result = sign + (numerator.Count == 0 ? "1" : string.Join("*", numerator));
            if (denominator.Count == 1)
                return result + "/" + Wrap(denominator[0], 3);
            return denominator.Count == 0 ? result : result + "/(" + string.Join("*", denominator.Select(d => Wrap(d, 3))) + ")";
        }

        public static string FormatStrict(Expression x)
        {
            // FormatStrict here returns the same text as Format, unlike MathNet.Symbolics, where
            // FormatStrict is a separate printer from Format.
            return Format(x);
        }

        /// <summary>
        /// Binding strength: 1 sum or negative number, 2 product or fraction, 3 power, 4 atom.
        /// </summary>
        private static int Precedence(Expression x)
        {
            if (x.Kind == ExpressionKind.Sum || (x.Kind == ExpressionKind.Number && x.IsNegative))
                return 1;
            if (x.Kind == ExpressionKind.Product || x.IsReciprocal)
                return 2;
            return x.Kind == ExpressionKind.Power ? 3 : 4;
        }

        private static string Wrap(Expression x, int precedence)
        {
            return Precedence(x) < precedence ? "(" + Format(x) + ")" : Format(x);
        }

        /// <summary>
        /// Recursive descent over tokens; a prefix sign binds looser than ^, so -x^2 is -(x^2),
        /// and it may follow any operator, as in 10^-05 and 2 + -3*j.
        /// </summary>
        private sealed class Parser
        {
            private static readonly Regex Token = new Regex(@"\s*((?:[0-9]+\.?[0-9]*|\.[0-9]+)(?:[eE][+-]?[0-9]+)?|[\p{L}_∞][\p{L}\p{Nd}_∞]*|\S)");
            private readonly string[] tokens;
            private int position;

            public Parser(string text)
            {
                this.tokens = Token.Matches(text).Select(match => match.Groups[1].Value).ToArray();
            }

            public Expression ParseAll()
            {
                Expression result = this.Sum();
                if (this.position < this.tokens.Length)
                    throw this.Unexpected();
                return result;
            }

            private Expression Sum()
            {
                Expression result = this.Term();
                while (this.Accept("+") || this.Accept("-"))
                    result = this.tokens[this.position - 1] == "+" ? result + this.Term() : result - this.Term();
                return result;
            }

            private Expression Term()
            {
                Expression result = this.Signed();
                while (this.Accept("*") || this.Accept("/"))
                    result = this.tokens[this.position - 1] == "*" ? result * this.Signed() : result / this.Signed();
                return result;
            }

            private Expression Signed()
            {
                if (this.Accept("-"))
                    return -this.Signed();
                if (this.Accept("+"))
                    return this.Signed();
                Expression atom = this.Atom();
                return this.Accept("^") ? Expression.Pow(atom, this.Signed()) : atom;
            }

            private Expression Atom()
            {
                if (this.position >= this.tokens.Length)
                    throw this.Unexpected();
                string token = this.tokens[this.position++];
                if (char.IsAsciiDigit(token[0]) || (token[0] == '.' && token.Length > 1))
                    return Expression.Number(double.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture), token.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0);
                if (token == "(")
                {
                    Expression inner = this.Sum();
                    this.Expect(")");
                    return inner;
                }
                if (!char.IsLetter(token[0]) && token[0] != '_' && token[0] != '∞')
                {
                    this.position--;
                    throw this.Unexpected();
                }
                if (!this.Accept("("))
                    return Reserved.TryGetValue(token, out string constant) ? new Expression(ExpressionKind.Constant, 0, false, constant) : Expression.Symbol(token);
                Expression arg = this.Sum();
                this.Expect(")");
                if (token == "sqrt")
                    return Expression.Pow(arg, Expression.Number(0.5, false));
                if (EvaluationBase.IsFunction(token))
                    return new Expression(ExpressionKind.Function, 0, false, token, arg);
                throw new FormatException("Unknown function " + token + ".");
            }

            private bool Accept(string token)
            {
                if (this.position >= this.tokens.Length || this.tokens[this.position] != token)
                    return false;
                this.position++;
                return true;
            }

            private void Expect(string token)
            {
                if (!this.Accept(token))
                    throw this.Unexpected();
            }

            private FormatException Unexpected()
            {
                return new FormatException(this.position < this.tokens.Length ? "Unexpected \"" + this.tokens[this.position] + "\" in formula." : "Unexpected end of formula.");
            }
        }
    }
}
