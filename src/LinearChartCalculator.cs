namespace Peltania.Electronics
{
    using System;
    using System.Numerics;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;
    /// <summary>
    /// Object of the different types of linearchart plots
    /// </summary>
    public class LinearChartCalculator
    {
        #region Static Properties
        /// <summary>
        /// Gets or Sets the RN static property
        /// </summary>
        public static double RN
        {
            get { return rN; }
            set { rN = value; }
        }
        private static double rN;

        /// <summary>
        /// Gets or Sets the GammaOpt
        /// </summary>
        public static GammaOpt GammaOpt
        {
            get { return gammaOpt; }
            set { gammaOpt = value; }
        }
        private static GammaOpt gammaOpt;

        /// <summary>
        /// Gets or Sets the fmin property
        /// </summary>
        public static double Fmin
        {
            get { return fmin; }
            set { fmin = value; }
        }
        private static double fmin;

        /// <summary>
        /// Gets or Sets the type of the Y-Axis
        /// </summary>
        public static YAxis LinearyAxis
        {
            get { return linearyAxis; }
            set { linearyAxis = value; }
        }
        private static YAxis linearyAxis;

        [XmlIgnore()]
        public static ObservableCollection<string> ChartNames 
        {
            get { if (chartNames == null || chartNames.Count == 0) { SetChartNames(); } return chartNames; }
            set { chartNames = value; }
        }
        private static ObservableCollection<string> chartNames;
        #endregion

        #region Formula Calculations
        /// <summary>
        /// Calculates the linear chart formula for the kfactor
        /// </summary>
        /// <param name="s11">S11</param>
        /// <param name="s12">S12</param>
        /// <param name="s21">S21</param>
        /// <param name="s22">S22</param>
        /// <returns>Complex kfactor calculation</returns>
        public static Complex KfactorFormula(Complex s11, Complex s12, Complex s21, Complex s22)
        {
            // Rollett stability factor K. For example, s11=s22=0.5, s12=0.1 and s21=2 give
            // delta=0.05, so K=(1-0.25-0.25+0.0025)/(2*0.2), about 1.256. When s12*s21 is zero
            // this divides by zero.
            Complex num = 1.0 - (Complex.Pow(Complex.Abs(s11), 2)) - (Complex.Pow(Complex.Abs(s22), 2)) 
                + (Complex.Pow(Complex.Abs(s11 * s22 - s12 * s21), 2));
            Complex den = 2 * Complex.Abs(s12 * s21);
            return num / den;
        }

        /// <summary>
        /// Calculates the absolute value of delta in formula form
        /// </summary>
        /// <param name="s11">S11</param>
        /// <param name="s12">S12</param>
        /// <param name="s21">S21</param>
        /// <param name="s22">S22</param>
        /// <returns>Complex delta value for the abs calculation</returns>
        public static Complex AbsDeltaFormula(Complex s11, Complex s12, Complex s21, Complex s22)
        {
            return Complex.Abs(s11 * s22 - s12 * s21);
        }

        /// <summary>
        /// calculates the linear chart formula for the noise
        /// </summary>
        /// <param name="s11">S11</param>
        /// <param name="s12">S12</param>
        /// <param name="s21">S21</param>
        /// <param name="s22">S22</param>
        /// <returns>Complex noise value calculation</returns>
        public static Complex NoiseFormula(Complex s11, Complex s12, Complex s21, Complex s22)
        {
            Complex s11Gamma = Complex.Conjugate(s11);
            // The numerator and denominator carry the same factors, so their ratio is 1 except
            // where a factor is zero. GammaOpt must be set before this is called, or it throws.
            Complex num = (1.0 - Complex.Pow(Complex.Abs(s11Gamma), 2)) * Complex.Pow(Complex.Abs(1 + gammaOpt.Complex.Value), 2);
            Complex den = (1 - Complex.Pow(Complex.Abs(s11Gamma), 2)) * Complex.Pow(Complex.Abs(1 + gammaOpt.Complex.Value), 2);
            // Fmin is in dB and converted to a linear factor. For example, 1 dB gives about 1.259.
            // RN is used as given.
            return (Complex.Pow(10, Fmin / 10.0) * num + 4 * RN * Complex.Pow(Complex.Abs(s11Gamma - gammaOpt.Complex.Value), 2))/ den;
        }

        /// <summary>
        /// Calculates the linear chart formula for the gain
        /// </summary>
        /// <param name="s21">S21</param>
        /// <returns>Complex gain value calculation</returns>
        public static Complex GainFormula(Complex s21)
        {
            return Complex.Pow(Complex.Abs(s21), 2);
        }

        /// <summary>
        /// Calculates the linear chart formula for the Gumax
        /// </summary>
        /// <param name="s11">S11</param>
        /// <param name="s21">S21</param>
        /// <param name="s22">S22</param>
        /// <returns>Complex Gumax value calculation</returns>
        public static Complex GumaxFormula(Complex s11, Complex s21, Complex s22)
        {
            Complex num = Complex.Pow(Complex.Abs(s21), 2);
            // When |s11| or |s22| equals 1 the denominator is zero and the result is not finite.
            Complex den = (1 - Complex.Pow(Complex.Abs(s11), 2)) * (1 - Complex.Pow(Complex.Abs(s22), 2));
            return num / den;
        }

        /// <summary>
        /// Calculates the linear chart formula for the VSWR
        /// </summary>
        /// <param name="s11">S11</param>
        /// <returns>Complex VSWR value calculation</returns>
        public static Complex VSWRFormula(Complex s11)
        {
            Complex num = 1 + Complex.Abs(s11);
            // When |s11| is 1 this divides by zero. For example, |s11|=0.5 gives a VSWR of 3.
            Complex den = 1 - Complex.Abs(s11);
            return num / den;
        }
        #endregion

       

        /// <summary>
        /// Sets the string value collection for the linearchart calculation and return it
        /// </summary>
        /// <returns>Collection of linear chart names</returns>
        public static ObservableCollection<string> SetChartNames()
        {
            chartNames = new ObservableCollection<string>();
            // The names listed here must stay in the same order as the labels returned by
            // SetPortLabelKey for counts 1 and up.
            switch (linearyAxis)
            {
                // An axis value not listed here leaves the collection empty, and the ChartNames
                // getter will rebuild it on each read.
                case YAxis.KFactor:
                    chartNames.Add("KFactor");
                    chartNames.Add("|Δ|");
                    return chartNames;
                case YAxis.Noise:
                    chartNames.Add("NoiseFactor");
                    chartNames.Add("NoiseFiguredB");
                    return chartNames;
                case YAxis.Gain:
                    chartNames.Add("Gain");
                    chartNames.Add("GaindB");
                    chartNames.Add("Gumax");
                    chartNames.Add("GumaxdB");
                    return chartNames;
                case YAxis.VSWR:
                    chartNames.Add("VSWR");
                    return chartNames;
                case YAxis.Time:
                    chartNames.Add("S11");
                    chartNames.Add("S12");
                    chartNames.Add("S21");
                    chartNames.Add("S22");
                    return chartNames;
            }
            return chartNames;
        }
        
        /// <summary>
        /// Sets the port label key for the specified chart type at the specified
        /// count position
        /// </summary>
        /// <param name="count">Chart number</param>
        /// <returns>Chart type label</returns>
        public static string SetPortLabelKey(int count)
        {
            switch (LinearChartCalculator.LinearyAxis)
            {
                case YAxis.KFactor:
                // Unlisted axis values fall back to the KFactor labels, matching the fallback in
                // CalculateLinearPlot.
                default:
                    // Counts start at 1. Positions with no chart return a single space rather than
                    // an empty string.
                    if (count == 1) { return "KFactor"; }
                    else if (count == 2) { return "|Δ|"; }
                    else if (count == 3) { return " "; }
                    else { return " "; }
                case YAxis.Noise:
                    if (count == 1) { return "NoiseFactor"; }
                    else if (count == 2) { return "NoiseFiguredB"; }
                    else if (count == 3) { return " "; }
                    else { return " "; }
                case YAxis.Gain:
                    if (count == 1) { return "Gain"; }
                    else if (count == 2) { return "GaindB"; }
                    else if (count == 3) { return "Gumax"; }
                    else if (count == 4) { return "GumaxdB"; }
                    else { return " "; }
                case YAxis.VSWR:
                    if (count == 1) { return "VSWR"; }
                    else if (count == 2) { return " "; }
                    else if (count == 3) { return " "; }
                    else { return " "; }
                case YAxis.Time:
                    if (count == 1) { return "S11"; }
                    else if (count == 2) { return "S12"; }
                    else if (count == 3) { return "S21"; }
                    else if (count == 4) { return "S22"; }
                    else { return " "; }
            }
        }

        /// <summary>
        /// Calculates the linearchart plot for a given Y axis based on the linear chart calculator
        /// </summary>
        /// <param name="s11">S11</param>
        /// <param name="s12">S12</param>
        /// <param name="s21">S21</param>
        /// <param name="s22">S22</param>
        /// <returns>A complex number based on the chart type as the YAxis</returns>
        public static Complex CalculateLinearPlot(Complex s11, Complex s12, Complex s21, Complex s22)
        {
            // The Time axis has no case here and returns zero. Only one formula value is produced
            // per axis, so dB and Gumax series are not computed here.
            Complex retComplex = 0.0;
            switch (LinearyAxis)
            {
                case YAxis.KFactor:
                default:
                    retComplex = KfactorFormula(s11, s12, s21, s22); 
                    break;
                case YAxis.Noise:
                    retComplex = NoiseFormula(s11, s12, s21, s22);
                    break;
                case YAxis.Gain:
                    retComplex = GainFormula(s21);
                    break;
                case YAxis.VSWR:
                    retComplex = VSWRFormula(s11);
                    break;
            }
            return retComplex;              
        }
    }
}
