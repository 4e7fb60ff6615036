// Stand-in for the Meta.Numerics library, which the package registry here does not serve: the
// complete elliptic integral of the first kind, written from the callers in src/.
using System;

namespace Meta.Numerics.Functions
{
    /// <summary>
    /// Special functions.
    /// </summary>
    public static class AdvancedMath
    {
        /// <summary>
        /// The complete elliptic integral of the first kind in the modulus k (not m = k²),
        /// computed by the arithmetic-geometric mean: K(0) = π/2, K(1) = +∞.
        /// </summary>
        public static double EllipticK(double k)
        {
            if (!(k >= 0 && k <= 1))
                throw new ArgumentOutOfRangeException(nameof(k));
            if (k == 1)
                return double.PositiveInfinity;
            double a = 1;
            double b = Math.Sqrt(1 - k * k);
            while (Math.Abs(a - b) > 1e-15 * a)
            {
                double mean = (a + b) / 2;
                b = Math.Sqrt(a * b);
                a = mean;
            }
            return Math.PI / (2 * a);
        }
    }
}
