using System;
using System.Linq;
using Xunit;

namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// Stability, power gain and noise circles of the Smith chart against hand-computed circles.
    /// </summary>
    public class SmithTests
    {
        private static void AssertCircle(HFDiagram diagram, string key, double x, double radius)
        {
            SmithCircle circle = Assert.Single(diagram.CircleCharts[key]);
            Assert.Equal(new[] { x, 0, radius }, new[] { circle.Center.X, circle.Center.Y, circle.Radius }.Select(v => Math.Round(v, 6)));
        }

        [Fact]
        public void CirclesOfASeries100OhmResistorMatchTheHandComputation()
        {
            // S11 = S22 = S21 = S12 = 0.5 and Δ = 0, so 2K|S12S21| = 0.5.
            HFDiagram diagram = Circuits.Series();
            ((Component)diagram.Symbols[1].Component).Attributes[0].Expression = "100";
            diagram.CalculateComponents();
            diagram.AddSmithFrequencyCommand.Execute(null);
            diagram.Settings.SmithFrequencies[0].Value = 1e9;
            diagram.AddAvailableGainCommand.Execute(null);
            diagram.AddOperatingPowerGainCommand.Execute(null);
            // A gain of |S21|² gives g = 1: centre 0.5/1.25, radius √(1 - 0.5 + 0.0625)/1.25.
            diagram.Settings.AvailableGains[0].Value = 10 * Math.Log10(0.25);
            diagram.Settings.OperatingPowerGains[0].Value = 10 * Math.Log10(0.25);
            // F = 2, Fmin = 1, rn = 0.25 and Γopt = 0 give N = 1: centre 0, radius √2/2.
            diagram.AddNoiseParameterCommand.Execute(0);
            NoiseParameter noise = diagram.Settings.NoiseParameters.Single().Value.Single();
            noise.dB = 10 * Math.Log10(2);
            noise.Ratio = 0.25;

            diagram.ChartTypeSelection = ChartType.SmithChart;
            diagram.Plot();

            // Stability: centre S22*/|S22|² = 2, radius |S12S21|/|S22|² = 1 (through the open).
            AssertCircle(diagram, "StabilityLoad", 2, 1);
            AssertCircle(diagram, "StabilitySource", 2, 1);
            AssertCircle(diagram, "GainAvailable", 0.4, 0.6);
            AssertCircle(diagram, "GainOperating", 0.4, 0.6);
            AssertCircle(diagram, "Noise", 0, 0.707107);
            Assert.Equal(10 * Math.Log10(0.25), diagram.CircleCharts["GainAvailable"][0].DB);
        }
    }
}
