using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.resources;

namespace quasanix.purifier.gui.ProcOptsDlg
{
    /// <summary>
    /// Interaction logic for PeakPickingGeneralOptions.xaml
    /// </summary>
    public partial class PeakPickingGeneralOptions : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Meaningful only for MS/MS; for MS the check box is collapsed and this stays at its
        /// initial value.
        /// </summary>
        private bool sameAsMS_;
        private mdroapi.IProcessingOptions procOpts_;
        private bool ms_;
        // Processing options/Peak selection/General properties.
        private bool applyBaselineCorrection_;
        /// <summary>
        /// Holds one of the tuple instances in FitMethods; the combo box matches by reference.
        /// </summary>
        private Tuple<string, mdroapi.mdroPeakFitMethod_e> fitMethod_;
        private string maxIterations_;

        /// <summary>
        /// Get the group header text from the localisation resource file.
        /// </summary>
        public string GeneralHeader
        {
            get { return ProcOptsProps.IDS_GENERAL; }
        }

        /// <summary>
        /// Get same as MS header text from the localisation resource file.
        /// </summary>
        public string SameAsMSHeader
        {
            get { return ProcOptsProps.IDS_SAME_AS_MS; }
        }

        /// <summary>
        /// Get apply baseline correction text from the localisation resource file.
        /// </summary>
        public string ApplyBaselineCorrectionHeader
        {
            get { return ProcOptsProps.IDS_APPLY_BASELINE_CORRECTION; }
        }

        /// <summary>
        /// Get fit method text from the localisation resource file.
        /// </summary>
        public string FitMethodHeader
        {
            get { return ProcOptsProps.IDS_FIT_METHOD; }
        }

        /// <summary>
        /// Get max iterations text from the localisation resource file.
        /// </summary>
        public string MaxIterationsHeader
        {
            get { return ProcOptsProps.IDS_MAX_ITERATIONS_PER_SCAN; }
        }

        /// <summary>
        /// Get/Set IsSameAsMS property and inform UI for changes.
        /// </summary>
        public bool IsSameAsMS
        {
            get => sameAsMS_;
            set
            {
                if (sameAsMS_ != value)
                {
                    sameAsMS_ = value;
                    raisePropertyChanged();
                    // IsNotSameAsMS and AreBaselineAndIterationsEnabled are derived from this flag
                    // and have no setter notifications of their own, so they are raised here.
                    raisePropertyChanged(nameof(IsNotSameAsMS));
                    raisePropertyChanged(nameof(AreBaselineAndIterationsEnabled));
                }
            }
        }

        /// <summary>
        /// Get not IsSameAsMS flag.
        /// </summary>
        public bool IsNotSameAsMS
        {
            get => !IsSameAsMS;
        }

        /// <summary>
        /// Get/set apply baseline correction flag and inform UI if changed.
        /// </summary>
        public bool IsApplyBaselineCorrection
        {
            get { return applyBaselineCorrection_; }
            set
            {
                if (applyBaselineCorrection_ != value)
                {
                    applyBaselineCorrection_ = value;
                    raisePropertyChanged();
                }
            }
        }
        
        /// <summary>
        /// Get/Set max iterations value and inform UI if changed.
        /// </summary>
        public string MaxIterations
        {
            get { return maxIterations_; }
            set
            {
                if (maxIterations_ != value)
                {
                    maxIterations_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Get/Set fit method and inform UI if changed.
        /// </summary>
        public Tuple<string, mdroapi.mdroPeakFitMethod_e> FitMethod
        {
            get { return fitMethod_; }
            set
            {
                if (fitMethod_ != value)
                {
                    fitMethod_ = value;
                    raisePropertyChanged();
                    // The enabled state also depends on the fit method, since the vendor methods
                    // disable baseline correction and iterations.
                    raisePropertyChanged(nameof(AreBaselineAndIterationsEnabled));
                }
            }
        }

        // Extra logic //
        /// <summary>
        /// Get whether baseline correction and max iterations are enabled: false when IsSameAsMS is set
        /// or a vendor fit method is selected. The setter does nothing.
        /// </summary>
        public bool AreBaselineAndIterationsEnabled
        {
            get
            {
                // This group is always disabled when checkbox is checked.
                if (IsSameAsMS) return false;

                // Odd Vendor options
                if (FitMethod != null)
                {
                    // These two vendor methods are only added to FitMethods for MS/MS, so for MS
                    // this branch never returns false.
                    if (FitMethod.Item2 == mdroapi.mdroPeakFitMethod_e.mdroPeakFitMethodVendorAnalystWiff
                     || FitMethod.Item2 == mdroapi.mdroPeakFitMethod_e.mdroPeakFitMethodVendorMassLynxMSE)
                        return false;
                }

                return true;
            }
            set
            {
                // Present only so a two-way binding to the property does not fail; written values
                // are ignored.
                return;
            }
        }

        /// <summary>
        /// Event handler for the NotifyPropertyChanged interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fit method options to be selected.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Tuple<string, mdroapi.mdroPeakFitMethod_e>> FitMethods { get; set; }
            = new System.Collections.ObjectModel.ObservableCollection<Tuple<string, mdroapi.mdroPeakFitMethod_e>>();

        /// <summary>
        /// Instantiate the user control component.
        /// </summary>
        public PeakPickingGeneralOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set or update processing options.
        /// </summary>
        /// <param name="procOpts">processing options</param>
        /// <param name="ms">to indicate MS or MS/MS spectra</param>
        public void SetProcessingOptions(mdroapi.IProcessingOptions procOpts, bool ms)
        {
            this.procOpts_ = procOpts;
            this.ms_ = ms;

            // The cast assumes procOpts is a ProcessingOptions; any other implementation makes
            // this throw a NullReferenceException.
            mdroapi.IPeakSelectionOptions2 options = (ms) ?
                (procOpts_ as mdroapi.ProcessingOptions).PeakSelectionMS : (procOpts_ as mdroapi.ProcessingOptions).PeakSelectionMSMS;

            // Initialise General properties //
            IsApplyBaselineCorrection = (options as mdroapi.PeakSelectionOptions).BaselineCorrection;
            // Cleared first so calling this again with new options does not duplicate the entries.
            FitMethods.Clear();
            FitMethods.Add(new Tuple<string, mdroapi.mdroPeakFitMethod_e>(ProcOptsProps.IDS_ISOTOPE_DISTRIBUTION,
                                                                            mdroapi.mdroPeakFitMethod_e.mdroPeakFitMethodIsotope));
            FitMethods.Add(new Tuple<string, mdroapi.mdroPeakFitMethod_e>(ProcOptsProps.IDS_SINGLE_PEAK,
                                                                            mdroapi.mdroPeakFitMethod_e.mdroPeakFitMethodSingle));
            // Vendor fit methods are offered only for MS/MS spectra.
            if (!ms)
            {
                FitMethods.Add(new Tuple<string, mdroapi.mdroPeakFitMethod_e>(ProcOptsProps.IDS_VENDOR_WIFF,
                                                                                mdroapi.mdroPeakFitMethod_e.mdroPeakFitMethodVendorAnalystWiff));
                FitMethods.Add(new Tuple<string, mdroapi.mdroPeakFitMethod_e>(ProcOptsProps.IDS_VENDOR_WATERS_MSE,
                                                                                mdroapi.mdroPeakFitMethod_e.mdroPeakFitMethodVendorMassLynxMSE));
            }
            // Null when the stored fit method is not in the list, for example a vendor method with
            // ms true, which leaves the combo box empty.
            FitMethod = FitMethods.Where(m => m.Item2 == options.PeakFitMethod).FirstOrDefault();
            MaxIterations = options.MaxIterations.ToString();

            // Make UI dependent part of group.
            if (ms_)
            {
                // The "same as MS" checkbox does not apply to MS spectra.
                cbSameAsMS_.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Else group, synchronised with MS
                IsSameAsMS = (procOpts_ as mdroapi.ProcessingOptions).SyncedPeakSelectOpts;
            }
        }

        /// <summary>
        /// Copy settings.
        /// </summary>
        /// <param name="source">PeakPickingGeneralOptions</param>
        internal void CopySettings(PeakPickingGeneralOptions source)
        {
            if (source != null)
            {
                // The same-as-MS flag is copied only between controls of the same spectrum type.
                if (source.ms_ == this.ms_)
                {
                    // The synced flag only exists for MS/MS.
                    if (!ms_)
                        IsSameAsMS = source.IsSameAsMS;
                }

                IsApplyBaselineCorrection = source.IsApplyBaselineCorrection;
                // Looked up by enum value so the result is an instance from this control's own
                // list; source.FitMethod being null would throw here.
                FitMethod = FitMethods.Where(f => f.Item2 == source.FitMethod.Item2).FirstOrDefault();
                MaxIterations = source.MaxIterations;
            }
        }

        /// <summary>
        /// Validate option page element contents and update output processing options.
        /// </summary>
        /// <param name="errorElement">invalid element</param>
        /// <returns></returns>
        internal bool ValidateOptions(out UIElement errorElement)
        {
            errorElement = null;
            // Parsed values go into this copy, which is not kept; only the parse result decides
            // the return value.
            mdroapi.IProcessingOptions2 newProcOpts = (procOpts_ as mdroapi.IProcessingOptions2).Copy();
            mdroapi.IPeakSelectionOptions2 selectOpts = (ms_) ? (newProcOpts as mdroapi.ProcessingOptions).PeakSelectionMS :
                                                                (newProcOpts as mdroapi.ProcessingOptions).PeakSelectionMSMS;

            // Only validate when the text box is enabled
            if (tbMaxIterations_.IsEnabled)
            {
                try
                {
                    MaxIterations = tbMaxIterations_.Text;
                    int maxIterations;
                    // Any text that is not an Int32, including empty text or a value beyond Int32
                    // range, is reported as invalid.
                    if (!Int32.TryParse(MaxIterations, out maxIterations))
                        throw new Exception(string.Format(ProcOptsProps.ERR_NOT_VALID_INTEGER, MaxIterations));
                    else
                        selectOpts.MaxIterations = maxIterations;
                }
                catch (Exception error)
                {
                    GUIUtils.DisplayWarningMessage(error.Message, true);
                    errorElement = tbMaxIterations_;
                    return false;
                }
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
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
