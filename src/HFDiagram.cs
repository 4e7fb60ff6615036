using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Xml.Serialization;

namespace Peltania.Electronics
{
    /// <summary>
    /// The analysis diagram. Ports are the symbols labelled P1..Pn; every port is terminated in its
    /// own impedance (attribute 0), the nodal matrix is reduced to the InputPort/OutputPort pair and
    /// handed to a Calculator as ABCD parameters for each frequency of the sweep in Settings.
    /// </summary>
    public class HFDiagram : CircuitDiagram
    {
        private int inputPort;
        private int outputPort;
        private Complex admittance;
        private Calculator calculator;
        private Dictionary<string, List<SmithCircle>> circleCharts;

        public HFDiagram()
        {
            this.inputPort = 1;
            this.outputPort = 2;
            this.circleCharts = new Dictionary<string, List<SmithCircle>>();
            this.AddSmithFrequencyCommand = new AddSmithFrequencyCommand(this);
            this.RemoveSmithFrequencyCommand = new RemoveSmithFrequencyCommand(this);
            this.AddSourceGainCommand = new AddSourceGainCommand(this);
            this.RemoveSourceGainCommand = new RemoveSourceGainCommand(this);
            this.AddLoadGainCommand = new AddLoadGainCommand(this);
            this.RemoveLoadGainCommand = new RemoveLoadGainCommand(this);
            this.AddAvailableGainCommand = new AddAvailableGainCommand(this);
            this.RemoveAvailableGainCommand = new RemoveAvailableGainCommand(this);
            this.AddOperatingPowerGainCommand = new AddOperatingPowerGainCommand(this);
            this.RemoveOperatingPowerGainCommand = new RemoveOperatingPowerGainCommand(this);
            this.AddNoiseParameterCommand = new AddNoiseParameterCommand(this);
            this.RemoveNoiseParameterCommand = new RemoveNoiseParameterCommand(this);
        }

        #region Properties
        public AddSmithFrequencyCommand AddSmithFrequencyCommand { get; }
        public RemoveSmithFrequencyCommand RemoveSmithFrequencyCommand { get; }
        public AddSourceGainCommand AddSourceGainCommand { get; }
        public RemoveSourceGainCommand RemoveSourceGainCommand { get; }
        public AddLoadGainCommand AddLoadGainCommand { get; }
        public RemoveLoadGainCommand RemoveLoadGainCommand { get; }
        public AddAvailableGainCommand AddAvailableGainCommand { get; }
        public RemoveAvailableGainCommand RemoveAvailableGainCommand { get; }
        public AddOperatingPowerGainCommand AddOperatingPowerGainCommand { get; }
        public RemoveOperatingPowerGainCommand RemoveOperatingPowerGainCommand { get; }
        public AddNoiseParameterCommand AddNoiseParameterCommand { get; }
        public RemoveNoiseParameterCommand RemoveNoiseParameterCommand { get; }

        [XmlIgnore]
        public bool IsOnePort
        {
            get { return symbolsField.Count(s => s.Component is Port) == 1; }
        }

        [XmlIgnore]
        public int InputPort
        {
            get { return inputPort; }
            set { inputPort = value; }
        }

        [XmlIgnore]
        public int OutputPort
        {
            get { return outputPort; }
            set { outputPort = value; }
        }

        /// <summary>
        /// Circles of the last Smith chart plot, keyed by the names FileExporter writes.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, List<SmithCircle>> CircleCharts
        {
            get { return circleCharts; }
        }
        #endregion

        #region Analysis
        /// <summary>
        /// Counts the ports, takes the reference impedances of the input and output port and lists
        /// every port pair of the chart type in ChartNames, so an export covers the whole matrix.
        /// </summary>
        public void CountPort()
        {
            ports = symbolsField.Count(s => s.Component is Port);
            inputImpedance = GetImpedance(inputPort).Real;
            outputImpedance = ports == 1 ? inputImpedance : GetImpedance(outputPort).Real;
            if (chartTypeSelection == ChartType.LinearChart)
                return;
            foreach (string name in chartNames.Where(CircuitManager.IsSYZParamLabel).ToList())
                chartNames.Remove(name);
            for (int i = 1; i <= ports; i++)
            {
                for (int j = 1; j <= ports; j++)
                    chartNames.Add(CircuitManager.FormatPortLabel(chartTypeSelection, i, j));
            }
        }

        /// <summary>
        /// Forms the nodal matrix at f with every port terminated, inverts it and keeps the ABCD
        /// parameters of the input/output pair in lastA..lastD (one-port: the input admittance).
        /// </summary>
        public void FormMatrix(double f)
        {
            int n = circuitNodes.Count;
            Matrix<Complex> y = Matrix<Complex>.Build.Dense(n, n);
            notations = StringMatrix.Initial(n, n);
            foreach (Symbol symbol in symbolsField)
            {
                Component component = symbol.Component as Component;
                if (component is Port)
                {
                    foreach (KeyValuePair<int, int> index in symbol.YMatrixIndexes)
                        y[index.Key, index.Key] += 1 / component.Attributes[0].Value;
                    continue;
                }
                // Grounds have no matrix, and GetYMatrix never returns on them.
                if (component == null)
                    continue;
                if (component is DataItemBase)
                    (component as DataItemBase).Reset();
                component.Calculate(f);
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        string cell = symbol.GetYMatrix(i, j, 0);
                        if (cell == "0")
                            continue;
                        y[i, j] += EvaluateExpression(cell, f);
                        string notation = component is DataItemBase ? symbol.Label : symbol.GetYMatrixNotation(i, j);
                        notations[i][j] = notations[i][j] == "0" ? notation : notations[i][j] + " + " + notation;
                    }
                }
            }
            Matrix<Complex> z = y.Inverse();
            int p = GetPort(inputPort).YMatrixIndexes[0].Key;
            Complex gi = 1 / GetImpedance(inputPort);
            if (ports == 1)
            {
                admittance = 1 / z[p, p] - gi;
                // A shunt admittance seen through the input reference, so the two-port formulas
                // give the one-port S11 as Sii.
                lastA = 1;
                lastB = 0;
                lastC = admittance - 1 / inputImpedance;
                lastD = 1;
                return;
            }
            int q = GetPort(outputPort).YMatrixIndexes[0].Key;
            Complex go = 1 / GetImpedance(outputPort);
            // ABCD of the terminated pair, then the two port terminations taken off again.
            Complex a = z[p, p] / z[q, p];
            Complex b = (z[p, p] * z[q, q] - z[p, q] * z[q, p]) / z[q, p];
            Complex c = 1 / z[q, p];
            Complex d = z[q, q] / z[q, p];
            lastA = a - go * b;
            lastB = b;
            lastC = c - gi * a - go * d + gi * go * b;
            lastD = d - gi * b;
        }

        /// <summary>
        /// Starts a Calculator of the chart's type, or of the type given, for the current port
        /// pair from the last formed matrix.
        /// </summary>
        public void InitialCalculator(double f, ChartType? type = null)
        {
            LinearChartCalculator.LinearyAxis = yAxis;
            calculator = new Calculator(type ?? chartTypeSelection, inputPort, inputImpedance, outputImpedance);
            calculator.A = lastA;
            calculator.B = lastB;
            calculator.C = lastC;
            calculator.D = lastD;
            calculator.Y = admittance;
            if (ports == 1)
            {
                // A one-port passes its impedance as a series element (1, Z, 0, 1).
                calculator.a = 1;
                calculator.b = 1 / admittance;
                calculator.c = 0;
                calculator.d = 1;
            }
            else
            {
                calculator.a = lastA;
                calculator.b = lastB;
                calculator.c = lastC;
                calculator.d = lastD;
            }
        }

        /// <summary>
        /// The S phase in degrees of the series' port pair at f, from the last formed matrix, as
        /// the group delay takes it at the first frequency whatever the chart shows.
        /// </summary>
        public object CalculateGroupDelayfh(string series, double f)
        {
            InitialCalculator(f, ChartType.SParams);
            return calculator.CalculateParam(series, YAxis.Phase, f);
        }

        /// <summary>
        /// Group-delay series are kept under a lower-case "s", which is how the exporter tells
        /// them apart.
        /// </summary>
        public void RenameTimeChart()
        {
            foreach (string key in chartParams.Keys.ToList())
            {
                if (CircuitManager.IsSYZParamLabel(key) && key[0] != 's')
                {
                    chartParams["s" + key.Substring(1)] = chartParams[key];
                    chartParams.Remove(key);
                }
            }
        }

        /// <summary>
        /// Plots the current port pair over the sweep. A diagram opened from a Touchstone file keeps
        /// the points it was loaded with.
        /// </summary>
        public override void Plot()
        {
            if (!string.IsNullOrEmpty(FileName) && TouchstoneHelper.IsTouchstone(Path.GetExtension(FileName)))
                return;
            LinearChartCalculator.ChartNames = null;
            Prepare();
            var series = new List<List<DataPoint>>();
            double step = CircuitManager.GetStepsize(settingsField.NumberOfPoints, settingsField.MinFrequency, settingsField.MaxFrequency);
            for (int k = 0; k < settingsField.NumberOfPoints; k++)
            {
                double f = settingsField.MinFrequency + k * step;
                FormMatrix(f);
                InitialCalculator(f);
                // Group delay forms the matrix again at f + δ through this diagram, which
                // replaces calculator, so this point keeps its own.
                Calculator current = calculator;
                DataPoint[] points = current.GetDataPoints(ports, f);
                for (int i = 0; i < points.Length; i++)
                {
                    if (series.Count == i)
                        series.Add(new List<DataPoint>());
                    if (yAxis == YAxis.Time && chartTypeSelection != ChartType.LinearChart)
                        points[i] = new DataPoint(f, (double)current.CalculateSingleGDelay(GetLabel(i), yAxis, f, this), points[i].Z);
                    series[i].Add(points[i]);
                }
            }
            for (int i = 0; i < series.Count; i++)
            {
                chartParams[GetLabel(i)] = series[i];
                if (!chartNames.Contains(GetLabel(i)))
                    chartNames.Add(GetLabel(i));
            }
            if (chartTypeSelection == ChartType.SmithChart && ports > 1)
                FormCircles();
        }

        /// <summary>
        /// The cursor value of a series at f, or its group delay on the Time axis.
        /// </summary>
        public override object Calculate(string selectedChart, double f)
        {
            foreach (KeyValuePair<int, int> pair in CircuitManager.PermutePorts(IsOnePort, new string[] { selectedChart }, chartTypeSelection))
            {
                // The calculator reads Sij as input to output, so the lower port is the input.
                inputPort = pair.Value == 0 ? pair.Key : Math.Min(pair.Key, pair.Value);
                outputPort = Math.Max(pair.Key, pair.Value);
            }
            Prepare();
            FormMatrix(f);
            InitialCalculator(f);
            if (yAxis == YAxis.Time && chartTypeSelection != ChartType.LinearChart)
                return calculator.CalculateSingleGDelay(selectedChart, yAxis, f, this);
            return calculator.Calculate(selectedChart, yAxis, f, IsOnePort);
        }

        private void Prepare()
        {
            precision = CircuitManager.GetPrecision(settingsField.NumberOfPoints, settingsField.MinFrequency, settingsField.MaxFrequency);
            SetVariables();
            // A transmission line keeps its Y matrix while its formula set stands resolved, so
            // each analysis resolves it again from the current attributes and variables.
            foreach (Component component in symbolsField.Select(s => s.Component).OfType<Component>())
                component.IsFormulaSetResolved = false;
            CountPort();
            CountNode();
        }

        private string GetLabel(int index)
        {
            if (chartTypeSelection == ChartType.LinearChart)
                return LinearChartCalculator.ChartNames[index];
            if (ports == 1)
                return CircuitManager.FormatPortLabel(chartTypeSelection, inputPort, inputPort);
            // GetDataPoints gives Sii, Sij, Sji, Sjj with i the input and j the output port.
            int[] from = { inputPort, inputPort, outputPort, outputPort };
            int[] to = { inputPort, outputPort, inputPort, outputPort };
            return CircuitManager.FormatPortLabel(chartTypeSelection, from[index], to[index]);
        }

        private Symbol GetPort(int index)
        {
            return symbolsField.FirstOrDefault(s => s.Component is Port && s.Label == "P" + index);
        }

        private Complex GetImpedance(int index)
        {
            Symbol port = GetPort(index);
            return port == null ? 0 : (port.Component as Component).Attributes[0].Value;
        }

        /// <summary>
        /// Circles for each Smith frequency in Settings, for the current port pair.
        /// </summary>
        private void FormCircles()
        {
            Calculator smith = new Calculator(chartTypeSelection, inputPort, inputImpedance, outputImpedance);
            foreach (ScientificDouble frequency in settingsField.SmithFrequencies)
            {
                double f = frequency.Value;
                FormMatrix(f);
                smith.A = lastA;
                smith.B = lastB;
                smith.C = lastC;
                smith.D = lastD;
                smith.GetSParams();
                smith.SetupSmith(settingsField);
                smith.AddStableLoadCircle(f);
                smith.AddStableSourceCircle(f);
                smith.AddNoiseCircles(f);
                smith.AddSourceGainCircles(f);
                smith.AddGainLoadCircles(f);
                smith.AddGainAvailableCircles(f);
                smith.AddGainOperatingCircles(f);
            }
            circleCharts = new Dictionary<string, List<SmithCircle>>
            {
                { "GainAvailable", smith.AvailableGainCircles },
                { "GainLoad", smith.LoadGainCircles },
                { "GainOperating", smith.GainOperatingCircles },
                { "GainSource", smith.SourceGainCircles },
                { "Noise", smith.NoiseCircles },
                { "StabilityLoad", smith.StableLoadCircles },
                { "StabilitySource", smith.StableSourceCircles },
            };
            foreach (KeyValuePair<string, List<SmithCircle>> pair in circleCharts)
            {
                if (pair.Value.Count > 0 && !chartNames.Contains(pair.Key))
                    chartNames.Add(pair.Key);
            }
        }
        #endregion

        #region Validation and export
        public override void Validate()
        {
            Validate(false);
        }

        /// <summary>
        /// Collects the parts' own errors and missing ports (P1..Pn); unless silent, each
        /// is posted as a message.
        /// </summary>
        public override void Validate(bool isSilent)
        {
            errors.Clear();
            foreach (Symbol symbol in symbolsField)
            {
                symbol.Validate();
                if (symbol.HasError)
                    errors.Add(symbol.Label + ": " + symbol.Error);
            }
            CountPort();
            if (ports == 0 || Enumerable.Range(1, ports).Any(i => GetPort(i) == null))
                errors.Add("MissingPort");
            hasError = errors.Count > 0;
            OnPropertyChanged("HasError");
            if (!isSilent)
            {
                foreach (string error in errors)
                    messagesField.Add(new Message(MessageType.Warning, error));
            }
        }

        /// <summary>
        /// A Touchstone model holds S-parameters of every port pair.
        /// </summary>
        public void ValidateSnPExport()
        {
            ChartTypeSelection = ChartType.SParams;
            YAxis = YAxis.dB;
            CountPort();
        }

        public void ExportTouchstone(TouchstoneFormat format, string fileName)
        {
            new FileExporter(ExportType.Touchstone, this).Export(format, fileName);
        }

        public override bool ExportCsv(string fileName)
        {
            return new FileExporter(ExportType.Csv, this).Export(fileName);
        }

        public override bool ExportAscii(string fileName)
        {
            return new FileExporter(ExportType.Ascii, this).Export(fileName);
        }
        #endregion

        #region Smith chart settings
        /// <summary>
        /// Adds the sweep point above the highest Smith frequency (the first point when there is
        /// none); noise parameters are keyed by value, so frequencies must differ.
        /// </summary>
        public void AddSmithFrequency()
        {
            ObservableCollection<ScientificDouble> frequencies = settingsField.SmithFrequencies;
            double step = CircuitManager.GetStepsize(settingsField.NumberOfPoints, settingsField.MinFrequency, settingsField.MaxFrequency);
            frequencies.Add(new ScientificDouble(frequencies.Count == 0 ? settingsField.MinFrequency : frequencies.Max(s => s.Value) + step));
        }

        public void RemoveSmithFrequency(int index)
        {
            settingsField.SmithFrequencies.RemoveAt(index);
        }

        public void AddSourceGain()
        {
            settingsField.SourceGains.Add(new ScientificDouble());
        }

        public void RemoveSourceGain(int index)
        {
            settingsField.SourceGains.RemoveAt(index);
        }

        public void AddLoadGain()
        {
            settingsField.LoadGains.Add(new ScientificDouble());
        }

        public void RemoveLoadGain(int index)
        {
            settingsField.LoadGains.RemoveAt(index);
        }

        public void AddAvailableGain()
        {
            settingsField.AvailableGains.Add(new ScientificDouble());
        }

        public void RemoveAvailableGain(int index)
        {
            settingsField.AvailableGains.RemoveAt(index);
        }

        public void AddOperatingPowerGain()
        {
            settingsField.OperatingPowerGains.Add(new ScientificDouble());
        }

        public void RemoveOperatingPowerGain(int index)
        {
            settingsField.OperatingPowerGains.RemoveAt(index);
        }

        /// <summary>
        /// Adds a noise parameter to the Smith frequency at index.
        /// </summary>
        public void AddNoiseParameter(int index)
        {
            ScientificDouble frequency = settingsField.SmithFrequencies[index];
            foreach (KeyValuePair<ScientificDouble, ObservableCollection<NoiseParameter>> pair in settingsField.NoiseParameters)
            {
                if (pair.Key.Equals(frequency))
                    pair.Value.Add(new NoiseParameter { Frequency = frequency.Value });
            }
        }

        public void RemoveNoiseParameter(double frequency, int index)
        {
            foreach (KeyValuePair<ScientificDouble, ObservableCollection<NoiseParameter>> pair in settingsField.NoiseParameters)
            {
                if (pair.Key.Value == frequency)
                    pair.Value.RemoveAt(index);
            }
        }
        #endregion
    }
}
