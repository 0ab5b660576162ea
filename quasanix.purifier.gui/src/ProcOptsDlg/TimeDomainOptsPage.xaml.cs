/*
 * A WPF property page that shows and edits the time-domain grouping and summing settings of a
 * processing-options object. Assigning ProcessingOptions takes its TimeDomain object, and a new
 * TimeDomain reference runs msInitialise, which loads the values into the text and flag properties
 * bound by the XAML and rebuilds the dissociation-type lists. ValidatePage copies the enabled text
 * boxes into those properties and tries them on a copy of the options, stopping at the first
 * failure with a warning and the control to focus. ApplyChanges then parses the same strings into
 * the live TimeDomain object, so it expects a successful ValidatePage first. Summing and the two
 * reporter-ion flags decide which controls are enabled, and MSMSPeakPickingPropertyChanged records
 * peak-picking state that ValidatePage checks.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using quasanix.purifier.gui.Utilities;

namespace quasanix.purifier.gui.ProcOptsDlg
{
    /// <summary>
    /// Interaction logic for TimeDomainOptsPage.xaml
    /// </summary>
    public partial class TimeDomainOptsPage : UserControl, IProcOptsPropertyPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Options object handed in by the dialog; ValidatePage copies it after casting to
        /// ProcessingOptions, and ApplyChanges writes through its TimeDomain.
        /// </summary>
        private mdroapi.IProcessingOptions procOpts_;
        /// <summary>
        /// Time-domain part of procOpts_ and the source msInitialise reads from.
        /// </summary>
        private mdroapi.TimeDomainOptions timeOpts_;

        /// <summary>
        /// Numeric settings are kept as text so a box can hold input that does not parse yet; they
        /// are parsed only in ValidatePage and ApplyChanges.
        /// </summary>
        string minPrecursorMass_;
        string maxPrecursorMass_;
        string precursorTol_;
        string maxIntermediateTime_;
        string maxIntermediateScanCount_;
        bool useIntermediateScanCount_;
        string minNoScans_;
        /// <summary>
        /// Current summing mode; its setter keeps the radio buttons and the enabled state of the
        /// dependent controls in step.
        /// </summary>
        mdroapi.mdroTimeDomainSumming_e summing_;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Header properties return localized resource strings for the XAML bindings; they never
        /// change, so no change notification is raised for them.
        /// </summary>
        public string GroupAssignmentHeader { get { return resources.ProcOptsProps.IDS_GROUP_ASSIGNMENT; } }
        public string MinPrecursorMrHeader { get { return resources.ProcOptsProps.IDS_MIN_PRECURSOR_MR; } }
        public string MaxPrecursorMassHeader { get { return resources.ProcOptsProps.IDS_MAX_PRECURSOR_MR; } }
        public string PrecursorTolHeader { get { return resources.ProcOptsProps.IDS_PRECURSOR_TOL; } }
        public string MaxIntermediateTimeHeader { get { return resources.ProcOptsProps.IDS_MAX_INTERMEDIATE_TIME; } }
        public string MaxIntermediateScanCountHeader { get { return resources.ProcOptsProps.IDS_MAX_INTERMEDIATE_SCAN_COUNT; } }
        public string UseScanCountHeader { get { return resources.ProcOptsProps.IDS_USE_SCAN_COUNT_IF_POSSIBLE; } }
        public string GroupFilteringHeader { get { return resources.ProcOptsProps.IDS_GROUP_FILTERING; } }
        public string MinNoScansHeader { get { return resources.ProcOptsProps.IDS_MIN_NO_SCANS; } }

        public string GroupCombinationHeader { get { return resources.ProcOptsProps.IDS_GROUP_COMBINATION; } }
        public string NoSummingHeader { get { return resources.ProcOptsProps.IDS_NO_SUMMING; } }
        public string SumIdenticalScanTypesHeader { get { return resources.ProcOptsProps.IDS_SUM_IDENTICAL_MS2; } }
        public string SumHeader { get { return resources.ProcOptsProps.IDS_SUM; } }
        public string AndHeader { get { return resources.ProcOptsProps.IDS_AND; } }
        public string MS2Header { get { return resources.ProcOptsProps.IDS_MS2SCANS; } }
        public string SumMSNScanHeader { get { return resources.ProcOptsProps.IDS_SUM_MSn; } }
        public string MoveReporterIonsHeader { get { return resources.ProcOptsProps.IDS_MOVE_REPORTER_IONS; } }
        public string From { get { return resources.ProcOptsProps.IDS_FROM; } }
        public string To { get { return resources.ProcOptsProps.IDS_TO; } }
        public string Scans { get { return resources.ProcOptsProps.IDS_SCANS; } }
        public string MoveReporterIonsFromMS3Header { get { return resources.ProcOptsProps.IDS_MOVE_REPORTER_IONS_FROM_MS3; } }

        /// <summary>
        /// Inserts the second summing type's label plus a space into the resource format, or an
        /// empty string when no second type is set or it is Any; for example, a second type of
        /// ("ETD", …) inserts "ETD ".
        /// </summary>
        public string NormaliseIntensitiesHeader
        {
            get
            {
                if(SummingSecondType == null || SummingSecondType.Item2 == mdroapi.mdroMSCVDissociationTypes_e.mdroAnyDissociationValue)
                {
                    return string.Format(resources.ProcOptsProps.IDS_NORMALISE_INTENSITIES, string.Empty);
                }
                else
                {
                    return string.Format(resources.ProcOptsProps.IDS_NORMALISE_INTENSITIES, (SummingSecondType.Item1 + " "));
                }
            }
        }
        /// <summary>
        /// These return the same resource strings as MS2Header and AndHeader.
        /// </summary>
        public string MS2Scans { get { return resources.ProcOptsProps.IDS_MS2SCANS; } }
        public string And { get { return resources.ProcOptsProps.IDS_AND; } }
        #region TimeDomainOptions Properties
        /// <summary>
        /// Each value setter follows one pattern: it assigns and notifies only when the value
        /// differs, and raisePropertyChanged takes the property name from CallerMemberName.
        /// </summary>
        public string MinPrecursorMass
        {
            get { return minPrecursorMass_; }
            set
            {
                if (minPrecursorMass_ != value)
                {
                    minPrecursorMass_ = value;
                    raisePropertyChanged();
                }
            }
        }
        public string MaxPrecursorMass
        {
            get { return maxPrecursorMass_; }
            set
            {
                if (maxPrecursorMass_ != value)
                {
                    maxPrecursorMass_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public string PrecursorTolerance
        {
            get { return precursorTol_; }
            set
            {
                if (precursorTol_ != value)
                {
                    precursorTol_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public string MaxIntermediateTime
        {
            get { return maxIntermediateTime_; }
            set
            {
                if (maxIntermediateTime_ != value)
                {
                    maxIntermediateTime_ = value;
                    raisePropertyChanged();
                }
            }
        }
        public string MaxIntermediateScanCount
        {
            get { return maxIntermediateScanCount_; }
            set
            {
                if (maxIntermediateScanCount_ != value)
                {
                    maxIntermediateScanCount_ = value;
                    raisePropertyChanged();
                }
            }
        }
       
        /// <summary>
        /// Besides notifying, the setter puts the new flag straight onto the enabled state of the
        /// max scan count label and box.
        /// </summary>
        public bool IsUseScanCount
        {
            get { return useIntermediateScanCount_; }
            set
            {
                if (useIntermediateScanCount_ != value)
                {
                    useIntermediateScanCount_ = value;
                    
                    // msInitialise sets this before Summing, so if Summing then changes,
                    // enableOrDisableAssignmentOptions evaluates these two controls again.
                    lbMaxIntermediateScanCount_.IsEnabled = IsUseScanCount;
                    tbMaxIntermediateScanCount_.IsEnabled = IsUseScanCount;
                        
                    raisePropertyChanged();
                }
            }
        }
        public string MinNoScans
        {
            get { return minNoScans_; }
            set
            {
                if (minNoScans_ != value)
                {
                    minNoScans_ = value;
                    raisePropertyChanged();
                }
            }
        }

        #endregion TimeDomainOptions Properties
        #region IProcOptsPropertyPage
        /// <summary>
        /// On a new reference, the TimeDomain part is cast to the concrete type, and assigning it
        /// loads the page; assigning the same object again does not reload the page.
        /// </summary>
        public mdroapi.IProcessingOptions ProcessingOptions
        {
            get { return procOpts_; }
            set
            {
                if (procOpts_ != value)
                {
                    procOpts_ = value;
                    TimeDomainOptions = procOpts_.TimeDomain as mdroapi.TimeDomainOptions;
                }
            }
        }
        /// <summary>
        /// msInitialise runs only when the reference changes, so edits shown in the page are not
        /// overwritten by a repeated assignment.
        /// </summary>
        public mdroapi.TimeDomainOptions TimeDomainOptions
        {
            get { return timeOpts_; }
            set 
            {
                if (timeOpts_ != value)
                {
                    timeOpts_ = value;
                    msInitialise();
                }
            }
        }
        /// <summary>
        /// The equality guard also stops recursion: checking a radio button fires its Checked
        /// handler, which assigns Summing again with the same value.
        /// </summary>
        public mdroapi.mdroTimeDomainSumming_e Summing
        {
            get { return summing_; }
            set
            {
                if(summing_ != value)
                {
                    summing_ = value;
                    // Each known mode checks its radio button only if it is not already checked;
                    // an unknown value shows the No summing button, while summing_ keeps the
                    // unknown value.
                    switch (summing_)
                    {
                        case mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDifferentTypes:
                            if (rbSumDifferentTypes_.IsChecked != true) { rbSumDifferentTypes_.IsChecked = true; }
                            break;
                        case mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDisabled:
                            if (rbNoSumming_.IsChecked != true) { rbNoSumming_.IsChecked = true; }
                            break;
                        case mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingIdenticalTypes:
                            if (rbSumIdentical_.IsChecked != true) { rbSumIdentical_.IsChecked = true; }
                            break;
                        case mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingMSnIntoPrecursor:
                            if (rbSumMSN_.IsChecked != true) { rbSumMSN_.IsChecked = true; }
                            break;
                        default:
                            if (rbNoSumming_.IsChecked != true) { rbNoSumming_.IsChecked = true; }
                            break;
                    }

                    // Grouping options apply to every mode except Disabled; summing_ is already
                    // assigned here because both helpers read Summing.
                    enableOrDisableAssignmentOptions(Summing != mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDisabled);
                    enableOrDisableGroupCombination();

                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nullable so that the first load counts as a change even when the stored value is false
        /// (null != false), and the setter's enabling logic runs; reading null gives false.
        /// </summary>
        bool? moveReporterIons_;

        public bool IsMoveReporterIons
        {
            get 
            {
                if (!moveReporterIons_.HasValue)
                {
                    return false;
                }
                return moveReporterIons_.Value; 
            }
            set
            {
                if (moveReporterIons_ != value)
                {
                    moveReporterIons_ = value;
                    // Reporter controls are changed here only with summing disabled; in other
                    // modes enableOrDisableGroupCombination keeps them all disabled.
                    if(Summing == mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDisabled)
                    {
                        lbLabelFrom_.IsEnabled = IsMoveReporterIons; 
                        cbReporterIonsFrom_.IsEnabled = IsMoveReporterIons;
                        lbLabelTo_.IsEnabled = IsMoveReporterIons;
                        cbReporterIonsTo_.IsEnabled = IsMoveReporterIons;
                        lbLabelScan_.IsEnabled = IsMoveReporterIons;

                        // The two reporter options exclude each other: turning this one on clears
                        // and disables the MS3 option, and turning it off makes the MS3 option
                        // available again.
                        if (IsMoveReporterIons)
                        {
                            IsMoveReporterIonsFromMS3 = false;
                            cbMoverIonsFromMS3_.IsEnabled = false;
                        }
                        else
                        {
                            cbMoverIonsFromMS3_.IsEnabled = true;
                        }
                    }
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Selected source type. Tuple has no == overload, so the setter compares references, and
        /// values should come from MoveReporterIonsFromOptions.
        /// </summary>
        Tuple<string, mdroapi.mdroMSCVDissociationTypes_e> moveReporterIonsFrom_;

        public Tuple<string, mdroapi.mdroMSCVDissociationTypes_e> MoveReporterIonsFrom
        {
            get { return moveReporterIonsFrom_; }
            set
            {
                if (moveReporterIonsFrom_ != value)
                {
                    moveReporterIonsFrom_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Selected target type; ValidatePage rejects it when its dissociation type equals the
        /// source's.
        /// </summary>
        Tuple<string, mdroapi.mdroMSCVDissociationTypes_e> moveReporterIonsTo_;
        public Tuple<string, mdroapi.mdroMSCVDissociationTypes_e> MoveReporterIonsTo
        {
            get { return moveReporterIonsTo_; }
            set
            {
                if (moveReporterIonsTo_ != value)
                {
                    moveReporterIonsTo_ = value;
                    raisePropertyChanged();
                }
            }
        }
        /// <summary>
        /// Nullable for the same reason as moveReporterIons_: a stored false still runs the setter
        /// on first load.
        /// </summary>
        bool? moveReporterIonsFromMS3_;
        public bool IsMoveReporterIonsFromMS3
        {
            get
            {
                if (!moveReporterIonsFromMS3_.HasValue)
                {
                    return false;
                }

                return moveReporterIonsFromMS3_.Value;
            }
            set
            {
                if (moveReporterIonsFromMS3_ != value)
                {
                    moveReporterIonsFromMS3_ = value;

                    // Mirror of IsMoveReporterIons: with summing disabled, turning this on clears
                    // and disables the plain reporter option.
                    if (Summing == mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDisabled)
                    {
                        if (IsMoveReporterIonsFromMS3)
                        {
                            IsMoveReporterIons = false;
                            cbMoveReporterIons_.IsEnabled = false;
                        }
                        else
                        {
                            cbMoveReporterIons_.IsEnabled = true;
                        }
                    }
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Written to the options only when summing different types.
        /// </summary>
        bool normaliseIntensities_;

        public bool IsNormaliseIntensities
        {
            get { return normaliseIntensities_; }
            set
            {
                if (normaliseIntensities_ != value)
                {
                    normaliseIntensities_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// First of the two dissociation types summed in DifferentTypes mode, chosen from
        /// SummingFirstTypeOptions.
        /// </summary>
        Tuple<string, mdroapi.mdroMSCVDissociationTypes_e> summingFirstType_;
        public Tuple<string, mdroapi.mdroMSCVDissociationTypes_e> SummingFirstType
        {
            get { return summingFirstType_; }
            set
            {
                if (summingFirstType_ != value)
                {
                    summingFirstType_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Second summing type; it also notifies NormaliseIntensitiesHeader because that header's
        /// text is built from this value.
        /// </summary>
        Tuple<string, mdroapi.mdroMSCVDissociationTypes_e> summingSecondType_;
        public Tuple<string, mdroapi.mdroMSCVDissociationTypes_e> SummingSecondType
        {
            get { return summingSecondType_; }
            set
            {
                if (summingSecondType_ != value)
                {
                    // Both notifications are raised because two bound properties depend on this
                    // field.
                    summingSecondType_ = value;
                    raisePropertyChanged();
                    raisePropertyChanged("NormaliseIntensitiesHeader");
                }
            }
        }

        /// <summary>
        /// The option lists are refilled by populateScanTypeCombo in msInitialise; the reporter
        /// lists have no Any entry, while the summing lists end with Any.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>> MoveReporterIonsFromOptions { get; } =
            new System.Collections.ObjectModel.ObservableCollection<Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>>();
        
        public System.Collections.ObjectModel.ObservableCollection<Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>> MoveReporterIonsToOptions { get; } =
            new System.Collections.ObjectModel.ObservableCollection<Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>>();

        public System.Collections.ObjectModel.ObservableCollection<Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>> SummingFirstTypeOptions { get; } =
            new System.Collections.ObjectModel.ObservableCollection<Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>>();

        public System.Collections.ObjectModel.ObservableCollection<Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>> SummingSecondTypeOptions { get; } =
            new System.Collections.ObjectModel.ObservableCollection<Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>>();

        #endregion IProcOptsPropertyPage
        
        /// <summary>
        /// InitializeComponent creates the named controls that the setters change, so options may
        /// be assigned only after construction.
        /// </summary>
        public TimeDomainOptsPage()
        {
            InitializeComponent();
        }
        #region IProcOptsPropertyPage

        /// <summary>
        /// Works on a copy of the options so that values passed to the options object's setters do
        /// not reach the live object; the copy is then discarded. Only enabled boxes are checked,
        /// in page order, and each box's text is copied into its property first, which is the text
        /// ApplyChanges later parses. On the first failure it shows a warning, reports the control
        /// through errorElement and returns false.
        /// </summary>
        public bool ValidatePage(out UIElement errorElement)
        {
            errorElement = null;
            // Any exception from the copy's setters, such as SetPrecursorMassRange, is caught
            // below and reported like a parse error.
            mdroapi.IProcessingOptions2 tmpProcOpts = (procOpts_ as mdroapi.ProcessingOptions).Copy();
            //time Domain
            if (tbMinPrecursorMass_.IsEnabled)
            {
                try
                {
                    MinPrecursorMass = tbMinPrecursorMass_.Text;
                    MaxPrecursorMass = tbMaxPrecursorMass_.Text;
                    
                    // If the minimum fails, errorElement is still null and the catch points at the
                    // minimum box; if the maximum fails, it is set first, so the catch keeps the
                    // maximum box.
                    double dMin;
                    if(!double.TryParse(MinPrecursorMass, out dMin))
                    {
                        throw new Exception(string.Format(resources.ProcOptsProps.ERR_NOT_NUMERIC_VALUE, MinPrecursorMass));
                    }

                    double dMax;
                    if (!double.TryParse(MaxPrecursorMass, out dMax))
                    {
                        errorElement = tbMaxPrecursorMass_;
                        throw new Exception(string.Format(resources.ProcOptsProps.ERR_NOT_NUMERIC_VALUE, MaxPrecursorMass));
                    }
                    tmpProcOpts.TimeDomain.SetPrecursorMassRange(dMin, dMax);
                }
                catch (Exception ex)
                {
                    Utilities.GUIUtils.DisplayWarningMessage(ex.Message, true);
                    if (errorElement == null)
                    {
                        errorElement = tbMinPrecursorMass_;
                    }
                    return false;
                }
            }
            // Parsing uses double.TryParse with the current culture, the same culture ApplyChanges
            // uses with double.Parse.
            if(tbPrecursorTol_.IsEnabled)
            {
                try
                {
                    PrecursorTolerance = tbPrecursorTol_.Text;
                    double precursorTol;
                    if (!double.TryParse(PrecursorTolerance, out precursorTol))
                    {
                        throw new Exception(string.Format(resources.ProcOptsProps.ERR_NOT_NUMERIC_VALUE, PrecursorTolerance));
                    }
                    (tmpProcOpts.TimeDomain as mdroapi.ITimeDomainOptions3).PrecursorGroupingTolerance = precursorTol;
                }
                catch (Exception ex)
                {
                    Utilities.GUIUtils.DisplayWarningMessage(ex.Message, true);
                    if (errorElement == null)
                    {
                        errorElement = tbPrecursorTol_;
                    }
                    return false;
                }
            }
            if (tbMaxIntermediateTime_.IsEnabled)
            {
                try
                {
                    MaxIntermediateTime = tbMaxIntermediateTime_.Text;
                    double maxTime;
                    if (!double.TryParse(MaxIntermediateTime, out maxTime))
                    {
                        throw new Exception(string.Format(resources.ProcOptsProps.ERR_NOT_NUMERIC_VALUE, MaxIntermediateTime));
                    }
                    (tmpProcOpts.TimeDomain as mdroapi.ITimeDomainOptions3).MaxIntermediateTime = maxTime;
                }
                catch (Exception ex)
                {
                    Utilities.GUIUtils.DisplayWarningMessage(ex.Message, true);
                    if (errorElement == null)
                    {
                        errorElement = tbMaxIntermediateTime_;
                    }
                    return false;
                }
            }
            // Scan counts must be integers: "12.5" fails int.TryParse and gets the integer
            // message, not the numeric one.
            if(tbMaxIntermediateScanCount_.IsEnabled)
            {
                try
                {
                    MaxIntermediateScanCount = tbMaxIntermediateScanCount_.Text;
                    int scanCount;
                    if (!int.TryParse(MaxIntermediateScanCount, out scanCount))
                    {
                        throw new Exception(string.Format(resources.ProcOptsProps.ERR_NOT_VALID_INTEGER, MaxIntermediateScanCount));
                    }
                    (tmpProcOpts.TimeDomain as mdroapi.ITimeDomainOptions3).MaxIntermediateScans = scanCount;
                }
                catch (Exception ex)
                {
                    Utilities.GUIUtils.DisplayWarningMessage(ex.Message, true);
                    if (errorElement == null)
                    {
                        errorElement = tbMaxIntermediateScanCount_;
                    }
                    return false;
                }
            }
            if(tbMinNumberOfScans_.IsEnabled)
            {
                try
                {
                    MinNoScans = tbMinNumberOfScans_.Text;
                    int count;
                    if (!int.TryParse(MinNoScans, out count))
                    {
                        throw new Exception(string.Format(resources.ProcOptsProps.ERR_NOT_VALID_INTEGER, MinNoScans));
                    }
                    (tmpProcOpts.TimeDomain as mdroapi.ITimeDomainOptions3).MinScansInGroup = count;
                }
                catch (Exception ex)
                {
                    Utilities.GUIUtils.DisplayWarningMessage(ex.Message, true);
                    if (errorElement == null)
                    {
                        errorElement = tbMinNumberOfScans_;
                    }
                    return false;
                }
            }
            
            // The page is disabled when the MS/MS fit method is a vendor one (see
            // MSMSPeakPickingPropertyChanged); those summing and reporter checks are then skipped.
            if(IsEnabled)
            {
                if (Summing == mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDisabled)
                {
                    if (IsMoveReporterIons || IsMoveReporterIonsFromMS3)
                    {
                        try
                        {
                            // A value never reported by the peak-picking page (null) counts as not
                            // enabled. The message names "MS" only when MS/MS is reported the same
                            // as MS, and otherwise, including null, "MS/MS".
                            if (msmsSinglePeakPickingEnabled_ != true)
                            {
                                throw new Exception(string.Format(resources.ProcOptsProps.ERR_SINGLE_PEAK_NOT_ENABLED, msmsSameAsMS_ == true ? "MS" : "MS/MS"));
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.GUIUtils.DisplayWarningMessage(ex.Message, true);
                            if (errorElement == null)
                            {
                                // Focus goes to whichever reporter checkbox is ticked; with both
                                // ticked it goes to the plain one.
                                errorElement = IsMoveReporterIons ? cbMoveReporterIons_ : cbMoverIonsFromMS3_;
                            }
                            return false;
                        }
                    }
                    if (IsMoveReporterIons)
                    {
                        try
                        {
                            // Moving reporter ions into the same dissociation type they come from
                            // is rejected.
                            if (MoveReporterIonsFrom.Item2 == MoveReporterIonsTo.Item2)
                            {
                                throw new Exception(resources.ProcOptsProps.ERR_REPORTER_ION_SUMMING_SAME_TYPES);
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.GUIUtils.DisplayWarningMessage(ex.Message, true);
                            if (errorElement == null)
                            {
                                errorElement = cbMoveReporterIons_;
                            }
                            return false;
                        }
                    }
                }
                else if (Summing == mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDifferentTypes)
                {
                    // Types are assigned to the copy before the checks so that exceptions from its
                    // setters are reported too. Rules: CID+CID fails as identical; Any+Any passes;
                    // Any+ETD fails because only one is Any; CID+ETD passes.
                    try
                    {
                        (tmpProcOpts.TimeDomain as mdroapi.ITimeDomainOptions3).SummingFirstDissType = SummingFirstType.Item2;
                        (tmpProcOpts.TimeDomain as mdroapi.ITimeDomainOptions3).SummingSecondDissType = SummingSecondType.Item2;

                        if (SummingFirstType.Item2 == SummingSecondType.Item2 && SummingFirstType.Item2 != mdroapi.mdroMSCVDissociationTypes_e.mdroAnyDissociationValue)
                        {
                            throw new Exception(resources.ProcOptsProps.ERR_SUMMING_IDENTICAL_TYPES);
                        }
                        if (SummingFirstType.Item2 == mdroapi.mdroMSCVDissociationTypes_e.mdroAnyDissociationValue || SummingSecondType.Item2 == mdroapi.mdroMSCVDissociationTypes_e.mdroAnyDissociationValue)
                        {
                            if (SummingFirstType.Item2 != SummingSecondType.Item2)
                            {
                                throw new Exception(resources.ProcOptsProps.ERR_SUMMING_ONE_ANY);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        GUIUtils.DisplayWarningMessage(ex.Message, true);
                        if (errorElement == null)
                        {
                            // All summing type errors point at the first type picker.
                            errorElement = cbSummingFirstType_;
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes to the live TimeDomain object with Parse and no checks, so a string that does not
        /// parse throws here; call it only after ValidatePage returns true. Each value is gated on
        /// its control being enabled, so disabled settings keep their stored values.
        /// </summary>
        public void ApplyChanges()
        {
            var tdOpts = ProcessingOptions.TimeDomain as mdroapi.TimeDomainOptions;
            if (tbMinPrecursorMass_.IsEnabled)
            {
                double dMin = double.Parse(MinPrecursorMass);
                double dMax = double.Parse(MaxPrecursorMass);
                tdOpts.SetPrecursorMassRange(dMin, dMax);
            }
            if(tbPrecursorTol_.IsEnabled)
            {
                tdOpts.PrecursorGroupingTolerance = double.Parse(PrecursorTolerance);
            }
            if (tbMaxIntermediateTime_.IsEnabled)
            {
                tdOpts.MaxIntermediateTime = double.Parse(MaxIntermediateTime);
            }
            if (tbMaxIntermediateScanCount_.IsEnabled)
            {
                tdOpts.MaxIntermediateScans = int.Parse(MaxIntermediateScanCount);
            }
            // The checkbox is enabled only when summing is not disabled (see
            // enableOrDisableAssignmentOptions).
            if(cbUseScanCount_.IsEnabled)
            {
                tdOpts.UseIntermediateScanCount = IsUseScanCount;
            }
            if (tbMinNumberOfScans_.IsEnabled)
            {
                tdOpts.MinScansInGroup = int.Parse(MinNoScans);
            }

            // The summing mode and its related settings are written only if at least one radio
            // button is enabled.
            if (rbNoSumming_.IsEnabled || rbSumIdentical_.IsEnabled || rbSumDifferentTypes_.IsEnabled || rbSumMSN_.IsEnabled)
            {
                tdOpts.Summing = Summing;
                if (Summing == mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDifferentTypes)
                {
                    tdOpts.SummingFirstDissType = SummingFirstType.Item2;
                    tdOpts.SummingSecondDissType = SummingSecondType.Item2;
                    tdOpts.SummingNormaliseIntensities = IsNormaliseIntensities;
                }
                else
                {
                    if (Summing == mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDisabled)
                    {
                        // Both reporter flags are written, but the from and into types only when
                        // plain reporter moving is on; otherwise the stored types stay as they
                        // were.
                        if (cbMoveReporterIons_.IsEnabled || cbMoverIonsFromMS3_.IsEnabled)
                        {
                            tdOpts.MoveReporterPeaks = IsMoveReporterIons;
                            tdOpts.MoveReporterPeaksMS3 = IsMoveReporterIonsFromMS3;

                            if (IsMoveReporterIons)
                            {
                                tdOpts.MoveReporterPeaksFromDissType = MoveReporterIonsFrom.Item2;
                                tdOpts.MoveReporterPeaksIntoDissType = MoveReporterIonsTo.Item2;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// State pushed from the peak-picking page; null until the matching property change
        /// arrives.
        /// </summary>
        bool? msmsSinglePeakPickingEnabled_ = null;
        bool? msmsSameAsMS_ = null;

        /// <summary>
        /// Handles PropertyChanged from a PeakPickingOptsPage. A vendor fit method disables this
        /// whole page and any other value enables it; a null fit method leaves it unchanged. The
        /// two flags are only stored here and are read in ValidatePage.
        /// </summary>
        internal void MSMSPeakPickingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "FitMethod")
            {
                var fitMethod = (sender as PeakPickingOptsPage).FitMethod;
                if(fitMethod.HasValue)
                {
                    if (fitMethod == mdroapi.mdroPeakFitMethod_e.mdroPeakFitMethodVendorAnalystWiff ||
                        fitMethod == mdroapi.mdroPeakFitMethod_e.mdroPeakFitMethodVendorMassLynxMSE)
                    {
                        IsEnabled = false;
                    }
                    else
                    {
                        IsEnabled = true;
                    }
                }
            }
            else if(e.PropertyName == "IsSinglePeakPickingWindowEnabled")
            {
                msmsSinglePeakPickingEnabled_ = (sender as PeakPickingOptsPage).IsSinglePeakPickingWindowEnabled;
            }
            else if(e.PropertyName == "IsMSMSSameAsMS")
            {
                msmsSameAsMS_ = (sender as PeakPickingOptsPage).IsMSMSSameAsMS;
            }
        }

        #endregion IProcOptsPropertyPage

        #region UI Functions
        /// <summary>
        /// Loads every bound value from TimeDomainOptions. Summing is set before the reporter flags
        /// so that their setters see the loaded mode. If both reporter flags are stored true with
        /// summing disabled, IsMoveReporterIons is set true first, then setting the MS3 flag clears
        /// it, so the MS3 option wins.
        /// </summary>
        private void msInitialise()
        {
            #region precursor/timeData
            MinPrecursorMass = TimeDomainOptions.MinPrecursorMass.ToString();
            MaxPrecursorMass = TimeDomainOptions.MaxPrecursorMass.ToString();
            PrecursorTolerance = TimeDomainOptions.PrecursorGroupingTolerance.ToString();
            MaxIntermediateTime = TimeDomainOptions.MaxIntermediateTime.ToString();
            MaxIntermediateScanCount = TimeDomainOptions.MaxIntermediateScans.ToString();
            IsUseScanCount = TimeDomainOptions.UseIntermediateScanCount;
            MinNoScans = TimeDomainOptions.MinScansInGroup.ToString();

            Summing = TimeDomainOptions.Summing;
            // Each call builds new tuple instances, so selections are matched again below by
            // dissociation type, not by reference.
            populateScanTypeCombo(MoveReporterIonsFromOptions, anyRequired: false);
            populateScanTypeCombo(MoveReporterIonsToOptions, anyRequired: false);
            IsMoveReporterIons = TimeDomainOptions.MoveReporterPeaks;
            
            var moveReporterIonsFrom = MoveReporterIonsFromOptions.Where(i => i.Item2 == TimeDomainOptions.MoveReporterPeaksFromDissType).FirstOrDefault();
            if (moveReporterIonsFrom != null)
            {
                MoveReporterIonsFrom = moveReporterIonsFrom;
            }
            else
            {
                // The reporter lists always hold nine entries, so First() cannot throw; the
                // fallback is CID.
                MoveReporterIonsFrom = MoveReporterIonsFromOptions.First();
            }

            var moveReporterIonsTo = MoveReporterIonsToOptions.Where(i => i.Item2 == TimeDomainOptions.MoveReporterPeaksIntoDissType).FirstOrDefault();
            if (moveReporterIonsTo != null)
            {
                MoveReporterIonsTo = moveReporterIonsTo;
            }
            else
            {
                // Falls back to the first entry, CID, as for the source list.
                MoveReporterIonsTo = MoveReporterIonsToOptions.FirstOrDefault();
            }

            IsMoveReporterIonsFromMS3 = TimeDomainOptions.MoveReporterPeaksMS3;
            
            populateScanTypeCombo(SummingFirstTypeOptions, anyRequired: true);
            populateScanTypeCombo(SummingSecondTypeOptions, anyRequired: true);
            
            var firstType = SummingFirstTypeOptions.Where(i => i.Item2 == TimeDomainOptions.SummingFirstDissType).FirstOrDefault();
            if (firstType != null)
            {
                SummingFirstType = firstType;
            }
            else
            {
                // Without a match, the fallback is the last entry, which in these lists is Any.
                SummingFirstType = SummingFirstTypeOptions.Last();
            }

            var secondType = SummingSecondTypeOptions.Where(i => i.Item2 == TimeDomainOptions.SummingSecondDissType).FirstOrDefault();
            if(secondType != null)
            {
                SummingSecondType = secondType;
            }
            else
            {
                SummingSecondType = SummingSecondTypeOptions.Last();
            }

            IsNormaliseIntensities = TimeDomainOptions.SummingNormaliseIntensities;

            #endregion precursor/timeData
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name; it is passed by hand only where
        /// another property's text changes. Nothing is raised when no handler is attached.
        /// </summary>
        protected void raisePropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion UI functions
        #region "Event Handlers"
        /// <summary>
        /// Radio Checked handlers only set Summing; the setter does the enabling, and because the
        /// button is already checked it does not fire the handler again.
        /// </summary>
        private void rbNoSumming__Checked(object sender, RoutedEventArgs e)
        {
            Summing = mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDisabled;
        }

        private void rbSumIdentical__Checked(object sender, RoutedEventArgs e)
        {
            Summing = mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingIdenticalTypes;
        }

        private void rbSumDifferentTypes__Checked(object sender, RoutedEventArgs e)
        {
            Summing = mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDifferentTypes;
        }

        private void rbSumMSN__Checked(object sender, RoutedEventArgs e)
        {
            Summing = mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingMSnIntoPrecursor;
        }

        /// <summary>
        /// Max time and the use-scan-count checkbox follow the flag, and the scan count box also
        /// needs IsUseScanCount: with enable true and IsUseScanCount false, the box stays disabled.
        /// </summary>
        private void enableOrDisableAssignmentOptions(bool enable)
        {
            lbMaxIntermediateTime.IsEnabled = enable;
            tbMaxIntermediateTime_.IsEnabled = enable;
            cbUseScanCount_.IsEnabled = enable;

            if (enable)
            {
                lbMaxIntermediateScanCount_.IsEnabled = IsUseScanCount;
                tbMaxIntermediateScanCount_.IsEnabled = IsUseScanCount;
            }
            else
            {
                lbMaxIntermediateScanCount_.IsEnabled = enable;
                tbMaxIntermediateScanCount_.IsEnabled = enable;
            }
        }

        /// <summary>
        /// With summing disabled and no reporter option ticked, both checkboxes are available and
        /// the from/to pickers are off. When one is ticked, only that checkbox stays enabled, and
        /// the pickers follow the plain option. Other modes disable all reporter controls. The type
        /// pickers and normalise are enabled only for DifferentTypes.
        /// </summary>
        private void enableOrDisableGroupCombination()
        {
            if(Summing == mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDisabled)
            {
                if(!IsMoveReporterIons && !IsMoveReporterIonsFromMS3)
                {
                    cbMoveReporterIons_.IsEnabled = true;
                    cbMoverIonsFromMS3_.IsEnabled = true;

                    lbLabelFrom_.IsEnabled = false;
                    lbLabelTo_.IsEnabled = false;
                    lbLabelScan_.IsEnabled = false;
                    cbReporterIonsFrom_.IsEnabled = false;
                    cbReporterIonsTo_.IsEnabled = false;
                }
                else
                {
                    cbMoveReporterIons_.IsEnabled = IsMoveReporterIons;
                    lbLabelFrom_.IsEnabled = IsMoveReporterIons;
                    cbReporterIonsFrom_.IsEnabled = IsMoveReporterIons;
                    lbLabelTo_.IsEnabled = IsMoveReporterIons;
                    cbReporterIonsTo_.IsEnabled = IsMoveReporterIons;
                    lbLabelScan_.IsEnabled = IsMoveReporterIons;
                    cbMoverIonsFromMS3_.IsEnabled = IsMoveReporterIonsFromMS3;
                }
            }
            else
            {
                cbMoveReporterIons_.IsEnabled = false;
                cbMoverIonsFromMS3_.IsEnabled = false;
                lbLabelFrom_.IsEnabled = false;
                lbLabelTo_.IsEnabled = false;
                lbLabelScan_.IsEnabled = false;
                cbReporterIonsFrom_.IsEnabled = false;
                cbReporterIonsTo_.IsEnabled = false;
            }

            if( Summing == mdroapi.mdroTimeDomainSumming_e.mdroTimeDomainSummingDifferentTypes)
            {
                cbSummingFirstType_.IsEnabled = true;
                lbAnd_.IsEnabled = true;
                cbSummingSecondType_.IsEnabled = true;
                lbLabelMS2Scan_.IsEnabled = true;
                cbNormaliseIntensities_.IsEnabled = true;
            }
            else
            {
                cbSummingFirstType_.IsEnabled = false;
                lbAnd_.IsEnabled = false;
                cbSummingSecondType_.IsEnabled = false;
                lbLabelMS2Scan_.IsEnabled = false;
                cbNormaliseIntensities_.IsEnabled = false;
            }
        }

        #endregion event handlers
        
        /// <summary>
        /// Clears the list and adds nine fixed label/type pairs in a set order, then Any as a tenth
        /// only when anyRequired is true. msInitialise's First and Last fallbacks depend on this
        /// order.
        /// </summary>
        private void populateScanTypeCombo(System.Collections.ObjectModel.ObservableCollection<Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>> collection, bool anyRequired)
        {
            collection.Clear();
            collection.Add(new Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>("CID", mdroapi.mdroMSCVDissociationTypes_e.mdroCollisionInducedDissociation));
            collection.Add(new Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>("HCD", mdroapi.mdroMSCVDissociationTypes_e.mdroBeamTypeCID));
            collection.Add(new Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>("ECD", mdroapi.mdroMSCVDissociationTypes_e.mdroElectronCaptureDissociation));
            collection.Add(new Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>("ETD", mdroapi.mdroMSCVDissociationTypes_e.mdroElectronTransferDissociation));
            collection.Add(new Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>("IRMPD", mdroapi.mdroMSCVDissociationTypes_e.mdroInfraredMultiphotonDissociation));
            collection.Add(new Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>("ISD", mdroapi.mdroMSCVDissociationTypes_e.mdroInSourceCollisionInducedDissociation));
            collection.Add(new Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>("MPD", mdroapi.mdroMSCVDissociationTypes_e.mdroPhotoDissociation));
            collection.Add(new Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>("PQD", mdroapi.mdroMSCVDissociationTypes_e.mdroPulsedQDissociation));
            collection.Add(new Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>("Unknown", mdroapi.mdroMSCVDissociationTypes_e.mdroUnknownDissociation));
            
            if(anyRequired)
            {
                collection.Add(new Tuple<string, mdroapi.mdroMSCVDissociationTypes_e>("Any", mdroapi.mdroMSCVDissociationTypes_e.mdroAnyDissociationValue));
            }
        }
    }
}
