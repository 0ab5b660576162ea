/*
 * Controls the single-peak (reporter ion) m/z window for either MS or MSMS settings: a checkbox
 * that turns the window on and two text boxes for its bounds. UpdateElementEnabled derives the
 * enabled states from the fit method and the same-as-MS flag, and the owning page calls it
 * whenever either changes. The checkbox value chosen under isotope distribution is remembered
 * while another method forces the setting. ValidateOptions parses the bounds and tries them on a
 * copy of the options.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using mdroapi;

namespace quasanix.purifier.gui.ProcOptsDlg
{
    public partial class PeakPickingSinglePeakOptions : UserControl, INotifyPropertyChanged
    {
        private IProcessingOptions procOpts_ = null;
        private bool ms_;
        /// <summary>
        /// Backs IsPickSinglePeaks, which the owning page reports as
        /// IsSinglePeakPickingWindowEnabled.
        /// </summary>
        private bool singlePeakWindow_;
        /// <summary>
        /// Checkbox value saved when leaving isotope distribution. It stays null until that first
        /// happens, so isotope distribution keeps the current value until then.
        /// </summary>
        private bool? isotopeDistributionSinglePeakWindow_;
        /// <summary>
        /// The checkbox starts enabled, so loading a true value also enables the text boxes.
        /// </summary>
        private bool enableCheckbox_ = true;
        private bool enableTextboxes_;
        private string minPeakMZ_;
        private string maxPeakMZ_;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ReporterIonRegionHeader
        {
            get { return ProcOptsProps.IDS_REPORTER_ION_REGION; }
        }

        public string PickSinglePeaksInThisRangeHeader
        {
            get { return ProcOptsProps.IDS_PICK_SINGLE_PEAKS; }
        }

        public string MinPeakMZHeader
        {
            get { return ProcOptsProps.IDS_MIN_PEAK_MZ; }
        }

        public string MaxPeakMZHeader
        {
            get { return ProcOptsProps.IDS_MAX_PEAK_MZ; }
        }

        public bool IsPickSinglePeaks
        {
            get { return singlePeakWindow_; }
            set 
            { 
                if (singlePeakWindow_ != value)
                {
                    singlePeakWindow_ = value;
                    // The text boxes follow the checkbox only while it is enabled. When it is
                    // locked, UpdateElementEnabled sets the boxes directly.
                    if (IsCheckboxEnabled)
                    {
                        ArePeakMZRangeTextBoxesEnabled = value;
                    }
                    raisePropertyChanged();
                }
            }
        }

        public bool IsCheckboxEnabled
        {
            get 
            { 
                return enableCheckbox_; 
            }
            set
            {
                if (enableCheckbox_ != value)
                {
                    enableCheckbox_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public bool ArePeakMZRangeTextBoxesEnabled
        {
            get 
            {
                return enableTextboxes_;
            }
            set
            {
                if (enableTextboxes_ != value)
                {
                    enableTextboxes_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public string MinPeakMZ
        {
            get
            { 
                return minPeakMZ_;
            }
            set
            { 
                if (minPeakMZ_ != value)
                {
                    minPeakMZ_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public string MaxPeakMZ
        {
            get 
            { 
                return maxPeakMZ_;
            }
            set
            {
                if (maxPeakMZ_ != value)
                {
                    maxPeakMZ_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public PeakPickingSinglePeakOptions()
        {
            InitializeComponent();
        }

        public void SetProcessingOptions(IProcessingOptions procOpts, bool ms)
        {
            procOpts_ = procOpts;
            ms_ = ms;
            IPeakSelectionOptions2 peakSelectionOptions = (ms_ ? (procOpts_ as mdroapi.ProcessingOptions).PeakSelectionMS : (procOpts_ as mdroapi.ProcessingOptions).PeakSelectionMSMS);

            // Loading true with the checkbox enabled also enables the boxes. Loading false raises
            // no change because the field already starts false.
            IsPickSinglePeaks = peakSelectionOptions.SinglePeakWindow;
            MinPeakMZ = "" + peakSelectionOptions.MinSglPeakWindowMZ;
            MaxPeakMZ = "" + peakSelectionOptions.MaxSglPeakWindowMZ;
        }

        internal bool ValidateOptions(out UIElement errorElement)
        {
            errorElement = null;
            // Disabled boxes or a hidden panel skip the check and return true; vendor fit methods
            // collapse this panel.
            if (ArePeakMZRangeTextBoxesEnabled && Visibility == System.Windows.Visibility.Visible)
            {
                // The range is tried on a copy so the live options stay unchanged.
                IProcessingOptions2 procOpts2 = ((procOpts_ as IProcessingOptions2).Copy());
                IPeakSelectionOptions2 peakSelectionOptions = (ms_ ? (procOpts2 as mdroapi.ProcessingOptions).PeakSelectionMS : (procOpts2 as mdroapi.ProcessingOptions).PeakSelectionMSMS);

                try
                {
                    MinPeakMZ = tbMinPeakMZ_.Text;
                    MaxPeakMZ = tbMaxPeakMZ_.Text;

                    double minPeakMZ;
                    if (!double.TryParse(MinPeakMZ, out minPeakMZ))
                    {
                        throw new Exception(String.Format(ProcOptsProps.ERR_NOT_NUMERIC_VALUE, MinPeakMZ));
                    }

                    double maxPeakMZ;
                    if (!double.TryParse(MaxPeakMZ, out maxPeakMZ))
                    {
                        throw new Exception(String.Format(ProcOptsProps.ERR_NOT_NUMERIC_VALUE, MaxPeakMZ));
                    }

                    peakSelectionOptions.SetSglPeakWindowMZRange(minPeakMZ, maxPeakMZ);
                }
                catch (Exception ex)
                {
                    // No earlier step here sets errorElement, so every failure points at the
                    // minimum box, whichever value failed.
                    if (errorElement == null) errorElement = tbMinPeakMZ_;

                    GUIUtils.DisplayWarningMessage(ex.Message, true);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Recomputes the enabled states. For example, ticking same-as-MS locks everything, while
        /// unticking it under isotope distribution re-enables the checkbox and restores its
        /// remembered value.
        /// </summary>
        internal void UpdateElementEnabled(bool isSameAsMS, mdroPeakFitMethod_e fitMethod)
        {
            // The checkbox and boxes are locked, but the stored values are kept.
            if (isSameAsMS)
            {
                IsCheckboxEnabled = false;
                ArePeakMZRangeTextBoxesEnabled = false;
            }
            else if (fitMethod == mdroPeakFitMethod_e.mdroPeakFitMethodIsotopeDistribution)
            {
                // The checkbox becomes usable again, the remembered value is restored if there is
                // one, and the boxes follow the checkbox.
                IsCheckboxEnabled = true;
                if (isotopeDistributionSinglePeakWindow_ != null)
                {
                    IsPickSinglePeaks = (bool)isotopeDistributionSinglePeakWindow_;
                }
                ArePeakMZRangeTextBoxesEnabled = IsPickSinglePeaks;
            }
            else
            {
                // For example, if the box is unticked under isotope distribution and the method
                // switches to single, false is saved and true is forced; switching back restores
                // false.
                isotopeDistributionSinglePeakWindow_ = IsPickSinglePeaks;
                IsCheckboxEnabled = false;
                // Only the single method forces the window on. Other methods keep the current
                // checkbox and box states.
                if (fitMethod == mdroPeakFitMethod_e.mdroPeakFitMethodSingle)
                {
                    IsPickSinglePeaks = true;
                    ArePeakMZRangeTextBoxesEnabled = true;
                }
            }
        }

        /// <summary>
        /// Copies values, not enabled states. A null source changes nothing. If the checkbox is
        /// enabled, copying IsPickSinglePeaks also toggles the boxes.
        /// </summary>
        internal void CopySettings(PeakPickingSinglePeakOptions source)
        {
            if (source != null)
            {
                IsPickSinglePeaks = source.IsPickSinglePeaks;
                MinPeakMZ = source.MinPeakMZ;
                MaxPeakMZ = source.MaxPeakMZ;
            }
        }

        /// <summary>
        /// The property name defaults to the calling member, for example "IsPickSinglePeaks", which
        /// the owning page's handler matches.
        /// </summary>
        void raisePropertyChanged([CallerMemberName] string property = "") { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(property)); } }
    }
}
