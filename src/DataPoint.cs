using System;
using System.Numerics;

namespace Peltania.Electronics
{
    /// <summary>
    /// Data point for scattering parameters.
    /// </summary>
    public class DataPoint
    {
        /// <summary>
        /// Frequency.
        /// </summary>
        double f;
        /// <summary>
        /// x-axis coordinate.
        /// </summary>
        double x;
        /// <summary>
        /// y-axis coordinate.
        /// </summary>
        double y;

        /// <summary>
        /// S-parameter z.
        /// </summary>
        private Complex z;

        /// <summary>
        /// Frequency.
        /// </summary>
        public double F
        {
            get
            {
                return f;
            }
        }

        /// <summary>
        /// x-axis coordinate.
        /// </summary>
        public double X
        {
            get
            {
                return x;
            }
        }

        /// <summary>
        /// y-axis coordinate.
        /// </summary>
        public double Y
        {
            get
            {
                return y;
            }
        }

        /// <summary>
        /// Data point scattering parameter.
        /// </summary>
        public Complex Z
        {
            get
            {
                return z;
            }
        }

        /// <summary>
        /// Real number.
        /// </summary>
        public double Real
        {
            get
            {
                return z.Real;
            }
        }

        /// <summary>
        /// Magnitude.
        /// </summary>
        public double Magnitude
        {
            get
            {
                return z.Magnitude;
            }
        }

        /// <summary>
        /// Imaginary number.
        /// </summary>
        public double Imaginary
        {
            get
            {
                return z.Imaginary;
            }
        }

        /// <summary>
        /// Phase angle.
        /// </summary>
        public double Phase
        {
            get
            {
                return z.Phase;
            }
        }

        /// <summary>
        /// Angle in degrees [-180 .. 180].
        /// </summary>
        public double Angle
        {
            get
            {
                // Converts the phase from radians to degrees; Atan2 keeps the result in the range
                // -180 to 180, matching the value of Phase.
                return Math.Atan2(z.Imaginary, z.Real) * 180 / Math.PI;
            }
        }

        /// <summary>
        /// Point Impedance = (1+S)/(1- S).
        /// </summary>
        public Complex Impedance
        {
            get
            {
                // Normalised impedance from the reflection coefficient, so it is relative to the
                // reference impedance. When z is exactly 1 the division is by zero.
                return (1+z) / (1-z);
            }
        }

        /// <summary>
        /// Get string of the impedance, ie. (1+j2)
        /// </summary>
        public string ImpedanceLabel
        {
            get
            {
                // Always puts the sign in front of j and shows the magnitude of the imaginary
                // part, so 1+2j prints as "(1+j2)" and 1-2j as "(1-j2)".
                Complex c = (1 + z) / (1 - z);
                if(c.Imaginary >= 0)
                    return string.Format("({0}+j{1})", c.Real, Math.Abs(c.Imaginary));
                else
                    return string.Format("({0}-j{1})", c.Real, Math.Abs(c.Imaginary));
            }
        }

        /// <summary>
        /// Real number part of impedance.
        /// </summary>
        public double ImpedanceReal
        {
            get
            {
                return ((1 + z) / (1 - z)).Real;
            }
        }

        /// <summary>
        /// Imaginary number part of impedance.
        /// </summary>
        public double ImpedanceImaginary
        {
            get
            {
                return ((1 + z) / (1 - z)).Imaginary;
            }
        }

        /// <summary>
        /// Constructor data point by 2 params.
        /// </summary>
        /// <param name="x">x coordinate.</param>
        /// <param name="y">y coordinate.</param>
        public DataPoint(double x, double y)
        {
            // This overload has no separate frequency, so F takes the x coordinate.
            f = x;
            this.x = x;
            this.y = y;
            z = new Complex(x, y);
        }

        /// <summary>
        /// Constructor data point by 3 params.
        /// </summary>
        /// <param name="f">Frequency.</param>
        /// <param name="x">x coordinate.</param>
        /// <param name="y">y coordinate.</param>
        public DataPoint(double f, double x, double y)
        {
            this.f = f;
            this.x = x;
            this.y = y;

            // The complex value is built from the coordinates, so Real and Imaginary match X and
            // Y.
            z = new Complex(x, y);
        }

        /// <summary>
        /// Constructor data point by 3 params.
        /// </summary>
        /// <param name="x">x coordinate.</param>
        /// <param name="y">y coordinate.</param>
        /// <param name="z">scattering parameter.</param>
        public DataPoint(double x, double y, Complex z)
        {
            // F takes x here as well; z comes in separately and need not match (x, y).
            f = x;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Get string of this object, ie. (x,y).
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("({0},{1})", this.x, this.y);
        }
    }
}
