/*
 * Builds and holds the component libraries used for circuit diagrams, and supplies static helpers
 * for SI number text, netlist queries, matrix formatting and network-parameter conversion.
 * Construction loads the generic definitions.xml first, then merges any .fpm model files into that
 * same Definitions object, then loads the per-user PDK file into a separate Definitions object,
 * creating or migrating it as needed. Apart from those two libraries, the only shared state is the
 * static axis range that SetRange writes and FormatAxisLabel reads. Parameter conversion starts in
 * ConvertToPara. For more than two ports it builds one port matrix per sample and converts it with
 * the matrix formulas. For one or two ports it takes port pairs from PermutePorts and hands each
 * sample to the S, Y and Z calculator types.
 */
using MathNet.Numerics.LinearAlgebra;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Peltania.Electronics
{
    /// <summary>
    /// This is a by-reference class which contains references needed to create circuit diagrams including
    /// a list of circuit symbols, a default uom list and also a dictionary for indexable instance of type Symbol.
    /// This class also wraps key resource files into a collection that can be easily accessed.
    /// </summary>
    public class CircuitManager
    {
        #region Private Variables

        /// <summary>
        /// minRange and maxRange are static, so one SetRange call changes the labels for every
        /// later FormatAxisLabel call in the process. With both at the default 2, the larger
        /// magnitude is 2, which lies in [1, 1000), so labels carry no prefix.
        /// </summary>
        private static double minRange = 2;
        private static double maxRange = 2;

        /// <summary>
        /// The generic library. InitializeGenericToolbox replaces it when definitions.xml is found,
        /// and LoadComponents adds to it.
        /// </summary>
        private Definitions definitions;
        /// <summary>
        /// The PDK library, kept apart from the generic one. InitializePDKToolbox replaces it on
        /// each load and again after a migration.
        /// </summary>
        private Definitions pdkDefinitions;

        /// <summary>
        /// Set from XMLWriterHelper.CheckXmlVersion during the PDK load, then set to true at the
        /// end of Initialize once any migration has run.
        /// </summary>
        private bool isPDKXmlUpToDate;

        #endregion Private Variables

        #region Properties

        /// <summary>
        /// Returns the current reference. A caller that kept it across a reload of the generic
        /// toolbox still holds the older object.
        /// </summary>
        public Definitions Definitions
        {
            get
            {
                return definitions;
            }
        }

        public Definitions PdkDefinitions
        {
            get
            {
                return pdkDefinitions;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Both fields start as empty Definitions, so the properties return an object even when no
        /// file is found. Initialize then reads from disk and may create the PDK file, so
        /// constructing a manager does file I/O.
        /// </summary>
        public CircuitManager()
        {
            definitions = new Definitions();
            pdkDefinitions = new Definitions();

            Initialize();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Order matters here. LoadComponents merges into the lookup dictionaries that
        /// InitializeGenericToolbox assigns, so the generic file is read before any .fpm model. The
        /// PDK library is separate and comes last.
        /// </summary>
        private void Initialize()
        {
            // Load components from generic def xml
            InitializeGenericToolbox();

            // Load components from all Peltania additional models
            string libFileDir = "Peltania" + Path.DirectorySeparatorChar + "EDS" + Path.DirectorySeparatorChar + "Models";

            #region For x86 arch

            // Both model folders are scanned when both exist: Peltania/EDS/Models under Program
            // Files (x86), then under the common application data folder. A model file present in
            // both places is loaded from each.
            string addModelDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + Path.DirectorySeparatorChar + libFileDir;

            if (Directory.Exists(addModelDir))
            {
                DirectoryInfo di = new DirectoryInfo(addModelDir);

                // GetFiles lists only the top level of the folder, so .fpm files in subfolders are
                // not loaded.
                foreach (FileInfo f in di.GetFiles())
                {
                    // The extension test goes through ToLower, so a file ending in .FPM is loaded
                    // too.
                    if (f.Extension.ToLower() == ".fpm")
                    {
                        LoadComponents(f.FullName);
                    }
                }
            }

            #endregion

            #region For normal arch

            addModelDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + libFileDir;

            if (Directory.Exists(addModelDir))
            {
                DirectoryInfo di = new DirectoryInfo(addModelDir);

                foreach (FileInfo f in di.GetFiles())
                {
                    if (f.Extension.ToLower() == ".fpm")
                    {
                        LoadComponents(f.FullName);
                    }
                }
            }

            #endregion

            // Load components from PDK
            InitializePDKToolbox();

            // Set PDK XML version matched flag
            isPDKXmlUpToDate = true;
        }

        /// <summary>
        /// The first candidate is a relative path, which resolves against the process working
        /// directory and not the executable's folder. When no candidate exists, definitions is left
        /// as it was and no lookup is rebuilt.
        /// </summary>
        public void InitializeGenericToolbox()
        {
            // First attempt:
            // If run from solution, search within current directory
            string path = "definitions.xml";

            // Second attempt:
            // If not running from solution and installed on user machine
            if (!File.Exists(path))
            {
                path = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Peltania"), "EDS"), "definitions.xml");
            }

            // Third attempt:
            // Unit Test, hardcode to get true executing path
            if (!File.Exists(path))
            {
                // Replace removes every occurrence of EDS followed by a backslash. For example,
                // C:\Build\EDS\bin\ becomes C:\Build\bin\. On a system whose separator is not a
                // backslash, nothing is removed.
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace("EDS\\", string.Empty), "definitions.xml");
            }

            #region Load definitions.xml

            if (File.Exists(path))
            {
                // load from the Peltania EDS folder
                definitions = Definitions.LoadFromFile(path);

                // The list is sorted with ListExtension.Sort before it is indexed. When two units
                // share a Name, UomCollection keeps the one that comes first after sorting and
                // skips the later ones, while the list itself still holds both.
                ListExtension.Sort(definitions.Uoms);
                definitions.UomCollection = new Dictionary<string, Uom>();
                foreach (Uom uom in definitions.Uoms)
                {
                    if (!definitions.UomCollection.ContainsKey(uom.Name))
                    {
                        definitions.UomCollection.Add(uom.Name, uom);
                    }
                }

                // Attributes follow the same rule: sorted, then indexed by Name, with the first
                // occurrence kept.
                ListExtension.Sort(definitions.Attributes);
                definitions.AttributeCollection = new Dictionary<string, Attribute>();
                foreach (Attribute attribute in definitions.Attributes)
                {
                    if (!definitions.AttributeCollection.ContainsKey(attribute.Name))
                    {
                        definitions.AttributeCollection.Add(attribute.Name, attribute);
                    }
                }

                // Components are not sorted, so for a repeated Name the earliest component in file
                // order is the one indexed.
                definitions.ElectronicObjectCollection = new Dictionary<string, ElectronicObject>();
                foreach (ElectronicObject electronicObject in definitions.Components)
                {
                    if (!definitions.ElectronicObjectCollection.ContainsKey(electronicObject.Name))
                    {
                        // Each branch stores the same object under its Name. The as-casts do not
                        // change the stored reference, and the dictionary's value type is
                        // ElectronicObject either way.
                        if (electronicObject is Port)
                        {
                            definitions.ElectronicObjectCollection.Add(electronicObject.Name, electronicObject as Port);
                        }
                        else if (electronicObject is Peltania.Electronics.Ground)
                        {
                            definitions.ElectronicObjectCollection.Add(electronicObject.Name, electronicObject as Ground);
                        }
                        else
                        {
                            definitions.ElectronicObjectCollection.Add(electronicObject.Name, electronicObject);
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Merges one model file into the generic library, and a missing file is skipped without
        /// error. Categories, units and attributes are appended only when List.Contains, which uses
        /// their Equals, finds no match. The name lookups keep the first entry per Name, so a model
        /// cannot replace an already-loaded unit, attribute or component that has the same name.
        /// </summary>
        public void LoadComponents(string fileName)
        {
            if (!File.Exists(fileName)) return;

            Definitions newDefinitions = Definitions.LoadFromFile(fileName);

            foreach (Category category in newDefinitions.Categories)
            {
                if (!definitions.Categories.Contains(category))
                    definitions.Categories.Add(category);
            }

            foreach (Uom uom in newDefinitions.Uoms)
            {
                if (!definitions.Uoms.Contains(uom))
                    definitions.Uoms.Add(uom);
                if (!definitions.UomCollection.ContainsKey(uom.Name))
                {
                    definitions.UomCollection.Add(uom.Name, uom);
                }
            }

            // Only the incoming attributes are sorted. They are appended after the existing ones,
            // so the merged Attributes list is not sorted again.
            ListExtension.Sort(newDefinitions.Attributes);
            foreach (Attribute attribute in newDefinitions.Attributes)
            {
                if (!definitions.Attributes.Contains(attribute))
                    definitions.Attributes.Add(attribute);
                if (!definitions.AttributeCollection.ContainsKey(attribute.Name))
                {
                    definitions.AttributeCollection.Add(attribute.Name, attribute);
                }
            }

            foreach (ElectronicObject electronicObject in newDefinitions.Components)
            {
                // Components are appended with no duplicate check. The list can therefore hold two
                // components of one Name, while ElectronicObjectCollection still points at the
                // first.
                definitions.Components.Add(electronicObject);

                if (!definitions.ElectronicObjectCollection.ContainsKey(electronicObject.Name))
                {
                    definitions.ElectronicObjectCollection.Add(electronicObject.Name, electronicObject);
                }
            }
        }

        /// <summary>
        /// Loads the per-user PDK file into pdkDefinitions, creating it with XMLWriterHelper when
        /// it is missing and migrating it when the version check fails. It then rebuilds the Uom,
        /// Attribute and component lookups from the loaded lists.
        /// </summary>
        public void InitializePDKToolbox()
        {
            string pdkDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Peltania");
            // The PDK file lives under the per-user local application data folder, at
            // Peltania/PDKlib/User/PDKDefinitions.xml.
            string pdkDefPath = Path.Combine(pdkDir, "PDKlib", "User", "PDKDefinitions.xml");

            // Create PDK definitions.xml if it does not exist
            if (!File.Exists(pdkDefPath))
            {
                XMLWriterHelper.CreatePDKDefinitions(pdkDir);
            }

            // Load PDK definitions.xml
            pdkDefinitions = Definitions.LoadFromFile(pdkDefPath);

            // Check whether existing PDK definitions.xml is up to date
            isPDKXmlUpToDate = XMLWriterHelper.CheckXmlVersion(pdkDir, XMLWriterHelper.PDKXmlVersion);

            // Migrate old PDK definitions.xml
            if (!isPDKXmlUpToDate)
            {
                XMLWriterHelper.MigratePDKDefinitions(pdkDir, pdkDefinitions);
                // Reading the file again after migration makes pdkDefinitions match the rewritten
                // file rather than the object read before the migration.
                pdkDefinitions = Definitions.LoadFromFile(pdkDefPath);
            }

            #region Sort PDK component lists

            // Unlike the generic toolbox, these loops call Add with no ContainsKey test. A
            // repeated Name in the PDK file makes Dictionary.Add throw ArgumentException, and the
            // load stops there.
            ListExtension.Sort(pdkDefinitions.Uoms);
            pdkDefinitions.UomCollection = new Dictionary<string, Uom>();
            foreach (Uom uom in pdkDefinitions.Uoms)
            {
                pdkDefinitions.UomCollection.Add(uom.Name, uom);
            }

            ListExtension.Sort(pdkDefinitions.Attributes);
            pdkDefinitions.AttributeCollection = new Dictionary<string, Attribute>();
            foreach (Attribute attribute in pdkDefinitions.Attributes)
            {
                pdkDefinitions.AttributeCollection.Add(attribute.Name, attribute);
            }

            pdkDefinitions.ElectronicObjectCollection = new Dictionary<string, ElectronicObject>();
            foreach (ElectronicObject electronicObject in pdkDefinitions.Components)
            {
                // As in the generic toolbox, all three branches store the same object under its
                // Name.
                if (electronicObject is Port)
                {
                    pdkDefinitions.ElectronicObjectCollection.Add(electronicObject.Name, electronicObject as Port);
                }
                else if (electronicObject is Peltania.Electronics.Ground)
                {
                    pdkDefinitions.ElectronicObjectCollection.Add(electronicObject.Name, electronicObject as Ground);
                }
                else
                {
                    pdkDefinitions.ElectronicObjectCollection.Add(electronicObject.Name, electronicObject);
                }
            }

            #endregion
        }

        /// <summary>
        /// Gives points per unit of range. numberOfPoints - 1 is integer arithmetic before the
        /// division by a double. For 11 points from 0 to 5 this gives 10 / 5 = 2. When min equals
        /// max, the double division yields infinity, or NaN for a single point, instead of
        /// throwing.
        /// </summary>
        public static double GetPrecision(int numberOfPoints, double min, double max)
        {
            return ((numberOfPoints - 1) / (max - min));
        }

        /// <summary>
        /// Gives the spacing between neighbouring points, the reciprocal of GetPrecision. For 11
        /// points from 0 to 5 the step is 5 / 10 = 0.5. A single point divides by zero and gives
        /// infinity, or NaN when min equals max.
        /// </summary>
        public static double GetStepsize(int numberOfPoints, double min, double max)
        {
            return ((max - min) / (numberOfPoints - 1));
        }

        /// <summary>
        /// Convenience overload that discards the normalised text.
        /// </summary>
        public static double ParseSI(string value)
        {
            string valueString;
            return ParseSI(value, out valueString);
        }

        /// <summary>
        /// Convert a formated string with SI multiprifier to double value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ParseSI(string value, out string valueString)
        {
            // Spaces and commas are removed first, so "1,000 k" is read as 1000k, which is
            // 1000000. A null value throws NullReferenceException here.
            value = value.Replace(" ", string.Empty);
            value = value.Replace(",", string.Empty);
            // succeed stays true on the no-prefix path unless conversion fails. An empty string
            // matches no letters, skips conversion and returns 0.
            bool succeed = true;

            double v = 0;
            double mul = 1;

            string multiplier = string.Empty;

            // The pattern matches the first run of one or two letters, the micro sign, or a
            // literal '|'. Only that run is treated as the prefix. A two-letter run that is not
            // "da", such as "kH", falls to the default case and makes the result NaN.
            Match m = new Regex("[a-zA-Z|\xB5]{1,2}").Match(value);
            if (m.Success)
            {
                multiplier = m.Value;
                // Replace removes every copy of the prefix, not just the matched one. For "4.7k",
                // t is "4.7" and mul becomes 1000. A value that is only a prefix, such as "k",
                // leaves t empty, and t becomes "0".
                string t = value.Replace(multiplier, string.Empty);
                if (t.Length == 0)
                {
                    t = "0";
                }
                // The number is read with a dot as the decimal point whatever the culture. If it
                // fails to parse, as "1.2.3k" does, the parse fails.
                succeed = double.TryParse(t, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v);

                // The switch is case-sensitive, so "m" is milli and "M" is mega. "K" is not listed
                // and falls to the default, which gives NaN.
                switch (m.Value)
                {
                    case "Z":
                        mul = System.Math.Pow(10, 21);
                        break;

                    case "E":
                        mul = System.Math.Pow(10, 18);
                        break;

                    case "P":
                        mul = System.Math.Pow(10, 15);
                        break;

                    case "T":
                        mul = System.Math.Pow(10, 12);
                        break;

                    case "G":
                        mul = System.Math.Pow(10, 9);
                        break;

                    case "M":
                        mul = System.Math.Pow(10, 6);
                        break;

                    case "k":
                        mul = System.Math.Pow(10, 3);
                        break;

                    case "h":
                        mul = System.Math.Pow(10, 2);
                        break;

                    case "da":
                        mul = System.Math.Pow(10, 1);
                        break;

                    case "d":
                        mul = System.Math.Pow(10, -1);
                        break;

                    case "c":
                        mul = System.Math.Pow(10, -2);
                        break;

                    case "m":
                        mul = System.Math.Pow(10, -3);
                        break;

                    // The letter u and the micro sign both mean 10^-6, and the text returned for
                    // either uses the micro sign, so "10u" comes back as "10µ".
                    case "u":
                    case "\xB5":
                        mul = System.Math.Pow(10, -6);
                        multiplier = "\xB5";
                        break;

                    case "n":
                        mul = System.Math.Pow(10, -9);
                        break;

                    case "p":
                        mul = System.Math.Pow(10, -12);
                        break;

                    case "f":
                        mul = System.Math.Pow(10, -15);
                        break;

                    case "a":
                        mul = System.Math.Pow(10, -18);
                        break;

                    case "z":
                        mul = System.Math.Pow(10, -21);
                        break;

                    default:
                        succeed = false;
                        break;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        // This reads a dot as the decimal point whatever the culture. Text that
                        // cannot be parsed fails the parse instead of throwing. A null value has
                        // already thrown at the first Replace.
                        v = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        v = 0;
                        succeed = false;
                    }
                }
            }

            if (succeed)
            {
                // The product passes through decimal, which keeps at most 15 significant digits
                // and so drops tiny binary residue. A product beyond the decimal range makes
                // Convert.ToDecimal throw OverflowException. Worked: "4.7k" gives 4.7 × 1000 =
                // 4700.
                double res = (double)Convert.ToDecimal((v * mul));
                // valueString holds the parsed number before the multiplier is applied, written
                // with a dot and without trailing zeros, followed by the prefix. For example,
                // "2.50k" becomes "2.5k".
                valueString = v.ToString("### ### ### ### ### ### ### ##0.### ### ### ### ### ### ### ###", CultureInfo.InvariantCulture) + multiplier;
                valueString = valueString.Replace(" ", string.Empty);

                return res;
            }
            else
            {
                // An unknown prefix or a number that fails to parse returns NaN with valueString
                // "0", so callers can tell it from a real zero.
                valueString = "0";
                return double.NaN;
            }
        }

        /// <summary>
        /// Picks a display unit from the decimal exponent of f and returns the matching divisor
        /// through digit. The e format gives text such as 2.500000e+003, and Convert.ToInt32 reads
        /// the signed exponent +003 as 3. So 2500 gives KHz with 1000, 1.5e6 gives MHz with
        /// 1000000, and 3e10 gives GHz with 1000000000.
        /// </summary>
        public static string GetFrequencyUnit(double f, out int digit)
        {
            string units = "Hz";
            digit = 1;

            string[] sf = f.ToString("e").Split('e');
            // Text without an e, such as that of NaN, splits into one piece and leaves Hz and 1.
            if (sf.Length > 1)
            {
                int exp = Convert.ToInt32(sf[1]);
                // Any exponent below 3, including the negative exponents of values under 1, keeps
                // Hz and 1.
                if (exp < 3)
                {
                    units = "Hz";
                    digit = 1;
                }
                else if (exp < 6)
                {
                    units = "K" + units;
                    digit = 1000;
                }
                else if (exp < 9)
                {
                    units = "M" + units;
                    digit = 1000000;
                }
                else
                {
                    units = "G" + units;
                    digit = 1000000000;
                }
            }
            return units;
        }

        /// <summary>
        /// Convert a complex value to string with SI modifiers - "1k+2i"
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToSIString(Complex value)
        {
            return ToSIString(value, 5);
        }

        /// <summary>
        /// Writes the real part, then the imaginary part with a sign and a trailing i, so (1000,
        /// -2) gives "1k-2i". The real part goes through the one-argument overload and so uses five
        /// decimals; roundUp applies to the imaginary part only. A zero imaginary part adds
        /// nothing.
        /// </summary>
        public static string ToSIString(Complex value, int roundUp)
        {
            string s = string.Empty;
            s += CircuitManager.ToSIString(value.Real);

            // A positive imaginary part needs an explicit plus. A negative one carries its own
            // minus sign from ToSIString.
            if (value.Imaginary > 0)
            {
                s += "+" + ToSIString(value.Imaginary, roundUp) + "i";
            }
            else if (value.Imaginary < 0)
            {
                s += ToSIString(value.Imaginary, roundUp) + "i";
            }

            return s;
        }

        public static string ToSIString(double value)
        {
            return ToSIString(value, 5);
        }

        /// <summary>
        /// Chooses an SI prefix from the exponent in the e-format text, scales the value to match,
        /// and writes it with up to roundUp decimals. Worked: 4700 is 4.700000e+003, so exp is 3.
        /// The positive loop fails exp &lt; 3 at i = 1 and passes exp &lt; 6 at i = 2, so v = 4700
        /// / 10^3 = 4.7 with k, giving "4.7k".
        /// </summary>
        public static string ToSIString(double value, int roundUp)
        {
            string s = string.Empty;

            double v = value;
            string multiplier = null;

            // Only the exponent is used and the mantissa text is ignored. A negative value keeps
            // its sign through v.
            string[] sv = value.ToString("e").Split('e');
            if (sv.Length > 1)
            {
                int exp = Convert.ToInt32(sv[1]);

                if (exp > 0)
                {
                    string[] SIPreFixPositive = { string.Empty, "k", "M", "G", "T", "P", "E", "Z" };

                    for (int i = 0; i < SIPreFixPositive.Length; i++)
                    {
                        // At i = 0 the test exp < 0 never holds in this branch, so the else sets
                        // the zetta fallback before the real search. The first i with exp < 3i
                        // selects prefix i - 1. If exp is 21 or more, no test passes and the
                        // fallback stands, so 5e24 is written as "5000Z".
                        if (exp < i * 3)
                        {
                            v = (value / System.Math.Pow(10, (i - 1) * 3));
                            multiplier = SIPreFixPositive[i - 1];
                            break;
                        }
                        else
                        {
                            v = (value / System.Math.Pow(10, 21));
                            multiplier = SIPreFixPositive[7];
                        }
                    }
                }
                else
                {
                    // Exponents of zero or below come here, so 0, 1 to 9 and 0.5 need no scaling.
                    // For example, 0 is 0.000000e+000 with exp 0, and at i = 1 the test 0 < 3
                    // picks the empty prefix. For 0.0047, exp is -3, the test first passes at i =
                    // 2, and v = 0.0047 × 10^3 = 4.7 with m.
                    string[] SIPreFixNegative = { string.Empty, "m", "µ", "n", "p", "f", "a", "z" };

                    for (int i = 0; i < SIPreFixNegative.Length; i++)
                    {
                        // Exponents of -21 or lower never pass the test, so they keep the zepto
                        // fallback and are multiplied by 10^21.
                        if (Math.Abs(exp) < i * 3)
                        {
                            v = (value * System.Math.Pow(10, (i - 1) * 3));
                            multiplier = SIPreFixNegative[i - 1];

                            break;
                        }
                        else
                        {
                            v = (value * System.Math.Pow(10, 21));
                            multiplier = SIPreFixNegative[7];
                        }
                    }
                }

                // roundUp builds a pattern with that many optional decimals. With 5 the pattern is
                // 0.#####, and 1.234567 becomes 1.23457. A roundUp of zero or below uses the long
                // fixed pattern instead.
                if (roundUp > 0)
                {
                    string round = string.Empty;

                    for (int i = 0; i < roundUp; i++)
                    {
                        round += "#";
                    }

                    s = string.Format(CultureInfo.InvariantCulture, "{0:0." + round + "}", v) + multiplier;
                }
                else
                {
                    s = v.ToString("#######################0.########################", CultureInfo.InvariantCulture) + multiplier;
                }
            }
            else
            {
                // When the text has no e, as for NaN or infinity, the value is written unscaled.
                // multiplier is still null, which string concatenation treats as empty.
                if (roundUp > 0)
                {
                    string round = string.Empty;

                    for (int i = 0; i < roundUp; i++)
                    {
                        round += "#";
                    }

                    s = string.Format(CultureInfo.InvariantCulture, "{0:0." + round + "}", v) + multiplier;
                }
                else
                {
                    s = v.ToString("#######################0.########################", CultureInfo.InvariantCulture) + multiplier;
                }
            }

            return s;
        }

        /// <summary>
        /// Builds j notation. A zero real part is left out unless both parts are zero, and an
        /// imaginary part of exactly 1 or -1 is shown as j or -j with no digit. For example, (0, 0)
        /// gives "0", (50, -1) gives "50-j", (0, 2.2) gives "2.2j" and (1000, 5) gives "1k+5j".
        /// </summary>
        public static string ToComplexSIString(Complex value)
        {
            string s = string.Empty;

            Complex v = value;
            string real = CircuitManager.ToSIString(v.Real);

            if (v.Real == 0 && v.Imaginary == 0)
            {
                s += real;
            }
            else
            {
                if (v.Real != 0)
                {
                    s += real;
                }

                string im = CircuitManager.ToSIString(v.Imaginary);

                if (v.Imaginary < 0)
                {
                    // These format strings have no placeholder, so im is not written and only the
                    // literal -j or j is appended.
                    if (v.Imaginary == -1)
                    {
                        s += string.Format("-j", im);
                    }
                    else
                    {
                        s += string.Format("{0}j", im);
                    }
                }
                else if (v.Imaginary > 0)
                {
                    if (s.Length > 0)
                        s += "+";

                    if (v.Imaginary == 1)
                    {
                        s += string.Format("j", im);
                    }
                    else
                    {
                        s += string.Format("{0}j", im);
                    }
                }
            }

            return s;
        }

        /// <summary>
        /// The test goes through ToUpper, so "input" and "Port" both count. A null name throws.
        /// </summary>
        public static bool IsPort(string name)
        {
            string pname = name.ToUpper();
            if (pname == "PORT" || pname == "INPUT" || pname == "OUTPUT")
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// A FreeNode counts alongside a Port. A null component gives false, because an is test
        /// fails on null.
        /// </summary>
        public static bool IsFill(ElectronicObject component)
        {
            return component is Port || component is FreeNode;
        }

        /// <summary>
        /// Accepts an optional sign, an optional integer part with a single dot, and at least one
        /// digit at the end. Exponents and separators are rejected, so "1e3" and "1,000" fail,
        /// while "-.5" passes.
        /// </summary>
        public static bool IsNumber(string input)
        {
            // The pattern is anchored, so the whole string must be the number. For example, "1.5"
            // passes, while "R1", "abc" and "" do not. A null input throws.
            Regex r = new Regex(@"^[+-]?(?:[0-9]*\.)?[0-9]+$");
            return r.Match(input).Success;
        }

        /// <summary>
        /// Reads the whole file as text and accepts it only when both the opening
        /// &lt;CircuitDiagram text and the closing &lt;/CircuitDiagram&gt; tag appear somewhere in
        /// it. Nothing is parsed, so the order and nesting of the tags are not checked. There is no
        /// catch, so a missing or locked file throws to the caller after the finally block has
        /// disposed what was opened.
        /// </summary>
        public static bool IsValidFileFormat(string fileName)
        {
            bool valid = true;
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, System.IO.FileAccess.Read);
                sr = new StreamReader(fs);

                string text = sr.ReadToEnd();
                if (!text.Contains("<CircuitDiagram"))
                {
                    valid = false;
                }
                if (!text.Contains("</CircuitDiagram>"))
                {
                    valid = false;
                }
                sr.Close();
                fs.Close();
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                }

                if (sr != null)
                {
                    sr.Dispose();
                }
            }
            return valid;
        }

        /// <summary>
        /// Depth-first search by component label. A match at the current node returns at once.
        /// Below that node, every child subtree is still searched and the results are OR'd, so the
        /// rest of the tree is walked even after a hit.
        /// </summary>
        public static bool ContainsTreeNode(TreeNode<Symbol> tree, Symbol symbol)
        {
            bool flag = false;

            if (tree.Value.Component.Label.Equals(symbol.Component.Label))
            {
                return true;
            }
            else
            {
                foreach (TreeNode<Symbol> node in tree.Children)
                {
                    flag |= ContainsTreeNode(node, symbol);
                }
            }

            return flag;
        }

        /// <summary>
        /// Compares each wire label of symbol1 with each wire label of symbol2, in list order, and
        /// returns symbol1's wire at the first match. It returns null when the symbols share no
        /// wire. The work grows with the product of the two wire counts.
        /// </summary>
        public static Wire GetSharedWire(Symbol symbol1, Symbol symbol2)
        {
            Wire wire = null;
            for (int i = 0; i < symbol1.ConnectedWires.Count; i++)
            {
                for (int j = 0; j < symbol2.ConnectedWires.Count; j++)
                {
                    if (symbol1.ConnectedWires[i].Label.Equals(symbol2.ConnectedWires[j].Label))
                    {
                        return symbol1.ConnectedWires[i];
                    }
                }
            }
            return wire;
        }

        /// <summary>
        /// Matches wire ends to the sender's internal nodes by their ToString text, not by
        /// reference. For each node, Start is tested before End, and the first node equal to either
        /// end is returned; null means no node matched.
        /// </summary>
        public static SymbolNode GetConnectedNode(Symbol sender, Wire wire)
        {
            SymbolNode node = null;

            foreach (SymbolNode term in sender.InternalNodes)
            {
                if (wire.Start.ToString() == term.ToString())
                {
                    return term;
                }
                else if (wire.End.ToString() == term.ToString())
                {
                    return term;
                }
            }

            return node;
        }

        /// <summary>
        /// Format a <see cref="MathNet.Numerics.LinearAlgebra.Matrix{System.Double}"/> to a  two dimentional string array
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public static string[][] ToStringMatrix(MathNet.Numerics.LinearAlgebra.Matrix<double> matrix)
        {
            // Each entry uses double.ToString with the current culture, so the decimal separator
            // follows the machine settings. matrix.Row(i) builds a row vector for every element
            // read.
            int rows = matrix.RowCount;
            int columns = matrix.ColumnCount;

            String[][] stringMatrix = StringMatrix.Initial(rows, columns);

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    stringMatrix[i][j] = matrix.Row(i)[j].ToString();
                }
            }

            return stringMatrix;
        }

        /// <summary>
        /// Format a <see cref="MathNet.Numerics.LinearAlgebra.Matrix{System.Numerics.Complex}"/> to a  two dimentional string array
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public static string[][] ToStringMatrix(MathNet.Numerics.LinearAlgebra.Matrix<Complex> matrix)
        {
            int rows = matrix.RowCount;
            int columns = matrix.ColumnCount;

            String[][] stringMatrix = StringMatrix.Initial(rows, columns);

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    // Complex entries go through ExpressionHelper.ComplexToString; otherwise the
                    // loop matches the double overload.
                    stringMatrix[i][j] = ExpressionHelper.ComplexToString(matrix.Row(i)[j]);
                }
            }

            return stringMatrix;
        }

        /// <summary>
        /// Returns the labels at the far ends of two wires that share an endpoint, without
        /// duplicates and in insertion order. Endpoints are compared with Equals but reported by
        /// Label. For wire1 A→B and wire2 B→C, only wire1.End equals wire2.Start, so the result is
        /// [A, C]. Wires with no common endpoint give an empty array.
        /// </summary>
        public static string[] GetSharedNeighbors(Wire wire1, Wire wire2)
        {
            List<string> list = new List<string>();

            if (wire1.Start.Equals(wire2.Start))
            {
                if (!list.Contains(wire1.End.Label)) list.Add(wire1.End.Label);
                if (!list.Contains(wire2.End.Label)) list.Add(wire2.End.Label);
            }

            if (wire1.Start.Equals(wire2.End))
            {
                if (!list.Contains(wire1.End.Label)) list.Add(wire1.End.Label);
                if (!list.Contains(wire2.Start.Label)) list.Add(wire2.Start.Label);
            }

            if (wire1.End.Equals(wire2.Start))
            {
                if (!list.Contains(wire1.Start.Label)) list.Add(wire1.Start.Label);
                if (!list.Contains(wire2.End.Label)) list.Add(wire2.End.Label);
            }

            if (wire1.End.Equals(wire2.End))
            {
                if (!list.Contains(wire1.Start.Label)) list.Add(wire1.Start.Label);
                if (!list.Contains(wire2.Start.Label)) list.Add(wire2.Start.Label);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Shrink columns for two column numbers, example from 2*2 to 2*1
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="pair"></param>
        /// <returns></returns>
        private static Matrix<Complex> ShrinkColumnMatrix(Matrix<Complex> matrix, int[] pair)
        {
            int ROWS = matrix.RowCount;
            int COLUMNS = pair.Length;

            // Merges the columns listed in pair into one column at the smallest listed index by
            // summing them, and keeps every other column in order around it. The width drops by
            // pair.Length - 1, so the indices must be distinct and in range. Worked: four columns
            // with pair {0, 2} give three columns: col0 + col2, col1 and col3.
            int new_COLUMNS = matrix.ColumnCount - (pair.Length - 1);
            Matrix<Complex> ret = Matrix<Complex>.Build.Dense(matrix.RowCount, new_COLUMNS);

            int min = pair[0];
            foreach (int i in pair)
            {
                if (i < min)
                    min = i;
            }

            for (int i = 0; i < matrix.RowCount; i++)
            {
                Complex sum = Complex.Zero;

                for (int j = 0; j < matrix.ColumnCount; j++)
                {
                    if (pair.Contains(j))
                    {
                        sum += matrix[i, j];
                    }
                }

                // new_j skips slot min, which already holds the sum, so the remaining columns
                // close up around it.
                int new_j = 0;
                ret[i, min] = sum;

                for (int j = 0; j < matrix.ColumnCount; j++)
                {
                    if (!pair.Contains(j))
                    {
                        if (new_j == min)
                        {
                            new_j++;
                        }

                        ret[i, new_j] = matrix[i, j];
                        new_j++;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Shrink rows for two column numbers, example from 1*2 to 1*1
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="pair"></param>
        /// <returns></returns>
        private static Matrix<Complex> ShrinkRowMatrix(Matrix<Complex> matrix, int[] pair)
        {
            // The row form of the same merge. Rows listed in pair are summed into the row at the
            // smallest index, and the others keep their order. For example, rows {1, 2} of a
            // three-row matrix become row0 and row1 + row2.
            int new_ROWS = matrix.RowCount - (pair.Length - 1);
            int ROWS = pair.Length;
            int COLUMNS = matrix.ColumnCount;

            // create new
            Matrix<Complex> ret = Matrix<Complex>.Build.Dense(new_ROWS, matrix.ColumnCount);

            // calculate new element
            int min = pair[0];
            foreach (int i in pair)
            {
                if (i < min)
                    min = i;
            }

            for (int i = 0; i < matrix.ColumnCount; i++)
            {
                Complex sum = Complex.Zero;

                for (int j = 0; j < matrix.RowCount; j++)
                {
                    if (pair.Contains(j))
                    {
                        sum += matrix[j, i];
                    }
                }

                int new_j = 0;
                ret[min, i] = sum;

                for (int j = 0; j < matrix.RowCount; j++)
                {
                    if (!pair.Contains(j))
                    {
                        if (new_j == min)
                        {
                            new_j++;
                        }

                        ret[new_j, i] = matrix[j, i];
                        new_j++;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Shrink matrix for two column and two rows numbers, example from 2*2 to 1*1
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="pair"></param>
        /// <returns></returns>
        public static Matrix<Complex> ShrinkMatrix(Matrix<Complex> matrix, int[] pair)
        {
            // Columns are merged first, then rows, with the same indices; this works because the
            // column step leaves the row count unchanged. For a 2×2 matrix with pair {0, 1}, the
            // result is 1×1 and holds the sum of all four entries. For a 3×3 matrix with pair {1,
            // 2}, the new [1,1] entry is m11 + m12 + m21 + m22.
            return ShrinkRowMatrix(ShrinkColumnMatrix(matrix, pair), pair);
        }

        /// <summary>
        /// Roundup numerical matrix for readability
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public static Matrix<double> RoundupMatrix(Matrix<double> matrix)
        {
            Matrix<double> ret = Matrix<double>.Build.Dense(matrix.RowCount, matrix.ColumnCount);

            for (int i = 0; i < matrix.RowCount; i++)
            {
                for (int j = 0; j < matrix.ColumnCount; j++)
                {
                    // Magnitudes below 1e-10 are set to 0 before rounding to nine decimals, and
                    // Math.Round rounds halves to even by default. So 3e-11 becomes 0, and
                    // 0.1234567894 becomes 0.123456789.
                    double val = (Math.Abs(matrix[i, j]) < Math.Pow(10, -10)) ? 0 : matrix[i, j];
                    val = Math.Round(val, 9);

                    ret[i, j] = val;
                }
            }

            return ret;
        }

        /// <summary>
        /// Roundup complex matrix for readability
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public static Matrix<Complex> RoundupMatrix(Matrix<Complex> matrix, int digits)
        {
            // Rounds the real and imaginary parts separately to digits places, with no zero
            // threshold. Math.Round throws ArgumentOutOfRangeException for digits outside 0 to 15.
            Matrix<Complex> ret = Matrix<Complex>.Build.Dense(matrix.RowCount, matrix.ColumnCount);

            for (int i = 0; i < matrix.RowCount; i++)
            {
                for (int j = 0; j < matrix.ColumnCount; j++)
                {
                    double real = Math.Round(matrix[i,j].Real, digits);
                    double imaginary = Math.Round(matrix[i, j].Imaginary, digits);

                    Complex val = new Complex(real, imaginary);

                    ret[i, j] = val;
                }
            }

            return ret;
        }

        /// <summary>
        /// Each cell is followed by two tabs and each row by a newline, so every line ends in tabs.
        /// The text is built by repeated string concatenation.
        /// </summary>
        public static string PrintMatrix(string[][] matrix)
        {
            string ret = string.Empty;
            foreach (string[] row in matrix)
            {
                foreach (string column in row)
                {
                    ret += string.Format("{0}\t\t", column);
                }

                ret += "\n";
            }

            return ret;
        }

        /// <summary>
        /// Produces a LaTeX bmatrix with one source line per row. The row break \\ is written at
        /// the start of each row after the first, not at the end of the previous row. Worked: {{1,
        /// 2}, {3, 4}} gives \begin{bmatrix}, 1 &amp; 2, \\ 3 &amp; 4 and \end{bmatrix}, each on
        /// its own line.
        /// </summary>
        public static string GenerateMatrixLatex(string[][] matrix)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"\begin{bmatrix}");

            for (int i = 0; i < matrix.Length; i++)
            {
                string line = string.Empty;
                if (i > 0)
                    line += @"\\ ";
                for (int j = 0; j < matrix[i].Length; j++)
                {
                    if (j > 0)
                        line += @" & ";
                    line += matrix[i][j];
                }

                sb.AppendLine(line);
            }

            sb.AppendLine(@"\end{bmatrix}");

            return sb.ToString();
        }

        /// <summary>
        /// Same layout for complex entries, with two differences: the row break has no space after
        /// it, and \end{bmatrix} has no trailing newline. Numbers use ToString with the current
        /// culture.
        /// </summary>
        public static string GenerateMatrixLatex(Matrix<Complex> matrix)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"\begin{bmatrix}");

            for (int i = 0; i < matrix.RowCount; i++)
            {
                string line = string.Empty;
                if (i > 0)
                    line += @"\\";
                for (int j = 0; j < matrix.ColumnCount; j++)
                {
                    if (j > 0)
                        line += @" & ";

                    string elem = string.Empty;
                    Complex complex = matrix.Row(i)[j];

                    // The real part is shown when it is non-zero, or when both parts are zero so
                    // the cell reads 0. A purely imaginary entry shows only its imaginary part.
                    // For example, (3, 4) gives 3+4i, (0, -2) gives -2i and (0, 0) gives 0.
                    if (complex.Real != 0)
                    {
                        elem += complex.Real.ToString();
                    }
                    else
                    {
                        if (complex.Imaginary == 0)
                        {
                            elem += complex.Real.ToString();
                        }
                    }

                    if (complex.Imaginary > 0)
                    {
                        if (elem.Length > 0)
                            elem += "+";

                        elem += complex.Imaginary.ToString() + "i";
                    }
                    else if (complex.Imaginary < 0)
                    {
                        elem += complex.Imaginary.ToString() + "i";
                    }

                    line += elem;
                }

                sb.AppendLine(line);
            }

            sb.Append(@"\end{bmatrix}");

            return sb.ToString();
        }

        /// <summary>
        /// Walks every child depth-first and passes the incremented depth, so each level down is
        /// one deeper; s holds that many spaces.
        /// </summary>
        public static void PrintTreeNode(int depth, TreeNode<Symbol> map)
        {
            depth++;
            string placeholder = " ";
            string s = string.Empty;
            for (int i = 0; i < depth; i++)
            {
                s += placeholder;
            }

            foreach (TreeNode<Symbol> tn in map.Children)
            {
                PrintTreeNode(depth, tn);
            }
        }

        /// <summary>
        /// Takes the first letter of the chart type name, upper-cased, followed by both port
        /// numbers. A dash separates the numbers only when either is above 9. SParams with 1 and 2
        /// gives S12, and YParams with 3 and 12 gives Y3-12.
        /// </summary>
        public static string FormatPortLabel(ChartType chartType, int input, int output)
        {
            string s = chartType.ToString().Substring(0, 1).ToUpper();
            s += input.ToString();

            if (input > 9 || output > 9)
                s += "-";

            s += output;

            return s;
        }

        /// <summary>
        /// Stores the axis range in the static fields that FormatAxisLabel reads. The range applies
        /// to every later call in the process until it is set again.
        /// </summary>
        public static void SetRange(double min, double max)
        {
            minRange = min;
            maxRange = max;
        }

        /// <summary>
        /// Format an axis value with the SI prefix that suits the current axis range.
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static string FormatAxisLabel(double num)
        {
            // The band comes from the larger magnitude of the two stored limits, not from num, so
            // all labels on one axis share a prefix. With limits 0 and 5e-9, the band is nano, and
            // each label is num / 1e-9 followed by n. The number is written with the current
            // culture and is not rounded.
            double range = Math.Max(Math.Abs(minRange), Math.Abs(maxRange));

            // Each branch covers one factor of 1000, with its lower bound included. A range of 0,
            // below 1e-24, or NaN fails every test and reaches the final yotta branch.
            if (range >= 1E-24 && range < 1E-21)
                return string.Format("{0}y", num / 1E-24);
            else if (range >= 1E-21 && range < 1E-18)
                return string.Format("{0}z", num / 1E-21);
            else if (range >= 1E-18 && range < 1E-15)
                return string.Format("{0}a", num / 1E-18);
            else if (range >= 1E-15 && range < 1E-12)
                return string.Format("{0}f", num / 1E-15);
            else if (range >= 1E-12 && range < 1E-9)
                return string.Format("{0}p", num / 1E-12);
            else if (range >= 1E-9 && range < 1E-6)
                return string.Format("{0}n", num / 1E-9);
            else if (range >= 1E-6 && range < 1E-3)
                return string.Format("{0}µ", num / 1E-6);
            else if (range >= 1E-3 && range < 1E0)
                return string.Format("{0}m", num / 1E-3);
            else if (range >= 1E0 && range < 1E3)
                return string.Format("{0}", num);
            else if (range >= 1E3 && range < 1E6)
                return string.Format("{0}k", num / 1E3);
            else if (range >= 1E6 && range < 1E9)
                return string.Format("{0}M", num / 1E6);
            else if (range >= 1E9 && range < 1E12)
                return string.Format("{0}G", num / 1E9);
            else if (range >= 1E12 && range < 1E15)
                return string.Format("{0}T", num / 1E12);
            else if (range >= 1E15 && range < 1E18)
                return string.Format("{0}P", num / 1E15);
            else if (range >= 1E18 && range < 1E21)
                return string.Format("{0}E", num / 1E18);
            else if (range >= 1E21 && range < 1E24)
                return string.Format("{0}Z", num / 1E21);
            else
                return string.Format("{0}Y", num / 1E24);
        }

        /// <summary>
        /// Verify if key is in format of Sij, ij, Yij or Zij
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool IsSYZParamLabel(string input)
        {
            // The pattern is not anchored, so it succeeds when any part of input fits: an optional
            // S, Y, Z or s, one or two digits, an optional dash, then one or two digits. S21, 12
            // and S1-12 match, and so does any text holding two digits in a row.
            Regex r = new Regex(@"[SYZs]{0,1}[0-9]{1,2}[-]?[0-9]{1,2}");
            return r.Match(input).Success;
        }

        /// <summary>
        /// Chooses the port pairs to chart. One-port data gives the single pair (1, 0), and a
        /// linear chart gives the pair (1, 2). Otherwise each S, Y or Z key becomes a pair;
        /// diagonal keys are set aside, and each off-diagonal pair is kept once regardless of
        /// direction.
        /// </summary>
        public static List<KeyValuePair<int, int>> PermutePorts(bool isOnePort, string[] chartNames, ChartType chart)
        {
            List<KeyValuePair<int, int>> pairs = new List<KeyValuePair<int, int>>();
            List<KeyValuePair<int, int>> selfs = new List<KeyValuePair<int, int>>();

            if (isOnePort)
            {
                pairs.Add(new KeyValuePair<int, int>(1, 0));
                return pairs;
            }

            if (chart == ChartType.LinearChart)
            {
                pairs.Add(new KeyValuePair<int, int>(1, 2));
                return pairs;
            }

            foreach (string key in chartNames)
            {
                if (IsSYZParamLabel(key))
                {
                    string label = key;
                    // TrimStart removes every leading S, Y, Z or s, so S21 leaves 21 and S1-12
                    // leaves 1-12.
                    label = label.TrimStart(new char[] { 'S', 'Y', 'Z', 's' });
                    string[] array = label.Split('-');

                    KeyValuePair<int, int> pair;

                    // HFSS 13
                    if (array.Length == 1)
                    {
                        // Without a dash, the first two characters are read as single-digit ports,
                        // so 21 becomes (2, 1), and any further characters are ignored.
                        int p1 = Convert.ToInt32(label.Substring(0, 1));
                        int p2 = Convert.ToInt32(label.Substring(1, 1));

                        pair = new KeyValuePair<int, int>(p1, p2);
                    }
                    // HFSS 15
                    else
                    {
                        // With a dash, each side is read as a whole number, so 1-12 becomes (1,
                        // 12).
                        int p1 = Convert.ToInt32(array[0]);
                        int p2 = Convert.ToInt32(array[1]);

                        pair = new KeyValuePair<int, int>(p1, p2);
                    }

                    if (pair.Key == pair.Value)
                    {
                        selfs.Add(pair);
                    }
                    else
                    {
                        // cond2 and cond3 drop a pair already present in either direction, so
                        // after S12 the key S21 is skipped. cond1 and cond4 look for a diagonal
                        // entry, and this loop never adds one to pairs.
                        bool cond1 = pairs.Any(f => f.Key == pair.Key && f.Value == pair.Key);
                        bool cond2 = pairs.Any(f => f.Key == pair.Key && f.Value == pair.Value);
                        bool cond3 = pairs.Any(f => f.Key == pair.Value && f.Value == pair.Key);
                        bool cond4 = pairs.Any(f => f.Key == pair.Value && f.Value == pair.Value);

                        if (!(cond1 || cond2 || cond3 || cond4))
                        {
                            pairs.Add(pair);
                        }
                    }
                }
            }

            // A self term adds a pair only when its port appears in no kept pair. It is paired
            // with port 2 when the port is 1, and with port 1 otherwise. Worked: keys S11, S12,
            // S21 and S22 give [(1, 2)], since both self terms are already covered. Keys S11 and
            // S33 give [(2, 1), (1, 3)].
            foreach (KeyValuePair<int, int> pair in selfs)
            {
                if (!pairs.Any(f => f.Key == pair.Key || f.Value == pair.Key))
                {
                    if (pair.Value == 1)
                    {
                        pairs.Add(new KeyValuePair<int, int>(2, pair.Key));
                    }
                    else
                    {
                        pairs.Add(new KeyValuePair<int, int>(1, pair.Key));
                    }
                }
            }

            return pairs;
        }

        public static Matrix<Complex> GetScalarMatrix(double scalar, int size)
        {
            Matrix<Complex> identity = Matrix<Complex>.Build.DenseIdentity(size, size);
            // Scaling the identity matrix gives a diagonal matrix with scalar on the diagonal and
            // zero elsewhere. For example, 50 with size 2 gives diag(50, 50).
            return scalar * identity;
        }

        /// <summary>
        /// Scalar matrices commute with any matrix, so inv_v·(I − S)·v reduces to I − S. Solving
        /// a·X = b then gives Y = (1/z)(I + S)^-1(I − S). Worked for one port with z = 50: S = 0
        /// gives a = 50 and b = 1, so Y = 0.02.
        /// </summary>
        public static Matrix<Complex> ConvertToYMatrix(SPara s, double z)
        {
            int rows = s.GetSize();
            Matrix<Complex> v = GetScalarMatrix((1 / Math.Sqrt(z)), rows);
            // v is I/√z and inv_v is I·√z. A z of 0 makes v infinite, and a negative z gives NaN
            // from the square root.
            Matrix<Complex> inv_v = v.Inverse();

            Matrix<Complex> zmatrix = GetScalarMatrix(z, rows);
            Matrix<Complex> identity = Matrix<Complex>.Build.DenseIdentity(rows, rows);

            Matrix<Complex> a = s.Matrix * zmatrix + zmatrix;
            Matrix<Complex> b = inv_v * (identity - s.Matrix) * v;

            // consider this is not symmetric complex matrix
            return a.LU().Solve(b);
        }

        /// <summary>
        /// The v factors cancel, so this returns S = (I − zY)(I + zY)^-1. Worked for one port with
        /// z = 50: Y = 0.02 gives zY = 1 and so S = 0, while Y = 0 gives S = 1.
        /// </summary>
        public static Matrix<Complex> ConvertYParaToSMatrix(Matrix<Complex> Y, double z)
        {
            int rows = Y.RowCount;
            Matrix<Complex> v = GetScalarMatrix((1 / Math.Sqrt(z)), rows);
            Matrix<Complex> inv_v = v.Inverse();

            Matrix<Complex> zmatrix = GetScalarMatrix(z, rows);
            Matrix<Complex> identity = Matrix<Complex>.Build.DenseIdentity(rows, rows);

            // consider this is not symmetric complex matrix
            return v * (identity - zmatrix * Y) * (identity + zmatrix * Y).Inverse() * inv_v;
        }

        /// <summary>
        /// The v factors cancel, so this returns S = (Z − zI)(Z + zI)^-1. Worked for one port with
        /// z = 50: Z = 100 gives 50 / 150 = 1/3, and Z = 50 gives 0.
        /// </summary>
        public static Matrix<Complex> ConvertZParaToSMatrix(Matrix<Complex> Z, double z)
        {
            int rows = Z.RowCount;
            Matrix<Complex> v = GetScalarMatrix((1 / Math.Sqrt(z)), rows);
            Matrix<Complex> inv_v = v.Inverse();

            Matrix<Complex> zmatrix = GetScalarMatrix(z, rows);
            Matrix<Complex> identity = Matrix<Complex>.Build.DenseIdentity(rows, rows);

            // consider this is not symmetric complex matrix
            return v * (Z - zmatrix) * (Z + zmatrix).Inverse() * inv_v;
        }

        /// <summary>
        /// Builds the index part of a parameter key. A one-digit index is zero-padded only when the
        /// other index has two digits, so the key has two or four characters. For example, (1, 2)
        /// gives 12, (1, 12) gives 0112, (12, 3) gives 1203 and (10, 12) gives 1012. ConvertToPara
        /// reads four-character keys as two two-digit indices and other keys as two one-digit
        /// indices.
        /// </summary>
        public static string FormatParamKey(int m, int n)
        {
            // 0 padding for single digit
            if (m <= 9 && n > 9)
            {
                return string.Format("0{0}{1}", m, n);
            }
            else if (m > 9 && n <= 9)
            {
                return string.Format("{0}0{1}", m, n);
            }
            else
            {
                return string.Format("{0}{1}", m, n);
            }
        }

        /// <summary>
        /// Convert other S/Y/Z parameters to S/Y/Z parameters, and parameter could be a matrix
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="chartType"></param>
        /// <param name="ports"></param>
        /// <param name="impedance"></param>
        /// <returns></returns>
        public static List<KeyValuePair<string, List<DataPoint>>> ConvertToPara(
            SortedList<string, List<DataPoint>> sender, ChartType chartType, int ports, double impedance)
        {
            // Converts every sample of a set of S, Y or Z series to the parameter family named by
            // chartType. More than two ports go through whole-matrix conversion. One or two ports
            // go through the calculator types, with pairs from PermutePorts.
            List<KeyValuePair<string, List<DataPoint>>> paraChartData = new List<KeyValuePair<string, List<DataPoint>>>();

            // An empty input gives an empty result before any key is read.
            if (sender.Keys.Count == 0)
                return paraChartData;

            double x = 0;

            List<string> ckeys = new List<string>();
            foreach (KeyValuePair<string, List<DataPoint>> kv in sender)
            {
                ckeys.Add(kv.Key);
            }

            string originalType = ckeys.ElementAt(0).Substring(0, 1).ToUpper();
            // currentType is the first letter of the enum name as written, so SmithChart gives S
            // and LinearChart gives L.
            string currentType = chartType.ToString().Substring(0, 1);

            // A ports value of 1 selects the one-port path in PermutePorts and in the calculators.
            // Any value of 2 or below takes the pair-based branch.
            bool isOnePort = (ports == 1) ? true : false;

            if (ports > 2)
            {
                for (int i = 0; i < ports; i++)
                {
                    for (int j = 0; j < ports; j++)
                    {
                        // Output series are added row-major. For three ports and a Y target they
                        // are Y11, Y12, Y13, Y21 and so on up to Y33, with the digits from
                        // FormatParamKey.
                        paraChartData.Add(new KeyValuePair<string, List<DataPoint>>(
                            currentType + CircuitManager.FormatParamKey(i + 1, j + 1), new List<DataPoint>()));
                    }
                }

                // The sample count comes from the first key as given; a lower-case series holds
                // as many points as the one it was copied from.
                for (int sample = 0; sample < sender[ckeys.ElementAt(0)].Count; sample++)
                {
                    int pi = 0; // port i
                    int pj = 0; // port j
                    // A new ports × ports matrix is made for each sample, and cells with no
                    // matching series stay zero.
                    Matrix<Complex> ms = Matrix<Complex>.Build.Dense(ports, ports);

                    Matrix<Complex> res;

                    // Each series fills one matrix cell from its key. A key starting with a
                    // lower-case s is skipped, and the first key whose letter differs from the
                    // source family ends the scan.
                    foreach (KeyValuePair<string, List<DataPoint>> kv in sender)
                    {
                        //left out the S11-DC files load from file
                        if (kv.Key.Substring(0, 1) == "s")
                            continue;

                        if (kv.Key.Substring(0, 1) != originalType)
                            break;

                        string ckey = kv.Key; //e.g. s0100, y11, z12
                        ckey = ckey.Substring(1, ckey.Length - 1);

                        // Keys are parsed as FormatParamKey writes them: Y0310 gives indices (3,
                        // 10) and Z12 gives (1, 2). The indices are 1-based, hence the - 1 below,
                        // and a key naming a port above ports throws when the cell is set.
                        if (ckey.Length == 4)
                        {
                            pi = Convert.ToInt32(ckey.Substring(0, 2));
                            pj = Convert.ToInt32(ckey.Substring(2, 2));
                        }
                        else
                        {
                            pi = Convert.ToInt32(ckey.Substring(0, 1));
                            pj = Convert.ToInt32(ckey.Substring(1, 1));
                        }

                        // x is taken from whichever series was read last, so all series are
                        // expected to share their sample positions.
                        x = kv.Value[sample].X;
                        ms[pi - 1, pj - 1] = kv.Value[sample].Z;
                    }

                    // res starts as a zero matrix. Any source and target pairing not listed below,
                    // such as S to S, therefore adds points whose value is zero.
                    res = Matrix<Complex>.Build.Dense(ports, ports);

                    switch (originalType)
                    {
                        case "S":
                            SPara sm = new SPara(ms);

                            switch (chartType)
                            {
                                case ChartType.YParams:
                                    res = ConvertToYMatrix(sm, impedance);
                                    break;

                                case ChartType.ZParams:
                                    // For S to Z, the S matrix is first converted to Y, and Z is
                                    // the inverse of that Y.
                                    res = ConvertToYMatrix(sm, impedance);
                                    res = res.Inverse();
                                    break;
                            }

                            break;

                        case "Y":
                            switch (chartType)
                            {
                                case ChartType.SParams:
                                case ChartType.SmithChart:
                                    res = ConvertYParaToSMatrix(ms, impedance);
                                    break;

                                case ChartType.ZParams:
                                    // Between Y and Z, each is the matrix inverse of the other.
                                    res = ms.Inverse();
                                    break;
                            }

                            break;

                        case "Z":
                            switch (chartType)
                            {
                                case ChartType.SParams:
                                case ChartType.SmithChart:
                                    res = ConvertZParaToSMatrix(ms, impedance);
                                    break;

                                case ChartType.YParams:
                                    res = ms.Inverse();
                                    break;
                            }

                            break;
                    }

                    int seriesIndex = 0;
                    for (int i = 0; i < ports; i++)
                    {
                        for (int j = 0; j < ports; j++)
                        {
                            // seriesIndex walks the result series in the same row-major order in
                            // which they were added above.
                            paraChartData[seriesIndex].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(res[i, j]), res[i, j]));
                            seriesIndex++;
                        }
                    }
                }
            }

            // port 1,2 can be Y11, Y12, Y21, Y22
            // Check if lines key=port 1,2 is in
            // Check if Y22 exist while Y21 not, the index of line 4 init to line 2
            else
            {
                // Only these fixed two-port keys are looked up, so the names must be exactly S11
                // to Z22 in upper case. A missing key leaves its value at 0.
                string s11Key = "S11";
                string s12Key = "S12";
                string s21Key = "S21";
                string s22Key = "S22";

                string y11Key = "Y11";
                string y12Key = "Y12";
                string y21Key = "Y21";
                string y22Key = "Y22";

                string z11Key = "Z11";
                string z12Key = "Z12";
                string z21Key = "Z21";
                string z22Key = "Z22";

                // For each port pair, four output series are added in the order ii, ij, ji, jj and
                // named by FormatPortLabel, such as Y11, Y12, Y21 and Y22 for the pair (1, 2). For
                // one port, PermutePorts gives (1, 0), so the names are Y11, Y10, Y01 and Y00.
                foreach (KeyValuePair<int, int> pair in PermutePorts(isOnePort, ckeys.ToArray(), chartType))
                {
                    int pi = pair.Key;
                    int pj = pair.Value;

                    string cselfi = CircuitManager.FormatPortLabel(chartType, pi, pi); //Y11
                    string cij = CircuitManager.FormatPortLabel(chartType, pi, pj); //Y12
                    string cji = CircuitManager.FormatPortLabel(chartType, pj, pi); //Y21
                    string cselfj = CircuitManager.FormatPortLabel(chartType, pj, pj); //Y22

                    paraChartData.Add(new KeyValuePair<string, List<DataPoint>>(cselfi, new List<DataPoint>()));
                    paraChartData.Add(new KeyValuePair<string, List<DataPoint>>(cij, new List<DataPoint>()));
                    paraChartData.Add(new KeyValuePair<string, List<DataPoint>>(cji, new List<DataPoint>()));
                    paraChartData.Add(new KeyValuePair<string, List<DataPoint>>(cselfj, new List<DataPoint>()));

                    // The sample count comes from the first key in ckeys, and each source series
                    // is read at that sample index.
                    for (int sample = 0; sample < sender[ckeys.ElementAt(0)].Count; sample++)
                    {
                        switch (originalType)
                        {
                            case "S":
                                SParaCalculator sParaCalculator = null;

                                Complex s11 = 0;
                                Complex s12 = 0;
                                Complex s21 = 0;
                                Complex s22 = 0;

                                // x is read from the 11 series only. Without that series, x keeps
                                // its value from the previous sample, or 0 at the start.
                                if (sender.ContainsKey(s11Key))
                                    x = sender[s11Key][sample].X;

                                if (sender.ContainsKey(s11Key))
                                    s11 = sender[s11Key][sample].Z;
                                if (sender.ContainsKey(s12Key))
                                    s12 = sender[s12Key][sample].Z;
                                if (sender.ContainsKey(s21Key))
                                    s21 = sender[s21Key][sample].Z;
                                if (sender.ContainsKey(s22Key))
                                    s22 = sender[s22Key][sample].Z;

                                switch (chartType)
                                {
                                    case ChartType.YParams:
                                        // Each output is a DataPoint holding x,
                                        // MathUtil.ToScalar20LogGain of the value, and the complex
                                        // value itself. Index 0 is the ii series, 1 is ij, 2 is ji
                                        // and 3 is jj, matching the order of the Add calls above.
                                        sParaCalculator = new SParaCalculator(isOnePort, s11, s12, s21, s22, impedance);
                                        paraChartData[0].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(sParaCalculator.Yii), sParaCalculator.Yii));

                                        // This continue sits inside the switch, so it moves
                                        // straight to the next sample. For one port, only the ii
                                        // series is filled.
                                        if (isOnePort)
                                            continue;

                                        paraChartData[1].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(sParaCalculator.Yij), sParaCalculator.Yij));
                                        paraChartData[2].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(sParaCalculator.Yji), sParaCalculator.Yji));
                                        paraChartData[3].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(sParaCalculator.Yjj), sParaCalculator.Yjj));

                                        break;
                                    case ChartType.ZParams:
                                        sParaCalculator = new SParaCalculator(isOnePort, s11, s12, s21, s22, impedance);
                                        paraChartData[0].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(sParaCalculator.Zii), sParaCalculator.Zii));

                                        if (isOnePort)
                                            continue;

                                        paraChartData[1].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(sParaCalculator.Zij), sParaCalculator.Zij));
                                        paraChartData[2].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(sParaCalculator.Zji), sParaCalculator.Zji));
                                        paraChartData[3].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(sParaCalculator.Zjj), sParaCalculator.Zjj));
                                        break;
                                }

                                break;

                            case "Y":
                                YParaCalculator yParaCalculator = null;

                                Complex y11 = 0;
                                Complex y12 = 0;
                                Complex y21 = 0;
                                Complex y22 = 0;

                                if (sender.ContainsKey(y11Key))
                                    x = sender[y11Key][sample].X;

                                if (sender.ContainsKey(y11Key))
                                    y11 = sender[y11Key][sample].Z;
                                if (sender.ContainsKey(y12Key))
                                    y12 = sender[y12Key][sample].Z;
                                if (sender.ContainsKey(y21Key))
                                    y21 = sender[y21Key][sample].Z;
                                if (sender.ContainsKey(y22Key))
                                    y22 = sender[y22Key][sample].Z;

                                switch (chartType)
                                {
                                    case ChartType.SParams:
                                    case ChartType.SmithChart:
                                        yParaCalculator = new YParaCalculator(isOnePort, y11, y12, y21, y22, impedance);
                                        paraChartData[0].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(yParaCalculator.Sii), yParaCalculator.Sii));

                                        if (isOnePort)
                                            continue;

                                        paraChartData[1].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(yParaCalculator.Sij), yParaCalculator.Sij));
                                        paraChartData[2].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(yParaCalculator.Sji), yParaCalculator.Sji));
                                        paraChartData[3].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(yParaCalculator.Sjj), yParaCalculator.Sjj));
                                        break;

                                    case ChartType.ZParams:
                                        yParaCalculator = new YParaCalculator(isOnePort, y11, y12, y21, y22, impedance);
                                        // The Z values are read only after ConvertZPara has been
                                        // called on this calculator. The S to Z path above, by
                                        // contrast, reads Zii straight after construction.
                                        yParaCalculator.ConvertZPara();

                                        paraChartData[0].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(yParaCalculator.Zii), yParaCalculator.Zii));

                                        if (isOnePort)
                                            continue;

                                        paraChartData[1].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(yParaCalculator.Zij), yParaCalculator.Zij));
                                        paraChartData[2].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(yParaCalculator.Zji), yParaCalculator.Zji));
                                        paraChartData[3].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(yParaCalculator.Zjj), yParaCalculator.Zjj));

                                        break;
                                }

                                break;

                            case "Z":
                                ZParaCalculator zParaCalculator = null;

                                Complex z11 = 0;
                                Complex z12 = 0;
                                Complex z21 = 0;
                                Complex z22 = 0;

                                if (sender.ContainsKey(z11Key))
                                    x = sender[z11Key][sample].X;

                                if (sender.ContainsKey(z11Key))
                                    z11 = sender[z11Key][sample].Z;
                                if (sender.ContainsKey(z12Key))
                                    z12 = sender[z12Key][sample].Z;
                                if (sender.ContainsKey(z21Key))
                                    z21 = sender[z21Key][sample].Z;
                                if (sender.ContainsKey(z22Key))
                                    z22 = sender[z22Key][sample].Z;

                                switch (chartType)
                                {
                                    case ChartType.SParams:
                                    case ChartType.SmithChart:
                                        zParaCalculator = new ZParaCalculator(isOnePort, z11, z12, z21, z22, impedance);
                                        paraChartData[0].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(zParaCalculator.Sii), zParaCalculator.Sii));

                                        if (isOnePort)
                                            continue;

                                        paraChartData[1].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(zParaCalculator.Sij), zParaCalculator.Sij));
                                        paraChartData[2].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(zParaCalculator.Sji), zParaCalculator.Sji));
                                        paraChartData[3].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(zParaCalculator.Sjj), zParaCalculator.Sjj));
                                        break;

                                    case ChartType.YParams:
                                        zParaCalculator = new ZParaCalculator(isOnePort, z11, z12, z21, z22, impedance);
                                        // Likewise, ConvertYPara is called before the Y values are
                                        // read from this calculator.
                                        zParaCalculator.ConvertYPara();

                                        paraChartData[0].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(zParaCalculator.Yii), zParaCalculator.Yii));

                                        if (isOnePort)
                                            continue;

                                        paraChartData[1].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(zParaCalculator.Yij), zParaCalculator.Yij));
                                        paraChartData[2].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(zParaCalculator.Yji), zParaCalculator.Yji));
                                        paraChartData[3].Value.Add(new DataPoint(x, MathUtil.ToScalar20LogGain(zParaCalculator.Yjj), zParaCalculator.Yjj));
                                        break;
                                }

                                break;
                        }
                    }
                }
            }

            return paraChartData;
        }

        /// <summary>
        /// Convert an S parameter matrix to Y matrix
        /// </summary>
        /// <param name="s"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public static Matrix<Complex> ConvertToYMatrixApproximate(SPara s, double z)
        {
            // Performs the same steps as ConvertToYMatrix and returns Y = (1/z)(I + S)^-1(I − S)
            // through an LU solve. For one port with z = 50 and S = 0, it also returns 0.02.
            int rows = s.GetSize();
            Matrix<Complex> v = GetScalarMatrix((1 / Math.Sqrt(z)), rows);
            Matrix<Complex> inv_v = v.Inverse();

            Matrix<Complex> zmatrix = GetScalarMatrix(z, rows);
            Matrix<Complex> identity = Matrix<Complex>.Build.DenseIdentity(rows, rows);

            Matrix<Complex> a = s.Matrix * zmatrix + zmatrix;
            Matrix<Complex> b = inv_v * (identity - s.Matrix) * v;

            // consider this is not symmetric complex matrix
            return a.LU().Solve(b);
        }

        #endregion Methods
    }
}
