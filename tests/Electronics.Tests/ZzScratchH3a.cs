using System.IO;
using Xunit;
namespace Peltania.Electronics.Tests
{
    public class ZzScratchH3a
    {
        [Fact]
        public void RoundTrip()
        {
            string folder = TestSetup.NewFolder();
            HFDiagram d = Circuits.Series();
            Circuits.Sweep(d, 1e9, 2e9, 3);
            d.AddSmithFrequency();
            d.AddNoiseParameter(0);
            string file = Path.Combine(folder, "x.fpx");
            d.Save(file);
            CircuitDiagram loaded = CircuitDiagram.Load(file);
            Assert.IsType<HFDiagram>(loaded);
            HFDiagram h = (HFDiagram)loaded;
            Assert.Equal(new[] { "S11", "S12", "S21", "S22" }, h.ChartNames);
            Assert.False(h.HasError, string.Join(";", h.Errors));
            string s2p = Path.Combine(folder, "y.s2p");
            new FileExporter(ExportType.Touchstone, h).Export(s2p);
            System.Console.WriteLine(File.ReadAllText(s2p));
            h.ChartTypeSelection = ChartType.SmithChart;
            h.YAxis = YAxis.Time;
            h.ChartTypeSelection = ChartType.SParams;
            h.YAxis = YAxis.Time;
            new FileExporter(ExportType.Csv, h).Export(Path.Combine(folder, "t.csv"));
            System.Console.WriteLine(File.ReadAllText(Path.Combine(folder, "t.csv")));
            System.Console.WriteLine(h.Calculate("S21", 1.5e9));
            h.ChartTypeSelection = ChartType.SmithChart;
            System.Console.WriteLine(h.Calculate("S21", 1.5e9));
        }
    }
}
