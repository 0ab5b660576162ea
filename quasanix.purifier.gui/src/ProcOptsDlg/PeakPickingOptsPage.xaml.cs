/*
 * Edits the peak-picking settings for one acquisition level, MS or MSMS, through five child
 * panels: filtering, general, peak profile, single peak and vendor options. Assigning
 * ProcessingOptions loads every panel from that level's peak-selection settings and wires the
 * change handlers. ValidatePage then checks the panels in turn, and ApplyChanges parses the panel
 * text and writes it into the level's IPeakSelectionOptions3. The general panel's fit method and
 * same-as-MS flag decide which panels are visible or enabled. The page re-raises those changes as
 * its own PropertyChanged events, which the vendor panel listens to.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.resources;
using mdroapi;

namespace quasanix.purifier.gui.ProcOptsDlg
{
    public partial class PeakPickingOptsPage : UserControl, IProcOptsPropertyPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only through ProcessingOptions; msInitialise hands it to each panel's
        /// SetProcessingOptions.
        /// </summary>
        private IProcessingOptions procOpts_ = null;

        /// <summary>
        /// Registered as a dependency property so XAML can set the level before ProcessingOptions
        /// is assigned, which matters because msInitialise reads the level.
        /// </summary>
        public static readonly DependencyProperty PeakPickingLevelProperty = DependencyProperty.Register("PeakPickingLevel", typeof(PeakPickingLevel_e), typeof(PeakPickingOptsPage));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Chooses PeakSelectionMS or PeakSelectionMSMS for every panel; panels receive it as a
        /// boolean that is true only for MS.
        /// </summary>
        public enum PeakPickingLevel_e
        {
            MS = 0,
            MSMS = 1
        }

        /// <summary>
        /// Assigning a different object re-runs msInitialise, so PeakPickingLevel must already hold
        /// its final value; assigning the same object again does nothing.
        /// </summary>
        public IProcessingOptions ProcessingOptions
        {
            set
            {
                if (procOpts_ != value)
                {
                    procOpts_ = value;
                    msInitialise();
                }
            }
            get
            { 
                return procOpts_;
            }
        }

        public PeakPickingLevel_e PeakPickingLevel
        {
            get { return (PeakPickingLevel_e)GetValue(PeakPickingLevelProperty); }
            set
            {
                // Only a real change calls SetValue and raises PropertyChanged. A value set from
                // XAML goes straight to the dependency property without passing through this
                // setter.
                if (PeakPickingLevel != value)
                {
                    SetValue(PeakPickingLevelProperty, value);
                    raisePropertyChanged();
                }
             }
        }

        /// <summary>
        /// Null on an MS page, or when the general panel is not visible; otherwise it is the
        /// general panel's own flag.
        /// </summary>
        public bool? IsSameAsMS
        {
            get
            {
                if (PeakPickingLevel == PeakPickingLevel_e.MSMS && generalPanel_.Visibility == System.Windows.Visibility.Visible)
                {
                    return generalPanel_.IsSameAsMS;
                }
                return null;
            }
        }

        public PeakPickingOptsPage()
        {
            InitializeComponent();

            // MS help topic; msInitialise replaces it with the MSMS topic on MSMS pages.
            HelpProvider.SetHelpString(this, "Documents/Reference/mspeakpickingtab.htm");
        }

        #region IProcOptsPage
        /// <summary>
        /// Panels are checked in a fixed order and the first failure stops the check, so
        /// errorElement is the bad field of the first failing panel. The method returns true only
        /// after all five panels pass.
        /// </summary>
        public bool ValidatePage(out UIElement errorElement)
        {
            errorElement = null;
            if (!filteringPanel_.ValidateOptions(out errorElement)) return false;

            if (!generalPanel_.ValidateOptions(out errorElement)) return false;

            if (!profilePanel_.ValidateOptions(out errorElement)) return false;

            if (!singlePeakPanel_.ValidateOptions(out errorElement)) return false;

            if (!vendorOptionsPanel_.ValidateOptions(out errorElement)) return false;

            return true;
        }

        public void ApplyChanges()
        {
            // The fit method is written before any branch, so it is stored even when the rest of
            // this method is skipped.
            mdroapi.IPeakSelectionOptions3 peakSelectionOptions = (PeakPickingLevel == PeakPickingLevel_e.MS ? (ProcessingOptions as mdroapi.ProcessingOptions).PeakSelectionMS : (ProcessingOptions as mdroapi.ProcessingOptions).PeakSelectionMSMS) as mdroapi.IPeakSelectionOptions3;

            peakSelectionOptions.PeakFitMethod = generalPanel_.FitMethod.Item2;

            // MSMS with a vendor fit method and "not same as MS" set: only the vendor panel writes
            // its settings, and the filtering, profile and single-peak values are not stored.
            if (PeakPickingLevel == PeakPickingLevel_e.MSMS && (generalPanel_.FitMethod.Item2 == mdroPeakFitMethod_e.mdroPeakFitMethodVendorAnalystWiff || generalPanel_.FitMethod.Item2 == mdroPeakFitMethod_e.mdroPeakFitMethodVendorMassLynxMSE) && generalPanel_.IsNotSameAsMS == true)
            {
                vendorOptionsPanel_.ApplyChanges();
            }
            else
            {
                // MSMS records the same-as-MS choice on the options. When MSMS follows MS, nothing
                // beyond the fit method and this flag is written.
                if (PeakPickingLevel == PeakPickingLevel_e.MSMS)
                {
                    (ProcessingOptions as ProcessingOptions).SyncedPeakSelectOpts = IsSameAsMS.Value;
                    if (IsSameAsMS == true) return; // no point continuing
                }

                peakSelectionOptions.BaselineCorrection = generalPanel_.IsApplyBaselineCorrection;
                // Nothing here catches parse errors, so the panel text must already be numeric
                // when ApplyChanges runs. The panels fill it with "" + double, which uses the
                // current culture, as double.Parse does.
                peakSelectionOptions.MaxIterations = int.Parse(generalPanel_.MaxIterations);

                peakSelectionOptions.SinglePeakWindow = IsSinglePeakPickingWindowEnabled;
                // When the window is off, the stored m/z range is left as it was.
                if (IsSinglePeakPickingWindowEnabled)
                {
                    double minSinglePeakWindowMZ = double.Parse(singlePeakPanel_.MinPeakMZ);
                    double maxSinglePeakWindowMZ = double.Parse(singlePeakPanel_.MaxPeakMZ);

                    peakSelectionOptions.SetSglPeakWindowMZRange(minSinglePeakWindowMZ, maxSinglePeakWindowMZ);
                }

                peakSelectionOptions.FilteringThreshold = double.Parse(filteringPanel_.CorrelationThreshold);
                peakSelectionOptions.FilteringMinSNRatio = double.Parse(filteringPanel_.MinSignalToNoise);

                double minFilteringPeakMZ = double.Parse(filteringPanel_.MinPeakMZ);
                double maxFilteringPeakMZ = double.Parse(filteringPanel_.MaxPeakMZ);

                peakSelectionOptions.SetFilteringPeakMZRange(minFilteringPeakMZ, maxFilteringPeakMZ);

                double minWidth = double.Parse(profilePanel_.MinPeakWidth);
                double expectedWidth = double.Parse(profilePanel_.ExpectedPeakWidth);
                double maxWidth = double.Parse(profilePanel_.MaxPeakWidth);

                // The three widths go in one call, so the options receive the min, expected and
                // max widths together, for example 0.5, 1 and 2.
                peakSelectionOptions.SetPeakWidthRange(minWidth, expectedWidth, maxWidth);
                peakSelectionOptions.RejectWidthOutliers = profilePanel_.IsRejectedWidthOutliers;
            }
        }
        #endregion

        /// <summary>
        /// Copies the panels' displayed values, not the underlying options. Source must not be
        /// null, because its panel fields are read directly.
        /// </summary>
        internal void CopySettings(PeakPickingOptsPage source)
        {
            singlePeakPanel_.CopySettings(source.singlePeakPanel_);
            profilePanel_.CopySettings(source.profilePanel_);
            filteringPanel_.CopySettings(source.filteringPanel_);
            generalPanel_.CopySettings(source.generalPanel_);
            vendorOptionsPanel_.CopySettings(source.vendorOptionsPanel_);
        }

        /// <summary>
        /// Removing each handler before adding it keeps a single subscription when
        /// ProcessingOptions is reassigned.
        /// </summary>
        private void msInitialise()
        {
            generalPanel_.PropertyChanged -= generalPanel__PropertyChanged;
            generalPanel_.PropertyChanged += generalPanel__PropertyChanged;
            singlePeakPanel_.PropertyChanged -= singlePeakPanel_PropertyChanged;
            singlePeakPanel_.PropertyChanged += singlePeakPanel_PropertyChanged;

            // The flag makes each panel load from PeakSelectionMS when it is true and from
            // PeakSelectionMSMS otherwise.
            filteringPanel_.SetProcessingOptions(ProcessingOptions, PeakPickingLevel == PeakPickingLevel_e.MS);
            profilePanel_.SetProcessingOptions(ProcessingOptions, PeakPickingLevel == PeakPickingLevel_e.MS);
            singlePeakPanel_.SetProcessingOptions(ProcessingOptions, PeakPickingLevel == PeakPickingLevel_e.MS);

            // Only MSMS pages feed the vendor panel. That panel follows this page's
            // PropertyChanged events, such as FitMethod and IsMSMSSameAsMS.
            if (PeakPickingLevel == PeakPickingLevel_e.MSMS)
            {
                vendorOptionsPanel_.ProcessingOptions = ProcessingOptions;
                PropertyChanged -= vendorOptionsPanel_.ParentPage_PropertyChanged;
                PropertyChanged += vendorOptionsPanel_.ParentPage_PropertyChanged;

                HelpProvider.SetHelpString(this, "Documents/Reference/msmspeakpickingtab.htm");
            }
            // The general panel is loaded last, after its handler is attached. Any IsSameAsMS or
            // FitMethod change it raises while loading therefore sets the other panels' visibility
            // and enabled state.
            generalPanel_.SetProcessingOptions(ProcessingOptions, PeakPickingLevel == PeakPickingLevel_e.MS);
        }

        public bool IsSinglePeakPickingWindowEnabled
        {
            get
            {
                return singlePeakPanel_.IsPickSinglePeaks;
            }
        }

        /// <summary>
        /// Null while the general panel has no fit method; otherwise it is that method's enum value
        /// (Item2).
        /// </summary>
        public mdroPeakFitMethod_e? FitMethod
        {
            get 
            { 
                if (generalPanel_.FitMethod != null)
                {
                    return generalPanel_.FitMethod.Item2;
                }
                return null;
            }
        }

        /// <summary>
        /// Turns the single-peak checkbox toggle into this page's IsSinglePeakPickingWindowEnabled
        /// change.
        /// </summary>
        void singlePeakPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == singlePeakPanel_ && e.PropertyName == "IsPickSinglePeaks")
            {
                raisePropertyChanged("IsSinglePeakPickingWindowEnabled");
            }
        }

        /// <summary>
        /// Same-as-MS disables the filtering and profile panels and lets the single-peak panel lock
        /// its controls for the current fit method.
        /// </summary>
        void generalPanel__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == generalPanel_ && e.PropertyName == "IsSameAsMS")
            {
                filteringPanel_.IsEnabled = !generalPanel_.IsSameAsMS;
                profilePanel_.IsEnabled = !generalPanel_.IsSameAsMS;
                singlePeakPanel_.UpdateElementEnabled(generalPanel_.IsSameAsMS, generalPanel_.FitMethod.Item2);
                raisePropertyChanged("IsMSMSSameAsMS");
            }
            else if (sender == generalPanel_ && e.PropertyName == "FitMethod")
            {
                singlePeakPanel_.UpdateElementEnabled(generalPanel_.IsSameAsMS, generalPanel_.FitMethod.Item2);
                // The two vendor fit methods show only the vendor panel. Every other method shows
                // the three standard panels. A collapsed single-peak panel also skips its own
                // validation.
                if (generalPanel_.FitMethod.Item2 == mdroPeakFitMethod_e.mdroPeakFitMethodVendorAnalystWiff || generalPanel_.FitMethod.Item2 == mdroPeakFitMethod_e.mdroPeakFitMethodVendorMassLynxMSE)
                {
                    filteringPanel_.Visibility = System.Windows.Visibility.Collapsed;
                    profilePanel_.Visibility = System.Windows.Visibility.Collapsed;
                    singlePeakPanel_.Visibility = System.Windows.Visibility.Collapsed;
                    vendorOptionsPanel_.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    vendorOptionsPanel_.Visibility = System.Windows.Visibility.Collapsed;
                    filteringPanel_.Visibility = System.Windows.Visibility.Visible;
                    profilePanel_.Visibility = System.Windows.Visibility.Visible;
                    singlePeakPanel_.Visibility = System.Windows.Visibility.Visible;
                }
                // Re-raised so the vendor panel, subscribed in msInitialise, can follow the fit
                // method.
                raisePropertyChanged("FitMethod");
            }
        }

        /// <summary>
        /// Unlike IsSameAsMS, this ignores the general panel's visibility; it is null only on MS
        /// pages.
        /// </summary>
        public bool? IsMSMSSameAsMS
        {
            get
            {
                if (PeakPickingLevel == PeakPickingLevel_e.MSMS)
                {
                    return generalPanel_.IsSameAsMS;
                }
                return null;
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling member's name, for example "PeakPickingLevel" from
        /// that setter.
        /// </summary>
        void raisePropertyChanged([CallerMemberName] string property = "") { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(property)); } }
    }
}
