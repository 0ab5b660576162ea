/*
 * A user control that edits the quantitation options of one Search: it copies values from the
 * search's ms_quant_method into bindable properties, validates what the user types, and writes the
 * values back into a working copy of the method. Setting Search first resets the working copy,
 * fills the controls from it and keeps an XML snapshot of it. Later, GetUpdatedQuantitationMethod
 * and IsQuantMethodChanged push the current property values into that copy and compare it with the
 * snapshot. The all-options dialog edits a separate copy of the method, and the panel takes the
 * result only when the dialog is accepted, then raises RatiosChanged.
 */
namespace quasanix.purifier.gui.Dialogs {
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using quasanix.purifier_api.Utils;
    using quasanix.msparser;
    using quasanix.purifier;
    using quasanix.purifier.gui.Utilities;
    using quasanix.purifier.gui.resources;
    using quasanix.purifier_api;
    using static quasanix.purifier_api.QuantitationData;
    using PurifierApiExtensionMethods;
    using System;

    /// <summary>
    /// Interaction logic for QuantitationOptionsPanel.xaml
    /// </summary>
    public partial class QuantitationOptionsPanel : UserControl, INotifyPropertyChanged {
        #region Private Variables

        /// <summary>
        /// Built once on first read and then reused, so later removals in setQuantitationOptions
        /// persist for the life of the panel.
        /// </summary>
        private ObservableCollection<ProteinRatioType_e> proteinRatioTypes_;
        private ObservableCollection<NormalisationMethod_e> normalisationTypes_;
        private List<OutlierRemovalMethod_e> outlierTypes_;
        private List<Tuple<PeptideThresholdType_e, string>> peptideThresholdTypes_;

        /// <summary>
        /// Starts at median; setQuantitationOptions replaces it with the method's own ratio type
        /// when a Search is assigned.
        /// </summary>
        private ProteinRatioType_e ratioType_ = ProteinRatioType_e.median;
        private NormalisationMethod_e normalisationType_;
        private OutlierRemovalMethod_e outlierRemovalType_;
        private Tuple<PeptideThresholdType_e, string> peptideThresholdType_;

        /// <summary>
        /// quantMethod_ is the working copy that every read and write goes through. It is null
        /// until Search is set or the all-options button creates it.
        /// </summary>
        private Search search_;
        private ms_quant_method quantMethod_;
        /// <summary>
        /// The XML of quantMethod_ taken just after Search is assigned. IsQuantMethodChanged
        /// compares against it.
        /// </summary>
        private String uneditedQuantMethod_;

        /// <summary>
        /// Each threshold pair is a checkbox flag plus a numeric value. The value is validated only
        /// when its flag is set.
        /// </summary>
        bool isFractionThreshold_;
        double fractionThresholdValue_;

        double correlationThresholdValue_;
        double stdErrThresholdValue_;

        double peptideThresholdValue_;

        bool isIntensityThreshold_;
        double intensityThresholdValue_;

        #endregion
        #region Events

        /// <summary>
        /// PropertyChanged Event Handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after the all-options dialog is accepted and its method has replaced the working
        /// copy.
        /// </summary>
        public event EventHandler RatiosChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the protein ratio type editable list
        /// </summary>
        public ObservableCollection<ProteinRatioType_e> ProteinRatioTypes {
            // Lazily fills the list from the values EnumExtensions yields for ProteinRatioType_e,
            // skipping unknown so it is never offered.
            get {
                if (proteinRatioTypes_ == null) {
                    proteinRatioTypes_ = new ObservableCollection<ProteinRatioType_e>();
                    foreach (ProteinRatioType_e type in EnumExtensions.GetEnumerator<ProteinRatioType_e>(ProteinRatioType_e.median)) {
                        if (type != ProteinRatioType_e.unknown) {
                            proteinRatioTypes_.Add(type);
                        }
                    }
                }
                return proteinRatioTypes_;
            }
        }

        /// <summary>
        /// Gets/sets the Protein Ratio Type of the protocol
        /// </summary>
        public ProteinRatioType_e ProteinRatioType {
            get {
                return ratioType_;
            }
            set {
                // Each setter raises PropertyChanged only when the value actually differs, which
                // stops redundant binding updates.
                if (ratioType_ != value) {
                    ratioType_ = value;
                    raisePropertyChanged("ProteinRatioType");
                }
            }
        }

        /// <summary>
        /// Gets the normalisation methods editable list
        /// </summary>
        public ObservableCollection<NormalisationMethod_e> NormalisationMethods {
            get {
                // Left empty here. setQuantitationOptions fills it, because which methods are
                // offered depends on the loaded protocol.
                if (normalisationTypes_ == null) {
                    normalisationTypes_ = new ObservableCollection<NormalisationMethod_e>();
                }
                return normalisationTypes_;
            }
        }

        /// <summary>
        /// Gets/sets the normalisation method
        /// </summary>
        public NormalisationMethod_e NormalisationMethod {
            get {
                return normalisationType_;
            }
            set {
                if (normalisationType_ != value) {
                    normalisationType_ = value;
                    raisePropertyChanged("NormalisationMethod");
                }
            }
        }

        /// <summary>
        /// Gets the outlier removal methods editable list
        /// </summary>
        public List<OutlierRemovalMethod_e> OutlierRemovalMethods {
            get {
                if (outlierTypes_ == null) {
                    outlierTypes_ = new List<OutlierRemovalMethod_e>();
                    // Unlike the ratio list, every value yielded for OutlierRemovalMethod_e is
                    // offered, with no filtering.
                    outlierTypes_.AddRange(EnumExtensions.GetEnumerator<OutlierRemovalMethod_e>(OutlierRemovalMethod_e.auto));
                }
                return outlierTypes_;
            }
        }

        /// <summary>
        /// Gets/sets the value indicating the outlier removal type
        /// </summary>
        public OutlierRemovalMethod_e OutlierRemovalMethod {
            get {
                return outlierRemovalType_;
            }
            set {
                if (outlierRemovalType_ != value) {
                    outlierRemovalType_ = value;
                    raisePropertyChanged("OutlierRemovalMethod");
                }
            }
        }

        /// <summary>
        /// Gets the list of peptide quality threshold types
        /// </summary>
        public List<Tuple<PeptideThresholdType_e, string>> PeptideThresholdTypes {
            get {
                if (peptideThresholdTypes_ == null) {
                    peptideThresholdTypes_ = new List<Tuple<PeptideThresholdType_e, string>>();
                    // Pairs each enum value with its ToQualityMethodString text.
                    // setQuantitationOptions matches Item2 against the stored threshold type
                    // string.
                    peptideThresholdTypes_.AddRange(EnumExtensions.GetEnumerator<PeptideThresholdType_e>(PeptideThresholdType_e.Identity)
                        .Select(e => new Tuple<PeptideThresholdType_e, string>(e, e.ToQualityMethodString())));
                }
                return peptideThresholdTypes_;
            }
        }

        /// <summary>
        /// Gets/sets the peptide quality threshold type
        /// </summary>
        public Tuple<PeptideThresholdType_e, string> PeptideThresholdType {
            get {
                return peptideThresholdType_;
            }
            set {
                // Tuple is a class, so this is a reference comparison. Selections therefore need
                // to be instances taken from PeptideThresholdTypes, as setQuantitationOptions
                // does.
                if (peptideThresholdType_ != value) {
                    peptideThresholdType_ = value;
                    raisePropertyChanged("PeptideThresholdType");
                }
            }
        }

        /// <summary>
        /// Gets/sets the peptide quality threshold value
        /// </summary>
        public double PeptideThresholdValue {
            get {
                return peptideThresholdValue_;
            }
            set {
                if (peptideThresholdValue_ != value) {
                    peptideThresholdValue_ = value;
                    raisePropertyChanged("PeptideThresholdValue");
                }
            }
        }

        /// <summary>
        /// Gets/sets the value indicating the correlation threshold value
        /// </summary>
        public double CorrelationThresholdValue {
            get {
                return correlationThresholdValue_;
            }
            set {
                if (correlationThresholdValue_ != value) {
                    correlationThresholdValue_ = value;
                    raisePropertyChanged("CorrelationThresholdValue");
                }
            }
        }

        /// <summary>
        /// Gets/sets the value indicating the std err threshold value
        /// </summary>
        public double StdErrThresholdValue {
            get {
                return stdErrThresholdValue_;
            }
            set {
                if (stdErrThresholdValue_ != value) {
                    stdErrThresholdValue_ = value;
                    raisePropertyChanged("StdErrThresholdValue");
                }
            }
        }

        /// <summary>
        /// Gets/sets the threshold whether to filter on isolated precursor threshold
        /// </summary>
        public bool IsFractionThreshold {
            get {
                return isFractionThreshold_;
            }
            set {
                if (isFractionThreshold_ != value) {
                    isFractionThreshold_ = value;
                    raisePropertyChanged("IsFractionThreshold");
                }
            }
        }

        /// <summary>
        /// Gets/sets the value indicating the fraction threshold value
        /// </summary>
        public double FractionThresholdValue {
            get {
                return fractionThresholdValue_;
            }
            set {
                if (fractionThresholdValue_ != value) {
                    fractionThresholdValue_ = value;
                    raisePropertyChanged("FractionThresholdValue");
                }
            }
        }

        /// <summary>
        /// Gets/sets the threshold whether to filter on intensity threshold
        /// </summary>
        public bool IsIntensityThreshold {
            get {
                return isIntensityThreshold_;
            }
            set {
                if (isIntensityThreshold_ != value) {
                    isIntensityThreshold_ = value;
                    raisePropertyChanged("IsIntensityThreshold");
                }
            }
        }

        /// <summary>
        /// Gets/sets the intensity threshold value
        /// </summary>
        public double IntensityThresholdValue {
            get {
                return intensityThresholdValue_;
            }
            set {
                if (intensityThresholdValue_ != value) {
                    intensityThresholdValue_ = value;
                    raisePropertyChanged("IntensityThresholdValue");
                }
            }
        }

        /// <summary>
        /// Gets/sets the search whose quant method is being updated
        /// </summary>
        public Search Search {
            get {
                return search_;
            }
            set {
                // Order matters here. Clearing quantMethod_ makes setQuantitationOptions rebuild
                // it from the new search's QuantitationMethod, and only then is the XML snapshot
                // taken. The snapshot records the method before any user edits.
                if (Search != value) {
                    search_ = value;
                    quantMethod_ = null;
                    quantRangePanel_.Search = Search;
                    setQuantitationOptions();
                    uneditedQuantMethod_ = quantMethod_.ToXmlString();

                    // IsRatioTypeEnabled depends only on Search, so it is re-announced here so
                    // bound controls re-evaluate it.
                    raisePropertyChanged("IsRatioTypeEnabled");
                    raisePropertyChanged("Search");
                }
            }
        }

        /// <summary>
        /// Gets the quantitation data range
        /// </summary>
        public PurifierNumberRanges QuantitationRange {
            get {
                PurifierNumberRanges range_;

                // Returns null when the range panel reports that no valid range is selected.
                if (quantRangePanel_.GetSelectedRange(out range_)) {
                    return range_;
                }


                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the quant method has been updated
        /// </summary>
        internal bool IsQuantMethodChanged {
            get {
                // Has a side effect: it pushes the current panel values into quantMethod_ before
                // serialising it for the comparison.
                ms_quant_method method = GetUpdatedQuantitationMethod();
                bool changed = uneditedQuantMethod_ != method.ToXmlString();
                // The range is compared only when the method XML is unchanged and the search
                // already has a quantified range. A search without results never reports a change
                // from the range alone.
                if (!changed && Search.QuantitationResults != null && Search.QuantitationResults.QuantifiedRange != null) {
                    changed = !Search.QuantitationResults.QuantifiedRange.Equals(QuantitationRange);
                }
                return changed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the ratio type selection is enabled
        /// </summary>
        public bool IsRatioTypeEnabled {
            get {
                // Ratio type selection is locked only for an MS1 method whose protocol has an
                // average section. In every other case, including when no Search is set, it stays
                // enabled.
                if (Search != null && Search.QuantitationMethod != null && Search.QuantitationMethod.IsMS1QuantMethod() && Search.QuantitationMethod.getProtocol() != null
                    && Search.QuantitationMethod.getProtocol().getAverage() != null) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets the resources
        /// </summary>
        public string ProteinRatioTypeHeader {
            get {
                return resources.Purifier.IDH_PROTEIN_RATIO_TYPE;
            }
        }

        /// <summary>
        /// These header properties only return localised strings from the Purifier resources for
        /// the XAML labels.
        /// </summary>
        public string NormalisationHeader {
            get {
                return resources.Purifier.IDH_NORMALISATION;
            }
        }

        public string OutlierRemovalHeader {
            get {
                return resources.Purifier.IDH_OUTLIER_REMOVAL;
            }
        }

        public string QualityHeader {
            get {
                return resources.Purifier.TXT_QUALITY;
            }
        }

        public string CorrelationThresholdHeader {
            get {
                return resources.Purifier.IDH_CORRELATION_THRESHOLD;
            }
        }

        public string StdErrThresholdHeader {
            get {
                return resources.Purifier.IDH_STD_ERR_THRESHOLD;
            }
        }

        public string FractionThresholdHeader {
            get {
                return resources.Purifier.IDH_FRACTION_THRESHOLD;
            }
        }

        public string PeptideThresholdHeader {
            get {
                return resources.Purifier.IDH_PEPTIDE_THRESHOLD;
            }
        }

        public string TypeHeader {
            get {
                return resources.Purifier.IDS_TYPE;
            }
        }

        public string ValueHeader {
            get {
                return resources.Purifier.IDS_VALUE;
            }
        }

        public string WarningText {
            get {
                return resources.Purifier.IDS_QUANT_FORMAT_WARNING;
            }
        }

        public string AllOptionsHeader {
            get {
                return resources.Purifier.IDH_ALL_OPTIONS;
            }
        }

        public string IntensityThresholdHeader {
            get {
                return resources.Purifier.IDH_INTENSITY_THRESHOLD;
            }
        }

        #endregion

        #region Constructors

        public QuantitationOptionsPanel() {
            InitializeComponent();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Get the quantitation method modified by the user in the dialog.
        /// </summary>
        /// <returns>Returned ms_quant_method</returns>
        internal ms_quant_method GetUpdatedQuantitationMethod() {
            // Writes the GUI values into quantMethod_, creating it first if needed, and returns
            // the same instance rather than a copy.
            updateQuantitationMethod();

            return quantMethod_;
        }

        internal bool CheckValidDisplayAnyErrorMessage() {
            bool isValid = true;

            // Range and integration/quality checks run only for MS1 methods. For MS2 methods, only
            // the peptide threshold check further down applies.
            if (Search.QuantitationMethod.IsMS1QuantMethod()) {
                PurifierNumberRanges range_;
                // Each later check is guarded by isValid, so validation stops at the first failure
                // and shows just one message.
                isValid = quantRangePanel_.GetSelectedRange(out range_);

                if (!isValid) {
                    GUIUtils.DisplayMessage(ErrorMessagesGUI.ERR_INVALID_RANGE, true);
                }

                // Check the validity of the quant method

                if (isValid) {
                    // Correlation threshold range 0-1
                    if (CorrelationThresholdValue < 0 || CorrelationThresholdValue > 1 || !correlationThresholdTB_.Text.IsNumeric()) {
                        // The text is checked as well as the bound double, because when WPF cannot
                        // convert the text it leaves the property at its last good value. For
                        // example, correlation 1.2 or text "abc" fails here, and the box gets
                        // focus.
                        correlationThresholdTB_.Focus();
                        isValid = false;
                        GUIUtils.DisplayWarningMessage(string.Format(ErrorMessagesGUI.ERR_INVALID_VALUE_RANGE, 0, 1), true);
                    }
                }

                // StdErr only needs to be zero or more, with no upper bound.
                if (isValid) {
                    // StdErr threshold > 0
                    if (StdErrThresholdValue < 0 || !stdErrThresholdTB_.Text.IsNumeric()) {
                        stdErrThresholdTB_.Focus();
                        isValid = false;
                        GUIUtils.DisplayWarningMessage(string.Format(ErrorMessagesGUI.ERR_VALUE_OUTSIDE_THRESHOLD, ">=", 0), true);
                    }
                }

                // The fraction value is only checked when the isolated precursor filter is turned
                // on. A value of 1.5 with the box unticked passes.
                if (isValid && IsFractionThreshold) {
                    // Fraction threshold in range 0-1
                    if (FractionThresholdValue < 0 || FractionThresholdValue > 1 || !fractionThresholdTB_.Text.IsNumeric()) {
                        fractionThresholdTB_.Focus();
                        isValid = false;
                        GUIUtils.DisplayWarningMessage(string.Format(ErrorMessagesGUI.ERR_INVALID_VALUE_RANGE, 0, 1), true);
                    }
                }
                // Applies the same zero-or-more rule to the intensity value, and only when the
                // intensity filter is enabled.
                if (isValid && IsIntensityThreshold) {
                    if (IntensityThresholdValue < 0 || !intensityThresholdTB_.Text.IsNumeric()) {
                        intensityThresholdCB_.Focus();
                        GUIUtils.DisplayWarningMessage(string.Format(ErrorMessagesGUI.ERR_VALUE_OUTSIDE_THRESHOLD, ">=", 0), true);
                        isValid = false;
                    }
                }
            }

            // Only the PValue and Sigma threshold types take a numeric value, matching
            // PeptideThresholdTypeValueConverter. The value must be at least 1E-18, so 0 is
            // rejected.
            if (PeptideThresholdType != null && (PeptideThresholdType.Item1 == PeptideThresholdType_e.PValue || PeptideThresholdType.Item1 == PeptideThresholdType_e.Sigma)) {
                if (isValid && PeptideThresholdValue < 1E-18) { // must be greater than zero
                    thresholdValueTB_.Focus();
                    GUIUtils.DisplayWarningMessage(string.Format(ErrorMessagesGUI.ERR_VALUE_OUTSIDE_THRESHOLD, ">=", 1E-18), true);
                    isValid = false;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Updates the components section of the current quantitation method.
        /// </summary>
        /// <param name="method">The method holding the new components.</param>
        internal void UpdateQuantitationComponents(ms_quant_method method) {
            // Replaces all components rather than merging. quantMethod_ must already exist, so
            // Search must have been set.
            quantMethod_.clearComponents();

            for (int iIndex = 0; iIndex < method.getNumberOfComponents(); iIndex++) {
                // Indices are zero-based. Each component appended is a new ms_quant_component
                // built from the source entry.
                quantMethod_.appendComponent(new ms_quant_component(method.getComponentByNumber(iIndex)));
            }
        }

        /// <summary>
        /// Updates the ratios section of the current quantitation method.
        /// </summary>
        /// <param name="method">The method holding the new ratios.</param>
        internal void UpdateQuantitationRatios(ms_quant_method method) {
            // Replaces every report ratio in the same way, clearing first and then appending new
            // ms_quant_ratio objects built from each source ratio.
            quantMethod_.clearReportRatios();
            for (int iIndex = 0; iIndex < method.getNumberOfReportRatios(); ++iIndex) {
                quantMethod_.appendReportRatio(new ms_quant_ratio(method.getReportRatioByNumber(iIndex)));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the current ms_quant_method with the options chosen from the GUI.
        /// </summary>
        private void updateQuantitationMethod() {
            // When created lazily here, the method comes from the existing quantitation results if
            // there are any, otherwise from the search's own method.
            if (quantMethod_ == null) {
                quantMethod_ = new ms_quant_method(Search.QuantitationResults != null ? Search.QuantitationResults.GetQuantitationMethod() : Search.QuantitationMethod);
            }

            // The ratio, normalisation and outlier settings are always written. The sections below
            // are written only if the method has them.
            quantMethod_.SetProteinRatioType(ProteinRatioType);
            quantMethod_.SetNormalisationMethod(NormalisationMethod);
            quantMethod_.SetOutlierRemovalMethod(OutlierRemovalMethod);

            if (quantMethod_.getIntegration() != null) {
                // Numbers are stored as strings through double.ToString, which formats with the
                // current culture.
                quantMethod_.getIntegration().setMatchedRho(CorrelationThresholdValue.ToString());
                quantMethod_.getIntegration().setElutionProfileCorrelationThreshold(StdErrThresholdValue.ToString());
            }

            if (quantMethod_.getQuality() != null) {
                quantMethod_.getQuality().setIsolatedPrecursor(IsFractionThreshold);
                quantMethod_.getQuality().setIsolatedPrecursorThreshold(FractionThresholdValue.ToString());

                // With no selected type, the stored type string is left as is, but the value is
                // still written.
                if (PeptideThresholdType != null) {
                    quantMethod_.getQuality().setPepThresholdType(PeptideThresholdType.Item1.ToQualityMethodString());
                }
                quantMethod_.getQuality().setPepThresholdValue(PeptideThresholdValue.ToString());

                quantMethod_.getQuality().setTotalIntensity(IsIntensityThreshold);
                quantMethod_.getQuality().setTotalIntensityThreshold(IntensityThresholdValue.ToString());
            }
        }

        /// <summary>
        /// Initialises the GUI display from the current quantitation method.
        /// </summary>
        private void setQuantitationOptions(bool clearNormalisationMethods = true) {
            // Builds from the search's QuantitationMethod only when no working copy exists. After
            // the all-options dialog, the copy it returned is kept.
            if (quantMethod_ == null) {
                quantMethod_ = new ms_quant_method(Search.QuantitationMethod);
            }

            // Weighted ratios are removed for multiplex protocols. The list is cached, so this
            // must happen before the ratio type is read back, and it is not re-added for a later
            // search.
            if (quantMethod_.getProtocol().getMultiplex() != null) {
                ProteinRatioTypes.Remove(ProteinRatioType_e.weighted);
            }

            // The Protein Ratio Type
            ProteinRatioType = quantMethod_.GetProteinRatioType();

            // When false, as after the all-options dialog, the existing list is kept and only the
            // selection is refreshed.
            if (clearNormalisationMethods) {
                NormalisationMethods.Clear();
                foreach (NormalisationMethod_e item in EnumExtensions.GetEnumerator<NormalisationMethod_e>(NormalisationMethod_e.average)) {
                    // Protein normalisation is offered only when the protocol has a reporter
                    // section. All other values are always listed.
                    if (item == NormalisationMethod_e.protein) {
                        if (quantMethod_.getProtocol().getReporter() != null) {
                            NormalisationMethods.Add(item);
                        }
                    }
                    else {
                        NormalisationMethods.Add(item);
                    }
                }
            }

            // Normalisation
            if (quantMethod_.GetNormalisationMethod() != NormalisationMethod) {
                NormalisationMethod = quantMethod_.GetNormalisationMethod();
            }

            // Outlier removal
            OutlierRemovalMethod = quantMethod_.GetOutlierRemovalMethod();

            if (quantMethod_.getIntegration() != null) {
                // Correlation Threshold - Matched Rho
                CorrelationThresholdValue = quantMethod_.getIntegration().getMatchedRho().ToDouble(-1.0);
                // Std Error Threshold - Elution Profile Correlation Threshold
                StdErrThresholdValue = quantMethod_.getIntegration().getElutionProfileCorrelationThreshold().ToDouble(-1.0);
            }

            if (quantMethod_.getQuality() != null) {
                // Fraction Threshold - Isolated Precursor
                IsFractionThreshold = quantMethod_.getQuality().isIsolatedPrecursor();
                // FirstOrDefault below yields null when no pair's string matches the stored type,
                // which leaves no type selected. The peptide value falls back to the 0.05 argument
                // and the intensity value to 0.
                FractionThresholdValue = quantMethod_.getQuality().getIsolatedPrecursorThreshold().ToDouble(-1.0);

                // Peptide Threshold Type
                PeptideThresholdType = PeptideThresholdTypes.Where(t => t.Item2 == quantMethod_.getQuality().getPepThresholdType()).FirstOrDefault();
                // Peptide Threshold Value
                PeptideThresholdValue = quantMethod_.getQuality().getPepThresholdValue().ToDouble(0.05);

                // Intensity Threshold
                IsIntensityThreshold = quantMethod_.getQuality().isTotalIntensity();
                // Intensity Threshold Value
                IntensityThresholdValue = quantMethod_.getQuality().getTotalIntensityThreshold().ToDouble(0);
            }
            else {
                // Without a quality section, both filters are switched off, but their numeric
                // values are left unchanged.
                IsFractionThreshold = false;
                IsIntensityThreshold = false;
            }

            // disable the MS1 only options for ms2 quant
            if (quantMethod_.IsMS2QuantMethod()) {
                // MS2 methods have no MS1 range, correlation or isolated precursor options, so
                // those controls are disabled. Nothing in this method turns them back on.
                quantRangePanel_.DisableRangeOptions();

                correlationThresholdTB_.IsEnabled = false;
                stdErrThresholdTB_.IsEnabled = false;

                fractionThresholdCB_.IsEnabled = false;
                fractionThresholdTB_.IsEnabled = false;

                correlationThresholdLabel_.IsEnabled = false;
                stdErrThresholdLabel_.IsEnabled = false;

            }
        }

        /// <summary>
        /// Raises the PropertyChanged Event
        /// </summary>
        /// <param name="property">Property that changed</param>
        private void raisePropertyChanged(string property) {
            // Check for the handler, raise if found
            if (PropertyChanged != null) {
                // Sends the property name as a plain string, so it must match the public property
                // name exactly for bindings to update.
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        private void allOptionsBtn_Click(object sender, RoutedEventArgs e) {
            // Uses the same source as updateQuantitationMethod: the results' method if present,
            // otherwise the search's method. Its name also goes into the dialog title.
            ms_quant_method origMethod = Search.QuantitationResults != null ? Search.QuantitationResults.GetQuantitationMethod() : Search.QuantitationMethod;
            String title = String.Format("{0} {1}", resources.Purifier.IDH_QUANTITATION_METHOD, origMethod.getName());
            if (quantMethod_ == null) {
                quantMethod_ = new ms_quant_method(origMethod);
            }
            // Pushes the current panel values into quantMethod_ first, so the dialog opens with
            // the user's unsaved edits.
            updateQuantitationMethod();
            // The dialog gets its own copy, so cancelling leaves quantMethod_ exactly as it was.
            QuantitationMethodDlg dlg = new QuantitationMethodDlg(false) {
                Title = title,
                QuantitationMethod = new ms_quant_method(quantMethod_),
                SizeToContent = System.Windows.SizeToContent.Width,
                MaxWidth = 700,
                MinWidth = 500, MinHeight = 550,
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            bool? dlgResult = dlg.BusyShowDialog();

            // A null or false result means the dialog was cancelled or closed, and then nothing
            // changes.
            if (dlgResult.HasValue && dlgResult.Value) {
                quantMethod_ = dlg.QuantitationMethod;
                // Takes the dialog's method and refreshes the panel from it without rebuilding the
                // normalisation list, then tells listeners that the ratios may have changed.
                setQuantitationOptions(false);
                raiseRatiosChanged(new EventArgs());
            }
        }

        private void raiseRatiosChanged(EventArgs e) {
            // Nothing happens when no handler is attached.
            if (RatiosChanged != null) {
                RatiosChanged(this, e);
            }
        }

    }

    /// <summary>
    /// Converts the selected threshold tuple to a bool: true for Sigma or PValue, and false for
    /// other types, null or any other value. These are the types whose value
    /// CheckValidDisplayAnyErrorMessage validates.
    /// </summary>
    public class PeptideThresholdTypeValueConverter : System.Windows.Data.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is Tuple<PeptideThresholdType_e, string>) {
                return (value as Tuple<PeptideThresholdType_e, string>).Item1 == PeptideThresholdType_e.Sigma || (value as Tuple<PeptideThresholdType_e, string>).Item1 == PeptideThresholdType_e.PValue;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // One-way only, so binding back from the target throws.
            throw new NotSupportedException();
        }
    }
}
