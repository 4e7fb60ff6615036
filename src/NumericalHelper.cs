using System;
using System.Numerics;

namespace Peltania.Electronics
{
    public class NumericalHelper
    {
        /// <summary>
        /// wrapper for the f(x) equation function
        /// </summary>
        /// <param name="x"> variable for function f(x)</param>
        public static double FevalF(double x, double U, double c1)
        {
            // The integrand is singular at x = 1 and x = c1; limits must avoid both.
            return (Math.Sqrt((Math.Pow(U, 2) - Math.Pow(x, 2)) / (Math.Pow(c1, 2) - Math.Pow(x, 2))) / (1 - Math.Pow(x, 2)));
        }


        /// <summary>
        /// wrapper for the s(x) equation function
        /// </summary>
        /// <param name="x">variable for function s(x)</param>
        public static double FevalS(double x, double a1, double c1)
        {
            // Used for the G integral; it stays finite on all real x when c1 is nonzero.
            double weight = 1 / (1 + Math.Pow(x, 2));
            double numerator = Math.Pow(a1, 2) + Math.Pow(x, 2);
            double denominator = Math.Pow(c1, 2) + Math.Pow(x, 2);
            return weight * Math.Sqrt(numerator / denominator);
        }


        /// <summary>
        /// Numerical integration method for evaluating the definite integral I
        /// </summary>
        /// <param name="a">value for integral lower limit </param>
        /// <param name="b">value for integral upper limit</param>
        /// <param name="n">value for number of partitions to be assume for simpson's 38 rule</param>
        public static double simpson38_Stripline(double a, double b, double n, double c1)
        {
            double h, I, x;
            // Simpson's 3/8 rule needs n to be a multiple of 3, e.g. n = 30 gives step (b-a)/30.
            h = (b - a) / n;
            I = FevalF(a, b, c1);
            // Interior points at indices 1 and 2 mod 3 get weight 3 and multiples of 3 get weight
            // 2, weighted as 1 3 3 2 3 3 2 ... 1.
            for (double i = 1; i <= n - 2; i += 3)
            {
                x = a + i * h;
                double xplus1 = a + (i + 1) * h;
                double f = FevalF(x, b, c1);
                double fnext = FevalF(xplus1, b, c1);
                I = I + 3 * (f + fnext);
            }
            for (double i = 3; i <= n - 3; i += 3)
            {
                x = a + i * h;
                double f = FevalF(x, b, c1);
                I = I + 2 * f;
            }
            // The upper limit is also passed as U, so at x = b the numerator under the root is
            // zero.
            I = I + FevalF(b, b, c1);
            return 0.375 * h * I;
        }


        /// <summary>
        /// Numerical integration method for evaluating the definite integral G
        /// </summary>
        /// <param name="a">value for integral lower limit </param>
        /// <param name="b">value for integral upper limit</param>
        /// <param name="n">value for number of partitions to be assume for simpson's 38 rule</param>
        public static Complex simpson38_StriplineG(double a, double b, double n, double c1, double a1)
        {
            Complex h = 0,
                 I = 0,
                 x = 0,
                 xplus1 = 0;
            // A complex h is used only so that the final product is Complex; all samples are real.
            h = (b - a) / n;
            I = FevalS(a, a1, c1);

            for (double i = 1; i <= n - 2; i += 3)
            {
                x = (a + i * h);
                xplus1 = (a + (i + 1) * h);
                Complex f = FevalS(x.Real, a1, c1);
                Complex fnext = FevalS(xplus1.Real, a1, c1);
                I += 3 * (f + fnext);
            }
                for (double i = 3; i <= n - 3; i += 3)
            {
                x = a + i * h;
                Complex f = FevalS(x.Real, a1, c1);
                I += 2 * f;
            }
            // With limits 0 to 10000 and n = 1,000,000 the step is 0.01, truncating a tail that
            // decays as 1/x².
            I += FevalS(b, a1, c1);
            return 0.375 * h * I;
        }


        /// <summary>
        /// Numerical method for finding the root of a continuous function in a specified interval: f(a) * f(b) < 0.
        /// </summary>
        /// <param name="c1">a value needed for the functions f(x) and s(x)</param>
        /// <param name="r">equal to the value of impedance of the notch to be designed in Ohms</param>
        /// <param name="b">equals to substrate dielectric height</param>
        /// <param name="t">equals to substrate conductor length</param>
        /// <returns>a set of a complex, refer to step 12 of the "Stripline Notch Filter Design.pdf" file</returns>
        public static Complex Bisection(double c1, double r, double b, double t)
        {
            //counter
            int k = 0;

            //flag variables
            double ai = 0;
            double fi = 0;

            //step 5
            double a = 0, b2 = 0, fa = 0, fb = 0;
            // Bracket search over a = 1-10^-k, b2 = 1-10^-(k+1), moving toward the singularity at
            // 1; e.g. k = 1 gives 0.9 and 0.99.
            for (k = 0; k <= 40; k++)
            {
                a = 1 - Math.Pow(10, -k);
                b2 = 1 - Math.Pow(10, -k - 1);
                fa = (2 * Math.Sqrt((Math.Pow(c1, 2) - 1) / (1 - Math.Pow(a, 2))) * simpson38_Stripline(0, a, 30, c1) / Math.PI - r);
                fb = (2 * Math.Sqrt((Math.Pow(c1, 2) - 1) / (1 - Math.Pow(b2, 2))) * simpson38_Stripline(0, b2, 30, c1) / Math.PI - r);

                if (fa * fb < 0)
                {
                    break;
                }
                else if (k == 40)
                {
                    // Returning 0 signals that no sign change was found within 41 brackets.
                    return 0;
                }

            }

            //Steps 6-8
            double c, fc;
            int steps = 0;
            do
            {
                c = (a + b2) / 2;
                fc = (2 * Math.Sqrt((Math.Pow(c1, 2) - 1) / (1 - Math.Pow(c, 2))) * simpson38_Stripline(0, c, 30, c1) / Math.PI - r);
                ai = c;
                fi = fc;
                // The loop stops on residual size, or after 100 halvings, when the bracket has
                // shrunk to one double near the steep singularity and the tolerance is out of
                // reach; the last midpoint is then taken.
                if (Math.Abs(fi) < 0.00002)
                {
                    break;
                }
                else if (fc * fa > 0)
                {
                    a = c;
                    fa = fc;
                }
                else if (fc * fb > 0)
                {
                    b2 = c;
                    fb = fc;
                }
            }
            while (Math.Abs(fi) >= 0.00002 && ++steps < 100);

            //Steps 9-15
            return ((2 * (b - t) * Math.Sqrt((Math.Pow(c1, 2) - 1) / (1 - Math.Pow(ai, 2)))) * simpson38_StriplineG(0, 10000, 1000000, c1, ai) / Math.PI);
        }
    }
}
