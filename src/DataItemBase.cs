/*
 * Holds one multi-port network data set read from a Touchstone file and derives admittance (Y)
 * values from it. An import fills ChartParams from the parsed file and copies the header values
 * into the fields. ConvertToYMatrix then fills AdmParams, either by conversion or by copying
 * existing Y charts. Calculate reads AdmParams at one frequency, builds a ports-by-ports matrix of
 * complex-number strings and appends it to YMatrixValueList, which Reset empties. Export writes
 * ChartParams back as Touchstone text, and the property setters raise change notifications through
 * the base component's event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Peltania.Electronics
{
    /// <summary>
    /// Data item base.
    /// </summary>
    public class DataItemBase : Component, IDataItem, INotifyPropertyChanged
    {
        /// <summary>
        /// File name.
        /// </summary>
        protected string fileNameField;
        /// <summary>
        /// Souce type.
        /// </summary>
        protected TouchstoneType sourceTypeField;
        /// <summary>
        /// Format type.
        /// </summary>
        protected TouchstoneFormat formatField;
        /// <summary>
        /// Ports.
        /// </summary>
        protected int portsField;
        /// <summary>
        /// Impedance.
        /// </summary>
        protected double impedanceField;
        /// <summary>
        /// Min frequency.
        /// </summary>
        protected double minFrequencyField;
        /// <summary>
        /// Max frequency.
        /// </summary>
        protected double maxFrequencyField;

        /// <summary>
        /// File name.
        /// </summary>
        public string FileName
        {
            get
            {
                return fileNameField;
            }
            // When the current name is null, an assignment always raises FileName and Modified,
            // even if the new value is also null. Otherwise a value equal to the current name
            // changes nothing. The modified flag is OR-ed in, so this setter can set it but never
            // clears it.
            set
            {
                var flag = true;
                if (fileNameField != null)
                {
                    if (!fileNameField.Equals(value))
                    {
                        fileNameField = value;
                        this.OnPropertyChanged("FileName");
                        modified |= flag;
                        this.OnPropertyChanged("Modified");
                    }
                }
                else
                {
                    fileNameField = value;
                    this.OnPropertyChanged("FileName");
                    modified |= flag;
                    this.OnPropertyChanged("Modified");
                }
            }
        }

        /// <summary>
        /// Stays false from construction until the IsNewFile setter changes it. That setter raises
        /// IsNewFile even when the value is unchanged.
        /// </summary>
        private bool isNewFile;
        /// <summary>
        /// Flag this item is a new file. 
        /// </summary>
        public bool IsNewFile
        {
            get
            {
                return isNewFile;
            }
            set
            {
                isNewFile = value;
                OnPropertyChanged("IsNewFile");
            }
        }

        /// <summary>
        /// Flag it has a file.
        /// </summary>
        public bool HasFile
        {
            get
            {
                // A null or empty FileName counts as having no file.
                if (string.IsNullOrEmpty(FileName))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Souce type.
        /// </summary>
        public TouchstoneType SourceType
        {
            get
            {
                return sourceTypeField;
            }
            set
            {
                // The enum, int and double setters below share one pattern: a value equal to the
                // current one raises no notification. None of them touch the modified flag, unlike
                // FileName.
                if (!sourceTypeField.Equals(value))
                {
                    sourceTypeField = value;
                    this.OnPropertyChanged("SourceType");
                }
            }
        }

        /// <summary>
        /// Format type.
        /// </summary>
        public TouchstoneFormat Format
        {
            get
            {
                return formatField;
            }
            set
            {
                if (!formatField.Equals(value))
                {
                    formatField = value;
                    this.OnPropertyChanged("Format");
                }
            }
        }

        /// <summary>
        /// Ports.
        /// </summary>
        public int Ports
        {
            get
            {
                return portsField;
            }
            set
            {
                if (!portsField.Equals(value))
                {
                    portsField = value;
                    this.OnPropertyChanged("Ports");
                }
            }
        }

        /// <summary>
        /// Impedance.
        /// </summary>
        public double Impedance
        {
            get { return impedanceField; }
            set
            {
                // Double Equals treats NaN as equal to NaN, so setting NaN twice raises only one
                // notification.
                if (!impedanceField.Equals(value))
                {
                    impedanceField = value;
                    this.OnPropertyChanged("Impedance");
                }
            }
        }

        /// <summary>
        /// Min frequency.
        /// </summary>
        public double MinFrequency
        {
            get { return minFrequencyField; }
            set
            {
                if (!minFrequencyField.Equals(value))
                {
                    minFrequencyField = value;
                    this.OnPropertyChanged("MinFrequency");
                }
            }
        }

        /// <summary>
        /// Max frequency.
        /// </summary>
        public double MaxFrequency
        {
            get { return maxFrequencyField; }
            set
            {
                if (!maxFrequencyField.Equals(value))
                {
                    maxFrequencyField = value;
                    this.OnPropertyChanged("MaxFrequency");
                }
            }
        }

        /// <summary>
        /// Scattering parameters.
        /// </summary>
        [XmlIgnore]
        public SortedList<string, List<DataPoint>> ChartParams
        {
            // Returns the live dictionary rather than a copy, so callers that add or remove charts
            // change this item's data directly.
            get { return chartParams; }
        }

        /// <summary>
        /// Admittance parameters.
        /// </summary>
        [XmlIgnore]
        public SortedList<string, List<DataPoint>> AdmParams
        {
            get { return admParams; }
        }

        /// <summary>
        /// Input port number.
        /// </summary>
        [XmlIgnore]
        public int InputPort
        {
            get
            {
                return inputPortNumber;
            }
            // No change notification is raised for the input or output port number, yet Equals
            // compares both.
            set
            {
                inputPortNumber = value;
            }
        }

        /// <summary>
        /// Output port number.
        /// </summary>
        [XmlIgnore]
        public int OutputPort
        {
            get
            {
                return outputPortNumber;
            }
            set
            {
                outputPortNumber = value;
            }
        }

        /// <summary>
        /// Scattering parameters.
        /// </summary>
        protected SortedList<string, List<DataPoint>> chartParams;
        /// <summary>
        /// Admittance parameters.
        /// </summary>
        protected SortedList<string, List<DataPoint>> admParams;

        /// <summary>
        /// Input port field.
        /// </summary>
        protected int inputPortNumber;
        /// <summary>
        /// Output port field.
        /// </summary>
        protected int outputPortNumber;

        /// <summary>
        /// Ymatrix value list field.
        /// </summary>
        protected List<KeyValuePair<double, string[][]>> yMatrixValueList;
        /// <summary>
        /// Ymatrix value list.
        /// </summary>
        [XmlIgnore]
        public List<KeyValuePair<double, string[][]>> YMatrixValueList
        {
            get { return yMatrixValueList; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DataItemBase()
        {
            // Both chart dictionaries exist from construction on, so import, Clone and Calculate
            // can use them without null checks. Ports, Impedance and the frequency bounds start at
            // zero.
            yMatrixValueList = new List<KeyValuePair<double, string[][]>>();
            chartParams = new SortedList<string, List<DataPoint>>();
            admParams = new SortedList<string, List<DataPoint>>();

            sourceTypeField = TouchstoneType.SnP;
            formatField = TouchstoneFormat.DB;
            isNewFile = false;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Objects must be of exactly the same runtime type; a subclass and its base never
            // compare equal, and nothing equals null.
            if (obj == null || !obj.GetType().Equals(GetType()))
                return false;
            // The runtime types already match here, so this branch is taken only when both objects
            // are PDKItem, and the base comparison decides.
            if (obj is PDKItem)
                return base.Equals(obj as PDKItem);
            if (obj is DataItemBase)
            {
                var dataObj = obj as DataItemBase;
                // Only the file name, header values and port numbers are compared; ChartParams,
                // AdmParams and YMatrixValueList take no part.
                if (dataObj.FileName != fileNameField)
                    return false;
                if (dataObj.Format != formatField)
                    return false;
                if (dataObj.Impedance != impedanceField)
                    return false;
                if (dataObj.InputPort != inputPortNumber)
                    return false;
                if (dataObj.MaxFrequency != maxFrequencyField)
                    return false;
                if (dataObj.MinFrequency != minFrequencyField)
                    return false;
                if (dataObj.OutputPort != outputPortNumber)
                    return false;
                if (dataObj.Ports != portsField)
                    return false;
                if (dataObj.SourceType != sourceTypeField)
                    return false;
                return true;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns></returns>
        public override ElectronicObject Clone()
        {
            // The assignments go through the setters, so the copy may raise a change notification
            // for each value that differs from what it held.
            var item = base.Clone() as DataItemBase;
            item.FileName = this.fileNameField;
            item.SourceType = this.sourceTypeField;
            item.Format = this.formatField;
            item.Impedance = this.impedanceField;
            item.MinFrequency = this.minFrequencyField;
            item.MaxFrequency = this.maxFrequencyField;
            item.Ports = this.portsField;
            // The two copies run as separate tasks, and each writes only to its own dictionary on
            // the clone, so they share no written state. Each list is new but holds the same
            // DataPoint objects. SortedList.Add throws if the clone already holds a key.
            var chartCopy = Task.Factory.StartNew(() =>
            {
                foreach (var pair in chartParams)
                {
                    List<DataPoint> list = new List<DataPoint>();
                    list.AddRange(pair.Value);
                    item.ChartParams.Add(pair.Key, list);
                }
            });
            var admCopy = Task.Factory.StartNew(() =>
            {
                foreach (var pair in admParams)
                {
                    List<DataPoint> list = new List<DataPoint>();
                    list.AddRange(pair.Value);
                    item.AdmParams.Add(pair.Key, list);
                }
            });
            // Blocks until both copies finish and surfaces a failure in either one as an
            // AggregateException, so a partly filled clone is not returned.
            Task.WaitAll(new Task[] { chartCopy, admCopy });
            return item;
        }

        /// <summary>
        /// Restore to default value.
        /// </summary>    
        public void Reset()
        {
            // Only the Y-matrix history is cleared; chart data, admittance data and header values
            // stay as they are.
            yMatrixValueList = new List<KeyValuePair<double, string[][]>>();
        }

        /// <summary>
        /// S -> Y
        /// </summary>
        /// <param name="f">Frequency.</param>
        public override void Calculate(double f)
        {
            // Looks for an exact match of f only in the first admittance chart, then uses that
            // index for every chart, so all charts are expected to share one frequency grid.
            // pointer stays 0 when nothing matches, but then hasFreq is false and pointer goes
            // unused.
            int pointer = 0;
            bool hasFreq = false;
            foreach (var pair in admParams)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    if (pair.Value[i].X == f)
                    {
                        hasFreq = true;
                        pointer = i;
                        break;
                    }
                }
                break;
            }

            // The matrix is sized from Ports. Cells that no chart key names keep whatever
            // StringMatrix.Initial put there.
            var point = new KeyValuePair<double, string[][]>(f, StringMatrix.Initial(portsField, portsField));
            // The iterations run in parallel on one shared matrix, and each one writes only the
            // cell named by its own key.
            Parallel.For(0, admParams.Count, index =>
            {
                string digits = admParams.Keys[index];
                // Drops the leading type letter and splits the rest. Four digits give two
                // two-digit indices; anything else gives one digit each. For example, Y0312 gives
                // row 3, column 12, and Y21 gives row 2, column 1. The indices are one-based and
                // are reduced by one when the cell is written.
                digits = digits.Substring(1, digits.Length - 1);
                int i = 0;
                int j = 0;
                if (digits.Length == 4)
                {
                    i = Convert.ToInt32(digits.Substring(0, 2));
                    j = Convert.ToInt32(digits.Substring(2, 2));
                }
                else
                {
                    i = Convert.ToInt32(digits.Substring(0, 1));
                    j = Convert.ToInt32(digits.Substring(1, 1));
                }
                if (hasFreq)
                    SetYMatrixValue(i, j, pointer, admParams.Values[index], point.Value);
                else
                    ApproxYMatrixValue(i, j, admParams.Keys[index], f, point.Value);
            });


            yMatrixValueList.Add(point);
        }

        /// <summary>
        /// Copies the stored complex value at the shared frequency index into cell (i, j), written
        /// as (re)+(im)*j. The index must be valid for every chart, or the indexer throws.
        /// </summary>
        private void SetYMatrixValue(int i, int j, int pointer, List<DataPoint> points, string[][] matrix)
        {
            var v = points[pointer].Z;
            // Writes the cell as "(re)+(im)*j", with a dot as the decimal point for the formula
            // parser.
            string s = "(" + v.Real.ToString(CultureInfo.InvariantCulture) + ")+(" + v.Imaginary.ToString(CultureInfo.InvariantCulture) + ")*j";
            matrix[i - 1][j - 1] = s;
        }

        /// <summary>
        /// Uses the same cell format as SetYMatrixValue, but takes the value from
        /// GetApproximateYMatrix at f.
        /// </summary>
        private void ApproxYMatrixValue(int i, int j, string key, double f, string[][] matrix)
        {
            var v = GetApproximateYMatrix(key, f);
            string s = "(" + v.Real.ToString(CultureInfo.InvariantCulture) + ")+(" + v.Imaginary.ToString(CultureInfo.InvariantCulture) + ")*j"; ;
            matrix[i - 1][j - 1] = s;
        }

        /// <summary>
        /// Approximate Y of specific chart at a frequency from the two nearest points.
        /// </summary>
        /// <param name="chart">Specific chart.</param>
        /// <param name="f">Frequency.</param>
        /// <returns></returns>
        private Complex GetApproximateYMatrix(string chart, double f)
        {
            // A chart name that is not in AdmParams gives zero.
            Complex c = Complex.Zero;
            if (!admParams.ContainsKey(chart))
                return c;
            // Sorts the chart's points by distance from f and takes the two closest, so a chart
            // needs at least two points or dpList[1] throws. OrderBy is stable: for f = 1.5 with
            // points at 1, 2 and 3, the tie resolves to 1 then 2, and those go to
            // MathUtil.Approximate with f.
            var dpList = admParams[chart].OrderBy(p => Math.Abs(f - p.X)).ToList<DataPoint>();
            var nearest = dpList[0];
            var secondNearest = dpList[1];

            double nearestFrequency = nearest.X;
            Complex nearestValue = nearest.Z;

            double secondNearestFrequency = secondNearest.X;
            Complex secondNearestValue = secondNearest.Z;

            return MathUtil.Approximate(nearestFrequency, nearestValue, secondNearestFrequency, secondNearestValue, f);
        }

        /// <summary>
        /// Import a Touchstone file.
        /// </summary>
        /// <param name="fileName">Touchstone file name.</param>
        public void ImportTouchstone(string fileName)
        {
            // A null or empty name returns before anything changes, so the previous data is kept.
            if (string.IsNullOrEmpty(fileName))
                return;

            FileName = Path.GetFileName(fileName);

            // The port count comes from the first run of digits in the extension: .s2p gives 2 and
            // .s12p gives 12. With no digits, Ports keeps its previous value. The field is set
            // directly, so no Ports notification is raised.
            var ext = Path.GetExtension(fileName);
            var r = new Regex("[0-9]+");
            var m = r.Match(ext);
            if (m.Success)
            {
                portsField = Convert.ToInt32(m.Value);
            }

            // Both dictionaries are cleared before reading, so an import replaces the old data. If
            // reading throws, the item is left empty but already carries the new FileName.
            chartParams.Clear();
            admParams.Clear();
            TouchstoneHelper th = new TouchstoneHelper();
            var dic = th.ImportTouchstone(fileName);

            foreach (var item in dic)
            {
                chartParams.Add(item.Key, item.Value);
            }
            // The header values are written to the fields directly, bypassing the setters, so an
            // import raises only the FileName and Modified notifications.
            sourceTypeField = th.Type;
            formatField = th.Format;
            impedanceField = th.Impedance;
            minFrequencyField = th.Min;
            maxFrequencyField = th.Max;
            // Must run after the header fields are set, because the conversion uses Ports and
            // Impedance.
            ConvertToYMatrix();
        }

        /// <summary>
        /// Import a Touchstone file.
        /// </summary>
        /// <param name="fileName">Touchstone file name.</param>
        public void ImportTouchstone(Stream stream, string fileName)
        {
            // Works like the path overload, but the text comes from the stream; fileName only
            // supplies the stored name and the port count.
            if (string.IsNullOrEmpty(fileName))
                return;

            FileName = Path.GetFileName(fileName);

            var ext = Path.GetExtension(fileName);
            var r = new Regex("[0-9]+");
            var m = r.Match(ext);
            if (m.Success)
            {
                portsField = Convert.ToInt32(m.Value);
            }

            chartParams.Clear();
            admParams.Clear();
            TouchstoneHelper th = new TouchstoneHelper();
            var dic = th.ImportTouchstone(stream,fileName);

            foreach (var item in dic)
            {
                chartParams.Add(item.Key, item.Value);
            }
            sourceTypeField = th.Type;
            formatField = th.Format;
            impedanceField = th.Impedance;
            minFrequencyField = th.Min;
            maxFrequencyField = th.Max;
            // As in the path overload, the Y conversion runs last because it needs the port count
            // and impedance just read.
            ConvertToYMatrix();
        }

        /// <summary>
        /// Fills AdmParams from ChartParams. Without a Y11 chart, the data is converted to Y
        /// parameters using the port count and reference impedance; with one, every chart is copied
        /// as it is. In both cases keys already in AdmParams are kept and empty charts are skipped.
        /// ToList gives AdmParams lists of its own.
        /// </summary>
        public void ConvertToYMatrix()
        {
            if (!chartParams.ContainsKey("Y11"))
            {
                var dic = CircuitManager.ConvertToPara(chartParams, ChartType.YParams, portsField, impedanceField);
                foreach (var item in dic)
                {
                    if (!admParams.ContainsKey(item.Key) && item.Value.Count > 0)
                    {
                        admParams.Add(item.Key, item.Value.ToList<DataPoint>());
                    }
                }
            }
            else
            {
                foreach (var item in chartParams)
                {
                    if (!admParams.ContainsKey(item.Key) && item.Value.Count > 0)
                    {
                        admParams.Add(item.Key, item.Value.ToList<DataPoint>());
                    }
                }
            }
        }

        /// <summary>
        /// Export a Touchstone file.
        /// </summary>
        /// <param name="fileName">Touchstone file name need to export.</param>
        public void ExportTouchstone(string fileName)
        {
            // File.WriteAllText creates the file or overwrites it.
            string content = ExportTouchstone();
            File.WriteAllText(fileName, content);
        }

        /// <summary>
        /// Export the original Touchstone file.
        /// </summary>
        public string ExportTouchstone()
        {
            // Writes every non-empty chart, not only those of the source type.
            return ExportTouchstone(false);
        }

        /// <summary>
        /// Export a Touchstone file.
        /// </summary>
        /// <param name="likeOriginal">Is as original file.</param>
        public string ExportTouchstone(bool likeOriginal)
        {
            StringBuilder sb = new StringBuilder();
            var splitter = "\t";
            // The created line uses the local clock and the current culture's long date and time
            // formats, while the option line and the data rows use the invariant culture.
            var createdLine = string.Format("! Created {0}", DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
            // The unit is chosen from the larger absolute frequency bound, and divisor scales
            // every frequency written below.
            var largestFrequency = Math.Max(Math.Abs(minFrequencyField), Math.Abs(maxFrequencyField));
            int divisor = 1;
            var freqUnit = CircuitManager.GetFrequencyUnit(largestFrequency, out divisor);
            // Holds the unit, the upper-cased first letter of the source type, the format name and
            // the reference impedance, e.g. # <unit> S DB R 50 for S-parameter data at 50 ohms.
            var optionLine = string.Format(CultureInfo.InvariantCulture, "# {0} {1} {2} R {3}", freqUnit, sourceTypeField.ToString().ToUpper().Substring(0, 1), formatField.ToString(), impedanceField);
            var portLine = string.Format("! {0} Port Network Data from SP1.SP block", portsField);
            var keys = new List<string>();

            // keys decides only how many columns each row gets and which chart supplies the
            // frequencies; the column values are looked up by names built from the port indices.
            foreach (var chart in chartParams)
            {
                if (likeOriginal)
                {
                    // The first-letter comparison is case-sensitive against the type name as
                    // written.
                    if (chart.Key.Substring(0, 1) != sourceTypeField.ToString().Substring(0, 1))
                        continue;
                }
                if (chartParams[chart.Key].Count > 0)
                    keys.Add(chart.Key);
            }
            sb.AppendLine(createdLine);
            sb.AppendLine(optionLine);
            sb.AppendLine(portLine);
            sb.AppendLine("!");

            // Row count and frequencies come from the first chart that has data, and other charts
            // are assumed to have as many points. With no chart data only the header is written.
            string key = keys.FirstOrDefault();
            for (int i = 0; key != null && i < chartParams[key].Count; i++)
            {
                // first and second walk the matrix row by row, with second wrapping back to 1
                // after it passes Ports.
                int first = 1;
                int second = 1;

                string str = string.Format(CultureInfo.InvariantCulture, "{0}" + splitter, chartParams[key][i].X / divisor);
                for (int j = 0; j < keys.Count; j++)
                {
                    string index1 = string.Empty;
                    string index2 = string.Empty;
                    // Indices are zero-padded to two digits only once either index reaches 10.
                    // With 12 ports, row 1 column 10 gives 0110, while row 1 column 9 gives 19.
                    if (first >= 10 || second >= 10)
                    {
                        if (first < 10)
                            index1 = "0" + first.ToString();
                        else
                            index1 = first.ToString();
                        if (second < 10)
                            index2 = "0" + second.ToString();
                        else
                            index2 = second.ToString();
                    }
                    else
                    {
                        index1 = first.ToString();
                        index2 = second.ToString();
                    }
                    // With exactly four charts, 12 and 21 are swapped, giving the order 11, 21,
                    // 12, 22 that two-port Touchstone data uses. Trace with Ports = 2: the second
                    // column is 1,2, swapped to 21. Then second wraps and first becomes 2, so 2,1
                    // is swapped to 12. The last column is 22.
                    if (keys.Count == 4)
                    {
                        if (index1 == "1" && index2 == "2" || index1 == "2" && index2 == "1")
                        {
                            index1 = second.ToString();
                            index2 = first.ToString();
                        }
                    }
                    // The built name must exist in ChartParams with at least i+1 points, or the
                    // lookup throws.
                    var s = sourceTypeField.ToString().Substring(0, 1).ToUpper() + index1 + index2;
                    // Converts the phase from radians to degrees, in the range (-180, 180].
                    var angle = chartParams[s][i].Z.Phase * 180 / Math.PI;
                    string pair = string.Empty;
                    switch (formatField)
                    {
                        case TouchstoneFormat.DB:
                            // DB writes the stored Y coordinate with the angle, MA writes the
                            // magnitude of Z with the angle, and RI writes its real and imaginary
                            // parts. Any other format adds nothing to the row.
                            pair = string.Format(CultureInfo.InvariantCulture, splitter + "{0}" + splitter + "{1}", chartParams[s][i].Y, angle);
                            break;
                        case TouchstoneFormat.MA:
                            pair = string.Format(CultureInfo.InvariantCulture, splitter + "{0}" + splitter + "{1}", chartParams[s][i].Z.Magnitude, angle);
                            break;
                        case TouchstoneFormat.RI:
                            pair = string.Format(CultureInfo.InvariantCulture, splitter + "{0}" + splitter + "{1}", chartParams[s][i].Z.Real, chartParams[s][i].Z.Imaginary);
                            break;
                    }
                    str += pair;
                    second++;
                    if (second > portsField)
                    {
                        second = 1;
                        first++;
                    }
                }
                sb.AppendLine(str);
            }
            return sb.ToString();
        }

        #region Property Changed logic

        /// <summary>
        /// The event will be raised when any property value of the current object was changed.
        /// </summary>
        /// <remarks>
        /// Stands for the base event, so subscribers through the interface also get the
        /// notifications of the properties a data item inherits.
        /// </remarks>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        /// <summary>
        /// The method will raised the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the property that was changed.</param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }

        #endregion
    }
}
