/*
 * Exercises the component catalogue and how parts turn attribute expressions into values and Y
 * matrices. A CircuitManager loads the built-in and PDK definitions and merges extra model files.
 * Parts placed on an HFDiagram evaluate their attributes with Calculate() and build Y matrix text
 * with Calculate(frequency), which ExpressionHelper then evaluates. The microstrip line is solved
 * in either direction from whichever attribute holds focus. Design variables feed part
 * expressions, and the diagram refuses to remove a variable that a part still references.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Xunit;

namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// The component library: the catalogue files, part values and Y matrices from attribute
    /// expressions, the microstrip line's two-way calculation and design variables.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// An extra model file with one unit and two global attributes, listed Zs before Rs. It
        /// also redefines the built-in Resistor with abbreviation X and adds a two-pin Thermistor
        /// whose R attribute uses the same ohm unit.
        /// </summary>
        private const string Model =
            "<Definitions xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
            "<Uoms><Uom><Name>Ohm</Name><Unit>Ω</Unit></Uom></Uoms>" +
            "<Attributes><Attribute><Name>Zs</Name><Expression>3</Expression><Uom><Name>Ohm</Name><Unit>Ω</Unit></Uom></Attribute>" +
            "<Attribute><Name>Rs</Name><Expression>2</Expression><Uom><Name>Ohm</Name><Unit>Ω</Unit></Uom></Attribute></Attributes>" +
            "<Components>" +
            "<ElectronicObject xsi:type=\"Component\"><Name>Resistor</Name><Category><Name>Lumped</Name></Category><Abbreviation>X</Abbreviation></ElectronicObject>" +
            "<ElectronicObject xsi:type=\"Component\"><Name>Thermistor</Name><Category><Name>Lumped</Name></Category><Abbreviation>TH</Abbreviation>" +
            "<NodeDirections><double>0</double><double>180</double></NodeDirections>" +
            "<Attributes><Attribute><Name>R</Name><Expression>1E3</Expression><Uom><Name>Ohm</Name><Unit>Ω</Unit></Uom></Attribute></Attributes></ElectronicObject>" +
            "</Components></Definitions>";

        [Fact]
        public void CatalogueLoadsDefinitionsThePdkFileAndExtraModels()
        {
            CircuitManager manager = new CircuitManager();
            var parts = manager.Definitions.ElectronicObjectCollection;
            Assert.Equal("P", parts["Port"].Abbreviation);
            Assert.IsType<Ground>(parts["Ground"]);
            Assert.IsType<TLConnect>(parts["MS_Tee"]);
            Assert.IsType<DataItem>(parts["Touchstone"]);
            Assert.True(((TL)parts["MS_Line"]).CanAnalysis());
            // The test expects the PDK definitions file under XDG_DATA_HOME/Peltania/PDKlib/User
            // once a manager exists.
            string pdk = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "Peltania", "PDKlib", "User", "PDKDefinitions.xml");
            Assert.True(File.Exists(pdk));
            Assert.NotNull(manager.PdkDefinitions.ElectronicObjectCollection);
            ElectronicObject[] sorted = { parts["Resistor"], parts["Capacitor"], parts["Port"] };
            // ListExtension.Sort orders the parts by name, as the expected Capacitor, Port,
            // Resistor order shows.
            ListExtension.Sort(sorted);
            Assert.Equal(new[] { "Capacitor", "Port", "Resistor" }, sorted.Select(p => p.Name));

            // The first definition of a name wins; equal units and attributes are not added twice,
            // and new attributes come in name order.
            string file = Path.Combine(TestSetup.NewFolder(), "extra.fpm");
            File.WriteAllText(file, Model);
            int uoms = manager.Definitions.Uoms.Count;
            // The file is loaded twice, so the counts below also prove that a second load adds no
            // duplicates.
            manager.LoadComponents(file);
            manager.LoadComponents(file);
            // The catalogue keeps the built-in Resistor with abbreviation R rather than the file's
            // X.
            Assert.Equal("R", parts["Resistor"].Abbreviation);
            Assert.Equal("Ω", ((Component)parts["Thermistor"]).Attributes[0].Uom.Unit);
            // Ohm already exists in the definitions, so loading the Thermistor's unit leaves the
            // unit count unchanged.
            Assert.Equal(uoms, manager.Definitions.Uoms.Count);
            // The HashSet lookup depends on Uom equality and hashing to find the shared unit.
            Assert.Contains(((Component)parts["Thermistor"]).Attributes[0].Uom, new HashSet<Uom>(manager.Definitions.Uoms));
            // Only Rs and Zs are present, sorted by name, even though the file lists Zs first.
            Assert.Equal(new[] { "Rs", "Zs" }, manager.Definitions.Attributes.Select(a => a.Name));
            Assert.Equal("2", manager.Definitions.AttributeCollection["Rs"].Expression);
        }

        [Fact]
        public void PartValuesAndYMatrixTextComeFromTheAttributeExpressions()
        {
            HFDiagram diagram = new HFDiagram();
            Component capacitor = (Component)Circuits.Place(diagram, "Capacitor", 0).Component;
            // Attribute 0 is the capacitance, 2 pF.
            capacitor.Attributes[0].Expression = "2*1E-12";

            // Calculate() with no frequency evaluates the attributes, and Calculate(1e9) then
            // writes the Y matrix text for 1 GHz.
            capacitor.Calculate();
            capacitor.Calculate(1e9);

            Assert.Equal(2e-12, capacitor.Attributes[0].Value.Real);
            // Y11 of a capacitor is jωC, so at 1 GHz its imaginary part is 2π·1e9·2e-12 ≈ 0.012566
            // S.
            Complex y = ExpressionHelper.EvaluateExpression(capacitor.YMatrixValue[0][0], 1e9);
            Assert.Equal(2 * Math.PI * 1e9 * 2e-12, y.Imaginary, 9);
            // A two-terminal series part has Y21 = −Y11.
            Assert.Equal(-y, ExpressionHelper.EvaluateExpression(capacitor.YMatrixValue[1][0], 1e9));

            // With a shorted node the matrix holds the values, also when no node faces 180 or more.
            capacitor.ShortedNodes.Add(new[] { 0 });
            // With a shorted node, the numeric YMatrix is filled as well as the text.
            capacitor.Calculate(1e9);
            Assert.Equal(y.Imaginary, capacitor.YMatrix[0, 0].Imaginary, 9);
            capacitor.NodeDirections[1] = 90;
            // No pin faces 180 degrees or more once pin 1 faces 90. The 10 second wait makes the
            // test fail rather than hang if Calculate never returns.
            Assert.True(Task.Run(() => capacitor.Calculate(1e9)).Wait(10000));

            // A part variable takes the place of its whole name only, not of the i in pi.
            capacitor.Variables.Add(new VariableFormula("i", 2, null));
            // {0} stands for the attribute value. With i = 2 the entry becomes 2·jωC, while pi
            // stays π.
            capacitor.YMatrixExpression[1][1] = "i*j*2*pi*f*{0}";
            capacitor.Calculate(1e9);
            Assert.Equal(2 * y.Imaginary, ExpressionHelper.EvaluateExpression(capacitor.YMatrixValue[1][1], 1e9).Imaginary, 9);

            // A plain value with neither formula nor expression is kept.
            capacitor.Attributes[0].Expression = null;
            // With Expression null, Calculate() leaves this directly set value in place.
            capacitor.Attributes[0].Value = 3e-12;
            capacitor.Calculate();
            Assert.Equal(3e-12, capacitor.Attributes[0].Value.Real);
        }

        [Fact]
        public void ModelPartWithItsOnlyPinFacingUpIsAnalysed()
        {
            string file = Path.Combine(TestSetup.NewFolder(), "load.fpm");
            // A one-pin load facing 270 degrees, with admittance 1/{0} and R = 50, which gives
            // 0.02 S.
            File.WriteAllText(file, "<Definitions xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Components>" +
                "<ElectronicObject xsi:type=\"Component\"><Name>Load</Name><Category><Name>Lumped</Name></Category><Abbreviation>ZL</Abbreviation>" +
                "<NodeDirections><double>270</double></NodeDirections><BlockWidth>36</BlockWidth><BlockHeight>36</BlockHeight>" +
                "<YMatrixExpression><ArrayOfString><string>1/{0}</string></ArrayOfString></YMatrixExpression>" +
                "<Attributes><Attribute><Name>R</Name><Expression>50</Expression><Uom><Name>Ohm</Name><Unit>Ω</Unit></Uom></Attribute></Attributes>" +
                "</ElectronicObject></Components></Definitions>");
            CircuitManager manager = new CircuitManager();
            manager.LoadComponents(file);
            HFDiagram diagram = new HFDiagram();
            // The catalogue entry is cloned so the placed load does not share state with the
            // definition. It sits at X 90, beside the port.
            Symbol load = new Symbol { Component = manager.Definitions.ElectronicObjectCollection["Load"].Clone(), X = 90 };
            diagram.Elements.Add(load);
            Circuits.Wire(diagram, Circuits.Place(diagram, "Port", 0), 0, load, 0);
            // The components are calculated before the 1 to 2 GHz, two-point sweep builds the
            // frequency list.
            diagram.CalculateComponents();
            Circuits.Sweep(diagram, 1e9, 2e9, 2);

            // A 50 ohm load on the 50 ohm port reflects nothing.
            Assert.True(System.Threading.Tasks.Task.Run(diagram.Plot).Wait(10000));
            // S11 = (ZL−Z0)/(ZL+Z0) = (50−50)/100 = 0 at the first sweep point.
            Assert.Equal(0, diagram.ChartParams["S11"][0].Z.Magnitude, 6);
        }

        [Fact]
        public void MicrostripLineSolvesWidthAndLengthFromImpedanceAndElectricalLengthAndBack()
        {
            HFDiagram diagram = new HFDiagram();
            // The substrate is 1.6 mm thick, given in metres, with a relative permittivity of 4.4.
            diagram.Settings.MicrostripHeight = 0.0016;
            diagram.Settings.MicrostripDielectric = 4.4;
            TL line = (TL)Circuits.Place(diagram, "MS_Line", 0).Component;
            // The line's own variables mirror the diagram's microstrip settings, value for value.
            Assert.Equal(diagram.Settings.Microstrips, line.Variables.Select(v => v.ComplexValue.Real));

            // 50 ohm and 90 degrees at 1 GHz on 1.6 mm FR4.
            line.SetFocus(3);
            line.Attributes[3].Expression = "50";
            // The synthesis gives a width of 3.059 mm and a quarter-wave length of 41.07 mm.
            line.CalculateAt(3);
            Assert.Equal(3.059e-3, line.Attributes[1].Value.Real, 6);
            Assert.Equal(41.07e-3, line.Attributes[2].Value.Real, 5);

            // Shorter line: electrical length and impedance follow from the solved width.
            line.SetFocus(2);
            line.Attributes[2].Expression = "0.02";
            line.CalculateAt(2);
            // The electrical length scales with the length: 90·0.02/0.04107 ≈ 43.83 degrees.
            Assert.Equal(43.83, line.Attributes[4].Value.Real, 2);
            // The result is 50.23 rather than 50 because the analysis starts from the solved
            // width.
            Assert.Equal(50.23, line.Attributes[3].Value.Real, 2);

            // A high impedance takes the narrow-strip branch of the synthesis.
            line.SetFocus(3);
            line.Attributes[3].Expression = "100";
            line.CalculateAt(3);
            // A 100 ohm line needs a much narrower strip, 0.709 mm.
            Assert.Equal(0.709e-3, line.Attributes[1].Value.Real, 6);

            // The same where the decimal separator is a comma; a pair formula that does not parse
            // or evaluate keeps its stored value.
            line.Attributes[1].Variables.Add(new VariableFormula("Q", 5, new ConditionalExpression { Expression = "2*nowhere" }));
            line.Attributes[1].Variables.Add(new VariableFormula("K", 7, new ConditionalExpression { Expression = "2*" }));
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes decimals with a comma. The finally block restores the culture so
                // later tests are unaffected.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                line.CalculateAt(3);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(0.709e-3, line.Attributes[1].Value.Real, 6);
            // The width expression text written under de-DE still evaluates to the same number.
            Assert.Equal(0.709e-3, ExpressionHelper.EvaluateExpression(line.Attributes[1].Expression).Real, 6);
            // Only the last two variables are checked, since the attribute may already carry
            // others.
            Assert.Equal(new Complex[] { 5, 7 }, line.Attributes[1].Variables.Skip(line.Attributes[1].Variables.Count - 2).Select(v => v.ComplexValue));

            // A part variable takes the place of its whole name only, not of the a in tan.
            line.Variables.Add(new VariableFormula("a", 2, null));
            // Prefixing a = 2 doubles Y11.
            line.YMatrixExpression[0][0] = "a*" + line.YMatrixExpression[0][0];
            line.Calculate(1e9);
            double tan = Math.Tan(line.Attributes[4].Value.Real * Math.PI / 180);
            // Y11 of a line is −j·cot(θ)/Z0. With Z0 = 100, θ from attribute 4 converted to
            // radians, and a = 2, the imaginary part is −2/(100·tan θ).
            Assert.Equal(-2 / (100 * tan), ExpressionHelper.EvaluateExpression(line.YMatrixValue[0][0], 1e9).Imaginary, 9);
        }

        [Fact]
        public void DesignVariableFeedsAPartAndCannotBeRemovedWhileInUse()
        {
            HFDiagram diagram = new HFDiagram();
            Component resistor = (Component)Circuits.Place(diagram, "Resistor", 0).Component;
            diagram.AddVariable();
            Variable variable = diagram.Variables[0];
            variable.Name = "Rv";
            variable.Expression = "25";
            // EvaluateVariable must run before the parts calculate so that Rv holds 25.
            variable.EvaluateVariable();
            resistor.Attributes[0].Expression = "2*Rv";

            diagram.CalculateComponents();
            // The expression 2*Rv gives 2·25 = 50.
            Assert.Equal(50, resistor.Attributes[0].Value.Real);

            // The resistor still references Rv, so removal is refused: the variable stays and a
            // warning is recorded.
            diagram.RemoveVariable(0);
            Assert.Single(diagram.Variables);
            Assert.Equal(MessageType.Warning, diagram.LastMessage.Type);

            resistor.Attributes[0].Expression = "50";
            // Once no expression names Rv, the same call removes it.
            diagram.RemoveVariable(0);
            Assert.Empty(diagram.Variables);
        }
    }
}
