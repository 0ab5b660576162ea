/*
 * Computes the theoretical fragment ions of one peptide with the native ms_aahelper and matches
 * them against an optional peak list, producing a FragmentationGlue that holds table fragments and
 * mass markers. A constructor first sets the preferences and search options, then builds the
 * helper and works out the table and default ion series. Assigning Peptide then builds the native
 * ms_peptide through one of three setup paths, chosen by the peptide's runtime type. Calculate
 * must come after that, because every fragment call reads the peptide it built. PurifierIonSeries
 * describes one ion series: its terminus group, its native series type and its display flags.
 * ToPurifierIonSeries builds one of these from a native series type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using mdroapi;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.Rover;
using quasanix.purifier_api.Sequence;

namespace quasanix.purifier_api.Fragment {
    // MSMSFragmentation class
    public class MSMSFragmentation : IDisposable {
        /// <summary>
        /// Set only by the constructor that restores a saved FragmentT.
        /// </summary>
        protected string name_ = String.Empty;
        protected string instrument_;
        protected SearchOptions searchOptions_ = null;
        /// <summary>
        /// cTermCharge_ and nTermCharge_ are the single charges at which C-terminal and N-terminal
        /// series enter the fragment table in Calculate. Calculate lowers them to chargeState_ when
        /// peaks are given.
        /// </summary>
        protected int cTermCharge_;
        protected int nTermCharge_;
        /// <summary>
        /// When this has a value, the chargeState_ setter caps charges at it. While it is null, no
        /// cap applies.
        /// </summary>
        protected short? maxInstrumentChargeState_ = null;
        short cs_;
        /// <summary>
        /// Native helper that creates the peptide and calculates fragments. The Search constructor
        /// builds it with enzyme, quantitation and Unimod schema files. Otherwise commonInit
        /// creates a default one.
        /// </summary>
        protected ms_aahelper aahelper_ = null;
        /// <summary>
        /// Error collector passed to every native call and cleared before each one. LastError,
        /// LastErrorMessage and IsValid read it.
        /// </summary>
        protected ms_errs mserrs_ = null;
        /// <summary>
        /// Native peptide built by the setup methods. Every fragment calculation works from it.
        /// </summary>
        protected ms_peptide peptide_ = null;
        protected DistillerData2 preferences_ = null;
        protected PurifierIonSeriesCollection tableSeries_ = null;
        protected PurifierIonSeriesCollection defaultScanSeries_ = null;
        protected IPeakList2 peaks_ = null;
        /// <summary>
        /// Highest fragment charge that Calculate loops to. The setter clamps to
        /// maxInstrumentChargeState_ when set: with a cap of 3, assigning 5 stores 3.
        /// </summary>
        protected short chargeState_ {
            get { return cs_; }
            set {
                if ( maxInstrumentChargeState_.HasValue && (value > maxInstrumentChargeState_.Value))
                    cs_ = maxInstrumentChargeState_.Value;
                else
                    cs_ = value;
            }
        }
        /// <summary>
        /// Modification and summed-neutral-loss position vectors handed to createPeptide. They are
        /// kept as fields so Dispose can release them.
        /// </summary>
        protected vectori peptideModVec_ = null;
        protected vectori peptideSummedVec_ = null;
        protected IPurifierPeptide internalPeptide_ = null;
        protected mdroapi.mdroIonPolarity_e polarity_;
        protected IScanType scanType_ = null;
        protected PurifierSequence sequence_;
        protected string sequenceString_;
        protected PurifierIonSeriesCollection selectedIonSeries_ = null;
        private IProjectManager projectManager_ = null;
        #region "Public Properties"
        // Properties
        public IPeakList2 Peaks {
            // The setter derives chargeState_ and polarity_ from the new peak list, so Calculate
            // assigns it before looping.
            get { return peaks_; }
            set {
                peaks_ = value;
                short nmcs = 0;
                // With peaks, the charge is the largest absolute precursor charge: charges {2, -3}
                // give 3. Polarity then comes from the peaks' scan type. If no precursor charges
                // are listed, nmcs stays 0 and Calculate computes no charges.
                if (peaks_ != null) {
                    // determine the max charge state present
                    foreach (short cs in PurifierPeakHelper.GetPrecursorCharges(peaks_))
                    {
                        if (Math.Abs(cs) > nmcs)
                            nmcs = Math.Abs(cs);
                    }
                    polarity_ = peaks_.ScanType2.IonPolarity;
                }
                else {
                    // Without peaks, polarity falls back to ScanType and then to positive. The
                    // charge comes from the Max_Display_Charge_State setting, and stays 0 if that
                    // setting cannot be read.
                    if (scanType_ != null)
                        polarity_ = scanType_.IonPolarity;
                    else
                        polarity_ = mdroIonPolarity_e.mdroIonPolarityPos;
                    // get the max charge state from the InternalSettings object
                    Int32 mcs;
                    if (PurifierSettings.GetDefaultSettings().TryGetIntValue(PurifierSettings.SettingsNames_e.Max_Display_Charge_State, out mcs))
                        nmcs = (short)mcs;
                }
                chargeState_ = nmcs;
            }
        }
        /// <summary>
        /// True whenever the current maximum fragment charge is 2 or more.
        /// </summary>
        public bool DoublyCharged {
            get {
                return (chargeState_ > 1);
            }
        }
        public mdroIonPolarity_e FragmentPolarity {
            get {
                return polarity_;
            }
        }
        public PurifierIonSeriesCollection TableIons {
            get { return tableSeries_; }
        }
        public PurifierIonSeriesCollection SelectedIons {
            // The first read copies DefaultScanIons, or creates an empty collection if that is
            // null. The getter therefore never returns null, and assigning null makes the next
            // read rebuild it.
            get {
                if (selectedIonSeries_ == null)
                {
                    if (DefaultScanIons != null)
                        selectedIonSeries_ = new PurifierIonSeriesCollection(DefaultScanIons);
                    else
                        selectedIonSeries_ = new PurifierIonSeriesCollection();
                }
                return selectedIonSeries_;
            }
            set { selectedIonSeries_ = value; }
        }
        public PurifierIonSeriesCollection DefaultScanIons {
            get { return defaultScanSeries_; }
        }
        public virtual IPurifierPeptide Peptide {
            get {
                return internalPeptide_;
            }
            set {
                // Assigning a peptide rebuilds sequence_, sequenceString_ and the native peptide
                // through setupPeptide.
                internalPeptide_ = value;
                setupPeptide();
            }
        }
        public string SequenceStr {
            get {
                return sequenceString_;
            }
        }
        public PurifierSequence Sequence {
            get {
                return sequence_;
            }
        }
        public IScanType ScanType
        {
            get { return scanType_; }
            set {
                // A non-null scan type also resets polarity_. Setting null keeps the previous
                // polarity.
                if (scanType_ != value)
                {
                    scanType_ = value;
                    if (scanType_ != null)
                    {
                        polarity_ = scanType_.IonPolarity;
                    }
                }
            }
        }
        public int CTermCharge {
            get { return cTermCharge_; }
            // No range check here; Calculate lowers the value to chargeState_ when it has peaks.
            set {
                if (cTermCharge_ != value)
                    cTermCharge_ = value;
            }
        }
        public int NTermCharge {
            get { return nTermCharge_; }
            set {
                if (nTermCharge_ != value)
                    nTermCharge_ = value;
            }
        }
        public virtual MassMarkLayout MMLayout {
            get { return preferences_.FragmentationPrefs.MMLayout; }
        }
        public string Label {
            get;
            set;
        }
        public string ToolTip {
            get;
            set;
        }
        /// <summary>
        /// Read from searchOptions_, so it is only usable once a constructor has assigned the
        /// search options.
        /// </summary>
        public Tolerance FragmentTolerance {
            get {
                return searchOptions_.FragmentTolerance;
            }
        }
        public int LastError {
            get {
                // Returns 0 after Dispose, when no error collector exists.
                if (mserrs_ != null)
                    return mserrs_.getLastError();
                else
                    return 0;
            }
        }
        public string LastErrorMessage {
            get {
                if (mserrs_ != null)
                    return mserrs_.getLastErrorString();
                else
                    return String.Empty;
            }
        }
        public bool IsValid {
            get {
                // Counts as valid when there is no error collector, for example after Dispose.
                return ((mserrs_ == null) || mserrs_.isValid());
            }        
        }
        #endregion
        #region "Public Methods"
        // Constructors
        public MSMSFragmentation(Search search) {
            // searchOptions_ and preferences_ are assigned before ApplyPreferences and commonInit,
            // because both may read them.
            searchOptions_ = new SearchOptions(search);
            projectManager_ = search.ProjectManager;
            preferences_ = search.ProjectManager.DistillerData;
            ApplyPreferences();
            instrument_ = searchOptions_.Instrument;
            // The enzyme definitions are saved to a temporary file because ms_aahelper takes a
            // file path. The helper is built inside the using block while that path exists.
            using(TemporaryFile tempFile = new TemporaryFile(".tmp"))
            {
                ms_enzymefile enzymeFile = new ms_enzymefile(search.ProjectConfigurationSettings.GetEnzymeFile());
                enzymeFile.setFileName(tempFile.FilePath);
                enzymeFile.save_file();
                // Assigned before commonInit, which keeps an existing helper instead of creating a
                // default one.
                aahelper_ = new ms_aahelper(search.PeptideSummary, tempFile.FilePath, search.ProjectManager.QuantitationSchemaFile, "http://www.unimod.org/xmlns/schema/unimod_2 " + search.ProjectManager.UnimodSchemaFile);
            }
            commonInit();
            // The default scan series are the table series that also appear in the user's
            // preferred series, in table order. For example, table {b, y, a} with preference {y,
            // b, immonium} gives {b, y}.
            tableSeries_ = searchOptions_.GetIonSeries();
            // build the default scan series collection based on the
            // users preferences of ion series when opened
            defaultScanSeries_ = new PurifierIonSeriesCollection();
            PurifierIonSeriesCollection userIs = preferences_.FragmentationPrefs.FragmentationOptions.GetIonSeries();
            foreach (PurifierIonSeries ps in tableSeries_) {
                if (userIs.InSet(ps))
                    defaultScanSeries_.AppendIon(ps);
            }
            // with search results we then want to show all the ions that are scored
            searchOptions_.IonsSeries = defaultScanSeries_.GetIonsSeries();
        }
        /// <summary>
        /// Same construction as from a Search but without enzyme files, so commonInit creates a
        /// default helper.
        /// </summary>
        public MSMSFragmentation(SearchOptions srchOptions, DistillerData2 prefs) {
            searchOptions_ = new SearchOptions(srchOptions);
            preferences_ = prefs;
            projectManager_ = preferences_.ProjectManager;
            ApplyPreferences();
            instrument_ = searchOptions_.Instrument;
            commonInit();
            tableSeries_ = searchOptions_.GetIonSeries();
            // build the default scan series collection based on the
            // users preferences of ion series when opened
            defaultScanSeries_ = new PurifierIonSeriesCollection();
            PurifierIonSeriesCollection userIs = preferences_.FragmentationPrefs.FragmentationOptions.GetIonSeries();
            foreach (PurifierIonSeries ps in tableSeries_) {
                if (userIs.InSet(ps))
                    defaultScanSeries_.AppendIon(ps);
            }
            // with search results we then want to show all the ions that are scored
            searchOptions_.IonsSeries = defaultScanSeries_.GetIonsSeries();
        }
        public MSMSFragmentation(FragmentT svdFrag, DistillerData2 prefs) {
            // searchOptions_ is still null during ApplyPreferences and commonInit here. commonInit
            // therefore skips its 2+/3+ check, and chargeState_ stays at 2 or the instrument cap.
            preferences_ = prefs;
            projectManager_ = preferences_.ProjectManager;
            ApplyPreferences();
            commonInit();
            name_ = svdFrag.Name;
            Label = svdFrag.Label;
            // Restored after commonInit, which would otherwise reset both charges to 1.
            nTermCharge_ = svdFrag.NTermCharge;
            cTermCharge_ = svdFrag.CTermCharge;
            searchOptions_ = new SearchOptions(svdFrag.SearchOptions);
            defaultScanSeries_ = new PurifierIonSeriesCollection(searchOptions_.GetIonSeries());
            // The table offers every series from the configuration files, while the default scan
            // series come from the saved search options.
            tableSeries_ = new PurifierIonSeriesCollection(preferences_.ProjectManager.MascotConfigFiles.AllIonsSeries);
            // The peptide is assigned last so that setupPeptide sees the restored search options
            // and helper.
            if (svdFrag.Peptide != null)
                Peptide = new PurifierPeptideInternal(svdFrag.Peptide, searchOptions_);
            else
                Peptide = new PurifierPeptideInternal(searchOptions_);
        }


        /// <summary>
        /// Calculates one series at one charge from the current native peptide. The charge is
        /// passed exactly as given, with no polarity sign applied. The mass ceiling comes from the
        /// MaxPeptideMass setting, defaulting to 110000.
        /// </summary>
        public ms_fragmentvector CalculateOneSeries(int sID, int charge) {
            ms_fragmentvector fv = new ms_fragmentvector();
            mserrs_.clearAllErrors();
            aahelper_.calcFragmentsEx(peptide_, sID, charge, 0, PurifierSettings.GetDefaultSettings().GetDoubleValue(PurifierSettings.SettingsNames_e.MaxPeptideMass, 110000), MASS_TYPE.MASS_TYPE_MONO, fv, mserrs_);
            return fv;
        }
        public FragmentationGlue Calculate(PeakList peaks) {
            FragmentationGlue fg = null;
            // Unwraps the native peak list and runs the main Calculate. If a project manager
            // exists, the result is also registered with its fragmentation manager.
            if (peaks == null)
                fg = Calculate((IPeakList2)null);
            else
                fg = Calculate(peaks.MdroPeakList as IPeakList2);

            if (projectManager_ != null)
                projectManager_.FragmentationManager.Add(fg);
            return fg;
            
        }
        public virtual FragmentationGlue Calculate(IPeakList2 peaks) {
            // Assigned first, so that chargeState_ and polarity_ match these peaks before any
            // charge is used.
            Peaks = peaks;
            FragmentationGlue fg = new FragmentationGlue();
            try {
                fg.FragmentTolerance = FragmentTolerance;
                if (peaks != null) {
                    // For example, cTermCharge_ 3 with chargeState_ 2 becomes 2. Above the loop's
                    // highest charge, no C-terminal fragment would ever reach the table.
                    if (cTermCharge_ > chargeState_)
                        cTermCharge_ = chargeState_;
                    if (nTermCharge_ > chargeState_)
                        nTermCharge_ = chargeState_;
                }
                fg.CTermCharge = CTermCharge;
                fg.NTermCharge = NTermCharge;
                fg.PrecursorMr = Peptide.MrCalc;
                // An MrCalc of -1 falls back to the mass calculated by the native peptide.
                if ((fg.PrecursorMr == -1) && (peptide_ != null))
                    fg.PrecursorMr = peptide_.getMrCalc();
                if (SelectedIons == null) {
                    SelectedIons = defaultScanSeries_;
                    // hardcode ion series when search results available
                    if (Peaks != null)
                        SelectedIons = searchOptions_.GetIonSeries();
                }
                // Wraps the peaks as m/z values with the fragment tolerance. CheckMass uses it to
                // find the observed peak matching a calculated fragment.
                MassList ml = new MassList(Peaks, FragmentTolerance, MassList.MASSTYPE.eMoverZ);
                Fragmentation fragmentation = new Fragmentation();
                fragmentation.Sequence = Sequence;
                fg.Fragmentation = fragmentation;
                foreach (PurifierIonSeries ionSeries in SelectedIons) {
                    // Charges run from 1 to chargeState_. Negative polarity flips the sign, so cs
                    // 2 is calculated as -2.
                    for (int cs = 1; cs <= chargeState_; ++cs) {
                        int actualcs = polarity_ == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg ? -cs : cs;
                        ms_fragmentvector fragments = new ms_fragmentvector();
                        aahelper_.calcFragmentsEx(peptide_, (int)ionSeries.MascotIonSeries, actualcs, 0, PurifierSettings.GetDefaultSettings().GetDoubleValue(PurifierSettings.SettingsNames_e.MaxPeptideMass, 110000), MASS_TYPE.MASS_TYPE_MONO, fragments, mserrs_);
                        
                        for (int idx = 0; idx < fragments.getNumberOfFragments(); idx++) {
                            ms_fragment fragment = fragments.getFragmentByNumber((uint)idx);
                            bool addIon = true;
                            // Matched-only series keep a fragment only when a peak matches it.
                            // Mass-marker series are checked as singly charged, whatever the loop
                            // charge.
                            if (ionSeries.ShowMatchedIonsOnly) {
                                int charge = actualcs;
                                if (ionSeries.ShowAsMassMarker)
                                    charge = 1;
                                int? massMarkID = null;
                                double? delta = null;
                                if (!ml.CheckMass(fragment.getMass(), charge, out massMarkID, out delta))
                                    addIon = false;
                            }
                            if (addIon) {
                                FragmentMark fragmark = new FragmentMark(fragment);
                                fragmark.NumDecimals = preferences_.GeneralPrefs.NumDeciScan;
                                fragmark.IonSeries = ionSeries;
                                fragmark.Label = Label;
                                fragmark.Tooltip = ToolTip;
                                fragmark.SetMassMarkOptions(MMLayout);
                                // Mass-marker fragments go to MassMarks at every charge, whether
                                // or not they match. All other fragments go to the table path.
                                if (ionSeries.ShowAsMassMarker)
                                    fragmentation.MassMarks.Add(fragmark);
                                else {
                                    int? massMarkID = null;
                                    double? delta = null;
                                    double observedMass = 0.0D;
                                    // The mass is checked again at the real charge to get the
                                    // matching peak's ID.
                                    if (ml.CheckMass(fragment.getMass(), actualcs, out massMarkID, out delta))
                                        observedMass = ml.GetPeak((int)massMarkID).MZRatio;
                                    FragmentIon frag = new FragmentIon();
                                    frag.Column = fragment.getColumn();
                                    frag.Series = ionSeries;
                                    // When matched, MoverZ holds the observed peak's m/z and
                                    // RealMoverZ the calculated mass. When unmatched, MoverZ holds
                                    // the calculated mass and RealMoverZ is 0.
                                    if (massMarkID.HasValue) {
                                        frag.PeakID = massMarkID.Value;
                                        frag.MoverZ = ml.GetPeak(massMarkID.Value).MZRatio;
                                        frag.RealMoverZ = fragment.getMass();
                                    } else {
                                        frag.RealMoverZ = 0.0D;
                                        frag.MoverZ = fragment.getMass();
                                    }
                                    frag.Description = fragmark.Label;
                                    frag.ToolTip = fragmark.Tooltip;
                                    // The table takes each terminal series at one charge only:
                                    // C-terminal series at cTermCharge_, N-terminal ones at
                                    // nTermCharge_. A series in neither group never enters the
                                    // table.
                                    if ((ionSeries.InGroup(PurifierIonSeries.GROUPS_e.GROUP_C_TERM)) && (cs == cTermCharge_))
                                        fragmentation.AddFragment(frag);
                                    else
                                        if ((ionSeries.InGroup(PurifierIonSeries.GROUPS_e.GROUP_N_TERM)) && (cs == nTermCharge_))
                                            fragmentation.AddFragment(frag);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Any exception is logged and the partly filled result is still returned.
                PurifierApiExtensionMethods.MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), ex, ms_loggingmonitor.Source_e.PURIFIER_API, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
            return fg;
        }
        #endregion
        #region "Protected Methods"
        protected virtual void commonInit() {
            // set the initial charge state to 1 and limit the display charge states to 2 at most.
            cTermCharge_ = 1;
            nTermCharge_ = 1;
            chargeState_ = 2;
            if (aahelper_ == null) {
                aahelper_ = new ms_aahelper();
            }
            // Replaces any earlier error collector with a new, empty one.
            mserrs_ = new ms_errs();
            polarity_ = mdroIonPolarity_e.mdroIonPolarityPos;
            // Search options that allow neither 2+ nor 3+ precursors limit fragments to charge 1.
            if ((searchOptions_ != null) && (!searchOptions_.IsCharged2Plus) && (!searchOptions_.IsCharged3Plus) && (chargeState_ > 1))
                chargeState_ = 1;
            // Loads masses from the configuration files, so preferences_ must be assigned before
            // this runs.
            aahelper_.setMasses(preferences_.ProjectManager.MascotConfigFiles.Masses);
        }

        protected virtual void setupPeptide() {
            // Makes sure the helper and error collector exist before a peptide is built.
            if (aahelper_ == null)
                commonInit();
            // A null peptide, or a type other than the two checked below, leaves sequence and
            // native peptide unchanged.
            if (internalPeptide_ != null)
            {
                // depending on the actual peptide type, we'll initialize things by calling
                // one of these methods.
                if (internalPeptide_ is PurifierPeptideInternal)
                    setupInternalPeptide();
                else if (internalPeptide_ is PurifierPeptideMascot) {
                    if (internalPeptide_.IsSpectralLibraryMatch)
                        setupMascotPeptideSL();
                    else
                        setupMascotPeptide();
                }
            }
        }
        private void setupMascotPeptideSL()
        {
            ms_modvector NTermModVec = new ms_modvector();
            ms_modvector CTermModVec = new ms_modvector();
            PurifierPeptideMascot pm = (this.Peptide as PurifierPeptideMascot);
            sequenceString_ = pm.Sequence;
            int sLen = sequenceString_.Length;

            mserrs_.clearAllErrors();
            vectori modpos = new vectori();
            vectori summpos = new vectori();
            if (peptideModVec_ != null)
                peptideModVec_.Clear();
            else
                peptideModVec_ = new vectori();
            if (peptideSummedVec_ != null)
                peptideSummedVec_.Clear();
            else
                peptideSummedVec_ = new vectori();

            // The sequence is rebuilt before the preparation step. If that step fails and the
            // method returns, sequence_ is updated but peptide_ keeps its earlier value.
            sequence_ = pm.GetPurifierSequence(null, null, preferences_.ProjectManager.MascotConfigFiles);

            // Get the modpos and summpos vectors properly with the spectral Library model.
            if (!pm.TryPrepareForFragmentsSL(pm.SearchResult.ProjectManager.MascotConfigFiles, CTermModVec, peptideModVec_, modpos, peptideSummedVec_, summpos))
                return;
        
            aahelper_.setAvailableModifications(NTermModVec, CTermModVec);
            if (aahelper_.isValid())
            {
                mserrs_.clearAllErrors();
                // The peptide spans residues 1 to sLen. Errors are logged rather than thrown.
                peptide_ = aahelper_.createPeptide(SequenceStr, sLen, 1, sLen, peptideModVec_, modpos, peptideSummedVec_, summpos, 0, MASS_TYPE.MASS_TYPE_MONO, mserrs_);
                if (mserrs_.getNumberOfErrors() > 0)
                {
                    PurifierApiInternalException apiEx = ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR.GenerateException(mserrs_.getLastErrorString(), mserrs_.getLastError());
                    PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.ERROR_, ms_loggingmonitor.Source_e.MS_PARSER, (int)apiEx.ErrorCode, apiEx.Message);
                }
            }
            // Keeps the managed wrappers reachable until the native calls above have finished with
            // the vectors they own.
            GC.KeepAlive(modpos);
            GC.KeepAlive(summpos);
            GC.KeepAlive(NTermModVec);
            GC.KeepAlive(CTermModVec);
        }
        /// <summary>
        /// Copies the native peptide from the Mascot result. The sequence is built with the
        /// search's fixed and variable modifications.
        /// </summary>
        private void setupMascotPeptide() {
            ms_modvector NTermModVec = null;
            ms_modvector CTermModVec = null;
            List<string> fixedMods = new List<string>();
            List<string> varMods = new List<string>();
            fixedMods.AddRange(searchOptions_.GetFixedModifications());
            varMods.AddRange(searchOptions_.GetVariableModifications());
            PurifierPeptideMascot pm = (this.Peptide as PurifierPeptideMascot);
            string comps = pm.ComponentStr;
            peptide_ = new ms_peptide(pm.MascotPeptide);
            sequence_ = pm.GetPurifierSequence(fixedMods, varMods, preferences_.ProjectManager.MascotConfigFiles);
            sequenceString_ = pm.Sequence;
        }
        private void setupInternalPeptide() {
            ms_modvector NTermModVec;
            var mods = searchOptions_.Modifications;

            // Builds the sequence, then asks the peptide for its N-terminal modification vector
            // and its position vector, which is stored in peptideModVec_.
            sequence_ = internalPeptide_.GetPurifierSequence(preferences_.ProjectManager.MascotConfigFiles);
            sequenceString_ = (this.Peptide as PurifierPeptideInternal).Sequence;
            (this.Peptide as PurifierPeptideInternal).PrepareForFragmentation(preferences_.ProjectManager.MascotConfigFiles, out NTermModVec, out peptideModVec_);

            ReadOnlyCollection<string> defFixedModifications = searchOptions_.GetFixedModifications();
            ms_modvector icNTermModVec = new ms_modvector();
            // Fixed modifications are looked up by name in the modifications file. Names that
            // return no modification are skipped.
            foreach (string modName in defFixedModifications) {
                ms_modification mod = preferences_.ProjectManager.MascotConfigFiles.ModFile.getModificationByName(modName);
                if (mod != null)
                    icNTermModVec.appendModification(mod);
            }
            aahelper_.setAvailableModifications(icNTermModVec, NTermModVec);

            if (aahelper_.isValid()) {
                int peptideLen = this.Peptide.Sequence.Length;
                mserrs_.clearAllErrors();
                // The neutral-loss vector is passed to createPeptide, and KeepAlive holds it until
                // that native call returns.
                vectori summedPos = this.Peptide.PrepareNeutralLossVector();
                peptide_ = aahelper_.createPeptide(this.Peptide.Sequence, peptideLen, 1, peptideLen, peptideModVec_, summedPos, 0, MASS_TYPE.MASS_TYPE_MONO, mserrs_);
                int numErrors = mserrs_.getNumberOfErrors();
                GC.KeepAlive(summedPos);
            }
        }
        #endregion

        /// <summary>
        /// Resets charges and polarity like commonInit, but takes masses from
        /// preferences_.GetMasses(). It neither replaces the error collector nor checks the search
        /// options.
        /// </summary>
        protected virtual void init() {
            // Reset to defaults.
            cTermCharge_ = 1;
            nTermCharge_ = 1;
            chargeState_ = 2;
            polarity_ = mdroapi.mdroIonPolarity_e.mdroIonPolarityPos;
            if (aahelper_ == null)
                aahelper_ = new ms_aahelper();
            aahelper_.setMasses(preferences_.GetMasses());
        }


        public void Dispose() {
            // Releases the native wrappers now and tells the garbage collector that no
            // finalization is needed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            // Each wrapper is disposed and set to null, so LastError and IsValid fall back to
            // their defaults. Calculate needs the helper and error collector, so it must run
            // before Dispose.
            if (disposing) {
                if (mserrs_ != null) {
                    mserrs_.Dispose();
                    mserrs_ = null;
                }
                if (peptideSummedVec_ != null) {
                    peptideSummedVec_.Dispose();
                    peptideSummedVec_ = null;
                }
                if (peptideModVec_ != null) {
                    peptideModVec_.Dispose();
                    peptideModVec_ = null;
                }
                if (aahelper_ != null) {
                    aahelper_.Dispose();
                    aahelper_ = null;
                }
                if (peptide_ != null) {
                    peptide_.Dispose();
                    peptide_ = null;
                }
            }
        }

		// Should be overridden in derived classes
		public virtual void ApplyPreferences() {
            // Only logs an informational message. Every constructor calls it before commonInit; in
            // the FragmentT constructor that is also before searchOptions_ is set.
            PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.INFO, ms_loggingmonitor.Source_e.PURIFIER_API, 263067, "base ApplyPreferences() method of MSMSFragmentation is being called.  This method does nothing and should be overridden as required.");
		}
    }

    /// <summary>
    /// Describes one ion series: a title, a bit set of terminus groups, the native series type and
    /// its display flags.
    /// </summary>
    public class PurifierIonSeries {
        public enum IonSeries_e {
            ionSeriesAmbiguous = -1,
            ionSeriesUnknown = 0,
            ionASeries = 1,
            ionBSeries = 2,
            ionCSeries = 3,
            ionXSeries = 4,
            ionYSeries = 5,
            ionZSeries = 6,
            ionZ1Series = 7,
            ionZ2Series = 8,
        }
        /// <summary>
        /// Bit values, combined into the long held in groups_.
        /// </summary>
        public enum GROUPS_e {
            GROUP_NONE = 0,
            GROUP_N_TERM = 1,
            GROUP_C_TERM = 2,
            GROUP_INTERNAL = 4,
        }
        // Internal representation.
        private String title_;
        private long groups_ = 0;
        private ms_fragmentationrules.FRAG_SERIES_TYPE mascotIonSeries_;
        private bool doublyCharged_;
        private bool showAsMassMarker_ = false;
        private bool showMatchedIonsOnly_ = false;
        public String Title {
            get { return title_; }
        }
        public bool DoublyCharged {
            get { return doublyCharged_; }
        }
        /// <summary>
        /// The only flag that can change after construction.
        /// </summary>
        public bool ShowAsMassMarker {
            get { return showAsMassMarker_; }
            set {
                if (showAsMassMarker_ != value)
                    showAsMassMarker_ = value;
            }
        }
        public bool ShowMatchedIonsOnly {
            get { return showMatchedIonsOnly_; }
        }
        public ms_fragmentationrules.FRAG_SERIES_TYPE MascotIonSeries {
            get {
                return mascotIonSeries_;
            }
        }
        public long Groups {
            get { return groups_; }
        }
        // Methods
        public PurifierIonSeries(string title, long groups, ms_fragmentationrules.FRAG_SERIES_TYPE ionsSeries, bool doublyCharged, bool showAsMassMarker, bool showMatchedIonsOnly) {
            title_ = title;
            groups_ = groups;
            mascotIonSeries_ = ionsSeries;
            doublyCharged_ = doublyCharged;
            showAsMassMarker_ = showAsMassMarker;
            showMatchedIonsOnly_ = showMatchedIonsOnly;
        }
        /// <summary>
        /// With a null source, every field keeps its default: no title, no groups and no flags.
        /// </summary>
        public PurifierIonSeries(PurifierIonSeries source) {
            if (source != null) {
                title_ = source.Title;
                groups_ = source.Groups;
                mascotIonSeries_ = source.MascotIonSeries;
                doublyCharged_ = source.DoublyCharged;
                showAsMassMarker_ = source.ShowAsMassMarker;
                showMatchedIonsOnly_ = source.ShowMatchedIonsOnly;
            }
        }
        /// <summary>
        /// Maps a native series type to its group and display flags, and uses the native
        /// description as the title. For example, FRAG_B_MINUS_H2O gives N-terminal, doubly charged
        /// and matched-only. FRAG_IMMONIUM gives internal, a matched-only mass marker that is not
        /// doubly charged.
        /// </summary>
        public static PurifierIonSeries ToPurifierIonSeries(ms_fragmentationrules.FRAG_SERIES_TYPE ionSeries) {
            int d = (int)ionSeries;
            string label = ms_fragmentationrules.getSeriesDescription(d);
            PurifierIonSeries.GROUPS_e g = PurifierIonSeries.GROUPS_e.GROUP_NONE;
            // Defaults for types not overridden below: doubly charged, shown in the table, every
            // ion kept.
            bool doublyCharged = true;
            bool showAsMassMarker = false;
            bool showMatchedIonsOnly = false;
            switch (d) {
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_IMMONIUM:
                    g = PurifierIonSeries.GROUPS_e.GROUP_INTERNAL;
                    doublyCharged = false;
                    showAsMassMarker = true;
                    showMatchedIonsOnly = true;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_A_SERIES:
                    g = PurifierIonSeries.GROUPS_e.GROUP_N_TERM;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_A_MINUS_NH3:
                    g = PurifierIonSeries.GROUPS_e.GROUP_N_TERM;
                    showMatchedIonsOnly = true;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_A_MINUS_H2O:
                    g = PurifierIonSeries.GROUPS_e.GROUP_N_TERM;
                    showMatchedIonsOnly = true;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_B_SERIES:
                    g = PurifierIonSeries.GROUPS_e.GROUP_N_TERM;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_B_MINUS_NH3:
                    g = PurifierIonSeries.GROUPS_e.GROUP_N_TERM;
                    showMatchedIonsOnly = true;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_B_MINUS_H2O:
                    g = PurifierIonSeries.GROUPS_e.GROUP_N_TERM;
                    showMatchedIonsOnly = true;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_C_SERIES:
                    g = PurifierIonSeries.GROUPS_e.GROUP_N_TERM;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_X_SERIES:
                    g = PurifierIonSeries.GROUPS_e.GROUP_C_TERM;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_SERIES:
                    g = PurifierIonSeries.GROUPS_e.GROUP_C_TERM;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_MINUS_NH3:
                    g = PurifierIonSeries.GROUPS_e.GROUP_C_TERM;
                    showMatchedIonsOnly = true;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_MINUS_H2O:
                    g = PurifierIonSeries.GROUPS_e.GROUP_C_TERM;
                    showMatchedIonsOnly = true;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_SERIES:
                    g = PurifierIonSeries.GROUPS_e.GROUP_C_TERM;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_INTERNAL_YB:
                    g = PurifierIonSeries.GROUPS_e.GROUP_INTERNAL;
                    doublyCharged = false;
                    showMatchedIonsOnly = true;
                    showAsMassMarker = true;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_INTERNAL_YA:
                    g = PurifierIonSeries.GROUPS_e.GROUP_INTERNAL;
                    doublyCharged = false;
                    showMatchedIonsOnly = true;
                    showAsMassMarker = true;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_PLUS_1:
                    g = PurifierIonSeries.GROUPS_e.GROUP_C_TERM;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_D_SERIES:
                    g = PurifierIonSeries.GROUPS_e.GROUP_N_TERM;
                    doublyCharged = false;
                    showMatchedIonsOnly = true;
                    showAsMassMarker = true;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_V_SERIES:
                    g = PurifierIonSeries.GROUPS_e.GROUP_C_TERM;
                    doublyCharged = false;
                    showMatchedIonsOnly = true;
                    showAsMassMarker = true;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_W_SERIES:
                    g = PurifierIonSeries.GROUPS_e.GROUP_C_TERM;
                    doublyCharged = false;
                    showMatchedIonsOnly = true;
                    showAsMassMarker = true;
                    break;
                case (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_PLUS_2:
                    g = PurifierIonSeries.GROUPS_e.GROUP_C_TERM;
                    break;
                default:
                    break;
            }
            // Types not listed in the switch leave the group at GROUP_NONE and yield null.
            if (g != PurifierIonSeries.GROUPS_e.GROUP_NONE) {
                return new PurifierIonSeries(label, (long)g, (ms_fragmentationrules.FRAG_SERIES_TYPE)d, doublyCharged, showAsMassMarker, showMatchedIonsOnly);
            }
            return null;
        }
        /// <summary>
        /// True when every bit of the group is set: groups 3 with GROUP_C_TERM (2) gives 3 &amp; 2
        /// = 2, so true. GROUP_NONE is 0 and always tests true.
        /// </summary>
        public bool InGroup(PurifierIonSeries.GROUPS_e group) {
            return ((groups_ & (long)group) == (long)group);
        }
        /// <summary>
        /// Counts every GROUPS_e value, GROUP_NONE included, which gives 4.
        /// </summary>
        public static Int32 GetNumberOfGroups() {
            return System.Enum.GetValues(typeof(GROUPS_e)).Length;
        }
        public static bool GetGroupInfo(Int32 index, ref String title, ref GROUPS_e groupId) {
            // Indices 0, 1 and 2 give the N-terminal, C-terminal and internal groups with their
            // resource titles. Any other index leaves both ref arguments unchanged and returns
            // false.
            switch (index)
            {
                case 0:
                    title = PurifierRes.IDS_ION_GROUP_NTERM;
                    groupId = GROUPS_e.GROUP_N_TERM;
                    break;
                case 1:
                    title = PurifierRes.IDS_ION_GROUP_CTERM;
                    groupId = GROUPS_e.GROUP_C_TERM;
                    break;
                case 2:
                    title = PurifierRes.IDS_ION_GROUP_INTERNAL;
                    groupId = GROUPS_e.GROUP_INTERNAL;
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
