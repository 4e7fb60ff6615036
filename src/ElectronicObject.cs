using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace Peltania.Electronics
{
    /// <summary>
    /// XmlSerializer writes and reads these subclasses in a Components list only because they are
    /// listed here; another subclass needs its own entry.
    /// </summary>
    [XmlInclude(typeof(Component))]
    [XmlInclude(typeof(TL))]
    [XmlInclude(typeof(Port))]
    [XmlInclude(typeof(Ground))]
    public class ElectronicObject : ElectronicBase, global::System.ComponentModel.INotifyPropertyChanged,global::System.IComparable
    {
        private global::System.Guid guidField;

        private string nameField;

        private Category categoryField;

        private string abbreviationField;

        private string labelField;

        private Complex valueField;

        private string tagField;

        private string symbolField;
        
        private string iconField;

        private ObservableCollection<double> nodeDirectionsField;
        
        public ElectronicObject()
        {
            // NodeDirections and Category start non-null, so Clone can copy the directions without
            // a null check.
            this.nodeDirectionsField = new ObservableCollection<double>();
            this.categoryField = new Category();
        }
        
        public global::System.Guid Guid
        {
            get
            {
                return this.guidField;
            }
            set
            {
                if ((this.guidField.Equals(value) != true))
                {
                    this.guidField = value;
                    this.OnPropertyChanged("Guid");
                }
            }
        }
        
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                // A null field accepts any value with an event, even another null; a non-null
                // field raises on a change to null too. The same pattern guards every string
                // below.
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
        
        public Category Category
        {
            get
            {
                return this.categoryField;
            }
            set
            {
                if ((this.categoryField != null))
                {
                    // Equality is whatever Category.Equals decides.
                    if ((this.categoryField.Equals(value) != true))
                    {
                        this.categoryField = value;
                        this.OnPropertyChanged("Category");
                    }
                }
                else
                {
                    this.categoryField = value;
                    this.OnPropertyChanged("Category");
                }
            }
        }
        
        public string Abbreviation
        {
            get
            {
                return this.abbreviationField;
            }
            set
            {
                if ((this.abbreviationField != null))
                {
                    if ((this.abbreviationField.Equals(value) != true))
                    {
                        this.abbreviationField = value;
                        this.OnPropertyChanged("Abbreviation");
                    }
                }
                else
                {
                    this.abbreviationField = value;
                    this.OnPropertyChanged("Abbreviation");
                }
            }
        }

        public string Label
        {
            get
            {
                return this.labelField;
            }
            set
            {
                if ((this.labelField != null))
                {
                    if ((this.labelField.Equals(value) != true))
                    {
                        this.labelField = value;
                        this.OnPropertyChanged("Label");
                    }
                }
                else
                {
                    this.labelField = value;
                    this.OnPropertyChanged("Label");
                }
            }
        }

        public Complex Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                if ((this.valueField.Equals(value) != true))
                {
                    this.valueField = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }
        
        public string Tag
        {
            get
            {
                return this.tagField;
            }
            set
            {
                if ((this.tagField != null))
                {
                    if ((this.tagField.Equals(value) != true))
                    {
                        this.tagField = value;
                        this.OnPropertyChanged("Tag");
                    }
                }
                else
                {
                    this.tagField = value;
                    this.OnPropertyChanged("Tag");
                }
            }
        }
        
        public string Icon
        {
            get
            {
                return this.iconField;
            }
            set
            {
                if ((this.iconField != null))
                {
                    if ((this.iconField.Equals(value) != true))
                    {
                        this.iconField = value;
                        this.OnPropertyChanged("Icon");
                    }
                }
                else
                {
                    this.iconField = value;
                    this.OnPropertyChanged("Icon");
                }
            }
        }
        
        public string Symbol
        {
            get
            {
                return this.symbolField;
            }
            set
            {
                if ((this.symbolField != null))
                {
                    if ((this.symbolField.Equals(value) != true))
                    {
                        this.symbolField = value;
                        this.OnPropertyChanged("Symbol");
                    }
                }
                else
                {
                    this.symbolField = value;
                    this.OnPropertyChanged("Symbol");
                }
            }
        }
        
        public ObservableCollection<double> NodeDirections
        {
            get
            {
                return this.nodeDirectionsField;
            }
            set
            {
                if ((this.nodeDirectionsField != null))
                {
                    // ObservableCollection does not override Equals, so any other collection
                    // instance replaces this one, even with the same items.
                    if ((this.nodeDirectionsField.Equals(value) != true))
                    {
                        this.nodeDirectionsField = value;
                        this.OnPropertyChanged("NodeDirections");
                    }
                }
                else
                {
                    this.nodeDirectionsField = value;
                    this.OnPropertyChanged("NodeDirections");
                }
            }
        }

        private int blockWidth;

        public int BlockWidth
        {
            get
            {
                return this.blockWidth;
            }
            set
            {
                if ((this.blockWidth.Equals(value) != true))
                {
                    this.blockWidth = value;
                    this.OnPropertyChanged("BlockWidth");
                }
            }
        }

        private int blockHeight;

        public int BlockHeight
        {
            get
            {
                return this.blockHeight;
            }
            set
            {
                if ((this.blockHeight.Equals(value) != true))
                {
                    this.blockHeight = value;
                    this.OnPropertyChanged("BlockHeight");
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

        public override string ToString()
        {
            // A null Label gives "[]".
            return string.Format("[{0}]", Label);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // The runtime types must match exactly, so a Ground never equals a plain
            // ElectronicObject with the same fields.
            if (!obj.GetType().Equals(GetType()))
                return false;

            if(obj is ElectronicObject)
            {
                var other = obj as ElectronicObject;

                // Category, Symbol, Icon, Tag, NodeDirections and the block sizes take no part in
                // equality.
                if (other.Abbreviation != abbreviationField)
                    return false;

                if (other.Guid != guidField)
                    return false;

                if (other.Label != labelField)
                    return false;

                if (other.Name != nameField)
                    return false;

                if (other.Value != valueField)
                    return false;

                if (this is Component)
                    return (this as Component).Equals(obj);
            }            

            return base.Equals(obj);
        }

        public int CompareTo(object obj)
        {
            // Name must be non-null and obj an ElectronicObject, or this throws. Equal names fall
            // back to the Guid, so two parts named alike still get a fixed order.
            int result = Name.CompareTo((obj as ElectronicObject).Name);
            return result != 0 ? result : Guid.CompareTo((obj as ElectronicObject).Guid);
        }

        /// <summary>
        /// A plain object has nothing to calculate; Component, TL and data items override this.
        /// </summary>
        public override void Calculate(double f) { }

        public override ElectronicObject Clone()
        {
            // Only a Ground keeps its type; any other subclass that calls this gets a plain
            // ElectronicObject back.
            var other = new ElectronicObject();

            // Special case for \xml{Ground}
            if(this is Ground)
                other = new Ground();
            
            other.Name = nameField;
            other.Abbreviation = abbreviationField;
            // Category is shared with the original, not copied; a change to it shows in both.
            other.Category = categoryField;
            // The clone keeps the Guid, so both carry the same identity.
            other.Guid = guidField;
            other.Label = labelField;
            other.Symbol = symbolField;
            other.Icon = iconField;
            // The directions are copied item by item, so the clone owns its own collection.
            foreach (var direction in nodeDirectionsField)
            {
                other.NodeDirections.Add(direction);
            }
            other.Tag = tagField;
            // These setters raise PropertyChanged on a new object that has no subscribers yet.
            other.Value = valueField;
            other.BlockHeight = blockHeight;
            other.BlockWidth = blockWidth;
            return other;
        }
    }
}
