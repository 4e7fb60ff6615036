using System.Numerics;
using System.Xml.Serialization;

namespace Peltania.Electronics
{
    /// <summary>
    /// A named variable of a part or attribute: a stored value, or a formula evaluated in list
    /// order. The complex value is saved through Real and Imaginary, because Complex does not
    /// survive XML.
    /// </summary>
    public class VariableFormula
    {
        private Complex complexValue;

        public VariableFormula()
        {
        }

        public VariableFormula(string variable, Complex value, ConditionalExpression formula)
        {
            this.Variable = variable;
            this.ComplexValue = value;
            this.Value = Complex.Abs(value);
            this.Formula = formula;
        }

        /// <summary>
        /// The name: letters, then at most two digits.
        /// </summary>
        public string Variable { get; set; }

        /// <summary>
        /// The full result.
        /// </summary>
        [XmlIgnore]
        public Complex ComplexValue
        {
            get { return this.complexValue; }
            set { this.complexValue = value; }
        }

        /// <summary>
        /// The real part of ComplexValue, as saved.
        /// </summary>
        public double Real
        {
            get { return this.complexValue.Real; }
            set { this.complexValue = new Complex(value, this.complexValue.Imaginary); }
        }

        /// <summary>
        /// The imaginary part of ComplexValue, as saved.
        /// </summary>
        public double Imaginary
        {
            get { return this.complexValue.Imaginary; }
            set { this.complexValue = new Complex(this.complexValue.Real, value); }
        }

        /// <summary>
        /// The magnitude, for display.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// The formula; null or an empty expression keeps the stored value.
        /// </summary>
        public ConditionalExpression Formula { get; set; }
    }
}
