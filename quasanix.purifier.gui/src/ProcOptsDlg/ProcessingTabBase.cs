/*
 * Backs a WPF options tab that shows and checks one set of spectrum processing settings, either MS
 * or MS/MS, through bindable properties that raise PropertyChanged. Assigning ProcessingOptions
 * splits the options object into its MS and MS/MS parts. A derived page then sets TabType, and
 * that change calls msInitialise so the page can load its values. ValidatePage reads the page's
 * text boxes, which the derived page supplies, and parses each value. It writes each value into a
 * throwaway copy of the options so that bad input is found without changing the live object, and
 * it stops at the first failure.
 */
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace quasanix.purifier.gui.ProcOptsDlg
{
    public partial class ProcessingTabBase : UserControl, IProcOptsPropertyPage, INotifyPropertyChanged
    {
        /// <summary>
        /// The full options object and its two typed parts; the parts are refreshed whenever a
        /// different ProcessingOptions is assigned.
        /// </summary>
        protected mdroapi.IProcessingOptions procOpts_;
        protected mdroapi.MSProcessingOptions msProcOpts_;
        protected mdroapi.MSMSProcessingOptions msmsProcOpts_;

        /// <summary>
        /// The text-valued settings keep the raw text the user typed, so ValidatePage can parse it
        /// and report it back unchanged; only MaximumCharge is held as a number.
        /// </summary>
        protected bool isTakeCentroid_;
        protected string peakHalfWidth_;
        protected string pointsPerDa_;
        protected Tuple<string, mdroapi.mdroSpectrumFmtPref_e> preferredType_;
        protected string minimumNumber_;
        protected short maximumCharge_;
        protected ProcessingTabType_e type_ = ProcessingTabType_e.Unknown;
        protected Tuple<string, mdroapi.mdroAggregationMethod_e> aggregationMethod_;

        /// <summary>
        /// Localised label text for the page's group boxes and fields, read from resources on each
        /// access.
        /// </summary>
        public string CentroidsBoxHeader => ProcOptsProps.IDS_WHEN_CENTROIDS_SAVED;
        public string TakeCentroidsHeader => ProcOptsProps.IDS_TAKE_CENTROIDS;
        public string TransformToProfileHeader => ProcOptsProps.IDS_TRANSFORM_TO_PROFILE;
        public string PeakHalfWidthHeader => ProcOptsProps.IDS_PEAK_HALF_WIDTH;
        public string PointsPerDaHeader => ProcOptsProps.IDS_POINTS_PER_DA;
        public string MultiFormatSpectrumHeader => ProcOptsProps.IDS_MULTI_FORMAT_SPECTRUM;
        public string PreferredTypeHeader => ProcOptsProps.IDS_PREFERRED_TYPE;

        public string PeaksHeader => ProcOptsProps.IDS_PEAKS;
        public string MinimumNumberHeader => ProcOptsProps.IDS_MIN_NUMBER;
        public string MaximumChargeHeader => ProcOptsProps.IDS_MAX_CHARGE;

        public string AggregationHeader => ProcOptsProps.IDS_AGGREGATION;
        public string AggregationMethodHeader => ProcOptsProps.IDS_AGGREGATION_METHOD;

        /// <summary>
        /// Raises change notices for both this property and IsTransformIntoProfile, because the
        /// second is derived from this one and a bound radio pair must update together.
        /// </summary>
        public bool IsTakeCentroid
        {
            get { return isTakeCentroid_; }
            set
            {
                if (isTakeCentroid_ != value)
                {
                    isTakeCentroid_ = value;
                    raisePropertyChanged();
                    raisePropertyChanged(nameof(IsTransformIntoProfile));
                }
            }
        }

        /// <summary>
        /// The mirror of IsTakeCentroid with no storage of its own: setting it to false sets
        /// IsTakeCentroid to true, and that setter raises both notifications.
        /// </summary>
        public bool IsTransformIntoProfile
        {
            get { return !IsTakeCentroid; }
            set
            {
                if (IsTransformIntoProfile != value)
                {
                    IsTakeCentroid = !value;
                }
            }
        }

        public string PeakHalfWidth
        {
            get { return peakHalfWidth_; }
            set
            {
                if (peakHalfWidth_ != value)
                {
                    peakHalfWidth_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public string PointsPerDa
        {
            get { return pointsPerDa_; }
            set
            {
                if (pointsPerDa_ != value)
                {
                    pointsPerDa_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Fixed choices for the preferred-format selector, each pairing display text with the enum
        /// value.
        /// </summary>
        public Tuple<string, mdroapi.mdroSpectrumFmtPref_e>[] PreferredTypes { get; } =
        {
            new Tuple<string, mdroapi.mdroSpectrumFmtPref_e>(ProcOptsProps.IDS_CENTROIDED,
                                                             mdroapi.mdroSpectrumFmtPref_e.mdroSpectrumFmtPrefCentroided),
            new Tuple<string, mdroapi.mdroSpectrumFmtPref_e>(ProcOptsProps.IDS_PROFILE,
                                                             mdroapi.mdroSpectrumFmtPref_e.mdroSpectrumFmtPrefProfile),
        };

        /// <summary>
        /// Uses Tuple reference equality, so a new tuple with the same contents still counts as a
        /// change and raises a notice.
        /// </summary>
        public Tuple<string, mdroapi.mdroSpectrumFmtPref_e> PreferredType
        {
            get { return preferredType_; }
            set
            {
                if (preferredType_ != value)
                {
                    preferredType_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public string MinimumNumber
        {
            get { return minimumNumber_; }
            set
            {
                if (minimumNumber_ != value)
                {
                    minimumNumber_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public short MaximumCharge
        {
            get { return maximumCharge_; }
            set
            {
                if (maximumCharge_ != value)
                {
                    maximumCharge_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The 'as' casts give null for a part that is not of the expected concrete type. Assigning
        /// the same object again does not refresh the parts.
        /// </summary>
        public virtual mdroapi.IProcessingOptions ProcessingOptions
        {
            get { return procOpts_; }
            set
            {
                if (procOpts_ != value)
                {
                    procOpts_ = value;
                    MSProcessingOptions = procOpts_.MS as mdroapi.MSProcessingOptions;
                    MSMSProcessingOptions = procOpts_.MSMS as mdroapi.MSMSProcessingOptions;
                }
            }
        }

        /// <summary>
        /// Unlike the page-value properties, these two setters raise no PropertyChanged.
        /// </summary>
        public mdroapi.MSProcessingOptions MSProcessingOptions
        {
            get { return msProcOpts_; }
            set
            {
                if (msProcOpts_ != value)
                {
                    msProcOpts_ = value;
                }
            }
        }

        public mdroapi.MSMSProcessingOptions MSMSProcessingOptions
        {
            get { return msmsProcOpts_; }
            set
            {
                if (msmsProcOpts_ != value)
                {
                    msmsProcOpts_ = value;
                }
            }
        }

        public enum ProcessingTabType_e
        {
            Unknown,
            MS,
            MSMS,
        }

        /// <summary>
        /// Only a real change of type calls msInitialise, so setting the same type twice does not
        /// load the values again.
        /// </summary>
        public ProcessingTabType_e TabType
        {
            get { return type_; }
            protected set
            {
                if (type_ != value)
                {
                    type_ = value;
                    msInitialise();
                }
            }
        }

        /// <summary>
        /// Starts empty; each entry pairs display text with an aggregation enum value.
        /// </summary>
        public ObservableCollection<Tuple<string, mdroapi.mdroAggregationMethod_e>> AggregationMethods { get; } =
            new ObservableCollection<Tuple<string, mdroapi.mdroAggregationMethod_e>>();

        public Tuple<string, mdroapi.mdroAggregationMethod_e> AggregationMethod
        {
            get { return aggregationMethod_; }
            set
            {
                if (aggregationMethod_ != value)
                {
                    aggregationMethod_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed, so setters
        /// can call this with no argument.
        /// </summary>
        protected void raisePropertyChanged([CallerMemberName] string property = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Writes the page's values to the processing options; each MS/MS-MS page writes its own.
        /// </summary>
        public virtual void ApplyChanges()
        {
        }

        /// <summary>
        /// Reads the page's values from the processing options once the tab type is set; each
        /// MS/MS-MS page reads its own.
        /// </summary>
        protected virtual void msInitialise()
        {
        }

        // The page's controls that ValidatePage reads and points the user at; each page returns its own.
        protected virtual TextBox GetPeakHalfWidthTextBox() { return null; }
        protected virtual TextBox GetPointsPerDaTextBox() { return null; }
        protected virtual TextBox GetPeaksMinimumNumberTextBox() { return null; }
        /// <summary>
        /// Maximum charge is not parsed from text here, so a general UIElement is enough for
        /// focusing on error.
        /// </summary>
        protected virtual UIElement GetPeaksMaximumChargeUIElement() { return null; }

        /// <summary>
        /// Returns false with errorElement set to the control that failed, after showing a warning.
        /// Returns true only when every checked value parses and is accepted by the copied options.
        /// </summary>
        public virtual bool ValidatePage(out UIElement errorElement)
        {
            errorElement = null;

            // Values are written into a copy only to test them; the copy is dropped, and the live
            // options change only through ApplyChanges.
            var procOptsCopy = (procOpts_ as mdroapi.ProcessingOptions).Copy();

            // Half width and points per Da are checked only when profile output is chosen; with
            // centroids taken, bad text in those boxes is ignored.
            if (IsTransformIntoProfile)
            {
                // Validate Peak Half Width.
                try
                {
                    // Reads the box's current text directly and stores it in the property, so the
                    // typed value is kept even if it fails to parse.
                    PeakHalfWidth = GetPeakHalfWidthTextBox().Text;
                    double val;
                    // TryParse uses the current culture, so for example "0,5" may parse as a
                    // decimal or fail depending on the locale; "abc" always fails.
                    if (!double.TryParse(PeakHalfWidth, out val))
                    {
                        // Throwing here sends the parse failure through the same catch as any
                        // exception from assigning to the options.
                        throw new Exception(String.Format(ProcOptsProps.ERR_NOT_NUMERIC_VALUE, PeakHalfWidth));
                    }
                    // Any type other than MS, including Unknown, writes to the MS/MS part.
                    if (TabType == ProcessingTabType_e.MS)
                    {
                        procOptsCopy.MS.UncentroidingHalfWidth = val;
                    }
                    else
                    {
                        procOptsCopy.MSMS.UncentroidingHalfWidth = val;
                    }
                }
                catch (Exception ex)
                {
                    // The caller receives the box back through errorElement and can move focus to
                    // it.
                    GUIUtils.DisplayWarningMessage(ex.Message, true);
                    errorElement = GetPeakHalfWidthTextBox();
                    return false;
                }

                // Validate Points per Da.
                try
                {
                    PointsPerDa = GetPointsPerDaTextBox().Text;
                    int val;
                    // Must be a whole number: "20" parses, while "20.5" fails and shows the
                    // not-valid-integer warning.
                    if (!int.TryParse(PointsPerDa, out val))
                    {
                        throw new Exception(String.Format(ProcOptsProps.ERR_NOT_VALID_INTEGER, PointsPerDa));
                    }
                    if (TabType == ProcessingTabType_e.MS)
                    {
                        procOptsCopy.MS.UncentroidingPointsPerDa = val;
                    }
                    else
                    {
                        procOptsCopy.MSMS.UncentroidingPointsPerDa = val;
                    }
                }
                catch (Exception ex)
                {
                    GUIUtils.DisplayWarningMessage(ex.Message, true);
                    errorElement = GetPointsPerDaTextBox();
                    return false;
                }
            }

            // Validate Peaks / Minimum Number.
            try
            {
                // Checked for every tab, whether centroids or profile output is chosen.
                MinimumNumber = GetPeaksMinimumNumberTextBox().Text;
                int val;
                if (!int.TryParse(MinimumNumber, out val))
                {
                    throw new Exception(String.Format(ProcOptsProps.ERR_NOT_VALID_INTEGER, MinimumNumber));
                }
                if (TabType == ProcessingTabType_e.MS)
                {
                    procOptsCopy.MS.MinPeakCount = val;
                }
                else
                {
                    procOptsCopy.MSMS.MinPeakCount = val;
                }
            }
            catch (Exception ex)
            {
                GUIUtils.DisplayWarningMessage(ex.Message, true);
                errorElement = GetPeaksMinimumNumberTextBox();
                return false;
            }

            // Validate Peaks / Maximum Charge.
            try
            {
                // MaximumCharge is already a short, so there is no parse step; the only failure
                // comes from assigning it to the copied options.
                if (TabType == ProcessingTabType_e.MS)
                {
                    procOptsCopy.MS.MaxPeakCharge = MaximumCharge;
                }
                else
                {
                    procOptsCopy.MSMS.MaxPeakCharge = MaximumCharge;
                }
            }
            catch (Exception ex)
            {
                GUIUtils.DisplayWarningMessage(ex.Message, true);
                errorElement = GetPeaksMaximumChargeUIElement();
                return false;
            }

            // Reached only when every applicable check above has passed.
            return true;
        }
    }
}
