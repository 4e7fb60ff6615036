/*
 * Drives a series resistor's value through a design variable and reads S11 after each replot. It
 * checks that tuning changes the circuit, that a reset restores the stored default, that a new
 * default can be set, and that removing the variable ends its tuning.
 */
using System.Linq;
using Xunit;

namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// Live tuning of a design variable through the diagram's commands.
    /// </summary>
    public class TuningTests
    {
        /// <summary>
        /// Replots first so S11 reflects the variable's current value, then returns the real part
        /// at the first swept frequency.
        /// </summary>
        private static double S11(HFDiagram diagram)
        {
            diagram.Plot();
            return diagram.ChartParams["S11"][0].Z.Real;
        }

        [Fact]
        public void TunedVariableResetsToItsDefaultOrKeepsTheValueSetAsDefault()
        {
            HFDiagram diagram = Circuits.Series();
            Circuits.Sweep(diagram, 1e9, 2e9, 2);
            Attribute resistance = ((Component)diagram.Symbols[1].Component).Attributes[0];
            resistance.Expression = "R1";
            diagram.AddVariableCommand.Execute(null);
            Variable r1 = diagram.Variables.Single();
            r1.Name = "R1";
            r1.Expression = "100";
            r1.EvaluateVariable();
            // With 50-ohm ports a series resistor gives S11 = R/(R + 100): 100 gives 0.5, 150
            // gives 0.6 and 50 gives 1/3.
            Assert.Equal(0.5, S11(diagram), 6);

            // Tuning moves the value the parts see; a reset goes back to the default.
            r1.IsTuned = true;
            r1.Value = 150;
            Assert.Equal(0.6, S11(diagram), 6);
            diagram.ResetToDefaultValueCommand.Execute(null);
            Assert.Equal(100, r1.Value.Real);

            r1.Value = 50;
            // Makes 50 the default, so the reset below returns to 50 rather than to the original
            // 100.
            diagram.SetAsDefaultValueCommand.Execute(null);
            r1.Value = 150;
            diagram.ResetToDefaultValueCommand.Execute(null);
            Assert.Equal(50, r1.Value.Real);
            Assert.Equal(1.0 / 3, S11(diagram), 6);

            // Removing the variable stops its tuning.
            resistance.Expression = "50";
            diagram.RemoveVariableCommand.Execute(0);
            Assert.Empty(diagram.Variables);
            Assert.False(r1.IsTuned);
        }
    }
}
