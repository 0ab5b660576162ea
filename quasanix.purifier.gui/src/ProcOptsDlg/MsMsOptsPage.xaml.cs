/*
 * Binds a WPF page to the MS/MS processing options. msInitialise first subscribes the page's own
 * change handler and then loads every bindable property from MSMSProcessingOptions, so each loaded
 * value also runs the enable/disable and choice-list logic in thispage_PropertyChanged and
 * updatePrecursorChoices. ValidatePage tries the edited values on a copy of the options, so errors
 * thrown by the options object can be reported without touching the live settings. ApplyChanges
 * writes a value back only when its control is enabled. The enabled states are set by this page's
 * handlers and by MSMSPeakPickingPropertyChanged, which follows the peak picking page's fit
 * method.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using quasanix.msparser;
using mdroapi;
using PurifierApiExtensionMethods;
using MTL = quasanix.purifier.gui.resources.ProcOptsProps;

namespace quasanix.purifier.gui.ProcOptsDlg
{
    /// <summary>
    /// Interaction logic for MsMsOptsPage.xaml
    /// </summary>
    public partial class MsMsOptsPage : ProcessingTabBase
    {
        /// <summary>
        /// Localised label texts from the resource class, exposed as properties so the XAML can
        /// bind headers to them.
        /// </summary>
        public string PrecursorChargeHeader { get { return MTL.IDS_PRECURSOR_CHARGE; } }
        public string FirstChoiceHeader { get { return MTL.IDS_FIRST_CHOICE; } }
        public string SecondChoiceHeader { get { return MTL.IDS_SECOND_CHOICE; } }
        public string ThirdChoiceHeader { get { return MTL.IDS_THIRD_CHOICE; } }
        public string UsePrecursorAsMaxHeader { get { return MTL.IDS_USE_PRECURSOR_AS_MAX; } }
        public string DefaultChargeRangeHeader { get { return MTL.IDS_DEFAULT_CHARGE_RANGE; } }
        public string ToHeader { get { return MTL.IDS_TO; } }
        public string IgnoreSinglyChargedHeader { get { return MTL.IDS_IGNORE_SINGLY_CHARGED; } }
        public string PrecursorSelectionHeader { get { return MTL.IDS_PRECURSOR_SELECTION; } }
        public string PrecursorTolHeader { get { return MTL.IDS_SEARCH_WITHIN_MZ_TOL; } }
        public string DaHeader { get { return MTL.IDS_DA; } }
        public string RedeterminePrecursorsHeader { get { return MTL.IDS_REDETERMINE_PRECURSOR_MZ; } }
        public string MaxNoPrecursorsHeader { get { return MTL.IDS_MAX_PRECURSOR_VALUES; } }

        public MsMsOptsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When this becomes true, thispage_PropertyChanged disables the maximum charge spinner.
        /// ValidatePage then ignores a base validation error on that spinner.
        /// </summary>
        private bool usePrecursorAsMax_;
        public bool IsUsePrecursorAsMax
        {
            get { return usePrecursorAsMax_; }
            set
            {
                if (usePrecursorAsMax_ != value)
                {
                    usePrecursorAsMax_ = value;

                    raisePropertyChanged(nameof(IsUsePrecursorAsMax));
                }
            }
        }

        /// <summary>
        /// msInitialise fills each list with file, survey scan and a default entry. The default
        /// entry has a null Item2, meaning use the default charges. updatePrecursorChoices then
        /// rebuilds the second and third lists from the choice made above them.
        /// </summary>
        public ObservableCollection<Tuple<string, mdroChargeSource_e?>> PrecursorChargeFirstChoices { get; } = new ObservableCollection<Tuple<string, mdroChargeSource_e?>>();
        public ObservableCollection<Tuple<string, mdroChargeSource_e?>> PrecursorChargeSecondChoices { get; } = new ObservableCollection<Tuple<string, mdroChargeSource_e?>>();
        public ObservableCollection<Tuple<string, mdroChargeSource_e?>> PrecursorChargeThirdChoices { get; } = new ObservableCollection<Tuple<string, mdroChargeSource_e?>>();

        /// <summary>
        /// The setters below compare tuples with != on Tuple, which is reference inequality. Any
        /// new tuple instance counts as a change, even if it has the same contents, and raises the
        /// notification.
        /// </summary>
        Tuple<string, mdroChargeSource_e?> firstChoice_, secondChoice_, thirdChoice_;
        public Tuple<string, mdroChargeSource_e?> PrecursorChargeFirstChoice
        {
            get { return firstChoice_; }
            set
            {
                if (firstChoice_ != value)
                {
                    firstChoice_ = value;

                    raisePropertyChanged(nameof(PrecursorChargeFirstChoice));
                }
            }
        }
        public Tuple<string, mdroChargeSource_e?> PrecursorChargeSecondChoice
        {
            get { return secondChoice_; }
            set
            {
                if (secondChoice_ != value)
                {
                    secondChoice_ = value;

                    raisePropertyChanged(nameof(PrecursorChargeSecondChoice));
                }
            }
        }
        public Tuple<string, mdroChargeSource_e?> PrecursorChargeThirdChoice
        {
            get { return thirdChoice_; }
            set
            {
                if (thirdChoice_ != value)
                {
                    thirdChoice_ = value;

                    raisePropertyChanged(nameof(PrecursorChargeThirdChoice));
                }
            }
        }

        /// <summary>
        /// Kept no greater than the maximum by thispage_PropertyChanged. For example, setting the
        /// minimum to 4 while the maximum is 3 raises the maximum to 4.
        /// </summary>
        private short minPrecursorDefaultCharge_;
        public short MinPrecursorDefaultCharge
        {
            get { return minPrecursorDefaultCharge_; }
            set
            {
                if (minPrecursorDefaultCharge_ != value)
                {
                    minPrecursorDefaultCharge_ = value;

                    raisePropertyChanged(nameof(MinPrecursorDefaultCharge));
                }
            }
        }
        /// <summary>
        /// Kept no less than the minimum. Setting this to 2 while the minimum is 3 lowers the
        /// minimum to 2.
        /// </summary>
        private short maxPrecursorDefaultCharge_;
        public short MaxPrecursorDefaultCharge
        {
            get { return maxPrecursorDefaultCharge_; }
            set
            {
                if (maxPrecursorDefaultCharge_ != value)
                {
                    maxPrecursorDefaultCharge_ = value;

                    raisePropertyChanged(nameof(MaxPrecursorDefaultCharge));
                }
            }
        }

        private bool ignoreSinglyChargedPrecursors_;
        public bool IgnoreSinglyChargedPrecursors
        {
            get { return ignoreSinglyChargedPrecursors_; }
            set
            {
                if (ignoreSinglyChargedPrecursors_ != value)
                {
                    ignoreSinglyChargedPrecursors_ = value;

                    raisePropertyChanged(nameof(IgnoreSinglyChargedPrecursors));
                }
            }
        }

        /// <summary>
        /// Held as text so the text box can hold unparsed input. ValidatePage parses it with
        /// TryParse and ApplyChanges with Double.Parse.
        /// </summary>
        private string precursorMzTolerance_;
        public string PrecursorMZTolerance
        {
            get { return precursorMzTolerance_; }
            set
            {
                if (precursorMzTolerance_ != value)
                {
                    precursorMzTolerance_ = value;

                    raisePropertyChanged(nameof(PrecursorMZTolerance));
                }
            }
        }

        private bool redeterminePrecursorMz_;
        public bool IsRedeterminePrecursorMZ
        {
            get { return redeterminePrecursorMz_; }
            set
            {
                if (redeterminePrecursorMz_ != value)
                {
                    redeterminePrecursorMz_ = value;

                    raisePropertyChanged(nameof(IsRedeterminePrecursorMZ));
                }
            }
        }

        /// <summary>
        /// Used as the upper bound of the precursor peak count range, whose lower bound is always 1
        /// in this page.
        /// </summary>
        private int maxNoPrecursors_;
        public int MaxNoPrecursors
        {
            get { return maxNoPrecursors_; }
            set
            {
                if (maxNoPrecursors_ != value)
                {
                    maxNoPrecursors_ = value;

                    raisePropertyChanged(nameof(MaxNoPrecursors));
                }
            }
        }

        /// <summary>
        /// Assigning new options stores them in the base class. If the tab type is already MSMS,
        /// the controls are reloaded here through msInitialise; otherwise this setter only assigns
        /// TabType.
        /// </summary>
        public override IProcessingOptions ProcessingOptions
        {
            get
            {
                return base.ProcessingOptions;
            }
            set
            {
                base.ProcessingOptions = value;

                if (TabType != ProcessingTabType_e.MSMS)
                {
                    TabType = ProcessingTabType_e.MSMS;
                }
                else
                {
                    msInitialise();
                }
            }
        }

        /// <summary>
        /// A base validation failure is accepted only when it points at the maximum charge spinner
        /// while use-precursor-as-max is on, because that spinner is disabled then. Every other
        /// base failure returns false with the element the base class chose.
        /// </summary>
        public override bool ValidatePage(out UIElement errorElement)
        {
            if (!base.ValidatePage(out errorElement))
            {
                if (errorElement != seMaxCharge_ || !IsUsePrecursorAsMax)
                {
                    return false;
                }
            }

            // The checks below assign values to a copy. If the options object throws for an
            // invalid value, the live options are left unchanged and the exception message becomes
            // the warning.
            var procOpts = (procOpts_ as ProcessingOptions).Copy();
            try
            {
                // The range is passed as a two-element object array, minimum then maximum. A
                // rejected range puts the error on the minimum spinner.
                procOpts.MSMS.PrecursorDefaultCharges = new object[] { MinPrecursorDefaultCharge, MaxPrecursorDefaultCharge };
            }
            catch (Exception e)
            {
                Utilities.GUIUtils.DisplayWarningMessage(e.Message, true);
                errorElement = seMinDefaultPrecursorCharge_;
                return false;
            }

            try
            {
                // The current text box text is copied into the property first, so the value parsed
                // here and later parsed in ApplyChanges is what is on screen. TryParse uses the
                // current culture.
                PrecursorMZTolerance = tbPrecursorTol_.Text;
                double d;
                if (Double.TryParse(PrecursorMZTolerance, out d))
                {
                    procOpts.MSMS.PrecursorMZTolerance = d;
                }
                else
                {
                    // Text that doesn't parse is turned into an exception so it takes the same
                    // warning path as a value the options object rejects.
                    throw new Exception(String.Format(MTL.ERR_NOT_NUMERIC_VALUE, PrecursorMZTolerance));
                }
            }
            catch (Exception e)
            {
                Utilities.GUIUtils.DisplayWarningMessage(e.Message, true);
                errorElement = tbPrecursorTol_;
                return false;
            }

            try
            {
                // Checked only when redetermination is on and the copy supports
                // IMSMSProcessingOptions4. Otherwise MaxNoPrecursors is not validated.
                if (IsRedeterminePrecursorMZ)
                {
                    if (procOpts.MSMS is IMSMSProcessingOptions4)
                    {
                        (procOpts.MSMS as IMSMSProcessingOptions4).SetPrecursorPeakCountRange(1, MaxNoPrecursors);
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.GUIUtils.DisplayWarningMessage(e.Message, true);
                errorElement = seMaxNoPrecursors_;
                return false;
            }


            return true;
        }

        /// <summary>
        /// Each option is written only if its control is enabled, so options disabled for the
        /// current fit method keep their previous values. Double.Parse and Int32.Parse throw on
        /// unparseable text, so those texts must already be valid when this runs.
        /// </summary>
        public override void ApplyChanges()
        {
            if (rbTakeCentroids_.IsEnabled)
            {
                MSMSProcessingOptions.AlwaysUncentroid = IsTransformIntoProfile;
                if (IsTransformIntoProfile)
                {
                    MSMSProcessingOptions.UncentroidingHalfWidth = Double.Parse(PeakHalfWidth);
                    MSMSProcessingOptions.UncentroidingPointsPerDa = Int32.Parse(PointsPerDa);
                }
            }

            if (cbPreferredType.IsEnabled)
            {
                MSMSProcessingOptions.PreferredSpectrumFormat = PreferredType.Item2;
            }

            if (seMaxCharge_.IsEnabled)
            {
                MSMSProcessingOptions.MaxPeakCharge = MaximumCharge;
            }

            if (cbUsePrecursorAsMaximum_.IsEnabled)
            {
                MSMSProcessingOptions.UsePrecursorAsMaxCharge = IsUsePrecursorAsMax;
            }

            // Builds the charge source list from the leading non-default choices. First File and
            // second SurveyScan give [File, SurveyScan]. First File and second default give
            // [File]. First default gives an empty array. The third choice is not read; after
            // updatePrecursorChoices its list holds only the default entry.
            if (cbFirstChoice_.IsEnabled)
            {
                int numOptions = 0;

                if (PrecursorChargeFirstChoice.Item2 != null)
                {
                    numOptions++;
                }

                if (cbSecondChoice_.IsEnabled)
                {
                    if (PrecursorChargeSecondChoice.Item2 != null)
                    {
                        numOptions++;
                    }
                }

                // The second slot is used only when numOptions reaches 2, so a default second
                // choice never has .Value read.
                object[] options = new object[numOptions];
                if (options.Length > 0)
                {
                    options[0] = PrecursorChargeFirstChoice.Item2.Value;
                    if (options.Length > 1)
                    {
                        options[1] = PrecursorChargeSecondChoice.Item2.Value;
                    }
                }
                MSMSProcessingOptions.PrecursorChargeSources = options;
            }

            if (tbMinimumNumber_.IsEnabled)
            {
                MSMSProcessingOptions.MinPeakCount = Int32.Parse(MinimumNumber);
            }

            if (cbIgnoreSingleChargePrecursors_.IsEnabled)
            {
                MSMSProcessingOptions.IgnoreSingleChargedPrecursor = IgnoreSinglyChargedPrecursors;
            }

            if (seMinDefaultPrecursorCharge_.IsEnabled)
            {
                MSMSProcessingOptions.SetPrecursorDefaultChargeRange(MinPrecursorDefaultCharge, MaxPrecursorDefaultCharge);

                // Min of 1 can conflict with the ignore singly charged so sort out here rather than wait for Precifarm communications
                if (MinPrecursorDefaultCharge == 1)
                {
                    MSMSProcessingOptions.IgnoreSingleChargedPrecursor = false;
                }
            }

            if (tbPrecursorTol_.IsEnabled)
            {
                MSMSProcessingOptions.PrecursorMZTolerance = Double.Parse(PrecursorMZTolerance);
            }

            // The peak count range is written only when redetermination is on. Turning it off
            // leaves the stored range as it was.
            if (cbIsRedeterminePrecursorMZ_.IsEnabled)
            {
                MSMSProcessingOptions.RedeterminePrecursorMZ = IsRedeterminePrecursorMZ;
                if (IsRedeterminePrecursorMZ)
                {
                    MSMSProcessingOptions.SetPrecursorPeakCountRange(1, MaxNoPrecursors);
                }
            }

            if (cbAggregation_.IsEnabled)
            {
                MSMSProcessingOptions.AggregationMethod = AggregationMethod.Item2;
            }
        }

        #region PeakPicking linkage
        /// <summary>
        /// Handler for the peak picking page's change notifications, with that page as the sender.
        /// Only a FitMethod change is handled. Fit methods not listed in the switch leave all
        /// enabled states unchanged.
        /// </summary>
        internal void MSMSPeakPickingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PeakPickingOptsPage.FitMethod))
            {
                switch ((sender as PeakPickingOptsPage).FitMethod)
                {
                    case mdroPeakFitMethod_e.mdroPeakFitMethodSingle:
                    case mdroPeakFitMethod_e.mdroPeakFitMethodIsotope:
                        rbTakeCentroids_.IsEnabled = true;
                        rbTransformToProfile_.IsEnabled = true;
                        // Re-raising IsTakeCentroid reruns thispage_PropertyChanged. That sets the
                        // half-width and points-per-Da controls to match the current
                        // centroid/profile choice, instead of leaving them disabled from a vendor
                        // method.
                        raisePropertyChanged(nameof(IsTakeCentroid));
                        cbPreferredType.IsEnabled = true;
                        lbPreferredType_.IsEnabled = true;
                        cbUsePrecursorAsMaximum_.IsEnabled = true;
                        // The maximum charge controls stay disabled while the precursor charge is
                        // used as the maximum, matching thispage_PropertyChanged.
                        if (!IsUsePrecursorAsMax)
                        {
                            lbMaxCharge_.IsEnabled = true;
                            seMaxCharge_.IsEnabled = true;
                        }

                        reenableAfterVendorMSE();
                        break;

                    // Wiff data disables the centroid, preferred type and charge limit options,
                    // but keeps the precursor options available.
                    case mdroPeakFitMethod_e.mdroPeakFitMethodVendorAnalystWiff:
                        disableCommonVendorOptions();
                        reenableAfterVendorMSE();
                        break;

                    // MSE disables the same common options and also every precursor charge,
                    // tolerance, redetermination and aggregation control. ApplyChanges then leaves
                    // all of those options untouched.
                    case mdroPeakFitMethod_e.mdroPeakFitMethodVendorMassLynxMSE:
                        disableCommonVendorOptions();

                        // MSE combiner disables these, looked they could be turned off automatically in Distiller,
                        // but might as well do if MSE spectra are detected/available, explicitly
                        lbFirstChoice_.IsEnabled = false;
                        lbSecondChoice_.IsEnabled = false;
                        lbThirdChoice_.IsEnabled = false;
                        cbFirstChoice_.IsEnabled = false;
                        cbSecondChoice_.IsEnabled = false;
                        cbThirdChoice_.IsEnabled = false;
                        lbDefaultPrecursorCharge_.IsEnabled = false;
                        seMinDefaultPrecursorCharge_.IsEnabled = false;
                        seMaxDefaultPrecursorCharge_.IsEnabled = false;
                        lbTo_.IsEnabled = false;
                        cbIgnoreSingleChargePrecursors_.IsEnabled = false;
                        lbPrecursorTol_.IsEnabled = false;
                        tbPrecursorTol_.IsEnabled = false;
                        lbDa_.IsEnabled = false;
                        cbIsRedeterminePrecursorMZ_.IsEnabled = false;
                        lbMaxNoPrecursors_.IsEnabled = false;
                        seMaxNoPrecursors_.IsEnabled = false;
                        lbAggregation_.IsEnabled = false;
                        cbAggregation_.IsEnabled = false;
                        break;
                }
            }
        }
        #endregion

        #region Overidden subroutines
        /// <summary>
        /// Hand this page's controls to the base class so its shared logic works on the MS/MS
        /// controls.
        /// </summary>
        protected override TextBox GetPeakHalfWidthTextBox() { return tbPeakHalfWidth_; }
        protected override TextBox GetPointsPerDaTextBox() { return tbPointsPerDa_; }
        protected override TextBox GetPeaksMinimumNumberTextBox() { return tbMinimumNumber_; }
        protected override UIElement GetPeaksMaximumChargeUIElement() { return seMaxCharge_; }
        #endregion

        /// <summary>
        /// Removing before adding leaves exactly one subscription, however often this runs.
        /// Subscribing before the assignments below makes each changed value update the dependent
        /// controls. Setters raise only on an actual change, so a value equal to the stored one
        /// does not rerun the handler.
        /// </summary>
        protected override void msInitialise()
        {
            PropertyChanged -= thispage_PropertyChanged;
            PropertyChanged += thispage_PropertyChanged;

            IsTakeCentroid = !MSMSProcessingOptions.AlwaysUncentroid;
            PeakHalfWidth = MSMSProcessingOptions.UncentroidingHalfWidth.ToString();
            PointsPerDa = MSMSProcessingOptions.UncentroidingPointsPerDa.ToString();
            // FirstOrDefault gives null when no listed type matches the stored format. The same
            // applies to the aggregation lookup below.
            PreferredType = PreferredTypes.Where(t => (t.Item2 == MSMSProcessingOptions.PreferredSpectrumFormat)).FirstOrDefault();
            MinimumNumber = MSMSProcessingOptions.MinPeakCount.ToString();
            MaximumCharge = MSMSProcessingOptions.MaxPeakCharge;

            // Rebuilt on every load so repeated initialisation does not duplicate entries.
            AggregationMethods.Clear();
            AggregationMethods.Add(new Tuple<string, mdroAggregationMethod_e>(MTL.IDS_NONE, mdroAggregationMethod_e.mdroAggregationMethodNone));
            AggregationMethods.Add(new Tuple<string, mdroAggregationMethod_e>(MTL.IDS_TIME_DOMAIN, mdroAggregationMethod_e.mdroAggregationMethodTimeDomain));
            AggregationMethod = AggregationMethods.Where(a => (a.Item2 == MSMSProcessingOptions.AggregationMethod)).FirstOrDefault();

            IsUsePrecursorAsMax = MSMSProcessingOptions.UsePrecursorAsMaxCharge;

            PrecursorChargeFirstChoices.Clear();
            PrecursorChargeSecondChoices.Clear();
            PrecursorChargeThirdChoices.Clear();
            // Each of the three lists gets file, survey scan and default, in that order. The
            // second and third lists are then reshaped as the selections below fire
            // updatePrecursorChoices.
            for (int choiceNo = 0; choiceNo < 3; ++choiceNo)
            {
                ObservableCollection<Tuple<string, mdroChargeSource_e?>> coll;
                switch (choiceNo)
                {
                    case 0:
                        coll = PrecursorChargeFirstChoices;
                        break;

                    case 1:
                        coll = PrecursorChargeSecondChoices;
                        break;

                    default:
                        coll = PrecursorChargeThirdChoices;
                        break;
                }


                coll.Add(toComboBoxTuple(mdroChargeSource_e.mdroChargeSourceFile));
                coll.Add(toComboBoxTuple(mdroChargeSource_e.mdroChargeSourceSurveyScan));
                coll.Add(toComboBoxTuple(null));
            }

            // Example with stored sources [SurveyScan, File]. Setting the first choice to
            // SurveyScan rebuilds the second list as [File, default] and selects default. Setting
            // the second choice then finds File in that new list, which gives the third list a
            // single default entry. A stored third source finds no match there, because the lookup
            // needs HasValue. Entries past the third are ignored.
            var selectedOptions = (Array)MSMSProcessingOptions.PrecursorChargeSources;
            if (selectedOptions.Length > 0)
            {
                for (int index = 0; index < selectedOptions.Length; ++index)
                {
                    var src = (mdroChargeSource_e)selectedOptions.GetValue(index);
                    if (index == 0)
                    {
                        PrecursorChargeFirstChoice = PrecursorChargeFirstChoices.Where(c => c.Item2.HasValue && c.Item2.Value == src).FirstOrDefault();
                    }
                    else if (index == 1)
                    {
                        PrecursorChargeSecondChoice = PrecursorChargeSecondChoices.Where(c => c.Item2.HasValue && c.Item2.Value == src).FirstOrDefault();
                    }
                    else if (index == 2)
                    {
                        PrecursorChargeThirdChoice = PrecursorChargeThirdChoices.Where(c => c.Item2.HasValue && c.Item2.Value == src).FirstOrDefault();
                    }
                }
            }
            else
            {
                // No stored sources selects the default entry as first choice.
                // updatePrecursorChoices then disables the second and third choices.
                PrecursorChargeFirstChoice = PrecursorChargeFirstChoices.Where(option => !option.Item2.HasValue).FirstOrDefault();
            }

            // The minimum is assigned first. If it exceeds the stored maximum, the handler raises
            // the maximum to match, and the next line then sets the real maximum. For example, an
            // old range of 1..2 loading 3..4 passes through 3..3.
            MinPrecursorDefaultCharge = MSMSProcessingOptions.MinPrecursorDefaultCharge;
            MaxPrecursorDefaultCharge = MSMSProcessingOptions.MaxPrecursorDefaultCharge;
            IgnoreSinglyChargedPrecursors = MSMSProcessingOptions.IgnoreSingleChargedPrecursor;
            PrecursorMZTolerance = MSMSProcessingOptions.PrecursorMZTolerance.ToString();
            IsRedeterminePrecursorMZ = MSMSProcessingOptions.RedeterminePrecursorMZ;
            MaxNoPrecursors = MSMSProcessingOptions.MaxPrecursorPeakCount;
        }

        /// <summary>
        /// Null maps to the use-default-charges label. File maps to the file label. Any other value
        /// gets the survey scan label.
        /// </summary>
        Tuple<string, mdroChargeSource_e?> toComboBoxTuple(mdroChargeSource_e? e)
        {
            if (e == null)
            {
                return new Tuple<string, mdroChargeSource_e?>(MTL.IDS_USE_DEFAULT_CHARGES, null);
            }

            else if (e == mdroChargeSource_e.mdroChargeSourceFile)
            {
                return new Tuple<string, mdroChargeSource_e?>(MTL.IDS_CHARGE_SOURCE_FILE, e);
            }

            return new Tuple<string, mdroChargeSource_e?>(MTL.IDS_CHARGE_SOURCE_SURVEY, e);
        }

        /// <summary>
        /// Runs for this page's own property changes, including those raised while msInitialise
        /// loads values, and keeps control states and dependent values in step.
        /// </summary>
        void thispage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsTakeCentroid))
            {
                lbPeakHalfWidth_.IsEnabled = !IsTakeCentroid;
                tbPeakHalfWidth_.IsEnabled = !IsTakeCentroid;
                lbPointsPerDa_.IsEnabled = !IsTakeCentroid;
                tbPointsPerDa_.IsEnabled = !IsTakeCentroid;
            }
            else if (e.PropertyName == nameof(IsUsePrecursorAsMax))
            {
                // The maximum charge spinner is enabled only while the precursor charge is not
                // used as the maximum.
                seMaxCharge_.IsEnabled = !IsUsePrecursorAsMax;
            }
            else if (e.PropertyName == nameof(PrecursorChargeFirstChoice) ||
                e.PropertyName == nameof(PrecursorChargeSecondChoice) ||
                e.PropertyName == nameof(PrecursorChargeThirdChoice))
            {
                updatePrecursorChoices(e.PropertyName);
            }
            else if (e.PropertyName == nameof(MinPrecursorDefaultCharge))
            {
                // A minimum default charge of 1 makes ignore-singly-charged meaningless in this
                // page, so its checkbox is disabled. ApplyChanges also forces that option off in
                // this case.
                if (MinPrecursorDefaultCharge == 1)
                {
                    cbIgnoreSingleChargePrecursors_.IsEnabled = false;
                }
                else
                {
                    cbIgnoreSingleChargePrecursors_.IsEnabled = true;
                }
                // Each correction sets the two values equal. The notification it raises therefore
                // finds nothing more to correct, and the pair cannot loop.
                if (MinPrecursorDefaultCharge > MaxPrecursorDefaultCharge)
                {
                    MaxPrecursorDefaultCharge = MinPrecursorDefaultCharge;
                }
            }
            else if (e.PropertyName == nameof(MaxPrecursorDefaultCharge))
            {
                if (MaxPrecursorDefaultCharge < MinPrecursorDefaultCharge)
                {
                    MinPrecursorDefaultCharge = MaxPrecursorDefaultCharge;
                }
            }
            else if (e.PropertyName == nameof(IsRedeterminePrecursorMZ))
            {
                lbMaxNoPrecursors_.IsEnabled = IsRedeterminePrecursorMZ;
                seMaxNoPrecursors_.IsEnabled = IsRedeterminePrecursorMZ;
            }
        }

        /// <summary>
        /// Rebuilds the lists below a changed precursor charge choice. Assigning a choice here
        /// raises another notification, which calls this method again for the next level. Changing
        /// the first choice can therefore cascade through the second to the third.
        /// </summary>
        void updatePrecursorChoices(string property)
        {
            try
            {
                if (property == nameof(PrecursorChargeFirstChoice))
                {
                    // Any change of the first choice resets everything below it. The third choice
                    // stays disabled until a non-default second choice enables it again.
                    PrecursorChargeSecondChoices.Clear();
                    PrecursorChargeThirdChoices.Clear();
                    cbThirdChoice_.IsEnabled = false;
                    lbThirdChoice_.IsEnabled = false;
                    PrecursorChargeThirdChoice = null;

                    if ((PrecursorChargeFirstChoice == null) && (PrecursorChargeFirstChoices.Count == 0))
                    {
                        // Can get into to this state when the vendor changes and there's none of the sources possible
                        return;
                    }

                    // A default first choice leaves no fallback to pick, so the second choice is
                    // disabled and cleared. Its null value makes the second branch below skip.
                    if (PrecursorChargeFirstChoice.Item2 == null)
                    {
                        cbSecondChoice_.IsEnabled = false;
                        lbSecondChoice_.IsEnabled = false;
                        PrecursorChargeSecondChoice = null;
                    }
                    else
                    {
                        cbSecondChoice_.IsEnabled = true;
                        lbSecondChoice_.IsEnabled = true;
                        // The second list offers only the source not already chosen. File as first
                        // gives SurveyScan, and SurveyScan as first gives File, plus the default,
                        // which is selected.
                        var firstType = (PrecursorChargeFirstChoice.Item2 == mdroChargeSource_e.mdroChargeSourceFile ? mdroChargeSource_e.mdroChargeSourceSurveyScan : mdroChargeSource_e.mdroChargeSourceFile);
                        PrecursorChargeSecondChoices.Add(toComboBoxTuple(firstType));
                        mdroChargeSource_e? nullValue = null;
                        var nullTuple = toComboBoxTuple(nullValue);
                        PrecursorChargeSecondChoices.Add(nullTuple);
                        PrecursorChargeSecondChoice = nullTuple;
                    }

                    if (PrecursorChargeFirstChoice.Item2 == mdroChargeSource_e.mdroChargeSourceSurveyScan)
                    {
                        // Make text fit when there's three option prompts on the screen so it's readable but doesn't overbrim into the next one's label
                        cbFirstChoice_.FontSize = 11;
                    }
                    else
                    {
                        cbFirstChoice_.FontSize = 12;
                    }
                }
                else if (property == nameof(PrecursorChargeSecondChoice) && (PrecursorChargeSecondChoice != null))
                {
                    // A default second choice disables the third. Otherwise the third list holds
                    // only the default entry, because both sources are already used by the first
                    // two choices.
                    if (PrecursorChargeSecondChoice.Item2 == null)
                    {
                        cbThirdChoice_.IsEnabled = false;
                        lbThirdChoice_.IsEnabled = false;
                        PrecursorChargeThirdChoices.Clear();
                        PrecursorChargeThirdChoice = null;
                    }
                    else
                    {
                        cbThirdChoice_.IsEnabled = true;
                        lbThirdChoice_.IsEnabled = true;
                        mdroChargeSource_e? nullValue = null;
                        var nullTuple = toComboBoxTuple(nullValue);
                        PrecursorChargeThirdChoices.Add(nullTuple);
                        PrecursorChargeThirdChoice = nullTuple;
                    }

                    if (PrecursorChargeSecondChoice.Item2 == mdroChargeSource_e.mdroChargeSourceSurveyScan)
                    {
                        // Make text fit when there's two option prompts on the screen so it's readable but doesn't overbrim into the next one's label
                        cbSecondChoice_.FontSize = 11;
                    }
                    else
                    {
                        cbSecondChoice_.FontSize = 12;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so a failure here does not escape the
                // property change notification.
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.SourceGui);
            }
        }

        /// <summary>
        /// Shared by both vendor fit methods. It disables only the centroid, preferred type and
        /// charge limit controls and leaves the precursor group alone.
        /// </summary>
        void disableCommonVendorOptions()
        {
            rbTakeCentroids_.IsEnabled = false;
            rbTransformToProfile_.IsEnabled = false;
            lbPeakHalfWidth_.IsEnabled = false;
            tbPeakHalfWidth_.IsEnabled = false;
            lbPointsPerDa_.IsEnabled = false;
            tbPointsPerDa_.IsEnabled = false;
            cbPreferredType.IsEnabled = false;
            lbPreferredType_.IsEnabled = false;
            lbMaxCharge_.IsEnabled = false;
            seMaxCharge_.IsEnabled = false;
            cbUsePrecursorAsMaximum_.IsEnabled = false;
        }

        /// <summary>
        /// The second and third choices are enabled only when their lists have entries. An empty
        /// list means the choice above is default or unset, so the current choice chain is kept.
        /// </summary>
        void reenableAfterVendorMSE()
        {
            lbFirstChoice_.IsEnabled = true;
            lbSecondChoice_.IsEnabled = (PrecursorChargeSecondChoices.Count > 0);
            lbThirdChoice_.IsEnabled = (PrecursorChargeThirdChoices.Count > 0);
            cbFirstChoice_.IsEnabled = true;
            cbSecondChoice_.IsEnabled = (PrecursorChargeSecondChoices.Count > 0);
            cbThirdChoice_.IsEnabled = (PrecursorChargeThirdChoices.Count > 0);

            lbDefaultPrecursorCharge_.IsEnabled = true;
            seMinDefaultPrecursorCharge_.IsEnabled = true;
            seMaxDefaultPrecursorCharge_.IsEnabled = true;
            lbTo_.IsEnabled = true;
            cbIgnoreSingleChargePrecursors_.IsEnabled = true;

            lbPrecursorTol_.IsEnabled = true;
            tbPrecursorTol_.IsEnabled = true;
            lbDa_.IsEnabled = true;
            cbIsRedeterminePrecursorMZ_.IsEnabled = true;
            lbAggregation_.IsEnabled = true;
            cbAggregation_.IsEnabled = true;

            // These notifications rerun thispage_PropertyChanged. The ignore-singly-charged
            // checkbox is disabled again if the minimum is 1, overriding the enable above. The
            // maximum precursor count controls, which this method does not set, follow the
            // redetermine setting.
            raisePropertyChanged(nameof(MinPrecursorDefaultCharge));
            raisePropertyChanged(nameof(IsRedeterminePrecursorMZ));
        }
    }
}
