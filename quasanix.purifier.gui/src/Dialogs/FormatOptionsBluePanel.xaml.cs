/*
 * Hosts the display-option controls for a search: each option is a bindable property that raises
 * PropertyChanged, so WPF bindings track the panel's state. SetDisplayOptions must run first; it
 * stores the given settings object as the baseline in settings_ and copies its values, plus facts
 * taken from an optional Search, into these properties. Without a Search the panel works in wizard
 * mode. After the user edits, CheckValidDisplayAnyErrorMessage checks the text boxes, AnyChanges
 * compares each property with the baseline and logs the differences, and GetUpdatedSettings copies
 * the baseline and writes back only the changed values. Protein grouping and scoring are linked:
 * family grouping forces MUDPIT scoring.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api.errors;
using quasanix.msparser;
using PurifierApiExtensionMethods;
using DECOY_STATS_COUNT_TYPE = quasanix.msparser.ms_mascotresults.DECOY_STATS_COUNT_TYPE;

namespace quasanix.purifier.gui.Dialogs
{
    public partial class FormatOptionsBluePanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Result of AnyChanges. LOAD_UNASSIGNED_ONLY is returned only when IsDisplayUnassigned is
        /// the sole difference, because any later difference overwrites it with CHANGES.
        /// </summary>
        public enum FormatOptionsChanges_e
        {
            NO_CHANGES = 0,
            LOAD_UNASSIGNED_ONLY,
            CHANGES
        }

        /// <summary>
        /// Options header
        /// </summary>
        public string MaxHitsHeader { get { return Purifier.IDH_MAX_HITS;} }
        public string LoadUnassignedHeader { get { return Purifier.IDS_DISPLAY_UNASSIGNED; } }
        public string ProteinGroupingHeader { get { return Purifier.IDH_PROTEIN_GROUPING; } }
        public string LoadETHeader { get { return Purifier.IDH_LOAD_ET_PEPTIDES; } }
        public string FamilyGroupingHeader { get { return Purifier.IDH_FAMILY_GROUPING; } }
        public string ShowSubSetsHeader { get { return Purifier.IDH_SHOW_SUBSETS; } }
        public string ShowSameSetsHeader { get { return Purifier.IDH_SHOW_SAMESETS; } }
        public string StandardGroupingHeader { get { return Purifier.IDH_STANDARD_GROUPING; } }
        public string StandardShowSubsetsHeader { get { return Purifier.IDH_SHOW_SUBSETS_PERCENT; } }
        public string RequireBoldRedHeader { get { return Purifier.IDH_REQUIRE_BOLD_RED; } }
        public string ProteinScoringHeader { get { return Purifier.IDH_PROTEIN_SCORING; } }
        /// <summary>
        /// These three headers are the enum member names as text, for example "STANDARD_SCORING",
        /// and not strings taken from Purifier.
        /// </summary>
        public string AutoHeader { get { return MascotSearchDisplaySettings.ProteinScoring_e.AUTO.ToString(); } }
        public string StandardHeader { get { return MascotSearchDisplaySettings.ProteinScoring_e.STANDARD_SCORING.ToString(); } }
        public string MudPITHeader { get { return MascotSearchDisplaySettings.ProteinScoring_e.MUDPIT_SCORING.ToString(); } }
        public string PeptideScoringHeader { get { return Purifier.IDH_PEPTIDE_SCORING; } }
        public string ScoreCutoffHeader { get { return Purifier.IDH_SCORE_CUTOFF; } }
        public string PercolatorHeader { get { return Purifier.IDH_SHOW_PERCOLATOR; } }
        public string None { get { return Purifier.IDS_NONE; } }
        public string All { get { return Purifier.IDS_ALL; } }

        public string SLReportOptionsHeader { get { return Purifier.IDH_REPORT_MODE; } }
        public string IntegratedHeader { get { return Purifier.IDS_INTEGRATED; } }
        public string OnlyFASTAHeader { get { return Purifier.IDS_ONLY_FASTA; } }
        public string OnlyLibraryHeader { get { return Purifier.IDS_ONLY_LIBRARY; } }

        /// <summary>
        /// Backing field for IsDisplayUnassigned; the constructor sets the property to true before
        /// any settings are loaded.
        /// </summary>
        bool displayUnassigned_;
        bool valid_;

        /// <summary>
        /// Holds the result of the most recent numericTextBox_LostFocus check. It starts true, so
        /// the panel counts as valid until a box loses focus holding non-numeric text.
        /// </summary>
        public bool IsValid
        {
            get { return valid_; }
            set
            {
                if (valid_ != value)
                {
                    valid_ = value;
                    raisePropertyChanged("IsValid");
                }
            }
        }

        bool isSLFASTA_;
        /// <summary>
        /// SetDisplayOptions only ever sets this to true: in wizard mode, or when the search has a
        /// spectral-library database and several database types. Nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool IsSLFASTA
        {
            get
            {
                return isSLFASTA_;
            }
            set
            {
                if (isSLFASTA_ != value)
                {
                    isSLFASTA_ = value;
                    raisePropertyChanged("IsSLFASTA");
                }
            }
        }

        public bool IsDisplayUnassigned
        {
            get { return displayUnassigned_; }
            set
            {
                if (displayUnassigned_ != value)
                {
                    displayUnassigned_ = value;
                    raisePropertyChanged("IsDisplayUnassigned");
                }
            }
        }

        bool loadErrorTol_;
        /// <summary>
        /// Mirrors the settings' IsDisplayErrorTolPeptides flag; AnyChanges and GetUpdatedSettings
        /// compare it against that flag.
        /// </summary>
        public bool IsLoadErrorTolerant
        {
            get { return loadErrorTol_; }
            set
            {
                if (loadErrorTol_ != value)
                {
                    loadErrorTol_ = value;
                    raisePropertyChanged("IsLoadErrorTolerant");
                }
            }
        }

        bool errTolSearch_;
        /// <summary>
        /// Set by SetDisplayOptions from Search.IsErrorTolerant(): a null answer gives false, and
        /// wizard mode (no Search) gives true.
        /// </summary>
        public bool IsErrorTolerantSearch
        {
            get { return errTolSearch_; }
            set
            {
                if (errTolSearch_ != value)
                {
                    errTolSearch_ = value;
                    raisePropertyChanged("IsErrorTolerantSearch");
                }
            }
        }

        bool familyShowSubsets_;
        public bool IsFamilyShowSubsets
        {
            get { return familyShowSubsets_; }
            set
            {
                if (familyShowSubsets_ != value)
                {
                    familyShowSubsets_ = value;
                    raisePropertyChanged("IsFamilyShowSubsets");
                }
            }
        }

        bool familyShowSamesets_;
        public bool IsFamilyShowSameSets
        {
            get { return familyShowSamesets_; }
            set
            {
                if (familyShowSamesets_ != value)
                {
                    familyShowSamesets_ = value;
                    raisePropertyChanged("IsFamilyShowSameSets");
                }
            }
        }

        bool familyGrouping_;
        /// <summary>
        /// Turning family grouping on forces ProteinScoring to MUDPIT_SCORING. The field is
        /// assigned first, so the ProteinScoring guard already sees family grouping. Turning it off
        /// leaves scoring as it is.
        /// </summary>
        public bool IsFamilyGrouping
        {
            get { return familyGrouping_; }
            set
            {
                if (familyGrouping_ != value)
                {
                    familyGrouping_ = value;
                    // block: FAMILY GROUPNG AND STANDARD SCORING
                    if (familyGrouping_ == true)
                        ProteinScoring = MascotSearchDisplaySettings.ProteinScoring_e.MUDPIT_SCORING;
                }

                // These four notifications are raised even when the value did not change. The
                // ProteinGrouping setter always assigns this property, and moving between
                // UNGROUPED and AUTO leaves IsFamilyGrouping false while the three derived flags
                // below still change.
                raisePropertyChanged("IsFamilyGrouping");
                raisePropertyChanged("IsStandardGrouping");
                raisePropertyChanged("IsFamilyGroupingOptionsEnabled");
                raisePropertyChanged("IsStandardGroupingOptionsEnabled");
            }
        }

        /// <summary>
        /// Derived from the grouping. FAMILY gives false, UNGROUPED gives true, and AUTO gives true
        /// through its second clause. IsFamilyGroupingOptionsEnabled is true for FAMILY or AUTO. No
        /// setter exists, so their notifications come only from the IsFamilyGrouping setter.
        /// </summary>
        public bool IsStandardGrouping { get { return (!IsFamilyGrouping || ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.AUTO); } }
        public bool IsFamilyGroupingOptionsEnabled { get { return (IsFamilyGrouping || ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.AUTO); } }
        public bool IsStandardGroupingOptionsEnabled { get { return (IsStandardGrouping || ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.AUTO); } }

        bool standardShowSameSets_;
        public bool IsStandardShowSameSets
        {
            get { return standardShowSameSets_; }
            set
            {
                if (standardShowSameSets_ != value)
                {
                    standardShowSameSets_ = value;
                    raisePropertyChanged("IsStandardShowSameSets");
                }
            }
        }

        bool requireBoldRed_;
        public bool IsRequireBoldRed
        {
            get { return requireBoldRed_; }
            set
            {
                if (requireBoldRed_ != value)
                {
                    requireBoldRed_ = value;
                    raisePropertyChanged("IsRequireBoldRed");
                }
            }
        }

        /// <summary>
        /// Backing field for ProteinScoring. It is written only through that property's setter, so
        /// the family-grouping rule always applies.
        /// </summary>
        MascotSearchDisplaySettings.ProteinScoring_e scoring_;
        /// <summary>
        /// One of three radio-button views of ProteinScoring. Assigning false is ignored, so
        /// unchecking a button never clears the selection. Only the newly checked button writes the
        /// enum, and the ProteinScoring setter then notifies all three views.
        /// </summary>
        public bool IsProteinScoringAuto
        {
            get { return ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.AUTO; }
            set
            {
                if (value)
                    ProteinScoring = MascotSearchDisplaySettings.ProteinScoring_e.AUTO;
            }
        }

        public bool IsProteinScoringStandard
        {
            get { return ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.STANDARD_SCORING; }
            set
            {
                if (value)
                    ProteinScoring = MascotSearchDisplaySettings.ProteinScoring_e.STANDARD_SCORING;
            }
        }

        public bool IsMudPITScoring
        {
            get { return (ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.MUDPIT_SCORING); }
            set
            {
                if (value)
                    ProteinScoring = MascotSearchDisplaySettings.ProteinScoring_e.MUDPIT_SCORING;
            }
        }

        /// <summary>
        /// Radio-button view of SLReportType. As with the scoring views, only true is acted on, and
        /// SLReportType raises the notifications for all three report-type views.
        /// </summary>
        public bool IsSLIntegratedReport
        {
            get
            {
                return SLReportType == MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED_REPORT;
            }
            set
            {
                if (value)
                {
                    SLReportType = MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED_REPORT;
                }
            }
        }
        public bool IsSLFASTAOnlyReport
        {
            get
            {
                return SLReportType == MascotSearchDisplaySettings.SpectralLibrary_e.FASTA_ONLY_REPORT;
            }
            set
            {
                if (value)
                {
                    SLReportType = MascotSearchDisplaySettings.SpectralLibrary_e.FASTA_ONLY_REPORT;
                }
            }
        }
        public bool IsSLOnlyReport
        {
            get
            {
                return SLReportType == MascotSearchDisplaySettings.SpectralLibrary_e.LIBRARY_ONLY_REPORT;
            }
            set
            {
                if (value)
                {
                    SLReportType = MascotSearchDisplaySettings.SpectralLibrary_e.LIBRARY_ONLY_REPORT;
                }
            }
        }

        bool ignoreIonsBelowEnabled_;
        /// <summary>
        /// SetDisplayOptions sets this false for a merged search and true otherwise.
        /// CheckValidDisplayAnyErrorMessage checks ignoreIonsBelowBox_ only while that box is
        /// enabled.
        /// </summary>
        public bool IsIgnoreIonsBelowEnabled {
            get {
                return ignoreIonsBelowEnabled_;
            }
            set
            {
                if (ignoreIonsBelowEnabled_ != value)
                {
                    ignoreIonsBelowEnabled_ = value;
                    raisePropertyChanged("IsIgnoreIonsBelowEnabled");
                }
            }
        }

        bool percolator_;
        /// <summary>
        /// Switching Percolator on also switches target FDR off, which puts the panel back on the
        /// significance threshold. IsTargetFDRAvailable is notified because its getter depends on
        /// this flag. Switching Percolator off does not restore target FDR.
        /// </summary>
        public bool IsUsePercolator
        {
            get { return percolator_; }
            set
            {
                if (percolator_ != value)
                {
                    percolator_ = value;

                    if (IsUsePercolator)
                    {
                        IsSetTargetFDR = false;
                    }

                    raisePropertyChanged("IsUsePercolator");
                    raisePropertyChanged("IsTargetFDRAvailable");
                }
            }
        }

        bool percolated_;
        /// <summary>
        /// Set in SetDisplayOptions: true when the search returns a percolator file path that is
        /// not blank, or in wizard mode.
        /// </summary>
        public bool IsPercolated
        {
            get { return percolated_; }
            set
            {
                if (percolated_ != value)
                {
                    percolated_ = value;
                    raisePropertyChanged("IsPercolated");
                }
            }
        }

        /// <summary>
        /// Has no field of its own; it is the inverse of IsSetTargetFDR, whose setter raises the
        /// notification for both properties.
        /// </summary>
        public bool IsUseSigThreshold
        {
            get { return !IsSetTargetFDR; }
            set { IsSetTargetFDR = !value; }
        }

        /// <summary>
        /// False by default, so a new panel uses the significance threshold until SetDisplayOptions
        /// decides otherwise.
        /// </summary>
        bool isSetTargetFDR_ = false;
        public bool IsSetTargetFDR
        {
            get { return isSetTargetFDR_; }
            set
            {
                if (isSetTargetFDR_ != value)
                {
                    isSetTargetFDR_ = value;
                    raisePropertyChanged("IsUseSigThreshold");
                    raisePropertyChanged("IsSetTargetFDR");
                }
            }
        }

        bool isTargetFDRAvailable_;
        /// <summary>
        /// The stored flag says whether decoy data allows target FDR. The getter also requires
        /// Percolator to be off, so enabling Percolator hides the option without changing the
        /// stored flag.
        /// </summary>
        public bool IsTargetFDRAvailable
        {
            get { return isTargetFDRAvailable_ && !IsUsePercolator; }
            set
            {
                if (isTargetFDRAvailable_ != value)
                {
                    isTargetFDRAvailable_ = value;
                    raisePropertyChanged("IsTargetFDRAvailable");
                }
            }
        }

        List<Tuple<DECOY_STATS_COUNT_TYPE, string>> fdrType_;
        /// <summary>
        /// Built on first access with two fixed entries: PSM at index 0 and SEQUENCES at index 1.
        /// FDRTypeIndex is a position in this list, and the constructor's index of 0 therefore
        /// means PSM.
        /// </summary>
        public List<Tuple<DECOY_STATS_COUNT_TYPE, string>> FDRTypeOptions
        {
            get
            {
                if (fdrType_ == null)
                {
                    fdrType_ = new List<Tuple<DECOY_STATS_COUNT_TYPE, string>>();
                    fdrType_.Add(new Tuple<DECOY_STATS_COUNT_TYPE, string>(DECOY_STATS_COUNT_TYPE.PSM, Purifier.IDS_PSMS));
                    fdrType_.Add(new Tuple<DECOY_STATS_COUNT_TYPE, string>(DECOY_STATS_COUNT_TYPE.SEQUENCES, Purifier.IDS_SEQUENCES));
                }

                return fdrType_;
            }
        }

        ObservableCollection<Tuple<double, string>> targetFDRPercentages_;
        /// <summary>
        /// Created empty on first access and refilled by SetDisplayOptions. Item1 is a percentage
        /// number, so 1.00 means 1%, and Item2 is the text shown in the list.
        /// </summary>
        public ObservableCollection<Tuple<double, string>> TargetFDRPercentages
        {
            get
            {
                if (targetFDRPercentages_ == null)
                {
                    targetFDRPercentages_ = new ObservableCollection<Tuple<double, string>>();
                }

                return targetFDRPercentages_;
            }
        }

        private int fdrTypeIndex_;
        /// <summary>
        /// Position in FDRTypeOptions. SetDisplayOptions changes it only when the stored TargetFDR
        /// type matches an entry.
        /// </summary>
        public int FDRTypeIndex
        {
            get
            {
                return fdrTypeIndex_;
            }
            set
            {
                if (fdrTypeIndex_ != value)
                {
                    fdrTypeIndex_ = value;
                    raisePropertyChanged("FDRTypeIndex");
                }
            }
        }

        private int fdrTargetIndex_;
        /// <summary>
        /// Position in TargetFDRPercentages, set by SetDisplayOptions after it refills the list: to
        /// the configured default, to 3 in the wizard, or to the entry matching the stored
        /// TargetFDR.
        /// </summary>
        public int FDRTargetIndex
        {
            get
            {
                return fdrTargetIndex_;
            }
            set
            {
                if (fdrTargetIndex_ != value)
                {
                    fdrTargetIndex_ = value;
                    raisePropertyChanged("FDRTargetIndex");
                }
            }
        }

        /// <summary>
        /// Looks up the entry at FDRTypeIndex, so the index must lie within the two-entry list or
        /// the List indexer throws.
        /// </summary>
        public DECOY_STATS_COUNT_TYPE FDRCountType
        {
            get
            {
                return FDRTypeOptions[FDRTypeIndex].Item1;
            }
        }

        /// <summary>
        /// Returns the percentage number at FDRTargetIndex, for example 1.0. GetUpdatedSettings
        /// divides it by 100, giving 0.01, when it builds a TargetFDR. The list must be filled, so
        /// this is valid only after SetDisplayOptions.
        /// </summary>
        public double TargetFDRPercentage
        {
            get
            {
                return TargetFDRPercentages[FDRTargetIndex].Item1;
            }
        }

        /// <summary>
        /// Filled by fillCombos with display-text and value pairs. Item2 is the value compared with
        /// ReportNumberHits.
        /// </summary>
        public ObservableCollection<Tuple<string, int>> MaxHitsOptions { get; private set; }
        int maxHitsIndex_;
        /// <summary>
        /// The constructor selects index 1, the "Auto"/0 entry. SetDisplayOptions moves it to the
        /// entry matching ReportNumberHits, or to index 0 when none matches.
        /// </summary>
        public int SelectedMaxHitsIndex
        {
            get
            {
                return maxHitsIndex_;
            }
            set
            {
                if (maxHitsIndex_ != value)
                {
                    maxHitsIndex_ = value;
                    raisePropertyChanged("SelectedMaxHitsIndex");
                }
            }
        }

        /// <summary>
        /// Starts with FAMILY and UNGROUPED only. SetDisplayOptions inserts AUTO at the front in
        /// wizard mode, and the Contains check keeps repeated calls from adding it twice.
        /// </summary>
        public ObservableCollection<MascotSearchDisplaySettings.ProteinGrouping_e> ProteinGroupingOptions { get; private set; }
        MascotSearchDisplaySettings.ProteinGrouping_e grouping_;
        /// <summary>
        /// Notifies first and then assigns IsFamilyGrouping. Choosing FAMILY therefore switches
        /// scoring to MUDPIT_SCORING; for example, STANDARD_SCORING becomes MUDPIT_SCORING as soon
        /// as FAMILY is selected.
        /// </summary>
        public MascotSearchDisplaySettings.ProteinGrouping_e ProteinGrouping
        {
            get
            {
                return grouping_;
            }
            set
            {
                if (grouping_ != value)
                {
                    grouping_ = value;
                    raisePropertyChanged("ProteinGrouping");
                    IsFamilyGrouping = (grouping_ == MascotSearchDisplaySettings.ProteinGrouping_e.FAMILY ? true : false);
                }
            }
        }

        /// <summary>
        /// While family grouping is on, any value other than MUDPIT_SCORING is swapped for
        /// MUDPIT_SCORING through a recursive call, and the requested value is dropped. Example:
        /// with AUTO stored and family grouping on, asking for STANDARD_SCORING stores
        /// MUDPIT_SCORING instead. If MUDPIT_SCORING is already stored, the recursive call does
        /// nothing.
        /// </summary>
        public MascotSearchDisplaySettings.ProteinScoring_e ProteinScoring
        {
            get
            {
                return scoring_;
            }
            set
            {
                if (scoring_ != value)
                {
                    // block: FAMILY GROUP WAS PICKED BUT STANDARD SELECTED
                    if (IsFamilyGrouping && value != MascotSearchDisplaySettings.ProteinScoring_e.MUDPIT_SCORING)
                    {
                        ProteinScoring = MascotSearchDisplaySettings.ProteinScoring_e.MUDPIT_SCORING;
                        return;
                    }
                    scoring_ = value;
                    raisePropertyChanged("ProteinScoring");
                    raisePropertyChanged("IsProteinScoringAuto");
                    raisePropertyChanged("IsProteinScoringStandard");
                    raisePropertyChanged("IsMudPITScoring");
                }
            }
        }

        MascotSearchDisplaySettings.SpectralLibrary_e libraryReportType_;
        /// <summary>
        /// Notifies its three radio-button views as well, because each view's getter compares
        /// against this value.
        /// </summary>
        public MascotSearchDisplaySettings.SpectralLibrary_e SLReportType
        {
            set
            {
                if (libraryReportType_ != value)
                {
                    libraryReportType_ = value;
                    raisePropertyChanged("SLReportType");
                    raisePropertyChanged("IsSLIntegratedReport");
                    raisePropertyChanged("IsSLFASTAOnlyReport");
                    raisePropertyChanged("IsSLOnlyReport");
                }
            }
            get
            {
                return libraryReportType_;
            }
        }

        double standardShowSubsets_;
        /// <summary>
        /// Held as a percentage for the text box, while the settings store a fraction.
        /// SetDisplayOptions multiplies by 100 (0.5 becomes 50), and AnyChanges and
        /// GetUpdatedSettings divide by 100.00 before comparing or storing.
        /// </summary>
        public double StandardShowSubsets
        {
            get { return standardShowSubsets_; }
            set
            {
                if (standardShowSubsets_ != value)
                {
                    standardShowSubsets_ = value;
                    raisePropertyChanged("StandardShowSubsets");
                }
            }
        }

        double sigThreshold_ = 0.0;
        /// <summary>
        /// CheckValidDisplayAnyErrorMessage accepts values from 1e-18 to 1, and only while the
        /// significance threshold is selected.
        /// </summary>
        public double SignificanceThreshold
        {
            get { return sigThreshold_; }
            set
            {
                if (sigThreshold_ != value)
                {
                    sigThreshold_ = value;
                    raisePropertyChanged("SignificanceThreshold");
                }
            }
        }

        double ignoreIonsBelow_ = 0.0;
        /// <summary>
        /// Copied from the settings in SetDisplayOptions. Its text box is checked for numeric text
        /// only while IsIgnoreIonsBelowEnabled is true.
        /// </summary>
        public double IgnoreIonsBelow
        {
            get { return ignoreIonsBelow_; }
            set
            {
                if (ignoreIonsBelow_ != value)
                {
                    ignoreIonsBelow_ = value;
                    raisePropertyChanged("IgnoreIonsBelow");
                }
            }
        }

        /// <summary>
        /// fillCombos runs before InitializeComponent, so the option collections already exist when
        /// the XAML content is created. It also sets FAMILY grouping, which brings scoring to
        /// MUDPIT_SCORING. A new panel therefore starts with family grouping, MUDPIT scoring,
        /// unassigned display on and the "Auto" max-hits entry.
        /// </summary>
        public FormatOptionsBluePanel()
        {
            valid_ = true;
            FDRTypeIndex = 0;
            fillCombos();
            InitializeComponent();
            IsDisplayUnassigned = true;
            SelectedMaxHitsIndex = 1;
        }

        MascotSearchDisplaySettings settings_;
        /// <summary>
        /// Loads the panel from settings and keeps them in settings_ as the baseline for AnyChanges
        /// and GetUpdatedSettings. When srch is given, it also supplies grouping, scoring, merge
        /// state, the percolator file, spectral-library data and target-FDR availability. When srch
        /// is null the panel works in wizard mode.
        /// </summary>
        internal void SetDisplayOptions(MascotSearchDisplaySettings settings, Search srch = null)
        {
            // Resets to the significance threshold before the target-FDR logic below may switch it
            // back on. This also clears any target-FDR choice left over from an earlier call.
            IsUseSigThreshold = true; // default
            settings_ = settings;

            // Finds the max-hits entry equal to ReportNumberHits. If none matches, for example 25,
            // the fallback further down selects index 0.
            bool foundIt = false;
            for (int i = 0; i < MaxHitsOptions.Count; i++)
            {
                if (MaxHitsOptions[i].Item2 == settings.ReportNumberHits)
                {
                    SelectedMaxHitsIndex = i;
                    foundIt = true;
                    break;
                }
            }

            IsDisplayUnassigned = settings.IsLoadUnassigned;
            IsLoadErrorTolerant = settings.IsDisplayErrorTolPeptides;

            // An error-tolerance answer of null from the search counts as false. Without a search
            // the option is treated as available.
            if(srch != null)
            {
                bool? errTolSearch = srch.IsErrorTolerant();
                if (errTolSearch != null)
                    IsErrorTolerantSearch = errTolSearch.Value;
                else
                    IsErrorTolerantSearch = false;
            }
            else
                IsErrorTolerantSearch = true;

            IsFamilyShowSubsets = settings.IsFamilyShowSubsets;
            IsFamilyShowSameSets = settings.IsFamilyShowSamesets;
            // Converts the stored fraction to a percentage for display: 0.25 becomes 25.
            StandardShowSubsets = settings.ShowSubsets * 100;
            IsStandardShowSameSets = settings.IsShowSamesets;

            IsRequireBoldRed = settings.IsRequireBoldRed;
            // Grouping is assigned before scoring so the family rule in the ProteinScoring setter
            // uses the new grouping. If scoring came first, a FAMILY grouping left from an earlier
            // state could force MUDPIT onto a search that is ungrouped.
            if (srch == null)
            {
                ProteinGrouping = settings.ProteinGrouping;
                ProteinScoring = settings.ProteinScoring;
            }
            else
            {
                ProteinGrouping = srch.SearchDisplaySettings.ProteinGrouping;
                ProteinScoring = srch.SearchDisplaySettings.ProteinScoring;
            }

            SignificanceThreshold = settings.SignificanceThreshold;
            // A merged search disables the ignore-ions field; the value is still copied from the
            // settings.
            IsIgnoreIonsBelowEnabled = srch == null ? true : !srch.IsMergedSearch();
            IgnoreIonsBelow = settings.IgnoreIonsBelow;
            if (srch != null)
            {
                IsPercolated = !srch.GetPercolatorFile().IsNullOrWhiteSpace();
            }
            else
            {
                IsPercolated = true;
            }

            // For a merged search IsUsePercolator is not touched and keeps whatever value it had
            // before.
            if (srch == null)
            {
                IsUsePercolator = settings.IsPercolator;
            }
            else if (!srch.IsMergedSearch())
            {
                IsUsePercolator = settings.IsPercolator;
            }

            // Applied here, after all other loading, when the max-hits loop above found no match.
            if (!foundIt)
                SelectedMaxHitsIndex = 0;

            // Marks a spectral-library search as having a FASTA side as well, but only when it has
            // more than one database type. In wizard mode it is always set.
            if (srch != null)
            {
                bool? panelsAvailableToGarble = false;
                if (srch.HasSLDatabase == true)
                {
                    panelsAvailableToGarble = srch.HasMultipleDatabaseTypes;
                    if (panelsAvailableToGarble == true)
                    {
                        IsSLFASTA = true;
                    }
                }
            }
            else
            {
                IsSLFASTA = true;
            }

            // A null SpectralLibraryMatchOptions leaves SLReportType as it was.
            if (settings.SpectralLibraryMatchOptions != null)
            {
                SLReportType = (MascotSearchDisplaySettings.SpectralLibrary_e)settings.SpectralLibraryMatchOptions;
            }

            // With an open result file, target FDR needs both a FASTA peptide summary and a DECOY
            // search parameter of 1. In this branch IsSetTargetFDR stays false from the default
            // set at the top.
            if(srch != null)
            {
                if(srch.Mascotresfile != null)
                {
                    IsTargetFDRAvailable = srch.AnyPeptideSummaryFASTA == true && srch.SearchParams.getDECOY() == 1;
                }
                else
                {
                    // Without an open result file, the first extracted result file that exists is
                    // scanned line by line. Scanning stops at a line starting with "_", at a
                    // SEARCH line ending in PMF (no grid info), or at a DECOY line, where only the
                    // exact text "DECOY=1" makes target FDR available.
                    var filePaths = srch.ExtractedResultFilePaths;
                    if(filePaths != null && filePaths.Count > 0)
                    {
                        bool gridInfoExists = true;
                        bool isTargetAvailable = false;

                        foreach(var file in filePaths)
                        {
                            if(Alphaleonis.Win32.Filesystem.File.Exists(file))
                            {
                                foreach (var line in Alphaleonis.Win32.Filesystem.File.ReadLines(file))
                                {
                                    if(line.StartsWith("_"))
                                    {
                                        break;
                                    }

                                    if(line.StartsWith("SEARCH") && line.EndsWith("PMF"))
                                    {
                                        gridInfoExists = false;
                                        break;
                                    }

                                    if(line.StartsWith("DECOY"))
                                    {
                                        isTargetAvailable = line.Equals("DECOY=1");
                                        break;
                                    }
                                }
                                // Only the first file that exists is scanned; later paths are
                                // ignored. If no path exists, isTargetAvailable stays false and
                                // target FDR is unavailable. With a null or empty path list,
                                // IsTargetFDRAvailable keeps its previous value.
                                break;
                            }
                        }

                        IsTargetFDRAvailable = gridInfoExists & isTargetAvailable;                        
                        
                        // Target FDR is preselected only when the stored TargetFDR has no
                        // CalculatedPValue.
                        if(settings.TargetFDR != null)
                        {
                            if(settings.TargetFDR.CalculatedPValue == null)
                            {
                                IsSetTargetFDR = true;
                            }
                        }
                    }                    
                }
            }
            else
            {
                // The wizard always offers target FDR, and selects it if the settings carry any
                // TargetFDR and Percolator is off.
                IsTargetFDRAvailable = true;
                if(settings.TargetFDR != null && !IsUsePercolator)
                {
                    IsSetTargetFDR = true;
                }
            }

            // The getter call creates the list if needed, which is why the Add calls below can use
            // the field directly.
            TargetFDRPercentages.Clear();

            if (srch != null)
            {
                // Fills the list from the configured target-FDR percentages. If several entries
                // are marked default, the last one wins. If none is, FDRTargetIndex keeps its
                // previous value.
                for (int i = 0, N = srch.ProjectManager.MascotConfigFiles.DatFile.getMascotOptions().getNumberOfTargetFDRPercentages(); i < N; i++)
                {
                    double fdrTarget = srch.ProjectManager.MascotConfigFiles.DatFile.getMascotOptions().getTargetFDRPercentage(i);
                    targetFDRPercentages_.Add(new Tuple<double, string>(fdrTarget, string.Format("{0}%", fdrTarget)));

                    if (srch.ProjectManager.MascotConfigFiles.DatFile.getMascotOptions().isDefaultTargetFDRPercentage(i))
                    {
                        FDRTargetIndex = i;
                    }
                }
            }
            else
            {
                // Fixed wizard choices in percent. Index 3 selects the 1.00 entry, shown as "1%".
                targetFDRPercentages_.Add(new Tuple<double, string>(0.10, "0.1%"));
                targetFDRPercentages_.Add(new Tuple<double, string>(0.20, "0.2%"));
                targetFDRPercentages_.Add(new Tuple<double, string>(0.50, "0.5%"));
                targetFDRPercentages_.Add(new Tuple<double, string>(1.00, "1%"));
                targetFDRPercentages_.Add(new Tuple<double, string>(5.00, "5%"));

                FDRTargetIndex = 3;
            }

            // Selects the type and percentage stored in the settings. Matching uses exact
            // equality, and where nothing matches, the indexes chosen above stay in place.
            if (settings.TargetFDR != null)
            {
                Tuple<DECOY_STATS_COUNT_TYPE, string> fdrType =
                        (from Tuple<DECOY_STATS_COUNT_TYPE, string> fdr in FDRTypeOptions
                         where fdr.Item1 == settings.TargetFDR.FDRType
                         select fdr).FirstOrDefault();

                if (fdrType != null)
                {
                    FDRTypeIndex = FDRTypeOptions.IndexOf(fdrType);
                }

                Tuple<double, string> fdrTarget =
                        (from Tuple<double, string> fdr in TargetFDRPercentages
                         where fdr.Item1 == settings.TargetFDR.FDRTarget
                         select fdr).FirstOrDefault();

                if (fdrTarget != null)
                {
                    FDRTargetIndex = TargetFDRPercentages.IndexOf(fdrTarget);
                }
            }

            // AUTO becomes selectable only here, at the front of the list. Grouping and scoring
            // are then assigned again from the settings after AUTO is in the list, so scoring is
            // set last, against the final grouping.
            if (srch == null)
            { // WIZARD
                if (!ProteinGroupingOptions.Contains(MascotSearchDisplaySettings.ProteinGrouping_e.AUTO))
                    ProteinGroupingOptions.Insert(0, MascotSearchDisplaySettings.ProteinGrouping_e.AUTO);
                ProteinGrouping = settings.ProteinGrouping;
                ProteinScoring = settings.ProteinScoring;
            }
        }

        /// <summary>
        /// Checks inputs in order and stops at the first failure, focusing the offending box and
        /// showing a warning. Example: a threshold of 0 or 1.5 fails the range check, while 1e-18
        /// and 1 pass. The range check reads the bound property, and the numeric check reads the
        /// raw box text.
        /// </summary>
        internal bool CheckValidDisplayAnyErrorMessage()
        {
            if (IsUseSigThreshold == true)
            {
                if ((SignificanceThreshold < 0.000000000000000001) || (SignificanceThreshold > 1))
                {
                    sigThresholdBox_.Focus();
                    GUIUtils.DisplayWarningMessage(string.Format(ErrorMessagesGUI.ERR_INVALID_VALUE_RANGE, "1e-18", 1), true);
                    return false;
                }

                if (sigThresholdBox_.Text.IsNullOrWhiteSpace() || !sigThresholdBox_.Text.IsNumeric())
                {
                    sigThresholdBox_.Focus();
                    GUIUtils.DisplayWarningMessage(ErrorMessagesGUI.ERR_INVALID_NUMERIC_VALUE, true);
                    return false;
                }
            }

            // The ignore-ions box is checked only while it is enabled, so a merged search skips
            // this check.
            if(ignoreIonsBelowBox_.IsEnabled == true
                && (ignoreIonsBelowBox_.Text.IsNullOrWhiteSpace() || !ignoreIonsBelowBox_.Text.IsNumeric()))
            {
                ignoreIonsBelowBox_.Focus();
                GUIUtils.DisplayWarningMessage(ErrorMessagesGUI.ERR_INVALID_NUMERIC_VALUE, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Once set, it stays set and suppresses change logging on every later AnyChanges call,
        /// including the one made inside GetUpdatedSettings.
        /// </summary>
        bool suppressLogging_ = false;
        /// <summary>
        /// Compares each panel value with settings_ and logs every difference unless logging is
        /// suppressed. It needs SetDisplayOptions to have run, since it reads settings_ and
        /// MaxHitsOptions at SelectedMaxHitsIndex.
        /// </summary>
        internal FormatOptionsChanges_e AnyChanges()
        {
            FormatOptionsChanges_e anyChanges = FormatOptionsChanges_e.NO_CHANGES;

            if (IsDisplayUnassigned != settings_.IsLoadUnassigned)
            {
                if(suppressLogging_ == false)
                {
                    ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "IsDisplayUnassigned",
                        settings_.IsLoadUnassigned, IsDisplayUnassigned);
                }

                anyChanges = FormatOptionsChanges_e.LOAD_UNASSIGNED_ONLY;
            }

            if (MaxHitsOptions[SelectedMaxHitsIndex].Item2 != settings_.ReportNumberHits)
            {
                if (suppressLogging_ == false)
                {
                    ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "MaxHits",
                        settings_.ReportNumberHits, MaxHitsOptions[SelectedMaxHitsIndex].Item2);
                }
                
                anyChanges = FormatOptionsChanges_e.CHANGES;
            }

            if (ProteinGrouping != settings_.ProteinGrouping)
            {

                if (suppressLogging_ == false)
                {
                    ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI,
                        "ProteinGrouping", settings_.ProteinGrouping, ProteinGrouping);
                }

                anyChanges = FormatOptionsChanges_e.CHANGES;
            }

            if (IsLoadErrorTolerant != settings_.IsDisplayErrorTolPeptides)
            {
                if (suppressLogging_ == false)
                {
                    ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "IsLoadErrorTolerant",
                        settings_.IsDisplayErrorTolPeptides, IsLoadErrorTolerant);
                }

                anyChanges = FormatOptionsChanges_e.CHANGES;
            }

            // The family subset and same-set options are compared only while FAMILY or AUTO
            // grouping is chosen, so edits to them under UNGROUPED are not counted.
            if (ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.FAMILY
                || ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.AUTO)
            {
                if (IsFamilyShowSameSets != settings_.IsFamilyShowSamesets)
                {
                    if (suppressLogging_ == false)
                    {
                        ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "IsFamilyShowSameSets",
                            settings_.IsFamilyShowSamesets, IsFamilyShowSameSets);
                    }

                    anyChanges = FormatOptionsChanges_e.CHANGES;
                }

                if (IsFamilyShowSubsets != settings_.IsFamilyShowSubsets)
                {
                    if (suppressLogging_ == false)
                    {
                        ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "IsFamilyShowSubsets",
                            settings_.IsFamilyShowSubsets, IsFamilyShowSubsets);
                    }

                    anyChanges = FormatOptionsChanges_e.CHANGES;
                }
            }

            // The standard-grouping options, including the bold-red requirement, are compared only
            // for UNGROUPED or AUTO grouping. The percentage is turned back into a fraction first:
            // 50 is compared with 0.5.
            if (ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.UNGROUPED
                || ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.AUTO)
            {
                if ((StandardShowSubsets / 100.00) != settings_.ShowSubsets)
                {
                    if (suppressLogging_ == false)
                    {
                        ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "ShowSubsets",
                            settings_.ShowSubsets, StandardShowSubsets);
                    }

                    anyChanges = FormatOptionsChanges_e.CHANGES;
                }

                if (IsStandardShowSameSets != settings_.IsShowSamesets)
                {
                    if (suppressLogging_ == false)
                    {
                        ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "ShowSamesets",
                            settings_.IsShowSamesets, IsStandardShowSameSets);
                    }

                    anyChanges = FormatOptionsChanges_e.CHANGES;
                }

                if (IsRequireBoldRed != settings_.IsRequireBoldRed)
                {
                    if (suppressLogging_ == false)
                    {
                        ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "IsRequireBoldRed",
                            settings_.IsRequireBoldRed, IsRequireBoldRed);
                    }

                    anyChanges = FormatOptionsChanges_e.CHANGES;
                }
            }

            // One case is not counted as a change: stored scoring AUTO, panel scoring
            // MUDPIT_SCORING and FAMILY grouping. That value comes from the family rule forcing
            // MUDPIT scoring, not from a user choice.
            if (ProteinScoring != settings_.ProteinScoring)
            {
                // handle protein grouping family altering protein scoring
                if (settings_.ProteinScoring != MascotSearchDisplaySettings.ProteinScoring_e.AUTO
                    || ProteinScoring != MascotSearchDisplaySettings.ProteinScoring_e.MUDPIT_SCORING
                    || ProteinGrouping != MascotSearchDisplaySettings.ProteinGrouping_e.FAMILY)
                {
                    if (suppressLogging_ == false)
                    {
                        ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "ProteinScoring",
                            settings_.ProteinScoring, ProteinScoring);
                    }

                    anyChanges = FormatOptionsChanges_e.CHANGES;
                }
            }

            if (SignificanceThreshold != settings_.SignificanceThreshold)
            {
                if (suppressLogging_ == false)
                {
                    ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "SignificanceThreshold",
                        settings_.SignificanceThreshold, SignificanceThreshold);
                }

                anyChanges = FormatOptionsChanges_e.CHANGES;
            }

            if (IgnoreIonsBelow != settings_.IgnoreIonsBelow)
            {
                if (suppressLogging_ == false)
                {
                    ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "IgnoreIonsBelow",
                        settings_.IgnoreIonsBelow, IgnoreIonsBelow);
                }

                anyChanges = FormatOptionsChanges_e.CHANGES;
            }

            if (IsUsePercolator != settings_.IsPercolator)
            {
                if (suppressLogging_ == false)
                {
                    ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "IsPercolator",
                        settings_.IsPercolator, IsUsePercolator);
                }

                anyChanges = FormatOptionsChanges_e.CHANGES;
            }

            // A nullable stored value that is null differs from any panel value. That case is
            // still ignored when the panel shows FASTA_ONLY_REPORT: baseline null with
            // FASTA_ONLY_REPORT is no change, while baseline null with INTEGRATED_REPORT is a
            // change.
            if (SLReportType != settings_.SpectralLibraryMatchOptions
                && (SLReportType != MascotSearchDisplaySettings.SpectralLibrary_e.FASTA_ONLY_REPORT
                    || settings_.SpectralLibraryMatchOptions != null))
            {
                if (suppressLogging_ == false)
                {
                    ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "SLReportType",
                        settings_.SpectralLibraryMatchOptions, SLReportType);
                }

                anyChanges = FormatOptionsChanges_e.CHANGES;
            }

            // Whenever target FDR is selected it counts as a change, even if the stored TargetFDR
            // already holds the same values, so GetUpdatedSettings always writes a fresh
            // TargetFDR.
            if (IsSetTargetFDR)
            {
                if (suppressLogging_ == false)
                {
                    ErrorCodes_e.DSTILL_FORMATOPTIONS_DISPLAY_CHANGED.LogMessage(ms_loggingmonitor.Source_e.GUI, "IsSetTargetFDR",
                        settings_.TargetFDR, TargetFDRPercentage);
                }

                anyChanges = FormatOptionsChanges_e.CHANGES;
            }

            // Logging is turned off for later calls only when DEBUG level is set for the
            // PERFORMANCE source; the current call has already logged.
            if (PurifierGUISettings.PurifierApplication.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.DEBUG,
                ms_loggingmonitor.Source_e.PERFORMANCE))
            {
                suppressLogging_ = true;
            }

            return anyChanges;
        }

        /// <summary>
        /// Works on a copy of the baseline made by the MascotSearchDisplaySettings constructor and
        /// writes only values that differ, using the same grouping-based rules as AnyChanges. It
        /// calls AnyChanges itself, which may log the differences a second time.
        /// </summary>
        internal MascotSearchDisplaySettings GetUpdatedSettings()
        {
            MascotSearchDisplaySettings updatedSettings = new MascotSearchDisplaySettings(settings_);
            FormatOptionsChanges_e anyChanges = AnyChanges();

            if (anyChanges == FormatOptionsChanges_e.CHANGES)
            {
                if (IsDisplayUnassigned != settings_.IsLoadUnassigned)
                {
                    updatedSettings.IsLoadUnassigned = IsDisplayUnassigned;
                }

                if (MaxHitsOptions[SelectedMaxHitsIndex].Item2 != settings_.ReportNumberHits)
                {
                    updatedSettings.ReportNumberHits = MaxHitsOptions[SelectedMaxHitsIndex].Item2;
                }

                if (ProteinGrouping != settings_.ProteinGrouping)
                {
                    updatedSettings.ProteinGrouping = ProteinGrouping;
                }

                if (IsLoadErrorTolerant != settings_.IsDisplayErrorTolPeptides)
                {
                    updatedSettings.IsDisplayErrorTolPeptides = IsLoadErrorTolerant;
                }

                if (ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.FAMILY
                    || ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.AUTO)
                {
                    if (IsFamilyShowSameSets != settings_.IsFamilyShowSamesets)
                    {
                        updatedSettings.IsFamilyShowSamesets = IsFamilyShowSameSets;
                    }

                    if (IsFamilyShowSubsets != settings_.IsFamilyShowSubsets)
                    {
                        updatedSettings.IsFamilyShowSubsets = IsFamilyShowSubsets;
                    }
                }

                if (ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.UNGROUPED
                    || ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.AUTO)
                {
                    if ((StandardShowSubsets / 100.00) != settings_.ShowSubsets)
                    {
                        updatedSettings.ShowSubsets = StandardShowSubsets / 100.00;
                    }

                    if (IsStandardShowSameSets != settings_.IsShowSamesets)
                    {
                        updatedSettings.IsShowSamesets = IsStandardShowSameSets;
                    }

                    if (IsRequireBoldRed != settings_.IsRequireBoldRed)
                    {
                        updatedSettings.IsRequireBoldRed = IsRequireBoldRed;
                    }
                }

                // Unlike AnyChanges, this copies the scoring whenever it differs. A forced MUDPIT
                // scoring is therefore written too if some other change made the result CHANGES.
                if (ProteinScoring != settings_.ProteinScoring)
                {
                    updatedSettings.ProteinScoring = ProteinScoring;
                }

                if (SignificanceThreshold != settings_.SignificanceThreshold)
                {
                    updatedSettings.SignificanceThreshold = SignificanceThreshold;
                }

                if (IgnoreIonsBelow != settings_.IgnoreIonsBelow)
                {
                    updatedSettings.IgnoreIonsBelow = IgnoreIonsBelow;
                }

                if (IsUsePercolator != settings_.IsPercolator)
                {
                    updatedSettings.IsPercolator = IsUsePercolator;
                }

                // The FASTA_ONLY_REPORT exception used in AnyChanges does not apply here. When
                // other changes exist and the stored value is null, the panel's report type is
                // written.
                if (SLReportType != settings_.SpectralLibraryMatchOptions)
                {
                    updatedSettings.SpectralLibraryMatchOptions = SLReportType;
                }

                // The percentage becomes a fraction, 1.0 giving 0.01. When target FDR is not
                // selected, updatedSettings keeps whatever TargetFDR the copy carries.
                if (IsSetTargetFDR)
                {
                    updatedSettings.TargetFDR = new TargetFDR(TargetFDRPercentage / 100.00, FDRCountType);
                }
            }
            else if(anyChanges == FormatOptionsChanges_e.LOAD_UNASSIGNED_ONLY)
            {
                updatedSettings.IsLoadUnassigned = IsDisplayUnassigned;
            }
            return updatedSettings;
        }

        /// <summary>
        /// Builds the option collections read by the constructor and SetDisplayOptions. Each
        /// max-hits entry pairs the displayed text with the value compared against
        /// ReportNumberHits. Setting FAMILY grouping here also forces MUDPIT scoring through the
        /// IsFamilyGrouping setter.
        /// </summary>
        private void fillCombos()
        {
            MaxHitsOptions = new ObservableCollection<Tuple<string, int>>();
            MaxHitsOptions.Add(new Tuple<string, int>("FILE", -1));
            MaxHitsOptions.Add(new Tuple<string, int>("Auto", 0));
            MaxHitsOptions.Add(new Tuple<string, int>("1", 1));
            MaxHitsOptions.Add(new Tuple<string, int>("5", 5));
            MaxHitsOptions.Add(new Tuple<string, int>("10", 10));
            MaxHitsOptions.Add(new Tuple<string, int>("20", 20));
            MaxHitsOptions.Add(new Tuple<string, int>("30", 30));
            MaxHitsOptions.Add(new Tuple<string, int>("40", 40));
            MaxHitsOptions.Add(new Tuple<string, int>("50", 50));

            ProteinGroupingOptions = new ObservableCollection<MascotSearchDisplaySettings.ProteinGrouping_e>();
            ProteinGroupingOptions.Add(MascotSearchDisplaySettings.ProteinGrouping_e.FAMILY);
            ProteinGroupingOptions.Add(MascotSearchDisplaySettings.ProteinGrouping_e.UNGROUPED);
            ProteinGrouping = MascotSearchDisplaySettings.ProteinGrouping_e.FAMILY;
        }

        /// <summary>
        /// Raises PropertyChanged for the given property name; nothing is raised while no handler
        /// is attached.
        /// </summary>
        private void raisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared LostFocus handler for numeric text boxes. IsValid follows the text of whichever
        /// box lost focus last, so a valid box can clear the flag that an earlier invalid box set.
        /// </summary>
        private void numericTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            string text = (sender as TextBox).Text;
            if (!text.IsNullOrWhiteSpace() && text.IsNumeric())
            {
                IsValid = true;
                return;
            }
            else
            {
                IsValid = false;
                return;
            }
        }
    }
}
