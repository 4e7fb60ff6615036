/*
 * Wraps System.Numerics.Complex so its parts can be edited and bound. Real and Imaginary keep
 * their own fields, and each change rebuilds the cached Value and raises notifications for the
 * part and for Value. Value is excluded from XML serialization, so only Real and Imaginary are
 * written, and setting them on load rebuilds Value.
 */
using System;
using System.Numerics;

namespace Peltania.Electronics
{
    public class ScientificComplex : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Every constructor and setter keeps this in step with real and imaginary; nothing writes
        /// it alone.
        /// </summary>
        System.Numerics.Complex value;

        [System.Xml.Serialization.XmlIgnore]
        public Complex Value { get { return value; } }

        private double real;
        private double imaginary;

        public double Real
        {
            get
            {
                return real;
            }
            set
            {
                // Equals is used, so assigning the current value raises nothing, and unlike ==,
                // NaN counts as equal to NaN. A real change raises Real and then Value.
                if (!real.Equals(value))
                {
                    real = value;
                    OnPropertyChanged("Real");

                    this.value = new Complex(value, this.value.Imaginary);
                    OnPropertyChanged("Value");
                }
            }
        }
        public double Imaginary
        {
            get
            {
                return imaginary;
            }
            set
            {
                if (!imaginary.Equals(value))
                {
                    imaginary = value;
                    OnPropertyChanged("Imaginary");

                    this.value = new Complex(this.value.Real, value);
                    OnPropertyChanged("Value");
                }
            }
        }

        

        public ScientificComplex()
        {
            this.Initialize();
        }

        public ScientificComplex(double real)
        {
            this.real = real;
            this.Initialize();
        }

        public ScientificComplex(double real, double imaginary)
        {
            this.real = real;
            this.imaginary = imaginary;
            this.Initialize();
        }

        /// <summary>
        /// Copies both parts directly instead of calling Initialize, which gives the same state.
        /// </summary>
        public ScientificComplex(Complex complex)
        {
            this.value = complex;
            this.real = complex.Real;
            this.imaginary = complex.Imaginary;
        }

        /// <summary>
        /// Rebuilds the cached Value from the fields; with the default zeros this gives 0 + 0i.
        /// </summary>
        private void Initialize()
        {
            value = new Complex(this.real, this.imaginary);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if ((handler != null))
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
