/*
 * Computes a network's parameters at one frequency and turns them into chart values. Callers
 * assign the coefficient properties and then call GetDataPoints, Calculate or CalculateParam.
 * Those methods fill Sii to Sjj from A to D with GetSParams, derive Y or Z values from those S
 * fields, or hand the lowercase a to d to YParaCalculator and ZParaCalculator. A series label such
 * as "S21" picks which entry is read. Every intermediate result lives in public properties that
 * the methods share, so call order matters: the Y and Z formulas read whatever the S fields hold,
 * and Y11Formula and Z11Formula overwrite them. SetupSmith copies the current S values into a
 * SmithCalculator, after which the Add methods append circles to lists that keep growing, while
 * static helpers cover dB conversion, rounding, text formatting, hyperbolic functions and Position
 * arithmetic.
 */
using Peltania.Electronics.ImpedanceMatch;
using MathNet.Symbolics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;

namespace Peltania.Electronics
{
    /// <summary>
    /// Each result method reads the coefficient properties as they stand when it is called, so the
    /// caller sets A to D, a to d or Y for a frequency before asking for values at that frequency.
    /// </summary>
    public class Calculator
    {
        /// <summary>
        /// Lowercase a to d are read only when building YParaCalculator and ZParaCalculator; the S
        /// formulas in this class use the uppercase A to D instead.
        /// </summary>
        public Complex a { get; set; }
        public Complex b { get; set; }
        public Complex c { get; set; }
        public Complex d { get; set; }
        /// <summary>
        /// A to D are the coefficients the four S formulas combine; with reference impedance zi
        /// their shared denominator is A + D + B/zi + C·zi.
        /// </summary>
        public Complex A { get; set; }
        public Complex B { get; set; }
        public Complex C { get; set; }
        public Complex D { get; set; }
        /// <summary>
        /// Y is the one-port input that S11Formula maps to a reflection coefficient; Y and Z chart
        /// types treat it as already normalised, and other types compare it against
        /// 1/inputImpedance.
        /// </summary>
        public Complex Y { get; set; }
        /// <summary>
        /// Each formula method writes its result back into one of these properties, and later
        /// methods read that stored result, so the values depend on which formulas ran last.
        /// </summary>
        public Complex S11 { get; set; }
        public Complex Sii { get; set; }
        public Complex Sij { get; set; }
        public Complex Sji { get; set; }
        public Complex Sjj { get; set; }
        public Complex Y11 { get; set; }
        public Complex Yii { get; set; }
        public Complex Yij { get; set; }
        public Complex Yji { get; set; }
        public Complex Yjj { get; set; }
        public Complex Z11 { get; set; }
        public Complex Zii { get; set; }
        public Complex Zij { get; set; }
        public Complex Zji { get; set; }
        public Complex Zjj { get; set; }
        /// <summary>
        /// Holds the last value GetDataPoints computed for a linear chart: the Gumax value when the
        /// y-axis is Gain and |Δ| when it is KFactor.
        /// </summary>
        public Complex Linear { get; set; }

        public int InputPort { get { return inputPort; } }
        public double InputImpedance { get { return inputImpedance; } }
        public double OutputImpedance { get { return outputImpedance; } }
        public ChartType Type { get { return type; } }

        /// <summary>
        /// Every formula swaps a zero numerator for MIN_NUMERATOR and a zero denominator for
        /// MAX_DENOMINATOR, so an exact zero never reaches the division; num 0 over den 1 gives
        /// 1e-10, which is -200 dB rather than negative infinity.
        /// </summary>
        private const double MIN_NUMERATOR = 1e-10;
        private const double MAX_DENOMINATOR = 1e10;

        private int inputPort;
        private double inputImpedance;
        private double outputImpedance;
        private ChartType type;

        private SmithCalculator smith;

        /// <summary>
        /// Stores only the chart type, port and impedances; all coefficients are assigned
        /// afterwards. Properties not set below, such as a to d, Yii and Zii, start at the Complex
        /// default, which is also zero.
        /// </summary>
        public Calculator(ChartType type, int inputPort, double inputImpedance, double outputImpedance)
        {
            this.type = type;
            this.inputPort = inputPort;
            this.inputImpedance = inputImpedance;
            this.outputImpedance = outputImpedance;

            A = new Complex(0, 0);
            B = new Complex(0, 0);
            C = new Complex(0, 0);
            D = new Complex(0, 0);
            Y = new Complex(0, 0);
            S11 = new Complex(0, 0);
            Sii = new Complex(0, 0);
            Sij = new Complex(0, 0);
            Sji = new Complex(0, 0);
            Sjj = new Complex(0, 0);
            Y11 = new Complex(0, 0);
            Yij = new Complex(0, 0);
            Yji = new Complex(0, 0);
            Yjj = new Complex(0, 0);
            Z11 = new Complex(0, 0);
            Zij = new Complex(0, 0);
            Zji = new Complex(0, 0);
            Zjj = new Complex(0, 0);
            Linear = new Complex(0, 0);

            // The circle lists are created once here, and within this class they are only appended
            // to, so they collect results across every frequency passed to the Add methods.
            stableLoadCircles = new List<SmithCircle>();
            stableSourceCircles = new List<SmithCircle>();
            noiseCircles = new List<SmithCircle>();
            loadGainCircles = new List<SmithCircle>();
            sourceGainCircles = new List<SmithCircle>();
            availableGainCircles = new List<SmithCircle>();
            operatingPowerGainCircles = new List<SmithCircle>();

        }

        /// <summary>
        /// Reflection coefficient -(Y - Yref)/(Y + Yref), stored in S11 and returned.
        /// </summary>
        public Complex S11Formula()
        {
            // For Y and Z charts Yref is 1, so Y is read as already normalised: Y = 0 gives
            // -(-1)/1 = 1, and Y = 1 trips the zero-numerator guard, giving -1e-10/2 = -5e-11.
            if (type == ChartType.YParams || type == ChartType.ZParams)
            {
                Complex num = Y - 1;
                Complex den = Y + 1;
                if (num.Magnitude == 0)
                {
                    num = new Complex(MIN_NUMERATOR, 0);
                }
                if (den.Magnitude == 0)
                {
                    den = new Complex(MAX_DENOMINATOR, 0);
                }
                S11 = -num / den;
            }
            else
            {
                // Other chart types use Yref = 1/inputImpedance; with 50 ohms, Y = 0 gives
                // -(-0.02)/0.02 = 1, and Y = 0.02 goes through the guard to -1e-10/0.04 = -2.5e-9.
                double zi = this.inputImpedance;
                Complex num = Y - (1 / zi);
                Complex den = Y + (1 / zi);
                if (num.Magnitude == 0)
                {
                    num = new Complex(MIN_NUMERATOR, 0);
                }
                if (den.Magnitude == 0)
                {
                    den = new Complex(MAX_DENOMINATOR, 0);
                }
                S11 = -num / den;
            }


            return S11;
        }

        /// <summary>
        /// Input reflection from A to D with inputImpedance as reference. With A = D = 1 and B = C
        /// = 0 the numerator is 0, so the guard returns 1e-10/2 = 5e-11.
        /// </summary>
        public Complex SiiFormula()
        {
            double zi = this.inputImpedance;
            Complex num = (A - D + B / zi - C * zi);
            Complex den = (A + D + B / zi + C * zi);
            if (num.Magnitude == 0)
            {
                num = new Complex(MIN_NUMERATOR, 0);
            }
            if (den.Magnitude == 0)
            {
                den = new Complex(MAX_DENOMINATOR, 0);
            }
            Sii = num / den;
            return Sii;
        }


        /// <summary>
        /// The numerator is twice the determinant AD − BC and the result is scaled by sqrt(zo/zi),
        /// while the denominator uses only zi. For A = D = 1 and B = C = 0, num and den are both 2,
        /// so Sij equals sqrt(zo/zi).
        /// </summary>
        public Complex SijFormula()
        {
            double zi = this.inputImpedance;
            double zo = this.outputImpedance;
            Complex num = (2 * (A * D - B * C));
            Complex den = (A + D + B / zi + C * zi);
            if (num.Magnitude == 0)
            {
                num = new Complex(MIN_NUMERATOR, 0);
            }
            if (den.Magnitude == 0)
            {
                den = new Complex(MAX_DENOMINATOR, 0);
            }
            Sij = Math.Sqrt(zo / zi) * (num / den);
            return Sij;
        }

        /// <summary>
        /// Same denominator, a constant numerator of 2 and the reciprocal scale sqrt(zi/zo); with
        /// zi 50, zo 200 and A = D = 1, B = C = 0, Sji is sqrt(0.25) = 0.5 while Sij is 2.
        /// </summary>
        public Complex SjiFormula()
        {
            double zi = this.inputImpedance;
            double zo = this.outputImpedance;
            Complex num = new Complex(2, 0);
            Complex den = (A + D + B / zi + C * zi);
            if (num.Magnitude == 0)
            {
                num = new Complex(MIN_NUMERATOR, 0);
            }
            if (den.Magnitude == 0)
            {
                den = new Complex(MAX_DENOMINATOR, 0);
            }
            Sji = Math.Sqrt(zi / zo) * (num / den);
            return Sji;
        }

        /// <summary>
        /// Output reflection: A and D have the opposite sign from SiiFormula, so Sjj equals Sii
        /// whenever A equals D.
        /// </summary>
        public Complex SjjFormula()
        {
            double zi = this.inputImpedance;
            Complex num = (-A + D + B / zi - C * zi);
            Complex den = (A + D + B / zi + C * zi);
            if (num.Magnitude == 0)
            {
                num = new Complex(MIN_NUMERATOR, 0);
            }
            if (den.Magnitude == 0)
            {
                den = new Complex(MAX_DENOMINATOR, 0);
            }
            Sjj = num / den;
            return Sjj;
        }

        /// <summary>
        /// One-port admittance. Puts the S11Formula result into Sii and zeroes the other three S
        /// fields, so YiiFormula reduces to (1 − Sii)/(zi·(1 + Sii)). The two-port S fields are
        /// overwritten, and anything that needs them afterwards must run GetSParams again.
        /// </summary>
        public Complex Y11Formula()
        {
            this.Sii = S11Formula();
            this.Sij = new Complex(0, 0);
            this.Sji = new Complex(0, 0);
            this.Sjj = new Complex(0, 0);
            Y11 = YiiFormula();
            return Y11;
        }


        /// <summary>
        /// S-to-Y conversion with the single reference impedance zi for both ports. It reads Sii to
        /// Sjj as they stand without refreshing them, so GetSParams or Y11Formula must run first.
        /// All four Y formulas share the denominator zi·((1 + Sii)(1 + Sjj) − Sij·Sji).
        /// </summary>
        public Complex YiiFormula()
        {
            Complex num = ((1 - Sii) * (1 + Sjj) + Sij * Sji);
            Complex zi = inputImpedance;
            Complex den = zi * ((1 + Sii) * (1 + Sjj) - Sij * Sji);
            if (num.Magnitude == 0)
            {
                num = new Complex(MIN_NUMERATOR, 0);
            }
            if (den.Magnitude == 0)
            {
                den = new Complex(MAX_DENOMINATOR, 0);
            }
            Yii = num / den;
            return Yii;
        }
        /// <summary>
        /// Transfer admittance −2·Sij over the shared denominator; when Sij is zero the guard makes
        /// the result a tiny nonzero value instead of zero.
        /// </summary>
        public Complex YijFormula()
        {
            Complex num = ((-2) * Sij);
            Complex zi = inputImpedance;
            Complex den = zi * ((1 + Sii) * (1 + Sjj) - Sij * Sji);
            if (num.Magnitude == 0)
            {
                num = new Complex(MIN_NUMERATOR, 0);
            }
            if (den.Magnitude == 0)
            {
                den = new Complex(MAX_DENOMINATOR, 0);
            }
            Yij = num / den;
            return Yij;
        }

        /// <summary>
        /// Mirrors YijFormula with Sji, so Yij and Yji differ only when Sij and Sji differ.
        /// </summary>
        public Complex YjiFormula()
        {
            Complex num = ((-2) * Sji);
            Complex zi = inputImpedance;
            Complex den = zi * ((1 + Sii) * (1 + Sjj) - Sij * Sji);
            if (num.Magnitude == 0)
            {
                num = new Complex(MIN_NUMERATOR, 0);
            }
            if (den.Magnitude == 0)
            {
                den = new Complex(MAX_DENOMINATOR, 0);
            }
            Yji = num / den;
            return Yji;
        }

        /// <summary>
        /// Sii and Sjj trade roles relative to YiiFormula; with all S fields zero, both give
        /// 1/(zi·1) = 1/zi.
        /// </summary>
        public Complex YjjFormula()
        {
            Complex num = ((1 + Sii) * (1 - Sjj) + Sij * Sji);
            Complex zi = inputImpedance;
            Complex den = zi * ((1 + Sii) * (1 + Sjj) - Sij * Sji);
            if (num.Magnitude == 0)
            {
                num = new Complex(MIN_NUMERATOR, 0);
            }
            if (den.Magnitude == 0)
            {
                den = new Complex(MAX_DENOMINATOR, 0);
            }
            Yjj = num / den;
            return Yjj;
        }




        /// <summary>
        /// Counterpart of Y11Formula: with Sij, Sji and Sjj zeroed, ZiiFormula reduces to zi·(1 +
        /// Sii)/(1 − Sii), and the two-port S fields are overwritten in the same way.
        /// </summary>
        public Complex Z11Formula()
        {
            this.Sii = S11Formula();
            this.Sij = new Complex(0, 0);
            this.Sji = new Complex(0, 0);
            this.Sjj = new Complex(0, 0);
            Z11 = ZiiFormula();
            return Z11;
        }

        /// <summary>
        /// S-to-Z conversion; all four Z formulas share the denominator (1 − Sii)(1 − Sjj) −
        /// Sij·Sji. With Sii = 1 and the others zero, that denominator is 0, so the guard divides
        /// by 1e10 instead: with zi 50, num is 100 and Zii is 1e-8.
        /// </summary>
        public Complex ZiiFormula()
        {
            Complex zi = inputImpedance;
            Complex num = zi * ((1 + Sii) * (1 - Sjj) + Sij * Sji);
            Complex den = (1 - Sii) * (1 - Sjj) - Sij * Sji;
            if (num.Magnitude == 0)
            {
                num = new Complex(MIN_NUMERATOR, 0);
            }
            if (den.Magnitude == 0)
            {
                den = new Complex(MAX_DENOMINATOR, 0);
            }
            Zii = num / den;
            return Zii;
        }

        /// <summary>
        /// Transfer impedance 2·zi·Sij over the shared denominator; ZjiFormula is the same with
        /// Sji.
        /// </summary>
        public Complex ZijFormula()
        {
            Complex zi = inputImpedance;
            Complex num = zi * 2 * Sij;
            Complex den = (1 - Sii) * (1 - Sjj) - Sij * Sji;
            if (num.Magnitude == 0)
            {
                num = new Complex(MIN_NUMERATOR, 0);
            }
            if (den.Magnitude == 0)
            {
                den = new Complex(MAX_DENOMINATOR, 0);
            }
            Zij = num / den;
            return Zij;
        }

        public Complex ZjiFormula()
        {
            Complex zi = inputImpedance;
            Complex num = zi * 2 * Sji;
            Complex den = (1 - Sii) * (1 - Sjj) - Sij * Sji;
            if (num.Magnitude == 0)
            {
                num = new Complex(MIN_NUMERATOR, 0);
            }
            if (den.Magnitude == 0)
            {
                den = new Complex(MAX_DENOMINATOR, 0);
            }
            Zji = num / den;
            return Zji;
        }

        /// <summary>
        /// Sii and Sjj trade roles relative to ZiiFormula; with all S fields zero, both return zi.
        /// </summary>
        public Complex ZjjFormula()
        {
            Complex zi = inputImpedance;
            Complex num = zi * ((1 - Sii) * (1 + Sjj) + Sij * Sji);
            Complex den = (1 - Sii) * (1 - Sjj) - Sij * Sji;
            if (num.Magnitude == 0)
            {
                num = new Complex(MIN_NUMERATOR, 0);
            }
            if (den.Magnitude == 0)
            {
                den = new Complex(MAX_DENOMINATOR, 0);
            }
            Zjj = num / den;
            return Zjj;
        }

        /// <summary>
        /// Refreshes all four S fields from A to D. Each formula reads only the coefficients and
        /// impedances, so their order does not matter. GetDataPoints, CalculateParam and
        /// CalculateSingleGDelay call this first, which also undoes what Y11Formula or Z11Formula
        /// left in the S fields.
        /// </summary>
        public void GetSParams()
        {
            SiiFormula();
            SijFormula();
            SjiFormula();
            SjjFormula();
        }

        /// <summary>
        /// Returns one point valued at 20·log10 of the magnitude. Y and Z charts recompute through
        /// Y11Formula or Z11Formula, a linear chart yields an empty array, and every other type
        /// falls back to S11.
        /// </summary>
        private DataPoint[] GetOnePortDataPoints(double f)
        {
            List<DataPoint> list = new List<DataPoint>();
            switch (type)
            {
                case ChartType.YParams:
                    Y11Formula();
                    list.Add(new DataPoint(f, ToScalar20LogGain(Y11), Y11));
                    break;
                case ChartType.ZParams:
                    Z11Formula();
                    list.Add(new DataPoint(f, ToScalar20LogGain(Z11), Z11));
                    break;
                case ChartType.LinearChart:
                    break;
                case ChartType.SParams:
                case ChartType.SmithChart:
                default:
                    S11Formula();
                    list.Add(new DataPoint(f, ToScalar20LogGain(S11), S11));
                    break;
            }
            return list.ToArray();
        }

        /// <summary>
        /// S, Smith and unlisted chart types return four points in the order ii, ij, ji, jj. Y and
        /// Z charts build their points from the lowercase a to d, not from the S fields computed
        /// just above.
        /// </summary>
        private DataPoint[] GetDataPoints(double f)
        {
            GetSParams();
            List<DataPoint> list = new List<DataPoint>();
            switch (type)
            {
                case ChartType.YParams:
                    YParaCalculator y = new YParaCalculator(a, b, c, d);

                    list.Add(new DataPoint(f, ToScalar20LogGain(y.Yii), y.Yii));
                    list.Add(new DataPoint(f, ToScalar20LogGain(y.Yij), y.Yij));
                    list.Add(new DataPoint(f, ToScalar20LogGain(y.Yji), y.Yji));
                    list.Add(new DataPoint(f, ToScalar20LogGain(y.Yjj), y.Yjj));
                    break;
                case ChartType.ZParams:
                    // The first argument is true only when both reference impedances are exactly
                    // 1.
                    ZParaCalculator z = new ZParaCalculator(inputImpedance == 1 && outputImpedance == 1, a, b, c, d);

                    list.Add(new DataPoint(f, ToScalar20LogGain(z.Zii), z.Zii));
                    list.Add(new DataPoint(f, ToScalar20LogGain(z.Zij), z.Zij));
                    list.Add(new DataPoint(f, ToScalar20LogGain(z.Zji), z.Zji));
                    list.Add(new DataPoint(f, ToScalar20LogGain(z.Zjj), z.Zjj));
                    break;
                // The point count depends on LinearChartCalculator.LinearyAxis. KFactor gives two
                // points (plot value, then |Δ|), Noise gives two (plot value and its 10·log10),
                // Gain gives four (plot value, its 10·log10, Gumax and Gumax's 10·log10), and any
                // other axis gives one. Linear is overwritten along the way.
                case ChartType.LinearChart:
                    Linear = LinearChartCalculator.CalculateLinearPlot(Sii, Sij, Sji, Sjj);
                    list.Add(new DataPoint(f, Linear.Real, Linear));
                    if (LinearChartCalculator.LinearyAxis == YAxis.KFactor)
                    {
                        Linear = LinearChartCalculator.AbsDeltaFormula(Sii, Sij, Sji, Sjj);
                        list.Add(new DataPoint(f, Linear.Real, Linear));
                    }
                    if (LinearChartCalculator.LinearyAxis == YAxis.Noise || LinearChartCalculator.LinearyAxis == YAxis.Gain)
                    {
                        // Uses 10·log10, not the 20·log10 used for the S points, so a value of 100
                        // becomes 20.
                        list.Add(new DataPoint(f, ToScalar10LogGain(Linear), Linear));
                    }
                    if (LinearChartCalculator.LinearyAxis == YAxis.Gain)
                    {
                        Linear = LinearChartCalculator.GumaxFormula(Sii, Sji, Sjj);
                        list.Add(new DataPoint(f, Linear.Real, Linear));
                        list.Add(new DataPoint(f, ToScalar10LogGain(Linear), Linear));
                    }
                    break;
                case ChartType.SParams:
                case ChartType.SmithChart:
                default:
                    list.Add(new DataPoint(f, ToScalar20LogGain(Sii), Sii));
                    list.Add(new DataPoint(f, ToScalar20LogGain(Sij), Sij));
                    list.Add(new DataPoint(f, ToScalar20LogGain(Sji), Sji));
                    list.Add(new DataPoint(f, ToScalar20LogGain(Sjj), Sjj));
                    break;
            }
            return list.ToArray();
        }

        /// <summary>
        /// Any port count other than 1, including 0 or a negative number, takes the two-port path.
        /// </summary>
        public DataPoint[] GetDataPoints(int ports, double f)
        {
            if (ports == 1)
            {
                return GetOnePortDataPoints(f);
            }
            return GetDataPoints(f);
        }



        /// <summary>
        /// Turns a complex value into the scalar for the chosen axis. Phase goes from radians to
        /// degrees, so (0, 1) gives 90. Any axis not listed here, such as KFactor, falls back to
        /// dB.
        /// </summary>
        private double GetYAxisValue(YAxis yAxis, Complex complex)
        {
            switch (yAxis)
            {
                case YAxis.dB:
                    return ToScalar20LogGain(complex);
                case YAxis.Magnitude:
                    return complex.Magnitude;
                case YAxis.Real:
                    return complex.Real;
                case YAxis.Imaginary:
                    return complex.Imaginary;
                case YAxis.Phase:
                    return complex.Phase * 180 / Math.PI;
            }
            return ToScalar20LogGain(complex);
        }

        /// <summary>
        /// Estimates group delay by a forward difference: the phase of the selected S entry at f is
        /// compared with the value the diagram reports slightly higher in frequency. The difference
        /// is divided by the step times 360 and multiplied by 1e9, and the result is returned as a
        /// boxed double.
        /// </summary>
        public object CalculateSingleGDelay(string series, YAxis yAxis, double f, HFDiagram diagram)
        {
            GetSParams();

            DataPoint point;
            int i = 0, j = 0;
            // The port selection matches Calculate and CalculateParam. Equal ports pick ii if they
            // match inputPort and jj otherwise, a lower first port picks ij and a higher one ji.
            // With inputPort 1, S11, S22, S12 and S21 map to Sii, Sjj, Sij and Sji.
            SplitParamPorts(series, out i, out j);
            if (i == j)
            {
                if (i == inputPort)
                {
                    point = new DataPoint(f, ToScalar20LogGain(Sii), Sii);
                }
                else
                {
                    point = new DataPoint(f, ToScalar20LogGain(Sjj), Sjj);
                }
            }
            else if (i < j)
            {
                point = new DataPoint(f, ToScalar20LogGain(Sij), Sij);
            }
            else
            {
                point = new DataPoint(f, ToScalar20LogGain(Sji), Sji);
            }
            // The step shrinks as diagram.Precision grows: Precision 10 gives 1e-6. When point.F
            // equals f, delta_w is −360·delta, which is negative, so a phase fall of 3.6e-4
            // degrees gives (−3.6e-4)/(−3.6e-4)·1e9 = 1e9.
            double delta = 1.0 / (diagram.Precision * 1e5);
            double delta_f = point.F + delta;
            double delta_w = (f - delta_f) * 360;
            // The diagram is rebuilt at delta_f before it is asked for the series value there;
            // firstAngle is read from point, which was built from the S values at f before these
            // calls.
            diagram.FormMatrix(delta_f);
            diagram.InitialCalculator(delta_f);
            double firstAngle = point.Z.Phase * 180 / Math.PI;

            // The unboxing cast requires CalculateGroupDelayfh to return a boxed double.
            return (((double)diagram.CalculateGroupDelayfh(series, delta_f)) - firstAngle) / delta_w * Math.Pow(10, 9);
        }

        /// <summary>
        /// Returns one value for a series label at f. For Y, Z, S and linear series it is a double;
        /// for Smith charts it is a "magnitudeㄥangle°" string. It is null whenever no branch
        /// assigns it, such as for a one-port linear chart or a Smith series that IsSYZParamLabel
        /// rejects.
        /// </summary>
        public object Calculate(string series, YAxis yAxis, double f, bool isOnePort)
        {
            object ret = null;

            // Y and Z charts are handled here for both one and two ports, from the lowercase a to
            // d, without calling GetSParams.
            if (type == ChartType.YParams)
            {
                YParaCalculator y = new YParaCalculator(a, b, c, d);

                if (isOnePort)
                {
                    ret = GetYAxisValue(yAxis, y.Yii);
                }
                else
                {
                    int i = 0, j = 0;
                    SplitParamPorts(series, out i, out j);
                    if (i == j)
                    {
                        if (i == inputPort)
                        {
                            ret = GetYAxisValue(yAxis, y.Yii);
                        }
                        else
                        {
                            ret = GetYAxisValue(yAxis, y.Yjj);
                        }
                    }
                    else if (i < j)
                    {
                        ret = GetYAxisValue(yAxis, y.Yij);
                    }
                    else
                    {
                        ret = GetYAxisValue(yAxis, y.Yji);
                    }
                }
            }
            else if (type == ChartType.ZParams)
            {
                // The flag passed to ZParaCalculator here is isOnePort, whereas GetDataPoints
                // passes whether both impedances equal 1.
                ZParaCalculator z = new ZParaCalculator(isOnePort, a, b, c, d);

                if (isOnePort)
                {
                    ret = GetYAxisValue(yAxis, z.Zii);
                }
                else
                {
                    int i = 0, j = 0;
                    SplitParamPorts(series, out i, out j);
                    if (i == j)
                    {
                        if (i == inputPort)
                        {
                            ret = GetYAxisValue(yAxis, z.Zii);
                        }
                        else
                        {
                            ret = GetYAxisValue(yAxis, z.Zjj);
                        }
                    }
                    else if (i < j)
                    {
                        ret = GetYAxisValue(yAxis, z.Zij);
                    }
                    else
                    {
                        ret = GetYAxisValue(yAxis, z.Zji);
                    }
                }
            }
            else if (isOnePort)
            {
                switch (type)
                {
                    case ChartType.SmithChart:
                        S11Formula();
                        DataPoint p = new DataPoint(f, ToScalar20LogGain(S11), S11);
                        // string.Format is called without a format provider, so the numbers use
                        // the current culture's format.
                        ret = string.Format("{0}ㄥ{1}°", p.Magnitude, p.Angle);
                        break;
                    case ChartType.LinearChart:
                        break;
                    case ChartType.SParams:
                    case ChartType.YParams:
                    case ChartType.ZParams:
                    default:
                        ret = CalculateParam11(yAxis, Math.Abs(f));
                        break;

                }
            }
            else
            {
                switch (type)
                {
                    case ChartType.SmithChart:
                        GetSParams();
                        // Only labels accepted by IsSYZParamLabel give a value. SplitParamPorts
                        // strips the leading letter, so a label starting with Y or Z still reads
                        // the S fields here.
                        if (CircuitManager.IsSYZParamLabel(series))
                        {
                            int i = 0, j = 0;
                            SplitParamPorts(series, out i, out j);
                            DataPoint d = new DataPoint(0, 0);
                            if (i == j)
                            {
                                if (i == inputPort)
                                {
                                    d = new DataPoint(f, ToScalar20LogGain(Sii), Sii);
                                }
                                else
                                {
                                    d = new DataPoint(f, ToScalar20LogGain(Sjj), Sjj);
                                }
                            }
                            else if (i < j)
                            {
                                d = new DataPoint(f, ToScalar20LogGain(Sij), Sij);
                            }
                            else
                            {
                                d = new DataPoint(f, ToScalar20LogGain(Sji), Sji);
                            }

                            ret = string.Format("{0}ㄥ{1}°", d.Magnitude, d.Angle);
                        }
                        break;
                    case ChartType.LinearChart:
                        GetSParams();
                        // Six names share CalculateLinearPlot, |Δ| reads AbsDeltaFormula and the
                        // two Gumax names read GumaxFormula; only the real part is kept.
                        switch (series)
                        {
                            case "KFactor":
                            case "NoiseFactor":
                            case "Gain":
                            case "VSWR":
                            case "NoiseFiguredB":
                            case "GaindB":
                                ret = LinearChartCalculator.CalculateLinearPlot(Sii, Sij, Sji, Sjj).Real;
                                break;
                            case "|Δ|":
                                ret = LinearChartCalculator.AbsDeltaFormula(Sii, Sij, Sji, Sjj).Real;
                                break;
                            case "Gumax":
                            case "GumaxdB":
                                ret = LinearChartCalculator.GumaxFormula(Sii, Sji, Sjj).Real;
                                break;
                        }
                        // Every name containing dB (GaindB, GumaxdB, NoiseFiguredB) is then
                        // converted with 10·log10 of its absolute value, so a real part of 100 or
                        // −100 both become 20.
                        if (series.Contains("dB"))
                        {
                            ret = ToScalar10LogGain(((double)ret));
                        }
                        break;
                    case ChartType.SParams:
                    case ChartType.YParams:
                    case ChartType.ZParams:
                    default:
                        ret = CalculateParam(series, yAxis, Math.Abs(f));
                        break;

                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the one-port value on the chosen axis. Y and Z charts go through Y11Formula or
        /// Z11Formula, which overwrite the S fields; every other type uses S11 computed from Y.
        /// </summary>
        public double CalculateParam11(YAxis yAxis, double f)
        {
            switch (type)
            {
                case ChartType.YParams:
                    Y11Formula();
                    return GetYAxisValue(yAxis, Y11);
                case ChartType.ZParams:
                    Z11Formula();
                    return GetYAxisValue(yAxis, Z11);
            }
            S11Formula();
            return GetYAxisValue(yAxis, S11);
        }

        /// <summary>
        /// Parses a label into two port numbers. Leading S, Y and Z characters are stripped in any
        /// mix, so "S21" and "ZZ21" both give i 2, j 1.
        /// </summary>
        public void SplitParamPorts(string series, out int i, out int j)
        {
            i = 0;
            j = 0;
            series = series.TrimStart('S', 'Y', 'Z');
            var portsSeries = series.Split('-');
            // Without a dash, each character is one decimal digit: the first nonzero digit goes to
            // i and every later one overwrites j. So "S123" gives i 1, j 3; "S01" gives i 1, j 0;
            // and "S1" gives i 1, j 0. A non-digit character makes Convert.ToInt32 throw
            // FormatException.
            if (portsSeries.Length == 1)
            {
                foreach (char c in series)
                {
                    var port = Convert.ToInt32(c.ToString());
                    if (i == 0)
                    {
                        i = port;
                    }
                    else
                    {
                        j = port;
                    }
                }
            }
            else
            {
                // With a dash, ports can have several digits: "S10-2" gives i 10, j 2, and any
                // parts after a second dash are ignored.
                i = Convert.ToInt32(portsSeries[0]);
                j = Convert.ToInt32(portsSeries[1]);
            }
        }

        /// <summary>
        /// Refreshes the S fields and picks the entry by port order. For Y and Z charts it runs
        /// only the one conversion formula that entry needs before reading its field; S and all
        /// other types read the S field directly.
        /// </summary>
        public double CalculateParam(string series, YAxis yAxis, double f)
        {
            double value = 0;

            GetSParams();
            int i = 0, j = 0;
            SplitParamPorts(series, out i, out j);
            if (i == j)
            {
                if (i == inputPort)
                {
                    switch (type)
                    {
                        case ChartType.YParams:
                            YiiFormula();
                            value = this.GetYAxisValue(yAxis, Yii);
                            break;
                        case ChartType.ZParams:
                            ZiiFormula();
                            value = this.GetYAxisValue(yAxis, Zii);
                            break;
                        case ChartType.SParams:
                        default:
                            value = this.GetYAxisValue(yAxis, Sii);
                            break;
                    }
                }
                else
                {
                    switch (type)
                    {
                        case ChartType.YParams:
                            YjjFormula();
                            value = this.GetYAxisValue(yAxis, Yjj);
                            break;
                        case ChartType.ZParams:
                            ZjjFormula();
                            value = this.GetYAxisValue(yAxis, Zjj);
                            break;
                        case ChartType.SParams:
                        default:
                            value = this.GetYAxisValue(yAxis, Sjj);
                            break;
                    }
                }
            }
            else if (i < j)
            {
                switch (type)
                {
                    case ChartType.YParams:
                        YijFormula();
                        value = this.GetYAxisValue(yAxis, Yij);
                        break;
                    case ChartType.ZParams:
                        ZijFormula();
                        value = this.GetYAxisValue(yAxis, Zij);
                        break;
                    case ChartType.SParams:
                    default:
                        value = this.GetYAxisValue(yAxis, Sij);
                        break;
                }
            }
            else
            {
                switch (type)
                {
                    case ChartType.YParams:
                        YjiFormula();
                        value = this.GetYAxisValue(yAxis, Yji);
                        break;
                    case ChartType.ZParams:
                        ZjiFormula();
                        value = this.GetYAxisValue(yAxis, Zji);
                        break;
                    case ChartType.SParams:
                    default:
                        value = this.GetYAxisValue(yAxis, Sji);
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// 10·log10 of the magnitude: a magnitude of 0.1 gives −10, and zero gives negative
        /// infinity.
        /// </summary>
        public static double ToScalar10LogGain(Complex complex)
        {
            return 10 * Math.Log10(Complex.Abs(complex));
        }

        /// <summary>
        /// Same with 20·log10, as used for the S, Y and Z data points: 0.1 gives −20.
        /// </summary>
        public static double ToScalar20LogGain(Complex complex)
        {
            return 20 * Math.Log10(Complex.Abs(complex));
        }

        public static double GetMagnitude(double real, double imaginary)
        {
            return Math.Sqrt(real * real + imaginary * imaginary);
        }

        public static double TodB(double real, double imaginary)
        {
            return TodB(new Complex(real, imaginary));
        }

        /// <summary>
        /// Gives the same result as ToScalar20LogGain.
        /// </summary>
        public static double TodB(Complex complex)
        {
            return 20 * Math.Log10(Complex.Abs(complex));
        }

        /// <summary>
        /// Inverse of TodB: 20 dB gives 10, and −6 dB gives about 0.501.
        /// </summary>
        public static double dBToMagnitude(double dB)
        {
            return Math.Pow(10, dB / 20);
        }

        /// <summary>
        /// Scales d into [0.1, 1) by a power of ten one above its leading digit, rounds to digits
        /// places, then scales back. 1234.5 with two digits uses 10^4, rounds 0.12345 to 0.12 and
        /// returns 1200. Math.Round rounds midpoints to the even digit by default.
        /// </summary>
        public static double RoundToSignificantDigits(double d, int digits)
        {
            if (d == 0)
                return 0;

            // A negative input is rounded as its absolute value and the sign is restored, so
            // −1234.5 gives −1200.
            if (d < 0)
            {
                d = -d;
                var scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
                return -(scale * Math.Round(d / scale, digits));
            }
            else
            {
                var scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
                return scale * Math.Round(d / scale, digits);
            }
        }




        /// <summary>
        /// Builds base-3 text by prepending remainders: 5 gives remainders 2 then 1, so "12", and
        /// −5 gives "-12".
        /// </summary>
        public static string ToTernary(int value)
        {
            // Zero needs its own case because the loop below would leave the builder empty.
            if (value == 0)
            {
                return 0.ToString();
            }

            var trinary = new StringBuilder();
            var negative = false;

            if (value < 0)
            {
                negative = true;
                value = -value;
            }

            while (value > 0)
            {
                trinary.Insert(0, value % 3);
                value = value / 3;
            }

            if (negative)
            {
                trinary.Insert(0, '-');
            }

            return trinary.ToString();
        }

        /// <summary>
        /// Computed as (e^x − e^−x)/(e^x + e^−x) using Complex.Pow with base e; an input of 0 gives
        /// 0/2 = 0.
        /// </summary>
        public static Complex Tanh(Complex radian)
        {
            Complex up = (Complex.Pow(Math.E, radian) - Complex.Pow(Math.E, -radian));
            Complex down = (Complex.Pow(Math.E, radian) + Complex.Pow(Math.E, -radian));

            return up / down;
        }

        /// <summary>
        /// (e^x − e^−x)/2; a real input of 1 gives about 1.1752.
        /// </summary>
        public static Complex Sinh(Complex radian)
        {
            Complex up = (Complex.Pow(Math.E, radian) - Complex.Pow(Math.E, -radian));

            return up / 2;
        }

        /// <summary>
        /// 计算群延迟
        /// </summary>
        public static double GetGroupDelay(DataPoint f1, DataPoint f2)
        {
            // The frequency difference is f1 − f2 (times 360) but the angle difference is f2 − f1,
            // so a falling phase gives a positive value: f1 at 1 and f2 at 2 with angles 0 and −36
            // give −36/−360 = 0.1.
            double deltaF = (f1.F - f2.F) * 360;
            double deltaAngle = f2.Angle - f1.Angle;
            return deltaAngle / deltaF;
        }

        /// <summary>
        /// Rounds to three decimals. When the default ToString uses exponent notation, only the
        /// mantissa is rounded and the exponent text is kept, so 1.23456E-07 becomes "1.235*10^-07"
        /// and 1E+15 becomes "1*10^+15".
        /// </summary>
        public static string ConvertExpression(double num)
        {
            string str = num.ToString();
            if (str.Contains("E"))
            {
                var strs = str.Split('E');
                return Math.Round(Convert.ToDouble(strs[0]), 3).ToString() + "*10^" + strs[1];
            }
            else
            {
                return Math.Round(num, 3).ToString();
            }
        }


        public static Position Add(Position pos1, Position pos2)
        {
            double x = pos1.X + pos2.X;
            double y = pos1.Y + pos2.Y;
            return new Position(x, y);
        }

        public static Position Subtract(Position pos1, Position pos2)
        {
            double x = pos1.X - pos2.X;
            double y = pos1.Y - pos2.Y;
            return new Position(x, y);
        }


        /// <summary>
        /// Multiply and Divide also work per component rather than as complex arithmetic: (2, 3)
        /// times (4, 5) gives (8, 15), and a zero component in the divisor yields infinity or NaN
        /// for that component.
        /// </summary>
        public static Position Multiply(Position pos1, Position pos2)
        {
            double x = pos1.X * pos2.X;
            double y = pos1.Y * pos2.Y;
            return new Position(x, y);
        }

        public static Position Divide(Position pos1, Position pos2)
        {
            double x = pos1.X / pos2.X;
            double y = pos1.Y / pos2.Y;
            return new Position(x, y);
        }

        /// <summary>
        /// Copies the current S fields into a new SmithCalculator, so the circles use whatever S
        /// values were set when this ran. Calling it again replaces the calculator but keeps the
        /// circles already collected.
        /// </summary>
        public void SetupSmith(Settings settings)
        {
            smith = new SmithCalculator(Sii, Sij, Sji, Sjj);

            foreach (var item in settings.NoiseParameters)
            {

                // Noise settings are stored under the unwrapped frequency value, and
                // AddNoiseCircles later matches these keys against f by exact equality.
                smith.NoiseParameters.Add(item.Key.Value, item.Value.ToArray());
            }

            smith.SourceGains = GetDoubleArray(settings.SourceGains.ToArray());
            smith.LoadGains = GetDoubleArray(settings.LoadGains.ToArray());
            smith.AvailableGains = GetDoubleArray(settings.AvailableGains.ToArray());
            smith.OperatingPowerGains = GetDoubleArray(settings.OperatingPowerGains.ToArray());
        }

        /// <summary>
        /// Unwraps each ScientificDouble into its Value in order; an empty array gives an empty
        /// result.
        /// </summary>
        private double[] GetDoubleArray(ScientificDouble[] scientificDoubles)
        {
            var doubleList = new List<double>();
            foreach (ScientificDouble item in scientificDoubles)
            {
                doubleList.Add(item.Value);
            }
            return doubleList.ToArray();
        }



        /// <summary>
        /// The property returns this same list, so callers see later additions and can change its
        /// contents.
        /// </summary>
        private List<SmithCircle> stableLoadCircles;

        public List<SmithCircle> StableLoadCircles
        {
            get { return stableLoadCircles; }
        }

        /// <summary>
        /// Does nothing until SetupSmith has created the calculator; after that, each call appends
        /// one circle, and repeated calls with the same f add duplicates.
        /// </summary>
        public void AddStableLoadCircle(double f)
        {
            if (smith == null)
            {
                return;
            }

            SmithCircle circle = smith.CalculateStableLoad(f);
            stableLoadCircles.Add(circle);
        }



        private List<SmithCircle> stableSourceCircles;

        public List<SmithCircle> StableSourceCircles
        {
            get { return stableSourceCircles; }
        }

        /// <summary>
        /// Same pattern as AddStableLoadCircle, for the source side.
        /// </summary>
        public void AddStableSourceCircle(double f)
        {
            if (smith == null)
            {
                return;
            }

            SmithCircle circle = smith.CalculateStableSource(f);
            stableSourceCircles.Add(circle);
        }

        private List<SmithCircle> noiseCircles;

        public List<SmithCircle> NoiseCircles
        {
            get { return noiseCircles; }
        }

        /// <summary>
        /// Adds one circle for each noise entry stored under exactly f. A frequency with no
        /// matching key adds nothing, including one that differs from a stored key only by
        /// rounding.
        /// </summary>
        public void AddNoiseCircles(double f)
        {
            if (smith == null)
            {
                return;
            }
            foreach (var parameter in smith.NoiseParameters)
            {
                if (parameter.Key == f)
                {
                    foreach (var item in parameter.Value)
                    {
                        SmithNoiseCircle circle = smith.CalculateNoiseCircle(
                           f, item.dB, item.Min, item.Ratio, item.GammaOpt);
                        noiseCircles.Add(circle);
                    }
                }
            }
        }

        private List<SmithCircle> sourceGainCircles;

        public List<SmithCircle> SourceGainCircles
        {
            get { return sourceGainCircles; }
        }

        /// <summary>
        /// Adds one circle per configured source gain value, so an empty gain list adds nothing.
        /// </summary>
        public void AddSourceGainCircles(double f)
        {
            if (smith == null)
            {
                return;
            }

            foreach (var item in smith.SourceGains)
            {
                sourceGainCircles.Add(smith.CalculateSourceGainCircle(f, item));
            }
        }

        private List<SmithCircle> loadGainCircles;

        public List<SmithCircle> LoadGainCircles
        {
            get { return loadGainCircles; }
        }

        /// <summary>
        /// Same pattern for the load gain values.
        /// </summary>
        public void AddGainLoadCircles(double f)
        {
            if (smith == null)
            {
                return;
            }

            foreach (var item in smith.LoadGains)
            {
                loadGainCircles.Add(smith.CalculateLoadGainCircle(f, item));
            }
        }

        private List<SmithCircle> availableGainCircles;

        public List<SmithCircle> AvailableGainCircles
        {
            get { return availableGainCircles; }
        }

        /// <summary>
        /// Same pattern for the available gain values.
        /// </summary>
        public void AddGainAvailableCircles(double f)
        {
            if (smith == null)
            {
                return;
            }

            foreach (var item in smith.AvailableGains)
            {
                availableGainCircles.Add(smith.CalculateAvailableGainCircle(f, item));
            }
        }

        private List<SmithCircle> operatingPowerGainCircles;

        /// <summary>
        /// Exposes the operating power gain list under a differently worded name; it is the same
        /// list as the field.
        /// </summary>
        public List<SmithCircle> GainOperatingCircles
        {
            get { return operatingPowerGainCircles; }
        }

        /// <summary>
        /// Same pattern for the operating power gain values.
        /// </summary>
        public void AddGainOperatingCircles(double f)
        {
            if (smith == null)
            {
                return;
            }

            foreach (var item in smith.OperatingPowerGains)
            {
                operatingPowerGainCircles.Add(smith.CalculateOperatingPowerGainCircle(f, item));
            }
        }
    }
}
