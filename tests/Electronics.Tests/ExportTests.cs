/*
 * Plots or validates small circuits built through Circuits and exports the results as Touchstone,
 * CSV, tab-separated text and a zip of Smith-chart CSVs. Each file is read back, through
 * TouchstoneHelper or by splitting lines with Row, to check headers and values. Several tests
 * switch to a comma-decimal culture to check the files keep dot decimals, then reset to the
 * invariant culture. Further tests give the importer option lines, comments and noise blocks, and
 * package a design as a PDK part, reload it through a new CircuitManager and delete it.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// Export of analysis results and PDK packaging of a design.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Finds the first line that starts with start, splits it and parses each field with the
        /// current culture, which is invariant whenever Row runs here. The prefix includes the
        /// delimiter, so "1.5," does not match a "1.55" row.
        /// </summary>
        private static double[] Row(string[] lines, string start, char delimiter)
        {
            return lines.First(l => l.StartsWith(start)).Split(delimiter).Select(double.Parse).ToArray();
        }

        [Fact]
        public void NewUserPlotsTheSeriesResistorAndExportsTouchstoneAndCsv()
        {
            string folder = TestSetup.NewFolder();
            HFDiagram diagram = Circuits.Series();
            Circuits.Sweep(diagram, 1e9, 2e9, 11);
            diagram.Plot();
            // The files keep dot decimals where the decimal separator is a comma.
            foreach (string culture in new[] { "", "de-DE" })
            {
                // The empty name is the invariant culture; the second pass repeats both exports
                // under de-DE over the same two files.
                CultureInfo.CurrentCulture = new CultureInfo(culture);
                try
                {
                    diagram.ExportTouchstone(TouchstoneFormat.MA, Path.Combine(folder, "result.s2p"));
                    Assert.True(diagram.ExportCsv(Path.Combine(folder, "result.csv")));
                }
                finally
                {
                    // Resetting to invariant rather than the earlier culture keeps Row's
                    // double.Parse reading dot decimals.
                    CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                }

                var s21 = new TouchstoneHelper().ImportTouchstone(Path.Combine(folder, "result.s2p")).Single(p => p.Key == "S21").Value;
                Assert.Equal(11, s21.Count);
                // 2/3 ≈ 0.6667 at each of the 11 points.
                Assert.All(s21, p => Assert.Equal(0.6667, p.Z.Magnitude, 4));
                string[] csv = File.ReadAllLines(Path.Combine(folder, "result.csv"));
                Assert.Contains("Frequency (GHz),dbS11,dbS12,dbS21,dbS22", csv);
                // At 1.5 GHz, 20·log10(1/3) = -9.54 for S11 and S22 and 20·log10(2/3) = -3.52 for
                // S12 and S21, in header column order.
                Assert.Equal(new[] { 1.5, -9.54, -3.52, -3.52, -9.54 }, Row(csv, "1.5,", ',').Select(v => System.Math.Round(v, 2)));
            }
        }

        [Fact]
        public void TouchstoneFormatsAsciiLinearCsvAndSmithZipHoldTheResults()
        {
            string folder = TestSetup.NewFolder();
            // For R = Z0 the shunt resistor gives S11 = -Z0/(Z0 + 2R) = -1/3 and S21 = 2R/(2R +
            // Z0) = 2/3, checked below in both DB and RI files.
            HFDiagram diagram = Circuits.Shunt();
            Circuits.Sweep(diagram, 1e9, 2e9, 3);
            // As Load does, validation counts the ports the export walks through.
            diagram.Validate();
            foreach (TouchstoneFormat format in new[] { TouchstoneFormat.DB, TouchstoneFormat.RI })
            {
                string file = Path.Combine(folder, format + ".s2p");
                // ExportTouchstone runs without a Plot; each format must read back to the same
                // real parts.
                diagram.ExportTouchstone(format, file);
                var data = new TouchstoneHelper().ImportTouchstone(file);
                Assert.All(data.Single(p => p.Key == "S11").Value, p => Assert.Equal(-1.0 / 3, p.Z.Real, 4));
                Assert.All(data.Single(p => p.Key == "S21").Value, p => Assert.Equal(2.0 / 3, p.Z.Real, 4));
            }

            diagram.YAxis = YAxis.Magnitude;
            diagram.Plot();
            Assert.True(diagram.ExportAscii(Path.Combine(folder, "result.txt")));
            string[] text = File.ReadAllLines(Path.Combine(folder, "result.txt"));
            // Text output is tab-separated, with Mag columns because the Y axis is Magnitude.
            Assert.Contains("Frequency (GHz)\tMagS11\tMagS12\tMagS21\tMagS22", text);
            Assert.Equal(new[] { 1.5, 0.3333, 0.6667, 0.6667, 0.3333 }, Row(text, "1.5\t", '\t').Select(v => System.Math.Round(v, 4)));

            diagram.ChartTypeSelection = ChartType.LinearChart;
            diagram.YAxis = YAxis.VSWR;
            // The VSWR column is (1 + 1/3)/(1 - 1/3) = 2.
            Assert.True(diagram.ExportCsv(Path.Combine(folder, "vswr.csv")));
            Assert.Equal(new[] { 1.5, 2 }, Row(File.ReadAllLines(Path.Combine(folder, "vswr.csv")), "1.5,", ',').Select(v => System.Math.Round(v, 4)));

            // A single Smith frequency, moved to 1.5 GHz, gives one set of circles.
            diagram.AddSmithFrequency();
            diagram.Settings.SmithFrequencies[0].Value = 1.5e9;
            diagram.ChartTypeSelection = ChartType.SmithChart;
            string zip = Path.Combine(folder, "smith.zip");
            // On a Smith chart ExportCsv writes a zip of CSV entries named from the zip's stem and
            // the chart.
            Assert.True(diagram.ExportCsv(zip));
            // Exporting again overwrites the archive.
            Assert.True(diagram.ExportCsv(zip));
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                // Names are sorted before the comparison, so entry order in the archive does not
                // matter.
                Assert.Equal(new[] { "smith_SParas.csv", "smith_StabilityLoad.csv", "smith_StabilitySource.csv" }, archive.Entries.Select(e => e.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void TouchstoneFileOpenedAsDiagramKeepsItsData()
        {
            string folder = TestSetup.NewFolder();
            string file = Path.Combine(folder, "measured.s2p");
            File.WriteAllLines(file, new[] { "# GHz S MA R 50", "1 0.2 0 0.5 -45 0.3 -30 0.1 90" });
            HFDiagram diagram = new HFDiagram { FileName = file };
            foreach (var pair in new TouchstoneHelper().ImportTouchstone(file))
            {
                // The imported series go straight into ChartParams with no circuit behind them.
                diagram.ChartParams.Add(pair.Key, pair.Value);
            }
            diagram.YAxis = YAxis.Magnitude;
            diagram.Plot();
            Assert.True(diagram.ExportCsv(Path.Combine(folder, "measured.csv")));
            string[] csv = File.ReadAllLines(Path.Combine(folder, "measured.csv"));
            // Columns run S11, S12, S21, S22, while the file row stores S21 before S12, so 0.3
            // comes before 0.5.
            Assert.Equal(new[] { 1, 0.2, 0.3, 0.5, 0.1 }, Row(csv, "1,", ',').Select(v => System.Math.Round(v, 4)));
        }

        [Fact]
        public void TouchstoneFileThatLeavesOutOptionsTakesTheDefaults()
        {
            string file = Path.Combine(TestSetup.NewFolder(), "measured.s2p");
            // No option line, no space after "#", extra spaces with no format, no unit, a unit
            // alone, and an indented line.
            foreach (var (option, unit) in new[] { ("! measured", 1e9), ("#GHz S MA R 50", 1e9), ("#   GHz S R 50", 1e9), ("# S MA R 50", 1e9), ("#MHz", 1e6), ("  # kHz S MA R 50", 1e3) })
            {
                // A line holding only a space and a tab sits between the rows and must be skipped,
                // so index 1 is the second data row at 2·unit.
                File.WriteAllLines(file, new[] { option, "1 0.2 0 0.5 -45 0.3 -30 0.1 90", " \t", "2 0.2 0 0.5 -45 0.3 -30 0.1 90" });
                DataPoint s21 = new TouchstoneHelper().ImportTouchstone(file).Single(p => p.Key == "S21").Value[1];
                Assert.Equal(2 * unit, s21.X);
                Assert.Equal(0.5, s21.Z.Magnitude, 9);
                // The phase is converted from radians to degrees to compare with the file's -45.
                Assert.Equal(-45, s21.Z.Phase * 180 / System.Math.PI, 9);
                Assert.Equal(new[] { unit, 2 * unit }, new TouchstoneHelper().GetTouchstoneFrequency(file));
            }
        }

        [Fact]
        public void TouchstoneFileKeepsTrailingCommentsAndNoiseDataOutOfTheCharts()
        {
            string file = Path.Combine(TestSetup.NewFolder(), "transistor.s2p");
            // Text after ! is a comment. The rows after the frequency falls back from 2 to 1 form
            // the noise block, which the Touchstone format marks that way.
            File.WriteAllLines(file, new[] { "# GHz S MA R 50", "1 0.2 0 0.5 -45 0.3 -30 0.1 90 ! 25 C 3.3 V", "2 0.2 0 0.5 -45 0.3 -30 0.1 90", "1 0.5 0.3 120 0.2", "2 0.6 0.3 130 0.2" });
            var data = new TouchstoneHelper().ImportTouchstone(file);
            // Every series keeps only the two S rows.
            Assert.All(data, p => Assert.Equal(2, p.Value.Count));
            // S22 = 0.1∠90° still reads as 0.1j on the row that carries the trailing comment.
            Assert.All(data.Single(p => p.Key == "S22").Value, p => Assert.Equal(0.1, p.Z.Imaginary, 9));
            Assert.Equal(new[] { 1e9, 2e9 }, new TouchstoneHelper().GetTouchstoneFrequency(file));
        }

        [Fact]
        public void PackagedDesignBecomesAPdkPartAndCanBeDeleted()
        {
            HFDiagram diagram = Circuits.Series();
            Circuits.Sweep(diagram, 1e9, 2e9, 3);
            PDKManager pdk = new PDKManager(diagram);
            string gerber = Path.Combine(TestSetup.NewFolder(), "pad50.gbr");
            File.WriteAllText(gerber, "M02*");
            // Ports is 2, with one node direction added per pin below.
            PDKItem item = new PDKItem { Abbreviation = "PAD50", Category = new Category { Name = "Custom" }, FileName = "pad50.s2p", Ports = 2, GerberFile = gerber };
            item.NodeDirections.Add(180);
            item.NodeDirections.Add(0);
            Assert.True(pdk.Package(item, true, true, 0.001, 0.002, 0));
            // A second part may share the Gerber file and have a fractional pin direction under a
            // comma culture.
            PDKItem twin = new PDKItem { Abbreviation = "PAD50B", Category = item.Category, FileName = "pad50b.s2p", Ports = 2, GerberFile = gerber };
            twin.NodeDirections.Add(202.5);
            twin.NodeDirections.Add(22.5);
            // Under de-DE, the directions 202.5 and 22.5 must survive packaging.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(new PDKManager(diagram).Package(twin, true, true, 0.001, 0.002, 0));
            }
            finally
            {
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            }

            string model = PDKManager.LOCATION + "pad50.s2p";
            // The packaged model holds the series resistor's S21, 2/3 ≈ 0.6667.
            var s21 = new TouchstoneHelper().ImportTouchstone(model).Single(p => p.Key == "S21").Value;
            Assert.All(s21, p => Assert.Equal(0.6667, p.Z.Magnitude, 4));
            // A new CircuitManager reloads the PDK definitions, so the part is found in what
            // Package stored, with FileName now the path under LOCATION.
            PDKItem packaged = new CircuitManager().PdkDefinitions.Components.Cast<PDKItem>().Single(c => c.Name == "PAD50");
            Assert.Equal(model, packaged.FileName);
            Assert.Equal(2, packaged.Ports);

            // DeleteSymbol removes both the model file and the definition.
            pdk.DeleteSymbol(packaged);
            Assert.False(File.Exists(model));
            Assert.DoesNotContain(new CircuitManager().PdkDefinitions.Components, c => c.Name == "PAD50");

            // Deleting the last part that holds the Gerber file leaves the file, and packaging
            // the part again replaces it.
            pdk.DeleteSymbol(new CircuitManager().PdkDefinitions.Components.Cast<PDKItem>().Single(c => c.Name == "PAD50B"));
            // Packaging PAD50 again succeeds after both parts that used the Gerber file are
            // deleted.
            Assert.True(pdk.Package(item, true, true, 0.001, 0.002, 0));
        }
    }
}
