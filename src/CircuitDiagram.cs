/*
 * Holds an editable circuit schematic and keeps its derived views up to date through collection
 * change handlers. Elements is the master list: its handler copies each added or removed symbol or
 * wire into Symbols or Wires. The symbol handler then assigns labels and sets up internal nodes.
 * The wire handler connects wires to symbols, links neighbouring symbols through Children, and
 * rebuilds the common nodes (nets) from scratch. CountNode later turns those nets into ordered
 * matrix indexes. Routing helpers insert free-node symbols and split wires when a new wire joins
 * an existing net, and persistence writes the serialized diagram, with any Touchstone data, into a
 * zip that Load reads back and relinks.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Symbolics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace Peltania.Electronics
{
    /// <summary>
    /// XmlInclude lets the single cached serializer, built for CircuitDiagram, also write and read
    /// HFDiagram instances through the same root type.
    /// </summary>
    [XmlInclude(typeof(HFDiagram))]
    public class CircuitDiagram : INotifyPropertyChanged
    {
        #region Variables

        public const double MOVE_STEPS = 9d;
        public const double MAX_VALUE = 0d;
        public const double MIN_VALUE = double.NegativeInfinity;
        /// <summary>
        /// SaveNewFile and SaveExistingFile replace this extension with ".xml" in the project path
        /// to name the diagram entry inside the zip.
        /// </summary>
        public const string EXTENSION = ".fpx";
        public const double FRACTION = 1e-06;

        /// <summary>
        /// Created in Initialize with this diagram and handed to every Wire built here; free nodes
        /// and loaded symbols are added to it, and removed symbols are taken out of it.
        /// </summary>
        private Pathfinder pathfinder;
        protected Complex lastA;
        protected Complex lastB;
        protected Complex lastC;
        protected Complex lastD;
        protected double inputImpedance;
        protected double outputImpedance;
        /// <summary>
        /// Static, so all diagrams in the process share one XmlSerializer; it is built on first use
        /// by the Serializer property.
        /// </summary>
        private static XmlSerializer serializer = null;
        protected List<string> errors;
        protected bool hasError;
        protected DismissAllMessagesCommand dismissAllMessagesCommand;
        /// <summary>
        /// Set when a symbol is removed from Symbols; HasModified then resets FirstNodeIndex on
        /// every component, and Reset clears the flag.
        /// </summary>
        protected bool isSymbolsCollectionChanged;
        /// <summary>
        /// Read only through IsSaved, which ANDs in the modified state, so the value can fall to
        /// false on a read and only Reset sets it back to true.
        /// </summary>
        protected bool isSaved;
        /// <summary>
        /// Latched to true by the Modified getter and by the symbol, wire and settings handlers;
        /// only the Modified setter and Reset clear it.
        /// </summary>
        protected bool modified;
        protected ElectronicGraphic selectedSymbol;
        protected ObservableCollection<ElectronicGraphic> selectedCollection;
        protected SymbolNode fromNode;
        /// <summary>
        /// Keyed by component label; the symbol-add handler inserts an entry only when the key is
        /// new, so the first symbol with a label keeps the slot, and the remove handler deletes by
        /// that label.
        /// </summary>
        protected Dictionary<string, Symbol> symbolDictionary;
        protected List<Bond> bonds;
        /// <summary>
        /// The nets of the diagram, cleared and refilled by FormCommonNodes each time a wire is
        /// added and after removals; each net groups the wires and symbol nodes that are joined.
        /// </summary>
        protected ObservableCollection<CircuitNode> commonNodes;
        /// <summary>
        /// Filled by CountNode with the non-ground nets in matrix order; its positions become the
        /// row indexes stored in each symbol's YMatrixIndexes.
        /// </summary>
        protected List<CircuitNode> circuitNodes;
        /// <summary>
        /// Built by ConvertToTree with the symbol labelled P1 as root; FindParent and AddTreeNode
        /// consult it to avoid adding a symbol twice.
        /// </summary>
        protected TreeNode<Symbol> tree;
        protected double precision;
        protected string[][] notations;
        protected ObservableCollection<string> selectedChartOptions;
        protected TuningManager tuningManager;
        protected Settings settingsField;
        protected int ports;
        protected YAxis yAxis;
        protected ChartType chartTypeSelection;
        protected ObservableCollection<string> chartNames;
        /// <summary>
        /// Keyed by chart name; cleared whenever YAxis or ChartTypeSelection changes, except when
        /// FileName has a Touchstone extension.
        /// </summary>
        protected SortedList<string, List<DataPoint>> chartParams;
        protected ObservableCollection<ElectronicGraphic> elementsField;
        protected ObservableCollection<Symbol> symbolsField;
        protected ObservableCollection<Wire> wiresField;
        protected ObservableCollection<Message> messagesField;
        /// <summary>
        /// Makes SaveNewFile and SaveExistingFile on the same diagram run one at a time, so two
        /// saves never write the same file at once.
        /// </summary>
        private object saveLock = new object();

        /// <summary>
        /// Shared by every diagram; Initialize and Clone point its Symbols at the newest diagram's
        /// collection, so the last diagram created or cloned is the one it sees.
        /// </summary>
        public static Navigator Navigator = new Navigator(PathMode.AllSnapToGrid);
        #endregion

        #region Properties
        public Pathfinder Pathfinder { get { return pathfinder; } }

        [XmlIgnore]
        public double OutputImpedance
        {
            get { return outputImpedance; }
        }

        [XmlIgnore]
        public double InputImpedance
        {
            get { return inputImpedance; }
        }

        private static XmlSerializer Serializer
        {
            get
            {
                // Building an XmlSerializer is costly, so the first caller builds it and every
                // later Serialize or Deserialize call reuses the same instance.
                if (serializer == null)
                {
                    serializer = new XmlSerializer(typeof(CircuitDiagram));
                }
                return serializer;
            }
        }

        [XmlIgnore]
        public string[] Errors
        {
            // Returns a fresh array on each call, so callers cannot change the internal list
            // through it.
            get { return errors.ToArray(); }

        }

        [XmlIgnore]
        public bool HasError
        {
            get { return hasError; }
        }

        [XmlIgnore]
        public Message LastMessage
        {
            get
            {
                // Returns null when there are no messages; messagesField_CollectionChanged raises
                // LastMessage on every change so bound views re-read it.
                if (messagesField.Count > 0)
                {
                    return messagesField[messagesField.Count - 1];
                }
                return null;
            }
        }

        public DismissAllMessagesCommand DismissAllMessagesCommand
        {
            get { return dismissAllMessagesCommand; }
        }

        [XmlIgnore]
        public bool IsSaved
        {
            get
            {
                // The value is ANDed with the diagram's modified flag and with each symbol's
                // Modified flag, so it latches: isSaved true and one modified symbol give false,
                // and the result stays false even after that symbol is reset, until Reset runs
                // with a FileName set.
                isSaved &= !modified;
                foreach (Symbol symbol in symbolsField)
                {
                    isSaved &= !symbol.Modified;
                }
                return isSaved;
            }
        }

        [XmlIgnore]
        public bool Modified
        {
            get
            {
                // Reading this property has side effects: HasModified resets FirstNodeIndex on
                // modified components, and the OR latches modified to true until the setter or
                // Reset clears it.
                modified |= HasModified();
                modified |= settingsField.Modified;
                return modified;
            }
            set
            {
                // The setter raises PropertyChanged only when the value really changes, so setting
                // false twice notifies once.
                if (!modified.Equals(value))
                {
                    modified = value;
                    OnPropertyChanged("Modified");
                }
            }
        }

        [XmlIgnore]
        public ElectronicGraphic SelectedSymbol
        {
            get { return selectedSymbol; }
            // Selection is matched by Label, not by reference: a selected Wire highlights every
            // wire with the same Label, a selected Symbol highlights every non-wire element with
            // the same Label, and anything else clears all flags.
            set
            {
                if (value == null)
                {
                    selectedSymbol = value;
                    // PropertyChanged is raised before the IsSelected flags are updated, so a
                    // listener that reads the flags inside the event sees the previous selection.
                    OnPropertyChanged("SelectedSymbol");
                    // Passing null deselects every element, wires and symbols alike.
                    foreach (ElectronicGraphic symbol in elementsField)
                    {
                        symbol.IsSelected = false;
                    }
                }
                else
                {
                    selectedSymbol = value;
                    OnPropertyChanged("SelectedSymbol");
                    foreach (ElectronicGraphic symbol in elementsField)
                    {
                        if (symbol is Wire)
                        {
                            Wire wire = symbol as Wire;
                            if (selectedSymbol is Wire)
                            {
                                if (wire.Label.Equals((selectedSymbol as Wire).Label))
                                {
                                    wire.IsSelected = true;
                                }
                                else
                                {
                                    wire.IsSelected = false;
                                }
                            }
                            else
                            {
                                // A wire stays unselected whenever the selected item is not a
                                // Wire, even if the labels happen to match.
                                wire.IsSelected = false;
                            }
                        }
                        else if (selectedSymbol is Symbol)
                        {
                            if (symbol.Label.Equals((selectedSymbol as Symbol).Label))
                            {
                                symbol.IsSelected = true;
                            }
                            else
                            {
                                symbol.IsSelected = false;
                            }
                        }
                        else
                        {
                            symbol.IsSelected = false;
                        }
                    }
                }
            }
        }

        [XmlIgnore]
        public ObservableCollection<ElectronicGraphic> SelectedCollection
        {
            get { return selectedCollection; }
        }

        [XmlIgnore]
        public SymbolNode FromNode
        {
            get { return fromNode; }
            set
            {
                fromNode = value;
                OnPropertyChanged("FromNode");
            }
        }

        [XmlIgnore]
        public ObservableCollection<CircuitNode> CommonNodes
        {
            get { return commonNodes; }
        }

        [XmlIgnore]
        public List<CircuitNode> CircuitNodes
        {
            get { return circuitNodes; }
        }

        [XmlIgnore]
        public TreeNode<Symbol> Tree
        {
            get { return tree; }
        }

        [XmlIgnore]
        public double Precision
        {
            get { return precision; }
            set { precision = value; }
        }

        [XmlIgnore]
        public string[][] Notations
        {
            get { return notations; }
        }

        [XmlIgnore]
        public ObservableCollection<string> SelectedChartOptions
        {
            get { return selectedChartOptions; }
            set { selectedChartOptions = value; }
        }

        [XmlIgnore]
        public TuningManager TuningManager
        {
            get { return tuningManager; }
            set { tuningManager = value; }
        }

        [XmlIgnore]
        public string FileName { get; set; }

        /// <summary>
        /// The setter compares with Equals and raises Settings only on a change; the first
        /// assignment over a null field always raises.
        /// </summary>
        public Settings Settings
        {
            get { return settingsField; }
            set
            {
                if (settingsField != null)
                {
                    if (!settingsField.Equals(value))
                    {
                        settingsField = value;
                        OnPropertyChanged("Settings");
                    }
                }
                else
                {
                    settingsField = value;
                    OnPropertyChanged("Settings");
                }
            }
        }

        [XmlIgnore]
        public int Ports
        {
            get { return ports; }
        }

        public YAxis YAxis
        {
            get { return yAxis; }
            set
            {
                // Clearing happens only on a real axis change; a Touchstone FileName keeps the
                // stored chart data, and an empty FileName always clears it.
                if (!yAxis.Equals(value))
                {
                    if (!string.IsNullOrEmpty(FileName))
                    {
                        if (!TouchstoneHelper.IsTouchstone(Path.GetExtension(FileName)))
                        {
                            chartParams.Clear();
                        }
                    }
                    else
                    {
                        chartParams.Clear();
                    }
                }
                // The field is set and PropertyChanged raised even when the value is unchanged.
                yAxis = value;
                OnPropertyChanged("YAxis");
            }
        }

        [XmlIgnore]
        public ChartType ChartTypeSelection
        {
            get { return chartTypeSelection; }
            set
            {
                // On a real change the chart data is cleared under the same Touchstone rule as
                // YAxis; assigning the same value again only re-raises the event.
                if (!chartTypeSelection.Equals(value))
                {
                    chartTypeSelection = value;
                    OnPropertyChanged("ChartTypeSelection");
                    if (!string.IsNullOrEmpty(FileName))
                    {
                        if (!TouchstoneHelper.IsTouchstone(Path.GetExtension(FileName)))
                        {
                            chartParams.Clear();
                        }
                    }
                    else
                    {
                        chartParams.Clear();
                    }
                }
                else
                {
                    chartTypeSelection = value;
                    OnPropertyChanged("ChartTypeSelection");
                }
                // A Smith chart forces the axis to dB by writing the field directly, which
                // bypasses the YAxis setter, so chartParams is not cleared and no YAxis
                // notification is raised.
                if (chartTypeSelection == ChartType.SmithChart)
                {
                    yAxis = YAxis.dB;
                }
            }
        }

        [XmlIgnore]
        public ObservableCollection<string> ChartNames
        {
            get { return chartNames; }
        }

        [XmlIgnore]
        public SortedList<string, List<DataPoint>> ChartParams
        {
            get { return chartParams; }
        }

        /// <summary>
        /// Assigning a new collection does not attach elementsField_CollectionChanged to it; Clone
        /// attaches handlers itself to the collections it replaces.
        /// </summary>
        public ObservableCollection<ElectronicGraphic> Elements
        {
            get { return elementsField; }
            set
            {
                if (elementsField != null)
                {
                    if (!elementsField.Equals(value))
                    {
                        elementsField = value;
                        OnPropertyChanged("Elements");
                    }
                }
                else
                {
                    elementsField = value;
                    OnPropertyChanged("Elements");
                }
            }
        }

        [XmlIgnore]
        [XmlArrayItem(IsNullable = false)]
        public ObservableCollection<Message> Messages
        {
            get { return messagesField; }
            set
            {
                if (messagesField != null)
                {
                    if (!messagesField.Equals(value))
                    {
                        messagesField = value;
                        OnPropertyChanged("Messages");
                    }
                }
                else
                {
                    messagesField = value;
                    OnPropertyChanged("Messages");
                }
            }
        }

        [XmlIgnore]
        [XmlArrayItem(IsNullable = false)]
        public ObservableCollection<Symbol> Symbols
        {
            get { return symbolsField; }
            set
            {
                if (symbolsField != null)
                {
                    if (!symbolsField.Equals(value))
                    {
                        symbolsField = value;
                        OnPropertyChanged("Symbols");
                    }
                }
                else
                {
                    symbolsField = value;
                    OnPropertyChanged("Symbols");
                }
            }
        }

        [XmlIgnore]
        [XmlArrayItem(IsNullable = false)]
        public ObservableCollection<Wire> Wires
        {
            get { return wiresField; }
            set
            {
                if (wiresField != null)
                {
                    if (!wiresField.Equals(value))
                    {
                        wiresField = value;
                        OnPropertyChanged("Wires");
                    }
                }
                else
                {
                    wiresField = value;
                    OnPropertyChanged("Wires");
                }
            }
        }

        protected HasParentObservableCollection<Variable> variablesField;
        public HasParentObservableCollection<Variable> Variables
        {
            get { return variablesField; }
            set
            {
                if (variablesField != null)
                {
                    if (!variablesField.Equals(value))
                    {
                        variablesField = value;
                        OnPropertyChanged("Variables");
                    }
                }
                else
                {
                    variablesField = value;
                    OnPropertyChanged("Variables");
                }
            }
        }

        private string titleField;
        public string Title
        {
            get { return titleField; }
            set
            {
                if (titleField != null)
                {
                    if (!titleField.Equals(value))
                    {
                        titleField = value;
                        OnPropertyChanged("Title");
                    }
                }
                else
                {
                    titleField = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        private string revisionField;
        public string Revision
        {
            get { return revisionField; }
            set
            {
                if (revisionField != null)
                {
                    if (!revisionField.Equals(value))
                    {
                        revisionField = value;
                        OnPropertyChanged("Revision");
                    }
                }
                else
                {
                    revisionField = value;
                    OnPropertyChanged("Revision");
                }
            }
        }

        private string remarksField;
        public string Remarks
        {
            get { return remarksField; }
            set
            {
                if (remarksField != null)
                {
                    if (!remarksField.Equals(value))
                    {
                        remarksField = value;
                        OnPropertyChanged("Remarks");
                    }
                }
                else
                {
                    remarksField = value;
                    OnPropertyChanged("Remarks");
                }
            }
        }

        private string companyNameField;
        public string CompanyName
        {
            get { return companyNameField; }
            set
            {
                if (companyNameField != null)
                {
                    if (!companyNameField.Equals(value))
                    {
                        companyNameField = value;
                        OnPropertyChanged("CompanyName");
                    }
                }
                else
                {
                    companyNameField = value;
                    OnPropertyChanged("CompanyName");
                }
            }
        }

        private byte[] logoBufferField;
        public byte[] LogoBuffer
        {
            get { return logoBufferField; }
            set
            {
                if (logoBufferField != null)
                {
                    // Arrays are compared by reference here, so assigning a different array with
                    // identical bytes still counts as a change and raises LogoBuffer.
                    if (!logoBufferField.Equals(value))
                    {
                        logoBufferField = value;
                        OnPropertyChanged("LogoBuffer");
                    }
                }
                else
                {
                    logoBufferField = value;
                    OnPropertyChanged("LogoBuffer");
                }
            }
        }

        private string authorField;
        public string Author
        {
            get { return authorField; }
            set
            {
                if (authorField != null)
                {
                    if (!authorField.Equals(value))
                    {
                        authorField = value;
                        OnPropertyChanged("Author");
                    }
                }
                else
                {
                    authorField = value;
                    OnPropertyChanged("Author");
                }
            }
        }

        [XmlIgnore]
        private double plotProgressPercentage;

        /// <summary>
        /// The property has no XmlIgnore, so the progress value is written to and read from the XML
        /// along with Title and the other plain properties.
        /// </summary>
        public double PlotProgressPercentage
        {
            get { return plotProgressPercentage; }
            set
            {
                plotProgressPercentage = value;
                OnPropertyChanged("PlotProgressPercentage");
            }
        }

        #endregion
        #region Constructors
        /// <summary>
        /// XmlSerializer also uses this parameterless constructor, so a deserialized diagram has
        /// its collections and handlers in place before its properties are filled.
        /// </summary>
        public CircuitDiagram()
        {

            Initialize();
        }

        #endregion

        #region Overridden Methods
        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type; an HFDiagram never equals a plain
            // CircuitDiagram.
            if (GetType() != obj.GetType()) return false;
            if (obj is CircuitDiagram)
            {
                CircuitDiagram diagram = obj as CircuitDiagram;
                // Elements and Variables are compared pairwise by position, so the same items in a
                // different order make the diagrams unequal.
                if (diagram.Elements.Count != elementsField.Count) return false;
                if (diagram.Variables.Count != variablesField.Count) return false;

                for (int i = 0; i < elementsField.Count; i++)
                {
                    ElectronicGraphic e = diagram.Elements[i];
                    if (!elementsField[i].Equals(e)) return false;
                }
                for (int i = 0; i < variablesField.Count; i++)
                {
                    Variable v = diagram.Variables[i];
                    if (!variablesField[i].Equals(v)) return false;
                }
                return true;
            }
            return base.Equals(obj);
        }


        #endregion

        #region Interfaces
        private RemoveComponentCommand removeComponentCommand;
        public RemoveComponentCommand RemoveComponentCommand
        {
            get { return removeComponentCommand; }
        }


        /// <summary>
        /// The base class draws nothing; Plot, Calculate and the export methods below are left to
        /// derived diagrams.
        /// </summary>
        public virtual void Plot()
        {

        }

        protected ResetToDefaultValueCommand resetToDefaultValueCommand;
        public ResetToDefaultValueCommand ResetToDefaultValueCommand
        {
            get { return resetToDefaultValueCommand; }
        }

        protected SetAsDefaultValueCommand setAsDefaultValueCommand;
        public SetAsDefaultValueCommand SetAsDefaultValueCommand
        {
            get { return setAsDefaultValueCommand; }
        }
        protected AddVariableCommand addVariableCommand;
        public AddVariableCommand AddVariableCommand
        {
            get { return addVariableCommand; }
        }
        protected RemoveVariableCommand removeVariableCommand;
        public RemoveVariableCommand RemoveVariableCommand
        {
            get { return removeVariableCommand; }
        }

        #endregion

        #region Property Changed Event Handler
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local first, so a listener that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        #region Virtual Methods
        /// <summary>
        /// The base returns null for every chart name and frequency, and ExportCsv and ExportAscii
        /// return false, meaning nothing was produced.
        /// </summary>
        public virtual object Calculate(string selectedChart, double f)
        {
            return null;
        }

        public virtual bool ExportCsv(string fileName)
        {
            return false;
        }

        public virtual bool ExportAscii(string fileName)
        {
            return false;
        }

        public virtual void Validate()
        {

        }

        public virtual void Validate(bool isSilent)
        {
            // In the base class the call is forwarded only when the instance is an HFDiagram; for
            // any other type it does nothing.
            if (this is HFDiagram)
                (this as HFDiagram).Validate(isSilent);
        }

        #endregion
        #region Event Handlers
        /// <summary>
        /// Only a Settings change named "Modified" marks the diagram modified; other Settings
        /// property changes are ignored here.
        /// </summary>
        private void SettingsField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Modified")
            {
                modified = true;
                OnPropertyChanged("Modified");
            }
        }

        /// <summary>
        /// Elements drives Symbols and Wires: each add or remove is copied into the matching typed
        /// collection, whose own handler then updates labels, links and nets.
        /// </summary>
        private void elementsField_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only the first item of NewItems or OldItems is read, which covers
            // ObservableCollection Add and Remove because each raises one event per item. Clear
            // raises Reset, which is not mirrored, so New clears Symbols and Wires itself.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // Symbol is tested before Wire, so NodeSymbol free nodes, which are Symbols, also
                // land in Symbols.
                if (e.NewItems[0] is Symbol)
                {
                    symbolsField.Add(e.NewItems[0] as Symbol);
                    OnPropertyChanged("Symbols");
                }
                else if (e.NewItems[0] is Wire)
                {
                    wiresField.Add(e.NewItems[0] as Wire);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems[0] is Symbol)
                {
                    symbolsField.Remove(e.OldItems[0] as Symbol);
                    OnPropertyChanged("Symbols");
                }
                else if (e.OldItems[0] is Wire)
                {
                    wiresField.Remove(e.OldItems[0] as Wire);
                }
            }
        }
        /// <summary>
        /// The text before the first underscore of the TL Name picks which Settings array supplies
        /// the defaults; element i goes into Variables[i] for as many entries as both have. For
        /// example, with 5 variables and 3 Microstrips entries, only the first 3 variables are set.
        /// Any other prefix leaves the variables as they were.
        /// </summary>
        private void SetupTL(Component component)
        {
            string abbreviation = (component as TL).Name.Split('_')[0];
            switch (abbreviation)
            {
                case "MS":
                    for (int i = 0; i < Math.Min(component.Variables.Count, settingsField.Microstrips.Length); i++)
                    { component.Variables[i].ComplexValue = (Complex)settingsField.Microstrips[i]; }
                    break;
                case "SL":
                    for (int i = 0; i < Math.Min(component.Variables.Count, settingsField.Striplines.Length); i++)
                    { component.Variables[i].ComplexValue = (Complex)settingsField.Striplines[i]; }
                    break;
                case "SSL":
                    for (int i = 0; i < Math.Min(component.Variables.Count, settingsField.SSLs.Length); i++)
                    { component.Variables[i].ComplexValue = (Complex)settingsField.SSLs[i]; }
                    break;
                case "RB":
                    for (int i = 0; i < Math.Min(component.Variables.Count, settingsField.Rectangulars.Length); i++)
                    { component.Variables[i].ComplexValue = (Complex)settingsField.Rectangulars[i]; }
                    break;
            }
        }

        /// <summary>
        /// Runs for every symbol added to or removed from Symbols, normally through the Elements
        /// handler, and marks the diagram modified in both cases.
        /// </summary>
        protected void symbolsField_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                Symbol symbol = e.NewItems[0] as Symbol;
                // An empty component label gets the first unused one from GetNewLabel, and an
                // empty symbol label gets the next free number from GetNumbering, so later lookups
                // by label find a value.
                if (string.IsNullOrEmpty(symbol.Component.Label))
                {
                    symbol.Component.Label = GetNewLabel();
                }
                if (string.IsNullOrEmpty(symbol.Label))
                {
                    symbol.Label = GetNumbering(symbol);
                }
                // Tag receives the symbol label, for example "P2" for a port; PortIndex later
                // trims the letters from the Tag to recover the port number.
                symbol.Component.Tag = symbol.Label;
                if (!symbolDictionary.ContainsKey(symbol.Component.Label))
                    symbolDictionary.Add(symbol.Component.Label, symbol);

                // Internal nodes are built when the symbol is added, before any wire arrives; the
                // wire handler matches wire ends against these nodes.
                symbol.GetInternalNodes();

                // Transmission-line components get their default variable values from Settings as
                // soon as they are placed.
                if (symbol.Component is TL)
                {
                    SetupTL(symbol.Component as TL);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                // The removed symbol is taken out of every other symbol's Children by component
                // label. The dictionary entry is dropped, and the flag is set so the next
                // HasModified resets every component's FirstNodeIndex.
                Symbol removedSymbol = e.OldItems[0] as Symbol;
                foreach (Symbol symbol in symbolsField)
                {
                    for (int i = symbol.Children.Count - 1; i >= 0; i--)
                    {
                        if (symbol.Children[i].Component.Label == removedSymbol.Component.Label)
                        {
                            symbol.Children.RemoveAt(i);
                        }
                    }
                }
                symbolDictionary.Remove(removedSymbol.Component.Label);
                isSymbolsCollectionChanged = true;
            }
            modified = true;
            OnPropertyChanged("Modified");
        }

        /// <summary>
        /// When a wire is added, this connects it to symbols, links neighbours and rebuilds the
        /// nets; when a wire is removed, it only detaches the wire from symbols. RemoveComponent
        /// repairs the links and nets after removals.
        /// </summary>
        private void wiresField_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                Wire wire = e.NewItems[0] as Wire;
                // A symbol takes the wire into ConnectedWires when one of its internal nodes
                // equals the wire's Start or End, unless it already holds a wire with the same
                // Label.
                foreach (Symbol symbol in symbolsField)
                {
                    bool isConnected = false;
                    foreach (SymbolNode node in symbol.InternalNodes)
                    {
                        if (node.Equals(wire.Start))
                        {
                            if (!symbol.ConnectedWires.Any(f => f.Label.Equals(wire.Label)))
                            {
                                symbol.ConnectedWires.Add(wire);
                                isConnected = true;
                            }
                        }
                        if (node.Equals(wire.End))
                        {
                            if (!symbol.ConnectedWires.Any(f => f.Label.Equals(wire.Label)))
                            {
                                symbol.ConnectedWires.Add(wire);
                                isConnected = true;
                            }
                        }
                        // isConnected is kept per symbol and stays true for that symbol's
                        // remaining nodes. The Siblings checks stop a neighbour being added to
                        // Children twice, so the repeated passes add no duplicates.
                        if (isConnected)
                        {
                            string label = wire.Start.Label;
                            if (!symbol.Component.Label.Equals(label))
                            {
                                Symbol neighbor = GetSymbolByLabel(label);
                                if (neighbor != null)
                                {
                                    if (symbol.Siblings.Where(f => f.Label.Equals(label)).Count() == 0)
                                    {
                                        symbol.Children.Add(neighbor);
                                    }
                                    if (neighbor.Siblings.Where(f => f.Label.Equals(symbol.Component.Label)).Count() == 0)
                                    {
                                        neighbor.Children.Add(symbol);
                                    }
                                }
                            }
                            label = wire.End.Label;
                            if (!symbol.Component.Label.Equals(label))
                            {
                                Symbol neighbor = GetSymbolByLabel(label);
                                if (neighbor != null)
                                {
                                    if (symbol.Siblings.Where(f => f.Label.Equals(label)).Count() == 0)
                                    {
                                        symbol.Children.Add(neighbor);
                                    }
                                    if (neighbor.Siblings.Where(f => f.Label.Equals(symbol.Component.Label)).Count() == 0)
                                    {
                                        neighbor.Children.Add(symbol);
                                    }
                                }
                            }
                        }
                    }
                }

                // The loop stops before the last wire because Add appends, so the last wire is the
                // one just added. Each earlier wire is compared with it, and when they share
                // neighbours, the first two returned labels are linked both ways.
                for (int i = 0; i < wiresField.Count - 1; i++)
                {
                    Wire otherWire = wiresField[i];
                    string[] neighborLabels = CircuitManager.GetSharedNeighbors(wire, otherWire);
                    if (neighborLabels.Length >= 2)
                    {
                        string label = neighborLabels[1];
                        Symbol parent = GetSymbolByLabel(neighborLabels[0]);
                        if (parent != null)
                        {
                            Symbol child = GetSymbolByLabel(label);
                            if (child != null)
                            {
                                if (parent.Siblings.Where(f => f.Label.Equals(label)).Count() == 0)
                                {
                                    parent.Children.Add(child);
                                }
                                if (child.Siblings.Where(f => f.Label.Equals(parent.Component.Label)).Count() == 0)
                                {
                                    child.Children.Add(parent);
                                }
                            }
                        }
                    }
                }
                // Nets are rebuilt from all wires after each addition, and then every symbol in a
                // net gets every other symbol of that net as a child. Because i and j both run
                // over all symbols, the links go both ways.
                FormCommonNodes();
                foreach (CircuitNode node in commonNodes)
                {
                    for (int i = 0; i < node.Symbols.Count; i++)
                    {
                        Symbol parent = node.Symbols[i];
                        if (parent != null)
                        {
                            for (int j = 0; j < node.Symbols.Count; j++)
                            {
                                if (j != i)
                                {
                                    Symbol child = node.Symbols[j];
                                    if (child != null)
                                    {
                                        if (parent.Siblings.Where(f => f.Label.Equals(child.Component.Label)).Count() == 0)
                                        {
                                            parent.Children.Add(child);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                // A wire is removed from ConnectedWires of any symbol that owns either of its end
                // nodes; Children and the nets are left as they are.
                Wire wire = e.OldItems[0] as Wire;
                foreach (Symbol symbol in symbolsField)
                {
                    if (symbol.InternalNodes.Contains(wire.Start))
                    {
                        symbol.ConnectedWires.Remove(wire);
                    }
                    if (symbol.InternalNodes.Contains(wire.End))
                    {
                        symbol.ConnectedWires.Remove(wire);
                    }
                }
            }
            modified = true;
            OnPropertyChanged("Modified");
        }

        private void circuitNodes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }
        #endregion
        #region Implementations


        /// <summary>
        /// Any change to Messages, including Clear, notifies LastMessage.
        /// </summary>
        private void messagesField_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("LastMessage");
        }


        /// <summary>
        /// Default XML serializer
        /// </summary>
        /// <returns></returns>
        public virtual string Serialize()
        {
            StreamReader streamReader = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The XML is written into memory and read back from the start as text, so the
                // returned string is the whole document.
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                streamReader = new StreamReader(memoryStream);
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Both out-parameter overloads turn any exception from parsing into a false return, with
        /// the exception handed back instead of thrown.
        /// </summary>
        public static bool Deserialize(string xml, out CircuitDiagram obj, out Exception exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        public static bool Deserialize(string xml, out CircuitDiagram obj)
        {
            Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static CircuitDiagram Deserialize(string xml)
        {
            using (StringReader stringReader = new StringReader(xml))
            {
                // Deserialization goes through the shared serializer; the new object's constructor
                // runs Initialize first, so its handlers see the elements as they are filled.
                return (CircuitDiagram)Serializer.Deserialize(XmlReader.Create(stringReader));
            }
        }


        /// <summary>
        /// Default XML file saver
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="exception"></param>
        /// <returns></returns>
        public virtual bool SaveToFile(string fileName, out Exception exception)
        {
            // Same as the overload below, but any I/O or serialization exception is returned
            // through the out parameter with false.
            exception = null;
            try
            {
                SaveToFile(fileName);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        /// <summary>
        /// Default XML file saver
        /// </summary>
        /// <param name="fileName"></param>
        public virtual void SaveToFile(string fileName)
        {
            StreamWriter streamWriter = null;
            try
            {
                // Writes plain XML, not the zip that Save produces; CreateText overwrites an
                // existing file.
                string xml = Serialize();
                FileInfo fileInfo = new FileInfo(fileName);
                streamWriter = fileInfo.CreateText();
                streamWriter.WriteLine(xml);
                streamWriter.Close();
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Dispose();
                }
            }
        }


        /// <summary>
        /// Default XML file loader
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="obj"></param>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static bool LoadFromFile(string fileName, out CircuitDiagram obj, out Exception exception)
        {
            // Any exception while reading or parsing yields false with obj left null.
            exception = null;
            obj = null;
            try
            {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        public static bool LoadFromFile(string fileName, out CircuitDiagram obj)
        {
            Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        /// <summary>
        /// The whole file is read as text and both streams are closed before parsing, so a parse
        /// failure does not keep the file open.
        /// </summary>
        public static CircuitDiagram LoadFromFile(string fileName)
        {
            FileStream fileStream = null;
            StreamReader streamReader = null;
            try
            {
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                streamReader = new StreamReader(fileStream);
                string xml = streamReader.ReadToEnd();
                streamReader.Close();
                fileStream.Close();

                return Deserialize(xml);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Dispose();
                }
                if (streamReader != null)
                {
                    streamReader.Dispose();
                }
            }
        }

        public static CircuitDiagram LoadFromFile(Stream stream)
        {
            StreamReader streamReader = null;
            try
            {
                // Disposing the StreamReader also closes the stream passed in, so the caller's
                // stream cannot be read afterwards.
                streamReader = new StreamReader(stream);
                string xml = streamReader.ReadToEnd();
                streamReader.Close();
                return Deserialize(xml);
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Dispose();
                }
            }
        }

        /// <summary>
        /// The label starts at "A" and moves to the next character until no component in Symbols
        /// uses it. For example, with "A" and "B" taken, the result is "C". The label always stays
        /// one character long, which Convert.ToChar needs.
        /// </summary>
        private string GetNewLabel()
        {
            string label = "A";
            while (CountComponentsWithLabel(label) > 0)
            {
                char c = Convert.ToChar(label);
                label = ((char)(c + 1)).ToString();
            }
            return label;
        }
        /// <summary>
        /// Compares component labels with ==, so the match is exact and case-sensitive.
        /// </summary>
        private int CountComponentsWithLabel(string label)
        {
            return symbolsField.
                Where(f => f.Component.Label == label).
                Count();
        }
        /// <summary>
        /// Gets symbol from symbols collection by the label of its component
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        private Symbol GetSymbolByLabel(string label)
        {
            // Matches the component label, not the symbol label, and returns the first match or
            // null.
            foreach (Symbol symbol in symbolsField)
            {
                if (symbol.Component.Label.Equals(label))
                    return symbol;
            }
            return null;
        }
        /// <summary>
        /// Gets symbol from symbols collection by abbreviation of its symbol
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        private Symbol GetSymbolByAbbreviation(string label)
        {
            // Matches the symbol's own label, such as "P1", and returns the first match or null.
            foreach (Symbol symbol in symbolsField)
            {
                if (symbol.Label.Equals(label))
                    return symbol;
            }
            return null;
        }

        /// <summary>
        /// Gets symbol from symbols collection by its label
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        public SymbolNode GetSymbolNodeByLabel(string label)
        {
            // Nodes are compared by their ToString text; the first matching node over all symbols
            // wins, or null if none matches.
            foreach (Symbol symbol in symbolsField)
            {
                foreach (SymbolNode node in symbol.InternalNodes)
                {
                    if (node.ToString().Equals(label))
                    {
                        return node;
                    }
                }
            }
            return null;
        }
        protected string GetFirstSymbolNodeLabel(string label)
        {
            // Takes the first word character followed by one or more digits; for "xR12y" the scan
            // fails at "x" and matches "R12". The result is empty when nothing matches, and
            // CountNode uses it as the sort key.
            var regex = new Regex(@"[\w][\d]+");
            var match = regex.Match(label);
            string temp = string.Empty;
            if (match.Success)
            {
                temp = match.Value;
            }
            return temp;
        }

        /// <summary>
        /// Find the port circuit node
        /// </summary>
        /// <param name="sequence"></param>
        /// <returns></returns>
        private int PortIndex(int sequence)
        {
            // Returns the position in circuitNodes of the first node holding a Port whose number
            // equals sequence, or -1 if there is none.
            for (int i = 0; i < circuitNodes.Count; i++)
            {
                foreach (Symbol symbol in circuitNodes[i].Symbols)
                {
                    if (symbol.Component is Port)
                    {
                        // TrimStart strips any leading P, O, R or T characters in any order, so a
                        // Tag of "P2" gives 2. Anything other than digits left after trimming
                        // makes Convert.ToInt32 throw.
                        int index = Convert.ToInt32(symbol.Component.Tag.ToString().TrimStart('P', 'O', 'R', 'T'));
                        if (sequence.Equals(index))
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// One merging pass over the nodes; MergeNodes and CountCircuitNode repeat it until the
        /// count stops falling.
        /// </summary>
        private List<CircuitNode> SimplifyNodes(List<CircuitNode> nodes)
        {
            var temporaryCollection = new List<CircuitNode>();
            for (int i = 0; i < nodes.Count; i++)
            {
                bool isShared = false;
                CircuitNode temporaryNode = null;
                CircuitNode source = nodes[i];
                for (int j = 0; j < nodes.Count; j++)
                {
                    if (j != i)
                    {
                        CircuitNode target = nodes[j];
                        // When several other nodes are contained, temporaryNode holds the result
                        // of the last Merge of source with one of them, and isShared records that
                        // at least one matched.
                        bool contained = source.Contains(target);
                        if (contained)
                        {
                            temporaryNode = source.Merge(target);
                        }
                        isShared |= contained;
                    }
                }
                if (isShared)
                {
                    // Results are de-duplicated by Label, so two merges that produce the same
                    // label add only one node. For example, three single-wire nodes where the
                    // first two share a point can come out of one pass as two nodes.
                    if (!ContainsNode(temporaryCollection, temporaryNode))
                    {
                        temporaryCollection.Add(temporaryNode);
                    }
                }
                else
                {
                    if (!ContainsNode(temporaryCollection, source))
                    {
                        temporaryCollection.Add(source);
                    }
                }
            }
            return temporaryCollection;
        }

        /// <summary>
        /// Compares by Label only and scans the whole list.
        /// </summary>
        private bool ContainsNode(List<CircuitNode> collection, CircuitNode node)
        {
            bool result = false;
            foreach (CircuitNode n in collection)
            {
                if (n.Label.Equals(node.Label))
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// Finds the common nodes
        /// </summary>
        /// <returns></returns>
        public List<CircuitNode> MergeNodes()
        {
            foreach (Wire wire in wiresField)
            {
                // Before grouping, each wire end is pointed at the live symbol in Symbols with the
                // same Guid. This matters after loading or cloning, when the ends may refer to
                // other instances; if no symbol has that Guid, SetParent receives null.
                if (wire.Start.Parent != null)
                {
                    Symbol symbolStart = symbolsField.Where(f => f.Guid == wire.Start.Parent.Guid).FirstOrDefault();
                    wire.Start.SetParent(symbolStart);
                }
                if (wire.End.Parent != null)
                {
                    Symbol symbolEnd = symbolsField.Where(f => f.Guid == wire.End.Parent.Guid).FirstOrDefault();
                    wire.End.SetParent(symbolEnd);
                }
            }
            // Every wire starts as its own node, so an unconnected wire becomes a net by itself.
            var collection = new List<CircuitNode>();
            for (int i = 0; i < wiresField.Count; i++)
            {
                CircuitNode node = new CircuitNode();
                node.Add(wiresField[i]);
                collection.Add(node);
            }

            int count = collection.Count;
            collection = SimplifyNodes(collection);

            // The empty loop repeats SimplifyNodes while a pass shrinks the list. For example,
            // counts of 5, then 3, then 3 stop after the third pass.
            for (; collection.Count < count; count = collection.Count, collection = SimplifyNodes(collection))
            {
            }
            // Each wired symbol other than a Port or Ground gets a separate single-node net for
            // every internal node that no grouped net contains; symbols without wires add nothing.
            foreach (Symbol symbol in Symbols)
            {
                if (!(symbol.Component is Port || symbol.Component is Ground))
                {
                    List<SymbolNode> nodes = GetUnsharedNodes(symbol, collection);

                    foreach (var n in nodes)
                    {
                        CircuitNode node = new CircuitNode();
                        node.Add(n);
                        collection.Add(node);
                    }
                }
            }
            return collection;
        }

        /// <summary>
        /// Returns the first node of a wired symbol that no common node holds, or null
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private SymbolNode GetUnsharedNode(Symbol symbol)
        {
            // Returns only the first such node, and it checks the commonNodes field rather than a
            // passed-in list; CountCircuitNode calls it after refilling commonNodes.
            if (symbol.ConnectedWires.Count == 0)
                return null;

            foreach (SymbolNode s in symbol.InternalNodes)
            {
                bool isShared = false;
                foreach (CircuitNode node in commonNodes)
                {
                    isShared |= node.Contains(s);
                }
                if (!isShared)
                {
                    return s;
                }
            }
            return null;
        }

        private List<SymbolNode> GetUnsharedNodes(Symbol symbol, List<CircuitNode> nodes)
        {
            // An unwired symbol returns an empty list, so floating parts add no nets.
            var result = new List<SymbolNode>();
            if (symbol.ConnectedWires.Count == 0)
                return result;
            foreach (SymbolNode s in symbol.InternalNodes)
            {
                bool isShared = false;
                foreach (CircuitNode node in nodes)
                {
                    isShared |= node.Contains(s);
                }
                if (!isShared)
                {
                    result.Add(s);
                }
            }
            return result;
        }

        /// <summary>
        /// True when a net holding the symbol's component also holds as many of its nodes as the
        /// symbol has, so every terminal sits on one net. A Port needs strictly more than its node
        /// count.
        /// </summary>
        private bool IsShorted(Symbol symbol)
        {
            bool result = false;
            foreach (CircuitNode commonNode in commonNodes)
            {
                // Nodes are attributed to the symbol by comparing the parent symbol's Label. For
                // example, a two-node part with both nodes in one net gives count 2 ≥ 2, so the
                // result is true.
                if (commonNode.Contains(symbol.Component.Label))
                {
                    int count = 0;
                    foreach (SymbolNode s in commonNode.SymbolNodes)
                    {
                        if (s.Parent.Label.Equals(symbol.Label))
                        {
                            count++;
                        }
                    }
                    if (symbol.Component is Port)
                    {
                        result |= (count > symbol.InternalNodes.Count);
                    }
                    else
                    {
                        result |= (count >= symbol.InternalNodes.Count);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds f = x and sets v0 and v1 to 1 on top of the built-in variables before evaluating.
        /// </summary>
        protected Complex EvaluateExpression(MathNet.Symbolics.Expression expression, double x)
        {
            try
            {
                Dictionary<string, FloatingPoint> variables = ExpressionHelper.GetBuildInVariables();
                variables.Add("f", x);
                variables.Add("v0", 1d);
                variables.Add("v1", 1d);

                FloatingPoint fp = Evaluate.Evaluate(variables, expression);
                // Undefined and positive infinity both map to zero; negative infinity, complex
                // infinity and any thrown exception map to a real negative infinity.
                if (fp.IsUndef)
                    return Complex.Zero;

                if (fp.IsPosInf)
                    return Complex.Zero;

                if (fp.IsNegInf)
                    return new Complex(double.NegativeInfinity, 0);

                if (fp.IsComplexInf)
                    return new Complex(double.NegativeInfinity, 0);

                return fp.ComplexValue;
            }
            catch (Exception) { return new Complex(double.NegativeInfinity, 0); }
        }

        /// <summary>
        /// Same result mapping as the overload above, but it parses the text and binds only f
        /// besides the built-ins.
        /// </summary>
        protected Complex EvaluateExpression(string expression, double f)
        {
            try
            {
                Dictionary<string, FloatingPoint> variables = ExpressionHelper.GetBuildInVariables();
                variables.Add("f", f);
                FloatingPoint fp = ExpressionHelper.Evaluate(variables, expression);
                if (fp.IsUndef)
                    return Complex.Zero;
                if (fp.IsPosInf)
                    return Complex.Zero;
                if (fp.IsNegInf)
                    return new Complex(double.NegativeInfinity, 0);
                if (fp.IsComplexInf)
                    return new Complex(double.NegativeInfinity, 0);

                return fp.ComplexValue;
            }
            catch (Exception) { return new Complex(double.NegativeInfinity, 0); }
        }

        /// <summary>
        /// Deprecated! Swaps the input rows with output rows. Port radical values place them on frontal rows.
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        private string[][] Swap(string[][] sender)
        {
            int index = -1;
            int target = 0;
            int size = StringMatrix.GetRowCount(sender);

            // Finds the last row with "1" in the column two from the end and moves that row and
            // column to position 0; position 0 is not moved.
            for (int i = 0; i < sender.Count(); i++)
            {
                if (sender[i][size - 2] == "1")
                {
                    index = i; //input
                }
            }

            if (index > 0)
            {
                sender = StringMatrix.SwapRow(sender, index, target);
                sender = StringMatrix.SwapColumn(sender, index, target);
            }

            // The last row with "1" in the final column is then moved to size - 3. If no row
            // matches, index keeps the value from the first search.
            target = (size - 3);
            for (int i = 0; i < sender.Count(); i++)
            {
                if (sender[i][size - 1] == "1")
                {
                    index = i; //output
                }
            }

            if (index != target)
            {
                sender = StringMatrix.SwapRow(sender, index, target);
                sender = StringMatrix.SwapColumn(sender, index, target);
            }
            return sender;
        }


        private bool ContainsLabel(List<ElectronicObject> collection, string label)
        {
            foreach (ElectronicObject e in collection)
            {
                if (label.Equals(e.Label))
                    return true;
            }
            return false;
        }

        private List<ElectronicObject> Overlap(List<ElectronicObject> components1, List<ElectronicObject> components2)
        {
            List<ElectronicObject> temporaryCollection = new List<ElectronicObject>();

            // A label that matches several entries of components2 adds e1 once per match, so the
            // result can contain duplicates.
            foreach (ElectronicObject e1 in components1)
            {
                foreach (ElectronicObject e2 in components2)
                {
                    if (e1.Label.Equals(e2.Label))
                        temporaryCollection.Add(e1);
                }
            }
            return temporaryCollection;
        }

        private Complex GetNodeValue(List<ElectronicObject> components)
        {
            Complex result = new Complex();
            // Components contribute through Component.Value and other objects through
            // ElectronicObject.Value; the sum starts at zero, so an empty list gives 0.
            foreach (ElectronicObject e in components)
            {
                if (e is Component)
                {
                    result += (e as Component).Value;
                }
                else
                {
                    result += e.Value;
                }
            }
            return result;
        }

        public double GetMax(double max1, double max2)
        {
            // Returns whichever argument has the larger magnitude, keeping its sign. For example,
            // GetMax(-5, 3) gives -5, and equal magnitudes give max1.
            if (Math.Max(Math.Abs(max1), Math.Abs(max2)) != Math.Abs(max1))
            {
                return max2;
            }
            return max1;
        }

        public double GetMin(double min1, double min2)
        {
            // Returns whichever argument has the smaller magnitude, keeping its sign. For example,
            // GetMin(-5, 3) gives 3, and equal magnitudes give min1.
            if (Math.Min(Math.Abs(min1), Math.Abs(min2)) != Math.Abs(min1))
            {
                return min2;
            }
            return min1;
        }

        protected static bool IsDebug()
        {
            return System.Diagnostics.Debugger.IsAttached;
        }

        #region Design Routines

        public FreeNode CreateFreeNode()
        {
            Category category = new Category();
            category.Name = "FreeNodeCategory";

            // Name "freeNode" is what ConsolidateWires looks for. The node occupies one grid
            // block, has a 2 by 2 initial Y matrix and one node direction, and gets a fresh Guid
            // on each call.
            FreeNode node = new FreeNode
            {
                Abbreviation = "N",
                Category = category,
                Guid = Guid.NewGuid(),
                Name = "freeNode",
                Symbol = "M 6, 3 a 3, 3 0 1, 1 6, 0 a 3, 3 0 1, 1 -6, 0",
                YMatrixExpression = StringMatrix.Initial(2, 2),
                BlockWidth = System.Convert.ToInt32(Constants.GRID),
                BlockHeight = System.Convert.ToInt32(Constants.GRID),
                NodeDirections = { 1 }
            };
            return node;
        }

        /// <summary>
        /// Each entry is followed by two tabs and each row by a newline.
        /// </summary>
        public string PrintMatrix(string[][] matrix)
        {
            string txt = string.Empty;
            foreach (var item in matrix)
            {
                foreach (var atom in item)
                {
                    txt += string.Format("{0}\t\t", atom);
                }
                txt += "\n";
            }
            return txt;
        }

        protected string GenerateMatrixLatex(string[][] matrix)
        {
            var sb = new StringBuilder();
            sb.AppendLine(@"\begin{bmatrix}");

            for (var row = 0; row < matrix.Length; row++)
            {
                var item = string.Empty;
                if (row > 0)
                    item += @"\\";

                // Both loops run to matrix.Length, the row count, so each row writes as many
                // entries as there are rows, separated by "&". Row breaks are written as "\\" at
                // the start of every row after the first.
                for (var col = 0; col < matrix.Length; col++)
                {
                    if (col > 0)
                    {
                        item += " & ";
                    }

                    item += matrix[row][col];
                }

                sb.AppendLine(item);
            }

            sb.AppendLine(@"\end{bmatrix}");
            return sb.ToString();
        }

        protected string GenerateLatex(string prefix, Matrix<Complex> matrix)
        {
            var sb = new StringBuilder();

            if (!String.IsNullOrEmpty(prefix))
            {
                sb.AppendLine(@"\begin{" + prefix + "}");
            }
            for (var row = 0; row < matrix.RowCount; row++)
            {
                var item = string.Empty;
                if (row > 0)
                    item += @"\\";

                for (var col = 0; col < matrix.ColumnCount; col++)
                {
                    if (col > 0)
                    {
                        item += " & ";
                    }

                    string s = string.Empty;
                    Complex value = matrix.Row(row)[col];
                    // The real part is written when it is nonzero, or as "0" when both parts are
                    // zero. A positive imaginary part gets "+" only if text precedes it. For
                    // example, 3-2i gives "3-2i", 4i gives "4i" and 1.5+2i gives "1.5+2i"; numbers
                    // use the current culture's format.
                    if (value.Real != 0.0)
                    {
                        s += value.Real.ToString();
                    }
                    else
                    {
                        if (value.Imaginary == 0.0)
                        {
                            s += value.Real.ToString();
                        }
                    }
                    if (value.Imaginary > 0.0)
                    {
                        if (s.Length > 0)
                        {
                            s += "+";
                        }
                        s += value.Imaginary.ToString() + "i";
                    }
                    else if (value.Imaginary < 0.0)
                    {
                        s += value.Imaginary.ToString() + "i";
                    }
                    item += s;
                }

                sb.AppendLine(item);
            }

            if (!String.IsNullOrEmpty(prefix))
            {
                // The closing environment line has no trailing newline, unlike the opening one.
                sb.Append(@"\end{" + prefix + "}");
            }
            return sb.ToString();
        }

        protected void PrintTreeNode(int depth, TreeNode<Symbol> map)
        {
            depth++;
            string indent = " ";
            string prefix = string.Empty;
            for (int i = 0; i < depth; i++)
            {
                prefix += indent;
            }
            foreach (TreeNode<Symbol> child in map.Children)
            {
                PrintTreeNode(depth, child);
            }
        }
        #endregion

        #region Touchstone Calculator

        public SymbolNode GetSymbolNode(ElectronicGraphic sender, int index)
        {
            SymbolNode node = new SymbolNode();
            // The live element is found by Guid; NodeSymbol is tested before Symbol. If no element
            // matches, a new empty SymbolNode is returned, and an index out of range throws.
            ElectronicGraphic graphic = elementsField.Where(f => f.Guid == sender.Guid).FirstOrDefault();
            if (graphic is NodeSymbol)
            {
                node = (graphic as NodeSymbol).InternalNodes[index];
            }
            else if (graphic is Symbol)
            {
                node = (graphic as Symbol).InternalNodes[index];
            }
            return node;
        }

        public Wire GetWire(Wire sender)
        {
            Wire resultWire = new Wire { Pathfinder = pathfinder };

            SymbolNode nodeStart = sender.Start;
            SymbolNode nodeEnd = sender.End;

            // When neither end is on a free node, an existing wire joining the same two parents in
            // either direction is returned. Otherwise a new wire is built on the live parents'
            // nodes at the same indexes.
            if (!(nodeStart.Parent is NodeSymbol) && !(nodeEnd.Parent is NodeSymbol))
            {
                foreach (ElectronicGraphic graph in elementsField)
                {
                    if (graph is Wire)
                    {
                        if (sender.Start.Parent.Guid == (graph as Wire).Start.Parent.Guid && sender.End.Parent.Guid == (graph as Wire).End.Parent.Guid)
                        {
                            return graph as Wire;
                        }
                        else if (sender.End.Parent.Guid == (graph as Wire).Start.Parent.Guid && sender.Start.Parent.Guid == (graph as Wire).End.Parent.Guid)
                        {
                            return graph as Wire;
                        }
                    }
                }
                Symbol parentStart = elementsField.
                   Where(f => f.Guid == sender.Start.Parent.Guid).
                   FirstOrDefault() as Symbol;

                Symbol parentEnd = elementsField.
                    Where(f => f.Guid == sender.End.Parent.Guid).
                    FirstOrDefault() as Symbol;

                if (parentStart != null && parentEnd != null)
                {
                    return new Wire
                    {
                        Pathfinder = pathfinder,
                        Start = parentStart.InternalNodes[sender.Start.Index],
                        End = parentEnd.InternalNodes[sender.End.Index]
                    };
                }
            }

            // When an end is on a free node, each real end is resolved to the connected wire that
            // leaves that node index, checking Start before End.
            Wire wireStart = new Wire { Pathfinder = pathfinder };
            if (!(nodeStart.Parent is NodeSymbol))
            {
                Symbol symbolStart = elementsField.
                  Where(f => f.Guid == nodeStart.Parent.Guid).
                  FirstOrDefault() as Symbol;

                foreach (Wire wire in symbolStart.ConnectedWires)
                {
                    if (wire.Start.Parent == symbolStart && nodeStart.Index == wire.Start.Index)
                    {
                        wireStart = wire;
                        break;
                    }
                    else if (wire.End.Parent == symbolStart && nodeStart.Index == wire.End.Index)
                    {
                        wireStart = wire;
                        break;
                    }
                }
            }

            Wire wireEnd = new Wire { Pathfinder = pathfinder };
            if (!(nodeEnd.Parent is NodeSymbol))
            {
                Symbol symbolEnd = elementsField.
                    Where(f => f.Guid == nodeEnd.Parent.Guid).
                    FirstOrDefault() as Symbol;

                foreach (Wire wire in symbolEnd.ConnectedWires)
                {
                    if (wire.Start.Parent == symbolEnd && nodeEnd.Index == wire.Start.Index)
                    {
                        wireEnd = wire;
                        break;
                    }
                    else if (wire.End.Parent == symbolEnd && nodeEnd.Index == wire.End.Index)
                    {
                        wireEnd = wire;
                        break;
                    }
                }
            }

            // Elements is searched from the end, and the first element whose Guid matches either
            // resolved wire is returned; with no match the fresh empty wire is returned.
            for (int i = elementsField.Count - 1; i >= 0; i--)
            {
                ElectronicGraphic graphic = elementsField[i];
                if (graphic.Guid.Equals(wireStart.Guid))
                {
                    resultWire = (Wire)graphic;
                    break;
                }
                else if (graphic.Guid.Equals(wireEnd.Guid))
                {
                    resultWire = (Wire)graphic;
                    break;
                }

            }
            return resultWire;
        }

        public Wire GetFullWire(ElectronicGraphic sender)
        {
            Wire wire = sender as Wire;
            SymbolNode nodeStart = wire.Start;
            SymbolNode nodeEnd = wire.End;
            // An end sitting on a free node is replaced by the first real symbol node found among
            // that free node's wires. This looks through one free node only, not a chain of them.
            if (wire.Start.Parent is NodeSymbol)
            {
                foreach (Wire linkedWire in (wire.Start.Parent as NodeSymbol).ConnectedWires)
                {
                    if (!(linkedWire.Start.Parent is NodeSymbol))
                    {
                        nodeStart = linkedWire.Start.Parent.InternalNodes[linkedWire.Start.Index];
                        break;
                    }
                    if (!(linkedWire.End.Parent is NodeSymbol))
                    {
                        nodeStart = linkedWire.End.Parent.InternalNodes[linkedWire.End.Index];
                        break;
                    }
                }
            }

            if (wire.End.Parent is NodeSymbol)
            {
                foreach (Wire linkedWire in (wire.End.Parent as NodeSymbol).ConnectedWires)
                {
                    if (!(linkedWire.Start.Parent is NodeSymbol))
                    {
                        nodeEnd = linkedWire.Start.Parent.InternalNodes[linkedWire.Start.Index];
                        break;
                    }
                    if (!(linkedWire.End.Parent is NodeSymbol))
                    {
                        nodeEnd = linkedWire.End.Parent.InternalNodes[linkedWire.End.Index];
                        break;
                    }
                }
            }

            // The result is a new wire that is not added to Elements, so callers decide whether to
            // place it.
            wire = new Wire
            {
                Pathfinder = pathfinder,
                Start = nodeStart,
                End = nodeEnd
            };
            return wire;
        }

        public bool CheckWireExist(SymbolNode node)
        {
            // Needs a non-null fromNode. It returns true when some net holds both nodes and one of
            // fromNode's parent wires, and in that case it also ends the drawing by clearing
            // fromNode without raising FromNode.
            foreach (Wire wire in fromNode.Parent.ConnectedWires)
            {
                foreach (CircuitNode circuitNode in commonNodes)
                {
                    if (circuitNode.SymbolNodes.Contains(node) && circuitNode.SymbolNodes.Contains(fromNode) && circuitNode.Wires.Contains(wire))
                    {
                        fromNode.IsSelected = false;
                        fromNode = null;
                        return true;
                    }
                }
            }
            return false;
        }

        public CircuitNode GetShortcutNode(SymbolNode node)
        {
            CircuitNode shortcutNode = new CircuitNode();
            // Returns an empty CircuitNode, with an empty Label, when no drawing is in progress or
            // the start is not on a real symbol. FormShortestPath reads an empty Label as "not on
            // a net".
            if (fromNode == null)
                return shortcutNode;
            string value = node.ToString();
            if (fromNode.Parent == null)
            {
                return shortcutNode;
            }
            if (fromNode.Parent is NodeSymbol)
            {
                return shortcutNode;
            }
            // Only nets with at least two symbol nodes count, nodes are compared by text, and when
            // several nets match, the last one wins.
            foreach (CircuitNode circuitNode in commonNodes)
            {
                if (circuitNode.SymbolNodes.Count >= 2)
                {
                    foreach (SymbolNode symbolNode in circuitNode.SymbolNodes)
                    {
                        if (symbolNode.ToString() == value)
                        {
                            shortcutNode = circuitNode;
                        }

                    }
                }
            }

            return shortcutNode;
        }

        public void SegmentWire(Wire oldWire, SymbolNode middleNode)
        {
            // Removing and then adding two halves runs the wire handlers three times, so links and
            // nets are rebuilt after each step.
            elementsField.Remove(oldWire);
            Wire wire1 = new Wire { Pathfinder = pathfinder, Start = oldWire.Start, End = middleNode };
            elementsField.Add(wire1);
            Wire wire2 = new Wire { Pathfinder = pathfinder, Start = middleNode, End = oldWire.End };
            elementsField.Add(wire2);
        }

        public void ResetWires()
        {
            var wires = new List<Wire>();
            foreach (ElectronicGraphic selected in selectedCollection)
            {
                if (selected is Symbol)
                {
                    foreach (Wire w in (selected as Symbol).ConnectedWires)
                    {
                        foreach (SymbolNode n in (selected as Symbol).InternalNodes)
                        {
                            // After a move, each end of a connected wire that equals one of the
                            // symbol's nodes is pointed at that node instance and frozen.
                            if (w.Start.Equals(n))
                            {
                                w.Freeze = true;
                                w.Start = n;
                            }
                            if (w.End.Equals(n))
                            {
                                w.Freeze = true;
                                w.End = n;
                            }
                        }
                        if (!wires.Any(f => f.Equals(w)))
                        { wires.Add(w); }
                    }
                }

            }
            foreach (Wire wire in wires)
            {
                // Each affected wire is refreshed once, and IsSelected is saved before Refresh and
                // written back after it.
                bool state = wire.IsSelected;
                wire.Refresh();
                wire.IsSelected = state;
            }
        }

        public void AddWire(SymbolNode node, Wire wire)
        {
            if (node == null)
            {
                elementsField.Add(wire);
            }
            else
            {
                // A node with no label is a point on an existing wire rather than a symbol
                // terminal, so that wire is split there with a free node and nothing is routed.
                if (String.IsNullOrEmpty(node.Label))
                {
                    FormShortestPath(node.Position, wire);
                }
                else
                {

                    wire = FormShortestPath(wire);
                    elementsField.Add(wire);
                }
            }
        }

        public void AddWire(Wire wire)
        {
            wire = FormShortestPath(wire);
            // The routed wire is added only when it exists and its ends are different objects. A
            // null result means FormShortestPath already joined the nets through split wires.
            if (wire != null && wire.Start != wire.End)
            {
                elementsField.Add(wire);
            }
            if (fromNode != null)
            {
                fromNode.IsSelected = false;
            }
            fromNode = null;
        }
        #region Shortest Wire Path

        public void FormShortestPath(Position point, Wire oldWire)
        {
            NodeSymbol nodeSymbol = new NodeSymbol
            {
                Component = CreateFreeNode(),
            };

            // The free node is placed at the point shifted by 9 in both X and Y, registered with
            // the pathfinder, and used as the split point of oldWire. The new wire starts at
            // fromNode, so fromNode must be set.
            nodeSymbol.X = point.X - 9;
            nodeSymbol.Y = point.Y - 9;
            elementsField.Add(nodeSymbol);
            Wire newWire = new Wire
            {
                Pathfinder = pathfinder,
                Start = fromNode,
                End = nodeSymbol.FirstInternalNode
            };
            elementsField.Add(newWire);
            this.Pathfinder.Add(nodeSymbol);
            SegmentWire(oldWire, nodeSymbol.FirstInternalNode);
        }
        public Wire FormShortestPath(Wire sender)
        {
            // Looks for a cheaper join when either end already belongs to a net: the new wire may
            // end on the nearest point of that net's wires instead of on the clicked node.
            SymbolNode toNode = sender.End;
            CircuitNode toNet = GetShortcutNode(toNode);
            CircuitNode fromNet = GetShortcutNode(fromNode);
            bool toNodeShortcut = !string.IsNullOrEmpty(toNet.Label);
            bool fromNodeShortcut = !string.IsNullOrEmpty(fromNet.Label);

            if (toNodeShortcut || fromNodeShortcut)
            {
                // The straight distance is the baseline, and a net point is used only when it is
                // no farther. For example, fromNode (0,0) and toNode (100,0) give 100.
                double directDistance = Math.Sqrt(Math.Pow(Math.Abs(fromNode.Position.X - toNode.Position.X), 2) + Math.Pow(Math.Abs(fromNode.Position.Y - toNode.Position.Y), 2));
                double shortestDistance = directDistance;
                Position newPoint = new Position
                {
                    X = toNode.Position.X,
                    Y = toNode.Position.Y,
                };
                Position newPoint1 = new Position
                {
                    X = fromNode.Position.X,
                    Y = fromNode.Position.Y,
                };
                Wire toNetWire = null;
                Wire fromNetWire = null;
                // Every segment of every wire in the target net is sampled.
                if (toNodeShortcut)
                {
                    for (int i = 0; i < toNet.Wires.Count; i++)
                    {
                        double deltaX;
                        double deltaX2;
                        double deltaY;
                        double deltaY2;
                        foreach (var path in toNet.Wires[i].Paths)
                        {
                            deltaX = Math.Abs(fromNode.Position.X - path.X1);
                            deltaX2 = Math.Abs(fromNode.Position.X - path.X2);
                            deltaY = Math.Abs(fromNode.Position.Y - path.Y1);
                            deltaY2 = Math.Abs(fromNode.Position.Y - path.Y2);

                            double minX = Math.Min(deltaX, deltaX2);
                            double minY = Math.Min(deltaY, deltaY2);
                            double start = (path.Y1);
                            double end = (path.Y2);
                            // A segment with Y1 ≠ Y2 is treated as vertical at X1 and sampled
                            // every half grid along Y; the horizontal gap is the smaller distance
                            // from fromNode to either segment end.
                            if (start != end)
                            {
                                for (double j = Math.Min(start, end); j <= Math.Max(start, end); j += Constants.GRID * 0.5f)
                                {

                                    double distance = Math.Sqrt(Math.Pow(minX, 2) + Math.Pow(Math.Abs(fromNode.Position.Y - j), 2));
                                    // The comparison is <=, so a later sample at equal distance
                                    // wins. For example, a vertical segment at x=20 from y=0 to 40
                                    // gives 20 at y=0, which beats 100, so newPoint becomes
                                    // (20,0).
                                    if (distance <= shortestDistance)
                                    {
                                        newPoint.X = path.X1;
                                        newPoint.Y = j;
                                        shortestDistance = distance;
                                        toNetWire = toNet.Wires[i];
                                    }

                                }
                            }
                            else
                            {
                                // A segment with equal Y is treated as horizontal at Y1 and
                                // sampled every half grid along X.
                                deltaX = Math.Abs(fromNode.Position.X - path.X1);
                                deltaX2 = Math.Abs(fromNode.Position.X - path.X2);
                                deltaY2 = Math.Abs(fromNode.Position.Y - path.Y2);
                                deltaY = Math.Abs(fromNode.Position.Y - path.Y1);
                                minX = Math.Min(deltaX, deltaX2);
                                minY = Math.Min(deltaY, deltaY2);
                                start = (path.X1);
                                end = (path.X2);
                                if (start != end)
                                {
                                    for (double j = Math.Min(start, end); j <= Math.Max(start, end); j += Constants.GRID * 0.5f)
                                    {

                                        double distance = Math.Sqrt(Math.Pow(minY, 2) + Math.Pow(Math.Abs(fromNode.Position.X - j), 2));

                                        if (distance <= shortestDistance)
                                        {
                                            newPoint.Y = path.Y1;
                                            newPoint.X = j;
                                            shortestDistance = distance;
                                            toNetWire = toNet.Wires[i];
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                // The source net is measured from newPoint, the chosen point on the target side or
                // toNode's position, with the best distance reset to the baseline.
                if (fromNodeShortcut)
                {
                    shortestDistance = directDistance;
                    for (int i = 0; i < fromNet.Wires.Count; i++)
                    {
                        double deltaX;
                        double deltaX2;
                        double deltaY;
                        double deltaY2;
                        foreach (var path in fromNet.Wires[i].Paths)
                        {
                            deltaX = Math.Abs(newPoint.X - path.X1);
                            deltaX2 = Math.Abs(newPoint.X - path.X2);
                            deltaY = Math.Abs(newPoint.Y - path.Y1);
                            deltaY2 = Math.Abs(newPoint.Y - path.Y2);

                            double minX = Math.Min(deltaX, deltaX2);
                            double minY = Math.Min(deltaY, deltaY2);

                            double start = (path.Y1);
                            double end = (path.Y2);
                            if (start != end)
                            {
                                for (double j = Math.Min(start, end); j <= Math.Max(start, end); j += Constants.GRID * 0.5f)
                                {
                                    double distance = Math.Sqrt(Math.Pow(minX, 2) + Math.Pow(Math.Abs(newPoint.Y - j), 2));
                                    if (distance <= shortestDistance)
                                    {
                                        newPoint1.X = path.X1;
                                        newPoint1.Y = j;
                                        shortestDistance = distance;
                                        fromNetWire = fromNet.Wires[i];
                                    }
                                }
                            }
                            else
                            {
                                deltaX = Math.Abs(newPoint.X - path.X1);
                                deltaX2 = Math.Abs(newPoint.X - path.X2);
                                deltaY2 = Math.Abs(newPoint.Y - path.Y2);
                                deltaY = Math.Abs(newPoint.Y - path.Y1);
                                minX = Math.Min(deltaX, deltaX2);
                                minY = Math.Min(deltaY, deltaY2);
                                start = (path.X1);
                                end = (path.X2);
                                if (start != end)
                                {
                                    for (double j = Math.Min(start, end); j <= Math.Max(start, end); j += Constants.GRID * 0.5f)
                                    {
                                        double distance = Math.Sqrt(Math.Pow(minY, 2) + Math.Pow(Math.Abs(newPoint.X - j), 2));
                                        if (distance <= shortestDistance)
                                        {
                                            newPoint1.Y = path.Y1;
                                            newPoint1.X = j;
                                            shortestDistance = distance;
                                            fromNetWire = fromNet.Wires[i];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Equal texts mean both sides chose the same point, so the nets meet there; no new
                // wire is returned and the existing wires are split instead.
                if (newPoint.ToString() == newPoint1.ToString())
                {
                    // Only the source net offered a point, so the matching wire in Wires is
                    // replaced by two wires from its ends to toNode.
                    if (toNetWire == null && fromNetWire != null)
                    {
                        foreach (Wire w in wiresField)
                        {
                            if (w.ToString() == fromNetWire.ToString())
                            {
                                Wire wx = new Wire { Pathfinder = pathfinder, Start = w.Start, End = toNode };
                                Wire wx2 = new Wire { Pathfinder = pathfinder, Start = w.End, End = toNode };
                                elementsField.Remove(w);
                                elementsField.Add(wx);
                                elementsField.Add(wx2);
                                break;
                            }
                        }
                    }
                    else if (toNetWire != null && fromNetWire == null)
                    {
                        // Only the target net offered a point, so its matching wire is replaced by
                        // two wires from its ends to fromNode.
                        foreach (Wire w in wiresField)
                        {
                            if (w.ToString() == toNetWire.ToString())
                            {
                                Wire wx = new Wire { Pathfinder = pathfinder, Start = w.Start, End = fromNode };
                                Wire wx2 = new Wire { Pathfinder = pathfinder, Start = w.End, End = fromNode };
                                elementsField.Remove(w);
                                elementsField.Add(wx);
                                elementsField.Add(wx2);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A free node at the meeting point splits both net wires, which joins the
                        // two nets through it.
                        NodeSymbol nodeSymbol = new NodeSymbol
                        {
                            Component = CreateFreeNode(),
                        };

                        nodeSymbol.X = newPoint.X - 9;
                        nodeSymbol.Y = newPoint.Y - 9;

                        elementsField.Add(nodeSymbol);

                        this.Pathfinder.Add(nodeSymbol);

                        SegmentWire(toNetWire, nodeSymbol.FirstInternalNode);

                        SegmentWire(fromNetWire, nodeSymbol.FirstInternalNode);

                    }
                    // A null return tells AddWire that the connection was already made through
                    // split wires.
                    sender = null;
                }
                else if (shortestDistance < directDistance)
                {
                    // The shortcut beats the straight line, so a new wire is built between the
                    // chosen points.
                    Wire newWire = new Wire { Pathfinder = pathfinder };

                    if (toNetWire != null)
                    {
                        NodeSymbol nodeSymbol = new NodeSymbol
                        {
                            Component = CreateFreeNode(),

                        };
                        nodeSymbol.X = newPoint.X - 9;
                        nodeSymbol.Y = newPoint.Y - 9;
                        bool isNew = true;
                        foreach (Symbol symbol in symbolsField)
                        {
                            foreach (SymbolNode node in symbol.InternalNodes)
                            {
                                // If a symbol node already sits at the chosen point, the wire ends
                                // there and the prepared free node is never added. The break
                                // leaves only the inner loop, so later symbols can still overwrite
                                // the end.
                                if (nodeSymbol.FirstInternalNode.Position.ToString() == node.Position.ToString())
                                {
                                    newWire.End = node;
                                    isNew = false;
                                    break;
                                }
                            }
                        }
                        if (isNew)
                        {
                            // The free node is added, and the net wire split at it, only when the
                            // point differs from toNode; otherwise the wire simply ends on toNode.
                            if (nodeSymbol.FirstInternalNode.Position.ToString() != toNode.Position.ToString())
                            {
                                elementsField.Add(nodeSymbol);
                                this.Pathfinder.Add(nodeSymbol);
                                SegmentWire(toNetWire, nodeSymbol.FirstInternalNode);
                                newWire.End = nodeSymbol.FirstInternalNode;
                            }
                            else
                            {
                                newWire.End = toNode;
                            }
                        }
                    }
                    else
                    {
                        newWire.End = toNode;
                    }
                    // The start side mirrors the end side, using newPoint1, fromNetWire and
                    // fromNode.
                    if (fromNetWire != null)
                    {
                        NodeSymbol nodeSymbol = new NodeSymbol
                        {
                            Component = CreateFreeNode(),
                        };
                        nodeSymbol.X = newPoint1.X - 9;
                        nodeSymbol.Y = newPoint1.Y - 9;
                        bool isNew = true;
                        foreach (Symbol symbol in symbolsField)
                        {
                            foreach (SymbolNode node in symbol.InternalNodes)
                            {
                                if (nodeSymbol.FirstInternalNode.Position.ToString() == node.Position.ToString())
                                {
                                    newWire.Start = node;
                                    isNew = false;
                                    break;
                                }
                            }
                        }
                        if (isNew)
                        {
                            if (nodeSymbol.FirstInternalNode.Position.ToString() != fromNode.Position.ToString())
                            {
                                elementsField.Add(nodeSymbol);
                                this.Pathfinder.Add(nodeSymbol);
                                SegmentWire(fromNetWire, nodeSymbol.FirstInternalNode);
                                newWire.Start = nodeSymbol.FirstInternalNode;
                            }
                            else
                            {
                                newWire.Start = fromNode;
                            }
                        }
                    }
                    else
                    {
                        newWire.Start = fromNode;
                    }
                    sender = newWire;
                }
            }
            return sender;
        }
        #endregion
        /// <summary>
        /// Remove empty nodes
        /// </summary>
        /// <param name="symbols"></param>
        public void ConsolidateWires(ObservableCollection<Symbol> symbols)
        {
            // Two passes, so a free node left removable by the first pass is also handled.
            for (int i = 0; i < 2; i++)
            {
                foreach (Symbol symbol in symbols)
                {
                    if (symbol.Component.Name.Contains("freeNode") == true)
                    {
                        // A free node between exactly two wires is replaced by one wire joining
                        // the outer ends. The node is skipped when either wire has zero length.
                        if (symbol.ConnectedWires.Count == 2)
                        {
                            SymbolNode startNode = new SymbolNode();
                            SymbolNode endNode = new SymbolNode();
                            Wire wire1 = symbol.ConnectedWires[0];
                            Wire wire2 = symbol.ConnectedWires[1];
                            if (wire1.Length == 0 || wire2.Length == 0)
                            {
                                continue;
                            }

                            // The branches cover how the two wires meet at the node: head to tail,
                            // tail to head, start to start or end to end. For example, A→N and N→B
                            // whose ends share X become A→B; otherwise the same pair becomes B→A.
                            if (wire2.Start.Position.ToString() == wire1.End.Position.ToString())
                            {
                                if (wire1.End.Position.X == wire2.End.Position.X)
                                {
                                    startNode = wire1.Start;
                                    endNode = wire2.End;

                                }
                                else
                                {
                                    startNode = wire2.End;
                                    endNode = wire1.Start;
                                }

                            }
                            else if (wire1.Start.Position.ToString() == wire2.End.Position.ToString())
                            {
                                if (wire2.End.Position.X == wire1.End.Position.X)
                                {
                                    startNode = wire2.Start;
                                    endNode = wire1.End;
                                }
                                else
                                {
                                    startNode = wire1.End;
                                    endNode = wire2.Start;
                                }
                            }
                            else if (wire1.Start.Position.ToString() == wire2.Start.Position.ToString())
                            {
                                startNode = wire1.End;
                                endNode = wire2.End;
                            }
                            else if (wire1.End.Position.ToString() == wire2.End.Position.ToString())
                            {
                                startNode = wire1.Start;
                                endNode = wire2.Start;
                            }
                            else
                            {
                                startNode = wire2.End;
                                endNode = wire1.Start;
                            }

                            // Both wires and the node leave Elements and the pathfinder before the
                            // joining wire is added, so the handlers never see both old and new
                            // wires at once.
                            elementsField.Remove(wire1);
                            elementsField.Remove(wire2);
                            elementsField.Remove(symbol);
                            this.Pathfinder.Remove(symbol);


                            var newWire = new Wire { Pathfinder = pathfinder, Start = startNode, End = endNode };
                            elementsField.Add(newWire);
                        }
                        else if (symbol.ConnectedWires.Count == 1)
                        {
                            // A free node on a single wire is a dangling end: the wire and the
                            // node are both removed.
                            Wire wire1 = symbol.ConnectedWires[0];
                            elementsField.Remove(wire1);
                            elementsField.Remove(symbol);
                            this.Pathfinder.Remove(symbol);
                        }
                        else if (symbol.ConnectedWires.Count == 0)
                        {
                            // A free node with no wires is removed.
                            elementsField.Remove(symbol);
                            this.Pathfinder.Remove(symbol);
                        }
                    }
                }
            }
        }

        #endregion

        protected void Initialize()
        {
            // Starts a fresh diagram as saved and unmodified.
            this.isSaved = true;
            this.modified = false;
            this.fromNode = null;
            this.inputImpedance = 0;
            this.outputImpedance = 0;

            this.titleField = string.Empty;
            this.revisionField = string.Empty;
            this.companyNameField = string.Empty;
            this.logoBufferField = new byte[0];
            this.authorField = string.Empty;

            this.settingsField = new Settings();
            // Only this first Settings object is subscribed; its Modified changes mark the diagram
            // modified.
            settingsField.PropertyChanged += new PropertyChangedEventHandler(SettingsField_PropertyChanged);

            this.errors = new List<string>();

            messagesField = new ObservableCollection<Message>();
            messagesField.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(messagesField_CollectionChanged);

            this.dismissAllMessagesCommand = new DismissAllMessagesCommand(this);

            this.elementsField = new ObservableCollection<ElectronicGraphic>();
            // The handler chain starts here: Elements feeds Symbols and Wires, whose handlers then
            // label, link and form nets. Nothing fires during Initialize because every collection
            // is still empty.
            this.elementsField.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(elementsField_CollectionChanged);

            this.symbolDictionary = new Dictionary<string, Symbol>();
            this.symbolsField = new ObservableCollection<Symbol>();
            this.symbolsField.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(symbolsField_CollectionChanged);

            // The static navigator is pointed at this diagram's symbols.
            Navigator.Symbols = symbolsField;

            this.selectedCollection = new ObservableCollection<ElectronicGraphic>();

            variablesField = new HasParentObservableCollection<Variable>();

            this.circuitNodes = new List<CircuitNode>();
            this.commonNodes = new ObservableCollection<CircuitNode>();
            this.commonNodes.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(circuitNodes_CollectionChanged);

            this.bonds = new List<Bond>();
            this.wiresField = new ObservableCollection<Wire>();
            // Wires gets its handler after symbolDictionary, Symbols and the nets exist, because
            // adding a wire reads all of them.
            this.wiresField.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(wiresField_CollectionChanged);

            this.chartTypeSelection = ChartType.SParams;
            this.chartNames = new ObservableCollection<string>();
            this.selectedChartOptions = new ObservableCollection<string>();
            this.chartParams = new SortedList<string, List<DataPoint>>();

            this.tuningManager = new TuningManager(this);

            this.resetToDefaultValueCommand = new ResetToDefaultValueCommand(this);
            this.setAsDefaultValueCommand = new SetAsDefaultValueCommand(this);

            removeComponentCommand = new RemoveComponentCommand(this);

            addVariableCommand = new AddVariableCommand(this);
            removeVariableCommand = new RemoveVariableCommand(this);

            // The pathfinder is created last and receives this diagram.
            pathfinder = new Pathfinder(this);
        }

        /// <summary>
        /// Update a symbol node
        /// </summary>
        /// <param name="symbols"></param>
        /// <param name="sender"></param>
        /// <returns></returns>
        protected SymbolNode MatchSymbolNode(List<ElectronicGraphic> symbols, SymbolNode sender)
        {
            // Returns the live node whose text equals sender's, or a new empty SymbolNode when
            // none matches.
            foreach (ElectronicGraphic graph in symbols)
            {
                if (graph is Symbol)
                {
                    foreach (SymbolNode node in (graph as Symbol).InternalNodes)
                    {
                        if (sender.ToString() == node.ToString())
                            return node;
                    }
                }
            }
            return new SymbolNode();
        }

        public CircuitDiagram Clone()
        {
            // The constructor already ran Initialize; the collections are replaced below so the
            // copy starts empty.
            CircuitDiagram diagram = new CircuitDiagram();
            diagram.messagesField = new ObservableCollection<Message>();
            diagram.elementsField = new ObservableCollection<ElectronicGraphic>();
            diagram.symbolsField = new ObservableCollection<Symbol>();
            diagram.commonNodes = new ObservableCollection<CircuitNode>();
            diagram.wiresField = new ObservableCollection<Wire>();
            // The new collections take the handlers that the constructor gave the ones they
            // replace, so added elements reach Symbols and Wires.
            diagram.messagesField.CollectionChanged += diagram.messagesField_CollectionChanged;
            diagram.elementsField.CollectionChanged += diagram.elementsField_CollectionChanged;
            diagram.symbolsField.CollectionChanged += diagram.symbolsField_CollectionChanged;
            diagram.commonNodes.CollectionChanged += diagram.circuitNodes_CollectionChanged;
            diagram.wiresField.CollectionChanged += diagram.wiresField_CollectionChanged;
            Navigator.Symbols = diagram.symbolsField;
            // The Settings object is shared by reference with the source diagram, not copied.
            diagram.Settings = settingsField;
            diagram.FileName = this.FileName;
            // FileName is set before the chart type and axis, so their setters apply the
            // Touchstone rule to the copy's chart data.
            diagram.ChartTypeSelection = chartTypeSelection;
            diagram.YAxis = yAxis;
            foreach (ElectronicGraphic graphic in elementsField)
            {
                if (graphic is NodeSymbol)
                {
                    // NodeSymbol is tested before Symbol because a free node is also a Symbol, and
                    // each clone enters through Elements so labels, links and nets are rebuilt.
                    diagram.Elements.Add((graphic as NodeSymbol).Clone());
                }
                else if (graphic is Symbol)
                {
                    diagram.Elements.Add((graphic as Symbol).Clone());
                }
                else if (graphic is Wire)
                {
                    Wire wire = graphic as Wire;
                    diagram.Elements.Add(wire.Clone() as Wire);
                }
            }
            foreach (var key in chartParams.Keys)
            {
                // The chart data lists are shared by reference, not copied.
                diagram.ChartParams.Add(key, chartParams[key]);
            }

            foreach (Variable variable in variablesField)
            {
                // Variables are the same instances as in the source, so editing one diagram's
                // variable changes the other's.
                diagram.Variables.Add(variable);
            }
            return diagram;
        }

        /// <summary>
        /// Create a new circuit diagram
        /// </summary>
        public void New()
        {
            this.fromNode = null;
            inputImpedance = 0;
            outputImpedance = 0;
            // Clear raises Reset, which the Elements handler does not mirror, so the typed
            // collections and lookups are cleared one by one.
            elementsField.Clear();
            symbolDictionary.Clear();
            symbolsField.Clear();
            wiresField.Clear();
            circuitNodes.Clear();
            commonNodes.Clear();
            bonds.Clear();
            variablesField.Clear();
            chartParams.Clear();
            messagesField.Clear();
            // Reset then clears the modified flags, and it marks the diagram saved only if
            // FileName is set.
            Reset();
        }

        /// <summary>
        /// Resets all modified states
        /// </summary>
        public void Reset()
        {
            isSymbolsCollectionChanged = false;
            // Clears the Modified flag on each symbol and its component, and sets
            // IsFormulaSetResolved back to false.
            foreach (Symbol symbol in symbolsField)
            {
                symbol.Modified = false;
                if (symbol.Component is Component)
                {
                    (symbol.Component as Component).Modified = false;
                    (symbol.Component as Component).IsFormulaSetResolved = false;
                }
            }
            settingsField.Modified = false;
            modified = false;
            OnPropertyChanged("Modified");
            // Without a FileName the diagram is not marked saved, so a never-saved diagram still
            // reads IsSaved false.
            if (!string.IsNullOrEmpty(FileName))
            {
                isSaved = true;
                OnPropertyChanged("IsSaved");
            }
        }

        public static CircuitDiagram Load(string fileName)
        {
            CircuitDiagram diagram = new CircuitDiagram();
            // Files that CircuitManager accepts as plain XML are read directly and skip the zip
            // import and symbol upgrades below; the relinking after this block runs for both
            // formats.
            if (CircuitManager.IsValidFileFormat(fileName))
            {
                diagram = LoadFromFile(fileName);
            }
            else
            {
                CircuitManager cm = new CircuitManager();
                using (ZipArchive archive = ZipFile.OpenRead(fileName))
                {
                    // The first entry ending in ".xml" is the diagram; FirstOrDefault yields null
                    // when there is none, so Open would throw.
                    Stream stream = archive.Entries.
                        Where(f => f.Name.EndsWith(".xml")).
                        FirstOrDefault().Open();
                    diagram = LoadFromFile(stream);
                    // A Touchstone entry, judged by its extension, is imported into each data item
                    // whose FileName equals the entry name.
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string[] split = entry.Name.Split('.');
                        if (TouchstoneHelper.IsTouchstone("." + split[split.Length - 1]))
                        {
                            foreach (Symbol s in diagram.Symbols)
                            {
                                if (s.Component is DataItemBase)
                                {
                                    DataItemBase item = s.Component as DataItemBase;
                                    if (item.FileName == entry.Name)
                                    {
                                        stream = entry.Open();
                                        item.ImportTouchstone(stream, entry.Name);
                                    }
                                }
                            }
                        }
                    }
                }
                // Older layouts are adjusted in place: free nodes whose block size differs from
                // the grid, 36-pixel ports, and transistors with directions 90 and 270 get new
                // symbol data, sizes or directions and are shifted by fixed offsets.
                foreach (Symbol symbol in diagram.Symbols)
                {
                    if (symbol is NodeSymbol)
                    {
                        // Both width and height must differ from the grid for the free-node
                        // adjustment to apply.
                        if (symbol.Component.BlockWidth != System.Convert.ToInt32(Constants.GRID) && symbol.Component.BlockHeight != System.Convert.ToInt32(Constants.GRID))
                        {
                            (symbol.Component as FreeNode).Symbol = "M 6, 3 a 3, 3 0 1, 1 6, 0 a 3, 3 0 1, 1 -6, 0";
                            (symbol.Component as FreeNode).BlockWidth = System.Convert.ToInt32(Constants.GRID);
                            (symbol.Component as FreeNode).BlockHeight = System.Convert.ToInt32(Constants.GRID);
                            symbol.X += 9;
                            symbol.Y += 9;
                        }

                    }
                    if (symbol.Component is Port && symbol.Component.BlockWidth == 36 && symbol.Component.BlockHeight == 36)
                    {
                        (symbol.Component as Port).Symbol = "m 10,9 7.380157,0.00273 M 1.725757,1.6856276 V 16.29687 l 8.302424,-7.3056341 z";
                        (symbol.Component as Port).BlockWidth = 18;
                        (symbol.Component as Port).BlockHeight = 18;
                        symbol.X += 18;
                        symbol.Y += 9;
                    }
                    // Changing NodeDirections moves the terminals, so AdjustNodePosition and
                    // ResetWire re-place the nodes and their wires.
                    if (symbol.Component.Name == "BipolarTransistor" && symbol.Component.NodeDirections.Contains(90) && symbol.Component.NodeDirections.Contains(270))
                    {
                        (symbol.Component as Component).Symbol = "m 20,23 -1,3 h 5 z m -5,0 12,4 v 9 M 15,14 27,9 V 0 M 0.75,18 H 14 m 0,-9 v 19";
                        (symbol.Component as Component).NodeDirections[0] = 63;
                        (symbol.Component as Component).NodeDirections[2] = 297;
                        symbol.AdjustNodePosition();
                        symbol.ResetWire();



                    }
                    if (symbol.Component.Name == "FieldEffectTransistor" && symbol.Component.NodeDirections.Contains(90) && symbol.Component.NodeDirections.Contains(270))
                    {
                        (symbol.Component as Component).Symbol = "M 14,12 H 27 V 0 M 14,9 V 27 M 0.75,18 H 14 m 0,6 h 13 v 12";
                        (symbol.Component as Component).NodeDirections[0] = 63;
                        (symbol.Component as Component).NodeDirections[2] = 297;
                        symbol.AdjustNodePosition();
                        symbol.ResetWire();
                    }

                    // When CircuitManager has a definition with the same Name, the symbol drawing,
                    // the Y-matrix expression of components and a differing block size are taken
                    // from it.
                    if (cm.Definitions.ElectronicObjectCollection.ContainsKey(symbol.Component.Name))
                    {
                        ElectronicObject obj = cm.Definitions.ElectronicObjectCollection[symbol.Component.Name].Clone();
                        symbol.Component.Symbol = obj.Symbol;
                        if (symbol.Component is Component)
                        {
                            (symbol.Component as Component).YMatrixExpression = (obj as Component).YMatrixExpression;
                        }
                        if (symbol.Component.BlockWidth != obj.BlockWidth || symbol.Component.BlockHeight != obj.BlockHeight)
                        {
                            symbol.Component.BlockWidth = obj.BlockWidth;
                            symbol.Component.BlockHeight = obj.BlockHeight;

                        }
                        // An icon is copied from the definition only when the symbol has none.
                        if (symbol.Component.Icon == null)
                            symbol.Component.Icon = obj.Icon;
                    }
                }
                // Symbols are registered with the pathfinder before the wires are refreshed.
                foreach (Symbol s in diagram.Symbols)
                {
                    diagram.Pathfinder.Add(s);
                }
                foreach (Wire wire in diagram.Wires)
                {
                    wire.Pathfinder = diagram.Pathfinder;
                    wire.Refresh();
                }
            }
            // Children are rebuilt from each symbol's Siblings by component label; First throws if
            // a sibling label has no symbol.
            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                foreach (ElectronicObject sibling in diagram.Symbols[i].Siblings)
                {
                    Symbol neighbor = diagram.Symbols.Where(f => f.Component.Label.Equals(sibling.Label)).First();
                    diagram.Symbols[i].Children.Add(neighbor);
                }
                // Every variable is evaluated inside the per-symbol loop, so all variables are
                // evaluated again for each symbol, before that symbol's component receives them.
                foreach (Variable variable in diagram.Variables)
                {
                    variable.EvaluateVariable();
                }
                // TL components run Evaluate, and other components run Calculate.
                if (diagram.Symbols[i].Component is Component)
                {
                    (diagram.Symbols[i].Component as Component).SetVariables(diagram.Variables.ToList());
                }
                if (diagram.Symbols[i].Component is TL)
                {
                    (diagram.Symbols[i].Component as TL).Evaluate();
                }
                else if (diagram.Symbols[i].Component is Component)
                {
                    (diagram.Symbols[i].Component as Component).Calculate();
                }
            }

            // Wire ends are re-pointed at the loaded symbols by the parent's symbol Label; First
            // throws when no symbol has that label.
            for (int i = 0; i < diagram.Wires.Count; i++)
            {
                string label = diagram.Wires[i].Start.Parent.Label;
                Symbol parent = diagram.Symbols.
                    Where(f => f.Label.Equals(label)).First();
                diagram.Wires[i].Start.SetParent(parent);

                label = diagram.Wires[i].End.Parent.Label;
                parent = diagram.Symbols.
                    Where(f => f.Label.Equals(label)).First();
                diagram.Wires[i].End.SetParent(parent);
            }
            int index = 0;
            // The noise parameters are re-keyed: the n-th entry gets SmithFrequencies[n] as its
            // key, so SmithFrequencies needs at least as many entries. Entries are collected first
            // because the dictionary cannot change while it is enumerated.
            Dictionary<ScientificDouble, ObservableCollection<NoiseParameter>> temporary =
                new Dictionary<ScientificDouble, ObservableCollection<NoiseParameter>>();
            foreach (KeyValuePair<ScientificDouble, ObservableCollection<NoiseParameter>> kvp in diagram.Settings.NoiseParameters)
            {
                var collection = new ObservableCollection<NoiseParameter>();
                foreach (NoiseParameter np in kvp.Value)
                {
                    collection.Add(new NoiseParameter
                    {
                        dB = np.dB,
                        Frequency = np.Frequency,
                        GammaOpt = np.GammaOpt,
                        Min = np.Min,
                        Ratio = np.Ratio,
                    });
                }
                temporary.Add(diagram.Settings.SmithFrequencies[index], collection);
                index++;
            }
            // The dictionary is refilled with fresh copies under the new keys.
            diagram.Settings.NoiseParameters.Clear();
            foreach (KeyValuePair<ScientificDouble, ObservableCollection<NoiseParameter>> kvp in temporary)
            {
                var collection = new ObservableCollection<NoiseParameter>();
                foreach (NoiseParameter np in kvp.Value)
                {
                    collection.Add(new NoiseParameter
                    {
                        dB = np.dB,
                        Frequency = np.Frequency,
                        GammaOpt = np.GammaOpt,
                        Min = np.Min,
                        Ratio = np.Ratio,
                    });
                }
                diagram.Settings.NoiseParameters.Add(kvp.Key, collection);
            }

            // Nets are rebuilt and the diagram validated before FileName is set.
            diagram.FormCommonNodes();
            diagram.Validate();

            diagram.FileName = fileName;
            return diagram;
        }

        public static CircuitDiagram PartialLoad(string fileName)
        {
            CircuitDiagram diagram = new CircuitDiagram();
            // Loads layout only: no Touchstone import, variables, child links, nets or validation,
            // and FileName is not set.
            if (CircuitManager.IsValidFileFormat(fileName))
            {
                diagram = LoadFromFile(fileName);
            }
            else
            {
                CircuitManager cm = new CircuitManager();
                using (ZipArchive archive = ZipFile.OpenRead(fileName))
                {
                    // Every ".xml" entry is read, so the last one in the archive wins.
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.Name.EndsWith(".xml"))
                        {
                            diagram = LoadFromFile(entry.Open());
                        }
                    }
                }
                // Unlike Load, symbols are registered with the pathfinder and the wires refreshed
                // before the layout adjustments.
                foreach (Symbol s in diagram.Symbols)
                {
                    diagram.Pathfinder.Add(s);
                }
                foreach (Wire wire in diagram.Wires)
                {
                    wire.Pathfinder = diagram.Pathfinder;
                    wire.Refresh();
                }
                foreach (Symbol symbol in diagram.Symbols)
                {
                    // Here the free-node adjustment applies only when both block sizes are 0.
                    if (symbol is NodeSymbol && symbol.Component.BlockWidth == 0 && symbol.Component.BlockHeight == 0)
                    {
                        (symbol.Component as FreeNode).Symbol = "M 6, 3 a 3, 3 0 1, 1 6, 0 a 3, 3 0 1, 1 -6, 0";
                        (symbol.Component as FreeNode).BlockWidth = System.Convert.ToInt32(Constants.GRID);
                        (symbol.Component as FreeNode).BlockHeight = System.Convert.ToInt32(Constants.GRID);
                        symbol.X += 9;
                        symbol.Y += 9;
                    }
                    if (symbol.Component is Port && symbol.Component.BlockWidth == 36 && symbol.Component.BlockHeight == 36)
                    {
                        (symbol.Component as Port).Symbol = "m 10,9 7.380157,0.00273 M 1.725757,1.6856276 V 16.29687 l 8.302424,-7.3056341 z";
                        (symbol.Component as Port).BlockWidth = 18;
                        (symbol.Component as Port).BlockHeight = 18;
                        symbol.X += 18;
                        symbol.Y += 9;
                    }

                    if (symbol.Component.Name == "BipolarTransistor" && symbol.Component.NodeDirections.Contains(90) && symbol.Component.NodeDirections.Contains(270))
                    {
                        (symbol.Component as Component).Symbol = "m 20,23 -1,3 h 5 z m -5,0 12,4 v 9 M 15,14 27,9 V 0 M 0.75,18 H 14 m 0,-9 v 19";
                        (symbol.Component as Component).NodeDirections[0] = 63;
                        (symbol.Component as Component).NodeDirections[2] = 297;
                        symbol.AdjustNodePosition();
                        symbol.ResetWire();



                    }
                    if (symbol.Component.Name == "FieldEffectTransistor" && symbol.Component.NodeDirections.Contains(90) && symbol.Component.NodeDirections.Contains(270))
                    {
                        (symbol.Component as Component).Symbol = "M 14,12 H 27 V 0 M 14,9 V 27 M 0.75,18 H 14 m 0,6 h 13 v 12";
                        (symbol.Component as Component).NodeDirections[0] = 63;
                        (symbol.Component as Component).NodeDirections[2] = 297;
                        symbol.AdjustNodePosition();
                        symbol.ResetWire();


                    }

                    // Only the drawing is always taken from the definition; the size is copied
                    // only when one side is 0, the Y-matrix expression is not copied, and HasError
                    // is cleared.
                    if (cm.Definitions.ElectronicObjectCollection.ContainsKey(symbol.Component.Name))
                    {
                        ElectronicObject obj = cm.Definitions.ElectronicObjectCollection[symbol.Component.Name].Clone();
                        symbol.Component.Symbol = obj.Symbol;
                        if (symbol.Component.BlockWidth == 0 || symbol.Component.BlockHeight == 0)
                        {
                            symbol.Component.BlockWidth = obj.BlockWidth;
                            symbol.Component.BlockHeight = obj.BlockHeight;
                        }
                        symbol.HasError = false;
                    }
                }
            }
            return diagram;
        }
        /// <summary>
        /// Saves and then clears the modified state, so IsSaved reads true afterward.
        /// </summary>
        public void Save(string fileName)
        {
            SaveNewFile(fileName);
            Reset();
        }

        public void Save(string fileName, bool isNew)
        {
            if (isNew)
            {
                SaveNewFile(fileName);
            }
            else
            {
                // The existing file is opened to copy its unchanged Touchstone entries, then
                // truncated and rewritten inside SaveExistingFile.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open))
                {
                    SaveExistingFile(fileName, fileStream);
                }
            }
            Reset();
        }

        public void SaveWithoutReset(string fileName)
        {
            // Writes the file but leaves the modified flags and IsSaved as they are.
            AutoSave(fileName);
        }

        public void AutoSave(string fileName)
        {
            SaveNewFile(fileName);
        }

        /// <summary>
        /// The zip is built in a MemoryStream with leaveOpen set, and copied out only after the
        /// archive is disposed, because the archive's directory is written on dispose. It holds one
        /// Touchstone entry per data item, stored under its file name without the path, then the
        /// diagram XML named after the project file with .fpx replaced by .xml. The file is only
        /// created after the new zip is complete in memory, so a failed save leaves it as it was.
        /// </summary>
        private void SaveNewFile(string fileName)
        {
            // FileName is updated before writing, so it holds the new path even if the write
            // throws.
            FileName = fileName;
            lock (saveLock)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                    {
                        foreach (Symbol symbol in symbolsField)
                        {
                            if (symbol.Component is DataItemBase)
                            {
                                DataItemBase item = symbol.Component as DataItemBase;
                                if (!string.IsNullOrEmpty((item).FileName))
                                {
                                    FileInfo fileInfo = new FileInfo(item.FileName);
                                    // Each data item with a FileName is stored under its file name
                                    // without the directory, and IsNewFile is then cleared.
                                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry(fileInfo.Name).Open()))
                                    {
                                        writer.WriteLine(item.ExportTouchstone(true));
                                    }
                                    item.IsNewFile = false;
                                }
                            }
                        }

                        string xml = Serialize();
                        // Replace works on the whole path and GetFileName then drops the
                        // directory. For example, "designs/amp.fpx" becomes "amp.xml", and a path
                        // without ".fpx" keeps its own name.
                        string circuitName = fileName.Replace(EXTENSION, ".xml");
                        circuitName = Path.GetFileName(circuitName);
                        using (Stream stream = archive.CreateEntry(circuitName).Open())
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            writer.WriteLine(xml);
                        }
                    }

                    // FileMode.Create truncates or creates the file, and the buffered zip is
                    // copied from its start.
                    using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
                    {
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        memoryStream.CopyTo(fileStream);
                    }
                }
            }
        }

        /// <summary>
        /// Like SaveNewFile, but existing Touchstone entries are copied from the open archive
        /// rather than exported again.
        /// </summary>
        private void SaveExistingFile(string fileName, FileStream fileStream)
        {
            FileName = fileName;
            lock (saveLock)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                    {
                        foreach (Symbol symbol in symbolsField)
                        {
                            if (symbol.Component is DataItemBase)
                            {
                                DataItemBase item = symbol.Component as DataItemBase;
                                if (!string.IsNullOrEmpty((item).FileName))
                                {
                                    // The old archive is opened over the caller's stream with
                                    // leaveOpen set, once per data item. Entries are looked up by
                                    // the item's full FileName.
                                    using (ZipArchive arch = new ZipArchive(fileStream, ZipArchiveMode.Read, true))
                                    {
                                        var entry = arch.GetEntry(item.FileName);
                                        // A missing entry or a new file is exported fresh under
                                        // the file name without its directory, and the loop moves
                                        // on.
                                        if (entry == null || item.IsNewFile)
                                        {
                                            FileInfo fileInfo = new FileInfo(item.FileName);
                                            using (StreamWriter writer = new StreamWriter(archive.CreateEntry(fileInfo.Name).Open()))
                                            {
                                                writer.WriteLine(item.ExportTouchstone(true));
                                            }
                                            item.IsNewFile = false;
                                            continue;
                                        }
                                        // The old entry is extracted to a temporary file and added
                                        // to the new archive under item.FileName, and the
                                        // temporary file is then deleted.
                                        string path = Path.GetTempFileName();
                                        entry.ExtractToFile(path, true);
                                        archive.CreateEntryFromFile(path, item.FileName, CompressionLevel.Fastest);


                                        File.Delete(path);
                                    }
                                }
                            }
                        }

                        string xml = Serialize();
                        string circuitName = fileName.Replace(EXTENSION, ".xml");
                        circuitName = Path.GetFileName(circuitName);
                        using (Stream stream = archive.CreateEntry(circuitName).Open())
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            writer.WriteLine(xml);
                        }
                    }
                    // The read stream is closed before the file is recreated, since the file
                    // cannot be truncated while it is still open for reading.
                    fileStream.Dispose();
                    fileStream = new FileStream(fileName, FileMode.Create);
                    using (fileStream)
                    {
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        memoryStream.CopyTo(fileStream);
                    }
                }
            }
        }

        public void AddToSelections(ElectronicGraphic obj)
        {
            foreach (ElectronicGraphic symbol in elementsField)
            {
                if (symbol is Wire)
                {
                    Wire wire = symbol as Wire;
                    if (obj is Wire)
                    {
                        if (wire.Label.Equals((obj as Wire).Label))
                        {
                            wire.IsSelected = true;
                        }
                        // The object is added to the selection inside the loop, so it is added
                        // only if Elements has an element of the matching kind; an empty Elements
                        // selects nothing.
                        if (!selectedCollection.Any(f => f.Equals(obj)))
                        {
                            selectedCollection.Add(obj);
                        }
                    }
                }
                else if (obj is Symbol)
                {
                    if (symbol.Label.Equals((obj as Symbol).Label))
                    {
                        symbol.IsSelected = true;
                    }
                    if (!selectedCollection.Any(f => f.Equals(obj)))
                    {
                        selectedCollection.Add(obj);
                    }
                }
            }
        }

        public void RemoveFromSelections(ElectronicGraphic obj)
        {
            foreach (ElectronicGraphic symbol in elementsField)
            {
                if (symbol is Wire)
                {
                    Wire wire = symbol as Wire;
                    if (obj is Wire)
                    {
                        if (wire.Label.Equals((obj as Wire).Label))
                        {
                            wire.IsSelected = false;
                        }
                    }
                }
                else if (obj is Symbol)
                {
                    if (symbol.Label.Equals((obj as Symbol).Label))
                    {
                        symbol.IsSelected = false;
                    }
                }
            }
            // Highlights are removed by Label match, then the object is taken out of the
            // selection.
            selectedCollection.Remove(obj);
        }

        public void ClearSelections()
        {
            foreach (ElectronicGraphic symbol in elementsField)
            {
                symbol.IsSelected = false;
            }
            selectedCollection.Clear();
        }

        public string GetNumbering(Symbol symbol)
        {
            string label = symbol.Component.Abbreviation;
            // Symbols with the same component Name are sorted by label length, then by text, so
            // "R2" comes before "R10".
            var numbering = symbolsField.
                Where(f => f.Component.Name == symbol.Component.Name &&
                !string.IsNullOrEmpty(f.Label)).
                OrderBy(f => f.Label.Length).
                ThenBy(f => f.Label).ToList();

            int index = 0;
            for (int i = 0; i < numbering.Count; i++)
            {
                // Every label with the abbreviation removed must be an integer, or Convert throws.
                // For example, R1, R2, R4 stop at R4 because 2 < 3, giving "R3"; R1, R2 give "R3";
                // and a lone R3 gives "R1".
                int value = System.Convert.ToInt32(numbering[i].Label.Replace(label, string.Empty));

                if (index < value - 1)
                    break;
                index++;
            }
            index++;
            label += index.ToString();
            return label;
        }

        /// <summary>
        /// Count and sort circuit nodes
        /// </summary>
        /// <returns></returns>
        public int CountNode()
        {
            // Ground nets are excluded, so ground is the reference and gets no matrix row.
            circuitNodes = new List<CircuitNode>();

            foreach (CircuitNode node in commonNodes)
            {
                bool isGround = false;
                foreach (Symbol symbol in node.Symbols)
                {
                    if (symbol.Component is Ground)
                    {
                        isGround = true;
                    }
                }
                if (!isGround)
                    circuitNodes.Add(node);
            }
            CircuitNode temp = new CircuitNode();
            // A bubble sort by the first symbol-node label in each net's Label, using
            // culture-sensitive string comparison.
            for (int i = 0; i < circuitNodes.Count; i++)
            {
                for (int j = 0; j < circuitNodes.Count - 1; j++)
                {
                    string label1 = GetFirstSymbolNodeLabel(circuitNodes[j].Label);
                    string label2 = GetFirstSymbolNodeLabel(circuitNodes[j + 1].Label);
                    if (label1.CompareTo(label2) > 0)
                    {
                        temp = circuitNodes[j + 1];
                        circuitNodes[j + 1] = circuitNodes[j];
                        circuitNodes[j] = temp;
                    }
                }
            }

            // The Port count sets how many "P" labels are tried.
            int count = 0;
            foreach (Symbol symbol in symbolsField)
            {
                if (symbol.Component is Port)
                {
                    count++;
                }
            }
            int index = 0;
            for (int i = 0; i < count; i++)
            {
                index = i + 1;
                // Ports are looked up by the labels "P1".."Pn", where n is the number of Port
                // symbols. A missing label, such as P1 after it was deleted, moves no node.
                Symbol symbol = symbolsField.
                        Where(f => f.Label.Equals("P" + index.ToString())).FirstOrDefault();
                if (symbol == null)
                    continue;
                // The net holding port 1 moves to the front, and each later port's net moves to
                // the end in port order. For example, nets [a,b,c,d] with P1 in c and P2 in a
                // become [c,a,b,d], then [c,b,d,a].
                for (int j = circuitNodes.Count - 1; j >= 0; j--)
                {
                    CircuitNode node = circuitNodes[j];
                    if (circuitNodes[j].Contains(symbol.Component.Label))
                    {
                        circuitNodes.RemoveAt(j);
                        if (i == 0)
                        {
                            circuitNodes.Insert(0, node);
                            break;
                        }
                        circuitNodes.Add(node);
                        break;
                    }
                }
            }

            // Each symbol records pairs of (net position, terminal index), matched by parent
            // Label. A terminal on a ground net gets no pair.
            foreach (Symbol s in symbolsField)
            {
                s.YMatrixIndexes = new List<KeyValuePair<int, int>>();
                for (int j = 0; j < circuitNodes.Count; j++)
                {
                    foreach (SymbolNode node in circuitNodes[j].SymbolNodes)
                    {
                        if (node.Parent.Label.Equals(s.Label))
                        {
                            s.YMatrixIndexes.Add(new KeyValuePair<int, int>(j, node.Index));
                        }
                    }
                }
            }
            // The count of non-ground nets, which is the size of the node matrix.
            return circuitNodes.Count;
        }

        /// <summary>
        /// Form common nodes
        /// </summary>
        public void FormCommonNodes()
        {
            // Clear raises Reset, which the nets handler ignores, and the merged nets are then
            // added one by one.
            commonNodes.Clear();
            foreach (CircuitNode item in MergeNodes())
            {
                commonNodes.Add(item);
            }
            OnPropertyChanged("CommonNodes");
        }
        private void CountCircuitNode()
        {
            commonNodes.Clear();
            for (int i = 0; i < wiresField.Count; i++)
            {
                // For each pair of wires that share a node, a net holding that node and both wires
                // is built; the collection's Contains uses CircuitNode.Equals to skip duplicates.
                bool isBare = true;
                Wire wire = wiresField[i];
                for (int j = 0; j < wiresField.Count; j++)
                {
                    if (j != i)
                    {
                        Wire otherWire = wiresField[j];
                        SymbolNode sharedNode = wire.GetSharedNode(otherWire);

                        if (sharedNode != null)
                        {
                            isBare = false;
                            var newLink = new CircuitNode();
                            newLink.Add(sharedNode);
                            newLink.Add(wire);
                            newLink.Add(otherWire);
                            // A wire that shares no node with any other becomes a net by itself.
                            if (!commonNodes.Contains(newLink))
                            {
                                commonNodes.Add(newLink);
                            }
                        }
                    }
                }
                if (isBare)
                {
                    var bareNode = new CircuitNode();
                    bareNode.Add(wire);
                    if (!commonNodes.Contains(bareNode))
                    {
                        commonNodes.Add(bareNode);
                    }
                }
            }
            // Merged to a fixed point as in MergeNodes; commonNodes is replaced only when merging
            // reduced the count.
            int count = commonNodes.Count;
            var collection = SimplifyNodes(commonNodes.ToList());
            while (collection.Count < count)
            {
                count = collection.Count;
                collection = SimplifyNodes(collection);
            }

            if (collection.Count < commonNodes.Count)
            {
                commonNodes.Clear();
                foreach (CircuitNode item in collection)
                {
                    commonNodes.Add(item);
                }
            }
            // GetUnsharedNode reads commonNodes as refilled above, and adds at most one new net
            // per wired symbol that is neither a Port nor a Ground.
            foreach (Symbol symbol in Symbols)
            {
                if (!(symbol.Component is Port || symbol.Component is Ground))
                {

                    SymbolNode node = GetUnsharedNode(symbol);
                    if (node != null)
                    {
                        CircuitNode newNode = new CircuitNode();
                        newNode.Add(node);
                        commonNodes.Add(newNode);
                    }
                }
            }
        }

        private bool GetDepth(Symbol from, Symbol target, ref int depth)
        {
            // Depth counts every call, not only the calls on the path, so it grows with the number
            // of symbols visited before the target is found.
            depth++;
            if (from.Component.Label.Equals(target.Component.Label))
            {
                return true;
            }
            foreach (ElectronicObject sibling in from.Siblings)
            {
                Symbol node = GetSymbolByLabel(sibling.Label);
                if (node != null)
                {
                    // Reaching a neighbour labelled P1, in any letter case, also ends the search
                    // as found.
                    if (node.Label.ToUpper() == "P1")
                    {
                        return true;
                    }
                    if (GetDepth(node, target, ref depth))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private Symbol FindParent(Symbol child)
        {
            // Candidate parents are the symbols that list the child's component label in Siblings.
            Symbol result = null;
            List<Symbol> temporaryCollection = new List<Symbol>();
            foreach (Symbol symbol in symbolsField)
            {
                foreach (ElectronicObject sibling in symbol.Siblings)
                {
                    if (child.Component.Label == sibling.Label)
                    {
                        temporaryCollection.Add(symbol);
                    }
                }
            }
            // A single candidate is returned directly, and with none the result is null.
            if (temporaryCollection.Count == 1)
                return temporaryCollection[0];

            // A TLConnect candidate already in the tree is preferred, and when there are several,
            // the last one wins.
            foreach (Symbol symbol in temporaryCollection)
            {
                if (symbol.Component is TLConnect)
                {
                    if (CircuitManager.ContainsTreeNode(tree, symbol))
                    {
                        result = symbol;//parent is TLConnect
                    }
                }
            }
            // Otherwise the first candidate already in the tree is taken.
            if (result == null)
            {
                foreach (Symbol symbol in temporaryCollection)
                {
                    if (CircuitManager.ContainsTreeNode(tree, symbol))
                    {
                        result = symbol;
                        break;
                    }
                }
            }
            // Otherwise the candidate with the smallest depth from P1 is taken; the first
            // candidate sets the starting depth.
            if (result == null)
            {
                Symbol port1 = GetSymbolByAbbreviation("P1");
                int bestDepth = 0;
                for (int i = 0; i < temporaryCollection.Count; i++)
                {
                    int depth = -1;
                    GetDepth(port1, temporaryCollection[i], ref depth);
                    if (bestDepth == 0)
                    {
                        bestDepth = depth;
                        result = temporaryCollection[i];
                    }
                    // The strict < means that on equal depth the earlier candidate stays.
                    if (depth < bestDepth)
                    {
                        bestDepth = depth;
                        result = temporaryCollection[i];
                    }
                }
            }

            return result;
        }

        private void AddTreeNode(TreeNode<Symbol> node, Symbol sender)
        {
            // A symbol is added only once, and only under the node that FindParent names as its
            // parent.
            if (CircuitManager.ContainsTreeNode(tree, sender)) return;
            var symbol = FindParent(sender);
            if (symbol != node.Value) return;
            TreeNode<Symbol> temporaryNode = new TreeNode<Symbol>(sender);

            // A node accepts as many children as it has virtual nodes, with at least one, and the
            // child's Parent is set to match.
            if (node.Children.Count < Math.Max(1, node.Value.VirtualNodes.Count()))
            {
                node.AddChild(temporaryNode);
                sender.Parent = node.Value;
            }
        }

        public void ConvertToTree()
        {
            // Without a symbol labelled P1 the method returns and tree keeps its previous value.
            Symbol port1 = GetSymbolByAbbreviation("P1");//root node
            if (port1 == null) return;
            tree = new TreeNode<Symbol>(port1);
            foreach (Symbol s in port1.Children)
            {
                if (!CircuitManager.ContainsTreeNode(tree, s))
                {
                    AddTreeNode(tree, s);
                }
            }
            // Only P1's direct children are offered to AddTreeNode here.
            PrintTreeNode(0, tree);
        }

        private bool HasModified()
        {
            bool result = false;
            // Besides reporting, this resets FirstNodeIndex to -1 on each modified component.
            foreach (Symbol symbol in symbolsField)
            {
                if (symbol.Component is Component)
                {
                    result |= (symbol.Component as Component).Modified;
                    if ((symbol.Component as Component).Modified)
                    {
                        (symbol.Component as Component).FirstNodeIndex = -1;
                    }
                }
            }
            // After a symbol removal, every component's FirstNodeIndex is reset, whether or not
            // that component changed.
            if (isSymbolsCollectionChanged)
            {
                foreach (Symbol symbol in symbolsField)
                {
                    if (symbol.Component is Component)
                    {
                        (symbol.Component as Component).FirstNodeIndex = -1;
                    }
                }
            }
            return result;
        }

        public void SetVariables()
        {
            // Each component receives its own list copy of the current variables.
            for (int i = 0; i < elementsField.Count; i++)
            {
                var graphic = elementsField[i];
                if (graphic is Symbol)
                {
                    var symbol = graphic as Symbol;
                    if (symbol.Component is Component)
                    {
                        var component = symbol.Component as Component;
                        component.SetVariables(variablesField.ToList());
                    }
                }
            }
        }

        public void AddVariable()
        {
            // Adds a default Variable; naming and evaluation are left to the caller or the UI.
            variablesField.Add(new Variable());
        }

        public void RemoveVariable(int index)
        {
            bool isUsed = false;
            Variable variable = variablesField[index];
            // Every attribute expression of every component is parsed and scanned for identifiers;
            // text that fails to parse is skipped.
            foreach (ElectronicGraphic graphic in elementsField)
            {
                if (graphic is Symbol)
                {
                    var s = graphic as Symbol;
                    if (s.Component is Component)
                    {

                        Component component = s.Component as Component;
                        foreach (Attribute attribute in component.Attributes)
                        {
                            // "0" is only the starting value; it is replaced when the attribute
                            // text parses.
                            Expression expression = Infix.ParseOrThrow("0");
                            try
                            {
                                expression = Infix.ParseOrThrow(attribute.Expression);
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            // A variable counts as in use when its Name equals any identifier in
                            // an expression.
                            var symbols = Structure.CollectIdentifierSymbols(expression);
                            foreach (var symbol in symbols)
                            {
                                if (variable.Name == symbol.Item)
                                {
                                    isUsed = true;
                                    break;
                                }
                            }

                        }
                    }
                }
            }
            // A variable in use is kept: a warning is added to Messages and Name is re-announced.
            if (isUsed)
            {
                string message = "Variable in use. Cannot be removed!";
                messagesField.Add(new Message(MessageType.Warning, message));
                // Raising Name again lets a bound editor show the unchanged name.
                variablesField[index].OnPropertyChanged("Name");
                return;
            }

            // Tuning for the variable is switched off before it leaves the collection.
            tuningManager.DeactivateTuning(variablesField[index].Name);
            variablesField.RemoveAt(index);

        }


        /// <summary>
        /// Calculate all components
        /// </summary>
        public void CalculateComponents()
        {
            // Each component receives the current variables before it is calculated, so
            // expressions see current values.
            for (int i = 0; i < elementsField.Count; i++)
            {
                var graphic = elementsField[i];
                if (graphic is Symbol)
                {
                    var symbol = graphic as Symbol;
                    if (symbol.Component is Component)
                    {
                        Component component = symbol.Component as Component;
                        component.SetVariables(variablesField.ToList());
                        if (component is TL)
                        {
                            // A TL is focused on, and recalculated at, its last selected
                            // attribute.
                            int index = (component as TL).LastSelectedAttributeIndex;
                            (component as TL).SetFocus(index);
                            (component as TL).CalculateAt(index);
                        }
                        else
                        {
                            component.Calculate();
                        }
                    }
                }
            }
        }

        public Rect GetBounds()
        {
            // Only symbol positions count, and wire paths are ignored. Each min and max pair uses
            // identical tests, so both members of a pair always hold the same value; with no
            // symbols the initial extreme values are passed through.
            double minX = double.MaxValue;
            double minMinX = double.MaxValue;
            double minY = double.MaxValue;
            double minMinY = double.MaxValue;

            double maxX = double.MinValue;
            double maxMaxX = double.MinValue;
            double maxY = double.MinValue;
            double maxMaxY = double.MinValue;
            foreach (ElectronicGraphic item in elementsField)
            {
                if (item is Symbol)
                {
                    if ((item as Symbol).X >= maxX)
                    {
                        maxX = (item as Symbol).X;
                    }
                    if ((item as Symbol).X >= maxMaxX)
                    {
                        maxMaxX = (item as Symbol).X;
                    }
                    if ((item as Symbol).X <= minX)
                    {
                        minX = (item as Symbol).X;
                    }
                    if ((item as Symbol).X <= minMinX)
                    {
                        minMinX = (item as Symbol).X;
                    }
                    if ((item as Symbol).Y <= minY)
                    {
                        minY = (item as Symbol).Y;
                    }
                    if ((item as Symbol).Y <= minMinY)
                    {
                        minMinY = (item as Symbol).Y;
                    }
                    if ((item as Symbol).Y >= maxY)
                    {
                        maxY = (item as Symbol).Y;
                    }
                    if ((item as Symbol).Y >= maxMaxY)
                    {
                        maxMaxY = (item as Symbol).Y;
                    }
                }
            }
            // The eight values go to the Rect constructor in this exact order.
            return new Rect(minX, minY, maxX, minMinY, maxMaxX, maxY, minMinX, maxMaxY);
        }

        #region Event Handlers
        public void RemoveComponent()
        {
            // Each selected item is removed through Elements, so the symbol or wire handlers run
            // before the repairs below.
            foreach (ElectronicGraphic symbol in selectedCollection)
            {
                elementsField.Remove(symbol);
                if (symbol is Symbol)
                { //Removing collected wires
                    this.pathfinder.Remove(symbol as Symbol);
                    // ConnectedWires is copied first, since removing a wire through Elements also
                    // removes it from this list.
                    foreach (Wire w in (symbol as Symbol).ConnectedWires.ToList())
                    {
                        if (w.Start.Parent.Label == symbol.Label || w.End.Parent.Label == symbol.Label)
                        {

                            elementsField.Remove(w);
                        }
                    }
                    //First find the nodes which contains the removed symbol node.
                    var removedSymbol = symbol as Symbol;
                    // For each net touching the removed symbol, the text of each terminal it had
                    // there is recorded with the net, and the symbol is dropped from that net's
                    // Symbols.
                    List<KeyValuePair<string, CircuitNode>> containers = new List<KeyValuePair<string, CircuitNode>>();
                    foreach (CircuitNode node in commonNodes)
                    {
                        List<int> symbolsNodes = new List<int>();
                        for (int i = 0; i < removedSymbol.InternalNodes.Count; i++)
                        {
                            if (node.Contains(removedSymbol.InternalNodes[i]))
                            {
                                symbolsNodes.Add(i);
                            }
                        }
                        node.Symbols.Remove(removedSymbol);
                        foreach (int index in symbolsNodes)
                        {
                            containers.Add(new KeyValuePair<string, CircuitNode>(removedSymbol.InternalNodes[index].ToString(), node));
                        }

                    }
                    // Free nodes are not bridged; for other symbols the remaining parts of each
                    // net are joined again.
                    if (!(symbol is NodeSymbol))
                    {
                        var connectedWires = removedSymbol.ConnectedWires.ToList();
                        foreach (var kvp in containers)
                        {
                            List<SymbolNode> nodes = new List<SymbolNode>();
                            // Only nets still holding two or more symbols are bridged, by
                            // collecting the far ends of the removed wires that met at that
                            // terminal.
                            if (kvp.Value.Symbols.Count >= 2)
                            {
                                foreach (Wire wire in connectedWires)
                                {
                                    if (!wire.Start.Parent.Equals(wire.End.Parent))
                                    {
                                        if (kvp.Key == wire.Start.ToString())
                                        {
                                            // When both ends of a wire carry the same Label, the
                                            // far end is found by following another connected wire
                                            // from the wire's other end, and then every wire
                                            // leaving that point.
                                            if (wire.Start.Label == wire.End.Label)
                                            {
                                                var wire1 = connectedWires.
                                                    Where(f => (f.Start.ToString() == wire.End.ToString() || f.End.ToString() == wire.End.ToString()) && f != wire).FirstOrDefault();
                                                if (wire1 != null)
                                                {
                                                    SymbolNode current;
                                                    if (wire1.Start.ToString() == wire.End.ToString())
                                                    {
                                                        nodes.Add(wire1.End);
                                                        current = wire1.Start;
                                                    }
                                                    else
                                                    {
                                                        nodes.Add(wire1.Start);
                                                        current = wire1.End;
                                                    }

                                                    foreach (Wire w in connectedWires)
                                                    {
                                                        if (current.ToString() == w.Start.ToString() && w.Start.Label != w.End.Label)
                                                        {
                                                            nodes.Add(w.End);
                                                        }
                                                        else if (current.ToString() == w.End.ToString() && w.Start.Label != w.End.Label)
                                                        {
                                                            nodes.Add(w.Start);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                nodes.Add(wire.End);
                                            }
                                        }
                                        else if (kvp.Key == wire.End.ToString())
                                        {
                                            if (wire.Start.Label == wire.End.Label)
                                            {
                                                var wire1 = connectedWires.
                                                    Where(f => (f.Start.ToString() == wire.Start.ToString() || f.End.ToString() == wire.Start.ToString()) && f != wire).FirstOrDefault();
                                                if (wire1 != null)
                                                {
                                                    SymbolNode current;
                                                    if (wire1.Start.ToString() == wire.Start.ToString())
                                                    {
                                                        nodes.Add(wire1.End);
                                                        current = wire1.Start;
                                                    }
                                                    else
                                                    {
                                                        nodes.Add(wire1.Start);
                                                        current = wire1.End;
                                                    }
                                                    foreach (Wire w in connectedWires)
                                                    {
                                                        if (current.ToString() == w.Start.ToString() && w.Start.Label != w.End.Label)
                                                        {
                                                            nodes.Add(w.End);
                                                        }
                                                        else if (current.ToString() == w.End.ToString() && w.Start.Label != w.End.Label)
                                                        {
                                                            nodes.Add(w.Start);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                nodes.Add(wire.Start);
                                            }
                                        }
                                    }
                                }
                                // Collected ends are chained pairwise, skipping identical ends.
                                // For example, a removed middle part whose terminal had wires to
                                // C1 and C2 leaves one new wire from C1 to C2.
                                for (int i = 0; i < nodes.Count - 1; i++)
                                {
                                    var start = nodes[i];
                                    var end = nodes[i + 1];
                                    if (start.ToString() == end.ToString()) continue;
                                    Wire newWire = new Wire { Pathfinder = pathfinder, Start = start, End = end };

                                    elementsField.Add(newWire);


                                }

                            }

                        }
                    }
                    // Nets are rebuilt after the bridges are added.
                    FormCommonNodes();

                }
                if (symbol is Wire)
                {
                    var wire = symbol as Wire;

                    // Removing a wire drops the child links that existed only through its net. The
                    // net's other wires are taken out and re-added in their original order, so the
                    // wire-add handler rebuilds links and connections. That handler also rebuilds
                    // commonNodes, so the nets are walked in a copy taken before.
                    List<CircuitNode> nets = commonNodes.ToList();
                    for (int i = nets.Count - 1; i >= 0; i--)
                    {
                        bool hasLink = false;
                        if (nets[i].Contains(wire.Start))
                        {
                            hasLink = true;
                        }
                        else if (nets[i].Contains(wire.End))
                        {
                            hasLink = true;
                        }
                        if (hasLink)
                        {
                            var commonNode = nets[i];
                            foreach (Symbol s in commonNode.Symbols)
                            {
                                var children = new List<Symbol>();
                                foreach (Symbol child in s.Children)
                                {
                                    bool hasRelation = false;
                                    foreach (CircuitNode node in nets)
                                    {
                                        if (node != commonNode && node.Symbols.Contains(s) && node.Symbols.Contains(child))
                                        {
                                            hasRelation = true;
                                            break;
                                        }
                                    }
                                    if (!hasRelation)
                                        children.Add(child);
                                }
                                foreach (Symbol child in children)
                                {
                                    s.Children.Remove(child);
                                }


                            }
                            var wiresCollection = new ObservableCollection<Wire>();
                            for (int j = elementsField.Count - 1; j >= 0; j--)
                            {
                                if (elementsField[j] is Wire)
                                {
                                    Wire temporary = elementsField[j] as Wire;
                                    if (commonNode.Contains(temporary.Start) || commonNode.Contains(temporary.End))
                                    {
                                        wiresCollection.Add(elementsField[j] as Wire);
                                        elementsField.RemoveAt(j);
                                    }
                                }
                            }
                            for (int j = wiresCollection.Count - 1; j >= 0; j--)
                            {
                                elementsField.Add(wiresCollection[j]);
                            }
                            nets.RemoveAt(i);
                        }
                    }
                    FormCommonNodes();
                }
                // The diagram is re-validated and chart names are refreshed after each removal,
                // and any wire in progress is cancelled.
                Validate();
                OnPropertyChanged("ChartNames");

                if (fromNode != null)
                {
                    fromNode.IsSelected = false;
                    fromNode = null;
                }
            }
            // Nets are visited from last to first, and their free nodes are consolidated, so
            // leftover junctions with two or fewer wires are merged or removed.
            for (int i = commonNodes.Count - 1; i >= 0; i--)
            {
                ConsolidateWires(commonNodes[i].Symbols);
            }
            ClearSelections();
        }

        #endregion

        #region Dismiss all messages
        public void DismissAllMessages()
        {
            // Clear raises the messages handler, so LastMessage is re-announced and now reads
            // null.
            messagesField.Clear();
        }
        #endregion
        #endregion
    }
}
