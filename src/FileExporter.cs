/*
 * Writes a circuit diagram's simulation results to disk in one of three forms: Touchstone text
 * built by TouchstoneHelper, a single delimited table, or, for Smith charts, a zip archive with an
 * S-parameter table and one entry per circle-chart name. Export is the entry point. It decides
 * whether the diagram must be recomputed through Plot, which walks every port permutation and, for
 * Smith charts, calls PlotCircles to fill the circleCharts field with outline points. The text
 * writers then read diagram.ChartParams and circleCharts, each behind the header block from
 * CreateInfoHeaders. The Touchstone path reads the format field, which only the two-argument
 * Export sets; otherwise it keeps its last or default value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Peltania.Electronics
{
    public class FileExporter
    {
        /// <summary>
        /// Chosen once at construction: Touchstone and Ascii are handled by name, and every other
        /// value falls through to comma-separated output.
        /// </summary>
        private ExportType type;
        /// <summary>
        /// Set only by Export(TouchstoneFormat, string) and kept for later one-argument Export
        /// calls.
        /// </summary>
        private TouchstoneFormat format;
        private CircuitDiagram diagram;
        /// <summary>
        /// Each entry pairs (chart name, parameter string) with one closed circle outline; the
        /// parameter string is five slash-joined values for noise circles and a single DB value
        /// otherwise.
        /// </summary>
        private List<KeyValuePair<KeyValuePair<string, string>, List<DataPoint>>> circleCharts;
        /// <summary>
        /// Nothing is computed here; plotting happens lazily inside Export.
        /// </summary>
        public FileExporter(ExportType type, CircuitDiagram diagram)
        {
            this.type = type;
            this.diagram = diagram;
            this.circleCharts = new List<KeyValuePair<KeyValuePair<string, string>, List<DataPoint>>>();
        }

        /// <summary>
        /// Plot all chart params. For high frequency only
        /// </summary>
        private void Plot()
        {
            // Non-HF diagrams are left untouched, so ChartParams keeps whatever it already held.
            if (!(diagram is HFDiagram))
                return;
            HFDiagram hFDiagram = diagram as HFDiagram;

            // A zero Precision is treated as not yet computed and is derived from the point count
            // and frequency range.
            if (hFDiagram.Precision == 0)
            {
                hFDiagram.Precision = CircuitManager.GetPrecision(hFDiagram.Settings.NumberOfPoints, hFDiagram.Settings.MinFrequency, hFDiagram.Settings.MaxFrequency);
            }
           
            // Plot in different number of ports
            hFDiagram.ChartParams.Clear();
            // ChartParams is cleared first so results from an earlier plot do not linger; each
            // port pair is then applied as input/output, ports and nodes are recounted, and the
            // same diagram object is plotted again for that pair.
            foreach (var ports in CircuitManager.PermutePorts(hFDiagram.IsOnePort, hFDiagram.ChartNames.ToArray(), hFDiagram.ChartTypeSelection))
            {
                hFDiagram.InputPort = ports.Key;
                hFDiagram.OutputPort = ports.Value;
                hFDiagram.CountPort();
                hFDiagram.CountNode();
                hFDiagram.Plot();
            }
            // Time charts are renamed only after all permutations are plotted, so every series
            // gets the rename.
            if (hFDiagram.YAxis == YAxis.Time)
                hFDiagram.RenameTimeChart();

            // Only Smith charts get circle outlines; other chart types leave circleCharts as it
            // was.
            if (hFDiagram.ChartTypeSelection == ChartType.SmithChart)
            {
                PlotCircles();
            }

        }


        /// <summary>
        /// Turns each circle in HFDiagram.CircleCharts into a polygon of points, walking the chart
        /// names in order so that all circles of one chart end up next to each other in
        /// circleCharts.
        /// </summary>
        private void PlotCircles()
        {
            if (!(diagram is HFDiagram))
                return;
            // The list is replaced, not appended to, because Export can call this after Plot
            // already did, and entries would otherwise be duplicated.
            circleCharts = new List<KeyValuePair<KeyValuePair<string, string>, List<DataPoint>>>();
            foreach (var chart in diagram.ChartNames)
            {
                List<DataPoint> outline = new List<DataPoint>();
                if ((diagram as HFDiagram).CircleCharts.Keys.Contains(chart))
                {
                    for (int i = 0; i < (diagram as HFDiagram).CircleCharts[chart].Count; i++)
                    {
                        int j = 0;
                        double r;
                        List<double> halfHeights = new List<double>();
                        outline = new List<DataPoint>();
                        var smithBaseCircle = (diagram as HFDiagram).CircleCharts[chart][i];
                        // double.Equals treats NaN as equal to NaN, unlike ==, so both a zero and
                        // a NaN radius fall back to 0.001 and the outline still has points.
                        if (smithBaseCircle.Radius.Equals(0) || smithBaseCircle.Radius.Equals(double.NaN))
                            r = 0.001;
                        else
                            r = smithBaseCircle.Radius;
                        double x = smithBaseCircle.Center.X;
                        double y = smithBaseCircle.Center.Y;
                        var rightX = x + r;
                        var leftX = x - r;
                        var counter = 400;
                        // The diameter is split into 200 steps (counter 400 halved); for r = 1 the
                        // step is 0.01, so the upper arc gets about 201 points from x − 1 to x +
                        // 1.
                        var step = r * 2 / (0.5 * counter);
                        var mX = leftX;
                        while (mX <= rightX)
                        {
                            j++;
                            // Math.Max clamps the tiny negative values that rounding can give at
                            // the ends, where Sqrt would otherwise return NaN.
                            var halfHeight = Math.Sqrt(Math.Max(0, Math.Pow(r, 2) - Math.Pow(mX - x, 2)));
                            halfHeights.Add(halfHeight);
                            var mY = y + halfHeight;
                            DataPoint point = new DataPoint(smithBaseCircle.Frequency, mX, mY);
                            outline.Add(point);
                            // Each x is computed from leftX and j rather than by repeatedly adding
                            // step, so rounding error does not build up; the final right-edge
                            // point can still be dropped if rounding puts it just past rightX.
                            mX = leftX + j * step;
                        }
                        // The loop bound is read once before any point is added, so only the
                        // upper-arc points are revisited, right to left, mirrored below the centre
                        // using the stored half heights. The outline then runs over the top from
                        // left to right and back along the bottom, closing the loop.
                        for (int t = outline.Count - 1; t >= 0; t--)
                        {
                            j++;
                            DataPoint point = new DataPoint(smithBaseCircle.Frequency, outline[t].X, (y - halfHeights[t]));
                            outline.Add(point);
                        }
                        // Values are written with the invariant culture so the decimal point is
                        // always '.', which keeps the '/' split in WriteSmithCircles and
                        // comma-delimited output unambiguous.
                        string parameters = string.Empty;
                        if (smithBaseCircle is SmithNoiseCircle)
                        {
                            parameters += (smithBaseCircle as SmithNoiseCircle).Ratio.ToString(CultureInfo.InvariantCulture);
                            parameters += "/";
                            parameters += (smithBaseCircle as SmithNoiseCircle).Opt.Real.ToString(CultureInfo.InvariantCulture);
                            parameters += "/";
                            parameters += (smithBaseCircle as SmithNoiseCircle).Opt.Imaginary.ToString(CultureInfo.InvariantCulture);
                            parameters += "/";
                            parameters += (smithBaseCircle as SmithNoiseCircle).Fmin.ToString(CultureInfo.InvariantCulture);
                            parameters += "/";
                            parameters += (smithBaseCircle as SmithNoiseCircle).DB.ToString(CultureInfo.InvariantCulture);
                        }
                        else
                            parameters = smithBaseCircle.DB.ToString(CultureInfo.InvariantCulture) ;
                        // A chart name repeats once for each of its circles; Export later groups
                        // these consecutive entries into one archive entry.
                        var key = new KeyValuePair<string, string>(chart, parameters);
                        circleCharts.Add(new KeyValuePair<KeyValuePair<string, string>, List<DataPoint>>(key, outline));

                    }
                }
            }               
        }

        /// <summary>
        /// Call after plot to get latest touchstone. For high frequency only
        /// </summary>
        /// <returns></returns>
        private string WriteTouchstone(TouchstoneFormat format)
        {
            // S-parameter output is the default; only the Y and Z chart selections change the
            // Touchstone type.
            TouchstoneType touchstoneType = TouchstoneType.SnP;
            if (diagram.ChartTypeSelection == ChartType.YParams)
                touchstoneType = TouchstoneType.YnP;
            else if (diagram.ChartTypeSelection == ChartType.ZParams)
                touchstoneType = TouchstoneType.ZnP;
            // Export must run before Output is read; the text comes from whatever ChartParams the
            // diagram currently holds.
            TouchstoneHelper touchstone = new TouchstoneHelper(touchstoneType, diagram);
            touchstone.Export(format);
            return touchstone.Output;
        }

        /// <summary>
        /// Generate header rows for ascii and cvs files
        /// </summary>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        private StringBuilder CreateInfoHeaders(string delimiter)
        {
            // Each row is a label, the delimiter, then one or more values. The builder is returned
            // rather than a string so WriteText and WriteSmithSPara can keep appending to it.
            StringBuilder sb = new StringBuilder();
            string row = string.Empty;
            //Simulation type
            row += "Simulation";
            row += delimiter;
            row += (diagram.ChartTypeSelection).ToString();
            sb.AppendLine(row);
            //App Version
            row = string.Empty;
            row += "Version";
            row += delimiter;
            // If the assembly has no version, the null-conditional leaves the value cell empty
            // instead of throwing.
            row += Assembly.GetExecutingAssembly().GetName().Version?.ToString();
            sb.AppendLine(row);
            //Date
            row = string.Empty;
            // A fixed English culture keeps month names and the AM/PM designator the same on every
            // machine.
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en");
            row += "Date";
            row += delimiter;
            row += DateTime.Now.DayOfWeek.ToString();
            row += delimiter;
            row += DateTime.Now.ToString("MMMM dd", culture);
            row += delimiter;
            row += DateTime.Now.ToString("yyyy", culture);
            sb.AppendLine(row);

            //Time
            row = string.Empty;
            row += "Time";
            row += delimiter;
            // "hh" is a 12-hour clock, so the "tt" designator is what tells morning from
            // afternoon.
            row += DateTime.Now.ToString("hh-mm-ss tt", culture);
            sb.AppendLine(row);
            row = string.Empty;
            sb.AppendLine("");
            //Extra Components
            foreach (var symbol in diagram.Symbols)
            {
                // Only the first transmission-line symbol adds a block; the break at the end of
                // this if leaves the foreach, so several lines still produce one block.
                if (symbol.Component is TL)
                {
                    row += "TL Options";
                    sb.AppendLine(row);
                    row = string.Empty;
                    // The text before the first underscore picks the settings array. "MS" and any
                    // unknown prefix read Microstrips[0..4], "SL"/"SSL" read Striplines[0..5], and
                    // "RB" reads Rectangulars[0..3], so each array must hold at least that many
                    // values.
                    var linePrefix = (symbol.Component as TL).Name.Split('_')[0];
                    switch (linePrefix)
                    {
                        case "MS":
                        default:
                            row += "Substrate Height";
                            row += delimiter;
                            row += diagram.Settings.Microstrips[0].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            row += "Conductor Thickness";
                            row += delimiter;
                            row += diagram.Settings.Microstrips[1].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            row += "Conductivity";
                            row += delimiter;
                            row += diagram.Settings.Microstrips[2].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            row += "Substrate Dielectric";
                            row += delimiter;
                            row += diagram.Settings.Microstrips[3].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            row += "Loss Tangent of Substrate";
                            row += delimiter;
                            row += diagram.Settings.Microstrips[4].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            break;
                        case "SL":
                        case "SSL":
                            row += "Substrate Height";
                            row += delimiter;
                            row += diagram.Settings.Striplines[0].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            row += "Conductor Thickness";
                            row += delimiter;
                            row += diagram.Settings.Striplines[1].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            row += "Cavity Height";
                            row += delimiter;
                            row += diagram.Settings.Striplines[2].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            row += "Conductivity";
                            row += delimiter;
                            row += diagram.Settings.Striplines[3].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            row += "Substrate Dielectric";
                            row += delimiter;
                            row += diagram.Settings.Striplines[4].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            row += "Loss Tangent of Substrate";
                            row += delimiter;
                            row += diagram.Settings.Striplines[5].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            break;
                        case "RB":
                            row += "Thickness";
                            row += delimiter;
                            row += diagram.Settings.Rectangulars[0].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            row += "Cavity Height";
                            row += delimiter;
                            row += diagram.Settings.Rectangulars[1].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            row += "Conductivity";
                            row += delimiter;
                            row += diagram.Settings.Rectangulars[2].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            row += "Substrate Dielectric";
                            row += delimiter;
                            row += diagram.Settings.Rectangulars[3].ToString(CultureInfo.InvariantCulture);
                            sb.AppendLine(row);
                            row = string.Empty;
                            break;
                    }
                    sb.AppendLine("");
                    break;
                }

            }
            //Simulation Setup
            row += "Simulation Setup";
            sb.AppendLine(row);
            row = string.Empty;
            row += "Frequency Range";
            row += delimiter;
            row += CircuitManager.ToSIString(diagram.Settings.MinFrequency);
            row += delimiter;
            row += CircuitManager.ToSIString(diagram.Settings.MaxFrequency);
            sb.AppendLine(row);
            //Number of points
            row = string.Empty;
            row += "Number of Points";
            row += delimiter;
            row += diagram.Settings.NumberOfPoints.ToString();
            sb.AppendLine(row);

            row = string.Empty;
            row += "Step Size";
            row += delimiter;
            // The step size is written as the reciprocal of diagram.Precision.
            row += (1/diagram.Precision).ToString(CultureInfo.InvariantCulture);
            sb.AppendLine(row);

            row = string.Empty;
            sb.AppendLine("");

            // Only noise linear charts get these rows. The values are read from
            // LinearChartCalculator's static members, so they reflect its most recent calculation.
            if (diagram.YAxis == YAxis.Noise && diagram.ChartTypeSelection == ChartType.LinearChart)
            {
                row += "Rn/Z0";
                row += delimiter;
                row += LinearChartCalculator.RN.ToString(CultureInfo.InvariantCulture);
                sb.AppendLine(row);
                row = string.Empty;
                row += "Γopt";
                row += delimiter;
                row += LinearChartCalculator.GammaOpt.Real.ToString(CultureInfo.InvariantCulture);
                row += delimiter;
                row += "j";
                row += LinearChartCalculator.GammaOpt.Imaginary.ToString(CultureInfo.InvariantCulture);
                sb.AppendLine(row);
                row = string.Empty;
                row += "Fmin";
                row += delimiter;
                row += LinearChartCalculator.Fmin.ToString(CultureInfo.InvariantCulture);
                sb.AppendLine(row);
                row = string.Empty;
                sb.AppendLine("");
            }

            return sb;

        }
        /// <summary>
        /// Call after plot to get latest ascii text file. For high frequency only
        /// </summary>
        /// <returns></returns>
        private string WriteText(string delimiter)
        {

            // Output is the header block, one column-title row, then one row per frequency point
            // of the first kept series.
            var sb = CreateInfoHeaders(delimiter);
            // The unit is chosen from the larger absolute frequency bound, and every frequency
            // cell is divided by the returned resultDiv so the column matches the unit in its
            // title.
            var largestFrequency = Math.Max(Math.Abs(diagram.Settings.MinFrequency), Math.Abs(diagram.Settings.MaxFrequency));

            // The initial value is overwritten by the out argument.
            var resultDiv = 1;

            var frequencyUnit = CircuitManager.GetFrequencyUnit(largestFrequency, out resultDiv);

            // Because row is never empty here, the check below always adds a delimiter before each
            // series title.
            var row = "Frequency" + $" ({frequencyUnit})";

            List<string> keys = new List<string>();
            foreach (var chart in diagram.ChartParams)
            {
                if (diagram.ChartParams[chart.Key].Count == 0)
                    continue;
                // Only series whose first letter matches the chart type's first letter are kept,
                // for example "s..." series for SParams; linear-chart series (KFactor, VSWR...)
                // have names of their own and are all kept.
                if (diagram.ChartTypeSelection != ChartType.LinearChart && diagram.ChartTypeSelection.ToString().ToLower().Substring(0, 1) != chart.Key.ToLower().Substring(0, 1))
                    continue;
                // These two checks compare case-sensitively, so series starting with lowercase "s"
                // appear only on the time axis, and all other kept series appear only on the other
                // axes.
                if (diagram.YAxis == YAxis.Time && chart.Key.Substring(0, 1) != "s")
                    continue;
                if (diagram.YAxis != YAxis.Time && chart.Key.Substring(0, 1) == "s")
                    continue;
                if(!keys.Contains(chart.Key))
                    keys.Add(chart.Key);
                if (row.Length > 0)
                    row += delimiter;
                // The axis picks a title prefix, for example key "S21" gives "dbS21" for dB and
                // "ΦS21" for phase; axes not listed fall back to the dB prefix.
                if (diagram.YAxis == YAxis.dB)
                    row += string.Format("db{0}", chart.Key);
                else if (diagram.YAxis == YAxis.Magnitude)
                    row += string.Format("Mag{0}", chart.Key);
                else if (diagram.YAxis == YAxis.Real)
                    row += string.Format("Real{0}", chart.Key);
                else if (diagram.YAxis == YAxis.Imaginary)
                    row += string.Format("Img{0}", chart.Key);
                else if (diagram.YAxis == YAxis.Phase)
                    row += string.Format("Φ{0}", chart.Key);
                else if (diagram.YAxis == YAxis.KFactor || diagram.YAxis == YAxis.Noise || diagram.YAxis == YAxis.Gain || diagram.YAxis == YAxis.VSWR)
                    row += string.Format("{0}", chart.Key);
                else if (diagram.YAxis == YAxis.Time)
                {
                    if (chart.Key.Substring(0, 1) == "s")
                        row += string.Format("Groupdelay{0}", chart.Key);
                }
                else row += string.Format("db{0}", chart.Key);


            }
            sb.AppendLine(row);
            // The first kept series sets the row count and frequency column; every other series is
            // indexed with the same j, so each must have at least that many points. With no series
            // kept, keys[0] throws.
            string firstKey = keys[0];
            for (int j = 0; j < diagram.ChartParams[firstKey].Count; j++)
            {
                // Each row starts with the scaled frequency of the first series at index j.
                row = (diagram.ChartParams[firstKey][j].X/ resultDiv).ToString(CultureInfo.InvariantCulture);
                for (int i = 0; i < keys.Count; i++)
                {
                    if (row.Length > 0)
                        row += delimiter;
                    // dB, KFactor, Noise, Gain, VSWR, time and unlisted axes all write Y.
                    // Magnitude, real and imaginary come from the complex Z. Phase converts
                    // radians to degrees, so a phase of π/2 is written as 90.
                    if (diagram.YAxis == YAxis.dB)
                        row += diagram.ChartParams[keys[i]][j].Y.ToString(CultureInfo.InvariantCulture);
                    else if (diagram.YAxis == YAxis.Magnitude)
                        row += diagram.ChartParams[keys[i]][j].Z.Magnitude.ToString(CultureInfo.InvariantCulture);
                    else if (diagram.YAxis == YAxis.Real)
                        row += diagram.ChartParams[keys[i]][j].Z.Real.ToString(CultureInfo.InvariantCulture);
                    else if (diagram.YAxis == YAxis.Imaginary)
                        row += diagram.ChartParams[keys[i]][j].Z.Imaginary.ToString(CultureInfo.InvariantCulture);
                    else if (diagram.YAxis == YAxis.Phase)
                    {
                        var degrees = diagram.ChartParams[keys[i]][j].Z.Phase * 180 / Math.PI;
                        row += degrees.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (diagram.YAxis == YAxis.KFactor || diagram.YAxis == YAxis.Noise || diagram.YAxis == YAxis.Gain || diagram.YAxis == YAxis.VSWR)
                        row += diagram.ChartParams[keys[i]][j].Y.ToString(CultureInfo.InvariantCulture);
                    else if (diagram.YAxis == YAxis.Time)
                    {
                        // On the time axis every kept key already starts with "s", so this test
                        // always passes.
                        if (keys[i].Substring(0, 1) == "s")
                            row += diagram.ChartParams[keys[i]][j].Y.ToString(CultureInfo.InvariantCulture);
                    }
                    else row += diagram.ChartParams[keys[i]][j].Y.ToString(CultureInfo.InvariantCulture);


                }
                sb.AppendLine(row);


            }
            return sb.ToString();
        }

        /// <summary>
        /// Call after plot to get latest Smith S-Para File text file
        /// </summary>
        /// <returns></returns>
        private string WriteSmithSPara(string delimiter)
        {
            // Unlike WriteText, no series is filtered by name or axis: every non-empty series gets
            // two columns, its polar value and its normalised impedance.
            var sb = CreateInfoHeaders(delimiter);
            var largestFrequency = Math.Max(Math.Abs(diagram.Settings.MinFrequency), Math.Abs(diagram.Settings.MaxFrequency));

            var resultDiv = 1;

            var frequencyUnit = CircuitManager.GetFrequencyUnit(largestFrequency, out resultDiv);

            var row = "Frequency" + $" ({frequencyUnit})";

            List<string> keys = new List<string>();
            foreach (var chart in diagram.ChartParams)
            {
                if (diagram.ChartParams[chart.Key].Count <= 0)
                    continue;
                if (row.Length > 0)
                    row += delimiter;
                keys.Add(chart.Key);
                row += string.Format("{0}", chart.Key);
                row += delimiter;
                row += "Impedance";
                
            }
            sb.AppendLine(row);
            // If every series is empty, keys is empty and keys[0] throws; the first series also
            // sets the row count for all the others.
            string firstKey = keys[0];
            for (int j = 0; j < diagram.ChartParams[firstKey].Count; j++)
            {
                row = (diagram.ChartParams[firstKey][j].X / resultDiv).ToString(CultureInfo.InvariantCulture);
                for (int i = 0; i < keys.Count; i++)
                {
                    if (row.Length > 0)
                        row += delimiter;
                    // Magnitude and angle are joined by the 'ㄥ' character. The impedance is always
                    // written with '+', so real 0.5 and imaginary −0.2 give "Z0*(0.5+-0.2j)".
                    row += string.Format("{0}ㄥ{1}", diagram.ChartParams[keys[i]][j].Magnitude.ToString(CultureInfo.InvariantCulture), diagram.ChartParams[keys[i]][j].Angle.ToString(CultureInfo.InvariantCulture));
                    row += delimiter;
                    row += string.Format("Z0*({0}+{1}j)", diagram.ChartParams[keys[i]][j].ImpedanceReal.ToString(CultureInfo.InvariantCulture), diagram.ChartParams[keys[i]][j].ImpedanceImaginary.ToString(CultureInfo.InvariantCulture));

                }
                sb.AppendLine(row);


            }
            return sb.ToString();
        }
        /// <summary>
        /// Call after plot to get latest Smith Circle text file
        /// </summary>
        /// <returns></returns>
        private string WriteSmithCircles(string delimiter, KeyValuePair<KeyValuePair<string, string>, List<DataPoint>> circleChart)
        {
            // Builds one block per circle: noise parameter rows if present, a frequency row, a
            // value row chosen by chart name, then one numbered row per outline point.
            var sb = new StringBuilder();
            string noiseDb = string.Empty;
            string minNoiseFigure = string.Empty;
            string imagOpt = string.Empty;
            string realOpt = string.Empty;
            string ratio = string.Empty;
            string oneGain  = string.Empty;
            // For noise charts the parameter string must be the five-field
            // Ratio/Opt.Real/Opt.Imaginary/Fmin/DB form built in PlotCircles, or the indexing
            // below fails.
            if (circleChart.Key.Key.Contains("Noise"))
            {
                string[] paraSplit = circleChart.Key.Value.Split('/');
                ratio = paraSplit[0];
                realOpt = paraSplit[1];
                imagOpt = paraSplit[2];
                minNoiseFigure = paraSplit[3];
                noiseDb = paraSplit[4];

                string row2 = string.Empty;
                row2 += "Rn/Z0"; ;
                row2 += delimiter;
                row2 += ratio;
                sb.AppendLine(row2);
                row2 = string.Empty;
                row2 += "Γopt";
                row2 += delimiter;
                row2 += realOpt;
                row2 += delimiter;
                row2 += "j";
                row2 += imagOpt;
                sb.AppendLine(row2);
                row2 = string.Empty;
                row2 += "Fmin";
                row2 += delimiter;
                row2 += minNoiseFigure;
                sb.AppendLine(row2);
                row2 = string.Empty;
            }
            else
                oneGain = circleChart.Key.Value;

            var row = "Frequency";
            row += delimiter;
            // Every point in an outline carries its circle's frequency, so the first point stands
            // for the whole circle; Export skips empty outlines before this is reached.
            row += CircuitManager.ToSIString(circleChart.Value[0].F) + "Hz";
            sb.AppendLine(row);
            // Names are matched exactly: the stability charts and any unlisted name add no value
            // row, and the noise dB row appears only for a chart named exactly "Noise".
            switch (circleChart.Key.Key)
            {
                case "GainAvailable":
                    row = "Available Power Gain";
                    row += delimiter;
                    row += oneGain;
                    sb.AppendLine(row);
                    break;
                case "GainLoad":
                    row = "Load Gain";
                    row += delimiter;
                    row += oneGain;
                    sb.AppendLine(row);
                    break;
                case "GainOperating":
                    row = "Operating Power Gain";
                    row += delimiter;
                    row += oneGain;
                    sb.AppendLine(row);
                    break;
                case "GainSource":
                    row = "Source Gain";
                    row += delimiter;
                    row += oneGain;
                    sb.AppendLine(row);
                    break;
                case "Noise":
                    row = "Noise";
                    row += delimiter;
                    row += noiseDb;
                    sb.AppendLine(row);

                    break;
                case "StabilityLoad":
                    break;
                case "StabilitySource":
                    break;
                    
            }
            row = "point";
            row += delimiter;
            row += circleChart.Key.Key;
            row += delimiter;
            row += "impedance";
            sb.AppendLine(row);
            for (int j = 0; j < circleChart.Value.Count; j++)
                {
                    // Points are numbered from 1.
                    row = (j+1).ToString();
                    row += delimiter;
                    row += string.Format("{0}ㄥ{1}", circleChart.Value[j].Magnitude.ToString(CultureInfo.InvariantCulture), circleChart.Value[j].Angle.ToString(CultureInfo.InvariantCulture));
                    row += delimiter;
                    row += string.Format("Z0*({0}+{1}j)", circleChart.Value[j].ImpedanceReal.ToString(CultureInfo.InvariantCulture), circleChart.Value[j].ImpedanceImaginary.ToString(CultureInfo.InvariantCulture));
                    sb.AppendLine(row);


                }
            // The trailing blank line separates circle blocks that Export puts into the same
            // archive entry.
            sb.AppendLine();
            return sb.ToString();

       
        }

        /// <summary>
        /// Export circuit diagram to file
        /// </summary>
        /// <param name="fileName"></param>
        public bool Export(string fileName)
        {
            string text = string.Empty;
            // The Touchstone path changes the diagram itself: a linear chart becomes S-parameters
            // and a time axis becomes dB, and both stay set after the export.
            if (type == ExportType.Touchstone)
            {
                //Just make sure it's S-Para
                if(diagram.ChartTypeSelection == ChartType.LinearChart)
                    diagram.ChartTypeSelection = ChartType.SParams;
                if (diagram.YAxis == YAxis.Time)
                    diagram.YAxis = YAxis.dB;
                // This path recomputes whenever the source is not a Touchstone file, whatever the
                // Modified flag says, because Plot must run with the forced S-parameter settings.
                if (!string.IsNullOrEmpty(diagram.FileName))
                {
                    //Recalc if it's not touchstone. Touchstone doesn't need it.
                    if (!TouchstoneHelper.IsTouchstone(Path.GetExtension(diagram.FileName)))
                        Plot();
                }
                else //No original diagram
                {
                    Plot();
                }
                // Uses the format field, which only the two-argument overload sets.
                text = WriteTouchstone(format);
                File.WriteAllText(fileName, text);
            }
            else
            {
                // The extension is used only for entry names inside the Smith zip; the output file
                // name is used exactly as passed.
                string delimiter = ",";
                string ext = ".csv";
                if (type == ExportType.Ascii)
                {
                    delimiter = "\t";
                    ext = ".txt";
                }
                //Plot
                //Check if calculator has changed
                if (!string.IsNullOrEmpty(diagram.FileName))
                {
                    //Recalc if it's not touchstone. Touchstone doesn't need it.
                    if (!TouchstoneHelper.IsTouchstone(Path.GetExtension(diagram.FileName)))
                        if (diagram.Modified || diagram.ChartParams.Count == 0)
                            Plot();
                }
                else if (diagram.Modified || diagram.ChartParams.Count == 0)
                    Plot();

                if(diagram.ChartTypeSelection == ChartType.SmithChart)
                {
                    // Called even when Plot was skipped above, so circleCharts always reflects the
                    // diagram's current CircleCharts.
                    PlotCircles();
                    // A new archive is written over any file of the same name.
                    using (ZipArchive archive = new ZipArchive(File.Create(fileName), ZipArchiveMode.Create))
                    {
                        text = WriteSmithSPara(delimiter);
                        //Add each S-Para to the zip FIle

                        var sParaDataFileName = Path.GetFileNameWithoutExtension(fileName) + "_SParas" + ext;
                        // The S-parameter table becomes the entry "<name>_SParas" plus the chosen
                        // extension.
                        using (Stream entryStream = archive.CreateEntry(sParaDataFileName).Open())
                        using (StreamWriter writer = new StreamWriter(entryStream, Encoding.UTF8))
                        {
                             writer.WriteLine(text);
                        }
                        //Try getting all circles for each chart
                        for (int i = 0; i < circleCharts.Count; i++)
                        {
                            if (circleCharts[i].Value.Count == 0)
                                continue;
                            text = string.Empty; 
                            // Each circle entry starts with its own fresh header block.
                            text = CreateInfoHeaders(delimiter).ToString();
                            text += WriteSmithCircles(delimiter, circleCharts[i]);
                            // Consecutive circles with the same chart name are appended into one
                            // entry and i moves past them, so the outer loop resumes after the
                            // group. For names [GainLoad, GainLoad, Noise], index 1 is merged into
                            // the GainLoad entry and index 2 becomes its own Noise entry.
                            if(i+1 != circleCharts.Count)
                            {
                                while (circleCharts[i].Key.Key == circleCharts[i + 1].Key.Key)
                                {
                                    //Check if has been created
                                    if (circleCharts[i + 1].Value.Count == 0)
                                    {
                                        i++;
                                        // Stops when i reaches the last index so that
                                        // circleCharts[i + 1] is never read past the end.
                                        if (i + 1 == circleCharts.Count)
                                            break;
                                        continue;
                                    }
                                    text += WriteSmithCircles(delimiter, circleCharts[i + 1]);
                                    i++;
                                    if (i + 1 == circleCharts.Count)
                                        break;
                                }
                            }
                            // The entry is named after the group's chart name, for example
                            // "<name>_GainLoad.csv".
                            var entryName = Path.GetFileNameWithoutExtension(fileName) + "_" + circleCharts[i].Key.Key + ext;
                            using (Stream entryStream = archive.CreateEntry(entryName).Open())
                            using (StreamWriter writer = new StreamWriter(entryStream, Encoding.UTF8))
                            {
                                writer.WriteLine(text);

                            }
                        }

                    }
                }
                else
                {
                    // Non-Smith charts produce a single UTF-8 file and no archive.
                    text = WriteText(delimiter);
                    File.WriteAllText(fileName, text, Encoding.UTF8);
                }
                
            }
            // Any exception from plotting or writing propagates, so this method either returns
            // true or throws.
            diagram.Messages.Add(new Message(MessageType.Info, "Export Successful"));
            return true;
        }

        /// <summary>
        /// Export circuit diagram to .sXp file
        /// </summary>
        /// <param name="fileName"></param>
        public bool Export(TouchstoneFormat format, string fileName)
        {
            // The format stays stored in the field, so later one-argument Export calls reuse it.
            this.format = format;
            return this.Export(fileName);

        }
        
     }



}
