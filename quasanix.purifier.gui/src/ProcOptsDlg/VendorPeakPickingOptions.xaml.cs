/*
 * Lets the user view and edit vendor-specific peak-picking options for one fit method at a time,
 * while the control works on a private copy of the processing options. The parent page's FitMethod
 * change notifications decide which list the grid shows. Edits for the fit method being left are
 * saved, so switching back restores them. A fit method with no saved list is loaded fresh from the
 * MS/MS peak selection options. ValidateOptions tries the edits on a throwaway copy, and
 * ApplyChanges writes them into the original options object, so ProcessingOptions must be set
 * before either is used.
 */
using mdroapi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace quasanix.purifier.gui.ProcOptsDlg
{
    public class VendorOption
    {
        public string Value { set; get; }
        /// <summary>
        /// Maps Option to a localized display string; any enum value not listed in the switch shows
        /// IDS_UNKNOWN.
        /// </summary>
        public string Description
        {
            get
            {
                switch (Option)
                {
                    case mdroPeakVendorOption_e.mdroPeakVendorOptionEnableCuda: return resources.ProcOptsProps.IDS_VENDOR_OPTION_ENABLECUDA;
                    case mdroPeakVendorOption_e.mdroPeakVendorOptionFWHMMin: return resources.ProcOptsProps.IDS_VENDOR_OPTION_FWHMMIN;
                    case mdroPeakVendorOption_e.mdroPeakVendorOptionHeThreshold: return resources.ProcOptsProps.IDS_VENDOR_OPTION_HETHRESHOLD;
                    case mdroPeakVendorOption_e.mdroPeakVendorOptionIntenThreshold: return resources.ProcOptsProps.IDS_VENDOR_OPTION_INTENTHRESHOLD;
                    case mdroPeakVendorOption_e.mdroPeakVendorOptionLeThreshold: return resources.ProcOptsProps.IDS_VENDOR_OPTION_LETHRESHOLD;
                    case mdroPeakVendorOption_e.mdroPeakVendorOptionLockmassToleranceAMU: return resources.ProcOptsProps.IDS_VENDOR_OPTION_LOCKMASSTOLERANCE;
                    case mdroPeakVendorOption_e.mdroPeakVendorOptionLockmassZ1: return resources.ProcOptsProps.IDS_VENDOR_OPTION_LOCKMASSZ1;
                    case mdroPeakVendorOption_e.mdroPeakVendorOptionLockmassZ2: return resources.ProcOptsProps.IDS_VENDOR_OPTION_LOCKMASSZ2;
                    case mdroPeakVendorOption_e.mdroPeakVendorOptionMaxPeaks: return resources.ProcOptsProps.IDS_VENDOR_OPTION_MAXPEAKS;
                    case mdroPeakVendorOption_e.mdroPeakVendorOptionMsResolution: return resources.ProcOptsProps.IDS_VENDOR_OPTION_MSRESOLUTION;
                }
                return resources.ProcOptsProps.IDS_UNKNOWN;
            }
        }
        public mdroPeakVendorOption_e Option { set; get; }
    }

    /// <summary>
    /// Interaction logic for VendorPeakPickingOptions.xaml
    /// </summary>
    public partial class VendorPeakPickingOptions : UserControl
    {
        /// <summary>
        /// Working copy made when ProcessingOptions is assigned; new fit-method lists are read from
        /// it and validation copies it again.
        /// </summary>
        private IProcessingOptions procOpts_;
        /// <summary>
        /// The object passed in by the caller; ApplyChanges writes into this one, not into the
        /// working copy.
        /// </summary>
        private IProcessingOptions originalOpts_;
        /// <summary>
        /// Stays null until the parent page first reports a FitMethod that has a value.
        /// </summary>
        private mdroPeakFitMethod_e? currentFitMethod_;
        /// <summary>
        /// Created lazily on the first fit-method switch; holds one saved list per fit method, so
        /// edits survive switching away and back.
        /// </summary>
        private Dictionary<mdroPeakFitMethod_e, List<VendorOption>> userVendorOptions_;

        public string Header
        {
            get { return resources.ProcOptsProps.IDS_VENDOR_PEAK_PICKING_OPTS; }
        }

        public string ValueHeader
        {
            get { return resources.ProcOptsProps.IDS_VALUE_CLICK_TO_EDIT; }
        }

        public string OptionHeader
        {
            get { return resources.ProcOptsProps.IDS_OPTION_NAME; }
        }

        public ObservableCollection<VendorOption> VendorOptions { set; get; }

        public IProcessingOptions ProcessingOptions
        {
            set
            {
                // Reference comparison: assigning the same object again keeps the current copy,
                // while a different object replaces it.
                if (originalOpts_ != value)
                {
                    originalOpts_ = value;
                    procOpts_ = (value as ProcessingOptions).Copy();
                }
            }
            get { return procOpts_; }
        }

        public VendorPeakPickingOptions()
        {
            VendorOptions = new ObservableCollection<VendorOption>();
            this.InitializeComponent();
            // Headers can only be set after InitializeComponent, because that call creates the
            // column fields.
            valueColumn_.Header = ValueHeader;
            optionNameColumn_.Header = OptionHeader;
        }

        internal void ParentPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FitMethod")
            {
                if (sender is PeakPickingOptsPage)
                {
                    // Saves the outgoing list only when a fit method was active and the list has
                    // entries. The saved list holds the same VendorOption objects, so values
                    // edited in the grid are kept.
                    if (currentFitMethod_.HasValue && VendorOptions.Count > 0)
                    {
                        if (userVendorOptions_ == null)
                        {
                            userVendorOptions_ = new Dictionary<mdroPeakFitMethod_e, List<VendorOption>>();
                        }

                        userVendorOptions_[currentFitMethod_.Value] = new List<VendorOption>(VendorOptions);
                    }
                    
                    // The grid is cleared even when the new FitMethod is null; in that case
                    // currentFitMethod_ keeps its previous value.
                    VendorOptions.Clear();

                    var fitMethod = (sender as PeakPickingOptsPage).FitMethod;

                    if (fitMethod.HasValue)
                    {
                        currentFitMethod_ = fitMethod;

                        // A list saved for this fit method takes priority over the values stored
                        // in the options.
                        if (userVendorOptions_ != null && userVendorOptions_.ContainsKey(currentFitMethod_.Value))
                        {
                            foreach (var option in userVendorOptions_[currentFitMethod_.Value])
                            {
                                VendorOptions.Add(option);
                            }
                        }
                        else
                        {
                            var peakOpts = (ProcessingOptions as ProcessingOptions).PeakSelectionMSMS as PeakSelectionOptions;
                            uint count = peakOpts.GetVendorOptionCount(currentFitMethod_.Value);
                            // Options are loaded by index, from 0 up to count minus 1, so the grid
                            // follows the order the options object reports.
                            for (uint i = 0; i < count; ++i)
                            {
                                mdroPeakVendorOption_e key;
                                string value;
                                peakOpts.GetVendorOption(currentFitMethod_.Value, i, out key, out value);
                                VendorOptions.Add(new VendorOption() { Value = value, Option = key });
                            }
                        }
                    }
                }
            }
        }

        internal bool ValidateOptions(out UIElement errorElement)
        {
            errorElement = null;

            // A hidden control, or one with no fit method chosen, always passes.
            if (this.Visibility == Visibility.Visible && currentFitMethod_.HasValue)
            {
                try
                {
                    // Values are set on a fresh copy, so a rejected value leaves procOpts_
                    // untouched.
                    var copy = (ProcessingOptions as ProcessingOptions).Copy() as ProcessingOptions;
                    var opts = copy.PeakSelectionMSMS as IPeakSelectionOptions3;

                    foreach (VendorOption vendorOpts in VendorOptions)
                    {
                        opts.SetVendorOption(currentFitMethod_.Value, vendorOpts.Option, vendorOpts.Value); ;
                    }
                }
                catch (Exception ex)
                {
                    Utilities.GUIUtils.DisplayWarningMessage(ex.Message, true);
                    errorElement = vendorOptionsGrid_;

                    return false;
                }
            }

            return true;
        }

        internal void CopySettings(VendorPeakPickingOptions options)
        {
            // Copies only when the source has a fit method and at least one option. Each entry is
            // copied, so later edits in one control don't change the other. The saved per-method
            // lists are not copied.
            if (options.currentFitMethod_.HasValue && options.VendorOptions.Count > 0)
            {
                currentFitMethod_ = options.currentFitMethod_;
                VendorOptions.Clear();
                foreach (VendorOption option in options.VendorOptions)
                {
                    VendorOptions.Add(new VendorOption() { Option = option.Option, Value = option.Value });
                }
            }
        }

        internal void ApplyChanges()
        {
            // Nothing is written when the list is empty. Values are keyed by the original options'
            // own PeakFitMethod.
            if (VendorOptions.Count > 0)
            {
                var opts = (originalOpts_ as ProcessingOptions).PeakSelectionMSMS as IPeakSelectionOptions3;
                foreach (VendorOption vendorOpts in VendorOptions)
                {
                    opts.SetVendorOption(opts.PeakFitMethod, vendorOpts.Option, vendorOpts.Value); ;
                }
            }
        }
    }
}
