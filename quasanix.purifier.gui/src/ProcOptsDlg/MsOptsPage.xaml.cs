using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using quasanix.purifier.gui.Utilities;

namespace quasanix.purifier.gui.ProcOptsDlg
{
    /// <summary>
    /// Interaction logic for MsOptsPage.xaml
    /// </summary>
    public partial class MsOptsPage : ProcessingTabBase
    {
        public MsOptsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overwrite the processing options. If the current tab type is not MS, ask the base class to provide a new one.
        /// </summary>
        public override mdroapi.IProcessingOptions ProcessingOptions { get => base.ProcessingOptions;
            set
            {
                // The base setter runs first so that MSProcessingOptions and TabType read the new
                // options object in the lines below.
                base.ProcessingOptions = value;

                // When the type changes, msInitialise is not called here; the page relies on the
                // TabType change to set the options up again.
                if (TabType != ProcessingTabType_e.MS)
                {
                    // If this page was used before for e.g. MS/MS spectra, it needs a new set of processing options.
                    TabType = ProcessingTabType_e.MS;
                }
                else
                {
                    // Same MS type as before: only the page fields are reloaded from the new
                    // options.
                    msInitialise();
                }
            }
        }

        /// <summary>
        /// Validate the page element contents and set updated options to the processing options object.
        /// </summary>
        /// <param name="errorElement">output. element with invalid value</param>
        /// <returns>true if valid</returns>
        public override bool ValidatePage(out UIElement errorElement)
        {
            // Base validation reports the offending element through errorElement; this page adds
            // no checks of its own.
            if (!base.ValidatePage(out errorElement))
                return false;

            // It is OK to update processing options object as is.
            ((procOpts_ as mdroapi.ProcessingOptions)).Copy();

            return true;
        }

        /// <summary>
        /// Update output processing options.
        /// </summary>
        public override void ApplyChanges()
        {
            // Half width and points per Da are parsed only in profile mode; in centroid mode the
            // text boxes are disabled and their stored values stay as they were.
            MSProcessingOptions.AlwaysUncentroid = IsTransformIntoProfile;
            if (IsTransformIntoProfile)
            {
                // Double.Parse and Int32.Parse throw on bad text, so this must run only after
                // ValidatePage has returned true.
                MSProcessingOptions.UncentroidingHalfWidth = Double.Parse(PeakHalfWidth);
                MSProcessingOptions.UncentroidingPointsPerDa = Int32.Parse(PointsPerDa);
            }
            // Take only selected value for both properties
            MSProcessingOptions.PreferredSpectrumFormat = PreferredType.Item2;
            // Also parsed without a check; relies on the base validation of the minimum number
            // text box.
            MSProcessingOptions.MinPeakCount = Int32.Parse(MinimumNumber);
            MSProcessingOptions.MaxPeakCharge = MaximumCharge;
            MSProcessingOptions.AggregationMethod = AggregationMethod.Item2;
        }

        /// <summary>
        /// Return base class with peak half width text box associated from the XAML file.
        /// </summary>
        /// <returns>peak half width text box</returns>
        protected override TextBox GetPeakHalfWidthTextBox()
        {
            return tbPeakHalfWidth_;
        }

        /// <summary>
        /// Return base class with points per Da text box associated from the XAML file.
        /// </summary>
        /// <returns>points per Da text box</returns>
        protected override TextBox GetPointsPerDaTextBox()
        {
            return tbPointsPerDa_;
        }

        /// <summary>
        /// Return base class with minimum number text box associated from the XAML file.
        /// </summary>
        /// <returns>minimum number text box</returns>
        protected override TextBox GetPeaksMinimumNumberTextBox()
        {
            return tbMinimumNumber_;
        }

        /// <summary>
        /// Return base class with maximum charge spin edit associated from the XAML file.
        /// </summary>
        /// <returns>maximum charge spin edit</returns>
        protected override UIElement GetPeaksMaximumChargeUIElement()
        {
            return this.seMaxCharge_;
        }

        /// <summary>
        /// Take care of the local MS specific logic.
        /// </summary>
        protected override void msInitialise()
        {
            // Remove any assigned handler first.
            PropertyChanged -= thispage_PropertyChanged;
            // Removing the handler before adding it keeps exactly one subscription when
            // msInitialise runs again for new options.
            PropertyChanged += thispage_PropertyChanged;

            // Setting IsTakeCentroid raises PropertyChanged, so the handler above must already be
            // attached for the half width and points per Da controls to be enabled or disabled
            // correctly.
            IsTakeCentroid = !MSProcessingOptions.AlwaysUncentroid;
            PeakHalfWidth = MSProcessingOptions.UncentroidingHalfWidth.ToString();
            PointsPerDa = MSProcessingOptions.UncentroidingPointsPerDa.ToString();
            // FirstOrDefault gives null when no entry matches the stored format, leaving the combo
            // box empty.
            PreferredType = PreferredTypes.Where(t => t.Item2 == MSProcessingOptions.PreferredSpectrumFormat).FirstOrDefault();
            MinimumNumber = MSProcessingOptions.MinPeakCount.ToString();
            MaximumCharge = MSProcessingOptions.MaxPeakCharge;

            // The list is rebuilt on each call so repeated initialisation does not duplicate the
            // two entries.
            AggregationMethods.Clear();
            AggregationMethods.Add(new Tuple<string, mdroapi.mdroAggregationMethod_e>(resources.ProcOptsProps.IDS_NONE,
                                                                                      mdroapi.mdroAggregationMethod_e.mdroAggregationMethodNone));
            AggregationMethods.Add(new Tuple<string, mdroapi.mdroAggregationMethod_e>(resources.ProcOptsProps.IDS_SUM,
                                                                                      mdroapi.mdroAggregationMethod_e.mdroAggregationMethodSum));
            // Must follow the list rebuild, because the selected item has to be one of the current
            // tuple instances for the combo box to show it.
            AggregationMethod = AggregationMethods.Where(a => a.Item2 == MSProcessingOptions.AggregationMethod).FirstOrDefault();
        }

        /// <summary>
        /// Page event handler for property changed.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event data</param>
        private void thispage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsTakeCentroid))
            {
                // Only the half width and points per Da controls depend on the centroid choice;
                // the other fields stay enabled.
                lbPeakHalfWidth_.IsEnabled = !IsTakeCentroid;
                tbPeakHalfWidth_.IsEnabled = !IsTakeCentroid;
                lbPointsPerDa_.IsEnabled = !IsTakeCentroid;
                tbPointsPerDa_.IsEnabled = !IsTakeCentroid;
            }
        }
    }
}
