/*
 * Holds the two-port S, Y and Z matrix entries (ii, ij, ji, jj) as protected complex fields, plus
 * a one-port flag, for derived calculators to fill in.
 */
using System.Numerics;

namespace Peltania.Electronics
{
    /// <summary>
    /// Calculates S, Y and Z parameters.
    /// </summary>
    public class ParaCalculator
    {
        protected bool isOnePort;
        protected Complex sii;
        protected Complex sij;
        protected Complex sji;
        protected Complex sjj;
        protected Complex yii;
        protected Complex yij;
        protected Complex yji;
        protected Complex yjj;
        protected Complex zii;
        protected Complex zij;
        protected Complex zji;
        protected Complex zjj;
        /// <summary>
        /// Not set by the constructor, so it keeps the default complex zero.
        /// </summary>
        protected Complex z;
        
        public ParaCalculator()
        {
            this.isOnePort = false;
            sii = 0;
            sij = 0;
            sji = 0;
            sjj = 0;
            yii = 0;
            yij = 0;
            yji = 0;
            yjj = 0;
            zii = 0;
            zij = 0;
            zji = 0;
            zjj = 0;
        }
        
    }
}
