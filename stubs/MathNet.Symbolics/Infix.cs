// Stand-in for the MathNet.Symbolics library, which the package registry here does not serve:
// the infix parser and printer, written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MathNet.Symbolics
{
    /// <summary>
    /// Reads and writes formulas such as "-j/((50)*tan((90)*pi/180))". Numbers use the invariant
    /// culture; pi, e and j are constants; function names are lower-case.
    /// </summary>
    public static class Infix
    {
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
                    return x.Name + "(" + string.Join(",", x.Args.Select(Format)) + ")";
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
        /// Recursive descent; a prefix sign binds looser than ^, so -x^2 is -(x^2) and 10^-05 works.
        /// </summary>
        private sealed class Parser
        {
            private readonly string text;
            private int position;

            public Parser(string text)
            {
                this.text = text;
            }

            public Expression ParseAll()
            {
                Expression result = this.Sum();
                this.SkipSpace();
                if (this.position < this.text.Length)
                    throw this.Error();
                return result;
            }

            private Expression Sum()
            {
                Expression result = this.Term();
                while (true)
                {
                    if (this.Accept('+'))
                        result = result + this.Term();
                    else if (this.Accept('-'))
                        result = result - this.Term();
                    else
                        return result;
                }
            }

            private Expression Term()
            {
                Expression result = this.Signed();
                while (true)
                {
                    if (this.Accept('*'))
                        result = result * this.Signed();
                    else if (this.Accept('/'))
                        result = result / this.Signed();
                    else
                        return result;
                }
            }

            private Expression Signed()
            {
                if (this.Accept('-'))
                    return -this.Signed();
                if (this.Accept('+'))
                    return this.Signed();
                Expression atom = this.Atom();
                return this.Accept('^') ? Expression.Pow(atom, this.Signed()) : atom;
            }

            private Expression Atom()
            {
                this.SkipSpace();
                char c = this.position < this.text.Length ? this.text[this.position] : '\0';
                Expression result;
                if (char.IsAsciiDigit(c) || c == '.')
                    return this.Number();
                if (this.Accept('(') || this.Accept('|'))
                {
                    result = this.Sum();
                    if (c == '|')
                        result = Expression.Function("abs", result);
                    if (!this.Accept(c == '(' ? ')' : '|'))
                        throw this.Error();
                    return result;
                }
                if (!char.IsLetter(c) && c != '_' && c != '∞')
                    throw this.Error();
                int start = this.position;
                while (this.position < this.text.Length && (char.IsLetterOrDigit(this.text[this.position]) || this.text[this.position] == '_' || this.text[this.position] == '∞'))
                    this.position++;
                string name = this.text.Substring(start, this.position - start);
                if (this.Accept('('))
                {
                    var args = new List<Expression> { this.Sum() };
                    while (this.Accept(','))
                        args.Add(this.Sum());
                    if (!this.Accept(')'))
                        throw this.Error();
                    return this.Function(name, args);
                }
                switch (name)
                {
                    case "pi":
                    case "π":
                        return Expression.Constant("pi");
                    case "e":
                    case "j":
                    case "ComplexInfinity":
                        return Expression.Constant(name);
                    case "Undefined":
                        return Expression.Undefined;
                    case "∞":
                    case "inf":
                    case "oo":
                    case "Infinity":
                        return Expression.Constant("Infinity");
                    default:
                        return Expression.Symbol(name);
                }
            }

            private Expression Function(string name, List<Expression> args)
            {
                if (name == "sqrt" && args.Count == 1)
                    return Expression.Pow(args[0], Expression.Number(0.5, false));
                if (name == "pow" && args.Count == 2)
                    return Expression.Pow(args[0], args[1]);
                if ((args.Count == 1 && EvaluationBase.IsFunction(name)) || (args.Count == 2 && (name == "log" || name == "atan")))
                    return Expression.Function(name, args.ToArray());
                throw new FormatException("Unknown function " + name + " with " + args.Count + " arguments.");
            }

            private Expression Number()
            {
                int start = this.position;
                this.SkipDigits();
                if (this.position < this.text.Length && this.text[this.position] == '.')
                {
                    this.position++;
                    this.SkipDigits();
                }
                int mantissa = this.position;
                if (this.position < this.text.Length && char.ToLowerInvariant(this.text[this.position]) == 'e')
                {
                    this.position++;
                    if (this.position < this.text.Length && (this.text[this.position] == '+' || this.text[this.position] == '-'))
                        this.position++;
                    if (this.SkipDigits() == 0)
                        this.position = mantissa;
                }
                string number = this.text.Substring(start, this.position - start);
                return Expression.Number(double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture), this.position > mantissa || number.Contains('.'));
            }

            private int SkipDigits()
            {
                int start = this.position;
                while (this.position < this.text.Length && char.IsAsciiDigit(this.text[this.position]))
                    this.position++;
                return this.position - start;
            }

            private bool Accept(char c)
            {
                this.SkipSpace();
                if (this.position >= this.text.Length || this.text[this.position] != c)
                    return false;
                this.position++;
                return true;
            }

            private void SkipSpace()
            {
                while (this.position < this.text.Length && char.IsWhiteSpace(this.text[this.position]))
                    this.position++;
            }

            private Exception Error()
            {
                return new FormatException("Cannot parse \"" + this.text + "\" at position " + this.position + ".");
            }
        }
    }
}
