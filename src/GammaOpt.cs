namespace Peltania.Electronics
{
    using System;
    using System.ComponentModel;
    using System.Numerics;
    using System.Xml.Serialization;

    /// <summary>
    /// Acts as a utility class for retaining the gammaopt value.
    /// </summary>
    public class GammaOpt : INotifyPropertyChanged
    {
        private double real;
        /// <summary>
        /// Gets/Sets the real value of the coefficient
        /// </summary>
        public double Real 
        {
            get 
            { 
                return this.real; 
            } 
            set 
            { 
                // Real and Imaginary route through Complex so that magnitude and angle are
                // recomputed as well.
                if (!this.real.Equals(value))
                {
                    this.real = value; 
                    this.OnPropertyChanged("Real");
                    this.Complex = new ScientificComplex(value, this.complex.Imaginary);
                    this.OnPropertyChanged("Complex");
                }
            } 
        }

        private double imaginary;
        /// <summary>
        /// Gets/Sets the imaginary value of the coefficient.
        /// </summary>
        public double Imaginary
        {
            get 
            { 
                return this.imaginary; 
            } 
            set 
            { 
                if (!this.imaginary.Equals(value))
                {
                    this.imaginary = value; 
                    this.OnPropertyChanged("Imaginary");
                    this.Complex = new ScientificComplex(this.complex.Real, value);
                    this.OnPropertyChanged("Complex");
                }
            } 
        }

        private ScientificComplex complex;
        [XmlIgnore()]
        public ScientificComplex Complex 
        { 
            get 
            { 
                return this.complex; 
            } 
            set 
            { 
                // Both branches do the same work. The setter copies values into the existing
                // instance rather than replacing it, which keeps the complex_PropertyChanged
                // subscription attached.
                if(this.complex != null)
                {
                    if (!this.complex.Equals(value))
                    {
                        ScientificComplex newGamma = value;
                        this.complex.Real = newGamma.Real;
                        this.complex.Imaginary = newGamma.Imaginary;
                        this.OnPropertyChanged("Complex");
                        this.real = newGamma.Real;
                        this.OnPropertyChanged("Real");
                        this.imaginary = newGamma.Imaginary;
                        this.OnPropertyChanged("Imaginary");
                        this.ToMagnitudeAngle(this.complex.Real, this.complex.Imaginary);
                        this.OnPropertyChanged("Magnitude");
                        this.OnPropertyChanged("Angle");
                    }
                }
                else
                {
                    ScientificComplex newGamma = value;
                    this.complex.Real = newGamma.Real;
                    this.complex.Imaginary = newGamma.Imaginary;
                    this.OnPropertyChanged("Complex");
                    this.real = newGamma.Real;
                    this.OnPropertyChanged("Real");
                    this.imaginary = newGamma.Imaginary;
                    this.OnPropertyChanged("Imaginary");
                    this.ToMagnitudeAngle(this.complex.Real, this.complex.Imaginary);
                    this.OnPropertyChanged("Magnitude");
                    this.OnPropertyChanged("Angle");
                }
            } 
        } 

        private double magnitude;
        [XmlIgnore()]
        public double Magnitude 
        { 
            get { return this.magnitude; }
            set 
            { 
                if (!this.magnitude.Equals(value))
                {
                    this.magnitude = value;
                    this.OnPropertyChanged("Magnitude");
                    // Magnitude and Angle write into the shared complex. Its change event, if
                    // raised, refreshes real, imaginary and re-derives magnitude and angle.
                    Complex newG = this.ToComplex(this.magnitude, this.angle);
                    this.complex.Real = newG.Real;
                    this.complex.Imaginary = newG.Imaginary;
                    this.OnPropertyChanged("Complex");
                }
            } 
        }

        private double angle;
        [XmlIgnore()]
        public double Angle 
        { 
            get { return this.angle; } 
            set 
            { 
                if (!this.angle.Equals(value))
                {
                    this.angle = value;
                    this.OnPropertyChanged("Angle");
                    Complex newG = this.ToComplex(this.magnitude, this.angle);
                    this.complex.Real = newG.Real;
                    this.complex.Imaginary = newG.Imaginary;
                    this.OnPropertyChanged("Complex");

                }
            } 
        }

        /// <summary>
        /// Initializes the gammaopt variable.
        /// </summary>
        public GammaOpt()
        {
            this.real = 0.0;
            this.imaginary = 0.0;
            this.complex = new ScientificComplex();
            this.magnitude = 0.0;
            this.angle = 0.0;
            this.complex.PropertyChanged += this.complex_PropertyChanged;
        }

        /// <summary>
        /// Initializes the gammaopt variable with a complex value.
        /// </summary>
        /// <param name="complex">Complex value to assign to gammaopt</param>
        public GammaOpt(Complex complex)
        {
            this.real = 0.0;
            this.imaginary = 0.0;
            this.complex = new ScientificComplex();
            // The Complex setter is used so real, imaginary, magnitude and angle are all filled
            // in. The handler is attached afterwards, so these setup writes do not fire it.
            this.Complex = new ScientificComplex(complex);
            this.ToMagnitudeAngle(complex.Real, complex.Imaginary);
            this.complex.PropertyChanged += this.complex_PropertyChanged;
        }

        /// <summary>
        /// Initializes the gammaopt variable with a givne magnitude and angle.
        /// </summary>
        /// <param name="magnitude">Magnitude to assign to the gammaopt</param>
        /// <param name="angle">The angle to assign to the gammaopt</param>
        public GammaOpt(double magnitude, double angle)
        {
            this.real = 0.0;
            this.imaginary = 0.0;
            this.magnitude = magnitude;
            this.angle = angle;
            this.complex = new ScientificComplex();
            // This goes through the Complex setter, which recomputes magnitude and angle from the
            // rectangular result and so overwrites the values passed in. A negative magnitude
            // thereby becomes positive.
            this.Complex = new ScientificComplex(this.ToComplex(magnitude, angle));
            this.complex.PropertyChanged += this.complex_PropertyChanged;
        }

        /// <summary>
        /// Converts the given real and imaginary values to a magnitude angle.
        /// </summary>
        /// <param name="real">Real value</param>
        /// <param name="im">Imaginary value</param>
        private void ToMagnitudeAngle(double real, double im)
        {
            // Angle is in degrees from Atan2, in the range -180 to 180. For example, 0.6+0.8j
            // gives magnitude 1 and about 53.13 degrees.
            this.magnitude = Math.Sqrt(real * real + im * im);
            double rads = Math.Atan2(im, real);
            this.angle = rads * 180 / Math.PI;
        }

        /// <summary>
        /// Converts a mag/angle pair to a complex number pair.
        /// </summary>
        /// <param name="magnitude">Magnitude to convert</param>
        /// <param name="angle">Angle to convert in degrees</param>
        private Complex ToComplex(double magnitude, double angle)
        {
            double rads = Math.PI * angle / 180;
            // A negative magnitude is taken by its absolute value, so it does not flip the phase.
            double real = Math.Abs(magnitude) * Math.Cos(rads);
            double imaginary = Math.Abs(magnitude) * Math.Sin(rads);
            return new Complex(real, imaginary);
        }

        /// <summary>
        /// Gets the string in the form of {Complex}({Magnitude}|{Angle})
        /// </summary>
        /// <returns>String of the gammaopt</returns>
        public override string ToString()
        {
            // With a zero imaginary part only the real part and the polar form are shown. For
            // example, this gives "0.5(0.5ㄥ0°)".
            if (this.complex.Imaginary == 0.0)
            {
                return string.Format("{0}({2}ㄥ{3}°)", this.complex.Real,
                   Math.Abs(this.complex.Imaginary), this.magnitude, this.angle);
            }
            else if (this.complex.Imaginary > 0)
            {
               return string.Format("{0}+{1}j({2}ㄥ{3}°)", this.complex.Real, 
                  Math.Abs(this.complex.Imaginary), this.magnitude, this.angle);
            }
            else
            {
                return string.Format("{0}-{1}j({2}ㄥ{3}°)", this.complex.Real,
                   Math.Abs(this.complex.Imaginary), this.magnitude, this.angle); 
            }
            
        }

        /// <summary>
        /// Property change event for the comlpex value of the gamma opt.
        /// </summary>
        /// <param name="sender">Complex variable</param>
        /// <param name="e">Property changed event args</param>
        private void complex_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change on the shared complex, from outside or from the polar setters, resyncs
            // every cached form.
            this.real = this.complex.Real;
            this.OnPropertyChanged("Real");
            this.imaginary = this.complex.Imaginary;
            this.OnPropertyChanged("Imaginary");
            this.ToMagnitudeAngle(this.complex.Real, this.complex.Imaginary);
            this.OnPropertyChanged("Magnitude");
            this.OnPropertyChanged("Angle");
        }

        /// <summary>
        /// Property change event handler object.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies attached functions that an event has ocurred.
        /// </summary>
        /// <param name="propertyName">Property that was changed.</param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
