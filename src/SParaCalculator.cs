/*
 * Converts scattering parameters into admittance (Y) and impedance (Z) parameters for a one-port
 * or two-port network, using one reference impedance z for every port. The constructor stores the
 * four S-parameters and z, and each property recomputes its value from those stored values on
 * every read. For one-port input only Yii and Zii have a separate branch. The two-port formulas
 * share the denominators (1+sii)(1+sjj) - sij*sji for Y and (1-sii)(1-sjj) - sij*sji for Z.
 */
using System.Numerics;

namespace Peltania.Electronics
{
    public class SParaCalculator:ParaCalculator
    {
        public System.Numerics.Complex Yii
        {
            get
            {
                // One-port admittance is (1 - S)/(z(1 + S)); with sii 0.2 and z 50 this gives
                // 0.8/60, about 0.0133, which is 1/75.
                if (isOnePort)
                {
                    return (( new Complex(1, 0)- this.sii) / (this.z*(new Complex(1, 0) + this.sii)));
                }

                // Two-port Y11 also depends on sjj and on the product sij*sji. For a matched
                // network with all S zero and z 50, num is 1, den is 50, and Yii is 0.02.
                Complex num = (new Complex(1, 0) - this.sii) * (new Complex(1, 0) + this.sjj) + this.sij * this.sji;
                Complex den = this.z * ((new Complex(1, 0) + this.sii) * (new Complex(1, 0) + this.sjj) - this.sij * this.sji);
                return (num / den);
            }
        }
        public System.Numerics.Complex Yij
        {
            get
            {
                // Off-diagonal terms carry only their own transfer parameter, so sij and sji stay
                // separate and a non-reciprocal network gives a Yij different from Yji.
                Complex num = new Complex(-2, 0) * this.sij;
                Complex den = this.z * ((new Complex(1, 0) + this.sii) * (new Complex(1, 0) + this.sjj) - this.sij * this.sji);
                return (num / den);
            }
        }
        public System.Numerics.Complex Yji
        {
            get
            {
                Complex num = new Complex(-2, 0) * this.sji;
                Complex den = this.z * ((new Complex(1, 0) + this.sii) * (new Complex(1, 0) + this.sjj) - this.sij * this.sji);
                return (num / den);
            }
        }
        public System.Numerics.Complex Yjj
        {
            get
            {
                Complex num = ((new Complex(1, 0) + this.sii) * (new Complex(1, 0) - this.sjj) + this.sij * this.sji);
                Complex den = this.z * ((new Complex(1, 0) + this.sii) * (new Complex(1, 0) + this.sjj) - this.sij * this.sji);
                return (num / den);
            }
        }

        public System.Numerics.Complex Zii
        {
            get
            {
                if (isOnePort)
                {
                    // Inverse of the one-port Yii: sii 0.2 and z 50 give 50*1.2/0.8 = 75. At sii =
                    // 1 the denominator is zero.
                    return (this.z * (new Complex(1, 0) + this.sii)) / (new Complex(1, 0) - this.sii);
                }

                Complex num = ((new Complex(1, 0) + this.sii) * (new Complex(1, 0) - this.sjj) + this.sij * this.sji);
                Complex den = ((new Complex(1, 0) - this.sii) * (new Complex(1, 0) - this.sjj) - this.sij * this.sji);
                return (this.z * num / den);
            }
        }

        public System.Numerics.Complex Zij
        {
            get
            {
                // Unlike Yij, the sign is positive and z multiplies the numerator; with sij 0 the
                // result is 0.
                Complex num = new Complex(2, 0) * this.sij;
                Complex den = ((new Complex(1, 0) - this.sii) * (new Complex(1, 0) - this.sjj) - this.sij * this.sji);
                return (this.z * num / den);
            }
        }

        public System.Numerics.Complex Zji
        {
            get
            {
                Complex num = new Complex(2, 0) * this.sji;
                Complex den = ((new Complex(1, 0) - this.sii) * (new Complex(1, 0) - this.sjj) - this.sij * this.sji);
                return (this.z * num / den);
            }
        }

        public System.Numerics.Complex Zjj
        {
            get
            {
                Complex num = ((new Complex(1, 0) - this.sii) * (new Complex(1, 0) + this.sjj) + this.sij * this.sji);
                Complex den = ((new Complex(1, 0) - this.sii) * (new Complex(1, 0) - this.sjj) - this.sij * this.sji);
                return (this.z * num / den);
            }
        }

        public SParaCalculator(bool isOnePort, System.Numerics.Complex sii, System.Numerics.Complex sij, System.Numerics.Complex sji, System.Numerics.Complex sjj, System.Numerics.Complex z)
        {
            this.isOnePort = isOnePort;
            this.sii = sii;
            this.sij = sij;
            this.sji = sji;
            this.sjj = sjj;
            this.z = z;
        }
    }
}
