/*
 * Reads and writes Touchstone network-parameter text. ImportTouchstone takes the port count from
 * the file extension and reads the option line for frequency unit, parameter type, number format
 * and reference impedance. It then deals value pairs out in turn to one DataPoint list per
 * parameter, a record being a frequency plus n² pairs that may span several lines, and sets
 * Header, Type, Format, Impedance, Min and Max. GetTouchstoneFrequency is a lighter pass that
 * collects only frequencies in Hz. Export goes the other way, writing the ChartParams of the
 * diagram given to the constructor into Output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace Peltania.Electronics
{
    public class TouchstoneHelper
    {
        /// <summary>
        /// Becomes true when a "! noise" comment or a frequency that no longer rises marks noise
        /// data; while it is true, parsed numbers are not stored as parameters.
        /// </summary>
        private bool isNoise;

        #region Private Properties
        private TouchstoneType type;
        private TouchstoneFormat format;
        private string header;
        private double impedance;
        /// <summary>
        /// Min and Max hold, in Hz, the X of the first and last points of the first parameter after
        /// an import, and stay 0.0 when no points were read.
        /// </summary>
        private double min;
        private double max;
        /// <summary>
        /// Holds the text built by the latest Export call; it is null until then.
        /// </summary>
        private string output;
        /// <summary>
        /// Export reads ports, impedance, settings and data from this diagram, so Export needs an
        /// instance made with the second constructor.
        /// </summary>
        private CircuitDiagram diagram;
        #endregion

        #region Public Properties
        public TouchstoneType Type
        {
            get { return this.type; }
        }

        public TouchstoneFormat Format
        {
            get { return this.format; }
        }

        public string Header
        {
            get { return this.header; }
        }

        public double Impedance
        {
            get { return this.impedance; }
        }

        public double Min
        {
            get { return this.min; }
        }

        public double Max
        {
            get { return this.max; }
        }

        public string Output
        {
            get { return this.output; }
        }
        #endregion

        #region Private Constants
        /// <summary>
        /// Only spaces and tabs separate tokens; other whitespace stays inside a token.
        /// </summary>
        private char[] WHITESPACES = new char[] { ' ', '\t' };
        #endregion

        #region Constructors
        /// <summary>
        /// Type and format keep their enum defaults until an import sets them from the option line.
        /// </summary>
        public TouchstoneHelper()
        {
            this.header = string.Empty;
            this.impedance = 0.0;
            this.min = 0.0;
            this.max = 0.0;
        }

        public TouchstoneHelper(TouchstoneType type, CircuitDiagram diagram)
        {
            this.type = type;
            this.diagram = diagram;
            this.impedance = 0.0;
            this.min = 0.0;
            this.max = 0.0;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// imports a touchstone file
        /// </summary>
        /// <param name="fileName">FilePath of the .sXp file</param>
        /// <returns>Returns a list of parameters of a touchstone file</returns>
        public List<KeyValuePair<string, List<DataPoint>>> ImportTouchstone(string fileName)
        {
            // Opens the file for reading only; it is closed once parsing finishes or fails.
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                return this.ImportTouchstone(stream, fileName);
        }
        
        /// <summary>
        /// imports a touchstone file
        /// </summary>
        /// <param name="stream">stream from a .sXp file</param>
        /// <param name="fileName">Filename of the .sXp file</param>
        /// <returns>Returns a list of parameters of a touchstone file</returns>
        public List<KeyValuePair<string, List<DataPoint>>> ImportTouchstone(Stream stream, string fileName)
        {
            // One entry per parameter, in the order GetChartNames gives, each pairing a name with
            // its points.
            List<KeyValuePair<string, List<DataPoint>>> chartParams = new List<KeyValuePair<string, List<DataPoint>>>(1024);
            // Numbers parsed from a line that are still waiting to be stored.
            List<double> values = new List<double>();
            StreamReader streamReader = null;
            List<string> chartNames = new List<string>(1024);
            try
            {
                int power = 1;
                // The port count comes from the extension: ".s2p" loses its leading ".s" and
                // trailing "p", leaving 2, and ".S12P" is lowered first and gives 12. An extension
                // without a number throws out of this method, since only a finally block surrounds
                // it.
                int portCount = Convert.ToInt16(Path.GetExtension(fileName).ToLower().TrimStart(new char[] { '.', 's' }).TrimEnd(new char[] { 'p' }));
                streamReader = new StreamReader(stream);
                string line = string.Empty;
                double freq = 0.0;
                // Index of the parameter the next value pair belongs to.
                int chartIndex = 0;
                // True while reading a record whose first line held only the frequency, so that
                // frequency is not stripped from the record's following lines.
                bool isFirstLine = false;
                while (!streamReader.EndOfStream)
                {
                    line = streamReader.ReadLine().Trim();

                    if (line.StartsWith("!") || line.StartsWith("#"))
                    {
                        // Comment and option lines are appended to Header with no separator
                        // between them.
                        this.header += line;
                    }

                    // Matches only with exactly one space between "!" and "noise", in any letter
                    // case.
                    if(line.ToLower().StartsWith("! noise"))
                    {
                        this.isNoise = true;
                    }

                    // A blank line or a bare "!" drops any numbers still pending in values.
                    if (string.IsNullOrEmpty(line) || line.Trim() == "!")
                    {
                        values.Clear();
                    }
                    else
                    {
                        if (!line.StartsWith("!"))
                        {
                            if (line.StartsWith("#") || chartNames.Count == 0)
                            {
                                // A file without an option line reads as a bare "#" before its
                                // first data line, and an option line without a Hz unit takes the
                                // default GHz, so left-out options take the defaults of
                                // "# GHz S MA R 50".
                                string option = line.StartsWith("#") ? line : "#";
                                if (!this.IsOptionLine(option))
                                    option = "# GHz " + option.Substring(1);
                                // For "# MHz S RI R 50" these give power 1000000, type SnP, format
                                // RI and impedance 50.0; for the bare "# GHz " they give GHz, SnP,
                                // MA and 50.0.
                                power = this.GetTouchstonePower(option);
                                this.type = this.GetTouchstoneType(option);
                                this.format = this.GetTouchstoneFormat(option);
                                this.impedance = this.GetImpedance(option);
                                // chartNames gets portCount squared names, and chartParams gets
                                // one empty list for each.
                                chartNames = this.GetChartNames(portCount);
                                foreach (string chartParameter in chartNames)
                                {
                                    chartParams.Add(new KeyValuePair<string, List<DataPoint>>(chartParameter, new List<DataPoint>()));
                                }
                                // An option line carries no numbers, but a data line that stood in
                                // for a missing option line falls through and is parsed below.
                                if (line.StartsWith("#"))
                                    continue;
                            }

                            // A new line is parsed only when values is empty; pending numbers kept
                            // once noise is found hold off parsing until a blank line clears them.
                            if (values.Count == 0)
                            {
                                values = this.GetDataPointValues(line);

                                // Noise data begins where a record's frequency no longer rises
                                // above the last one read.
                                if (chartIndex == 0 && values.Count > 0 && chartParams[0].Value.Count > 0 && values[0] * power <= chartParams[0].Value[chartParams[0].Value.Count - 1].X)
                                    this.isNoise = true;

                                // A record line holding only the frequency stores it in freq; that
                                // single value yields no pair and is cleared below.
                                if (chartIndex == 0 && values.Count == 1)
                                {
                                    freq = values[0];
                                    isFirstLine = true;
                                }

                                // Otherwise the first number on a record's first line is the
                                // frequency. For the 2-port line "1.5 0.9 -10 0.1 20 0.1 20 0.8
                                // -5", freq is 1.5 and eight numbers remain, four pairs; lines
                                // continuing a record arrive with chartIndex above 0 and keep all
                                // their numbers.
                                if (!isFirstLine && chartIndex == 0 && values.Count > 1)
                                {
                                    freq = values[0];
                                    values.RemoveAt(0);
                                }
                            }

                            if (values.Count > 0 && !this.isNoise)
                            {
                                // Numbers are taken two at a time; an odd last number is dropped
                                // when values is cleared.
                                for (int i = 0; i < values.Count / 2; i++)
                                {
                                    string chartName = chartNames[chartIndex];

                                    // Stays a zero point if the format matches none of the cases.
                                    DataPoint dataPoint = new DataPoint(0.0, 0.0);
                                    switch (this.format)
                                    {
                                        // DB pairs hold dB and degrees: -6.0206 dB at 90 degrees
                                        // gives magnitude 10^(-6.0206/20) ≈ 0.5 and Z ≈ (0, 0.5).
                                        // Y keeps the dB value as read, and X is freq times power,
                                        // in Hz.
                                        case TouchstoneFormat.DB:
                                            double db = values[i * 2];
                                            double radians = values[i * 2 + 1] * Math.PI / 180.0;

                                            double real = Math.Pow(10, db / 20) * Math.Cos(radians);
                                            double imaginary = Math.Pow(10, db / 20) * Math.Sin(radians);

                                            Complex newComp = new Complex(real, imaginary);
                                            dataPoint = new DataPoint(freq * power, values[i * 2], newComp);
                                            break;
                                        // MA pairs hold magnitude and degrees, and Y is derived as
                                        // 20·log10|Z|, so magnitude 0.5 gives about -6.02 dB and
                                        // magnitude 0 gives negative infinity.
                                        case TouchstoneFormat.MA:
                                            double ma = values[i * 2];
                                            radians = values[i * 2 + 1] * Math.PI / 180.0;

                                            real = ma * Math.Cos(radians);
                                            imaginary = ma * Math.Sin(radians);

                                            newComp = new Complex(real, imaginary);
                                            dataPoint = new DataPoint(freq * power, 20 * Math.Log10(Complex.Abs(newComp)), newComp);
                                            break;
                                        // RI pairs are the real and imaginary parts directly:
                                        // (0.6, 0.8) has |Z| = 1 and so Y = 0 dB.
                                        case TouchstoneFormat.RI:
                                            newComp = new Complex(values[i * 2], values[i * 2 + 1]);
                                            dataPoint = new DataPoint(freq * power, 20 * Math.Log10(Complex.Abs(newComp)), newComp);
                                            break;
                                    }

                                    chartParams[chartIndex].Value.Add(dataPoint);

                                    // chartIndex cycles through the parameters; after the last
                                    // one, the next numbers start a new record at parameter 0, and
                                    // a frequency is expected again.
                                    chartIndex++;
                                    if (chartIndex == chartNames.Count)
                                    {
                                        chartIndex = 0;
                                        isFirstLine = false;
                                    }
                                }
                                values.Clear();
                            }
                        }
                    }
                }

                streamReader.Close();

                // Min and Max come from the first parameter, whose points hold the frequencies in
                // file order.
                if (chartParams.Count > 0)
                {
                    if (chartParams[0].Value.Count > 0)
                    {
                        this.min = chartParams[0].Value[0].X;
                        int length = chartParams[0].Value.Count;
                        this.max = chartParams[0].Value[length - 1].X;
                    }
                }

            }
            finally
            {
                // Disposing the reader also closes the underlying stream, including one a caller
                // passed to the Stream overload.
                if (streamReader != null)
                    streamReader.Dispose();
            }

            return chartParams;
        }

        /// <summary>
        /// Any type not listed maps to SParams.
        /// </summary>
        public ChartType ConvertToChartType(TouchstoneType type)
        {
            switch (type)
            {
                case TouchstoneType.SnP: return ChartType.SParams;
                case TouchstoneType.YnP: return ChartType.YParams;
                case TouchstoneType.ZnP: return ChartType.ZParams;
                default: return ChartType.SParams;
            }
        }

        /// <summary>
        /// Collects each record's frequency in Hz without storing parameters. A record counts as
        /// portCount² pairs plus the frequency, 9 tokens for a 2-port file, summed across lines;
        /// when the running count reaches that total, the next data line starts a new record.
        /// </summary>
        public List<double> GetTouchstoneFrequency(string filePath)
        {
            int portCount = Convert.ToInt16(Path.GetExtension(filePath).ToLower().TrimStart(new char[] { '.', 's' }).TrimEnd(new char[] { 'p' }));
            int count = portCount * portCount * 2 + 1;
            // GHz unless an option line names another unit.
            int power = 1000000000;
            List<double> frequencies = new List<double>();

            FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            StreamReader reader = null;
            try
            {
                reader = new StreamReader(stream);
                string line = string.Empty;
                int paramCount = 0;
                while (!reader.EndOfStream)
                {
                    // A comment after the numbers is cut off, so it adds no tokens to the count, and
                    // the line is trimmed, so an indented option line is still read.
                    line = reader.ReadLine().Split('!')[0].Trim();
                    if (!string.IsNullOrWhiteSpace(line) && line.Trim() != "!" && !line.StartsWith("!"))
                    {
                        //optionLine
                        if (line.StartsWith("#"))
                        {
                            // An option line sets the multiplier for frequencies read after it.
                            power = this.GetTouchstonePower(line);
                        }
                        else
                        {
                            if (paramCount == 0)
                            {
                                double freq = 0.0;

                                // Empty tokens are dropped, so repeated spaces or tabs do not
                                // inflate the count.
                                string[] splitLine = line.Split(WHITESPACES, StringSplitOptions.RemoveEmptyEntries);

                                if(splitLine[0].Contains(".#INF"))
                                {
                                    splitLine[0] = splitLine[0].Replace(".#INF", "");
                                }

                                // A first token that does not parse adds no frequency, but its
                                // line's tokens still count toward the record.
                                if (double.TryParse(splitLine[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out freq))
                                {
                                    // Noise data begins where the frequency no longer rises.
                                    if (frequencies.Count > 0 && freq * power <= frequencies[frequencies.Count - 1])
                                        break;
                                    // Frequencies are stored in Hz, e.g. 2.4 under GHz gives
                                    // 2.4e9.
                                    frequencies.Add(freq * power);
                                }

                                paramCount = splitLine.Length;
                            }
                            else
                            {
                                string[] splitLine = line.Split(WHITESPACES, StringSplitOptions.RemoveEmptyEntries);
                                paramCount += splitLine.Length;
                            }

                            // Only an exact match ends a record, on the line that brings the total
                            // to count.
                            if (paramCount == count)
                            {
                                paramCount = 0;
                            }
                        }
                    }
                }

                reader.Close();
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
            }

            return frequencies;
        }

        /// <summary>
        /// Matches a string if it will follow the pattern: .[xS]XXP
        /// where x is a letter and X is a number  
        /// of the given file extension
        /// </summary>
        /// <param name="extension">file extension to match with the pattern</param>
        /// <returns>true if the extension matches the pattern</returns>
        public static bool IsTouchstone(string extension)
        {
            // The pattern is not anchored, so it matches anywhere in the text: ".s2p", ".S10P" and
            // "a.s4p.bak" all match.
            Regex rg = new Regex(@"[\.][sS][0-9]+[pP]");
            return rg.Match(extension).Success;
        }


        /// <summary>
        /// Matches a string if an option line is found in the .s2p file
        /// </summary>
        /// <param name="line">line to match with the pattern: (Hz|hz|HZ|hZ).*(Hz|hz|HZ|hZ).*\d+</param>
        /// <returns>true if the line is an option line</returns>
        public bool IsOptionLine(string line)
        {
            // Either alternative only needs "Hz" in any case, so a line that gives the unit alone
            // is an option line too.
            Regex rg = new Regex(@"((Hz|hz|HZ|hZ).*|(Hz|hz|HZ|hZ).*\d+)");
            // Tells a real option line from one that needs the default unit; "# GHz S MA R 50" and
            // "#hz" both match.
            return rg.Match(line).Success;
        }

        /// <summary>
        /// exports the parameters of the diagram into the touchstone text stored in Output
        /// </summary>
        /// <param name="format">format of the exported data pairs</param>
        public void Export(TouchstoneFormat format)
        {
            // The format is kept on the instance as well as used for this export.
            this.format = format;
            StringBuilder builder = new StringBuilder();
            string separator = "\t";
            string createdLine = string.Format("! Created {0}", DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
            // The larger absolute end of the frequency range picks the unit, and the divisor
            // returned with it scales every written frequency.
            double maxFrequency = Math.Max(Math.Abs(this.diagram.Settings.MinFrequency), Math.Abs(this.diagram.Settings.MaxFrequency));
            int divisor = 1;
            string unit = CircuitManager.GetFrequencyUnit(maxFrequency, out divisor);
            // The type letter is the first character of the TouchstoneType name, so SnP writes
            // "S"; invariant culture keeps a dot as the decimal mark in the impedance.
            string optionLine = string.Format(CultureInfo.InvariantCulture, "# {0} {1} {2} R {3}", unit, this.type.ToString().Substring(0, 1).ToUpper(), format.ToString(), this.diagram.InputImpedance);
            string portLine = string.Format("! {0} Port Network Data from SP1.SP block", this.diagram.Ports);
            List<string> keys = new List<string>();

            // Only parameters with data go into keys. With exactly four parameters, positions 0,
            // 2, 1 and 3 are visited in that order.
            for (int n = 0; n < this.diagram.ChartParams.Count; n++)
            {
                KeyValuePair<string, List<DataPoint>> param = this.diagram.ChartParams.ElementAt(n);
                if (this.diagram.ChartParams.Count == 4)
                {
                    if (n == 1)
                    {
                        param = this.diagram.ChartParams.ElementAt(2);
                    }
                    if (n == 2)
                    {
                        param = this.diagram.ChartParams.ElementAt(1);
                    }
                }

                if (this.diagram.ChartParams[param.Key].Count > 0)
                {
                    keys.Add(param.Key);
                }
            }

            builder.AppendLine(createdLine);
            builder.AppendLine(optionLine);
            builder.AppendLine(portLine);
            builder.AppendLine("!");

            // With no chart data only the header lines are written.
            string firstKey = keys.FirstOrDefault();
            // Writes one output line per point of the first key, starting with that point's
            // frequency divided by divisor.
            for (int p = 0; firstKey != null && p < this.diagram.ChartParams[firstKey].Count; p++)
            {
                int row = 1;
                int column = 1;
                string line = string.Format(CultureInfo.InvariantCulture, "{0}", this.diagram.ChartParams[firstKey][p].X / divisor);
                // keys supplies the number of pairs per line; the parameter actually read is named
                // from row and column, which walk the port matrix row by row and wrap at
                // diagram.Ports.
                for (int x = 0; x < keys.Count; x++)
                {
                    string key = string.Empty;
                    // Indices of 10 or more get a dash, so row 1, column 10 reads "S1-10", while
                    // smaller ones give "S12".
                    if (row >= 10 || column >= 10)
                    {
                        key = this.type.ToString().Substring(0, 1).ToUpper() + row.ToString() + "-" + column.ToString();
                    }
                    else
                    {
                        key = this.type.ToString().Substring(0, 1).ToUpper() + row.ToString() + column.ToString();
                    }

                    // With four keys, 12 and 21 are swapped, so each line holds S11, S21, S12,
                    // S22, the 2-port order Touchstone uses.
                    if (keys.Count == 4)
                    {
                        if ((row == 1 && column == 2) || (row == 2 && column == 1))
                        {
                            key = this.type.ToString().Substring(0, 1).ToUpper() + column.ToString() + row.ToString();
                        }
                    }

                    // Phase is in radians, so π/2 becomes 90 degrees for DB and MA output.
                    double angle = this.diagram.ChartParams[key][p].Z.Phase * 180.0 / Math.PI;
                    string pair = string.Empty;
                    // DB writes the stored Y as the first number, MA the magnitude of Z, and RI
                    // its real and imaginary parts, each number preceded by a tab.
                    switch (format)
                    {
                        case TouchstoneFormat.DB:
                            pair = string.Format(CultureInfo.InvariantCulture, separator + "{0}" + separator + "{1}", this.diagram.ChartParams[key][p].Y, angle);
                            break;
                        case TouchstoneFormat.MA:
                            pair = string.Format(CultureInfo.InvariantCulture, separator + "{0}" + separator + "{1}", this.diagram.ChartParams[key][p].Z.Magnitude, angle);
                            break;
                        case TouchstoneFormat.RI:
                            pair = string.Format(CultureInfo.InvariantCulture, separator + "{0}" + separator + "{1}", this.diagram.ChartParams[key][p].Z.Real, this.diagram.ChartParams[key][p].Z.Imaginary);
                            break;
                    }

                    line += pair;
                    column++;
                    if (column > this.diagram.Ports)
                    {
                        column = 1;
                        row++;
                    }
                }
                builder.AppendLine(line);
            }

            // Output is replaced on every call.
            this.output = builder.ToString();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Strips "HZ" from the unit in any case: "MHz" becomes "M" and gives 1000000, and "Hz"
        /// becomes "" and gives 1; an unlisted unit keeps GHz.
        /// </summary>
        private int GetTouchstonePower(string header)
        {
            int power = 1000000000;

            // The unit is the first word after the hash, whether spaces or none come between
            // them; a line without a unit keeps the default GHz.
            string[] splitHeader = header.Replace("#", string.Empty).Split(WHITESPACES, StringSplitOptions.RemoveEmptyEntries);

            if (splitHeader.Length > 0)
            {
                switch (splitHeader[0].ToUpper().Replace("HZ", string.Empty))
                {
                    case "G":
                        power = 1000000000;
                        break;
                    case "M":
                        power = 1000000;
                        break;
                    case "K":
                        power = 1000;
                        break;
                    case "":
                        power = 1;
                        break;
                }
            }
            return power;
        }

        /// <summary>
        /// The type is the first letter of the second nonempty token after the hash: "# GHz Z RI R
        /// 50" gives ZnP, and a missing or unknown letter gives SnP.
        /// </summary>
        private TouchstoneType GetTouchstoneType(string header)
        {
            string value = header.Replace("#", "").Trim();

            string[] splitValue = value.Split(WHITESPACES);

            TouchstoneType returnValue = TouchstoneType.SnP;

            int count = 0;

            foreach (string val in splitValue)
            {
                if (val.Trim().Length != 0)
                {
                    if (count == 1)
                    {
                        switch (val.Trim().ToUpper().Substring(0, 1))
                        {
                            case "S":
                                return TouchstoneType.SnP;
                            case "Y":
                                return TouchstoneType.YnP;
                            case "Z":
                                return TouchstoneType.ZnP;
                        }
                    }
                    count++;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// count reaches 1 at the token after the unit, so "# GHz S RI R 50" returns RI at its
        /// third token, matched ignoring case.
        /// </summary>
        private TouchstoneFormat GetTouchstoneFormat(string header)
        {
            string value = header.Replace("#", "").Trim();

            string[] splitValue = value.Split(WHITESPACES);

            // A line without a format takes the default MA.
            TouchstoneFormat returnValue = TouchstoneFormat.MA;

            int count = -1;

            foreach (string val in splitValue)
            {
                if(!string.IsNullOrEmpty(val))
                {
                    count++;
                }

                // The first token after the unit that names a format is the format, so a line that
                // leaves out the type or the format still reads.
                if (count > 0 && Enum.GetNames(typeof(TouchstoneFormat)).Contains(val.ToUpperInvariant()))
                {
                    return (TouchstoneFormat)Enum.Parse(typeof(TouchstoneFormat), val, true);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Every token containing a number overwrites the result, so the last one wins: "# GHz S MA
        /// R 75" gives 75.0, and a line with no number gives 50.0.
        /// </summary>
        private double GetImpedance(string header)
        {
            double impedance = 50.0;

            string[] splitHeader = header.Split(WHITESPACES);

            foreach (string val in splitHeader)
            {
                Regex rg = new Regex(@"[+-]?(?:[0-9]*\.)?[0-9]+");
                Match match = rg.Match(val);
                if (match.Success)
                {
                    impedance = Convert.ToDouble(match.Value, CultureInfo.InvariantCulture);
                }
            }

            return impedance;
        }

        /// <summary>
        /// Tokens are parsed with invariant culture and thousands separators, so "1,000" reads as
        /// 1000; tokens that do not parse are skipped, which shortens the list.
        /// </summary>
        private List<double> GetDataPointValues(string input)
        {
            List<double> returnValues = new List<double>();

            // A comment may follow the numbers on the same line.
            string[] splitInput = input.Split('!')[0].Split(WHITESPACES, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < splitInput.Length; i++)
            {
                double value = 0.0;

                if (splitInput[i].Contains(".#INF"))
                {
                    splitInput[i] = splitInput[i].Replace(".#INF", "");
                }

                if (double.TryParse(splitInput[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                {
                    returnValues.Add(value);
                }
            }
            return returnValues;
        }

        /// <summary>
        /// Two ports use the file order S11, S21, S12, S22. Other counts go row by row, e.g. three
        /// ports give S11, S12, S13, S21 through S33, and any index above 9 is formatted by
        /// CircuitManager.FormatParamKey.
        /// </summary>
        private List<string> GetChartNames(int port)
        {
            string prefix = string.Empty;

            switch (this.type)
            {
                case TouchstoneType.SnP:
                    prefix = "S";
                    break;
                case TouchstoneType.YnP:
                    prefix = "Y";
                    break;
                case TouchstoneType.ZnP:
                    prefix = "Z";
                    break;
                default:
                    prefix = "S";
                    break;
            }



            List<string> result = new List<string>();

            if (port == 2)
            {
                result.Add(prefix + "11");
                result.Add(prefix + "21");
                result.Add(prefix + "12");
                result.Add(prefix + "22");
                return result;
            }

            for (int i = 0; i < port; i++)
            {
                for (int j = 0; j < port; j++)
                {
                    int row = i + 1;
                    int column = j + 1;
                    if (column > 9)
                    {
                        result.Add(prefix + CircuitManager.FormatParamKey(row, column));
                    }
                    else if (row > 9)
                    {
                        result.Add(prefix + CircuitManager.FormatParamKey(row, column));
                    }
                    else
                    {
                        result.Add(prefix + string.Format("{0}{1}", row, column));
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// True for a comment containing "Measurements:" or for a line with a space- or
        /// tab-separated word that is exactly "freq", "f" or "!Frequency".
        /// </summary>
        private bool IsHeaderLine(string line)
        {
            if (line.StartsWith("!") && line.Contains("Measurements:"))
            {
                return true;
            }

            string[] splittedLine = line.Split(WHITESPACES);
            foreach (string word in splittedLine)
            {
                if (word == "freq" || word == "f" || word == "!Frequency")
                    return true;
            }
            return false;
        }
        #endregion
    }
}
