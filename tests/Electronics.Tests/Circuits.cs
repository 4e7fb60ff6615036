namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// Builds circuits the way the program does: parts cloned from the catalogue of a
    /// CircuitManager, placed on the diagram and joined by AddWire.
    /// </summary>
    internal static class Circuits
    {
        private static CircuitManager manager;

        /// <summary>
        /// Places a catalogue part (by name) at x, y; ports are numbered P1, P2... as placed.
        /// </summary>
        public static Symbol Place(CircuitDiagram diagram, string name, double x, double y = 0)
        {
            manager = manager ?? new CircuitManager();
            Symbol symbol = new Symbol { Component = manager.Definitions.ElectronicObjectCollection[name].Clone(), X = x, Y = y };
            diagram.Elements.Add(symbol);
            return symbol;
        }

        /// <summary>
        /// As the editor wires: the first pin clicked becomes FromNode, the second ends a wire
        /// routed by the diagram's pathfinder.
        /// </summary>
        public static void Wire(CircuitDiagram diagram, Symbol from, int fromPin, Symbol to, int toPin)
        {
            diagram.FromNode = from.InternalNodes[fromPin];
            diagram.AddWire(new Wire { Pathfinder = diagram.Pathfinder, Start = diagram.FromNode, End = to.InternalNodes[toPin] });
        }

        /// <summary>
        /// P1 - part - P2, the part's left pin (1 for the lumped parts) on P1.
        /// </summary>
        public static HFDiagram Series(string part = "Resistor", int leftPin = 1)
        {
            HFDiagram diagram = new HFDiagram();
            Symbol p1 = Place(diagram, "Port", 0);
            Symbol r = Place(diagram, part, 72);
            Symbol p2 = Place(diagram, "Port", 180);
            Wire(diagram, p1, 0, r, leftPin);
            Wire(diagram, r, 1 - leftPin, p2, 0);
            diagram.CalculateComponents();
            return diagram;
        }

        /// <summary>
        /// P1 and P2 on one node with a resistor to ground; without P2 it is a one-port.
        /// </summary>
        public static HFDiagram Shunt(bool twoPorts = true)
        {
            HFDiagram diagram = new HFDiagram();
            Symbol p1 = Place(diagram, "Port", 0);
            Symbol r = Place(diagram, "Resistor", 72);
            Symbol g = Place(diagram, "Ground", 180, 90);
            Wire(diagram, p1, 0, r, 1);
            Wire(diagram, r, 0, g, 0);
            if (twoPorts)
            {
                Wire(diagram, Place(diagram, "Port", 0, 180), 0, r, 1);
            }
            diagram.CalculateComponents();
            return diagram;
        }

        public static void Sweep(CircuitDiagram diagram, double min, double max, int points)
        {
            diagram.Settings.MinFrequency = min;
            diagram.Settings.MaxFrequency = max;
            diagram.Settings.NumberOfPoints = points;
        }
    }
}
