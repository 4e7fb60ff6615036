using System;
using System.Numerics;
using Xunit;

namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// One test per slip mended for issue 7; each fails on the code before its mend (the PDK
    /// port number is checked where a design is packaged, in ExportTests).
    /// </summary>
    public class SlipTests
    {
        [Fact]
        public void FreeNodeWithShortedNodesKeepsItsTwoByTwoMatrix()
        {
            FreeNode node = new HFDiagram().CreateFreeNode();
            node.ShortedNodes.Add(new[] { 0 });

            node.Calculate(1e9);

            Assert.Equal(2, StringMatrix.GetRowCount(node.YMatrixValue));
            Assert.Equal(2, node.YMatrix.RowCount);
        }

        [Fact]
        public void Simpson38WeighsEveryPointOnce()
        {
            // With a1 = c1 the G integrand is 1/(1+x²), whose integral from 0 to 1 is π/4.
            Assert.Equal(Math.PI / 4, NumericalHelper.simpson38_StriplineG(0, 1, 30, 2, 2).Real, 1e-6);

            // The I integral against a fine midpoint sum of the same integrand.
            const int steps = 100000;
            double h = 0.5 / steps, sum = 0;
            for (int k = 0; k < steps; k++)
            {
                sum += NumericalHelper.FevalF((k + 0.5) * h, 0.5, 2) * h;
            }
            Assert.Equal(sum, NumericalHelper.simpson38_Stripline(0, 0.5, 30, 2), 1e-3);
        }

        [Fact]
        public void NoiseFactorUsesSquaredMagnitudeOfOnePlusGammaOpt()
        {
            new Settings { Fmin = 1, RN = 0.2, GammaOpt = new GammaOpt(new Complex(-0.5, 0)) };

            Complex f = LinearChartCalculator.NoiseFormula(0, 0, 0, 0);

            // 10^0.1 + 4·0.2·0.25 / 0.25
            Assert.Equal(2.059, f.Real, 1e-3);
        }

        [Fact]
        public void NewSettingsGiveTheNoiseChartAGammaOpt()
        {
            LinearChartCalculator.GammaOpt = null;

            new Settings();

            Assert.NotNull(LinearChartCalculator.GammaOpt);
            Assert.Equal(1.0, LinearChartCalculator.NoiseFormula(0.5, 0, 0, 0).Real, 1e-9);
        }

        [Fact]
        public void CloneKeepsComplexAttributeVariable()
        {
            Component part = new Component { Abbreviation = "R" };
            Attribute attribute = new Attribute { Name = "R", IsDisplay = true };
            attribute.Variables.Add(new VariableFormula("k", new Complex(-2, 1), null));
            part.Attributes.Add(attribute);

            Component clone = (Component)part.Clone();

            Assert.Equal(new Complex(-2, 1), clone.Attributes[0].Variables[0].ComplexValue);
        }
    }
}
