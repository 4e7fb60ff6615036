/*
 * Checks several smaller features through their public members. These are help topic filtering,
 * Settings validation and its ErrorsChanged notices, and Smith frequencies driving the noise
 * entries. The rest cover SI number text, message dismissal, curve fitting, S/Y/Z conversion and
 * the matrix helpers. The culture test restores the previous culture in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// One test each for the jobs that need no new class (issue 8).
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void HelpFilterKeepsMatchingTopicsAndEmptyKeywordKeepsAll()
        {
            HelpManager help = new HelpManager();
            help.Documents.Add(new HelpDocument("Smith chart", "Impedance on the chart."));
            help.Documents.Add(new HelpDocument("Linear Chart", "Gain and noise."));
            help.Documents.Add(new HelpDocument("Touchstone files", "Import of sNp data."));

            // The keyword matches regardless of case, and matching topics keep the order they were
            // added in.
            help.FilterHelpCommand.Execute("CHART");
            Assert.Equal(new[] { "Smith chart", "Linear Chart" }, help.View.Select(d => d.Topic));

            // An empty keyword removes the filter.
            help.FilterHelpCommand.Execute("");
            Assert.Equal(3, help.View.Count);
        }

        [Theory]
        [InlineData(null, 0.0, null)]
        [InlineData("MicrostripHeight", -1.0, "MicrostripHeight")]
        [InlineData("StriplineDielectric", 0.5, "StriplineDielectric")]
        [InlineData("StriplineCavity", 0.0000175, "StriplineThickness")]
        [InlineData("SSLConductivity", -1.0, "SSLConductivity")]
        [InlineData("RectangularDielectric", 0.9, "RectangularDielectric")]
        public void SettingsValidationFlagsBadLineValues(string property, double value, string errorKey)
        {
            Settings settings = new Settings();
            // With a null property nothing is changed, and the default settings must validate with
            // no error.
            var info = property == null ? null : typeof(Settings).GetProperty(property);
            // The default is kept so it can be put back once the error has been seen.
            object good = info?.GetValue(settings);
            info?.SetValue(settings, value);

            settings.Validate();

            // A StriplineCavity of 0.0000175 is reported under StriplineThickness, so errorKey
            // names where the error lands, not what was changed.
            Assert.Equal(errorKey != null, settings.HasErrors);
            if (errorKey != null)
            {
                Assert.NotEmpty(settings.GetErrors(errorKey).Cast<string>());

                // Once the value is fixed, the view hears that the error is gone.
                var changed = new List<string>();
                // The handler is added after the first Validate, so it only records the notice
                // from clearing the error.
                settings.ErrorsChanged += (sender, e) => changed.Add(e.PropertyName);
                info.SetValue(settings, good);
                settings.Validate();
                Assert.False(settings.HasErrors);
                Assert.Contains(errorKey, changed);
            }
        }

        [Fact]
        public void SmithFrequenciesKeepNoiseParametersInStep()
        {
            Settings settings = new Settings();
            ScientificDouble f1 = new ScientificDouble(1e9), f2 = new ScientificDouble(2e9);

            // Each Smith frequency gets a noise entry keyed by the same ScientificDouble, in the
            // same order; removing or clearing frequencies drops their entries.
            settings.SmithFrequencies.Add(f1);
            settings.SmithFrequencies.Add(f2);
            Assert.Equal(new[] { f1, f2 }, settings.NoiseParameters.Select(p => p.Key));

            settings.SmithFrequencies.Remove(f1);
            Assert.Equal(new[] { f2 }, settings.NoiseParameters.Select(p => p.Key));

            settings.SmithFrequencies.Clear();
            Assert.Empty(settings.NoiseParameters);

            // A new collection drives the noise entries from then on.
            settings.SmithFrequencies = new ObservableCollection<ScientificDouble>();
            // Modified is reset after the collection swap, so the true below comes from the Add
            // alone.
            settings.Modified = false;
            settings.SmithFrequencies.Add(f1);
            Assert.Equal(new[] { f1 }, settings.NoiseParameters.Select(p => p.Key));
            Assert.True(settings.Modified);
        }

        [Fact]
        public void SINumbersParseAndFormat()
        {
            // k is 1e3 and µ is 1e-6.
            Assert.Equal(4700, ScientificDouble.ParseSI("4.7k"));
            Assert.Equal("4.7µ", new ScientificDouble().ToSIString(4.7e-6));
            Assert.Equal(4700, CircuitManager.ParseSI("4.7k"));
            Assert.Equal("4.7µ", CircuitManager.ToSIString(4.7e-6));
            // The largest and smallest prefixes, a unit after the prefix and exponent notation.
            Assert.Equal("2Z", new ScientificDouble().ToSIString(2e21));
            Assert.Equal("2z", new ScientificDouble().ToSIString(2e-21));
            // The m in 10mV and the G in 1.5GHz scale the number, while V and Hz are ignored. In
            // 1e-3 and 1E3 the e is an exponent, not a prefix.
            Assert.Equal(0.01, ScientificDouble.ParseSI("10mV"));
            Assert.Equal(1.5e9, ScientificDouble.ParseSI("1.5GHz"));
            Assert.Equal(0.001, ScientificDouble.ParseSI("1e-3"));
            Assert.Equal(1000, ScientificDouble.ParseSI("1E3"));
            // Where the decimal separator is a comma the text keeps its decimal point.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // Under de-DE, ParseSI and ToSIString both keep the decimal point.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(4700, ScientificDouble.ParseSI("4.7k"));
                Assert.Equal("4.7µ", new ScientificDouble().ToSIString(4.7e-6));
                Assert.Equal(4700, CircuitManager.ParseSI("4.7k"));
                Assert.Equal("4.7µ", CircuitManager.ToSIString(4.7e-6));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DismissAllMessagesEmptiesTheDiagramMessages()
        {
            HFDiagram diagram = new HFDiagram();
            diagram.Messages.Add(new Message(MessageType.Info, "one"));
            diagram.Messages.Add(new Message(MessageType.Warning, "two"));

            diagram.DismissAllMessagesCommand.Execute(null);

            Assert.Empty(diagram.Messages);
        }

        [Fact]
        public void CurveFitterInterpolatesBetweenPointsOfASmoothCurve()
        {
            // Eleven points at x = 0, 0.1 … 1 with Y = x² and Z = sin x + j·cos x.
            List<DataPoint> points = Enumerable.Range(0, 11).Select(i => i / 10.0)
                .Select(x => new DataPoint(x, x * x, new Complex(Math.Sin(x), Math.Cos(x)))).ToList();

            DataPoint p = new CurveFitter(points).FitForPoint(0.55);

            // 0.55² = 0.3025. A straight line between 0.25 and 0.36 gives 0.305, 0.0025 off and
            // outside the 1e-3 tolerance, so the fitter must follow the curve.
            Assert.Equal(0.3025, p.Y, 1e-3);
            Assert.Equal(Math.Sin(0.55), p.Z.Real, 1e-3);
            Assert.Equal(Math.Cos(0.55), p.Z.Imaginary, 1e-3);
        }

        [Fact]
        public void TwoPortSConvertsToYAndZAndBack()
        {
            Complex[,] s = { { new Complex(0.2, 0.1), new Complex(0.1, 0.05) }, { new Complex(0.8, -0.4), new Complex(-0.1, 0.3) } };
            SortedList<string, List<DataPoint>> sData = new SortedList<string, List<DataPoint>>();
            // The keys S11, S12, S21, S22 each hold one point at 1 GHz.
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++)
                    sData.Add("S" + (i + 1) + (j + 1), new List<DataPoint> { new DataPoint(1e9, 0, s[i, j]) });

            Matrix<Complex> sm = Matrix<Complex>.Build.DenseOfArray(s);
            Matrix<Complex> one = Matrix<Complex>.Build.DenseIdentity(2);
            // Y = (I - S)(I + S)⁻¹ / Z0 with Z0 = 50 Ω, and Z is its inverse.
            Matrix<Complex> y = (one - sm) * (one + sm).Inverse() / 50;
            var yData = CircuitManager.ConvertToPara(sData, ChartType.YParams, 2, 50);
            var zData = CircuitManager.ConvertToPara(sData, ChartType.ZParams, 2, 50);
            AssertMatrix(y, yData, "Y");
            AssertMatrix(y.Inverse(), zData, "Z");

            // Converting Y and Z back must give the original S.
            AssertMatrix(sm, CircuitManager.ConvertToPara(ToSorted(yData), ChartType.SParams, 2, 50), "S");
            AssertMatrix(sm, CircuitManager.ConvertToPara(ToSorted(zData), ChartType.SParams, 2, 50), "S");
            // A 75 ohm file's Y and Z go back to S at its own 75 ohms.
            AssertMatrix(sm, CircuitManager.ConvertToPara(ToSorted(CircuitManager.ConvertToPara(sData, ChartType.YParams, 2, 75)), ChartType.SParams, 2, 75), "S");
            AssertMatrix(sm, CircuitManager.ConvertToPara(ToSorted(CircuitManager.ConvertToPara(sData, ChartType.ZParams, 2, 75)), ChartType.SParams, 2, 75), "S");
            // One port: Z = z(1 + S11) / (1 - S11).
            Assert.Equal(150, new SParaCalculator(true, 0.5, 0, 0, 0, 50).Zii.Real, 1e-9);
            Assert.Equal(150, new SParaCalculator(true, 0.5, 0.1, 0.1, 0.2, 50).Zii.Real, 1e-9);
            Assert.Equal(1 / 150.0, new SParaCalculator(true, 0.5, 0.1, 0.1, 0.2, 50).Yii.Real, 1e-12);
        }

        [Fact]
        public void RealMatrixInverseAndTextMatrixColumnSwap()
        {
            Matrix<double> a = Matrix<double>.Build.DenseOfArray(new double[,] { { 2, 1 }, { 1, 3 } });
            // A⁻¹·A must equal the identity to within a Frobenius norm of 1e-12.
            Assert.True((MathUtil.Inverse(a) * a - Matrix<double>.Build.DenseIdentity(2)).FrobeniusNorm() < 1e-12);

            string[][] text = { new[] { "a", "b", "c" }, new[] { "d", "e", "f" } };
            // Columns 0 and 2 are swapped in every row, and column 1 stays.
            StringMatrix.SwapColumn(text, 0, 2);
            Assert.Equal(new[] { "c", "b", "a" }, text[0]);
            Assert.Equal(new[] { "f", "e", "d" }, text[1]);
        }

        [Fact]
        public void ThreePortSConvertsToYAndZAndBackAtTheGivenImpedance()
        {
            SortedList<string, List<DataPoint>> sData = new SortedList<string, List<DataPoint>>();
            for (int i = 1; i <= 3; i++)
                for (int j = 1; j <= 3; j++)
                    sData.Add("S" + i + j, new List<DataPoint> { new DataPoint(1e9, 0, new Complex(i == j ? 0.2 : 0, 0)) });
            // A lower-case DC series without an upper-case twin sorts first.
            sData.Add("s0dc", sData["S11"]);

            // S is diagonal at 0.2, so each port stands alone: Y22 = (1 - 0.2)/(1 + 0.2)/75 ≈
            // 0.00889 S. Converting Y or Z back gives 0.2 on the diagonal, despite the extra s0dc
            // key.
            var yData = CircuitManager.ConvertToPara(sData, ChartType.YParams, 3, 75);
            var zData = CircuitManager.ConvertToPara(sData, ChartType.ZParams, 3, 75);
            Assert.Equal(0.8 / 1.2 / 75, yData.Single(kv => kv.Key == "Y22").Value.Single().Z.Real, 12);
            Assert.Equal(0.2, CircuitManager.ConvertToPara(ToSorted(yData), ChartType.SParams, 3, 75).Single(kv => kv.Key == "S22").Value.Single().Z.Real, 12);
            Assert.Equal(0.2, CircuitManager.ConvertToPara(ToSorted(zData), ChartType.SParams, 3, 75).Single(kv => kv.Key == "S33").Value.Single().Z.Real, 12);
        }

        /// <summary>
        /// Rebuilds a sorted list from conversion output so it can be fed back into ConvertToPara.
        /// </summary>
        private static SortedList<string, List<DataPoint>> ToSorted(List<KeyValuePair<string, List<DataPoint>>> data)
        {
            return new SortedList<string, List<DataPoint>>(data.ToDictionary(kv => kv.Key, kv => kv.Value));
        }

        /// <summary>
        /// Expects the four keys in row-major order. Each entry must be within a relative 1e-9 plus
        /// an absolute 1e-12, which lets near-zero entries pass.
        /// </summary>
        private static void AssertMatrix(Matrix<Complex> expected, List<KeyValuePair<string, List<DataPoint>>> data, string prefix)
        {
            Assert.Equal(new[] { prefix + "11", prefix + "12", prefix + "21", prefix + "22" }, data.Select(kv => kv.Key));
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++)
                {
                    // The row-major index of element i, j is 2·i + j.
                    Complex actual = data[2 * i + j].Value.Single().Z;
                    Assert.True(Complex.Abs(actual - expected[i, j]) < 1e-9 * Complex.Abs(expected[i, j]) + 1e-12, prefix + (i + 1) + (j + 1) + ": " + actual);
                }
        }
    }
}
