// Stand-in for the MathNet.Symbolics library, which the package registry here does not serve:
// the numeric result of an evaluation, written from the callers in src/.
using System;
using System.Numerics;

namespace MathNet.Symbolics
{
    /// <summary>
    /// A real or complex number, or one of the special values Undef, PosInf, NegInf and
    /// ComplexInf. The special values are single instances, so they compare with ==.
    /// </summary>
    public sealed class FloatingPoint
    {
        private enum Kind
        {
            Real, Complex, Undef, PosInf, NegInf, ComplexInf
        }

        public static readonly FloatingPoint Undef = new FloatingPoint(Kind.Undef, double.NaN);
        public static readonly FloatingPoint PosInf = new FloatingPoint(Kind.PosInf, double.PositiveInfinity);
        public static readonly FloatingPoint NegInf = new FloatingPoint(Kind.NegInf, double.NegativeInfinity);
        public static readonly FloatingPoint ComplexInf = new FloatingPoint(Kind.ComplexInf, new Complex(double.PositiveInfinity, double.PositiveInfinity));

        private readonly Kind kind;
        private readonly Complex value;

        private FloatingPoint(Kind kind, Complex value)
        {
            this.kind = kind;
            this.value = value;
        }

        public static implicit operator FloatingPoint(double x) => new FloatingPoint(Kind.Real, x);

        /// <summary>
        /// Gives a complex value even when the imaginary part is 0.
        /// </summary>
        public static implicit operator FloatingPoint(Complex z) => new FloatingPoint(Kind.Complex, z);

        public bool IsReal => this.kind == Kind.Real;
        public bool IsComplex => this.kind == Kind.Complex;
        public bool IsUndef => this.kind == Kind.Undef;
        public bool IsPosInf => this.kind == Kind.PosInf;
        public bool IsNegInf => this.kind == Kind.NegInf;
        public bool IsComplexInf => this.kind == Kind.ComplexInf;

        /// <summary>
        /// The value of a real, or of a complex whose imaginary part is 0.
        /// </summary>
        public double RealValue
        {
            get
            {
                if (this.IsReal || (this.IsComplex && this.value.Imaginary == 0))
                    return this.value.Real;
                throw new InvalidOperationException("Not a real number.");
            }
        }

        /// <summary>
        /// The value of a real or complex; the special values have none.
        /// </summary>
        public Complex ComplexValue
        {
            get
            {
                if (this.IsReal || this.IsComplex)
                    return this.value;
                throw new InvalidOperationException("Not a finite number.");
            }
        }

        /// <summary>
        /// The value the evaluator computes with, infinities included; real infinities count as
        /// real, which arithmetic keeps real.
        /// </summary>
        internal Complex Value => this.value;
        internal bool IsRealLike => this.IsReal || this.IsPosInf || this.IsNegInf;

        /// <summary>
        /// Maps NaN to Undef and infinities to the special values, and a complex with imaginary
        /// part 0 to a real.
        /// </summary>
        internal FloatingPoint Normalize()
        {
            if (this.kind != Kind.Real && this.kind != Kind.Complex)
                return this;
            double re = this.value.Real;
            double im = this.value.Imaginary;
            if (double.IsNaN(re) || double.IsNaN(im))
                return Undef;
            if (double.IsInfinity(re) || double.IsInfinity(im))
                return im != 0 ? ComplexInf : re > 0 ? PosInf : NegInf;
            return this.kind == Kind.Complex && im == 0 ? re : this;
        }
    }
}
