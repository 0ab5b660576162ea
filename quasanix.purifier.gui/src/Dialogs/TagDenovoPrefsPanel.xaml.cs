/*
 * A WPF panel that edits the de novo and sequence tag settings held in
 * DistillerData2.DenovoTagPrefs.Parameters. Assigning a non-null Preferences for the first time
 * calls MsInitialise, which copies the stored values into bindable properties and fills the option
 * lists from the server configuration files. After that load, a PropertyChanged handler records
 * whether the edits affect de novo results, tag results or both. ApplyChanges writes the edited
 * values back into a DistillerData2. IsDenovoOrTagChanged compares them with a project document's
 * parameters, and HandleChanges discards that document's de novo searches or sequence tags when
 * the matching flag is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using quasanix.msparser;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.config;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Rover;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for TagDenovoPrefsPanel.xaml
    /// </summary>
    public partial class TagDenovoPrefsPanel : UserControl, INotifyPropertyChanged
    {
        private DistillerData2 preferences_;
        private int maxSolutions_;
        private List<Tuple<int, string>> denovoEnzymeOptions_;
        private Tuple<int, string> denovoEnzyme_;
        private bool allowOneMissed_;
        private bool showComplementary_;
        private Color suggestedColour_;
        private bool includeJ_;
        private bool includeO_;
        private bool includeU_;
        /// <summary>
        /// Backing lists for ITMods (variableMods_) and Mods (fixedMods_); both are created lazily
        /// by their getters, so they are never null once read through a property.
        /// </summary>
        private List<string> variableMods_;
        private List<string> fixedMods_;
        /// <summary>
        /// Plain-text join of the fixed and variable modification titles, rebuilt by updateModsText
        /// each time ModificationsString is read.
        /// </summary>
        private string modsTT_;
        private string selectedEnzyme_;
        private int pfa_;
        private bool etTag_;
        private string selectedInstrument_;
        private double peptideTolerance_;
        private Tuple<Tolerance.TOLERANCE, string> peptideTolUnits_;
        private Tuple<Tolerance.TOLERANCE, string> fragmentTolUnits_;
        private double fragmentTolerance_;
        /// <summary>
        /// Set to true by tagDenovoPrefsPanel_PropertyChanged and never reset in this class;
        /// HandleChanges acts on these flags directly rather than on the results of
        /// IsDenovoOrTagChanged.
        /// </summary>
        private bool tagChanged_;
        private bool denovoChanged_;
        private bool configAvailable_;

        /// <summary>
        /// Goes through Preferences.DefaultMascotServer, so Preferences must be non-null before
        /// this is read.
        /// </summary>
        private MascotConfigFiles mascotConfigFiles { get { return Preferences.DefaultMascotServer.ConfigFiles; } }
        /// <summary>
        /// Localised label texts that the XAML binds to for headers and captions.
        /// </summary>
        public string DeNovoHeader { get { return Purifier.IDH_DENOVO; } }
        public string MaxSolutionsHeader { get { return Purifier.IDH_MAX_SOLUTIONS; } }
        public string EnzymeHeader { get { return Purifier.TXT_ENZYME; } }
        public string SequenceTagHeader { get { return Purifier.IDH_SEQUENCETAG; } }
        public string AllowOneMissedHeader { get { return Purifier.IDH_ALLOW_ONE_MISSED; } }
        public string ShowComplementaryHeader { get { return Purifier.IDH_SHOW_COMPLEMENTARY; } }
        public string SuggestedHeader { get { return Purifier.IDS_SUGGESTED; } }
        public string IncludeCodesHeader { get { return Purifier.IDH_INCLUDE_THESE_CODES; } }
        public string ModificationsHeader { get { return Purifier.TXT_MODIFICATIONS; } }
        public string MissedCleavesHeader { get { return Purifier.TXT_MISSED_CLEAVAGES; } }
        public string ErrorTolerantTagHeader { get { return Purifier.IDH_ET_TAG; } }
        public string InstrumentHeader { get { return Purifier.TXT_INSTRUMENT; } }
        public string TolerancesHeader { get { return Purifier.TXT_TOLERANCES; } }
        public string PeptideHeader { get { return Purifier.IDS_PEPTIDE; } }
        public string FragmentHeader { get { return Purifier.TXT_FRAGMENT; } }

        /// <summary>
        /// True only after MsInitialise has found configuration files with an enzyme file and
        /// filled the option lists; it is reset to false at the start of each load.
        /// </summary>
        public bool IsConfigAvailable
        {
            get { return configAvailable_; }
            set
            {
                if (configAvailable_ != value)
                {
                    configAvailable_ = value;
                    raisePropertyChanged("IsConfigAvailable");
                }
            }
        }
        public int MaxSolutions
        {
            get { return maxSolutions_; }
            set
            {
                if (maxSolutions_ != value)
                {
                    maxSolutions_ = value;
                    raisePropertyChanged("MaxSolutions");
                }
            }
        }
        /// <summary>
        /// Holds the three de novo enzyme choices built in the constructor, numbered 1 to 3; the
        /// numbers map to ms_denovo_params.EnzymeType_e by cast.
        /// </summary>
        public List<Tuple<int, string>> DenovoEnzymeOptions { get { return denovoEnzymeOptions_; } }
        public Tuple<int, string> DenovoEnzyme
        {
            get { return denovoEnzyme_; }
            set
            {
                // Tuple does not overload !=, so this is a reference comparison; an option taken
                // from DenovoEnzymeOptions compares equal only to the same instance.
                if (denovoEnzyme_ != value)
                {
                    denovoEnzyme_ = value;
                    raisePropertyChanged("DenovoEnzyme");
                }
            }
        }

        public bool AllowOneMissed
        {
            get { return allowOneMissed_; }
            set
            {
                if (allowOneMissed_ != value)
                {
                    allowOneMissed_ = value;
                    raisePropertyChanged("AllowOneMissed");
                }
            }
        }

        public bool ShowComplementary
        {
            get { return showComplementary_; }
            set
            {
                if (showComplementary_ != value)
                {
                    showComplementary_ = value;
                    raisePropertyChanged("ShowComplementary");
                }
            }
        }

        public Color SuggestedColour
        {
            get { return suggestedColour_; }
            set
            {
                if (suggestedColour_ != value)
                {
                    suggestedColour_ = value;
                    raisePropertyChanged("SuggestedColour");
                }
            }
        }
        public bool IncludeJ
        {
            get { return includeJ_; }
            set
            {
                if (includeJ_ != value)
                {
                    includeJ_ = value;
                    raisePropertyChanged("IncludeJ");
                }
            }
        }
        public bool IncludeO
        {
            get { return includeO_; }
            set
            {
                if (includeO_ != value)
                {
                    includeO_ = value;
                    raisePropertyChanged("IncludeO");
                }
            }
        }
        public bool IncludeU
        {
            get { return includeU_; }
            set
            {
                if (includeU_ != value)
                {
                    includeU_ = value;
                    raisePropertyChanged("IncludeU");
                }
            }
        }

        public string SelectedEnzyme
        {
            get { return selectedEnzyme_; }
            set
            {
                if (selectedEnzyme_ != value)
                {
                    selectedEnzyme_ = value;
                    // The NO_ENZYME choice forces the de novo enzyme option numbered 2 (the
                    // non-specific one) and locks its combo box, because that option is the only
                    // one that fits. Any other enzyme unlocks the combo but keeps the current
                    // choice.
                    if (this.SelectedEnzyme == MascotConfigFiles.NO_ENZYME)
                    {
                        // Assigning through the property raises DenovoEnzyme as well as
                        // SelectedEnzyme, so both count as de novo changes once the change handler
                        // is attached.
                        this.DenovoEnzyme = this.DenovoEnzymeOptions.Where(o => o.Item1 == 2).FirstOrDefault();
                        denovoEnzymeCombo_.IsEnabled = false;
                    }
                    else
                    {
                        denovoEnzymeCombo_.IsEnabled = true;
                    }
                    raisePropertyChanged("SelectedEnzyme");
                }
            }
        }

        public ObservableCollection<string> Enzymes { get; set; }

        public int PFA
        {
            get { return pfa_; }
            set
            {
                if (pfa_ != value)
                {
                    pfa_ = value;
                    raisePropertyChanged("PFA");
                }
            }
        }

        public ObservableCollection<int> MissedCleavages { get; set; }

        public bool ErrorTolerantTag
        {
            get { return etTag_; }
            set
            {
                if (etTag_ != value)
                {
                    etTag_ = value;
                    raisePropertyChanged("ErrorTolerantTag");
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
                    raisePropertyChanged("Instrument");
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
                    raisePropertyChanged("PeptideTolerance");
                }
            }
        }

        public ObservableCollection<Tuple<Tolerance.TOLERANCE, string>> AvailablePeptideToleranceUnits { get; set; }

        public Tuple<Tolerance.TOLERANCE, string> PeptideToleranceUnits
        {
            get { return peptideTolUnits_; }
            set
            {
                // Reference comparison: MsInitialise rebuilds the unit tuples on each load, so the
                // new selection never equals the old instance and always raises the notification.
                if (peptideTolUnits_ != value)
                {
                    peptideTolUnits_ = value;
                    raisePropertyChanged("PeptideToleranceUnits");
                }
            }
        }

        public ObservableCollection<Tuple<Tolerance.TOLERANCE, string>> AvailableFragmentToleranceUnits { get; set; }

        public Tuple<Tolerance.TOLERANCE, string> FragmentToleranceUnits
        {
            get { return fragmentTolUnits_; }
            set
            {
                if (fragmentTolUnits_ != value)
                {
                    fragmentTolUnits_ = value;
                    raisePropertyChanged("FragmentToleranceUnits");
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
                    raisePropertyChanged("FragmentTolerance");
                }
            }
        }

        /// <summary>
        /// Reading this has a side effect: updateModsText also rebuilds the inlines of
        /// tbSelectedMods_, so raising ModificationsString refreshes both the bound text and the
        /// text block.
        /// </summary>
        public string ModificationsString
        {
            get
            {
                updateModsText();
                return modsTT_;
            }
        }

        public List<string> Mods
        {
            get
            {
                // Lazy creation means MsInitialise can call Clear and Add without a null check.
                if (fixedMods_ == null)
                {
                    fixedMods_ = new List<string>();
                }
                return fixedMods_;
            }
            set
            {
                // modSelect_Click always passes a new list, so this reference check passes after
                // each accepted dialog. ModificationsString is raised too, so the displayed text
                // is rebuilt and the change handler marks both flags.
                if (fixedMods_ != value)
                {
                    fixedMods_ = value;
                    raisePropertyChanged("Mods");
                    raisePropertyChanged("ModificationsString");
                }
            }
        }

        public List<string> ITMods
        {
            get
            {
                if (variableMods_ == null)
                {
                    variableMods_ = new List<string>();
                }
                return variableMods_;
            }
            set
            {
                if (variableMods_ != value)
                {
                    variableMods_ = value;
                    raisePropertyChanged("ITMods");
                    raisePropertyChanged("ModificationsString");
                }
            }
        }
        public DistillerData2 Preferences
        {
            get { return preferences_; }
            set
            {
                // Only the first non-null assignment triggers a load and attaches the change
                // handler; later assignments just swap the reference, and callers reload by
                // calling MsInitialise themselves.
                if (preferences_ != value)
                {
                    bool first = preferences_ == null;
                    preferences_ = value;
                    if (preferences_ != null && first)
                    {
                        // The load runs before the handler is attached, so setting the stored
                        // values into the properties does not mark anything as changed.
                        MsInitialise();
                        PropertyChanged += new PropertyChangedEventHandler(tagDenovoPrefsPanel_PropertyChanged);
                    }
                }
            }
        }

        public TagDenovoPrefsPanel()
        {
            // Setup the constant collections 
            denovoEnzymeOptions_ = new List<Tuple<int, string>>();
            Enzymes = new ObservableCollection<string>();
            MissedCleavages = new ObservableCollection<int>();
            Instruments = new ObservableCollection<string>();
            AvailableFragmentToleranceUnits = new ObservableCollection<Tuple<Tolerance.TOLERANCE, string>>();
            AvailablePeptideToleranceUnits = new ObservableCollection<Tuple<Tolerance.TOLERANCE, string>>();
            // Adds the three options in fixed order: 1 specific, 2 non-specific, 3 both. Their
            // numbers must match EnzymeType_e because MsInitialise and ApplyChanges convert
            // between them by integer cast.
            for (int i = 1; i <= 3; ++i)
            {
                switch (i)
                {
                    case 1:
                        denovoEnzymeOptions_.Add(new Tuple<int, string>(1,
                                                                        Purifier.IDS_DENOVO_ENZ_SPECIFIC));
                        break;
                    case 2:
                        denovoEnzymeOptions_.Add(new Tuple<int, string>(2,
                                                                        Purifier.IDS_DENOVO_ENZ_NONSPECIFIC));
                        break;
                    case 3:
                        denovoEnzymeOptions_.Add(new Tuple<int, string>(3,
                                                                        Purifier.IDS_DENOVO_ENZ_BOTH));
                        break;
                }
            }
            // Default before any preferences are loaded is the option numbered 1.
            denovoEnzyme_ = denovoEnzymeOptions_[0];

            // Parse XAML
            InitializeComponent();
            // The converter is given the SuggestedHeader text, so the colour editor must exist
            // first, which needs InitializeComponent to have run.
            suggestedClrEditor_.DisplayTextConverter = new DisplayTextColourConverter(SuggestedHeader);

            // help
            HelpProvider.SetHelpString(this, "Documents/Reference/Pref_Sequence.htm");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying is not done here; the null check only skips raising when no handler has been
        /// attached yet.
        /// </summary>
        private void raisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Loads the panel either from the given preferences or from the current Preferences.
        /// Scalar settings are always copied. The modification lists, enzymes, missed cleavages,
        /// instruments and tolerance units are cleared and then refilled only when the
        /// configuration files include an enzyme file. Exceptions are logged and reported instead
        /// of being thrown, and values assigned before the failure stay in place.
        /// </summary>
        internal void MsInitialise(DistillerData2 preferences = null)
        {
            try
            {
                IsConfigAvailable = false;
                DistillerData2 prefs = preferences ?? Preferences;
                // Assigning a new object when Preferences was still null starts a nested
                // MsInitialise through the setter, which also attaches the change handler. This
                // outer call then loads the same values a second time.
                if (prefs != Preferences)
                {
                    Preferences = prefs; //already handles the other checks so we don't need to check hereon
                }
                // With neither an argument nor a current Preferences there is nothing to load, and
                // IsConfigAvailable stays false.
                if (prefs == null) { return; }

                MaxSolutions = prefs.DenovoTagPrefs.Parameters.MaxDenovoSolutions;
                // FirstOrDefault gives null when the stored enzyme type is not 1, 2 or 3;
                // ApplyChanges and IsDenovoOrTagChanged then fail when they read
                // DenovoEnzyme.Item1.
                DenovoEnzyme = DenovoEnzymeOptions.Where(e => e.Item1 == (int)prefs.DenovoTagPrefs.Parameters.EnzymeType).FirstOrDefault();
                AllowOneMissed = prefs.DenovoTagPrefs.Parameters.MissOnePeak;
                ShowComplementary = prefs.DenovoTagPrefs.Parameters.ShowComplement;
                SuggestedColour = prefs.DenovoTagPrefs.Parameters.ClrSuggestSeq.ToWpfColor();
                IncludeJ = prefs.DenovoTagPrefs.Parameters.IsUseJCode;
                IncludeO = prefs.DenovoTagPrefs.Parameters.IsUseOCode;
                IncludeU = prefs.DenovoTagPrefs.Parameters.IsUseUCode;

                // Reset these combo boxes each setup
                Mods.Clear();
                ITMods.Clear();
                Enzymes.Clear();
                MissedCleavages.Clear();
                Instruments.Clear();
                AvailablePeptideToleranceUnits.Clear();
                AvailableFragmentToleranceUnits.Clear();
                if (mascotConfigFiles != null && mascotConfigFiles.EnzymeFile != null)
                {
                    IsConfigAvailable = true;
                    // The parameter getters count from 1, so the loop runs from 1 up to and
                    // including the count; for example, a count of 2 reads entries 1 and 2.
                    for (int i = 1; i <= prefs.DenovoTagPrefs.Parameters.GetNUMFIXEDMODS(); ++i)
                    {
                        Mods.Add(prefs.DenovoTagPrefs.Parameters.GetFixedModsName(i));
                    }
                    for (int i = 1; i <= prefs.DenovoTagPrefs.Parameters.GetNUMVARMODS(); ++i)
                    {
                        ITMods.Add(prefs.DenovoTagPrefs.Parameters.GetVarModsName(i));
                    }
                    // The lists were changed in place without setters, so this explicit
                    // notification refreshes the text. Once the change handler is attached, a
                    // reload marks both change flags through it.
                    raisePropertyChanged("ModificationsString");

                    // The enzyme file wrapper is disposed at the end of the block. Enzymes that
                    // are invalid are skipped unless they are the no-cleave entry, which keeps the
                    // NO_ENZYME choice available.
                    using (var enzFile = new ms_enzymefile(mascotConfigFiles.EnzymeFile))
                    {
                        for (int i = 0; i < enzFile.getNumberOfEnzymes(); i++)
                        {
                            if (enzFile.getEnzymeByNumber(i).isValid() ||
                                enzFile.getEnzymeByNumber(i).IsNoCleave())
                            {
                                Enzymes.Add(enzFile.getEnzymeByNumber(i).getTitle());
                            }
                        }
                    }
                    // Set only after Enzymes is filled, so the bound combo box can find the stored
                    // title; this setter also sets DenovoEnzyme when the title is NO_ENZYME.
                    SelectedEnzyme = prefs.DenovoTagPrefs.Parameters.Enzyme;

                    // Inclusive upper bound: a server maximum of 2 gives the choices 0, 1 and 2.
                    for (int i = 0; i <= Preferences.DefaultMascotServer.GetSystemMaxMissedCleavages(); ++i)
                    {
                        MissedCleavages.Add(i);
                    }
                    PFA = prefs.DenovoTagPrefs.Parameters.PFA;
                    ErrorTolerantTag = prefs.DenovoTagPrefs.Parameters.ErrorTolTag;

                    // Only valid instruments are listed; a stored instrument missing from the list
                    // is still assigned to Instrument.
                    using (var frFile = new ms_fragrulesfile(mascotConfigFiles.FragRulesFile))
                    {
                        for (int i = 0; i < frFile.getNumberOfInstruments(); ++i)
                        {
                            var instFrFile = frFile.getInstrumentByNumber(i);
                            if (instFrFile.isValid())
                            {
                                Instruments.Add(instFrFile.getTitle());
                            }
                        }
                    }
                    Instrument = prefs.DenovoTagPrefs.Parameters.Instrument;

                    PeptideTolerance = prefs.DenovoTagPrefs.Parameters.GetPeptideTolerance().Value;
                    foreach (var t in Preferences.DefaultMascotServer.GetPeptideToleranceUnits())
                    {
                        AvailablePeptideToleranceUnits.Add(new Tuple<Tolerance.TOLERANCE, string>(t, t.ToDisplayString()));
                    }
                    // The unit is chosen by enum (Item1), not by display text. It is null when the
                    // server does not offer the stored unit, and ApplyChanges and
                    // IsDenovoOrTagChanged then fail on Item2 or Item1.
                    PeptideToleranceUnits = AvailablePeptideToleranceUnits.Where(u => 
                                                            u.Item1 == prefs.DenovoTagPrefs.Parameters.GetPeptideTolerance().GetToleranceUnits()).FirstOrDefault();
                    FragmentTolerance = prefs.DenovoTagPrefs.Parameters.GetFragmentTolerance().Value;

                    foreach (var t in Preferences.DefaultMascotServer.GetFragmentToleranceUnits())
                    {
                        AvailableFragmentToleranceUnits.Add(new Tuple<Tolerance.TOLERANCE, string>(t, t.ToDisplayString()));
                    }
                    FragmentToleranceUnits = AvailableFragmentToleranceUnits.Where(u =>
                                                            u.Item1 == prefs.DenovoTagPrefs.Parameters.GetFragmentTolerance().GetToleranceUnits()).FirstOrDefault();
                }
                else
                {
                    IsConfigAvailable = false;
                }
            }
            catch (Exception ex)
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.LOG_GUI,
                                    PurifierApiEnvironment.IsLogExceptionStackTrace);
                PurifierGUISettings.PurifierApplication.ReportException(ex, ms_loggingmonitor.Source_e.LOG_GUI);
            }
        }

        /// <summary>
        /// Copies every edited value into the given preferences, or into Preferences when none is
        /// given, and does nothing when both are null. It does not clear the change flags.
        /// </summary>
        internal void ApplyChanges(DistillerData2 preferences = null)
        {
            DistillerData2 prefs = preferences ?? Preferences;
            if (prefs != null)
            {
                var denovoParameters = prefs.DenovoTagPrefs.Parameters;
                // Fixed modifications go first and variable ones second, matching how
                // IsDenovoOrTagChanged pairs Mods with GetModsStr(false) and ITMods with
                // GetModsStr(true).
                denovoParameters.SetModifications(Mods, ITMods);
                denovoParameters.ClrSuggestSeq = SuggestedColour.ToColorRef();
                denovoParameters.Enzyme = SelectedEnzyme;
                // Reverse of the integer mapping used in MsInitialise; the value throws if
                // DenovoEnzyme is null.
                denovoParameters.EnzymeType = (ms_denovo_params.EnzymeType_e)(DenovoEnzyme.Item1);
                denovoParameters.ErrorTolTag = ErrorTolerantTag;
                denovoParameters.Instrument = Instrument;
                denovoParameters.IsUseJCode = IncludeJ;
                denovoParameters.IsUseOCode = IncludeO;
                denovoParameters.IsUseUCode = IncludeU;
                // Itol and SetITolU take the fragment tolerance, and Tol and SetTolU take the
                // peptide tolerance. Units are passed as their display strings (Item2), whereas
                // the comparisons use the enum (Item1).
                denovoParameters.Itol = FragmentTolerance;
                denovoParameters.SetITolU(FragmentToleranceUnits.Item2);
                denovoParameters.MaxDenovoSolutions = MaxSolutions;
                denovoParameters.MissOnePeak = AllowOneMissed;
                denovoParameters.PFA = PFA;
                denovoParameters.ShowComplement = ShowComplementary;
                denovoParameters.Tol = PeptideTolerance;
                denovoParameters.SetTolU(PeptideToleranceUnits.Item2);
            }
        }
        /// <summary>
        /// Reports changes only for the kinds whose flag is set, and only when a value really
        /// differs from the document's DistillerData parameters. An edit that was later undone
        /// therefore reports false.
        /// </summary>
        internal void IsDenovoOrTagChanged(GUIProjectDocument document, out bool denovoChanged, out bool tagChanged)
        {
            denovoChanged = false;
            tagChanged = false;

            var p = document.ProjectManager.DistillerData.DenovoTagPrefs.Parameters;
            if (denovoChanged_)
            {
                // Each differing setting adds 1. Only whether the total is above zero matters; for
                // example, a changed instrument and a changed PFA give 2 and report true.
                int change = 0;
                change += (p.MaxDenovoSolutions != MaxSolutions) ? 1 : 0;
                change += (p.Instrument != Instrument) ? 1 : 0;
                change += (p.Enzyme != SelectedEnzyme) ? 1 : 0;
                change += (p.PFA != PFA) ? 1 : 0;
                // Compares the enum as an integer with the option number, so options 1 to 3 line
                // up with EnzymeType_e values 1 to 3.
                change += ((int)p.EnzymeType != DenovoEnzyme.Item1) ? 1 : 0;
                change += (p.IsUseJCode != IncludeJ) ? 1 : 0;
                change += (p.IsUseOCode != IncludeO) ? 1 : 0;
                change += (p.IsUseUCode != IncludeU) ? 1 : 0;
                change += (p.GetPeptideTolerance().Value != PeptideTolerance) ? 1 : 0;
                change += (p.GetPeptideTolerance().GetToleranceUnits() != PeptideToleranceUnits.Item1) ? 1 : 0;
                change += (p.GetFragmentTolerance().Value != FragmentTolerance) ? 1 : 0;
                change += (p.GetFragmentTolerance().GetToleranceUnits() != FragmentToleranceUnits.Item1) ? 1 : 0;
                // Sorts the panel's own list in place, without a notification, before joining with
                // ",". For example, Mods ["b","a"] becomes "a,b", and the test is plain string
                // equality with GetModsStr(false), so order and separator must match exactly.
                Mods.Sort();
                change += (Mods.ToDelimitedString(",") != p.GetModsStr(false)) ? 1 : 0;
                ITMods.Sort();
                change += (ITMods.ToDelimitedString(",") != p.GetModsStr(true)) ? 1 : 0;
                denovoChanged = (change > 0);
            }
            if (tagChanged_)
            {
                // A subset of the de novo check: residue codes, tolerances and modifications.
                // Enzyme, instrument, PFA and solution count do not affect tags.
                int change = 0;
                change += (p.IsUseJCode != IncludeJ) ? 1 : 0;
                change += (p.IsUseOCode != IncludeO) ? 1 : 0;
                change += (p.IsUseUCode != IncludeU) ? 1 : 0;
                change += (p.GetPeptideTolerance().Value != PeptideTolerance) ? 1 : 0;
                change += (p.GetPeptideTolerance().GetToleranceUnits() != PeptideToleranceUnits.Item1) ? 1 : 0;
                change += (p.GetFragmentTolerance().Value != FragmentTolerance) ? 1 : 0;
                change += (p.GetFragmentTolerance().GetToleranceUnits() != FragmentToleranceUnits.Item1) ? 1 : 0;
                Mods.Sort();
                change += (Mods.ToDelimitedString(",") != p.GetModsStr(false)) ? 1 : 0;
                ITMods.Sort();
                change += (ITMods.ToDelimitedString(",") != p.GetModsStr(true)) ? 1 : 0;
                tagChanged = (change > 0);
            }
        }
        /// <summary>
        /// Acts on the stored flags without comparing values. De novo searches are only marked for
        /// deletion and then removed or redrawn by RefreshDenovoSolutions, while sequence tags are
        /// deleted directly.
        /// </summary>
        internal void HandleChanges(GUIProjectDocument document)
        {
            if (denovoChanged_ && document.HasDenovoSolutions)
            {
                // Every search in the project is marked, not just the ones that the changed
                // settings would affect.
                foreach (quasanix.purifier_api.denovo.DeNovoSearch denovoSearch in document.ProjectManager.DenovoSearches)
                {
                    denovoSearch.IsDelete = true;
                }
                document.RefreshDenovoSolutions();
            }
            if (tagChanged_ && document.HasSequenceTags)
            {
                document.DeleteSequenceTags();
            }
        }
        /// <summary>
        /// Sorts property names into the two change kinds. Names not listed, such as
        /// AllowOneMissed, ShowComplementary, ErrorTolerantTag and SuggestedColour, set neither
        /// flag.
        /// </summary>
        void tagDenovoPrefsPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Once both flags are true nothing more can change, because the flags are only ever
            // set to true.
            if (denovoChanged_ && tagChanged_) { return; }
            switch (e.PropertyName)
            {
                case "MaxSolutions":
                case "Instrument":
                case "SelectedEnzyme":
                case "PFA":
                case "DenovoEnzyme":
                    denovoChanged_ = true;
                    break;
                // Residue codes, tolerances and modifications affect both kinds of result, so they
                // set both flags.
                case "IncludeJ":
                case "IncludeO":
                case "IncludeU":
                case "PeptideTolerance":
                case "PeptideToleranceUnits":
                case "FragmentTolerance":
                case "FragmentToleranceUnits":
                case "ModificationsString":
                    denovoChanged_ = true;
                    tagChanged_ = true;
                    break;
            }
        }
        /// <summary>
        /// Fixed modifications are written as plain text and variable ones as an italic Run.
        /// modsTT_ holds the same text without formatting.
        /// </summary>
        private void updateModsText()
        {
            tbSelectedMods_.Inlines.Clear();
            if (fixedMods_ != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string s in fixedMods_)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("; ");
                    }
                    sb.Append(s);
                }
                modsTT_ = sb.ToString();
                tbSelectedMods_.Inlines.Add(sb.ToString());
            }
            if (variableMods_ != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string s in variableMods_)
                {
                    // Starts with a separator whenever any fixed modification exists. For example,
                    // fixed [A, B] and variable [C] give "A; B" followed by "; C", which reads "A;
                    // B; C".
                    if ((fixedMods_ != null && fixedMods_.Count > 0) ||
                        sb.Length > 0)
                    {
                        sb.Append("; ");
                    }
                    sb.Append(s);
                }
                // Appends to the value set by the fixed block; that block only resets modsTT_ when
                // fixedMods_ is non-null.
                modsTT_ += sb.ToString();
                tbSelectedMods_.Inlines.Add(new Run(sb.ToString()) { FontStyle = FontStyles.Italic });
            }
        }

        /// <summary>
        /// Opens the modification picker with the current lists and the ICAT search option, and
        /// replaces both lists only when the dialog returns true.
        /// </summary>
        private void modSelect_Click(object sender, RoutedEventArgs e)
        {
            using (var wait = new WaitCursor())
            {
                SelectModificationsDlg dlg = new SelectModificationsDlg(mascotConfigFiles,
                    Mods, ITMods,
                    Preferences.DefaultMascotServer,
                    Preferences.MascotSearchPrefs.SearchOptions.ICAT,
                    false);
                // The wait cursor is paused while the modal dialog is open and restored when the
                // using block disposes it.
                wait.PauseWait();
                dlg.Owner = this.FindParent<Window>();
                var result = dlg.BusyShowDialog();
                if (result.HasValue && result.Value)
                {
                    // New lists are built from the chosen titles, so the setters always see a
                    // different reference and raise Mods, ITMods and ModificationsString.
                    Mods = new List<string>(dlg.CurrentFixedMods.Select(m => m.Title));
                    ITMods = new List<string>(dlg.CurrentVariableMods.Select(m => m.Title));
                }
            }
        }
    }
}
