/*
 * Stores sampled points as four parallel arrays, indexed alike, and estimates a point at any
 * frequency by natural cubic spline interpolation of Y and of the real and imaginary parts of Z.
 * FitForPoint rebuilds all three splines on every call, so the arrays are the only state kept
 * between calls.
 */
using MathNet.Numerics.Interpolation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;

namespace Peltania.Electronics
{
    public class CurveFitter : Symbol, INotifyPropertyChanged
    {
        private double[] frequencies;
        private double[] y;
        private double[] zReal;
        private double[] zImag;

        public CurveFitter(List<DataPoint> points)
        {
            // Each array holds one entry per input point, and index i in all four arrays refers to
            // points[i].
            this.frequencies = new double[points.ToArray().Length];
            this.y = new double[points.ToArray().Length];
            this.zReal = new double[points.ToArray().Length];
            this.zImag = new double[points.ToArray().Length];
            for (int i = 0; i < this.frequencies.Length; i++)
            {
                this.frequencies[i] = points[i].X;
                this.y[i] = points[i].Y;
                this.zReal[i] = points[i].Z.Real;
                this.zImag[i] = points[i].Z.Imaginary;
            }
        }

        public DataPoint FitForPoint(double frequency)
        {
            try
            {
                CubicSpline ySpline, zRealSpline, zImagSpline;
                ySpline = CubicSpline.InterpolateNatural(this.frequencies, y);
                zRealSpline = CubicSpline.InterpolateNatural(this.frequencies, zReal);
                zImagSpline = CubicSpline.InterpolateNatural(this.frequencies, zImag);

                double valueAtY = ySpline.Interpolate(frequency);
                double valueAtZReal = zRealSpline.Interpolate(frequency);
                double valueAtZImag = zImagSpline.Interpolate(frequency);
                // The two interpolated parts are joined into one complex Z at the requested
                // frequency.
                var cmplxZ = new Complex(valueAtZReal, valueAtZImag);

                return new DataPoint(frequency, valueAtY, cmplxZ);
            }
            catch
            {
                // Any exception while building or evaluating the splines yields null instead of a
                // point, so callers must check for null.
                return null;
            }
        }
    }
}
