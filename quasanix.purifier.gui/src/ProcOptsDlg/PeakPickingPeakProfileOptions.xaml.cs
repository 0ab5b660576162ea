/*
 * Displays and checks the minimum, expected and maximum peak widths and the reject-width-outliers
 * flag for one level's peak selection. SetProcessingOptions loads these values from the MS or MSMS
 * settings as text, and the properties raise PropertyChanged for binding. ValidateOptions reads
 * the text boxes, parses them and tries the range on a copy of the options, so the live settings
 * change only when the owning page applies them. SetProcessingOptions must run before
 * ValidateOptions, which copies procOpts_.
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
    public partial class PeakPickingPeakProfileOptions : UserControl, INotifyPropertyChanged
    {
        private IProcessingOptions procOpts_ = null;
        /// <summary>
        /// True selects PeakSelectionMS, false PeakSelectionMSMS.
        /// </summary>
        private bool ms_;
        /// <summary>
        /// The widths are kept as strings so the boxes can hold unparsed text until validation
        /// parses it.
        /// </summary>
        private string minPeakWidth_;
        private string expectedPeakWidth_;
        private string maxPeakWidth_;
        private bool rejectOutliers_;

        public event PropertyChangedEventHandler PropertyChanged;

        public string PeakProfileHeader
        {
            get { return ProcOptsProps.IDS_PEAK_PROFILE; }
        }

        public string MinPeakWidthHeader
        {
            get { return ProcOptsProps.IDS_MIN_PEAK_WIDTH; }
        }

        public string ExpectedPeakWidthHeader
        {
            get { return ProcOptsProps.IDS_EXPECTED_PEAK_WIDTH; }
        }

        public string MaxPeakWidthHeader
        {
            get { return ProcOptsProps.IDS_MAX_PEAK_WIDTH; }
        }

        public string RejectWidthOutliersHeader
        {
            get { return ProcOptsProps.IDS_REJECT_WIDTH_OUTLIERS; }
        }

        /// <summary>
        /// The width setters compare before storing, so assigning an unchanged value raises no
        /// event.
        /// </summary>
        public string MinPeakWidth
        {
            get { return minPeakWidth_; }
            set 
            { 
                if (minPeakWidth_ != value)
                {
                    minPeakWidth_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public string ExpectedPeakWidth
        {
            get { return expectedPeakWidth_; }
            set
            {
                if (expectedPeakWidth_ != value)
                {
                    expectedPeakWidth_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public string MaxPeakWidth
        {
            get { return maxPeakWidth_; }
            set
            {
                if (maxPeakWidth_ != value)
                {
                    maxPeakWidth_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public bool IsRejectedWidthOutliers
        {
            get { return rejectOutliers_; }
            set 
            { 
                if (rejectOutliers_ != value)
                {
                    rejectOutliers_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public PeakPickingPeakProfileOptions()
        {
            InitializeComponent();
        }

        public void SetProcessingOptions(IProcessingOptions procOpts, bool ms)
        {
            procOpts_ = procOpts;
            ms_ = ms;
            IPeakSelectionOptions2 peakSelectionOptions = (ms_ ? (procOpts_ as mdroapi.ProcessingOptions).PeakSelectionMS : (procOpts_ as mdroapi.ProcessingOptions).PeakSelectionMSMS);

            // "" + double formats with the current culture. For example, 0.5 shows as "0,5" under
            // a comma-decimal culture, which the later parse reads back.
            MinPeakWidth = "" + peakSelectionOptions.MinPeakWidth;
            ExpectedPeakWidth = "" + peakSelectionOptions.ExpectedPeakWidth;
            MaxPeakWidth = "" + peakSelectionOptions.MaxPeakWidth;

            IsRejectedWidthOutliers = peakSelectionOptions.RejectWidthOutliers;
        }

        /// <summary>
        /// Copies only the displayed values; procOpts_ and ms_ stay as loaded. A null source
        /// changes nothing.
        /// </summary>
        internal void CopySettings(PeakPickingPeakProfileOptions source)
        {
            if (source != null)
            {
                MinPeakWidth = source.MinPeakWidth;
                ExpectedPeakWidth = source.ExpectedPeakWidth;
                MaxPeakWidth = source.MaxPeakWidth;
                IsRejectedWidthOutliers = source.IsRejectedWidthOutliers;
            }
        }

        internal bool ValidateOptions(out UIElement errorElement)
        {
            errorElement = null;
            // SetPeakWidthRange runs on a copy so a trial range cannot alter the live options.
            IProcessingOptions2 pPCopiedOptions = ((procOpts_ as IProcessingOptions2).Copy());
            IPeakSelectionOptions2 peakSelectionOptions = (ms_ ? (pPCopiedOptions as mdroapi.ProcessingOptions).PeakSelectionMS : (pPCopiedOptions as mdroapi.ProcessingOptions).PeakSelectionMSMS);
            // A disabled box, for example when the owning page disables the whole panel, skips all
            // checks and returns true.
            if (tbMinPeakWidth_.IsEnabled)
            {
                try
                {
                    // The raw text is stored first, so a failing value stays in the property and
                    // appears in the message.
                    MinPeakWidth = tbMinPeakWidth_.Text;
                    ExpectedPeakWidth = tbExpectedPeakWidth_.Text;
                    MaxPeakWidth = tbMaxPeakWidth_.Text;

                    double minPeakWidth;
                    if (!double.TryParse(MinPeakWidth, out minPeakWidth))
                    {
                        errorElement = tbMinPeakWidth_;
                        // Throwing sends every failure to the single catch, with errorElement
                        // naming the box whose text failed.
                        throw new Exception(String.Format(ProcOptsProps.ERR_NOT_NUMERIC_VALUE, MinPeakWidth));
                    }

                    double expectedPeakWidth;
                    if (!double.TryParse(ExpectedPeakWidth, out expectedPeakWidth))
                    {
                        errorElement = tbExpectedPeakWidth_;
                        throw new Exception(String.Format(ProcOptsProps.ERR_NOT_NUMERIC_VALUE, ExpectedPeakWidth));
                    }

                    double maxPeakWidth;
                    if (!double.TryParse(MaxPeakWidth, out maxPeakWidth))
                    {
                        errorElement = tbMaxPeakWidth_;
                        throw new Exception(String.Format(ProcOptsProps.ERR_NOT_NUMERIC_VALUE, MaxPeakWidth));
                    }

                    // If this call throws, errorElement is still null at the catch.
                    peakSelectionOptions.SetPeakWidthRange(minPeakWidth, expectedPeakWidth, maxPeakWidth);
                }
                catch (Exception ex)
                {
                    // Falls back to the minimum box when no specific box was named.
                    if (errorElement == null) errorElement = tbMinPeakWidth_;

                    // The warning is shown here, and returning false makes ValidatePage stop at
                    // this panel.
                    GUIUtils.DisplayWarningMessage(ex.Message, true);
                    return false;
                }
            }
            return true;
        }

        void raisePropertyChanged([CallerMemberName] string property = "") { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(property)); } }
    }
}
