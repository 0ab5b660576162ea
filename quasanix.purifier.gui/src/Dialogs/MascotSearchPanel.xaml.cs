/*
 * A WPF user control that loads search settings from a DistillerData2 preferences object into
 * bindable properties, lists the choices offered by the config files and the server, and writes
 * the edited values back. Loading happens in MsInitialise, which runs once both Preferences and
 * ParentDlg have been set, or when called directly. It fills the choice collections, copies the
 * saved values, then attaches a handler that checks tolerance edits against the server's limits.
 * The quantitation, crosslinking, decoy and error-tolerant choices constrain each other through
 * the Is...Enabled properties, and every setter that feeds them raises their change notifications.
 * ApplyChanges copies the current values into a preferences object, storing "None" or false for
 * options that are disabled at that moment, and the button handlers store dialog results only when
 * a dialog returns true.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.msparser;
using System.Runtime.CompilerServices;
using quasanix.purifier_api.config;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.Rover;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Lib;
using PurifierApiExtensionMethods;
using TOLERANCE = quasanix.purifier_api.Rover.Tolerance.TOLERANCE;
#endregion

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for MascotSearchPanel.xaml
    /// </summary>
    public partial class MascotSearchPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Source of the saved values and of the server object (DefaultMascotServer) used for
        /// limits, units and version checks; set through Preferences.
        /// </summary>
        private DistillerData2 preferences_;
        #region Private properties...

        private List<string> selectedDatabases_ = null;
        private PreferencesDlg parentDlg_ = null;
        private string selectedTaxonomy_ = null;
        private string selectedEnzyme_ = null;
        /// <summary>
        /// Backs PFA, which is loaded from and written to SearchOptions.Missed.
        /// </summary>
        private int pfa_ = 0;
        private string selectedInstrument_ = null;
        private string quantitationMethod_ = null;
        private bool decoy_ = false;
        private bool errTol_ = false;
        /// <summary>
        /// Backs ITMods, loaded from the saved variable modifications; fixedMods_ below backs Mods.
        /// Both are replaced by new lists rather than edited, so the setters, which compare
        /// references, raise notifications.
        /// </summary>
        private List<string> variableMods_ = null;
        private List<string> fixedMods_ = null;
        /// <summary>
        /// Holds one of the pairs built in MsInitialise, or null when the saved unit is not
        /// offered; the setter compares by reference.
        /// </summary>
        private Tuple<TOLERANCE, string> peptideTolUnits_ = null;
        private double peptideTolerance_ = 0;
        private int carbon13_ = 0;
        private Tuple<TOLERANCE, string> fragmentTolUnits_ = null;
        private double fragmentTolerance_ = 0;
        /// <summary>
        /// Plain-text form of the selected modifications, rebuilt by updateModsText each time
        /// ModificationsString is read.
        /// </summary>
        private string modsTT_ = null;
        /// <summary>
        /// Stays null until the format options dialog is accepted with changes; ApplyChanges
        /// forwards it only when it is non-null.
        /// </summary>
        private MascotSearchDisplaySettings updatedSrchImportOptions_;
        private bool configAvailable_ = false;
        private string crosslinking_ = null;

        /// <summary>
        /// Picks the config files by mode: the parent window's defaults when editing default
        /// preferences, otherwise the project manager's. It needs ParentDlg, which is why loading
        /// waits until ParentDlg is set.
        /// </summary>
        MascotConfigFiles mascotConfigFiles { get { return ParentDlg.IsDefaultPreferences ? ParentDlg.ParentWindow.DefaultMascotConfigFiles : ParentDlg.ProjectDocument.ProjectManager.MascotConfigFiles; } }
        /// <summary>
        /// Set by MsInitialise: true when a taxonomy file is present, false when the config files
        /// or the preferences are missing.
        /// </summary>
        public Boolean IsConfigAvailable { get { return configAvailable_; } set { if (configAvailable_ != value) { configAvailable_ = value; raisePropertyChanged(); } } }

        #endregion

        #region Public properties...

        public MascotSearchDisplaySettings ImportOptions { get { return updatedSrchImportOptions_; } set { updatedSrchImportOptions_ = value; raisePropertyChanged(); } }

        #endregion

        #region String resource bindable properties...

        /// <summary>
        /// Switches to the plural header when more than one database is selected; the
        /// SelectedDatabases setter raises this name when it changes.
        /// </summary>
        public string DatabaseHeader { get { return SelectedDatabases != null && SelectedDatabases.Count > 1 ? Purifier.TXT_DATABASES : Purifier.TXT_DATABASE; } }
        public string SelectButtonText { get { return Purifier.TXT_SELECT; } }
        public string TaxonomyHeader { get { return Purifier.IDS_TAXONOMY; } }
        public string EnzymeHeader { get { return Purifier.TXT_ENZYME; } }
        public string MissedCleaveHeader { get { return Purifier.TXT_MISSED_CLEAVAGES; } }
        public string InstrumentHeader { get { return Purifier.TXT_INSTRUMENT; } }
        public string QuantitationHeader { get { return Purifier.TXT_QUANTITATION; } }
        public string DecoyHeader { get { return Purifier.TXT_DECOY; } }
        public string ErrorTolerantHeader { get { return Purifier.TXT_ERROR_TOLERANT; } }
        public string ModificationsHeader { get { return Purifier.TXT_MODIFICATIONS; } }
        public string FormatHeader { get { return Purifier.TXT_FORMAT_OPTION; } }
        public string TolerancesHeader { get { return Purifier.TXT_TOLERANCES; } }
        public string PeptideHeader { get { return Purifier.TXT_PEPTIDE; } }
        public string Carbon13Header { get { return Purifier.TXT_13C; } }
        public string FragmentHeader { get { return Purifier.TXT_FRAGMENT; } }
        public string XLHeader { get { return Purifier.IDH_CROSSLINKING; } }

        #endregion

        #region Preferences bindable dependency properties...

        /// <summary>
        /// Crosslinking is offered only if the config lists methods. With both quantitation and
        /// crosslinking set to something other than none it stays enabled; otherwise a real
        /// quantitation method, error-tolerant search or decoy search disables it. Example:
        /// quantitation "None" with decoy and error-tolerant off gives true.
        /// </summary>
        public bool IsXLinkingEnabled
        {
            get
            {
                if (CrosslinkingMethods.Count == 0)
                    return false;

                // "none" is compared case-insensitively, and null or blank counts the same as none
                // in all of these enabled rules.
                if (!Quantitation.IsNullOrWhiteSpace() && !Crosslinking.IsNullOrWhiteSpace() && 
                    !Quantitation.EqualsIgnoreCase("none") && !Crosslinking.EqualsIgnoreCase("none"))
                    return true;

                if (!Quantitation.IsNullOrWhiteSpace() && !Quantitation.EqualsIgnoreCase("none"))
                    return false;

                if (IsErrorTolerant)
                    return false;

                if (IsDecoy)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Assigning a non-null value when the field was null triggers MsInitialise, but only if
        /// ParentDlg is already set; replacing one non-null object with another does not reload.
        /// </summary>
        public DistillerData2 Preferences
        {
            get
            {
                return preferences_;
            }
            set
            {
                if (preferences_ != value)
                {
                    bool wasnull = (preferences_ == null);
                    preferences_ = value;
                    if (preferences_ != null && ParentDlg != null && wasnull)
                        MsInitialise();
                }
            }
        }

        /// <summary>
        /// Mirrors the Preferences setter: whichever of the two is set last, going from null,
        /// starts MsInitialise. There is no equality check, but a later non-null assignment does
        /// not reload because wasnull is false.
        /// </summary>
        public PreferencesDlg ParentDlg
        {
            get
            {
                return parentDlg_;
            }
            set
            {
                bool wasnull = (parentDlg_ == null);
                parentDlg_ = value;
                if (parentDlg_ != null && Preferences != null && wasnull)
                    MsInitialise();
            }
        }

        /// <summary>
        /// The private setter means only MsInitialise and the database dialog change this; it also
        /// raises the names of the two properties derived from it.
        /// </summary>
        public List<string> SelectedDatabases
        {
            get { return selectedDatabases_; }
            private set
            {
                if (selectedDatabases_ != value)
                {
                    selectedDatabases_ = value;
                    raisePropertyChanged();
                    raisePropertyChanged("SelectedDatabasesStr");
                    raisePropertyChanged("DatabaseHeader");
                }
            }
        }

        /// <summary>
        /// Comma-joined form of SelectedDatabases, refreshed by that property's setter.
        /// </summary>
        public String SelectedDatabasesStr { get { return SelectedDatabases.ToDelimitedString(","); } }

        /// <summary>
        /// The choice lists are created once in the constructor and cleared and refilled in place
        /// by MsInitialise, since these properties raise no change notification themselves.
        /// </summary>
        public ObservableCollection<string> Taxonomy { get; set; }

        public string SelectedTaxonomy
        {
            get { return selectedTaxonomy_; }
            set
            {
                if (selectedTaxonomy_ != value)
                {
                    selectedTaxonomy_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public ObservableCollection<string> Enzymes { get; set; }

        public string SelectedEnzyme
        {
            get { return selectedEnzyme_; }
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
        /// Filled with every count from 0 up to the server's maximum missed cleavages, inclusive.
        /// </summary>
        public ObservableCollection<int> MissedCleavages { get; set; }

        public int PFA
        {
            get { return pfa_; }
            set
            {
                if (pfa_ != value)
                {
                    pfa_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public ObservableCollection<string> Instruments { get; set; }

        public string Instrument
        {
            get { return selectedInstrument_; }
            set
            {
                if (selectedInstrument_ != value)
                {
                    selectedInstrument_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public ObservableCollection<string> QuantitationMethods { get; set; }

        /// <summary>
        /// Also refreshes the decoy, error-tolerant and crosslinking enabled flags, whose getters
        /// test this value first.
        /// </summary>
        public string Quantitation
        {
            get { return quantitationMethod_; }
            set
            {
                if (quantitationMethod_ != value)
                {
                    quantitationMethod_ = value;
                    raisePropertyChanged();
                    raisePropertyChanged("IsDecoyEnabled");
                    raisePropertyChanged("IsErrorTolerantEnabled");
                    raisePropertyChanged("IsXLinkingEnabled");
                }
            }
        }

        /// <summary>
        /// Enabled when quantitation and crosslinking are both set to real methods; otherwise
        /// error-tolerant search or a real crosslinking method disables it, and decoy has no
        /// effect. Example: crosslinking "None" with error-tolerant off gives true. ApplyChanges
        /// stores "None" when this is false.
        /// </summary>
        public bool IsQuantitationEnabled
        {
            get
            {
                if (!Quantitation.IsNullOrWhiteSpace() && !Crosslinking.IsNullOrWhiteSpace()
                    && !Quantitation.EqualsIgnoreCase("none") && !Crosslinking.EqualsIgnoreCase("none"))
                    return true;

                if (IsErrorTolerant)
                    return false;

                if (!Crosslinking.IsNullOrWhiteSpace() && !Crosslinking.EqualsIgnoreCase("none"))
                    return false;

                return true;
            }
        }

        public ObservableCollection<string> CrosslinkingMethods { get; set; }

        /// <summary>
        /// Refreshes all four enabled flags, because each of their getters reads Crosslinking.
        /// </summary>
        public string Crosslinking
        {
            get { return crosslinking_; }
            set
            {
                if (crosslinking_ != value)
                {
                    crosslinking_ = value;
                    raisePropertyChanged();
                    raisePropertyChanged("IsDecoyEnabled");
                    raisePropertyChanged("IsErrorTolerantEnabled");
                    raisePropertyChanged("IsXLinkingEnabled");
                    raisePropertyChanged("IsQuantitationEnabled");
                }
            }
        }

        /// <summary>
        /// Decoy and error-tolerant each refresh all four flags; the two options disable each other
        /// through IsDecoyEnabled and IsErrorTolerantEnabled.
        /// </summary>
        public bool IsDecoy
        {
            get { return decoy_; }
            set
            {
                if (decoy_ != value)
                {
                    decoy_ = value;
                    raisePropertyChanged();
                    raisePropertyChanged("IsDecoyEnabled");
                    raisePropertyChanged("IsErrorTolerantEnabled");
                    raisePropertyChanged("IsXLinkingEnabled");
                    raisePropertyChanged("IsQuantitationEnabled");
                }
            }
        }

        public bool IsErrorTolerant
        {
            get { return errTol_; }
            set
            {
                if (errTol_ != value)
                {
                    errTol_ = value;
                    raisePropertyChanged();
                    raisePropertyChanged("IsDecoyEnabled");
                    raisePropertyChanged("IsErrorTolerantEnabled");
                    raisePropertyChanged("IsXLinkingEnabled");
                    raisePropertyChanged("IsQuantitationEnabled");
                }
            }
        }

        /// <summary>
        /// A real quantitation method keeps decoy enabled and a real crosslinking method disables
        /// it; otherwise it is disabled while error-tolerant is on, except when both are on.
        /// Example: decoy true and error-tolerant true give true here and false for
        /// IsErrorTolerantEnabled, so ApplyChanges stores ErrorTolerant as false.
        /// </summary>
        public bool IsDecoyEnabled
        {
            get
            {
                if (!Quantitation.IsNullOrWhiteSpace() && !Quantitation.EqualsIgnoreCase("none"))
                    return true;

                if (!Crosslinking.IsNullOrWhiteSpace() && !Crosslinking.EqualsIgnoreCase("none"))
                    return false;

                if (IsDecoy && IsErrorTolerant)
                    return true;

                return !IsErrorTolerant;
            }
        }

        /// <summary>
        /// A real quantitation or crosslinking method disables error-tolerant search, as does decoy
        /// being on, including the case where both are on.
        /// </summary>
        public bool IsErrorTolerantEnabled
        {
            get
            {
                if (!Quantitation.IsNullOrWhiteSpace() && !Quantitation.EqualsIgnoreCase("none"))
                    return false;

                if (!Crosslinking.IsNullOrWhiteSpace() && !Crosslinking.EqualsIgnoreCase("none"))
                    return false;

                if (IsDecoy && IsErrorTolerant)
                    return false;

                return !IsDecoy;
            }
        }

        /// <summary>
        /// This list does not need to be updated on changes as it contains the complete set of known units
        /// used to populate the ui.
        /// </summary>
        public ObservableCollection<Tuple<TOLERANCE, string>> AvailablePeptideToleranceUnits { get; set; }

        /// <summary>
        /// Set in MsInitialise to the matching entry of AvailablePeptideToleranceUnits, or null;
        /// changes to it or to PeptideTolerance are checked by mascotSearchPanel_PropertyChanged.
        /// </summary>
        public Tuple<TOLERANCE, string> PeptideToleranceUnits
        {
            get { return peptideTolUnits_; }
            set
            {
                if (peptideTolUnits_ != value)
                {
                    peptideTolUnits_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public double PeptideTolerance
        {
            get { return peptideTolerance_; }
            set
            {
                if (peptideTolerance_ != value)
                {
                    peptideTolerance_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public ObservableCollection<int> Carbon13Options { get; set; }

        /// <summary>
        /// Depends only on the environment mode flags, so it raises no change notification.
        /// </summary>
        public bool IsFormatOptionsEnabled
        {
            get
            {
                return PurifierApiEnvironment.IsSearchToolbox || PurifierApiEnvironment.IsViewerMode;
            }
        }

        /// <summary>
        /// This list does not need to be updated on changes as it contains the complete set of known units
        /// used to populate the ui.
        /// </summary>
        public ObservableCollection<Tuple<TOLERANCE, string>> AvailableFragmentToleranceUnits { get; set; }

        public Tuple<TOLERANCE, string> FragmentToleranceUnits
        {
            get { return fragmentTolUnits_; }
            set
            {
                if (fragmentTolUnits_ != value)
                {
                    fragmentTolUnits_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public double FragmentTolerance
        {
            get { return fragmentTolerance_; }
            set
            {
                if (fragmentTolerance_ != value)
                {
                    fragmentTolerance_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// True only with preferences loaded and a default server for which IsNewerThanOrSame(2, 1,
        /// 100) holds; apart from the empty-name refresh at the end of MsInitialise, nothing raises
        /// a notification for it.
        /// </summary>
        public Boolean IsCarbon13Enable { get { return Preferences != null && Preferences.DefaultMascotServer.IsNewerThanOrSame(2, 1, 100); } }

        /// <summary>
        /// Loaded from and written to SearchOptions.PepIsotopeError; the choices are the fixed
        /// values in Carbon13Options.
        /// </summary>
        public int C13
        {
            get { return carbon13_; }
            set { if (carbon13_ != value) { carbon13_ = value; raisePropertyChanged(); } }
        }

        /// <summary>
        /// Reading this getter has a side effect: it rebuilds modsTT_ and the inlines of
        /// tbSelectedMods_.
        /// </summary>
        public string ModificationsString { get { updateModsText(); return modsTT_; } }

        /// <summary>
        /// Mods holds the fixed modifications and ITMods the variable ones, and ApplyChanges passes
        /// them back in that order. The setters compare references, so callers assign new lists.
        /// </summary>
        public List<string> Mods
        {
            get { return fixedMods_; }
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

        public List<string> ITMods
        {
            get { return variableMods_; }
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

        #endregion

        #region Initial call...

        /// <summary>
        /// The collections are created before InitializeComponent so the bindings made there see
        /// these instances; the properties have no change notification, so replacing them later
        /// would go unseen.
        /// </summary>
        public MascotSearchPanel()
        {
            Taxonomy = new ObservableCollection<string>();
            Enzymes = new ObservableCollection<string>();
            MissedCleavages = new ObservableCollection<int>();
            Instruments = new ObservableCollection<string>();
            QuantitationMethods = new ObservableCollection<string>();
            AvailablePeptideToleranceUnits = new ObservableCollection<Tuple<TOLERANCE, string>>();
            Carbon13Options = new ObservableCollection<int>();
            CrosslinkingMethods = new ObservableCollection<string>();
            AvailableFragmentToleranceUnits = new ObservableCollection<Tuple<TOLERANCE, string>>();

            // The Carbon13 choices are fixed at 0, 1 and 2, independent of the server.
            Carbon13Options.Add(0);
            Carbon13Options.Add(1);
            Carbon13Options.Add(2);

            InitializeComponent();
            Help.HelpProvider.SetHelpString(this, "Documents/Reference/Pref_Mascot.htm");
        }

        #endregion

        #region Main internal...

        /// <summary>
        /// Fixed modifications are joined with "; " as normal text, then variable ones follow as an
        /// italic run, with a leading "; " when fixed modifications exist. Example: fixed [A, B]
        /// and variable [C] give "A; B" plus an italic "; C", and modsTT_ becomes "A; B; C".
        /// </summary>
        private void updateModsText()
        {
            tbSelectedMods_.Inlines.Clear();
            if (fixedMods_ != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string m in fixedMods_)
                {
                    if (sb.Length > 0)
                        sb.Append("; ");
                    sb.Append(m);
                }
                modsTT_ = sb.ToString();
                tbSelectedMods_.Inlines.Add(sb.ToString());
            }
            if (variableMods_ != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (String mod in variableMods_)
                {
                    if ((fixedMods_ != null && fixedMods_.Count > 0) || sb.Length > 0)
                        sb.Append("; ");
                    sb.Append(mod);
                }
                modsTT_ += sb.ToString();
                tbSelectedMods_.Inlines.Add(new Run(sb.ToString()) { FontStyle = FontStyles.Italic });
            }
        }

        /// <summary>
        /// Loads from the given preferences, or from Preferences when none is passed. It clears
        /// every choice list, refills it from the config files and the server, then copies the
        /// saved values. Any exception is logged and reported, which can leave the panel partly
        /// filled.
        /// </summary>
        internal void MsInitialise(DistillerData2 preferences = null)
        {
            try
            {
                DistillerData2 prefs = preferences ?? Preferences;

                if (prefs != null)
                {
                    SelectedDatabases = prefs.MascotSearchPrefs.SearchOptions.GetSelectedDatabases();

                    Taxonomy.Clear();
                    Enzymes.Clear();
                    MissedCleavages.Clear();
                    Instruments.Clear();
                    QuantitationMethods.Clear();
                    CrosslinkingMethods.Clear();
                    AvailableFragmentToleranceUnits.Clear();
                    AvailablePeptideToleranceUnits.Clear();

                    // The saved lists are cleared in place here and replaced by new lists further
                    // down.
                    if (Mods != null)
                        Mods.Clear();

                    if (ITMods != null)
                        ITMods.Clear();

                    // The taxonomy file decides whether config is available; without it the lists
                    // stay empty and the taxonomy, enzyme, instrument, quantitation and
                    // crosslinking selections keep their previous values.
                    if (mascotConfigFiles != null && mascotConfigFiles.TaxonomyFile != null)
                    {
                        IsConfigAvailable = true;
                        var taxonomyDat = mascotConfigFiles.TaxonomyFile;
                        for (int i = 0; i < taxonomyDat.getNumberOfEntries(); i++)
                        {
                            Taxonomy.Add(taxonomyDat.getEntryByNumber(i).getTitle());
                        }
                        // Falls back to the first taxonomy entry only when the saved taxonomy is
                        // blank; a saved name that is not in the list is still kept.
                        SelectedTaxonomy = prefs.MascotSearchPrefs.SearchOptions.Taxonomy.IsNullOrWhiteSpace() && Taxonomy.Count > 0 ? Taxonomy[0] : prefs.MascotSearchPrefs.SearchOptions.Taxonomy;

                        var enzymeDat = mascotConfigFiles.EnzymeFile;
                        for (int i = 0; i < enzymeDat.getNumberOfEnzymes(); i++)
                        {
                            // Enzymes that are valid or marked as no-cleave are listed; all others
                            // are left out.
                            if (enzymeDat.getEnzymeByNumber(i).isValid() || enzymeDat.getEnzymeByNumber(i).IsNoCleave())
                            {
                                Enzymes.Add(enzymeDat.getEnzymeByNumber(i).getTitle());
                            }
                        }
                        SelectedEnzyme = prefs.MascotSearchPrefs.SearchOptions.Enzyme;

                        // The bound is inclusive: a maximum of 2 gives the choices 0, 1 and 2.
                        for (int i = 0; i <= prefs.DefaultMascotServer.GetSystemMaxMissedCleavages(); i++)
                            MissedCleavages.Add(i);
                        PFA = prefs.MascotSearchPrefs.SearchOptions.Missed;

                        var frsDat = mascotConfigFiles.FragRulesFile;
                        for (int i = 0; i < frsDat.getNumberOfInstruments(); i++)
                        {
                            // Only instruments marked valid are offered.
                            if (frsDat.getInstrumentByNumber(i).isValid())
                            {
                                Instruments.Add(frsDat.getInstrumentByNumber(i).getTitle());
                            }
                        }
                        Instrument = prefs.MascotSearchPrefs.SearchOptions.Instrument;

                        var quantDat = mascotConfigFiles.QuantConfigFile;
                        // Quantitation is optional: when the file is missing or invalid the list
                        // stays empty and Quantitation keeps its previous value.
                        if (quantDat != null && quantDat.isValid())
                        {
                            for (int i = 0; i < quantDat.getNumberOfMethods(); i++)
                            {
                                QuantitationMethods.Add(quantDat.getMethodByNumber(i).getName());
                            }
                            // A blank saved method selects the first listed method when the list
                            // is not empty; a non-blank saved name is kept as it is.
                            Quantitation = prefs.MascotSearchPrefs.SearchOptions.Quantitation.IsNullOrWhiteSpace() && QuantitationMethods.Count > 0 ? QuantitationMethods[0] : prefs.MascotSearchPrefs.SearchOptions.Quantitation;
                        }

                        var xlinkDat = mascotConfigFiles.CrosslinkingFile;
                        if (xlinkDat != null && xlinkDat.isValid())
                        {
                            for (int i = 0; i < xlinkDat.getNumberOfMethods(); i++)
                            {
                                // CrosslinkingMethods is cleared above, so a second
                                // initialisation does not append the methods again.
                                CrosslinkingMethods.Add(xlinkDat.getMethodByNumber(i).getName());
                            }
                            // As with quantitation, a blank saved crosslinking method selects the
                            // first listed one.
                            Crosslinking = prefs.MascotSearchPrefs.SearchOptions.Crosslinking.IsNullOrWhiteSpace() && CrosslinkingMethods.Count > 0 ? CrosslinkingMethods[0] : prefs.MascotSearchPrefs.SearchOptions.Crosslinking;
                        }
                        
                    }
                    else
                        IsConfigAvailable = false;
                    // The decoy and error-tolerant flags load even without config files, and their
                    // setters refresh the enabled flags.
                    IsDecoy = prefs.MascotSearchPrefs.SearchOptions.Decoy;
                    IsErrorTolerant = prefs.MascotSearchPrefs.SearchOptions.ErrorTolerant;

                    // Null modification collections become empty lists, so Mods and ITMods are not
                    // null after a load that completes.
                    ReadOnlyCollection<string> fixedM = prefs.MascotSearchPrefs.SearchOptions.GetFixedModifications();
                    ReadOnlyCollection<string> itM = prefs.MascotSearchPrefs.SearchOptions.GetVariableModifications();
                    if (fixedM != null)
                        Mods = new List<string>(fixedM);
                    else
                        Mods = new List<string>();

                    if (itM != null)
                        ITMods = new List<string>(itM);
                    else
                        ITMods = new List<string>();

                    // The unit lists come from Preferences.DefaultMascotServer, while the values
                    // come from prefs.
                    PeptideTolerance = prefs.MascotSearchPrefs.SearchOptions.PeptideTolerance.Value;
                    foreach (TOLERANCE t in Preferences.DefaultMascotServer.GetPeptideToleranceUnits())
                        AvailablePeptideToleranceUnits.Add(new Tuple<TOLERANCE, string>(t, t.ToDisplayString()));
                    // FirstOrDefault leaves the units null when the saved unit is not offered by
                    // the server; ApplyChanges then keeps the saved unit.
                    PeptideToleranceUnits = AvailablePeptideToleranceUnits.Where(u => u.Item1 == prefs.MascotSearchPrefs.SearchOptions.PeptideTolerance.GetToleranceUnits()).FirstOrDefault();

                    C13 = prefs.MascotSearchPrefs.SearchOptions.PepIsotopeError;

                    FragmentTolerance = prefs.MascotSearchPrefs.SearchOptions.FragmentTolerance.Value;
                    foreach (TOLERANCE t in Preferences.DefaultMascotServer.GetFragmentToleranceUnits())
                        AvailableFragmentToleranceUnits.Add(new Tuple<TOLERANCE, string>(t, t.ToDisplayString()));
                    // Same matching as for the peptide units: null when the saved unit is not
                    // offered.
                    FragmentToleranceUnits = AvailableFragmentToleranceUnits.Where(u => u.Item1 == prefs.MascotSearchPrefs.SearchOptions.FragmentTolerance.GetToleranceUnits()).FirstOrDefault();

                    // The validation handler is attached only after every value has been loaded,
                    // so values read from the preferences are not validated here. Each call to
                    // MsInitialise removes the handler before adding it, so each change is
                    // validated (and reported) once.
                    this.PropertyChanged -= new PropertyChangedEventHandler(mascotSearchPanel_PropertyChanged);
                    this.PropertyChanged += new PropertyChangedEventHandler(mascotSearchPanel_PropertyChanged);

                    // An empty property name tells WPF bindings that every property may have
                    // changed, which refreshes derived values such as the enabled flags and
                    // ModificationsString. The validation handler also receives it but matches no
                    // branch.
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(String.Empty));
                }
                else
                    IsConfigAvailable = false;
            }
            catch (Exception ex)
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.denovoStep, PurifierApiEnvironment.IsLogExceptionStackTrace);
                PurifierGUISettings.PurifierApplication.ReportException(ex, ms_loggingmonitor.Source_e.denovoStep);
            }
        }

        /// <summary>
        /// Validates tolerance edits once MsInitialise has attached it. If the server rejects the
        /// value for the chosen unit, it reports the limit and resets the value: to 0.1 when below
        /// the minimum, to the maximum when above. The reset raises another change that passes
        /// through this handler again; nothing is checked while the units are null.
        /// </summary>
        private void mascotSearchPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == this)
            {
                if (e.PropertyName.Equals("PeptideTolerance") || e.PropertyName.Equals("PeptideToleranceUnits"))
                {
                    if (PeptideToleranceUnits != null && !Preferences.DefaultMascotServer.IsPeptideToleranceValid(PeptideTolerance, PeptideToleranceUnits.Item1))
                    {
                        // Below the minimum counts as under; any other invalid value is treated as
                        // over the maximum. Example: with a maximum of 10 and 12 entered, the over
                        // message is shown with 10 and the unit text, then the value is set to 10.
                        bool under = PeptideTolerance < Preferences.DefaultMascotServer.GetMinPeptideTolerance(PeptideToleranceUnits.Item1);
                        String msg = String.Format(under ? ErrorMessagesGUI.ERR_TOL_ON_MASS_UNDER : ErrorMessagesGUI.ERR_TOL_ON_MASS_OVER,
                            under ? Preferences.DefaultMascotServer.GetMinPeptideTolerance(PeptideToleranceUnits.Item1) : Preferences.DefaultMascotServer.GetMaxPeptideTolerance(PeptideToleranceUnits.Item1), PeptideToleranceUnits.Item2);
                        ParentDlg.ParentWindow.ReportError(msg);
                        PeptideTolerance = under ? 0.1 : Preferences.DefaultMascotServer.GetMaxPeptideTolerance(PeptideToleranceUnits.Item1);
                    }
                }
                else if (e.PropertyName.Equals("FragmentTolerance") || e.PropertyName.Equals("FragmentToleranceUnits"))
                {
                    if (FragmentToleranceUnits != null && !Preferences.DefaultMascotServer.IsFragmentToleranceValid(FragmentTolerance, FragmentToleranceUnits.Item1))
                    {
                        // Same under/over decision and reset as for the peptide tolerance, using
                        // the fragment limits.
                        bool under = FragmentTolerance < Preferences.DefaultMascotServer.GetMinFragmentTolerance(FragmentToleranceUnits.Item1);
                        String msg = String.Format(under ? ErrorMessagesGUI.ERR_TOL_ON_MASS_UNDER : ErrorMessagesGUI.ERR_TOL_ON_MASS_OVER,
                            under ? Preferences.DefaultMascotServer.GetMinFragmentTolerance(FragmentToleranceUnits.Item1) : Preferences.DefaultMascotServer.GetMaxFragmentTolerance(FragmentToleranceUnits.Item1), FragmentToleranceUnits.Item2);
                        ParentDlg.ParentWindow.ReportError(msg);
                        FragmentTolerance = under ? 0.1 : Preferences.DefaultMascotServer.GetMaxFragmentTolerance(FragmentToleranceUnits.Item1);
                    }
                }
            }
        }

        #endregion

        #region Changed event handling

        /// <summary>
        /// Raised by every setter; MsInitialise also subscribes its own validation handler here.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        private void raisePropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region External update call...

        /// <summary>
        /// Writes the panel's current values into the given preferences, or Preferences when none
        /// is passed. Options disabled by the current combination are stored as "None" or false
        /// rather than as the value shown. Nothing checks IsConfigAvailable, so selections that
        /// were never loaded are written as they stand.
        /// </summary>
        internal void ApplyChanges(DistillerData2 preferences = null)
        {
            DistillerData2 prefs = preferences ?? Preferences;

            prefs.MascotSearchPrefs.SearchOptions.SetSelectedDatabases(SelectedDatabases);
            prefs.MascotSearchPrefs.SearchOptions.Taxonomy = SelectedTaxonomy;
            prefs.MascotSearchPrefs.SearchOptions.Enzyme = SelectedEnzyme;
            prefs.MascotSearchPrefs.SearchOptions.Missed = PFA;
            prefs.MascotSearchPrefs.SearchOptions.Instrument = Instrument;

            // Example: error-tolerant on with crosslinking "None" disables quantitation, so "None"
            // is stored.
            if (IsQuantitationEnabled)
                prefs.MascotSearchPrefs.SearchOptions.Quantitation = Quantitation;
            else
                prefs.MascotSearchPrefs.SearchOptions.Quantitation = "None";

            if (IsXLinkingEnabled)
                prefs.MascotSearchPrefs.SearchOptions.Crosslinking = Crosslinking;
            else
                prefs.MascotSearchPrefs.SearchOptions.Crosslinking = "None";

            if (IsDecoyEnabled)
                prefs.MascotSearchPrefs.SearchOptions.Decoy = IsDecoy;
            else
                prefs.MascotSearchPrefs.SearchOptions.Decoy = false;

            if (IsErrorTolerantEnabled)
                prefs.MascotSearchPrefs.SearchOptions.ErrorTolerant = IsErrorTolerant;
            else
                prefs.MascotSearchPrefs.SearchOptions.ErrorTolerant = false;

            // New Tolerance objects are built instead of editing the saved ones; the saved unit is
            // kept when no offered unit matched at load time.
            Tolerance pepTolerance = new Tolerance();
            pepTolerance.Value = PeptideTolerance;
            pepTolerance.SetToleranceUnits(PeptideToleranceUnits != null ? PeptideToleranceUnits.Item1 : prefs.MascotSearchPrefs.SearchOptions.PeptideTolerance.GetToleranceUnits());
            prefs.MascotSearchPrefs.SearchOptions.PeptideTolerance = pepTolerance;
            prefs.MascotSearchPrefs.SearchOptions.PepIsotopeError = C13;
            Tolerance fragTolerance = new Tolerance();
            fragTolerance.Value = FragmentTolerance;
            fragTolerance.SetToleranceUnits(FragmentToleranceUnits != null ? FragmentToleranceUnits.Item1 : prefs.MascotSearchPrefs.SearchOptions.FragmentTolerance.GetToleranceUnits());
            prefs.MascotSearchPrefs.SearchOptions.FragmentTolerance = fragTolerance;

            // Fixed modifications first, then variable ones, matching Mods and ITMods.
            prefs.MascotSearchPrefs.SearchOptions.SetSelectedModifications(Mods, ITMods);

            // The import options change only when the format dialog produced changes.
            if (updatedSrchImportOptions_ != null)
                prefs.MascotSearchPrefs.ImportOptions.UpdateSearchImportOptions(updatedSrchImportOptions_);
        }

        #endregion

        #region Button events...

        /// <summary>
        /// Opens the database picker with the server's database list and the current selection; the
        /// selection changes only on OK. GC.KeepAlive keeps the databases object reachable until
        /// after the dialog has closed.
        /// </summary>
        private void databaseSelect_Click(object sender, RoutedEventArgs e)
        {
            ms_databases databases = mascotConfigFiles.DatFile.getDatabases();
            SelectDatabaseDlg dlg = new SelectDatabaseDlg(Preferences.DefaultMascotServer, databases, SelectedDatabases);
            dlg.Owner = this.FindParent<Window>();
            bool? result = dlg.BusyShowDialog();
            if (result.HasValue && result.Value)
                SelectedDatabases = dlg.SelectedDatabaseNames;
            GC.KeepAlive(databases);
        }

        /// <summary>
        /// Builds the modification dialog under a wait cursor and pauses the wait before the modal
        /// dialog shows. On OK both lists are replaced by the titles of the dialog's current
        /// selections, which raises the ModificationsString notification.
        /// </summary>
        private void modSelect_Click(object sender, RoutedEventArgs e)
        {
            using (WaitCursor waitcursor = new WaitCursor())
            {
                SelectModificationsDlg dlg = new SelectModificationsDlg(mascotConfigFiles, Mods, ITMods, Preferences.DefaultMascotServer, Preferences.MascotSearchPrefs.SearchOptions.ICAT, false);
                waitcursor.PauseWait();
                dlg.Owner = this.FindParent<Window>();
                bool? result = dlg.BusyShowDialog();
                if (result.HasValue && result.Value)
                {
                    Mods = new List<string>(from m in dlg.CurrentFixedMods select m.Title);
                    ITMods = new List<string>(from m in dlg.CurrentVariableMods select m.Title);
                }
            }
        }

        /// <summary>
        /// Reuses pending settings from an earlier accepted run of this dialog; otherwise it builds
        /// new settings from the server's dat file and fills them from the saved import options.
        /// ImportOptions is set only when the dialog returns true and reports changes, and
        /// ApplyChanges forwards it later.
        /// </summary>
        private void formatOptions_Click(object sender, RoutedEventArgs e)
        {
            FormatOptionsDlg dlg = new FormatOptionsDlg
            {
                YellowOptionsVisibility = Visibility.Hidden,
                Owner = this.FindParentWindow()
            };

            MascotSearchDisplaySettings currentSettings = updatedSrchImportOptions_ ?? new MascotSearchDisplaySettings(Preferences.DefaultMascotServer.ConfigFiles.DatFile);
            if (updatedSrchImportOptions_ == null)
                currentSettings.UpdateSettings(Preferences.MascotSearchPrefs.ImportOptions);
            dlg.SetDisplayOptions(currentSettings, null);
            bool? result = dlg.BusyShowDialog();
            if (result.HasValue && result.Value == true && dlg.BlueChanges != FormatOptionsBluePanel.FormatOptionsChanges_e.NO_CHANGES)
                ImportOptions = dlg.BlueOptions;
        }

        #endregion
    }
}
