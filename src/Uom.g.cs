using System;

namespace Peltania.Electronics
{
    public class Uom: global::System.ComponentModel.INotifyPropertyChanged,global::System.IComparable
    {
        private string nameField;

        private string unitField;

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                if ((this.nameField != null))
                {
                    if ((this.nameField.Equals(value) != true))
                    {
                        this.nameField = value;
                        this.OnPropertyChanged("Name");
                    }
                }
                else
                {
                    this.nameField = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }
        
        public string Unit
        {
            get
            {
                return this.unitField;
            }
            set
            {
                if ((this.unitField != null))
                {
                    if ((this.unitField.Equals(value) != true))
                    {
                        this.unitField = value;
                        this.OnPropertyChanged("Unit");
                    }
                }
                else
                {
                    this.unitField = value;
                    this.OnPropertyChanged("Unit");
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

        public override bool Equals(object obj)
        {
            var other = obj as Uom;

            if (other == null)
                return false;

            if (other.Name != this.nameField)
                return false;

            if (other.Unit != this.unitField)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.nameField, this.unitField);
        }

        public int CompareTo(object obj)
        {
            return string.Compare(Name, (obj as Uom).Name);
        }
    }
}
