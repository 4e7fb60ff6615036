using System;
using System.ComponentModel;
using System.Globalization;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Peltania.Electronics
{
    /// <summary>
    /// provides scientific double class
    /// double can be represented with SI Units
    /// </summary>
    public class ScientificDouble:INotifyPropertyChanged
    {
        public const string SPACE = " ";
        public const String FULL_DOUBLE_FORMAT = "#######################0.########################";
        public const String DECIMAL_FORMAT = "### ### ### ### ### ### ### ##0.### ### ### ### ### ### ### ###";

        double value;
        private bool modified;
        private string valueString;

        /// <summary>
        /// scientific double value
        /// </summary>
        public double Value
        {
            get 
            { 
                return value; 
            }
            set 
            {
                // Modified only turns on when the value actually changes. Change events and the
                // string refresh still fire when the value is the same.
                if(!this.value.Equals(value))
                { 
                    modified = true;
                }
                this.value = value;
                OnPropertyChanged("Value");
                // The backing field is set directly so that ValueString's setter does not parse
                // the text back.
                valueString = ToSIString(this.value);
                OnPropertyChanged("ValueString");
            }
        }

        /// <summary>
        /// is modified or not
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool Modified
        {
            get 
            {
                return modified; 
            }
            set 
            {
                modified = value;
            }
        }

        /// <summary>
        /// scientic double value as string.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string ValueString
        {
            get
            {
                return valueString;
            }
            set 
            {
                // A null current string always takes the new text. This also lets null be stored,
                // in which case ParseSI throws.
                if (valueString != null)
                {
                    if (!valueString.Equals(value))
                    {
                        valueString = value;
                        OnPropertyChanged("ValueString");
                        // The value field is written directly, so the text is not formatted again;
                        // a text edit that changes the value sets Modified, as Value does.
                        double parsed = ParseSI(valueString);
                        modified |= !this.value.Equals(parsed);
                        this.value = parsed;
                        OnPropertyChanged("Value");
                    }
                }
                else
                {
                    valueString = value;
                    OnPropertyChanged("ValueString");
                    this.value = ParseSI(valueString);
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// creates a default scientific double object
        /// </summary>
        public ScientificDouble()
        {
            this.value = 0;
            this.valueString = "0";
            this.modified = false;
        }

        /// <summary>
        /// creates a scientific double object with user defined value
        /// </summary>
        /// <param name="value">value</param>
        public ScientificDouble(double value)
        {
            // The string is formatted through ToSIString. For example, 4700 gives "4.7k".
            this.value = value;
            valueString = ToSIString(value);
            this.modified = false;
        }

        /// <summary>
        /// creates a scientific double object with user defined value string
        /// </summary>
        /// <param name="valueString"></param>
        public ScientificDouble(string valueString)
        {
            this.valueString = valueString;
            this.value = ParseSI(valueString);
            this.modified = false;
        }

        /// <summary>
        /// Converts formatted value string to a double
        /// </summary>
        /// <param name="value">Formatted value string to convert</param>
        /// <returns>parsed double value</returns>
        public static double ParseSI(string value)
        {
            string valueString;
            return ParseSI(value, out valueString);
        }

        /// <summary>
        /// Converts formatted value string to a double
        /// </summary>
        /// <param name="value">Formatted value string to convert</param>
        /// <param name="valueString">valueString</param>
        /// <returns>returns parsed value as double</returns>
        public static double ParseSI(string value, out string valueString)
        {
            //first remove the spaces
            value = value.Replace(SPACE, string.Empty);
            value = value.Replace(",", string.Empty);
            bool result = true;
            double doubleValue = 0.0;
            double unit = 1.0;
            string symbol = string.Empty;
            // The first letter (or '|' or 'µ'), or "da", is taken as the prefix; an exponent such
            // as "e-3" is part of the number. The number is the text before the prefix, so a unit
            // after it is dropped: "10mV" gives 10m.
            Regex rgx = new Regex("(?![eE][+-]?[0-9])(da|[a-zA-Z|µ])");
            Match m = rgx.Match(value);
            if (m.Success)
            {
                symbol = m.Value;
                string newValue = value.Substring(0, m.Index);
                //if the value is just the si magnitude symbol
                if (newValue.Length == 0)
                    newValue = "0";
                // A number that fails to parse leaves doubleValue at 0, and no exception is
                // thrown. Commas are gone, so the number is read with a decimal point whatever the
                // culture.
                double.TryParse(newValue, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue);
                switch (m.Value)
                {
                    case "Z": unit = Math.Pow(10, 21); break;
                    case "E": unit = Math.Pow(10, 18); break;
                    case "P": unit = Math.Pow(10, 15); break;
                    case "T": unit = Math.Pow(10, 12); break;
                    case "G": unit = Math.Pow(10, 9); break;
                    case "M": unit = Math.Pow(10, 6); break;
                    case "k": unit = Math.Pow(10, 3); break;
                    case "h": unit = Math.Pow(10, 2); break;
                    case "da": unit = Math.Pow(10, 1); break;
                    case "d": unit = Math.Pow(10, -1); break;
                    case "c": unit = Math.Pow(10, -2); break;
                    case "m": unit = Math.Pow(10, -3); break;
                    case "u":
                    // "u" is accepted as an ASCII alias for micro and is normalised to µ in the
                    // output string.
                    case "µ":
                        unit = Math.Pow(10, -6);
                        symbol = "µ";
                        break;
                    case "n": unit = Math.Pow(10, -9); break;
                    case "p": unit = Math.Pow(10, -12); break;
                    case "f": unit = Math.Pow(10, -15); break;
                    case "a": unit = Math.Pow(10, -18); break;
                    case "z": unit = Math.Pow(10, -21); break;
                    default: result = false; break;
                }
            }
            else
            {
                //if this code is reached it means there is no si magnitude symbol
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        doubleValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        doubleValue = 0.0;
                    }
                }
            }
            if (result)
            {
                // Going through decimal trims binary noise, for example 4.7*1e-6. Magnitudes
                // beyond the decimal range (about 7.9e28), such as "5Z" with large numbers, make
                // ToDecimal throw an OverflowException.
                double scientificDouble = (double)Convert.ToDecimal(doubleValue * unit);
                valueString = doubleValue.ToString(DECIMAL_FORMAT, CultureInfo.InvariantCulture) + symbol;
                valueString = valueString.Replace(SPACE, string.Empty);//remove space at the end of the decimal format
                return scientificDouble;
            }
            valueString = "0";
            return 0;
        }

        /// <summary>
        /// converts the complex number to si string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ToSIString(Complex value)
        {
            string txt = string.Empty;

            txt += ToSIString(value.Real);
            if (value.Imaginary > 0)
            {
            txt += "+" + ToSIString(value.Imaginary) + "i"; }
            else if (value.Imaginary < 0)
            {
                txt += "-" + ToSIString(Math.Abs(value.Imaginary)) + "i"; 
            }
            return txt;
        }

        public string ToSIString(double value)
        {
            string txt = string.Empty;

            double unitValue = value;
            string unitSymbol = null;
            // The "e" format gives a mantissa and a signed exponent. For example, 4700 gives
            // "4.700000e+003", so the exponent is 3.
            var split = value.ToString("e").Split(new char[] { 'e' });
            if (split.Length > 1)
            {
                int exponent = Convert.ToInt32(split[1]);
                if (exponent > 0)
                {
                    string[] symbols = { "", "k", "M", "G", "T", "P", "E", "Z" };
                    for (int x = 0; x < symbols.Length; x++)
                    {
                        // The first x whose 3x exceeds the exponent picks the prefix x-1. For
                        // exponent 3, x=2, which gives "k" with 4700/1000 = 4.7.
                        if (exponent < x * 3)
                        {
                            unitValue = value / Math.Pow(10, (x - 1) * 3);
                            unitSymbol = symbols[x - 1];
                            break;
                        }
                    }

                    if (unitSymbol == null)
                    {
                        // Exponents of 21 or more reach here and take the largest prefix, Z.
                        unitValue = value / Math.Pow(10, 21);
                        unitSymbol = symbols[7];
                    }
                }
                else
                {
                    string[] symbols = { "", "m", "µ", "n", "p", "f", "a", "z" };
                    for (int x = 0; x < symbols.Length; x++)
                    {
                        // Negative exponents use the absolute value. For 4.7e-6, |exponent| is 6,
                        // so x=3, which gives "µ" and 4.7. Exponents -4 and -5 take the coarser
                        // prefix, so 4.7e-4 gives 0.47m.
                        if (Math.Abs(exponent) < x * 3)
                        {
                            // Exponent 0 also lands in this branch with x=1 and no prefix. This
                            // covers values from 1 to below 10, as well as 0 and negatives with a
                            // small exponent.
                            unitValue = value * Math.Pow(10, (x - 1) * 3);
                            unitSymbol = symbols[x - 1];
                            break;
                        }
                    }

                    if (unitSymbol == null)
                    {
                        // Exponents of -21 or less reach here and take the smallest prefix, z.
                        unitValue = value * Math.Pow(10, 21);
                        unitSymbol = symbols[7];
                    }
                }

                // Up to five decimals are kept and trailing zeros are dropped. The point is written
                // whatever the culture, so that ParseSI reads the text back.
                txt = string.Format(CultureInfo.InvariantCulture, "{0:0.#####}", unitValue) + unitSymbol;
            }
            else
            {
                txt = string.Format(CultureInfo.InvariantCulture, "{0:0.#####}", unitValue) + unitSymbol;
            }

            return txt;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is ScientificDouble))
                return false;
            else
            {
                // Equality and the hash compare only the numeric value, not the text.
                return this.value.Equals((obj as ScientificDouble).Value);
            }
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Called when a property on this object has changed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Triggers the property changed event
        /// </summary>
        /// <param name="propertyName">name of the changed property</param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
