/*
 * Builds small circuits through Circuits, sets a frequency sweep, and compares the plotted or
 * calculated chart data with closed-form values for a resistor, a line, an inductor and a
 * Touchstone block. After editing a part's attribute, the tests call CalculateComponents before
 * plotting. Plot fills ChartParams, and on a Smith chart also CircleCharts, from the chart type
 * and Y axis in force. Calculate gives a single value for a key and frequency. AssertAll works
 * here because these parts give the same parameter at every frequency. The one culture switch is
 * undone in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using Xunit;

namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// The analysis diagram: sweep, chart types, cursor values, group delay, Smith circles,
    /// validation and the Touchstone data block.
    /// </summary>
    public class AnalysisTests
    {
        /// <summary>
        /// Checks the number of points in one chart series, then checks every point's complex value
        /// against the expected value to six decimal places.
        /// </summary>
        private static void AssertAll(HFDiagram diagram, string key, Complex expected, int points)
        {
            Assert.Equal(points, diagram.ChartParams[key].Count);
            foreach (DataPoint point in diagram.ChartParams[key])
            {
                Assert.Equal(expected.Real, point.Z.Real, 6);
                Assert.Equal(expected.Imaginary, point.Z.Imaginary, 6);
            }
        }

        [Fact]
        public void SeriesAndShuntResistorsGiveTheirSParametersAtEveryFrequency()
        {
            HFDiagram series = Circuits.Series();
            // Eleven points from 1 to 2 GHz are 0.1 GHz apart, so index 5 is 1.5 GHz and index 10
            // is the end frequency.
            Circuits.Sweep(series, 1e9, 2e9, 11);
            series.Plot();
            // 1/3 and 2/3 are what R/(R + 2·Z0) and 2·Z0/(R + 2·Z0) give for R = Z0, and they are
            // the same in both directions.
            AssertAll(series, "S11", 1.0 / 3, 11);
            AssertAll(series, "S22", 1.0 / 3, 11);
            AssertAll(series, "S21", 2.0 / 3, 11);
            AssertAll(series, "S12", 2.0 / 3, 11);
            // Y holds the value in dB: 20·log10(1/3) = -9.54 and 20·log10(2/3) = -3.52.
            Assert.Equal(-9.54, series.ChartParams["S11"][5].Y, 2);
            Assert.Equal(-3.52, series.ChartParams["S21"][5].Y, 2);
            Assert.Equal(1e9, series.ChartParams["S21"][0].X);
            Assert.Equal(2e9, series.ChartParams["S21"][10].X);
        }

        [Fact]
        public void EditedOrTunedTransmissionLineGivesTheNextPlotItsNewLength()
        {
            // A 50 Ω line between 50 Ω ports: S21 = e^(-jθ), θ = EL at F.
            HFDiagram diagram = Circuits.Series("MS_Line");
            // Three points from 0.5 to 1.5 GHz put index 1, the point s21 reads, at 1 GHz.
            Circuits.Sweep(diagram, 0.5e9, 1.5e9, 3);
            // Each call plots again first, so it sees whatever length the line was given since the
            // previous call.
            Func<Complex> s21 = () => { diagram.Plot(); return diagram.ChartParams["S21"][1].Z; };
            // quarter is e^(-jπ/2) = -j for 90°; eighth is e^(-jπ/4) ≈ 0.7071 - 0.7071j for 45°.
            Complex quarter = new Complex(0, -1), eighth = Complex.FromPolarCoordinates(1, -Math.PI / 4);
            Assert.Equal(quarter.Imaginary, s21().Imaginary, 6);

            TL line = (TL)diagram.Symbols[1].Component;
            line.SetFocus(4);
            line.Attributes[4].Expression = "45";
            // The new text is turned into a value by CalculateAt for attribute 4, then
            // CalculateComponents rebuilds the diagram; both come before the next plot.
            line.CalculateAt(4);
            diagram.CalculateComponents();
            Assert.Equal(eighth.Real, s21().Real, 6);

            // The length attribute now names a variable, so it follows that variable's value.
            line.Attributes[4].Expression = "ELv";
            diagram.AddVariableCommand.Execute(null);
            // Single also checks that the command added exactly one variable to the empty list.
            Variable length = diagram.Variables.Single();
            length.Name = "ELv";
            length.Expression = "90";
            // EvaluateVariable turns the expression into the value 90 before the components are
            // recalculated, which brings back the quarter-wave result.
            length.EvaluateVariable();
            diagram.CalculateComponents();
            Assert.Equal(quarter.Real, s21().Real, 6);
            // Once the variable is tuned, setting Value is enough: no CalculateComponents call
            // comes before the next plot, yet it shows the 45° line.
            length.IsTuned = true;
            length.Value = 45;
            Assert.Equal(eighth.Imaginary, s21().Imaginary, 6);
        }

        [Fact]
        public void ChartTypesAxesAndOnePortsFollowTheDiagram()
        {
            HFDiagram diagram = Circuits.Series();
            Circuits.Sweep(diagram, 1e9, 2e9, 2);
            // A series R has Y = [[1/R, -1/R], [-1/R, 1/R]], which gives 0.02 S and -0.02 S for R
            // = 50 Ω.
            diagram.ChartTypeSelection = ChartType.YParams;
            diagram.Plot();
            AssertAll(diagram, "Y11", 0.02, 2);
            AssertAll(diagram, "Y21", -0.02, 2);

            // A passive series resistor is unconditionally stable at the edge: K = 1, |Δ| = 1/3.
            diagram.ChartTypeSelection = ChartType.LinearChart;
            diagram.YAxis = YAxis.KFactor;
            diagram.Plot();
            AssertAll(diagram, "KFactor", 1, 2);
            // Δ = S11·S22 - S12·S21 = 1/9 - 4/9 = -1/3, so |Δ| = 1/3.
            AssertAll(diagram, "|Δ|", 1.0 / 3, 2);
            diagram.YAxis = YAxis.VSWR;
            diagram.Plot();
            // VSWR = (1 + |S11|)/(1 - |S11|) = (4/3)/(2/3) = 2.
            AssertAll(diagram, "VSWR", 2, 2);

            HFDiagram shunt = Circuits.Shunt();
            shunt.ChartTypeSelection = ChartType.ZParams;
            Circuits.Sweep(shunt, 1e9, 2e9, 2);
            shunt.Plot();
            // With both ports on one node and the resistor to ground, Z11 is the shunt resistance.
            AssertAll(shunt, "Z11", 50, 2);

            // One port into 25 Ω: S11 = -1/3, Y11 = 0.04 S.
            HFDiagram onePort = Circuits.Shunt(false);
            ((Component)onePort.Symbols[1].Component).Attributes[0].Expression = "25";
            // CalculateComponents follows the edit, so the plot uses 25 Ω.
            onePort.CalculateComponents();
            Circuits.Sweep(onePort, 1e9, 2e9, 2);
            onePort.Plot();
            // S11 = (25 - 50)/(25 + 50) = -1/3.
            AssertAll(onePort, "S11", -1.0 / 3, 2);
            onePort.ChartTypeSelection = ChartType.YParams;
            onePort.YAxis = YAxis.Real;
            // Calculate needs no Plot. It picks the quantity from the chart type and Y axis in
            // force, here the real part of Y11 = 1/25 S.
            Assert.Equal(0.04, (double)onePort.Calculate("Y11", 1e9), 6);
        }

        [Fact]
        public void CursorValuesAndGroupDelayOfASeriesInductor()
        {
            HFDiagram resistor = Circuits.Series();
            // With no Y axis set, Calculate returns dB, as -3.52 for |S21| = 2/3 shows; Magnitude
            // then gives the linear 1/3.
            Assert.Equal(-3.52, (double)resistor.Calculate("S21", 1e9), 2);
            resistor.YAxis = YAxis.Magnitude;
            Assert.Equal(1.0 / 3, (double)resistor.Calculate("S22", 1e9), 6);

            // S21 = 2 / (2 + jωL/Z0), so the delay is (L/2Z0) / (1 + (ωL/2Z0)²).
            HFDiagram inductor = Circuits.Series("Inductor");
            ((Component)inductor.Symbols[1].Component).Attributes[0].Expression = "8E-9";
            inductor.CalculateComponents();
            Circuits.Sweep(inductor, 1e9, 2e9, 3);
            inductor.YAxis = YAxis.Time;
            // The closed form above, in nanoseconds: L/2Z0 = 8e-9/100 = 0.08 ns, and at 1 GHz
            // ωL/2Z0 ≈ 0.503, so the delay is 0.08/1.253 ≈ 0.0639 ns.
            Func<double, double> delay = f => 8e-9 / 100 / (1 + Math.Pow(2 * Math.PI * f * 8e-9 / 100, 2)) * 1e9;
            Assert.Equal(delay(1e9), (double)inductor.Calculate("S21", 1e9), 4);
            // The delay is that of the S-parameter of the pair, on a Y chart too.
            inductor.ChartTypeSelection = ChartType.YParams;
            Assert.Equal(delay(1e9), (double)inductor.Calculate("Y21", 1e9), 4);
            // Back on SParams, so the plot below fills the S21 delay series.
            inductor.ChartTypeSelection = ChartType.SParams;

            inductor.Plot();
            // RenameTimeChart replaces the upper-case S21 key with s21, the key the delay series
            // is read back under.
            inductor.RenameTimeChart();
            Assert.Contains("s21", inductor.ChartParams.Keys);
            Assert.DoesNotContain("S21", inductor.ChartParams.Keys);
            // Index 1 of the three-point sweep is 1.5 GHz.
            Assert.Equal(delay(1.5e9), inductor.ChartParams["s21"][1].Y, 4);
        }

        [Fact]
        public void SmithCommandsChangeSettingsAndFillTheCircleCharts()
        {
            HFDiagram diagram = Circuits.Series();
            Circuits.Sweep(diagram, 1e9, 2e9, 2);
            // Two Smith frequencies are added; the circle charts below show them at 1 and 2 GHz.
            diagram.AddSmithFrequencyCommand.Execute(null);
            diagram.AddSmithFrequencyCommand.Execute(null);
            diagram.AddSourceGainCommand.Execute(null);
            diagram.AddLoadGainCommand.Execute(null);
            diagram.AddAvailableGainCommand.Execute(null);
            diagram.AddOperatingPowerGainCommand.Execute(null);
            diagram.AddOperatingPowerGainCommand.Execute(null);
            // Of the two operating power gain entries, index 1 is removed and one is left.
            diagram.RemoveOperatingPowerGainCommand.Execute(1);
            // Argument 1 puts both noise entries under the second Smith frequency, 2 GHz. The
            // removal by 2 GHz and index 0, and the single entry left there, bear this out.
            diagram.AddNoiseParameterCommand.Execute(1);
            diagram.AddNoiseParameterCommand.Execute(1);
            diagram.RemoveNoiseParameterCommand.Execute(new object[] { 2e9, 0 });
            Assert.Single(diagram.Settings.OperatingPowerGains);
            Assert.Single(diagram.Settings.NoiseParameters.Single(p => p.Key.Value == 2e9).Value);

            diagram.ChartTypeSelection = ChartType.SmithChart;
            diagram.Plot();
            // Each of these charts gets one circle per Smith frequency, in frequency order, and
            // its name is added to ChartNames.
            foreach (string key in new[] { "StabilityLoad", "StabilitySource", "GainSource", "GainLoad", "GainAvailable", "GainOperating" })
            {
                Assert.Equal(new[] { 1e9, 2e9 }, diagram.CircleCharts[key].Select(c => c.Frequency));
                Assert.Contains(key, diagram.ChartNames);
            }
            // The Noise chart has a circle only at 2 GHz, the frequency that holds the remaining
            // noise entry.
            Assert.Equal(2e9, Assert.Single(diagram.CircleCharts["Noise"]).Frequency);
            // Unilateral 0 dB source gain with S11 = 1/3: centre 0.3, radius 0.3.
            SmithCircle source = diagram.CircleCharts["GainSource"][0];
            // With normalised gain g = 1 - |S11|² = 8/9, centre = g·S11/(1 - (1-g)|S11|²) =
            // (8/27)/(80/81) = 0.3 and radius = √(1-g)(1 - |S11|²)/(1 - (1-g)|S11|²) =
            // (1/3)(8/9)(81/80) = 0.3. All three are rounded to six places before the comparison.
            Assert.Equal(new[] { 0.3, 0, 0.3 }, new[] { source.Center.X, source.Center.Y, source.Radius }.Select(v => Math.Round(v, 6)));

            // Removing Smith frequency 0 leaves only 2 GHz, so StabilityLoad drops to one circle;
            // removing gain entry 0 empties the charts that had one entry.
            diagram.RemoveSmithFrequencyCommand.Execute(0);
            diagram.RemoveSourceGainCommand.Execute(0);
            diagram.RemoveLoadGainCommand.Execute(0);
            diagram.RemoveAvailableGainCommand.Execute(0);
            diagram.Plot();
            Assert.Single(diagram.CircleCharts["StabilityLoad"]);
            Assert.Empty(diagram.CircleCharts["GainSource"]);
        }

        [Fact]
        public void ValidateReportsPartErrorsAndMissingPorts()
        {
            HFDiagram diagram = Circuits.Series();
            diagram.Validate();
            Assert.False(diagram.HasError);
            Assert.Empty(diagram.Messages);

            ((Component)diagram.Symbols[1].Component).Attributes[0].Expression = "0";
            diagram.CalculateComponents();
            // Validate(true) sets HasError for the zero value but adds no message; the plain call
            // then reports part name and error key as a warning.
            diagram.Validate(true);
            Assert.True(diagram.HasError);
            Assert.Empty(diagram.Messages);
            diagram.Validate();
            Assert.Equal("R1: ComponentNullValue", Assert.Single(diagram.Messages).Content);
            Assert.Equal(MessageType.Warning, diagram.LastMessage.Type);

            // An emptied value is no value: it is flagged, not kept.
            HFDiagram lowPass = Circuits.Series("Inductor");
            ((Component)lowPass.Symbols[1].Component).Attributes[0].Expression = "";
            lowPass.CalculateComponents();
            lowPass.Validate();
            Assert.Equal("L1: ComponentNullValue", Assert.Single(lowPass.Messages).Content);

            // A tee needs all three widths, and none of them negative.
            HFDiagram tee = Circuits.Series("MS_Tee", 0);
            TL part = (TL)tee.Symbols[1].Component;
            part.Attributes[2].Expression = "0";
            // All three widths are recalculated, so the zero in attribute 2 is read together with
            // the other two.
            for (int i = 0; i < 3; i++)
                part.CalculateAt(i);
            tee.Validate();
            // LastMessage is the newest report: a zero width counts as missing, while a negative
            // width gives a different key.
            Assert.Equal("MTEE1: MissingParameter", tee.LastMessage.Content);
            part.Attributes[2].Expression = "-0.0024";
            part.CalculateAt(2);
            tee.Validate();
            Assert.Equal("MTEE1: NegativeDimension", tee.LastMessage.Content);

            // A port into an open capacitor is a valid one-port: all is reflected.
            HFDiagram onePort = new HFDiagram();
            // Only pin 1 of the capacitor is wired, to the port; pin 0 stays open, and Validate
            // still accepts the circuit.
            Circuits.Wire(onePort, Circuits.Place(onePort, "Port", 0), 0, Circuits.Place(onePort, "Capacitor", 72), 1);
            onePort.CalculateComponents();
            onePort.Validate();
            Assert.False(onePort.HasError);
            Circuits.Sweep(onePort, 1e9, 2e9, 2);
            onePort.Plot();
            // An open end reflects fully: S11 = 1 + 0j at both points.
            AssertAll(onePort, "S11", 1, 2);

            HFDiagram noPort = new HFDiagram();
            Circuits.Place(noPort, "Resistor", 0);
            noPort.Validate();
            // A diagram with parts but no port is reported as MissingPort.
            Assert.Contains(noPort.Messages, m => m.Content == "MissingPort");

            // With P1 deleted only P2 is left: the gap is reported and the nodes still counted.
            diagram.AddToSelections(diagram.Symbols[0]);
            // RemoveComponent deletes the selected P1. MissingPort then appears in Messages, and
            // CountNode still gives 2.
            diagram.RemoveComponent();
            Assert.Contains(diagram.Messages, m => m.Content == "MissingPort");
            Assert.Equal(2, diagram.CountNode());
        }

        [Fact]
        public void TouchstoneDataBlockGivesBackTheFilesSParameters()
        {
            string file = Path.Combine(TestSetup.NewFolder(), "block.s2p");
            // The option line reads GHz frequencies with magnitude and angle in degrees at 50 Ω;
            // each row is frequency, then S11, S21, S12, S22.
            File.WriteAllLines(file, new[]
            {
                "# GHz S MA R 50",
                "1 0.2 0 0.5 -45 0.3 -30 0.1 90",
                "2 0.2 0 0.5 -45 0.3 -30 0.1 90",
            });
            // Pin 0 of the data block faces P1.
            HFDiagram diagram = Circuits.Series("Touchstone", 0);
            DataItemBase block = (DataItemBase)diagram.Symbols[1].Component;
            block.ImportTouchstone(file);
            // The sweep matches the file's two frequencies.
            Circuits.Sweep(diagram, 1e9, 2e9, 2);
            diagram.Plot();
            AssertAll(diagram, "S11", 0.2, 2);
            // 0.5∠-45° and 0.3∠-30° as written, and S22 = 0.1∠90° = 0.1j.
            AssertAll(diagram, "S21", Complex.FromPolarCoordinates(0.5, -Math.PI / 4), 2);
            AssertAll(diagram, "S12", Complex.FromPolarCoordinates(0.3, -Math.PI / 6), 2);
            AssertAll(diagram, "S22", new Complex(0, 0.1), 2);

            // Under a comma-decimal culture the block still reads and writes dot decimals.
            string copy = Path.Combine(Path.GetDirectoryName(file), "copy.s2p");
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE uses a comma as the decimal separator. Import, plot and export run under
                // it, and the finally block restores the previous culture even when a step throws.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                block.ImportTouchstone(file);
                diagram.Plot();
                // ExportTouchstone(true) returns the file text, written here to a copy that is
                // read back below.
                File.WriteAllText(copy, block.ExportTouchstone(true));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            AssertAll(diagram, "S21", Complex.FromPolarCoordinates(0.5, -Math.PI / 4), 2);
            // Index 1 is the 2 GHz row of the copy.
            Assert.Equal(0.5, new TouchstoneHelper().ImportTouchstone(copy).Single(p => p.Key == "S21").Value[1].Z.Magnitude, 9);
        }
    }
}
