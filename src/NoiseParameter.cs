/*
 * Holds a frequency, a dB value, a minimum, a ratio and a GammaOpt object, and raises
 * PropertyChanged for a property only when its value actually changes. Each setter compares the
 * incoming value with the stored one and assigns and notifies only on a difference, so assigning
 * the same value again stays silent.
 */
namespace Peltania.Electronics {
    using System;
    using System.ComponentModel;
        
    
    public class NoiseParameter : INotifyPropertyChanged {
        
        private double frequencyField;        
        private double dbField;        
        private double minField;        
        private double ratioField;
        private GammaOpt gammaOptField;

        public NoiseParameter() {
            // GammaOpt starts as a fresh instance, so the GammaOpt setter normally takes the
            // comparison branch rather than the null branch.
            this.gammaOptField = new GammaOpt();
        }
        
        public double Frequency {
            get {
                return this.frequencyField;
            }
            set {
                // double.Equals treats two NaN values as equal, so assigning NaN over NaN raises
                // no event, whereas == would report them unequal.
                if ((this.frequencyField.Equals(value) != true)) {
                    this.frequencyField = value;
                    this.OnPropertyChanged("Frequency");
                }
            }
        }

        public double dB {
            get {
                return this.dbField;
            }
            set {
                if ((this.dbField.Equals(value) != true)) {
                    this.dbField = value;
                    this.OnPropertyChanged("dB");
                }
            }
        }

        public double Min {
            get {
                return this.minField;
            }
            set {
                if ((this.minField.Equals(value) != true)) {
                    this.minField = value;
                    this.OnPropertyChanged("Min");
                }
            }
        }

        public double Ratio {
            get {
                return this.ratioField;
            }
            set {
                if ((this.ratioField.Equals(value) != true)) {
                    this.ratioField = value;
                    this.OnPropertyChanged("Ratio");
                }
            }
        }

        public GammaOpt GammaOpt {
            get {
                return this.gammaOptField;
            }
            set {
                // The null test guards the Equals call on the current value; when the field is
                // null, any assignment, null included, is stored and notified.
                if ((this.gammaOptField != null)) {
                    if ((this.gammaOptField.Equals(value) != true)) {
                        this.gammaOptField = value;
                        this.OnPropertyChanged("GammaOpt");
                    }
                }
                else {
                    this.gammaOptField = value;
                    this.OnPropertyChanged("GammaOpt");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName) {
            // Copying the delegate to a local means a subscriber removed on another thread between
            // the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
