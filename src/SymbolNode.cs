/*
 * Represents a connection point on a Symbol, identified by a label and an index, with absolute and
 * relative positions, a selection state and a direction angle. Setters notify through
 * PropertyChanged only on real changes, and the members marked XmlIgnore stay out of XML output,
 * leaving Label, Index, Parent and Position to be serialized. Bearing combines the direction with
 * the parent's Rotation to pick the PinSide the pin faces. Equality and hashing both rest on the
 * label-plus-index text from ToString.
 */
namespace Peltania.Electronics {
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    
    
    public class SymbolNode : INotifyPropertyChanged {
        
        private string labelField;     
        private int indexField;
        private Symbol parentField;
        private Position positionField;
        private Position relativePositionField;
        private bool isSelected;
        private double direction;
        private PinSide bearing;

        /// <summary>
        /// A node built here gets a placeholder Symbol and Position but keeps a null Label and
        /// RelativePosition; Wire.AddPath routes nothing while either of its nodes has a null
        /// Label.
        /// </summary>
        public SymbolNode() {
            this.parentField = new Symbol();
            this.positionField = new Position();
        }

        public string Label {
            get {
                return this.labelField;
            }
            set {
                // When the stored label is null, the value is stored and notified without
                // comparison, even if it is null again; otherwise string.Equals decides.
                if ((this.labelField != null)) {
                    if ((this.labelField.Equals(value) != true)) {
                        this.labelField = value;
                        this.OnPropertyChanged("Label");
                    }
                }
                else {
                    this.labelField = value;
                    this.OnPropertyChanged("Label");
                }
            }
        }

        public int Index {
            get {
                return this.indexField;
            }
            set {
                if ((this.indexField.Equals(value) != true)) {
                    this.indexField = value;
                    this.OnPropertyChanged("Index");
                }
            }
        }
        
        public Symbol Parent {
            get {
                return this.parentField;
            }
            set {
                // Equality here uses whatever Equals the Symbol type provides; a null current
                // parent skips the comparison.
                if ((this.parentField != null)) {
                    if ((this.parentField.Equals(value) != true)) {
                        this.parentField = value;
                        this.OnPropertyChanged("Parent");
                    }
                }
                else {
                    this.parentField = value;
                    this.OnPropertyChanged("Parent");
                }
            }
        }

        public Position Position {
            get {
                return this.positionField;
            }
            set {
                if ((this.positionField != null)) {
                    if ((this.positionField.Equals(value) != true)) {
                        this.positionField = value;
                        this.OnPropertyChanged("Position");
                    }
                }
                else {
                    this.positionField = value;
                    this.OnPropertyChanged("Position");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        /// <summary>
        /// RelativePosition, IsSelected, Direction and Bearing are excluded from XML serialization,
        /// so after deserialization through the parameterless constructor RelativePosition is null,
        /// IsSelected false and Direction 0.
        /// </summary>
        [XmlIgnoreAttribute()]
        public Position RelativePosition {
            get {
                return this.relativePositionField;
            }
            set {
                if ((this.relativePositionField != null)) {
                    if ((this.relativePositionField.Equals(value) != true)) {
                        this.relativePositionField = value;
                        this.OnPropertyChanged("RelativePosition");
                    }
                }
                else {
                    this.relativePositionField = value;
                    this.OnPropertyChanged("RelativePosition");
                }
            }
        }

        [XmlIgnoreAttribute()]
        public bool IsSelected {
            get {
                return this.isSelected;
            }
            set {
                if ((this.isSelected.Equals(value) != true)) {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Bearing reads this angle against thresholds at 45, 135, 225 and 315 without normalizing
        /// it, so -10 falls in the &lt;=45 band and 400 in the &gt;=315 band.
        /// </summary>
        [XmlIgnoreAttribute()]
        public double Direction {
            get {
                return this.direction;
            }
            set {
                if ((this.direction.Equals(value) != true)) {
                    this.direction = value;
                    this.OnPropertyChanged("Direction");
                }
            }
        }

        [XmlIgnoreAttribute()]
        public PinSide Bearing {
            get {
                // The direction is first sorted into four bands: >=315 or <=45 as Right, (225,315)
                // as Top, [135,225] as Left and (45,135) as Bottom. The parent's Rotation then
                // turns that side: 90 maps Right to Bottom, Bottom to Left, Left to Top and Top to
                // Right; 180 swaps opposite sides; 270 turns the other way. For example, direction
                // 100 with Rotation 90 is Bottom turned to Left. Parent must be non-null, or
                // reading Bearing throws.
                switch (Parent.Rotation) {
                    case 0: 
                        if (((direction >= 315) 
                                    || (direction <= 45))) {
                            return PinSide.Right;
                        }
                        else if ((direction < 315 
                                    && (direction > 225))) {
                            return PinSide.Top;
                        }
                        else if ((direction <= 225 
                                    && (direction >= 135))) {
                            return PinSide.Left;
                        }
                        else if ((direction < 135 
                                    && (direction > 45))) {
                            return PinSide.Bottom;
                        }
                        else {
                            // Only a NaN direction reaches this branch, since every real number
                            // falls in one of the four bands above.
                            return PinSide.Right;
                        }
                    case 90: 
                        if (((direction >= 315) 
                                    || (direction <= 45))) {
                            return PinSide.Bottom;
                        }
                        else if ((direction < 315 
                                    && (direction > 225))) {
                            return PinSide.Right;
                        }
                        else if ((direction <= 225 
                                    && (direction >= 135))) {
                            return PinSide.Top;
                        }
                        else if ((direction < 135 
                                    && (direction > 45))) {
                            return PinSide.Left;
                        }
                        else {
                            return PinSide.Bottom;
                        }
                    case 180: 
                        if (((direction >= 315) 
                                    || (direction <= 45))) {
                            return PinSide.Left;
                        }
                        else if ((direction < 315 
                                    && (direction > 225))) {
                            return PinSide.Bottom;
                        }
                        else if ((direction <= 225 
                                    && (direction >= 135))) {
                            return PinSide.Right;
                        }
                        else if ((direction < 135 
                                    && (direction > 45))) {
                            return PinSide.Top;
                        }
                        else {
                            return PinSide.Left;
                        }
                    case 270: 
                        if (((direction >= 315) 
                                    || (direction <= 45))) {
                            return PinSide.Top;
                        }
                        else if ((direction < 315 
                                    && (direction > 225))) {
                            return PinSide.Left;
                        }
                        else if ((direction <= 225 
                                    && (direction >= 135))) {
                            return PinSide.Bottom;
                        }
                        else if ((direction < 135 
                                    && (direction > 45))) {
                            return PinSide.Right;
                        }
                        else {
                            return PinSide.Top;
                        }
                    // Any rotation not listed, such as 45 or -90, falls back to the same mapping
                    // as 0.
                    default: 
                        if (((direction >= 315) 
                                    || (direction <= 45))) {
                            return PinSide.Right;
                        }
                        else if ((direction < 315 
                                    && (direction > 225))) {
                            return PinSide.Top;
                        }
                        else if ((direction <= 225 
                                    && (direction >= 135))) {
                            return PinSide.Left;
                        }
                        else if ((direction < 135 
                                    && (direction > 45))) {
                            return PinSide.Bottom;
                        }
                        else {
                            return PinSide.Right;
                        }
                }
            }
        }

        /// <summary>
        /// This constructor writes the fields directly, so no PropertyChanged fires, and it gives
        /// the node fresh Position and RelativePosition objects while keeping symbol exactly as
        /// passed.
        /// </summary>
        public SymbolNode(Symbol symbol, string label, int index, double angle) {
            this.labelField = label;
            this.indexField = index;
            this.parentField = symbol;
            this.isSelected = false;
            this.direction = angle;
            this.positionField = new Position();
            this.relativePositionField = new Position();
        }

        public override string ToString() {
            // A null label formats as an empty string, so ToString is then the index alone; label
            // "R" with index 3 gives "R3".
            return string.Format("{0}{1}", labelField, indexField.ToString());
        }

        /// <summary>
        /// The is test also admits subclasses of SymbolNode, and two nodes are equal whenever their
        /// ToString texts match, regardless of Parent or positions.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (obj is SymbolNode == false) {
                return false;
            }

            return this.ToString().Equals((obj as SymbolNode).ToString());
        }

        public override int GetHashCode() {
            // Hashing the same text that Equals compares keeps equal nodes hashing alike; changing
            // Label or Index changes both, so a node should not be mutated while held in a
            // hash-based collection.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Assigns without the comparison or notification the Parent setter performs.
        /// </summary>
        public void SetParent(Symbol parent) {
            parentField = parent;
        }
    }
}
