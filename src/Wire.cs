/*
 * Models a connection between two SymbolNodes and keeps the WirePath segments that draw it.
 * Setting Start or End reroutes through AddPath, which clears the segments and asks the assigned
 * Pathfinder, or CircuitDiagram.Navigator when none is set, for a horizontal-first route. Freeze
 * is a one-shot flag that lets AddPath skip routing once. A wire's identity comes from its two
 * nodes' text in either order, and Length adds up the segment lengths.
 */
namespace Peltania.Electronics {
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Xml.Serialization;

    public class Wire : ElectronicGraphic, INotifyPropertyChanged {
        // Stands for the base event, so subscribers through the interface also get the
        // notifications of the properties Wire inherits, such as IsSelected.
        public event PropertyChangedEventHandler PropertyChanged {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }
        public virtual void OnPropertyChanged(string propertyName) {
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Freeze is consumed by the next AddPath that finds both labels set, which resets it to
        /// false.
        /// </summary>
        private bool freeze;
        private Pathfinder pathfinder;
        private SymbolNode startField;
        private SymbolNode endField;
        private bool isAcrossSymbol;
        private ObservableCollection<WirePath> pathsField;

        public Wire() {
            this.endField = new SymbolNode();
            this.startField = new SymbolNode();
            this.pathsField = new ObservableCollection<WirePath>();
            this.freeze = false;
        }

        [XmlIgnoreAttribute()]
        public bool Freeze {
            get {
                return freeze;
            }
            set {
                // Freeze and Pathfinder notify on every assignment, even when the value is
                // unchanged.
                freeze = value;
                OnPropertyChanged("Freeze");
            }
        }

        [XmlIgnoreAttribute()]
        public Pathfinder Pathfinder {
            get {
                return pathfinder;
            }
            set {
                pathfinder = value;
                OnPropertyChanged("Pathfinder");
            }
        }

        public string Label {
            get {
                // With either node null the label is empty; otherwise it is start text then end
                // text, so R3 to C1 gives "R3C1".
                if (startField == null || endField == null) {
                    return string.Empty;
                }
                return startField.ToString() + endField.ToString();
            }
        }

        public double Length {
            get {
                // With no segments the sum stays 0.
                double length = 0;
                foreach (var item in pathsField) {
                    length += item.Length;
                }
                return length;
            }
        }

        public SymbolNode Start {
            get {
                return this.startField;
            }
            set {
                // The field is assigned before AddPath runs, so the route is computed from the new
                // node; assigning Start and then End routes twice.
                this.startField = value;
                OnPropertyChanged("Start");
                this.AddPath();
            }
        }

        public SymbolNode End {
            get {
                return endField;
            }
            set {
                this.endField = value;
                OnPropertyChanged("End");
                this.AddPath();
            }
        }

        public bool IsAcrossSymbol {
            get {
                // Only Labels are compared, not indices, so nodes "Q" 1 and "Q" 2 count as the
                // same symbol; both nodes must be non-null.
                if (this.End.Label == this.Start.Label) {
                    return true;
                }
                return false;
            }
        }

        [XmlIgnoreAttribute()]
        public ObservableCollection<WirePath> Paths {
            get {
                return this.pathsField;
            }
            set {
                if ((this.pathsField != null)) {
                    if ((this.pathsField.Equals(value) != true)) {
                        this.pathsField = value;
                        this.OnPropertyChanged("Paths");
                    }
                }
                else {
                    this.pathsField = value;
                    this.OnPropertyChanged("Paths");
                }
            }
        }

        public override string ToString() {
            return this.Label;
        }

        /// <summary>
        /// Direction does not matter: A to B equals B to A. GetHashCode combines both nodes the
        /// same way in either direction, so equal wires hash alike.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            // Exact type comparison rejects subclasses of Wire, unlike an is test.
            if (obj.GetType().Equals(this.GetType()) == false) {
                return false;
            }

            bool matches = false;
            Wire wire = obj as Wire;
            if (wire == null) {
                return false;
            }

            if (this.startField.ToString().Equals(wire.Start.ToString())
                && this.endField.ToString().Equals(wire.End.ToString())) {
                matches = true;
            }

            if (this.startField.ToString().Equals(wire.End.ToString())
                && this.endField.ToString().Equals(wire.Start.ToString())) {
                matches = true;
            }

            return matches;
        }

        public override int GetHashCode() {
            // XOR is symmetric in start and end; a wire whose two ends have the same text hashes
            // to 0.
            return this.startField.ToString().GetHashCode() ^ this.endField.ToString().GetHashCode();
        }

        public override ElectronicGraphic Clone() {
            Wire wire = new Wire();
            // The clone shares the Pathfinder, the Guid and both SymbolNode objects with this
            // wire; only the WirePath segments are cloned.
            wire.Pathfinder = this.pathfinder;
            wire.Guid = this.Guid;
            // The new wire's End has no label yet, so Start's AddPath routes nothing and leaves
            // Freeze set. End's AddPath then clears Freeze without routing, and only the cloned
            // paths are added.
            wire.Freeze = true;  // Prevents the wire paths from being recalculated on initial copy.
            wire.Start = this.startField;
            wire.End = this.endField;
            foreach (var item in this.pathsField) {
                wire.Paths.Add(item.Clone() as WirePath);
            }
            return wire;
        }

        public void AddPath() {
            if (this.startField != null && this.endField != null) {
                // Clearing comes before the label and Freeze checks, so a wire with an unlabeled
                // node, or one that consumes Freeze, is left with no segments until something adds
                // them.
                pathsField.Clear();
                if (this.startField.Label != null && endField.Label != null) {
                    // Freeze must be used when rendering a copied part which already has its wire paths calculated, 
                    // A wire with freeze set to TRUE ignores the CalculateWirePaths step.
                    if (this.freeze) {
                        this.freeze = false;
                        return;
                    }

                    // Pathfinder.Route receives the nodes themselves, while the fallback receives
                    // only their Position values.
                    if (this.pathfinder != null) {
                        foreach (WirePath item in pathfinder.Route(WireDirection.HorizontalFirst, this.startField, this.endField)) {
                            pathsField.Add(item);
                        }
                    }
                    else {
                        foreach (WirePath item in CircuitDiagram.Navigator.GetPaths(WireDirection.HorizontalFirst, this.startField.Position, this.endField.Position)) {
                            pathsField.Add(item);
                        }
                    }
                }
            }
        }

        public void AddPathByPosition(Position startPosition, Position endPosition) {
            // Routes between arbitrary positions, ignoring Freeze, Pathfinder and the nodes; a
            // later AddPath, for example from Refresh or a Start assignment, replaces these
            // segments.
            pathsField.Clear();
            foreach (WirePath item in CircuitDiagram.Navigator.GetPaths(WireDirection.HorizontalFirst, startPosition, endPosition)) {
                pathsField.Add(item);
            }
        }

        public void Refresh() {
            // Refresh is subject to Freeze like any AddPath call: with Freeze set, it clears the
            // segments, resets the flag and routes nothing.
            this.AddPath();
        }

        public bool Contains(WirePath path) {
            foreach (WirePath item in this.pathsField) {
                // Coordinates must match exactly and in the same order, so a segment stored with
                // its ends swapped is not found.
                if (item.X1.Equals(path.X1)
                    && item.X2.Equals(path.X2)
                    && item.Y1.Equals(path.Y1)
                    && item.Y2.Equals(path.Y2)) {
                    return true;
                }
            }
            return false;
        }

        public SymbolNode GetSharedNode(Wire wire) {
            // Nodes compare by their label-and-index text; Start is checked first, so a wire
            // sharing both ends returns Start, and a wire sharing neither gives null.
            if (this.Start.Equals(wire.Start) || this.Start.Equals(wire.End)) {
                return this.Start;
            }
            if (this.End.Equals(wire.Start) || this.End.Equals(wire.End)) {
                return this.End;
            }
            return null;
        }
    }
}
