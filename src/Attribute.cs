using System;
using System.Collections.ObjectModel;
using System.Numerics;
using System.Xml.Serialization;

namespace Peltania.Electronics
{
    /// <summary>
    /// One parameter of a part: a name, a unit, the expression the user typed and its value. The
    /// value is recomputed from the expression, because Complex does not survive XML.
    /// </summary>
    public class Attribute : global::System.ComponentModel.INotifyPropertyChanged, global::System.IComparable
    {
        private string nameField;

        private Uom uomField;

        private Complex valueField;

        private string expressionField;

        private ConditionalExpression formulaField;

        private ObservableCollection<VariableFormula> variablesField;

        /// <summary>
        /// Formula and Variables are never null after this constructor.
        /// </summary>
        public Attribute()
        {
            this.formulaField = new ConditionalExpression();
            this.variablesField = new ObservableCollection<VariableFormula>();
        }

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                if (!string.Equals(this.nameField, value))
                {
                    this.nameField = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        public Uom Uom
        {
            get
            {
                return this.uomField;
            }
            set
            {
                if (!object.Equals(this.uomField, value))
                {
                    this.uomField = value;
                    this.OnPropertyChanged("Uom");
                }
            }
        }

        /// <summary>
        /// A change of value marks the attribute as modified.
        /// </summary>
        public Complex Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                if (!this.valueField.Equals(value))
                {
                    this.valueField = value;
                    this.Modified = true;
                    this.OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// A change of expression marks the attribute as modified.
        /// </summary>
        public string Expression
        {
            get
            {
                return this.expressionField;
            }
            set
            {
                if (!string.Equals(this.expressionField, value))
                {
                    this.expressionField = value;
                    this.Modified = true;
                    this.OnPropertyChanged("Expression");
                }
            }
        }

        /// <summary>
        /// The value before the last user edit; a derived result sets it equal to Value.
        /// </summary>
        [XmlIgnore]
        public Complex OldValue { get; set; }

        /// <summary>
        /// The expression before the last user edit; a derived result sets it equal to Expression.
        /// </summary>
        [XmlIgnore]
        public string OldExpression { get; set; }

        /// <summary>
        /// True for the attribute the user is editing.
        /// </summary>
        [XmlIgnore]
        public bool IsFocus { get; set; }

        /// <summary>
        /// Set when Value or Expression changes, until cleared.
        /// </summary>
        [XmlIgnore]
        public bool Modified { get; set; }

        /// <summary>
        /// False means a nonzero imaginary part is an error.
        /// </summary>
        public bool IsComplex { get; set; }

        public bool IsDisplay { get; set; }

        public string Display { get; set; }

        /// <summary>
        /// The formula that derives this attribute from the others; its Expression is null when
        /// there is none.
        /// </summary>
        public ConditionalExpression Formula
        {
            get
            {
                return this.formulaField;
            }
            set
            {
                this.formulaField = value;
                this.OnPropertyChanged("Formula");
            }
        }

        /// <summary>
        /// Variables evaluated in order before the formula.
        /// </summary>
        public ObservableCollection<VariableFormula> Variables
        {
            get
            {
                return this.variablesField;
            }
        }

        /// <summary>
        /// Shows the attribute when it carries the part's own abbreviation, such as R on a
        /// resistor, and hides it otherwise.
        /// </summary>
        public bool IsPrimaryDisplay(string abbreviation)
        {
            this.IsDisplay = this.nameField == abbreviation;
            return this.IsDisplay;
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            global::System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if ((handler != null))
            {
                handler(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Equal when Name, Expression and Value are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Attribute;

            if (other == null)
                return false;

            return other.Name == this.nameField && other.Expression == this.expressionField && other.Value == this.valueField;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.nameField, this.expressionField, this.valueField);
        }

        /// <summary>
        /// Orders attributes by Name.
        /// </summary>
        public int CompareTo(object obj)
        {
            return string.Compare(this.nameField, (obj as Attribute).Name, StringComparison.Ordinal);
        }
    }
}
