using System;

namespace Peltania.Electronics
{
    public class ConditionalExpression: global::System.ComponentModel.INotifyPropertyChanged
    {
        private string conditionField;
        
        private string expressionField;
        
        private string negateExpressionField;
        
        public string Condition
        {
            get
            {
                return this.conditionField;
            }
            set
            {
                if ((this.conditionField != null))
                {
                    if ((this.conditionField.Equals(value) != true))
                    {
                        this.conditionField = value;
                        this.OnPropertyChanged("Condition");
                    }
                }
                else
                {
                    this.conditionField = value;
                    this.OnPropertyChanged("Condition");
                }
            }
        }
        
        public string Expression
        {
            get
            {
                return this.expressionField;
            }
            set
            {
                if ((this.expressionField != null))
                {
                    if ((this.expressionField.Equals(value) != true))
                    {
                        this.expressionField = value;
                        this.OnPropertyChanged("Expression");
                    }
                }
                else
                {
                    this.expressionField = value;
                    this.OnPropertyChanged("Expression");
                }
            }
        }
        
        public string NegateExpression
        {
            get
            {
                return this.negateExpressionField;
            }
            set
            {
                if ((this.negateExpressionField != null))
                {
                    if ((this.negateExpressionField.Equals(value) != true))
                    {
                        this.negateExpressionField = value;
                        this.OnPropertyChanged("NegateExpression");
                    }
                }
                else
                {
                    this.negateExpressionField = value;
                    this.OnPropertyChanged("NegateExpression");
                }
            }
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
    }
}
