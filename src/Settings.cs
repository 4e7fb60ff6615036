/*
 * Holds a set of observable settings: paper size, a frequency sweep, parameters for four
 * transmission-line groups, noise values and several frequency lists. Changes are reported through
 * INotifyPropertyChanged, and validation results through INotifyDataErrorInfo. Most setters also
 * raise the Modified flag, so a view can tell that there are unsaved edits. RN, Fmin and GammaOpt
 * are copied into LinearChartCalculator whenever they are set. The SmithFrequencies collection
 * drives the NoiseParameters dictionary, and four group validators fill one shared per-property
 * error map that HasErrors, GetErrors and ErrorsChanged expose.
 */
namespace Peltania.Electronics
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// XmlSerializer skips the members marked XmlIgnore. The error map is a private field, so it is
    /// not part of the serialized state.
    /// </summary>
    public class Settings : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// This is the unsaved-change flag. The constructor writes this field directly, so a new
        /// instance starts unmodified and raises no PropertyChanged.
        /// </summary>
        private bool modified;

        /// <summary>
        /// The setter raises PropertyChanged even when the value does not change, so every edit
        /// that sets it to true notifies again. Within this class only the constructor leaves it
        /// false; clearing it after a save is up to the caller.
        /// </summary>
        [XmlIgnore]
        public bool Modified
        {
            get { return modified; }
            set
            {
                modified = value;
                OnPropertyChanged("Modified");
            }
        }

        /// <summary>
        /// This is the backing field for PaperHeight, although it is declared ahead of PaperWidth.
        /// </summary>
        private int paperHeightField;

        /// <summary>
        /// The paper size setters notify only on a real change. Unlike the frequency and line
        /// settings, they do not set Modified.
        /// </summary>
        public int PaperWidth
        {
            get
            {
                return this.paperWidthField;
            }
            set
            {
                // int.Equals compares values, so writing the current width again raises no event.
                if (!paperWidthField.Equals(value))
                {
                    this.paperWidthField = value;
                    OnPropertyChanged("PaperWidth");
                }
            }
        }

        private int paperWidthField;

        public int PaperHeight
        {
            get
            {
                return this.paperHeightField;
            }
            set
            {
                if (!this.paperHeightField.Equals(value))
                {
                    this.paperHeightField = value;
                    OnPropertyChanged("PaperHeight");
                }
            }
        }

        /// <summary>
        /// The constructor sets this to 1e8.
        /// </summary>
        private double minFrequencyField;

        public double MinFrequency
        {
            get
            {
                return this.minFrequencyField;
            }
            set
            {
                // Unlike ==, double.Equals treats NaN as equal to NaN, so assigning NaN twice in a
                // row notifies only once. 0.0 and -0.0 count as equal here too.
                if (!this.minFrequencyField.Equals(value))
                {
                    this.minFrequencyField = value;
                    OnPropertyChanged("MinFrequency");
                    // Modified is set after PropertyChanged, so a handler for MinFrequency still
                    // sees the previous Modified value during its notification.
                    Modified = true;
                }
            }
        }

        private double maxFrequencyField;

        public double MaxFrequency
        {
            get
            {
                return this.maxFrequencyField;
            }
            set
            {
                if (!this.maxFrequencyField.Equals(value))
                {
                    this.maxFrequencyField = value;
                    OnPropertyChanged("MaxFrequency");
                    Modified = true;
                }
            }
        }

        /// <summary>
        /// The constructor sets this to 201. No range is checked, so zero or negative counts are
        /// stored as given.
        /// </summary>
        private int numberOfPointsField;

        public int NumberOfPoints
        {
            get
            {
                return this.numberOfPointsField;
            }
            set
            {
                if (!this.numberOfPointsField.Equals(value))
                {
                    this.numberOfPointsField = value;
                    OnPropertyChanged("NumberOfPoints");
                    Modified = true;
                }
            }
        }

        /// <summary>
        /// The constructor sets this to 3. It has the same notify-on-change and Modified behaviour
        /// as the frequency settings.
        /// </summary>
        private int decimalDigitsField;

        public int DecimalDigits
        {
            get
            {
                return this.decimalDigitsField;
            }
            set
            {
                if (!this.decimalDigitsField.Equals(value))
                {
                    this.decimalDigitsField = value;
                    OnPropertyChanged("DecimalDigits");
                    Modified = true;
                }
            }
        }

        /// <summary>
        /// Maps a property name, as produced by nameof, to its current messages. A property that
        /// passes validation keeps its key with an empty list. HasErrors relies on this when it
        /// looks for a non-empty list.
        /// </summary>
        private Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        /// <summary>
        /// The constructor writes fields directly instead of using the properties, so no
        /// PropertyChanged fires and Modified stays false. Only Initialize goes through setters.
        /// </summary>
        public Settings()
        {
            this.modified = false;
            this.paperHeightField = 2000;
            this.paperWidthField = 2000;
            // Math.Pow(10, 8) and Math.Pow(10, 9) give exactly 1e8 and 1e9, so MinFrequency starts
            // below MaxFrequency.
            this.minFrequencyField = System.Math.Pow(10, 8);
            this.maxFrequencyField = System.Math.Pow(10, 9);
            this.numberOfPointsField = 201;
            this.decimalDigitsField = 3;

            // Initialize runs last because it creates the collections that the property getters
            // return. Until it runs, those getters would return null.
            this.Initialize();
        }

        /// <summary>
        /// Assigns RN, Fmin and GammaOpt through their setters, and writes every line parameter and
        /// collection straight to its field.
        /// </summary>
        private void Initialize()
        {
            // These three go through their setters. So every new Settings resets
            // LinearChartCalculator's RN, Fmin and GammaOpt to 0, 0 and a fresh GammaOpt,
            // replacing whatever another instance had pushed there.
            this.RN = 0;
            this.Fmin = 0;
            this.GammaOpt = new GammaOpt();
            // Line parameters are written to their fields rather than their properties, so the
            // defaults neither raise events nor set Modified.
            this.microstripHeightField = 0.000787;
            this.microstripThicknessField = 0.0000175;
            this.microstripConductivityField = 5.96E+07;
            this.microstripDielectricField = 2.2;
            this.microstripTangentField = 0.0008;
            this.striplineHeightField = 0.000787;
            this.striplineThicknessField = 0.0000175;
            this.striplineCavityField = 0.001574;
            this.striplineConductivityField = 5.96E+07;
            this.striplineDielectricField = 2.2;
            this.striplineTangentField = 0.0008;
            this.sslHeightField = 0.000787;
            this.sslThicknessField = 0.0000175;
            this.sslCavityField = 0.005;
            this.sslConductivityField = 5.96E+07;
            this.sslDielectricField = 1;
            this.sslTangentField = 0.0008;
            this.rectangularThicknessField = 0.0000175;
            this.rectangularCavityField = 0.001;
            this.rectangularConductivityField = 5.96E+07;
            this.rectangularDielectricField = 1;
            // The collection held in smithFrequenciesField carries the CollectionChanged handler.
            // The SmithFrequencies setter moves the handler whenever the instance is replaced.
            this.smithFrequenciesField = new ObservableCollection<ScientificDouble>();
            this.smithFrequenciesField.CollectionChanged += SmithFrequenciesField_CollectionChanged;
            // The noise dictionary must exist before any frequency is added, because the
            // CollectionChanged handler adds to it. It starts empty to match the empty frequency
            // list.
            this.noiseParameters = new ObservableDictionary<ScientificDouble, ObservableCollection<NoiseParameter>>();
            this.sourceGainsField = new ObservableCollection<ScientificDouble>();
            this.loadGainsField = new ObservableCollection<ScientificDouble>();
            this.availableGainsField = new ObservableCollection<ScientificDouble>();
            this.operatingPowerGainsField = new ObservableCollection<ScientificDouble>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The delegate is copied to a local before the null check. A handler removed on another
        /// thread between the check and the call therefore cannot cause a null invocation.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns true as soon as any property's message list is non-empty. Properties that were
        /// never validated have no key and count as error-free. For example, after Validate with
        /// every default value all lists are empty, so the result is false.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                try
                {
                    return errors.Values.FirstOrDefault(f => f.Count > 0) != null;
                }
                catch (System.Exception)
                { }

                // If enumerating the lists throws, the getter reports that there are errors rather
                // than none.
                return true;
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// The validators call this for each property they check, whether or not the property ended
        /// up with messages. A property that has just become valid therefore still tells the view
        /// to re-read it.
        /// </summary>
        private void OnPropertyErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// For a known name, this returns the stored list itself rather than a copy, so the caller
        /// sees later validation changes to it. When the name is absent, TryGetValue writes null
        /// into errorsForName. So an unknown name yields null, just as a null name does.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            List<string> errorsForName = new List<string>();
            if (propertyName != null)
            {
                errors.TryGetValue(propertyName, out errorsForName);
                return errorsForName;
            }
            return null;
        }

        private double rN;

        /// <summary>
        /// The setter has no equality check, so it notifies even for an unchanged value. It does
        /// not set Modified, and it copies the value into LinearChartCalculator.RN only after
        /// listeners have run.
        /// </summary>
        public double RN
        {
            get { return rN; }
            set
            {
                rN = value;
                OnPropertyChanged("RN");

                LinearChartCalculator.RN = value;
            }
        }

        private GammaOpt gammaOpt;

        public GammaOpt GammaOpt
        {
            get { return gammaOpt; }
            // While PropertyChanged handlers run, LinearChartCalculator.GammaOpt holds a freshly
            // constructed GammaOpt. It receives the stored value only afterwards. A handler that
            // reads LinearChartCalculator.GammaOpt during the notification sees that fresh object,
            // not the new value.
            set
            {
                LinearChartCalculator.GammaOpt = new GammaOpt();

                gammaOpt = value;
                OnPropertyChanged("GammaOpt");

                LinearChartCalculator.GammaOpt = gammaOpt;
            }
        }

        private double fmin;

        /// <summary>
        /// Follows the same pattern as RN: no equality check, no Modified, and the value is copied
        /// into LinearChartCalculator.Fmin after notification.
        /// </summary>
        public double Fmin
        {
            get { return fmin; }
            set
            {
                fmin = value;
                OnPropertyChanged("Fmin");

                LinearChartCalculator.Fmin = value;
            }
        }

        private double microstripHeightField;

        /// <summary>
        /// Every line-parameter setter from here on follows one pattern. There is no equality
        /// check, so assigning the current value still raises PropertyChanged and sets Modified.
        /// The setters do not validate either. Negative or out-of-range values are stored and only
        /// flagged when the matching Validate method runs.
        /// </summary>
        public double MicrostripHeight
        {
            get
            {
                return this.microstripHeightField;
            }
            set
            {
                this.microstripHeightField = value;
                this.OnPropertyChanged("MicrostripHeight");
                Modified = true;
            }
        }

        private double microstripThicknessField;

        public double MicrostripThickness
        {
            get
            {
                return this.microstripThicknessField;
            }
            set
            {
                this.microstripThicknessField = value;
                this.OnPropertyChanged("MicrostripThickness");
                Modified = true;
            }
        }

        private double microstripConductivityField;

        public double MicrostripConductivity
        {
            get
            {
                return this.microstripConductivityField;
            }
            set
            {
                this.microstripConductivityField = value;
                this.OnPropertyChanged("MicrostripConductivity");
                Modified = true;
            }
        }

        /// <summary>
        /// ValidateMicrostrip flags values below 1 here, and also flags values below 0 a second
        /// time.
        /// </summary>
        private double microstripDielectricField;

        public double MicrostripDielectric
        {
            get
            {
                return this.microstripDielectricField;
            }
            set
            {
                this.microstripDielectricField = value;
                this.OnPropertyChanged("MicrostripDielectric");
                Modified = true;
            }
        }

        private double microstripTangentField;

        public double MicrostripTangent
        {
            get
            {
                return this.microstripTangentField;
            }
            set
            {
                this.microstripTangentField = value;
                this.OnPropertyChanged("MicrostripTangent");
                Modified = true;
            }
        }

        private double striplineHeightField;

        public double StriplineHeight
        {
            get
            {
                return this.striplineHeightField;
            }
            set
            {
                this.striplineHeightField = value;
                this.OnPropertyChanged("StriplineHeight");
                Modified = true;
            }
        }

        private double striplineThicknessField;

        public double StriplineThickness
        {
            get
            {
                return this.striplineThicknessField;
            }
            set
            {
                this.striplineThicknessField = value;
                this.OnPropertyChanged("StriplineThickness");
                Modified = true;
            }
        }

        /// <summary>
        /// ValidateStripline requires this to be strictly greater than StriplineThickness. A
        /// violation is reported under StriplineThickness, not under this property.
        /// </summary>
        private double striplineCavityField;

        public double StriplineCavity
        {
            get
            {
                return this.striplineCavityField;
            }
            set
            {
                this.striplineCavityField = value;
                this.OnPropertyChanged("StriplineCavity");
                Modified = true;
            }
        }

        private double striplineConductivityField;

        public double StriplineConductivity
        {
            get
            {
                return this.striplineConductivityField;
            }
            set
            {
                this.striplineConductivityField = value;
                this.OnPropertyChanged("StriplineConductivity");
                Modified = true;
            }
        }

        private double striplineDielectricField;

        public double StriplineDielectric
        {
            get
            {
                return this.striplineDielectricField;
            }
            set
            {
                this.striplineDielectricField = value;
                this.OnPropertyChanged("StriplineDielectric");
                Modified = true;
            }
        }

        private double striplineTangentField;

        public double StriplineTangent
        {
            get
            {
                return this.striplineTangentField;
            }
            set
            {
                this.striplineTangentField = value;
                this.OnPropertyChanged("StriplineTangent");
                Modified = true;
            }
        }

        private double sslHeightField;

        public double SSLHeight
        {
            get
            {
                return this.sslHeightField;
            }
            set
            {
                this.sslHeightField = value;
                this.OnPropertyChanged("SSLHeight");
                Modified = true;
            }
        }

        private double sslThicknessField;

        public double SSLThickness
        {
            get
            {
                return this.sslThicknessField;
            }
            set
            {
                this.sslThicknessField = value;
                this.OnPropertyChanged("SSLThickness");
                Modified = true;
            }
        }

        /// <summary>
        /// SSL follows the stripline rule: this must exceed SSLThickness, and a violation appears
        /// in SSLThickness's messages.
        /// </summary>
        private double sslCavityField;

        public double SSLCavity
        {
            get
            {
                return this.sslCavityField;
            }
            set
            {
                this.sslCavityField = value;
                this.OnPropertyChanged("SSLCavity");
                Modified = true;
            }
        }

        private double sslConductivityField;

        public double SSLConductivity
        {
            get
            {
                return this.sslConductivityField;
            }
            set
            {
                this.sslConductivityField = value;
                this.OnPropertyChanged("SSLConductivity");
                Modified = true;
            }
        }

        private double sslDielectricField;

        /// <summary>
        /// The default of 1 sits exactly on the boundary of the dielectric check. Validation flags
        /// only values below 1, so the default passes.
        /// </summary>
        public double SSLDielectric
        {
            get
            {
                return this.sslDielectricField;
            }
            set
            {
                this.sslDielectricField = value;
                this.OnPropertyChanged("SSLDielectric");
                Modified = true;
            }
        }

        private double sslTangentField;

        public double SSLTangent
        {
            get
            {
                return this.sslTangentField;
            }
            set
            {
                this.sslTangentField = value;
                this.OnPropertyChanged("SSLTangent");
                Modified = true;
            }
        }

        /// <summary>
        /// The rectangular group has no height or tangent, only thickness, cavity, conductivity and
        /// dielectric.
        /// </summary>
        private double rectangularThicknessField;

        public double RectangularThickness
        {
            get
            {
                return this.rectangularThicknessField;
            }
            set
            {
                this.rectangularThicknessField = value;
                this.OnPropertyChanged("RectangularThickness");
                Modified = true;
            }
        }

        /// <summary>
        /// Must exceed RectangularThickness. As in the other cavity groups, a violation is listed
        /// under the thickness property.
        /// </summary>
        private double rectangularCavityField;

        public double RectangularCavity
        {
            get
            {
                return this.rectangularCavityField;
            }
            set
            {
                this.rectangularCavityField = value;
                this.OnPropertyChanged("RectangularCavity");
                Modified = true;
            }
        }

        private double rectangularConductivityField;

        public double RectangularConductivity
        {
            get
            {
                return this.rectangularConductivityField;
            }
            set
            {
                this.rectangularConductivityField = value;
                this.OnPropertyChanged("RectangularConductivity");
                Modified = true;
            }
        }

        private double rectangularDielectricField;

        public double RectangularDielectric
        {
            get
            {
                return this.rectangularDielectricField;
            }
            set
            {
                this.rectangularDielectricField = value;
                this.OnPropertyChanged("RectangularDielectric");
                Modified = true;
            }
        }

        /// <summary>
        /// A new array is built on every read, so writing into it does not change the settings. The
        /// index order is 0 height, 1 thickness, 2 conductivity, 3 dielectric, 4 tangent. Code that
        /// reads it by position depends on this order.
        /// </summary>
        [XmlIgnore]
        public double[] Microstrips
        {
            get
            {
                return new double[]{
                    this.microstripHeightField,
                    this.microstripThicknessField,  
                    this.microstripConductivityField,
                    this.microstripDielectricField,
                    this.microstripTangentField
                };
            }
        }

        /// <summary>
        /// Holds six values in this order: 0 height, 1 thickness, 2 cavity, 3 conductivity, 4
        /// dielectric, 5 tangent. A new array is built on every read.
        /// </summary>
        [XmlIgnore]
        public double[] Striplines
        {
            get
            {
                return new double[]{
                    this.striplineHeightField, this.striplineThicknessField, this.striplineCavityField,
                    this.striplineConductivityField,   this.striplineDielectricField, this.striplineTangentField
                };
            }
        }

        /// <summary>
        /// Uses the same six-slot layout as Striplines, filled from the SSL fields.
        /// </summary>
        [XmlIgnore]
        public double[] SSLs
        {
            get
            {
                return new double[]{
                    this.sslHeightField, this.sslThicknessField, this.sslCavityField,
                    this.sslConductivityField,   this.sslDielectricField, this.sslTangentField
                };
            }
        }

        /// <summary>
        /// Holds only four values, because this group has no height or tangent: 0 thickness, 1
        /// cavity, 2 conductivity, 3 dielectric.
        /// </summary>
        [XmlIgnore]
        public double[] Rectangulars
        {
            get
            {
                return new double[]{
                    this.rectangularThicknessField, this.rectangularCavityField,
                    this.rectangularConductivityField,   this.rectangularDielectricField
                };
            }
        }

        private ObservableDictionary<ScientificDouble, ObservableCollection<NoiseParameter>> noiseParameters;

        /// <summary>
        /// Keys are the ScientificDouble instances added to SmithFrequencies. The setter swaps the
        /// whole dictionary without setting Modified. The frequency handler and
        /// RemoveNoiseParameter then work on whichever dictionary is held at that moment.
        /// </summary>
        public ObservableDictionary<ScientificDouble, ObservableCollection<NoiseParameter>> NoiseParameters
        {
            get { return noiseParameters; }
            set
            {
                noiseParameters = value;
                OnPropertyChanged("NoiseParameters");
            }
        }

        private ObservableCollection<ScientificDouble> smithFrequenciesField;

        public ObservableCollection<ScientificDouble> SmithFrequencies
        {
            get
            {
                return this.smithFrequenciesField;
            }
            set
            {
                // Equals on the collection is reference equality, so assigning the same instance
                // is ignored, while a different collection with identical contents still notifies.
                // The CollectionChanged subscription moves to the new collection, which drives the
                // noise entries from then on.
                if (smithFrequenciesField != null)
                {
                    if (!smithFrequenciesField.Equals(value))
                    {
                        this.smithFrequenciesField.CollectionChanged -= SmithFrequenciesField_CollectionChanged;
                        this.smithFrequenciesField = value;
                        this.smithFrequenciesField.CollectionChanged += SmithFrequenciesField_CollectionChanged;

                        OnPropertyChanged("SmithFrequencies");
                    }
                }
                else
                {
                    // This path runs only while the field is null. In both branches the value must
                    // be non-null, because the handler is attached to it right away.
                    smithFrequenciesField = value;
                    smithFrequenciesField.CollectionChanged += SmithFrequenciesField_CollectionChanged;

                    OnPropertyChanged("SmithFrequencies");
                }

            }
        }

        private ObservableCollection<ScientificDouble> sourceGainsField;

        /// <summary>
        /// Uses the same reference-equality rule as SmithFrequencies, but with no collection
        /// handler and no Modified. Edits to the list's items go unnoticed by this class. A null
        /// value is accepted and stored, and the next assignment then takes the else branch.
        /// </summary>
        public ObservableCollection<ScientificDouble> SourceGains
        {
            get
            {
                return this.sourceGainsField;
            }
            set
            {
                if (sourceGainsField != null)
                {
                    if (!sourceGainsField.Equals(value))
                    {
                        this.sourceGainsField = value;

                        OnPropertyChanged("SourceGains");
                    }
                }
                else
                {
                    sourceGainsField = value;

                    OnPropertyChanged("SourceGains");
                }

            }
        }

        private ObservableCollection<ScientificDouble> loadGainsField;

        /// <summary>
        /// Same pattern as SourceGains. This list is not tied to SmithFrequencies or to the noise
        /// dictionary.
        /// </summary>
        public ObservableCollection<ScientificDouble> LoadGains
        {
            get
            {
                return this.loadGainsField;
            }
            set
            {
                if (loadGainsField != null)
                {
                    if (!loadGainsField.Equals(value))
                    {
                        this.loadGainsField = value;

                        OnPropertyChanged("LoadGains");
                    }
                }
                else
                {
                    loadGainsField = value;

                    OnPropertyChanged("LoadGains");
                }
            }
        }

        private ObservableCollection<ScientificDouble> availableGainsField;

        /// <summary>
        /// Same pattern as SourceGains: reference equality, notification only, and no Modified.
        /// </summary>
        public ObservableCollection<ScientificDouble> AvailableGains
        {
            get
            {
                return this.availableGainsField;
            }
            set
            {
                if (availableGainsField != null)
                {
                    if (!availableGainsField.Equals(value))
                    {
                        this.availableGainsField = value;

                        OnPropertyChanged("AvailableGains");
                    }
                }
                else
                {
                    availableGainsField = value;

                    OnPropertyChanged("AvailableGains");
                }
            }
        }

        private ObservableCollection<ScientificDouble> operatingPowerGainsField;

        /// <summary>
        /// Same pattern as SourceGains: reference equality, notification only, and no Modified.
        /// </summary>
        public ObservableCollection<ScientificDouble> OperatingPowerGains
        {
            get
            {
                return this.operatingPowerGainsField;
            }
            set
            {
                if (operatingPowerGainsField != null)
                {
                    if (!operatingPowerGainsField.Equals(value))
                    {
                        this.operatingPowerGainsField = value;

                        OnPropertyChanged("OperatingPowerGains");
                    }
                }
                else
                {
                    operatingPowerGainsField = value;

                    OnPropertyChanged("OperatingPowerGains");
                }
            }
        }

        /// <summary>
        /// Only the first item of NewItems or OldItems is handled. This matches single-item Add and
        /// Remove calls on ObservableCollection. Reset (Clear) drops every noise entry; Replace and
        /// Move only set Modified.
        /// </summary>
        private void SmithFrequenciesField_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // The as cast gives null for a null item, and the next line would then throw, so
                // items added to SmithFrequencies must be non-null.
                var frequency = e.NewItems[0] as ScientificDouble;

                // Subscribing to the item means that later edits to an existing frequency set
                // Modified through SmithFrequency_PropertyChanged, not only additions and
                // removals.
                frequency.PropertyChanged += SmithFrequency_PropertyChanged;
                // Each added frequency gets its own empty noise list, keyed by the added instance
                // itself.
                noiseParameters.Add(frequency, new ObservableCollection<NoiseParameter>());
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var frequency = e.OldItems[0] as ScientificDouble;

                // Removal matches on Value, not on the object. Frequencies of equal value share
                // one noise entry, so it is dropped only when no remaining frequency has that
                // value; then every entry whose key has an equal numeric value goes.
                if (!smithFrequenciesField.Contains(frequency))
                {
                    RemoveNoiseParameter(frequency);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // ObservableCollection.Clear raises Reset with no OldItems. The handler cannot
                // tell which frequencies left, so it drops all noise entries at once.
                noiseParameters.Clear();
            }

            Modified = true;
        }

        /// <summary>
        /// A change to any property of any subscribed frequency marks the settings modified,
        /// whatever the property's name.
        /// </summary>
        private void SmithFrequency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Modified = true;
        }
    
        /// <summary>
        /// Runs the four group validators in order and discards their return values; callers read
        /// HasErrors or GetErrors afterwards. Each validator rewrites only its own group's entries,
        /// so their order does not change the outcome.
        /// </summary>
        public void Validate()
        {
            this.ValidateMicrostrip();
            this.ValidateStripline();
            this.ValidateSSL();
            this.ValidateRectangular();
        }

        /// <summary>
        /// Each property's message list is reused when one exists. It is cleared, refilled and
        /// stored back, so bound views holding that list see the current messages. ErrorsChanged is
        /// raised for every property checked, so a cleared error also reaches the view. Returns
        /// true if any microstrip value failed.
        /// </summary>
        public bool ValidateMicrostrip()
        {
            bool hasError = false;
            List<string> errorsForName;

            if (!errors.TryGetValue(nameof(MicrostripHeight), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            // The check is strictly below zero, so a value of 0 passes.
            if (this.microstripHeightField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            errors[nameof(MicrostripHeight)] = errorsForName;
            OnPropertyErrorsChanged(nameof(MicrostripHeight));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(MicrostripThickness), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (this.microstripThicknessField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            errors[nameof(MicrostripThickness)] = errorsForName;
            OnPropertyErrorsChanged(nameof(MicrostripThickness));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(MicrostripConductivity), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (this.microstripConductivityField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            errors[nameof(MicrostripConductivity)] = errorsForName;
            OnPropertyErrorsChanged(nameof(MicrostripConductivity));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(MicrostripDielectric), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (this.microstripDielectricField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            // The two checks are independent. A value of -1 collects both messages, 0.5 only
            // DielectricMustGreaterThan1, and 1 or the default 2.2 neither.
            if (this.microstripDielectricField < 1)
            {
                errorsForName.Add("DielectricMustGreaterThan1");
            }

            errors[nameof(MicrostripDielectric)] = errorsForName;
            OnPropertyErrorsChanged(nameof(MicrostripDielectric));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(MicrostripTangent), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (this.microstripTangentField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            errors[nameof(MicrostripTangent)] = errorsForName;
            OnPropertyErrorsChanged(nameof(MicrostripTangent));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            return hasError;
        }

        /// <summary>
        /// Uses the same per-property pattern as ValidateMicrostrip, plus a cross-check that the
        /// cavity must be strictly greater than the thickness. Its message goes into the thickness
        /// list. Returns true if any stripline value failed.
        /// </summary>
        public bool ValidateStripline()
        {
            bool hasError = false;
            List<string> errorsForName;

            if (!errors.TryGetValue(nameof(StriplineHeight), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (striplineHeightField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            errors[nameof(StriplineHeight)] = errorsForName;
            OnPropertyErrorsChanged(nameof(StriplineHeight));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(StriplineThickness), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (striplineThicknessField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            // The test uses <=, so equal values fail. A thickness of 0.001 with a cavity of 0.001
            // adds BmustBeGreaterThanT. The defaults, 0.0000175 and 0.001574, pass.
            if (striplineCavityField <= striplineThicknessField)
            {
                errorsForName.Add("BmustBeGreaterThanT");
            }
            else
            {
                // When the pair is valid, ErrorsChanged is raised for the cavity so a view showing
                // it re-reads its errors. The cavity's own list is rebuilt further down and
                // notified again there.
                OnPropertyErrorsChanged(nameof(StriplineCavity));
            }

            errors[nameof(StriplineThickness)] = errorsForName;
            OnPropertyErrorsChanged(nameof(StriplineThickness));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(StriplineCavity), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            // Only the sign of the cavity is checked here. Its relation to the thickness was
            // already recorded under StriplineThickness.
            if (striplineCavityField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            if (striplineCavityField > striplineThicknessField && errors.ContainsKey("BmustBeGreaterThanT"))
            {
                errors[nameof(StriplineThickness)].Remove("BmustBeGreaterThanT");
                OnPropertyErrorsChanged(nameof(StriplineThickness));
            }

            errors[nameof(StriplineCavity)] = errorsForName;
            OnPropertyErrorsChanged(nameof(StriplineCavity));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(StriplineConductivity), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (striplineConductivityField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            errors[nameof(StriplineConductivity)] = errorsForName;
            OnPropertyErrorsChanged(nameof(StriplineConductivity));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(StriplineDielectric), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (striplineDielectricField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            // As in the microstrip group, -1 collects both dielectric messages and 0.5 collects
            // one.
            if (striplineDielectricField < 1)
            {
                errorsForName.Add("DielectricMustGreaterThan1");
            }

            errors[nameof(StriplineDielectric)] = errorsForName;
            OnPropertyErrorsChanged(nameof(StriplineDielectric));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(StriplineTangent), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (striplineTangentField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            errors[nameof(StriplineTangent)] = errorsForName;
            OnPropertyErrorsChanged(nameof(StriplineTangent));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            return hasError;
        }

        /// <summary>
        /// Mirrors ValidateStripline check for check, using the SSL fields and property names.
        /// Returns true if any SSL value failed.
        /// </summary>
        public bool ValidateSSL()
        {
            bool hasError = false;
            List<string> errorsForName;

            if (!errors.TryGetValue(nameof(SSLHeight), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (sslHeightField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            errors[nameof(SSLHeight)] = errorsForName;
            OnPropertyErrorsChanged(nameof(SSLHeight));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(SSLThickness), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (sslThicknessField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            // With the defaults, cavity 0.005 exceeds thickness 0.0000175, so no cross-check
            // message is added.
            if (sslCavityField <= sslThicknessField)
            {
                errorsForName.Add("BmustBeGreaterThanT");
            }
            else
            {
                OnPropertyErrorsChanged(nameof(SSLCavity));
            }

            errors[nameof(SSLThickness)] = errorsForName;
            OnPropertyErrorsChanged(nameof(SSLThickness));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(SSLCavity), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (sslCavityField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            if (sslCavityField > sslThicknessField && errors.ContainsKey("BmustBeGreaterThanT"))
            {
                errors[nameof(SSLThickness)].Remove("BmustBeGreaterThanT");
                OnPropertyErrorsChanged(nameof(SSLThickness));
            }

            errors[nameof(SSLCavity)] = errorsForName;
            OnPropertyErrorsChanged(nameof(SSLCavity));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(SSLConductivity), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (sslConductivityField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            errors[nameof(SSLConductivity)] = errorsForName;
            OnPropertyErrorsChanged(nameof(SSLConductivity));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(SSLDielectric), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (sslDielectricField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            // The default SSL dielectric of 1 passes, since only values below 1 are flagged.
            if (sslDielectricField < 1)
            {
                errorsForName.Add("DielectricMustGreaterThan1");
            }

            errors[nameof(SSLDielectric)] = errorsForName;
            OnPropertyErrorsChanged(nameof(SSLDielectric));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(SSLTangent), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (sslTangentField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            errors[nameof(SSLTangent)] = errorsForName;
            OnPropertyErrorsChanged(nameof(SSLTangent));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            return hasError;
        }

        /// <summary>
        /// There is no height or tangent to check. The thickness is validated first and carries the
        /// cavity cross-check, as in the stripline group. Returns true if any rectangular value
        /// failed.
        /// </summary>
        public bool ValidateRectangular()
        {
            bool hasError = false;
            List<string> errorsForName;

            if (!errors.TryGetValue(nameof(RectangularThickness), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (rectangularThicknessField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            // The defaults, cavity 0.001 and thickness 0.0000175, pass. A cavity of 0 with any
            // non-negative thickness fails, since 0 <= thickness.
            if (rectangularCavityField <= rectangularThicknessField)
            {
                errorsForName.Add("BmustBeGreaterThanT");
            }
            else
            {
                OnPropertyErrorsChanged(nameof(RectangularCavity));
            }

            errors[nameof(RectangularThickness)] = errorsForName;
            OnPropertyErrorsChanged(nameof(RectangularThickness));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(RectangularCavity), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (rectangularCavityField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            if (rectangularCavityField > rectangularThicknessField && errors.ContainsKey("BmustBeGreaterThanT"))
            {
                errors[nameof(RectangularThickness)].Remove("BmustBeGreaterThanT");
                OnPropertyErrorsChanged(nameof(RectangularThickness));
            }

            errors[nameof(RectangularCavity)] = errorsForName;
            OnPropertyErrorsChanged(nameof(RectangularCavity));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(RectangularConductivity), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (rectangularConductivityField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            errors[nameof(RectangularConductivity)] = errorsForName;
            OnPropertyErrorsChanged(nameof(RectangularConductivity));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            if (!errors.TryGetValue(nameof(RectangularDielectric), out errorsForName))
            {
                errorsForName = new List<string>();
            }
            else
            {
                errorsForName.Clear();
            }

            if (rectangularDielectricField < 0)
            {
                errorsForName.Add("TLOptionsMustPositiveReal");
            }

            // The default rectangular dielectric of 1 passes, because only values below 1 are
            // flagged.
            if (rectangularDielectricField < 1)
            {
                errorsForName.Add("DielectricMustGreaterThan1");
            }

            errors[nameof(RectangularDielectric)] = errorsForName;
            OnPropertyErrorsChanged(nameof(RectangularDielectric));
            if (errorsForName.Count > 0)
            {
                hasError = true;
            }

            return hasError;
        }

        /// <summary>
        /// Runs the same four validators as Validate, in the same order, and also discards their
        /// results.
        /// </summary>
        private void DataValidation()
        {
            this.ValidateMicrostrip();
            this.ValidateStripline();
            this.ValidateSSL();
            this.ValidateRectangular();
        }

        /// <summary>
        /// Rebuilds the noise dictionary instead of removing keys while iterating it. Survivors are
        /// first copied into a plain Dictionary, then noiseParameters is cleared and refilled. The
        /// NoiseParameters instance stays the same, but every surviving list and NoiseParameter
        /// object is new. Anyone holding an old inner collection stops seeing live data.
        /// </summary>
        private void RemoveNoiseParameter(ScientificDouble frequency)
        {
            Dictionary<ScientificDouble, ObservableCollection<NoiseParameter>> dictionary = new Dictionary<ScientificDouble, ObservableCollection<NoiseParameter>>();

            foreach (var item in noiseParameters)
            {
                // The test compares Value, not the key object. With keys whose Values are 1e8, 2e8
                // and 2e8, removing a 2e8 frequency keeps only the 1e8 entry.
                if (item.Key.Value != frequency.Value)
                {
                    var collection = new ObservableCollection<NoiseParameter>();

                    foreach (var param in item.Value)
                    {
                        // Each NoiseParameter is copied member by member. A member added to
                        // NoiseParameter but not listed here would be lost from every surviving
                        // entry.
                        collection.Add(new NoiseParameter
                        {
                            dB = param.dB,
                            Frequency = param.Frequency,
                            GammaOpt = param.GammaOpt,
                            Min = param.Min,
                            Ratio = param.Ratio
                        });
                    }

                    // Keys keep their original ScientificDouble instances, so they still refer to
                    // the same objects held in SmithFrequencies.
                    dictionary.Add(item.Key, collection);
                }
            }

            // Clearing happens only after the loop above has finished, so that enumeration never
            // runs over a dictionary that is being changed.
            noiseParameters.Clear();

            foreach (var item in dictionary)
            {
                var collection = new ObservableCollection<NoiseParameter>();

                foreach (var param in item.Value)
                {
                    // A second copy is made while refilling, so the objects placed back into
                    // noiseParameters are distinct from those in the temporary dictionary.
                    collection.Add(new NoiseParameter
                    {
                        dB = param.dB,
                        Frequency = param.Frequency,
                        GammaOpt = param.GammaOpt,
                        Min = param.Min,
                        Ratio = param.Ratio
                    });
                }

                noiseParameters.Add(item.Key, collection);
            }
        }
    }
}
