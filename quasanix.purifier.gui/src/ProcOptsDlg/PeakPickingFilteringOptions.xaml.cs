using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;

namespace quasanix.purifier.gui.ProcOptsDlg
{
    /// <summary>
    /// Interaction logic for PeakPickingFilteringOptions.xaml
    /// </summary>
    public partial class PeakPickingFilteringOptions : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Source options; ValidateOptions writes to a copy of them, never to this object.
        /// </summary>
        private mdroapi.IProcessingOptions procOpts_;
        /// <summary>
        /// True selects the MS peak selection options, false the MS/MS ones.
        /// </summary>
        private bool ms_;

        /// <summary>
        /// Event handler for the NotifyPropertyChanged interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Get the group header text from the localisation resource file.
        /// </summary>
        public string FilteringHeader
        {
            get { return ProcOptsProps.IDS_FILTERING; }
        }

        /// <summary>
        /// Get correlation threshold text from the localisation resource file.
        /// </summary>
        public string CorrelationThresholdHeader
        {
            get { return ProcOptsProps.IDS_CORRELATION_THRESHOLD; }
        }

        /// <summary>
        /// Get min S/N text from the localisation resource file.
        /// </summary>
        public string SignalToNoiseHeader
        {
            get { return ProcOptsProps.IDS_MIN_SIGNAL_TO_NOISE; }
        }

        /// <summary>
        /// Get min peak m/z text from the localisation resource file.
        /// </summary>
        public string MinPeakMZHeader
        {
            get { return ProcOptsProps.IDS_MIN_PEAK_MZ; }
        }

        /// <summary>
        /// Get max peak m/z text from the localisation resource file.
        /// </summary>
        public string MaxPeakMZHeader
        {
            get { return ProcOptsProps.IDS_MAX_PEAK_MZ; }
        }

        /// <summary>
        /// Holds valid correlation threshold value.
        /// </summary>
        private string correlationThreshold_;
        /// <summary>
        /// Get/set correlation threshold property and inform UI.
        /// </summary>
        public string CorrelationThreshold
        {
            get { return correlationThreshold_; }
            set
            {
                // Raising only on a real change stops the two-way binding from looping back into
                // the text box.
                if (correlationThreshold_ != value)
                {
                    correlationThreshold_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Holds valid min S/N property value.
        /// </summary>
        private string minSignalToNoise_;
        /// <summary>
        /// Get/set min S/N property and inform UI.
        /// </summary>
        public string MinSignalToNoise
        {
            get { return minSignalToNoise_; }
            set
            {
                if (minSignalToNoise_ != value)
                {
                    minSignalToNoise_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Holds valid min peak m/z property value.
        /// </summary>
        private string minPeakMZ_;
        /// <summary>
        /// Get/set min peak m/z property and inform UI.
        /// </summary>
        public string MinPeakMZ
        {
            get { return minPeakMZ_; }
            set
            {
                if (minPeakMZ_ != value)
                {
                    minPeakMZ_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Holds valid max peak m/z property value.
        /// </summary>
        private string maxPeakMZ_;
        /// <summary>
        /// Get/set max peak m/z property and inform UI.
        /// </summary>
        public string MaxPeakMZ
        {
            get { return maxPeakMZ_; }
            set
            {
                if (maxPeakMZ_ != value)
                {
                    maxPeakMZ_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Instantiate the user control component.
        /// </summary>
        public PeakPickingFilteringOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set or update processing options.
        /// </summary>
        /// <param name="procOpt">processing options</param>
        /// <param name="ms">to indicate MS or MS/MS spectra</param>
        public void SetProcessingOptions(mdroapi.IProcessingOptions procOpt, bool ms)
        {
            procOpts_ = procOpt;
            ms_ = ms;
            // Must run after both fields are set, since msInitialise reads ms_ to pick the MS or
            // MS/MS options.
            msInitialise();
        }

        /// <summary>
        /// Copy the settings.
        /// </summary>
        /// <param name="source">PeakPickingFilteringOptions</param>
        internal void CopySettings(PeakPickingFilteringOptions source)
        {
            // A null source leaves all four values unchanged.
            if(source != null)
            {
                CorrelationThreshold = source.CorrelationThreshold;
                MinSignalToNoise = source.MinSignalToNoise;
                MinPeakMZ = source.MinPeakMZ;
                MaxPeakMZ = source.MaxPeakMZ;
            }
        }

        /// <summary>
        /// Initialise the filtering properties from the MS or MS/MS peak selection options.
        /// </summary>
        private void msInitialise()
        {
            // The cast to ProcessingOptions is required because the MS and MS/MS peak selection
            // properties are read from that type, not from the interface.
            mdroapi.IPeakSelectionOptions2 selectOpts = (ms_) ?
                (procOpts_ as mdroapi.ProcessingOptions).PeakSelectionMS : (procOpts_ as mdroapi.ProcessingOptions).PeakSelectionMSMS;

            CorrelationThreshold = selectOpts.FilteringThreshold.ToString();
            MinSignalToNoise = selectOpts.FilteringMinSNRatio.ToString();
            MinPeakMZ = selectOpts.MinFilteringPeakMZ.ToString();
            MaxPeakMZ = selectOpts.MaxFilteringPeakMZ.ToString();
        }

        /// <summary>
        /// Validate option page element contents and update output processing options.
        /// </summary>
        /// <param name="errorElement">invalid element</param>
        /// <returns></returns>
        internal bool ValidateOptions(out UIElement errorElement)
        {
            errorElement = null;
            // Parsed values go into this copy; the copy is not returned or stored, so only the
            // parse results decide success.
            mdroapi.ProcessingOptions newProcOpts = (procOpts_ as mdroapi.IProcessingOptions2).Copy() as mdroapi.ProcessingOptions;
            mdroapi.IPeakSelectionOptions2 selectOpts = (ms_) ? newProcOpts.PeakSelectionMS : newProcOpts.PeakSelectionMSMS;

            // Correlation Threshold //
            try
            {
                // The text box text is pushed into the property before parsing so the property
                // holds exactly what was checked.
                CorrelationThreshold = tbCorrelationThreshold_.Text;
                double correlationThreshold;
                // TryParse uses the current culture, so the decimal separator the user types must
                // match the system settings.
                if (!Double.TryParse(CorrelationThreshold, out correlationThreshold))
                    throw new Exception(string.Format(ProcOptsProps.ERR_NOT_NUMERIC_VALUE, CorrelationThreshold));

                selectOpts.FilteringThreshold = correlationThreshold;
            }
            catch (Exception error)
            {
                GUIUtils.DisplayWarningMessage(error.Message, true);
                errorElement = tbCorrelationThreshold_;
                return false;
            }

            // Min S/N //
            try
            {
                MinSignalToNoise = tbMinSignalToNoise_.Text;
                double minSignalToNoise;
                if (!Double.TryParse(MinSignalToNoise, out minSignalToNoise))
                    throw new Exception(string.Format(ProcOptsProps.ERR_NOT_NUMERIC_VALUE, MinSignalToNoise));

                selectOpts.FilteringMinSNRatio = minSignalToNoise;
            }
            catch (Exception error)
            {
                GUIUtils.DisplayWarningMessage(error.Message, true);
                errorElement = tbMinSignalToNoise_;
                return false;
            }

            // Peak m/z //
            try
            {
                // Both bounds are read before either is parsed, so an invalid maximum is still
                // kept in its property.
                MinPeakMZ = tbMinPeakMZ_.Text;
                MaxPeakMZ = tbMaxPeakMZ_.Text;

                double minPeakMZ;
                if (!Double.TryParse(MinPeakMZ, out minPeakMZ))
                {
                    // Set before throwing so the catch block can tell which of the two boxes
                    // failed.
                    errorElement = tbMinPeakMZ_;
                    throw new Exception(string.Format(ProcOptsProps.ERR_NOT_NUMERIC_VALUE, MinPeakMZ));
                }

                double maxPeakMZ;
                if (!Double.TryParse(MaxPeakMZ, out maxPeakMZ))
                {
                    errorElement = tbMaxPeakMZ_;
                    throw new Exception(string.Format(ProcOptsProps.ERR_NOT_NUMERIC_VALUE, MaxPeakMZ));
                }

                // An exception thrown here for a bad range leaves errorElement null and falls back
                // to the minimum box below.
                selectOpts.SetFilteringPeakMZRange(minPeakMZ, maxPeakMZ);
            }
            catch (Exception error)
            {
                // Only a parse failure sets errorElement; any other exception in this block
                // highlights the minimum m/z box.
                if (errorElement == null)
                    errorElement = tbMinPeakMZ_;

                GUIUtils.DisplayWarningMessage(error.Message, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inform layout engine the value of the property changed, update layout accordingly.
        /// </summary>
        /// <param name="property">name of property changed</param>
        /// <remarks>CallerMemberName, e.g. do not know name of the property at compilation time
        /// in MVC data mode, wont' need extra logic to resolve update problem with e.g. extra dependency items.</remarks>
        void raisePropertyChanged([CallerMemberName] string property = "")
        {
            // Copying the event to a local is not done, so a handler removed between the check and
            // the call is not guarded against.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
