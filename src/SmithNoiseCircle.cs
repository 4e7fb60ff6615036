/*
 * Holds one noise circle for a Smith chart at a given frequency. It stores the circle's center and
 * radius, plus the dB level, minimum noise figure, ratio and optimum reflection data passed in,
 * all exposed read-only.
 */
using System;

namespace Peltania.Electronics
{
    public class SmithNoiseCircle : SmithCircle
    {
        private double dB;
        private double fmin;
        private double ratio;
        private GammaOpt opt;


        public override double DB
        {
            get
            {
                return dB;
            }
        }

        public double Fmin
        {
            get
            {
                return fmin;
            }
        }

        public double Ratio
        {
            get
            {
                return ratio;
            }
        }

        public GammaOpt Opt
        {
            get
            {
                return opt;
            }
        }

        public SmithNoiseCircle(double frequency, System.Numerics.Complex center, double radius, double dB, double Fmin, double ratio, GammaOpt opt)
        {
            Frequency = frequency;
            // The complex center is split into real and imaginary plot coordinates.
            Center = new DataPoint(center.Real, center.Imaginary);
            // A negative radius from the caller is stored as its magnitude, so -0.3 becomes 0.3.
            Radius = Math.Abs(radius);
            this.dB = dB;
            this.fmin = Fmin;
            this.ratio = ratio;
            this.opt = opt;
        }



    }
}
