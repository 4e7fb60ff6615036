namespace Peltania.Electronics
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Provides a circuit node.
    /// </summary>
    public class CircuitNode : INotifyPropertyChanged
    {
        /// <summary>
        /// With no wires the first node comes from the symbol node list, taking the second entry
        /// when there are two or more and the first otherwise. With an empty list this indexer
        /// throws.
        /// </summary>
        public SymbolNode FirstNode
        {
            get
            {
                // Once wires exist the start of the first wire wins, whatever the symbol node list
                // holds.
                if (this.wires.Count == 0)
                {
                    int index = 1;
                    if (this.symbolNodes.Count < 2)
                    {
                        index = 0;
                    }
                    return this.symbolNodes[index];
                }
                return this.wires[0].Start;
            }
        }

        private ObservableCollection<Wire> wires;
        public ObservableCollection<Wire> Wires
        {
            get { return this.wires; }
            set { this.wires = value; this.OnPropertyChanged("Wires"); }
        }

        private ObservableCollection<Symbol> symbols;
        public ObservableCollection<Symbol> Symbols 
        { 
            get { return this.symbols; } 
            set
            {
                this.symbols.CollectionChanged -= this.symbols_CollectionChanged;
                this.symbols = value;
                this.symbols.CollectionChanged += this.symbols_CollectionChanged;
                this.OnPropertyChanged("Symbols");
            }
        }

        /// <summary>
        /// Gets a list of Peltania electronic objects from the symbols of the node.
        /// </summary>
        public List<ElectronicObject> Components
        {
            get 
            {
                List<ElectronicObject> components = new List<ElectronicObject>();
                foreach (Symbol entry in this.symbols)
                {
                    components.Add(entry.Component);
                }
                return components; 
            }
        }

        private ObservableCollection<SymbolNode> symbolNodes;
        /// <summary>
        /// Gets a list of Peltania.Electronics.SymbolNode objects belonging to the node.
        /// </summary>
        public ObservableCollection<SymbolNode> SymbolNodes
        {
            get
            {
                // The list is only rebuilt from the wires while it is empty, so a node filled
                // through Add never gets wire ends merged in here.
                if (this.symbolNodes.Count == 0)
                {
                    foreach (Wire wire in this.wires)
                    {
                        // Ends that belong to a NodeSymbol are skipped, so junction points never
                        // appear as symbol nodes or in the label.
                        if (!(wire.Start.Parent is NodeSymbol) && !SymbolNodeExists(wire.Start))
                        {
                            this.symbolNodes.Add(wire.Start);
                        }
                        if (!(wire.End.Parent is NodeSymbol) && !SymbolNodeExists(wire.End))
                        {
                            this.symbolNodes.Add(wire.End);
                        }
                    }
                }
                return this.symbolNodes; 
            }
        }

        private string labelField;
        /// <summary>
        /// Gets the label of the circuit node, built from its symbol nodes in ascending order.
        /// </summary>
        public string Label
        {
            // The label is recomputed on every read, so the cached field only holds the last value
            // produced.
            get { this.labelField = this.GetLabel(); return this.labelField; }
        }

        /// <summary>
        /// Initializes a circuit node
        /// </summary>
        public CircuitNode()
        {
            this.labelField = string.Empty;
            this.wires = new ObservableCollection<Wire>();
            this.symbols = new ObservableCollection<Symbol>();
            this.symbolNodes = new ObservableCollection<SymbolNode>();
            // Removing a symbol from Symbols cascades to its symbol nodes and wires through this
            // handler. The setter moves the subscription to a new collection.
            this.symbols.CollectionChanged += this.symbols_CollectionChanged;
        }

        private void symbols_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //When a symbol is removed, removed the nodes associated with the symbol,
            //then remove the associated wires
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                // Only the first removed item is handled, which matches the single-item removals
                // ObservableCollection raises for Remove and RemoveAt.
                Symbol symbol = e.OldItems[0] as Symbol;
                // Both loops walk backwards so RemoveAt does not shift entries that have not been
                // checked yet.
                for (int i = this.symbolNodes.Count-1; i >=0; i--)
                {
                    if (symbol.ContainsNode(this.symbolNodes[i]))
                    {
                        this.symbolNodes.RemoveAt(i);
                    }
                }

                for (int i = this.wires.Count - 1; i >= 0; i--)
                {
                    // A wire goes if either end sits on the removed symbol. The else branch keeps
                    // a wire from being removed twice.
                    if (symbol.ContainsNode(this.wires[i].Start))
                    {
                        this.wires.RemoveAt(i);                       
                    }
                    else if (symbol.ContainsNode(this.wires[i].End))
                    {
                        this.wires.RemoveAt(i);
                    }
                }
            }
        }

        public override string ToString()
        {
            string s = string.Empty;
            for (int i = 0; i < this.symbols.Count; i++)
            {
                if (this.symbols[i] != null)
                {
                    if (s.Length > 0)
                    {
                        s += "-";
                    }
                    s += this.symbols[i].Label;
                }
            }
            return s;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            CircuitNode node = obj as CircuitNode;
            if (node == null)
            {
                return false;
            }

            // Each symbol here must have a label match in the other node, and the counts must be
            // equal. Duplicate labels can therefore make two different lists compare equal.
            int matches = 0;
            foreach (Symbol s1 in this.symbols)
            {
                bool found = false;
                foreach (Symbol s2 in node.Symbols)
                {
                    if (s1.Label.Equals(s2.Label))
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    matches++;
                }
                else 
                {
                    return false;
                }
            }

            if (matches == this.symbols.Count && this.symbols.Count == node.Symbols.Count)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // The hash stays reference-based, so two nodes that are Equal can still hash
            // differently in dictionaries and sets.
            return base.GetHashCode();
        }


        /// <summary>
        /// Created deep copy of the circuit node, cloning the wires and symbols in the
        /// circuit node.
        /// </summary>
        /// <returns>A CircuitNode object.</returns>
        public CircuitNode Clone()
        {
            CircuitNode retCircuitNode = new CircuitNode();

            foreach (Symbol s in this.symbols)
            {
                // Symbols are added to the private field, so the clone's removal cascade sees
                // them. The symbol nodes are shared with this node, as the cloned wires share
                // their ends, so the clone has the same label.
                retCircuitNode.symbols.Add((s.Clone() as Symbol));
            }

            foreach (SymbolNode node in this.symbolNodes)
            {
                retCircuitNode.symbolNodes.Add(node);
            }

            foreach (Wire wire in this.wires)
            {
                retCircuitNode.Wires.Add((wire.Clone() as Wire));
            }
            return retCircuitNode;
        }

        /// <summary>
        /// Gets a label for the circuit node.
        /// </summary>
        /// <returns>The label for the circuit node, built from its symbol nodes in ascending order.</returns>
        private string GetLabel()
        {
            string retString = string.Empty;

            List<string> nodes = new List<string>();
            foreach (SymbolNode node in this.symbolNodes)
            {
                nodes.Add(node.ToString());
            }

            // Sorting makes the label independent of the order nodes were added. For example,
            // nodes "R2" and "C1" give "C1R2" either way.
            nodes.Sort();

            foreach (string s in nodes)
            {
                retString += s;
            }
            return retString;
        }

        /// <summary>
        /// Determines whether the current circuit node contains another circuit node object.
        /// </summary>
        /// <param name="sender">Circuit node to evaluate.</param>
        /// <returns>True, if the current circuit node contains to the sender circuit node, or false otherwise.</returns>
        public bool Contains(CircuitNode sender)
        {
            bool isMatch = false;
            foreach (SymbolNode node in this.symbolNodes)
            {
                // Matching goes through the sender's label-based Contains, so nodes are compared
                // by ToString text rather than by reference.
                isMatch |= sender.Contains(node);
            }
            return isMatch;
        }

        /// <summary>
        /// Overloaded function for determining if the current circuitnode contains a 
        /// wire based on the circuit node of the wire's node/symbols.
        /// </summary>
        /// <param name="wire">The wire object.</param>
        /// <returns>True, if the wire intersects the circuit node, or false otherwise.</returns>
        public bool Contains(Wire wire)
        {
            return this.Contains(wire.Start) | this.Contains(wire.End);
        }

        /// <summary>
        /// Overloaded method for determining if the current circuit node contains 
        /// a symbol node based on its label value.
        /// </summary>
        /// <param name="symbolNode">Symbol node object to check.</param>
        /// <returns>True, if the symbol node value matches a symbol node, or false otherwise.</returns>
        public bool Contains(SymbolNode symbolNode)
        {
            // Two symbol nodes match when their text forms are equal, even if they are different
            // objects.
            foreach (SymbolNode node in this.symbolNodes)
            {
                if (symbolNode.ToString().Equals(node.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Overloaded method for determinning if the circuit node contains
        /// a symbol based on its new label name.
        /// </summary>
        /// <param name="label">Label of the new symbol to check.</param>
        /// <returns>True, if the label value matches a symbol, or false otherwise.</returns>
        public bool Contains(string label)
        {
            bool found = false;
            foreach (Symbol symbol in this.symbols)
            {
                // Compares against the component label of each symbol, not the graphic label. Any
                // match returns true.
                if (label.Equals(symbol.Component.Label))
                {
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Add a wire and their start and end symbol nodes.
        /// </summary>
        /// <param name="wire">Wire object to add</param>
        public void Add(Wire wire)
        {
            // A wire already held is not added twice, but its end nodes are still passed to Add,
            // which ignores duplicates.
            if (!this.wires.Contains(wire))
            {
                this.wires.Add(wire);
            }
            Add(wire.Start);
            Add(wire.End);
        }

        /// <summary>
        /// Private method for determing whether symbol node exist in the circuit node
        /// </summary>
        /// <param name="sender">Symbol node to add</param>
        /// <returns>True, if the symbol node exist in the current circuit node instance.</returns>
        private bool SymbolNodeExists(SymbolNode sender)
        {
            foreach (SymbolNode node in this.symbolNodes)
            {
                if (sender.Equals(node))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Add a symbol node to the circuit node if the symbol node does not exist.
        /// </summary>
        /// <param name="sender">Symbol node to add.</param>
        public void Add(SymbolNode sender)
        {
            // The parent symbol is added only with a new symbol node, so symbols and symbol nodes
            // stay in step.
            if (!SymbolNodeExists(sender))
            {
                this.symbolNodes.Add(sender);
                if (!this.symbols.Contains(sender.Parent))
                {
                    this.symbols.Add(sender.Parent);
                }
            }
        }

        /// <summary>
        /// Merges the circuit node object into the current one if the objects intersect each other,
        /// symbol-node-wise.
        /// </summary>
        /// <param name="sender">CircuitNode object to merge into the current instance.</param>
        /// <returns>The current CircuitNode instance with the sender.</returns>
        public CircuitNode Merge(CircuitNode sender)
        {
            bool isMatch = false;

            // The sender's wires are added only when the two nodes share a symbol node.
            foreach (SymbolNode node in this.symbolNodes)
            {
                isMatch |= sender.Contains(node);
            }

            if (isMatch)
            {
                foreach (Wire wire in sender.Wires)
                {
                    this.Add(wire);
                }
            }

            return this;
        }


        /// <summary>
        /// Property changed events.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event for notifying all attached functions.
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

    }
}
