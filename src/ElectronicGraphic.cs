namespace Peltania.Electronics
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Provides a wrapper class for displaying wires and symbols
    /// in Peltania.
    /// </summary>
    [XmlInclude(typeof(Symbol))]
    [XmlInclude(typeof(Wire))]
    public class ElectronicGraphic : INotifyPropertyChanged
    {
        /// <summary>
        /// Boolean with value true if the graphic is part of the selection.
        /// </summary>
        [XmlIgnore()]
        public bool IsSelected 
        {
            get { return this.isSelected; }
            set 
            {
                this.isSelected = value;
                this.OnPropertyChanged("IsSelected");
                // Selecting a wire pushes the same selection state to each of its paths so they
                // display together.
                if(this is Wire)
                {
                    Wire wire = this as Wire;
                    if(this.isSelected)
                    {
                        foreach(WirePath p in wire.Paths)
                        {
                            p.IsSelected = true;
                        }
                    }
                    else
                    {
                        foreach(WirePath p in wire.Paths)
                        {
                            p.IsSelected = false;
                        }
                    }
                }
            }
        }
        protected bool isSelected;

        /// <summary>
        /// Gets a value indicating whether the electronic graphic is a symbol.
        /// </summary>
        [XmlIgnore()]
        public bool IsSymbol
        {
            get 
            {
                if (this is Symbol) { return true; }
                return false;
            }
        }

        public override bool Equals(object obj)
        {
            // Only graphics of exactly the same runtime type can be equal. Labels must match
            // before the subtype-specific comparison runs.
            if (obj == null || !obj.GetType().Equals(this.GetType()))
            {
                return false;
            }

            if (obj is ElectronicGraphic)
            {
                ElectronicGraphic eg = obj as ElectronicGraphic;

                if (eg.Label != this.labelField) { return false; }

                // This defers to the subtype's Equals overload taking that subtype; an overload
                // there is needed or this recurses.
                if (this is Symbol) { return (this as Symbol).Equals(eg as Symbol); }
                if (this is Wire) { return (this as Wire).Equals(eg as Wire); }
            }

            return base.Equals(obj); 
        }

        private Guid guidField;
        /// <summary>
        /// Gets/Sets the GUID of the electronic graphic.
        /// </summary>
        public Guid Guid
        {
            get { return guidField; }
            set
            {
                if (!guidField.Equals(value))
                {
                    guidField = value;
                    this.OnPropertyChanged("Guid");
                }
            }
        }

        private string labelField;
        /// <summary>
        /// Gets/Sets the label of the electronic graphic.
        /// </summary>
        public string Label
        {
            get { return this.labelField; }
            set
            {
                if (this.labelField != null)
                {
                    if (!this.labelField.Equals(value))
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

        /// <summary>
        /// Initialize electronic graphic object to default values.
        /// </summary>
        public ElectronicGraphic()
        {
            // Every new graphic gets a fresh Guid, so identity is never empty unless set
            // explicitly.
            this.guidField = Guid.NewGuid();
            this.labelField = string.Empty;
        }

        /// <summary>
        /// Property change event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event for notifiying that a change has been made.
        /// </summary>
        /// <param name="propertyName">The property that was changed.</param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns a shallow copy; Symbol and Wire override it with their own copies.
        /// </summary>
        public virtual ElectronicGraphic Clone()
        {
            return (ElectronicGraphic)this.MemberwiseClone();
        }
        
    }
}
