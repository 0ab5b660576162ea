/*
 * A WPF panel for editing digest settings: enzyme, missed cleavages, peptide tolerance and units,
 * fixed and variable modifications, which charge states to use, and peak and line colours. Its
 * properties are bound from XAML and raise PropertyChanged when they change. One MSInitialise
 * overload loads the fields from a DigestT and listens to that DigestT's search options; the other
 * loads them from a DigestPreferences, either one passed in through DistillerData2 or the one held
 * by the DigestPreferences property. Edits go back through ApplyChanges (to DigestPreferences) or
 * UpdateDigest (to DigestT), with the charge flags packed into a seven-place string. Server must
 * be set before either load, because the config files, the missed-cleavage limit and the tolerance
 * units are read from it.
 */
using System.Collections.Generic;
using System;
using quasanix.msparser;
using System.Windows.Media;
using quasanix.purifier.gui.settings;
using System.Collections.ObjectModel;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.config;
using quasanix.purifier.gui.Utilities;
using System.Linq;
using System.Windows;
using quasanix.purifier.gui.Help;
using quasanix.purifier_api.Rover;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.Lib;
using System.ComponentModel;
using quasanix.purifier.gui.resources;
using DevExpress.Xpf.Editors;
using System.Text;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Documents;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    public partial class DigestPreferencesPanel : UserControl, INotifyPropertyChanged
    {
        private string selectedEnzyme_;
        private double peptideTolerance_;
        /// <summary>
        /// Pairs a tolerance unit with the display text made by ToDisplayString; the selected value
        /// is meant to be one of the entries in AvailablePeptideToleranceUnits.
        /// </summary>
        private Tuple<Tolerance.TOLERANCE, string> peptideTolUnits_;
        /// <summary>
        /// The chosen number of missed cleavages, copied from and written back to
        /// SearchOptions.Missed.
        /// </summary>
        private int pfa_;
        /// <summary>
        /// isMr_ through isSix_ hold the seven charge flags, which map in order to positions 0 to 6
        /// of the charge list read by GetCharge and of the charge string written back.
        /// </summary>
        private bool isMr_;
        private bool isOne_;
        private bool isTwo_;
        private bool isThree_;
        private bool isFour_;
        private bool isFive_;
        private bool isSix_;
        /// <summary>
        /// Summary text rebuilt by updateModsText: fixed modifications first, then variable ones,
        /// joined by "; ".
        /// </summary>
        private string modsTT_;
        /// <summary>
        /// Variable modifications, exposed as ITMods; fixedMods_ below is exposed as Mods.
        /// </summary>
        private List<string> variableMods_;
        private List<string> fixedMods_;
        private Color peakColour_;
        private Color lineColour_;
        /// <summary>
        /// Source used by the parameterless MSInitialise and by ApplyChanges when they are given no
        /// DistillerData2.
        /// </summary>
        private DigestPreferences prefs_;
        /// <summary>
        /// DigestT whose SearchOptions events this panel is subscribed to; see the Digest setter.
        /// </summary>
        private DigestT digest_;
        /// <summary>
        /// Chooses the "-" or "+" suffix shown in the charge column headers.
        /// </summary>
        private bool isNegative_;
        private bool configAvailable_;

        /// <summary>
        /// The bound collections are created before InitializeComponent, so the XAML loaded there
        /// finds them already in place; the colour editors then get converters that label the
        /// chosen colour as peak or line.
        /// </summary>
        public DigestPreferencesPanel()
        {
            variableMods_ = new List<string>();
            fixedMods_ = new List<string>();
            AvailablePeptideToleranceUnits = new ObservableCollection<Tuple<Tolerance.TOLERANCE, string>>();
            MissedCleavages = new ObservableCollection<int>();
            Enzymes = new ObservableCollection<string>();
            InitializeComponent();

            peakClr_.DisplayTextConverter = new DisplayTextColourConverter(Purifier.IDS_PEAK);
            lineClr_.DisplayTextConverter = new DisplayTextColourConverter(Purifier.IDS_LINE);

            HelpProvider.SetHelpString(this, "Documents/Reference/Pref_Digest.htm");
        }

        /// <summary>
        /// The header properties return resource text for the column labels and take part in no
        /// change notification.
        /// </summary>
        public string EnzymeHeader
        {
            get
            {
                return Purifier.TXT_ENZYME;
            }
        }

        public string TolHeader
        {
            get
            {
                return Purifier.IDS_PEPTIDE_TOLERANCE;
            }
        }

        public string MissedCleaveHeader
        {
            get
            {
                return Purifier.TXT_MISSED_CLEAVAGES;
            }
        }

        public string ChargeStateHeader
        {
            get
            {
                return Purifier.IDS_CHARGE_STATE;
            }
        }

        /// <summary>
        /// The neutral mass column has a fixed label with no sign.
        /// </summary>
        public string MrHeader
        {
            get
            {
                return "Mr";
            }
        }

        /// <summary>
        /// With isNegative_ true this returns "1-", otherwise "1+"; the same pattern gives the 2 to
        /// 6 headers. IsNegative does not raise PropertyChanged, so it has to be set before the
        /// headers are first read.
        /// </summary>
        public string OneHeader
        {
            get
            {
                return "1" + ((isNegative_) ? "-" : "+");
            }
        }

        public string TwoHeader
        {
            get
            {
                return "2" + ((isNegative_) ? "-" : "+");
            }
        }

        public string ThreeHeader
        {
            get
            {
                return "3" + ((isNegative_) ? "-" : "+");
            }
        }

        public string FourHeader
        {
            get
            {
                return "4" + ((isNegative_) ? "-" : "+");
            }
        }

        public string FiveHeader
        {
            get
            {
                return "5" + ((isNegative_) ? "-" : "+");
            }
        }

        public string SixHeader
        {
            get
            {
                return "6" + ((isNegative_) ? "-" : "+");
            }
        }

        /// <summary>
        /// True only when the server's config files and taxonomy file were found while loading; the
        /// setter raises PropertyChanged only on a real change.
        /// </summary>
        public bool IsConfigAvailable
        {
            get
            {
                return configAvailable_;
            }
            set
            {
                if (configAvailable_ != value)
                {
                    configAvailable_ = value;
                    raisePropertyChanged();
                }
            }
        }


        /// <summary>
        /// Like the other charge flags, this setter raises PropertyChanged only when the value
        /// differs, so loading an unchanged flag fires no event.
        /// </summary>
        public bool IsMr
        {
            get
            {
                return isMr_;
            }
            set
            {
                if (isMr_ != value)
                {
                    isMr_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public bool IsOne
        {
            get
            {
                return isOne_;
            }
            set
            {
                if (isOne_ != value)
                {
                    isOne_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public bool IsTwo
        {
            get
            {
                return isTwo_;
            }
            set
            {
                if (isTwo_ != value)
                {
                    isTwo_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public bool IsThree
        {
            get
            {
                return isThree_;
            }
            set
            {
                if (isThree_ != value)
                {
                    isThree_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public bool IsFour
        {
            get
            {
                return isFour_;
            }
            set
            {
                if (isFour_ != value)
                {
                    isFour_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public bool IsFive
        {
            get
            {
                return isFive_;
            }
            set
            {
                if (isFive_ != value)
                {
                    isFive_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public bool IsSix
        {
            get
            {
                return isSix_;
            }
            set
            {
                if (isSix_ != value)
                {
                    isSix_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Filled with the titles of valid enzymes from the server's enzyme file during loading.
        /// </summary>
        public ObservableCollection<string> Enzymes
        { get; set; }

        public string SelectedEnzyme
        {
            get
            {
                return selectedEnzyme_;
            }
            set
            {
                if (selectedEnzyme_ != value)
                {
                    selectedEnzyme_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Holds only the numeric tolerance; the unit is kept apart in PeptideToleranceUnits.
        /// </summary>
        public double PeptideTolerance
        {
            get
            {
                return peptideTolerance_;
            }
            set
            {
                if (peptideTolerance_ != value)
                {
                    peptideTolerance_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Filled from Server.GetPeptideToleranceUnits during loading, each unit paired with its
        /// display text.
        /// </summary>
        public ObservableCollection<Tuple<Tolerance.TOLERANCE, string>> AvailablePeptideToleranceUnits
        { get; set; }

        /// <summary>
        /// Tuple does not overload !=, so this is a reference comparison. Assigning an equal but
        /// distinct tuple still counts as a change and raises PropertyChanged.
        /// </summary>
        public Tuple<Tolerance.TOLERANCE, string> PeptideToleranceUnits
        {
            get
            {
                return peptideTolUnits_;
            }
            set
            {
                if (peptideTolUnits_ != value)
                {
                    peptideTolUnits_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public int PFA
        {
            get
            {
                return pfa_;
            }
            set
            {
                if (pfa_ != value)
                {
                    pfa_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Holds every value from 0 up to and including the server's maximum; a maximum of 2 gives
        /// 0, 1, 2.
        /// </summary>
        public ObservableCollection<int> MissedCleavages
        { get; set; }

        /// <summary>
        /// Each read calls updateModsText, which clears and refills the tbSelectedMods_ text block,
        /// so reading this property also updates the UI.
        /// </summary>
        public string ModificationsString
        {
            get
            {
                updateModsText();
                return modsTT_;
            }
        }

        /// <summary>
        /// Fixed modifications. The setter compares list references, so changes made inside the
        /// same list raise nothing; a new list also raises ModificationsString so bound summaries
        /// are rebuilt.
        /// </summary>
        public List<string> Mods
        {
            get
            {
                return fixedMods_;
            }
            set
            {
                if (fixedMods_ != value)
                {
                    fixedMods_ = value;
                    raisePropertyChanged();
                    raisePropertyChanged("ModificationsString");
                }
            }
        }

        /// <summary>
        /// Variable modifications, with the same reference check and the same ModificationsString
        /// notification as Mods.
        /// </summary>
        public List<string> ITMods
        {
            get
            {
                return variableMods_;
            }
            set
            {
                if (variableMods_ != value)
                {
                    variableMods_ = value;
                    raisePropertyChanged();
                    raisePropertyChanged("ModificationsString");
                }
            }
        }

        public Color PeakColour
        {
            get
            {
                return peakColour_;
            }
            set
            {
                if (peakColour_ != value)
                {
                    peakColour_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public Color LineColour
        {
            get
            {
                return lineColour_;
            }
            set
            {
                if (lineColour_ != value)
                {
                    lineColour_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Assigning a different object runs the parameterless MSInitialise, which loads from
        /// prefs_; Server has to be assigned before this.
        /// </summary>
        internal DigestPreferences DigestPreferences
        {
            get
            {
                return prefs_;
            }

            set
            {
                if (prefs_ != value)
                {
                    prefs_ = value;
                    MSInitialise();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Read through Server on every access, so Server must be assigned before any code that
        /// uses config files runs.
        /// </summary>
        private MascotConfigFiles configFiles
        {
            get
            {
                return Server.ConfigFiles;
            }
        }

        internal MascotServer Server
        { get; set; }

        /// <summary>
        /// A new DigestT moves the SearchOptions subscription from the old one to the new one, so
        /// only the current digest's modification changes update ITMods.
        /// </summary>
        internal DigestT Digest
        {
            get
            {
                return digest_;
            }

            set
            {
                if (digest_ != value)
                {
                    if (digest_ != null)
                    {
                        digest_.SearchOptions.PropertyChanged -= searchOptions_PropertyChanged;
                    }

                    digest_ = value;
                    digest_.SearchOptions.PropertyChanged += searchOptions_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Plain field access with no PropertyChanged, so header text bound earlier does not
        /// refresh when this changes.
        /// </summary>
        internal bool IsNegative
        {
            get
            {
                return isNegative_;
            }

            set
            {
                isNegative_ = value;
            }
        }

        /// <summary>
        /// Initialises the panel.
        /// </summary>
        /// <param name="digPrefs">The Digest settings.</param>
        /// <param name="server">The Mascot Server in which to get data from.</param>
        internal void MSInitialise(DigestT digPrefs, MascotServer server)
        {
            // Nothing is loaded unless both the digest and the server are supplied.
            if (digPrefs != null && server != default(MascotServer))
            {
                Server = server;
                Digest = digPrefs;
                // The enzyme list is filled only when the config and taxonomy files are present.
                // In this overload IsConfigAvailable is never set to false, so it keeps its
                // earlier value otherwise.
                if (configFiles != null && configFiles.TaxonomyFile != null)
                {
                    IsConfigAvailable = true;

                    var enzymes = configFiles.EnzymeFile;
                    // Invalid enzyme entries are skipped, so positions in Enzymes need not match
                    // enzyme numbers in the file.
                    for (var i = 0; i < enzymes.getNumberOfEnzymes(); i++)
                    {
                        if (enzymes.getEnzymeByNumber(i).isValid())
                        {
                            Enzymes.Add(enzymes.getEnzymeByNumber(i).getTitle());
                        }
                    }
                }

                // Unlike the other overload, this sets the enzyme even when no config is
                // available.
                SelectedEnzyme = Digest.SearchOptions.Enzyme;

                PeakColour = Digest.PeakColour.ToWpfColor();
                LineColour = Digest.LineColour.ToWpfColor();

                // Upper bound is inclusive, so zero missed cleavages is always offered. Like the
                // other list fills here, this appends without clearing.
                for (var i = 0; i <= Server.GetSystemMaxMissedCleavages(); i++)
                {
                    MissedCleavages.Add(i);
                }

                PFA = Digest.SearchOptions.Missed;

                var fixMods = Digest.SearchOptions.GetFixedModifications();
                var varMods = Digest.SearchOptions.GetVariableModifications();

                if (fixMods != null)
                {
                    // The list is copied so that removing the terminal modifications does not
                    // change the list returned by the search options.
                    var copy = new List<string>(fixMods);

                    // Remove Protein terminal modifications as they should not be able to be altered.
                    if (fixMods.Contains(Digest.Protein.NTerm))
                    {
                        copy.Remove(Digest.Protein.NTerm);
                    }

                    if (fixMods.Contains(Digest.Protein.CTerm))
                    {
                        copy.Remove(Digest.Protein.CTerm);
                    }

                    if (fixMods.Contains(Digest.Protein.PepNTerm))
                    {
                        copy.Remove(Digest.Protein.PepNTerm);
                    }

                    if (fixMods.Contains(Digest.Protein.PepCTerm))
                    {
                        copy.Remove(Digest.Protein.PepCTerm);
                    }

                    // Only the copy without protein and peptide terminal modifications becomes
                    // Mods, so those modifications never reach the selection dialog.
                    Mods = copy;
                }

                if (varMods != null)
                {
                    ITMods = new List<string>(varMods);
                }

                PeptideTolerance = Digest.SearchOptions.PeptideTolerance.Value;

                foreach (var u in Server.GetPeptideToleranceUnits())
                {
                    AvailablePeptideToleranceUnits.Add(new Tuple<Tolerance.TOLERANCE, string>(u, u.ToDisplayString()));
                }

                // Picks the offered unit whose enum matches the digest's stored unit; if the
                // server does not offer that unit the result is null.
                PeptideToleranceUnits = AvailablePeptideToleranceUnits.Where(u => u.Item1 == Digest.SearchOptions.PeptideTolerance.GetToleranceUnits()).FirstOrDefault();

                // Index 0 maps to Mr and indexes 1 to 6 to charges 1 to 6. Extra entries past
                // index 6 are ignored, and a shorter list leaves the remaining flags as they were.
                var charges = Digest.GetCharge();

                for (var i = 0; i < charges.Count; i++)
                {
                    switch (i)
                    {
                        case 0:
                            IsMr = charges[i];
                            break;
                        case 1:
                            IsOne = charges[i];
                            break;
                        case 2:
                            IsTwo = charges[i];
                            break;
                        case 3:
                            IsThree = charges[i];
                            break;
                        case 4:
                            IsFour = charges[i];
                            break;
                        case 5:
                            IsFive = charges[i];
                            break;
                        case 6:
                            IsSix = charges[i];
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Initialises the panel.
        /// </summary>
        /// <param name="preferences">Do not use. This will be deprecated.</param>
        internal void MSInitialise(DistillerData2 preferences = null)
        {
            // Any exception while loading is logged and reported through the application instead
            // of passing to the caller.
            try
            {
                // Server is replaced only when preferences are passed; otherwise the one assigned
                // earlier is used.
                if (preferences != null)
                {
                    Server = preferences.DefaultMascotServer;
                }

                // Falls back to the object held by the DigestPreferences property, which is how
                // its setter's call with no argument loads the panel.
                var digPrefs = (preferences != null) ? preferences.DigestPrefs : DigestPreferences;

                if (digPrefs != null)
                {
                    if (configFiles != null && configFiles.TaxonomyFile != null)
                    {
                        IsConfigAvailable = true;

                        var enzymes = configFiles.EnzymeFile;
                        for (var i = 0; i < enzymes.getNumberOfEnzymes(); i++)
                        {
                            if (enzymes.getEnzymeByNumber(i).isValid())
                            {
                                Enzymes.Add(enzymes.getEnzymeByNumber(i).getTitle());
                            }
                        }

                        // Here the enzyme is set only when the config is available, unlike in the
                        // DigestT overload.
                        SelectedEnzyme = digPrefs.SearchOptions.Enzyme;
                    }
                    else
                    {
                        IsConfigAvailable = false;
                    }

                    PeakColour = digPrefs.ClrPeak.ToWpfColor();
                    LineColour = digPrefs.ClrLine.ToWpfColor();

                    for (var i = 0; i <= Server.GetSystemMaxMissedCleavages(); i++)
                    {
                        MissedCleavages.Add(i);
                    }

                    PFA = digPrefs.SearchOptions.Missed;

                    var fixMods = digPrefs.SearchOptions.GetFixedModifications();
                    var varMods = digPrefs.SearchOptions.GetVariableModifications();

                    if (fixMods != null)
                    {
                        // This overload keeps every fixed modification, terminal ones included.
                        var copy = new List<string>(fixMods);

                        Mods = copy;
                    }

                    if (varMods != null)
                    {
                        ITMods = new List<string>(varMods);
                    }

                    PeptideTolerance = digPrefs.SearchOptions.PeptideTolerance.Value;

                    foreach (var u in Server.GetPeptideToleranceUnits())
                    {
                        AvailablePeptideToleranceUnits.Add(new Tuple<Tolerance.TOLERANCE, string>(u, u.ToDisplayString()));
                    }

                    PeptideToleranceUnits = AvailablePeptideToleranceUnits.Where(u => u.Item1 == digPrefs.SearchOptions.PeptideTolerance.GetToleranceUnits()).FirstOrDefault();

                    // Same index mapping as the DigestT overload: 0 is Mr, 1 to 6 are charges.
                    var charges = digPrefs.GetCharge();

                    for (var i = 0; i < charges.Count; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                IsMr = charges[i];
                                break;
                            case 1:
                                IsOne = charges[i];
                                break;
                            case 2:
                                IsTwo = charges[i];
                                break;
                            case 3:
                                IsThree = charges[i];
                                break;
                            case 4:
                                IsFour = charges[i];
                                break;
                            case 5:
                                IsFive = charges[i];
                                break;
                            case 6:
                                IsSix = charges[i];
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.GUILM, PurifierApiEnvironment.IsLogExceptionStackTrace);
                PurifierGUISettings.PurifierApplication.ReportException(ex, ms_loggingmonitor.Source_e.GUILM);
            }
        }

        /// <summary>
        /// Writes the panel's values into preferences.DigestPrefs when given, otherwise into the
        /// DigestPreferences property.
        /// </summary>
        internal void ApplyChanges(DistillerData2 preferences = null)
        {
            var digPrefs = (preferences != null) ? preferences.DigestPrefs : DigestPreferences;

            digPrefs.SearchOptions.Enzyme = SelectedEnzyme;
            digPrefs.SearchOptions.Missed = PFA;

            // A new Tolerance is built and assigned instead of changing the existing one, so the
            // stored tolerance object is replaced as a whole.
            var newPepTol = new Tolerance();
            newPepTol.Value = PeptideTolerance;
            newPepTol.SetToleranceUnits(PeptideToleranceUnits.Item1);

            digPrefs.SearchOptions.PeptideTolerance = newPepTol;

            // Fixed and variable lists are passed together, so the search options receive the full
            // selection in one call.
            digPrefs.SearchOptions.SetSelectedModifications(Mods, ITMods);

            digPrefs.ClrLine = LineColour.ToColorRef();
            digPrefs.ClrPeak = PeakColour.ToColorRef();

            // Builds one character per flag from ToOneOrZero in position order Mr, 1, 2, 3, 4, 5,
            // 6, matching the order GetCharge reads back on the next load.
            var chargesSB = new StringBuilder();

            for (var i = 0; i < 7; i++)
            {
                switch (i)
                {
                    case 0:
                        chargesSB.Append(IsMr.ToOneOrZero());
                        break;
                    case 1:
                        chargesSB.Append(IsOne.ToOneOrZero());
                        break;
                    case 2:
                        chargesSB.Append(IsTwo.ToOneOrZero());
                        break;
                    case 3:
                        chargesSB.Append(IsThree.ToOneOrZero());
                        break;
                    case 4:
                        chargesSB.Append(IsFour.ToOneOrZero());
                        break;
                    case 5:
                        chargesSB.Append(IsFive.ToOneOrZero());
                        break;
                    case 6:
                        chargesSB.Append(IsSix.ToOneOrZero());
                        break;
                };
            }

            digPrefs.Charges = chargesSB.ToString();
        }

        /// <summary>
        /// Writes the same values as ApplyChanges into the current DigestT, with the colours and
        /// charge string going to its LineColour, PeakColour and Charge members. It does nothing
        /// when no DigestT has been set.
        /// </summary>
        internal void UpdateDigest()
        {
            if (Digest != null)
            {
                Digest.SearchOptions.Enzyme = SelectedEnzyme;
                Digest.SearchOptions.Missed = PFA;

                var newPepTol = new Tolerance();
                newPepTol.Value = PeptideTolerance;
                newPepTol.SetToleranceUnits(PeptideToleranceUnits.Item1);

                Digest.SearchOptions.PeptideTolerance = newPepTol;

                Digest.SearchOptions.SetSelectedModifications(Mods, ITMods);

                Digest.LineColour = LineColour.ToColorRef();
                Digest.PeakColour = PeakColour.ToColorRef();

                var chargesSB = new StringBuilder();

                // Same seven-place order as ApplyChanges: position 0 is Mr, positions 1 to 6 are
                // the charges.
                for (var i = 0; i < 7; i++)
                {
                    switch (i)
                    {
                        case 0:
                            chargesSB.Append(IsMr.ToOneOrZero());
                            break;
                        case 1:
                            chargesSB.Append(IsOne.ToOneOrZero());
                            break;
                        case 2:
                            chargesSB.Append(IsTwo.ToOneOrZero());
                            break;
                        case 3:
                            chargesSB.Append(IsThree.ToOneOrZero());
                            break;
                        case 4:
                            chargesSB.Append(IsFour.ToOneOrZero());
                            break;
                        case 5:
                            chargesSB.Append(IsFive.ToOneOrZero());
                            break;
                        case 6:
                            chargesSB.Append(IsSix.ToOneOrZero());
                            break;
                    };
                }

                Digest.Charge = chargesSB.ToString();
            }
        }

        /// <summary>
        /// Fills the text block with fixed modifications as plain text, then variable ones as a
        /// single italic run, and builds the same text into modsTT_.
        /// </summary>
        private void updateModsText()
        {
            tbSelectedMods_.Inlines.Clear();
            if (fixedMods_ != null)
            {
                var str = new StringBuilder();
                foreach (var m in fixedMods_)
                {
                    if (str.Length > 0)
                    {
                        str.Append("; ");
                    }

                    str.Append(m);
                }

                modsTT_ = str.ToString();

                tbSelectedMods_.Inlines.Add(str.ToString());
            }


            if (variableMods_ != null)
            {
                var varMods = new StringBuilder();
                foreach (var m in variableMods_)
                {
                    // A separator goes before the first variable modification when any fixed ones
                    // exist. Fixed A and B with variable C give "A; B" then an italic "; C", and
                    // modsTT_ becomes "A; B; C".
                    if ((fixedMods_ != null && fixedMods_.Count > 0) || varMods.Length > 0)
                    {
                        varMods.Append("; ");
                    }

                    varMods.Append(m);
                }

                modsTT_ += varMods.ToString();

                tbSelectedMods_.Inlines.Add(new Run(varMods.ToString()) { FontStyle = FontStyles.Italic });
            }
        }

        /// <summary>
        /// The wait cursor covers building the dialog and is paused before it opens; the dialog is
        /// owned by the window that contains this panel.
        /// </summary>
        private void modifications_Click(object sender, RoutedEventArgs e)
        {
            using (var w = new WaitCursor())
            {
                var dlg = new SelectModificationsDlg(configFiles, Mods, ITMods, Server, false, true);
                w.PauseWait();
                dlg.Owner = this.FindParent<Window>();

                var dlgResult = dlg.BusyShowDialog();

                // A null result or false (cancel) leaves the lists unchanged. On OK, new lists of
                // titles go through the setters, which refresh ModificationsString.
                if (dlgResult != default(bool?) && dlgResult.Value)
                {
                    Mods = new List<string>(dlg.CurrentFixedMods.Select(m => m.Title));
                    ITMods = new List<string>(dlg.CurrentVariableMods.Select(m => m.Title));
                }
            }
        }

        /// <summary>
        /// Reacts only to "Modifications" changes raised by the current digest's search options,
        /// and refreshes only the variable list; a null result becomes an empty list.
        /// </summary>
        private void searchOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == Digest.SearchOptions && e.PropertyName == "Modifications")
            {
                var varMods = Digest.SearchOptions.GetVariableModifications();
                if (varMods != null)
                {
                    ITMods = new List<string>(varMods);
                }
                else
                {
                    ITMods = new List<string>();
                }
            }
        }

        /// <summary>
        /// CallerMemberName supplies the name of the calling property, so setters pass no argument;
        /// ModificationsString is raised by name because no setter of its own exists.
        /// </summary>
        private void raisePropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
