/*
 * Represents a named user variable whose text expression is parsed and evaluated with
 * MathNet.Symbolics against the built-in variables supplied by ExpressionHelper. The
 * IDataErrorInfo indexer checks the name against reserved words and against sibling variables in
 * Parent. For Expression, the indexer also re-evaluates and stores the value as a side effect,
 * raising Value change notifications. EvaluateVariable performs the same evaluation without
 * reporting errors. Property setters raise PropertyChanged only when a value actually changes.
 */
using MathNet.Symbolics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Xml.Serialization;

namespace Peltania.Electronics
{
    public class Variable : IHasParent, IDataErrorInfo, INotifyPropertyChanged
    {
        private string nameField;

        private string expressionField;

        private Complex valueField;

        private string error;

        private bool isTuned;

        /// <summary>
        /// Not written by XmlSerializer; it is set at run time to the owning list, which the
        /// duplicate-name check needs.
        /// </summary>
        [XmlIgnore]
        public object Parent { get; set; }

        /// <summary>
        /// The getter returns null whatever was set; the stored text is returned by the indexer
        /// instead, when none of its checks fails.
        /// </summary>
        public string Error
        {
            get
            {
                return null;
            }
            set
            {
                error = value;
            }
        }

        /// <summary>
        /// A Name that passes every check, and any column name other than Name or Expression,
        /// return the stored error text.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "Name")
                {
                    if (string.IsNullOrEmpty(nameField))
                    {
                        return "Variable name cannot be empty!";
                    }
                    if (!ExpressionHelper.IsVariable(nameField))
                    {
                        return string.Format("Variable {0} is not a valid variable. Please use a different variable name.", nameField);
                    }
                    // Checks run in order, so an empty or malformed name is reported before any
                    // clash with a reserved word.
                    if (ExpressionHelper.CONSTANTS.Any((string x) => nameField == x))
                    {
                        return string.Format("Variable {0} is a reserved constant value. Please use a different variable name.", nameField);
                    }
                    if (ExpressionHelper.GetBuildInVariables().Keys.Any((string x) => nameField == x))
                    {
                        return string.Format("Variable {0} is a reserved constant value. Please use a different variable name.", nameField);
                    }
                    // Parent must be an IList<Variable> that contains this variable, so a count
                    // above one means another entry shares the name. With two entries named x the
                    // count is 2 and both report the error, and a null Parent throws here.
                    if (((IList<Variable>)Parent).Count((Variable x) => x.Name == nameField) > 1)
                    {
                        return "This variable already exists. Please use a different variable name.";
                    }
                }
                if (columnName == "Expression")
                {
                    try
                    {
                        // Reading this column changes state: the evaluated result replaces
                        // valueField and Value listeners are notified, even on success.
                        Expression parsed = Infix.ParseOrThrow(expressionField);
                        FloatingPoint floatingPoint = Evaluate.Evaluate(ExpressionHelper.GetBuildInVariables(), parsed);
                        if (!ExpressionHelper.IsUndefinedOrInfinity(floatingPoint))
                        {
                            valueField = floatingPoint.ComplexValue;
                            // Only real results are accepted: any nonzero imaginary part resets
                            // the value to zero and reports an error, unlike EvaluateVariable,
                            // which keeps complex values.
                            if (valueField.Imaginary != 0.0)
                            {
                                valueField = new Complex(0.0, 0.0);
                                OnPropertyChanged("Value");
                                return "Variable must be a real number.";
                            }
                        }
                        else
                        {
                            // Undefined or infinite results also reset the value to zero.
                            valueField = new Complex(0.0, 0.0);
                            OnPropertyChanged("Value");
                            return "Cannot understand expression or there is an error!";
                        }

                        OnPropertyChanged("Value");
                    }
                    catch (Exception)
                    {
                        // Parse or evaluation exceptions produce the same message and a zero
                        // value.
                        valueField = new Complex(0.0, 0.0);
                        OnPropertyChanged("Value");
                        return "Cannot understand expression or there is an error!";
                    }
                }
                return error;
            }
        }

        /// <summary>
        /// The defaults give an expression of 0 with value 0; the empty name fails the Name check
        /// until a name is set.
        /// </summary>
        public Variable()
        {
            nameField = string.Empty;
            expressionField = "0";
            valueField = new Complex(0.0, 0.0);
            isTuned = false;
        }

        public bool IsTuned
        {
            get
            {
                return isTuned;
            }
            set
            {
                if (!isTuned.Equals(value))
                {
                    isTuned = value;
                    OnPropertyChanged("IsTuned");
                }
            }
        }

        public string Name
        {
            get
            {
                return nameField;
            }
            set
            {
                // A null current name cannot call Equals, so in that case the setter assigns and
                // notifies without comparing.
                if (nameField != null)
                {
                    if (!nameField.Equals(value))
                    {
                        nameField = value;
                        OnPropertyChanged("Name");
                    }
                }
                else
                {
                    nameField = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Expression
        {
            get
            {
                return expressionField;
            }
            set
            {
                // Same null guard as Name.
                if (expressionField != null)
                {
                    if (!expressionField.Equals(value))
                    {
                        expressionField = value;
                        OnPropertyChanged("Expression");
                    }
                }
                else
                {
                    expressionField = value;
                    OnPropertyChanged("Expression");
                }
            }
        }


        /// <summary>
        /// Setting Value directly does not touch Expression, so the next evaluation replaces it
        /// with the expression's result.
        /// </summary>
        public Complex Value
        {
            get
            {
                return valueField;
            }
            set
            {
                if (!valueField.Equals(value))
                {
                    valueField = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Re-reads the current expression and stores its value, or zero when the result is
        /// undefined, infinite or unparsable. Value listeners are notified whether or not the value
        /// changed.
        /// </summary>
        public void EvaluateVariable()
        {
            try
            {
                Expression x = Infix.ParseOrThrow(expressionField);
                FloatingPoint floatingPoint = Evaluate.Evaluate(ExpressionHelper.GetBuildInVariables(), x);
                if (!ExpressionHelper.IsUndefinedOrInfinity(floatingPoint))
                {
                    valueField = floatingPoint.ComplexValue;
                }
                else
                {
                    valueField = new Complex(0.0, 0.0);
                }
                OnPropertyChanged("Value");
            }
            catch (Exception)
            {
                valueField = new Complex(0.0, 0.0);
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Applies to the event's backing delegate field, keeping subscribers out of binary
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means an unsubscribe on another thread, between the check
            // and the call, cannot leave a null to invoke.
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
