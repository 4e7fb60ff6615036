using System;
using System.Collections.Generic;
using System.Numerics;

namespace Peltania.Electronics.ImpedanceMatch
{
    /// <summary>
    /// Stability, noise and gain circles of one two-port from its S-parameters. Gains are in dB.
    /// </summary>
    public class SmithCalculator
    {
        private Complex s11;
        private Complex s12;
        private Complex s21;
        private Complex s22;
        /// <summary>
        /// Δ = S11·S22 − S12·S21.
        /// </summary>
        private Complex delta;

        /// <summary>
        /// Noise parameters by frequency.
        /// </summary>
        public Dictionary<double, NoiseParameter[]> NoiseParameters { get; private set; }
        public double[] SourceGains { get; set; }
        public double[] LoadGains { get; set; }
        public double[] AvailableGains { get; set; }
        public double[] OperatingPowerGains { get; set; }

        public SmithCalculator(Complex s11, Complex s12, Complex s21, Complex s22)
        {
            this.s11 = s11;
            this.s12 = s12;
            this.s21 = s21;
            this.s22 = s22;
            this.delta = s11 * s22 - s12 * s21;
            NoiseParameters = new Dictionary<double, NoiseParameter[]>();
        }

        /// <summary>
        /// Output stability circle in the ΓL plane: C = (S22 − ΔS11*)* / (|S22|² − |Δ|²),
        /// R = |S12S21| / ||S22|² − |Δ|²|.
        /// </summary>
        public SmithCircle CalculateStableLoad(double f)
        {
            return StabilityCircle(f, s22, s11);
        }

        /// <summary>
        /// Input stability circle in the Γs plane: the load circle with ports 1 and 2 swapped.
        /// </summary>
        public SmithCircle CalculateStableSource(double f)
        {
            return StabilityCircle(f, s11, s22);
        }

        /// <summary>
        /// Constant noise figure circle for a noise figure of dB, with minimum fmin (dB), rn = ratio
        /// and optimum source reflection gammaOpt.
        /// </summary>
        public SmithNoiseCircle CalculateNoiseCircle(double f, double dB, double fmin, double ratio, GammaOpt gammaOpt)
        {
            Complex opt = gammaOpt.Complex.Value;
            double n = (Math.Pow(10, dB / 10) - Math.Pow(10, fmin / 10)) / (4 * ratio) * Math.Pow(Complex.Abs(1 + opt), 2);
            double radius = Math.Sqrt(n * (n + 1 - Math.Pow(opt.Magnitude, 2))) / (n + 1);
            return new SmithNoiseCircle(f, opt / (n + 1), radius, dB, fmin, ratio, gammaOpt);
        }

        /// <summary>
        /// Unilateral constant source gain circle.
        /// </summary>
        public SmithCircle CalculateSourceGainCircle(double f, double gain)
        {
            return UnilateralGainCircle(f, gain, s11);
        }

        /// <summary>
        /// Unilateral constant load gain circle.
        /// </summary>
        public SmithCircle CalculateLoadGainCircle(double f, double gain)
        {
            return UnilateralGainCircle(f, gain, s22);
        }

        /// <summary>
        /// Constant available power gain circle in the Γs plane.
        /// </summary>
        public SmithCircle CalculateAvailableGainCircle(double f, double gain)
        {
            return PowerGainCircle(f, gain, s11, s22);
        }

        /// <summary>
        /// Constant operating power gain circle in the ΓL plane.
        /// </summary>
        public SmithCircle CalculateOperatingPowerGainCircle(double f, double gain)
        {
            return PowerGainCircle(f, gain, s22, s11);
        }

        /// <summary>
        /// Stability circle in the plane of port sjj, where sii is the other port's reflection.
        /// </summary>
        private SmithCircle StabilityCircle(double f, Complex sjj, Complex sii)
        {
            double den = Math.Pow(sjj.Magnitude, 2) - Math.Pow(delta.Magnitude, 2);
            Complex center = Complex.Conjugate(sjj - delta * Complex.Conjugate(sii)) / den;
            return NewCircle(f, center, (s12 * s21).Magnitude / Math.Abs(den), 0);
        }

        /// <summary>
        /// gs = G·(1 − |S|²), C = gs·S* / (1 − (1 − gs)|S|²), R = √(1 − gs)(1 − |S|²) / (1 − (1 − gs)|S|²).
        /// </summary>
        private SmithCircle UnilateralGainCircle(double f, double gain, Complex s)
        {
            double s2 = Math.Pow(s.Magnitude, 2);
            double g = Math.Pow(10, gain / 10) * (1 - s2);
            double den = 1 - (1 - g) * s2;
            return NewCircle(f, g * Complex.Conjugate(s) / den, Math.Sqrt(1 - g) * (1 - s2) / den, gain);
        }

        /// <summary>
        /// g = G/|S21|², C = g·(sii − Δ·sjj*)* / (1 + g(|sii|² − |Δ|²)),
        /// R = √(1 − 2K|S12S21|g + |S12S21|²g²) / |1 + g(|sii|² − |Δ|²)|, with sii the reflection
        /// of the port whose plane the circle lies in.
        /// </summary>
        private SmithCircle PowerGainCircle(double f, double gain, Complex sii, Complex sjj)
        {
            double g = Math.Pow(10, gain / 10) / Math.Pow(s21.Magnitude, 2);
            double d2 = Math.Pow(delta.Magnitude, 2);
            double den = 1 + g * (Math.Pow(sii.Magnitude, 2) - d2);
            // 2K|S12S21| written out, so a unilateral part (S12 = 0) needs no K.
            double k2 = 1 - Math.Pow(s11.Magnitude, 2) - Math.Pow(s22.Magnitude, 2) + d2;
            double p = (s12 * s21).Magnitude;
            Complex center = g * Complex.Conjugate(sii - delta * Complex.Conjugate(sjj)) / den;
            return NewCircle(f, center, Math.Sqrt(1 - k2 * g + p * p * g * g) / Math.Abs(den), gain);
        }

        private SmithCircle NewCircle(double f, Complex center, double radius, double dB)
        {
            return new SmithCircle { Frequency = f, Center = new DataPoint(center.Real, center.Imaginary), Radius = radius, DB = dB };
        }
    }
}
