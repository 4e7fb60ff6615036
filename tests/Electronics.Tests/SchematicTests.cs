/*
 * Places and wires parts on HFDiagram instances, then checks labels, wire routes, nets, change
 * notices, cloning and saved designs. Two helpers turn a diagram into sorted strings: Nets
 * rebuilds the common nodes first, and Wires lists each wire's end pins. Because both outputs are
 * sorted, diagrams can be compared regardless of the order in which wires or symbols were added.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// Placing and wiring parts on the analysis diagram, and saving and loading designs.
    /// </summary>
    public class SchematicTests
    {
        /// <summary>
        /// Calls FormCommonNodes first, so CommonNodes reflects the current wiring, then joins each
        /// net's sorted labels, for example "R1,R2,R3".
        /// </summary>
        private static string[] Nets(CircuitDiagram diagram)
        {
            diagram.FormCommonNodes();
            return diagram.CommonNodes.Select(n => string.Join(",", n.Symbols.Select(s => s.Label).OrderBy(l => l))).OrderBy(n => n).ToArray();
        }

        private static string[] Wires(CircuitDiagram diagram)
        {
            // Formats each wire as "label position-label position" for its start and end pins, for
            // example "R3 90,18-R1 36,18".
            return diagram.Wires.Select(w => w.Start.Parent.Label + " " + w.Start.Position + "-" + w.End.Parent.Label + " " + w.End.Position).OrderBy(w => w).ToArray();
        }

        [Fact]
        public void PlacedPartsAreNumberedWiredIntoNetsAndRemoved()
        {
            HFDiagram diagram = new HFDiagram();
            Symbol r1 = Circuits.Place(diagram, "Resistor", 0);
            // The two numbers after the part name act as x and y here: R2's pin 1 lands at 90,108,
            // which is 90,90 plus the pin's 0,18 offset.
            Symbol r2 = Circuits.Place(diagram, "Resistor", 90, 90);
            Symbol r3 = Circuits.Place(diagram, "Resistor", 90, 0);
            Assert.Equal(new[] { "R1", "R2", "R3" }, diagram.Symbols.Select(s => s.Label));
            // Pin 0 sits at the right end of the resistor and pin 1 at the left, both at
            // mid-height.
            Assert.Equal(new[] { "36,18", "0,18" }, r1.InternalNodes.Select(n => n.Position.ToString()));

            Circuits.Wire(diagram, r1, 0, r2, 1);
            WirePath[] paths = diagram.Wires.Single().Paths.ToArray();
            // The route from 36,18 to 90,108 spans 54 horizontally and 90 vertically. A total of
            // 144 means the route takes no detour.
            Assert.Equal(54 + 90, paths.Sum(p => p.Length));
            Assert.All(paths, p => Assert.True(p.IsHorizontal || p.X1 == p.X2));
            string[] points = paths.SelectMany(p => new[] { new Position(p.X1, p.Y1).ToString(), new Position(p.X2, p.Y2).ToString() }).ToArray();
            Assert.Contains("36,18", points);
            Assert.Contains("90,108", points);

            // R3's pin is nearer to R1's pin than to R2's, so its wire taps the net there.
            Circuits.Wire(diagram, r3, 1, r2, 1);
            Assert.Equal(new[] { "R1 36,18-R2 90,108", "R3 90,18-R1 36,18" }, Wires(diagram));
            Assert.Contains("R1,R2,R3", Nets(diagram));

            diagram.AddToSelections(r2);
            // Removing R2 also removes the wire that ended on it. The R3 to R1 wire and its net
            // remain.
            diagram.RemoveComponent();
            Assert.Equal(new[] { "R1", "R3" }, diagram.Symbols.Select(s => s.Label));
            Assert.Equal(new[] { "R3 90,18-R1 36,18" }, Wires(diagram));
            Assert.Contains("R1,R3", Nets(diagram));
            // The freed label R2 is given to the next resistor placed.
            Assert.Equal("R2", Circuits.Place(diagram, "Resistor", 90, 90).Label);
        }

        [Fact]
        public void MovedPartTakesItsWholeKeepOutAlong()
        {
            HFDiagram diagram = new HFDiagram();
            Symbol r1 = Circuits.Place(diagram, "Resistor", 0);
            diagram.Pathfinder.Add(r1);
            // Every keep-out flag's x is recorded plus 90, so the whole set must move with the
            // part.
            double[] xs = diagram.Pathfinder.CoorFlags.Select(f => f.Value.X + 90).ToArray();
            diagram.Pathfinder.Offset(r1, 90, 0);
            Assert.Equal(xs, diagram.Pathfinder.CoorFlags.Select(f => f.Value.X));
        }

        [Fact]
        public void PartsAndWiresTellTheirBindingsOfInheritedChanges()
        {
            HFDiagram diagram = Circuits.Shunt();
            var changed = new List<string>();
            ((INotifyPropertyChanged)diagram.Symbols[2].Component).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            ((INotifyPropertyChanged)diagram.Wires[0]).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Each subscription must see exactly one notice: Label from the component, then
            // IsSelected from the wire, then Label from each of the five part types placed in the
            // loop.
            diagram.Symbols[2].Component.Label = "GND";
            diagram.AddToSelections(diagram.Wires[0]);
            foreach (string part in new[] { "Port", "Resistor", "MS_Line", "MS_Tee", "Touchstone" })
            {
                ElectronicObject component = Circuits.Place(diagram, part, 0, 360).Component;
                ((INotifyPropertyChanged)component).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                component.Label = part;
            }
            Assert.Equal(new[] { "Label", "IsSelected", "Label", "Label", "Label", "Label", "Label" }, changed);
        }

        [Fact]
        public void RemovedWireLeavesTheRestOfItsNetAfterATapWasTidiedAway()
        {
            HFDiagram diagram = new HFDiagram();
            Symbol p1 = Circuits.Place(diagram, "Port", 0);
            Symbol p2 = Circuits.Place(diagram, "Port", 180);
            Circuits.Wire(diagram, p1, 0, p2, 0);
            // P3 taps the wire through a free node, which is left with one wire once P1 and P2
            // are gone, and is then tidied away with it.
            diagram.FromNode = Circuits.Place(diagram, "Port", 90, 90).InternalNodes[0];
            // The free node at 90,9 lies on the P1 to P2 wire, which runs along y = 9. It joins
            // P3's pin to that wire.
            diagram.AddWire(new SymbolNode { Position = new Position(90, 9) }, diagram.Wires.Single());
            Symbol p4 = Circuits.Place(diagram, "Port", 0, 270);
            Symbol p5 = Circuits.Place(diagram, "Port", 180, 270);
            Circuits.Wire(diagram, p4, 0, p5, 0);
            Circuits.Wire(diagram, p5, 0, Circuits.Place(diagram, "Port", 180, 360), 0);
            diagram.AddToSelections(p1);
            diagram.AddToSelections(p2);
            diagram.RemoveComponent();
            // With P1 and P2 gone, the free node keeps only P3's wire, so that wire and node are
            // removed too and no P3 wire remains.
            Assert.Equal(new[] { "P4 18,279-P5 198,279", "P5 198,279-P6 198,369" }, Wires(diagram));

            diagram.AddToSelections(diagram.Wires[0]);
            // This removes the P4 to P5 wire. P5 and P6 stay joined.
            diagram.RemoveComponent();
            Assert.Equal(new[] { "P5 198,279-P6 198,369" }, Wires(diagram));
            Assert.Contains("P5,P6", Nets(diagram));
        }

        [Fact]
        public void ClonedDiagramAndNetKeepTheirPartsWiresAndNodes()
        {
            HFDiagram diagram = Circuits.Series();
            CircuitDiagram clone = diagram.Clone();
            Assert.Equal(new[] { "P1", "R1", "P2" }, clone.Symbols.Select(s => s.Label));
            Assert.Equal(Wires(diagram), Wires(clone));
            // Nets runs FormCommonNodes on the original diagram, which fills the CommonNodes read
            // on the next line.
            Assert.Equal(Nets(diagram), Nets(clone));

            CircuitNode net = diagram.CommonNodes[0];
            CircuitNode copy = net.Clone();
            Assert.Equal(net.Label, copy.Label);
            // The copied net still contains the start node of the original net's first wire.
            Assert.True(copy.Contains(net.Wires[0].Start));
        }

        [Fact]
        public void SavedDesignLoadsBackFromZipAndPlainXml()
        {
            HFDiagram diagram = Circuits.Series();
            diagram.Settings.MicrostripDielectric = 4.4;
            Circuits.Place(diagram, "MS_Line", 0, 180);
            Circuits.Place(diagram, "Ground", 180, 180);
            diagram.AddVariable();
            diagram.Variables[0].Name = "Rv";
            diagram.Variables[0].Expression = "25";
            ((Component)diagram.Symbols[1].Component).Attributes[0].Expression = "2*Rv";
            diagram.Settings.SmithFrequencies.Add(new ScientificDouble(1e9));
            diagram.Settings.NoiseParameters.Single().Value.Add(new NoiseParameter { Frequency = 1e9, dB = 1.5 });
            string folder = TestSetup.NewFolder();
            // Wires and nets are captured before saving and compared with each loaded copy.
            string[] wires = Wires(diagram), nets = Nets(diagram);
            // SaveToFile writes plain XML and Save writes a zipped file. Load must accept both.
            diagram.SaveToFile(Path.Combine(folder, "plain.fpx"));
            diagram.Save(Path.Combine(folder, "zipped.fpx"));

            foreach (string file in new[] { "plain.fpx", "zipped.fpx" })
            {
                CircuitDiagram loaded = CircuitDiagram.Load(Path.Combine(folder, file));
                Assert.IsType<HFDiagram>(loaded);
                Assert.Equal(new[] { "P1", "R1", "P2", "MLIN1", "G1" }, loaded.Symbols.Select(s => s.Label));
                Assert.Equal(wires, Wires(loaded));
                Assert.Equal(nets, Nets(loaded));
                // R1's expression 2*Rv gives 50 only if the design variable was saved and
                // reloaded.
                Assert.Equal(50, ((Component)loaded.Symbols[1].Component).Attributes[0].Value.Real);
                Assert.Equal(50, ((TL)loaded.Symbols[3].Component).Attributes[3].Value.Real);
                Assert.Equal(4.4, loaded.Settings.MicrostripDielectric);
                var noise = loaded.Settings.NoiseParameters.Single();
                Assert.Equal(1e9, noise.Key.Value);
                Assert.Equal(1.5, noise.Value.Single().dB);
            }
        }
    }
}
