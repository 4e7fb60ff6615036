using System.Numerics;

namespace Peltania.Electronics
{
    /// <summary>
    /// Converts the two-port Z parameters zii, zij, zji, zjj with reference impedance z into S
    /// parameters, and into Y parameters after ConvertYPara.
    /// </summary>
    public class ZParaCalculator : ParaCalculator
    {
        public Complex Zii { get { return this.zii; } }
        public Complex Zij { get { return this.zij; } }
        public Complex Zji { get { return this.zji; } }
        public Complex Zjj { get { return this.zjj; } }

        /// <summary>
        /// Zero until ConvertYPara has run.
        /// </summary>
        public Complex Yii { get { return this.yii; } }
        public Complex Yij { get { return this.yij; } }
        public Complex Yji { get { return this.yji; } }
        public Complex Yjj { get { return this.yjj; } }

        /// <summary>
        /// With zero zij, zji and zjj (a one-port) this is (zii - z) / (zii + z).
        /// </summary>
        public Complex Sii
        {
            get { return ((this.zii - this.z) * (this.zjj + this.z) - this.zij * this.zji) / Den(); }
        }
        public Complex Sij
        {
            get { return 2 * this.z * this.zij / Den(); }
        }
        public Complex Sji
        {
            get { return 2 * this.z * this.zji / Den(); }
        }
        public Complex Sjj
        {
            get { return ((this.zii + this.z) * (this.zjj - this.z) - this.zij * this.zji) / Den(); }
        }

        /// <summary>
        /// Z parameters of the two-port with ABCD parameters a, b, c, d. A one-port passes its
        /// impedance as a series element (1, Z, 0, 1), so that Zii = b/d = Z.
        /// </summary>
        public ZParaCalculator(bool isOnePort, Complex a, Complex b, Complex c, Complex d)
        {
            this.isOnePort = isOnePort;
            if (isOnePort)
            {
                this.zii = b / d;
                return;
            }
            this.zii = a / c;
            this.zij = (a * d - b * c) / c;
            this.zji = 1 / c;
            this.zjj = d / c;
        }

        public ZParaCalculator(bool isOnePort, Complex zii, Complex zij, Complex zji, Complex zjj, Complex z)
        {
            this.isOnePort = isOnePort;
            this.zii = zii;
            this.zij = zij;
            this.zji = zji;
            this.zjj = zjj;
            this.z = z;
        }

        /// <summary>
        /// Y is the inverse of Z; for a one-port, 1/zii.
        /// </summary>
        public void ConvertYPara()
        {
            if (isOnePort)
            {
                this.yii = 1 / this.zii;
                return;
            }
            Complex det = this.zii * this.zjj - this.zij * this.zji;
            this.yii = this.zjj / det;
            this.yij = -this.zij / det;
            this.yji = -this.zji / det;
            this.yjj = this.zii / det;
        }

        private Complex Den()
        {
            return (this.zii + this.z) * (this.zjj + this.z) - this.zij * this.zji;
        }
    }
}
