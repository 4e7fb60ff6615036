using System.Numerics;

namespace Peltania.Electronics
{
    /// <summary>
    /// Converts the two-port Y parameters yii, yij, yji, yjj with reference impedance z into S
    /// parameters, and into Z parameters after ConvertZPara.
    /// </summary>
    public class YParaCalculator : ParaCalculator
    {
        public Complex Yii { get { return this.yii; } }
        public Complex Yij { get { return this.yij; } }
        public Complex Yji { get { return this.yji; } }
        public Complex Yjj { get { return this.yjj; } }

        /// <summary>
        /// Zero until ConvertZPara has run.
        /// </summary>
        public Complex Zii { get { return this.zii; } }
        public Complex Zij { get { return this.zij; } }
        public Complex Zji { get { return this.zji; } }
        public Complex Zjj { get { return this.zjj; } }

        /// <summary>
        /// With zero yij, yji and yjj (a one-port) this is (1 - z·yii) / (1 + z·yii).
        /// </summary>
        public Complex Sii
        {
            get { return ((1 - this.z * this.yii) * (1 + this.z * this.yjj) + this.z * this.z * this.yij * this.yji) / Den(); }
        }
        public Complex Sij
        {
            get { return -2 * this.z * this.yij / Den(); }
        }
        public Complex Sji
        {
            get { return -2 * this.z * this.yji / Den(); }
        }
        public Complex Sjj
        {
            get { return ((1 + this.z * this.yii) * (1 - this.z * this.yjj) + this.z * this.z * this.yij * this.yji) / Den(); }
        }

        /// <summary>
        /// Y parameters of the two-port with ABCD parameters a, b, c, d. A one-port passes its
        /// impedance as a series element (1, Z, 0, 1), so that Yii = d/b = 1/Z.
        /// </summary>
        public YParaCalculator(Complex a, Complex b, Complex c, Complex d)
        {
            this.yii = d / b;
            this.yij = -(a * d - b * c) / b;
            this.yji = -1 / b;
            this.yjj = a / b;
        }

        public YParaCalculator(bool isOnePort, Complex yii, Complex yij, Complex yji, Complex yjj, Complex z)
        {
            this.isOnePort = isOnePort;
            this.yii = yii;
            this.yij = yij;
            this.yji = yji;
            this.yjj = yjj;
            this.z = z;
        }

        /// <summary>
        /// Z is the inverse of Y; for a one-port, 1/yii.
        /// </summary>
        public void ConvertZPara()
        {
            if (isOnePort)
            {
                this.zii = 1 / this.yii;
                return;
            }
            Complex det = this.yii * this.yjj - this.yij * this.yji;
            this.zii = this.yjj / det;
            this.zij = -this.yij / det;
            this.zji = -this.yji / det;
            this.zjj = this.yii / det;
        }

        private Complex Den()
        {
            return (1 + this.z * this.yii) * (1 + this.z * this.yjj) - this.z * this.z * this.yij * this.yji;
        }
    }
}
