/*
 * Provides a WPF dialog that collects the retention-time and m/z windows for an extracted ion
 * chromatogram and then computes it. CalculateXICDlg owns a CalculateXICOptions instance, and both
 * classes expose change-notifying properties for binding. The options class keeps a three-way
 * retention-time mode (whole run, current TIC view, user values) and a two-way m/z mode (current
 * spectrum view, user values). It shows these as formatted strings whose setters parse user input.
 * On confirm, the click handler settles the name and closes with a true result. CalculateXIC, a
 * separate public call, asks the options for ranges in seconds and runs an XICCalculator on either
 * the whole project or the selected source.
 */
namespace quasanix.purifier.gui.Dialogs
{
    using quasanix.purifier.gui.Lib;
    using quasanix.purifier.gui.resources;
    using quasanix.purifier.gui.settings;
    using quasanix.purifier_api;
    using quasanix.purifier_api.internalclasses;
    using quasanix.purifier_api.Peptide;
    using quasanix.purifier_api.Rover;
    using quasanix.purifier_api.xic;
    using PurifierApiExtensionMethods;
    using ScanViewLib;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using quasanix.purifier_api.errors;

    /// <summary>
    /// Interaction logic for CalculateXICDlg.xaml
    /// </summary>
    public partial class CalculateXICDlg : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Options the dialog edits and CalculateXIC reads. Replacing the whole instance notifies
        /// bindings here, while edits inside it are notified by the options object itself.
        /// </summary>
        public CalculateXICOptions XICOptions
        {
            get
            {
                return xicOptions_;
            }
            set
            {
                if (xicOptions_ != value)
                {
                    xicOptions_ = value;
                    raisePropertyChanged("XICOptions");
                }
            }
        }
        /// <summary>
        /// Raised through raisePropertyChanged; in this class only XICOptions changes are reported.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Label texts for the dialog are read from the Purifier resource strings, so they follow
        /// the resource set in use rather than fixed text.
        /// </summary>
        public string NameHeader
        {
            get
            {
                return Purifier.IDH_NAME;
            }
        }
        public string ScanRangeHeader
        {
            get
            {
                return Purifier.IDH_SCAN_RANGE;
            }
        }
        public string WholeRangeHeader
        {
            get
            {
                return Purifier.IDH_WHOLE_RANGE;
            }
        }
        public string TICRangeHeader
        {
            get
            {
                return Purifier.IDH_TIC_RANGE;
            }
        }
        public string UserDefinedHeader
        {
            get
            {
                return Purifier.IDH_USER_DEFINED;
            }
        }
        public string StartHeader
        {
            get
            {
                return Purifier.TXT_START;
            }
        }
        public string EndHeader
        {
            get
            {
                return Purifier.TXT_END;
            }
        }
        public string MZRangeHeader
        {
            get
            {
                return Purifier.IDH_MZ_RANGE;
            }
        }
        public string CurrentScanRangeHeader
        {
            get
            {
                return Purifier.IDH_CURRENT_SCAN_RANGE;
            }
        }
        public string CalculateHeader
        {
            get
            {
                return Purifier.IDS_CALCULATE;
            }
        }
        public string CancelHeader
        {
            get
            {
                return Purifier.TXT_CANCEL;
            }
        }
        /// <summary>
        /// Builds options for a free XIC, named from the shared counter and seeded from the current
        /// spectrum view. The options are created before InitializeComponent, so they already exist
        /// when the window's components are initialised.
        /// </summary>
        public CalculateXICDlg(GUIProjectDocument document)
        {
            XICOptions = new CalculateXICOptions(document);
            document_ = document;
            Title = Purifier.IDH_CALCULATE_XIC;
            InitializeComponent();
        }

        /// <summary>
        /// Builds options for a given peptide, named after its sequence and with an m/z window
        /// around its experimental m/z. The peptide's m/z is also passed on to the calculator.
        /// </summary>
        public CalculateXICDlg(GUIProjectDocument document, IPurifierPeptide peptide)
        {
            XICOptions = new CalculateXICOptions(document, peptide);
            document_ = document;
            Title = Purifier.IDH_CALCULATE_XIC;
            InitializeComponent();
        }

        /// <summary>
        /// Computes the XIC from the current options and returns it, or returns null after
        /// reporting the problem. Exceptions do not leave this method, because any exception is
        /// reported and logged here.
        /// </summary>
        public XIC CalculateXIC()
        {
            // The busy lock is disposed when the using block exits, on every return path and after
            // a caught exception.
            using (new Utilities.ApplicationBusyLock())
            {
                try
                {
                    if (document_ != null)
                    {
                        // A multifile project that isn't independent is calculated over the
                        // project manager; otherwise only the selected source is used. A new
                        // calculator replaces the previous one on each call with a document.
                        if (document_.IsMultifile && !document_.ProjectManager.IsIndependentMultifile)
                        {
                            calculator_ = new XICCalculator(document_.ProjectManager);
                        }
                        else
                        {
                            calculator_ = new XICCalculator(document_.SelectedSource);
                        }
                    }
                    // With no document, calculator_ keeps whatever an earlier call left, which is
                    // null on a first call, and the method then returns null.
                    if (calculator_ != null)
                    {
                        double rtStart;
                        double rtEnd;
                        double minMz;
                        double maxMz;
                        // GetXICRanges returns false when no source is selected. In that case Init
                        // and Calculate are skipped and the outcome depends only on the
                        // calculator's error handler. It can also throw a converted Purifier
                        // exception, which is caught below.
                        if (XICOptions.GetXICRanges(out rtStart, out rtEnd, out minMz, out maxMz))
                        {
                            calculator_.Init(rtStart, rtEnd, minMz, maxMz, XICOptions.Name, XICOptions.PeptideMZ);
                            // A failed calculation is reported here and returns early, so the same
                            // failure is not reported a second time by the check below.
                            if (!calculator_.Calculate())
                            {
                                PurifierGUISettings.PurifierApplication.ReportError(calculator_.ErrorHandler);
                                return null;
                            }
                        }
                        // A valid error handler yields the calculated XIC. Otherwise the error is
                        // reported and the method falls through to return null.
                        if (calculator_.ErrorHandler.isValid())
                            return calculator_.PurifierXIC;
                        else
                            PurifierGUISettings.PurifierApplication.ReportError(calculator_.ErrorHandler);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is both shown to the user and written to the application log
                    // under the GUI source.
                    PurifierGUISettings.PurifierApplication.ReportException(ex);
                    PurifierApiEnvironment.AppLogger.LogException(ex, msparser.ms_loggingmonitor.Source_e.GUI);
                }
                return null;
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the named property, but only when there is a subscriber.
        /// </summary>
        private void raisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        private CalculateXICOptions xicOptions_;
        private XICCalculator calculator_;
        private GUIProjectDocument document_;


        /// <summary>
        /// Confirms the dialog. A blank or whitespace name is replaced by "XIC n" from the shared
        /// counter, and the counter advances on every confirm, even when the user typed a name.
        /// Setting DialogResult to true closes the window. Example: with the counter at 3 and the
        /// name cleared, the name becomes "XIC 3" and the counter moves to 4.
        /// </summary>
        private void calculateBtn__Click(object sender, RoutedEventArgs e)
        {
            if (XICOptions.Name.IsNullOrWhiteSpace())
                XICOptions.Name = string.Format("XIC {0}", CalculateXICOptions.xicCounter_);
            XICOptions.IncrementXICCounter();
            DialogResult = true;
        }
    }

    /// <summary>
    /// Holds the range choices and values behind the XIC dialog and turns them into calculator
    /// inputs through GetXICRanges. Every property raises change notifications for binding.
    /// </summary>
    public class CalculateXICOptions : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the document's selected source, or null when there is no document. It is read
        /// again on each access, so it follows changes to the selection.
        /// </summary>
        private ISource source_
        {
            get
            {
                if (document_ != null)
                    return document_.SelectedSource;
                else
                    return null;
            }
        }
        /// <summary>
        /// Says where a range comes from: the full run, the current view, or values typed by the
        /// user. The m/z range uses only View_Range and User_Range.
        /// </summary>
        public enum ScanRangeType_e
        {
            Whole_Range,
            View_Range,
            User_Range
        }
        /// <summary>
        /// The peptide's m/z for the calculator, or null for an XIC not tied to a peptide.
        /// </summary>
        public double? PeptideMZ
        {
            get
            {
                if (peptide_ != null)
                    return peptide_.MoverZ;
                else
                    return null;
            }
        }
        private double ticViewStart_;
        /// <summary>
        /// Start of the visible TIC range, in Unit. The formatted start shows this value in view
        /// mode, so a change also notifies TICScanRangeStart.
        /// </summary>
        public double TICViewStart
        {
            get
            {
                return ticViewStart_;
            }
            set
            {
                if (ticViewStart_ != value)
                {
                    ticViewStart_ = value;
                    raisePropertyChanged("TICViewStart");
                    raisePropertyChanged("TICScanRangeStart");
                }
            }
        }
        private double ticViewEnd_;
        /// <summary>
        /// End of the visible TIC range, in Unit. A change also notifies TICScanRangeEnd.
        /// </summary>
        public double TICViewEnd
        {
            get
            {
                return ticViewEnd_;
            }
            set
            {
                if (ticViewEnd_ != value)
                {
                    ticViewEnd_ = value;
                    raisePropertyChanged("TICViewEnd");
                    raisePropertyChanged("TICScanRangeEnd");
                }
            }
        }
        private ScanViewLib.UnitTypes unit_;
        /// <summary>
        /// Unit for every retention-time value in this class. UNITS_SCANS is stored as
        /// UNITS_SECONDS, while every other unit, including UNITS_NSCANS, is kept as given. A
        /// change also notifies UnitString.
        /// </summary>
        public ScanViewLib.UnitTypes Unit
        {
            get
            {
                return unit_;
            }
            set
            {
                if (unit_ != value)
                {
                    if (value == UnitTypes.UNITS_SCANS)
                        unit_ = UnitTypes.UNITS_SECONDS;
                    else
                        unit_ = value;
                    raisePropertyChanged("Unit");
                    raisePropertyChanged("UnitString");
                }
            }
        }

        public string UnitString
        {
            get
            {
                return Unit.ToDisplayString();
            }
        }
        private bool ticRangeSet_;
        /// <summary>
        /// Set to true by SetViewTICRange; nothing in this class clears it.
        /// </summary>
        public bool IsTICRangeSet
        {
            get
            {
                return ticRangeSet_;
            }
            set
            {
                if (ticRangeSet_ != value)
                {
                    ticRangeSet_ = value;
                    raisePropertyChanged("IsTICRangeSet");
                }
            }
        }
        /// <summary>
        /// Current retention-time mode, starting at the current-view range. The three
        /// Is...ScanRange flags below are radio-style views of this one field.
        /// </summary>
        private ScanRangeType_e ticScanRange_ = ScanRangeType_e.View_Range;
        /// <summary>
        /// Setting this to true selects user values. Setting it to false changes nothing, because
        /// another option is selected only by setting that option to true. Any change notifies all
        /// three mode flags and both formatted bounds, since their text depends on the mode.
        /// </summary>
        public bool IsUserDefinedScanRange
        {
            get { return ticScanRange_ == ScanRangeType_e.User_Range; }
            set
            {
                if (IsUserDefinedScanRange != value)
                {
                    if (value)
                        ticScanRange_ = ScanRangeType_e.User_Range;
                    
                    raisePropertyChanged("IsUserDefinedScanRange");
                    raisePropertyChanged("IsWholeScanRange");
                    raisePropertyChanged("IsCurrentTICScanRange");
                    raisePropertyChanged("TICScanRangeStart");
                    raisePropertyChanged("TICScanRangeEnd");
                }
            }
        }
        /// <summary>
        /// Same pattern as above: setting true selects the whole run, and setting false leaves the
        /// mode unchanged.
        /// </summary>
        public bool IsWholeScanRange
        {
            get { return ticScanRange_ == ScanRangeType_e.Whole_Range; }
            set
            {
                if (IsWholeScanRange != value)
                {
                    if (value)
                        ticScanRange_ = ScanRangeType_e.Whole_Range;
                        
                    raisePropertyChanged("IsUserDefinedScanRange");
                    raisePropertyChanged("IsWholeScanRange");
                    raisePropertyChanged("IsCurrentTICScanRange");
                    raisePropertyChanged("TICScanRangeStart");
                    raisePropertyChanged("TICScanRangeEnd");
                }
            }
        }
        /// <summary>
        /// Same pattern again: setting true selects the current TIC view, and setting false leaves
        /// the mode unchanged.
        /// </summary>
        public bool IsCurrentTICScanRange
        {
            get { return ticScanRange_ == ScanRangeType_e.View_Range; }
            set
            {
                if (IsCurrentTICScanRange != value)
                {
                    if (value)
                        ticScanRange_ = ScanRangeType_e.View_Range;

                    raisePropertyChanged("IsUserDefinedScanRange");
                    raisePropertyChanged("IsWholeScanRange");
                    raisePropertyChanged("IsCurrentTICScanRange");
                    raisePropertyChanged("TICScanRangeStart");
                    raisePropertyChanged("TICScanRangeEnd");
                }
            }
        }

        /// <summary>
        /// Current m/z mode, starting with user values. SetMZRange switches it to the view range
        /// through IsMZScanRangeSet.
        /// </summary>
        private ScanRangeType_e mzRange_ = ScanRangeType_e.User_Range;
        public bool IsCurrentMZScanRange
        {
            get { return mzRange_ == ScanRangeType_e.View_Range; }
            set
            {
                if (IsCurrentMZScanRange != value)
                {
                    if (value)
                        mzRange_ = ScanRangeType_e.View_Range;

                    raisePropertyChanged("IsCurrentMZScanRange");
                    raisePropertyChanged("IsUserMZScanRange");
                    raisePropertyChanged("MZScanRangeStart");
                    raisePropertyChanged("MZScanRangeEnd");
                }
            }
        }
        /// <summary>
        /// Unlike the other mode flags, this setter raises its four notifications on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public bool IsUserMZScanRange
        {
            get { return mzRange_ == ScanRangeType_e.User_Range; }
            set
            {
                if (IsUserMZScanRange != value)
                {
                    if (value)
                        mzRange_ = ScanRangeType_e.User_Range;
                }
                raisePropertyChanged("IsCurrentMZScanRange");
                raisePropertyChanged("IsUserMZScanRange");
                raisePropertyChanged("MZScanRangeStart");
                raisePropertyChanged("MZScanRangeEnd");
            }
        }
        private int ticFirstId_;
        /// <summary>
        /// Scan ids of the visible TIC range, filled by SetViewTICScanIDRange. The range
        /// calculation in this class uses TICViewStart and TICViewEnd instead.
        /// </summary>
        public int TICFirstId
        {
            get
            {
                return ticFirstId_;
            }
            set
            {
                if (ticFirstId_ != value)
                {
                    ticFirstId_ = value;
                    raisePropertyChanged("TICFirstId");
                }
            }
        }
        private int ticLastId_;
        public int TICLastId
        {
            get
            {
                return ticLastId_;
            }
            set
            {
                if (ticLastId_ != value)
                {
                    ticLastId_ = value;
                    raisePropertyChanged("TICLastId");
                }
            }
        }
        private bool scanRangeSet_;
        /// <summary>
        /// Whether a view m/z range is available. Setting it to true also selects the current view
        /// as the m/z mode. Setting it to false leaves the mode as it is, so SetMZTol and SetUserMZ
        /// keep View_Range selected if it already was.
        /// </summary>
        public bool IsMZScanRangeSet
        {
            get
            {
                return scanRangeSet_;
            }
            set
            {
                if (scanRangeSet_ != value)
                {
                    scanRangeSet_ = value;
                    raisePropertyChanged("IsScanRangeSet");
                    if (IsMZScanRangeSet)
                        IsCurrentMZScanRange = true;
                }
            }
        }
        private double scanRangeMin_;
        /// <summary>
        /// User-entered retention-time start in Unit, written through TICScanRangeStart.
        /// </summary>
        public double ScanRangeMin
        {
            get
            {
                return scanRangeMin_;
            }
            set
            {
                if (scanRangeMin_ != value)
                {
                    scanRangeMin_ = value;
                    raisePropertyChanged("ScanRangeMin");
                }
            }
        }
        private double scanRangeMax_;
        /// <summary>
        /// User-entered retention-time end in Unit, written through TICScanRangeEnd.
        /// </summary>
        public double ScanRangeMax
        {
            get
            {
                return scanRangeMax_;
            }
            set
            {
                if (scanRangeMax_ != value)
                {
                    scanRangeMax_ = value;
                    raisePropertyChanged("ScanRangeMax");
                }
            }
        }

        /// <summary>
        /// Start of the retention-time range as text for the current mode. Whole mode shows the
        /// first scan of the source, view mode shows the view start, and user mode shows the user
        /// value. Values are formatted with up to four decimals, so 12.345678 shows as "12.3457".
        /// Any failure is logged and shows as "0".
        /// </summary>
        public string TICScanRangeStart
        {
            get
            {
                try
                {
                    // Logs a debug note when no source is selected. In whole mode the Scan call
                    // below then fails, and the getter falls back to "0".
                    if (document_.SelectedSource == null)
                        PurifierApiEnvironment.AppLogger.LogMessage("SelectedSource Is Null", msparser.ms_loggingmonitor.Source_e.TEST, msparser.ms_loggingmonitor.Level_e.LOG_DEBUG);
                    if (IsWholeScanRange)
                    {
                        // Scan(1) and Scan(ScanCount) are used as the first and last scans.
                        // Scan-id units show the scan's id, and other units show the scan's value
                        // converted to MDRO units.
                        if (Unit == UnitTypes.UNITS_NSCANS)
                            return source_.Scan(1).MdroScanId.ToString();
                        else
                            return source_.Scan(1).MdroScan[this.Unit.ToMdroUnits()].ToString("0.####");
                    }
                    else if(IsCurrentTICScanRange)
                    {
                        // Scan ids show as whole numbers, so a view start of 15.9 shows as "15".
                        if (Unit == UnitTypes.UNITS_NSCANS)
                            return ((int)TICViewStart).ToString();
                        else
                            return TICViewStart.ToString("0.####");
                    }
                    else if(IsUserDefinedScanRange)
                    {
                        return ScanRangeMin.ToString("0.####");
                    }
                }
                catch (Exception ex)
                {
                    PurifierApiEnvironment.AppLogger.LogException(ex);
                }
                return "0";
            }
            // Only user mode accepts input; in other modes typed text is ignored. Text that is not
            // a number raises a notification, so the binding reads the property again and shows
            // the last accepted value. In scan-id units the parsed value is truncated, so "12.7"
            // is stored as 12. Parsing uses the current culture.
            set
            {
                try
                {
                    if (!IsWholeScanRange && !IsCurrentTICScanRange && IsUserDefinedScanRange)
                    {
                        if (Unit == UnitTypes.UNITS_NSCANS)
                            ScanRangeMin = (int)Double.Parse(value);
                        else
                            ScanRangeMin = Double.Parse(value);
                        raisePropertyChanged("TICScanRangeStart");
                    }
                }
                catch (FormatException)
                {
                    raisePropertyChanged("TICScanRangeStart");
                }
            }
        }

        /// <summary>
        /// Mirror of TICScanRangeStart for the end of the range. Whole mode shows the scan at index
        /// ScanCount, and failures show as "0".
        /// </summary>
        public string TICScanRangeEnd
        {
            get
            {
                try
                {
                    if (IsWholeScanRange)
                    {
                        if (Unit == UnitTypes.UNITS_NSCANS)
                            return document_.SelectedSource.Scan(source_.ScanCount).MdroScanId.ToString();
                        else
                            return document_.SelectedSource.Scan(source_.ScanCount).MdroScan[this.Unit.ToMdroUnits()].ToString("0.####");
                    }
                    else if(IsCurrentTICScanRange)
                    {
                        if (Unit == UnitTypes.UNITS_NSCANS)
                            return ((int)TICViewEnd).ToString();
                        else
                            return TICViewEnd.ToString("0.####");
                    }
                    else if(IsUserDefinedScanRange)
                    {
                        return ScanRangeMax.ToString("0.####");
                    }
                }
                catch (Exception ex)
                {
                    PurifierApiEnvironment.AppLogger.LogException(ex);
                }
                return "0";
            }
            // Same rules as the start setter: user mode only, truncation in scan-id units, and a
            // reread on text that is not a number.
            set
            {
                try
                {
                    if (!IsWholeScanRange && !IsCurrentTICScanRange && IsUserDefinedScanRange)
                    {
                        if (Unit == UnitTypes.UNITS_NSCANS)
                            ScanRangeMax = (int)Double.Parse(value);
                        else
                            ScanRangeMax = Double.Parse(value);
                        raisePropertyChanged("TICScanRangeEnd");
                    }
                }
                catch (FormatException)
                {
                    raisePropertyChanged("TICScanRangeEnd");
                }
            }
        }

        /// <summary>
        /// Start of the m/z range as text: the user minimum in user mode, the view minimum in view
        /// mode. Only user mode accepts input, and text that is not a number triggers a reread as
        /// with the retention-time bounds.
        /// </summary>
        public string MZScanRangeStart
        {
            get
            {
                if (mzRange_ == ScanRangeType_e.User_Range)
                {
                    return UserMZMin.ToString("0.####");
                }
                else if (mzRange_ == ScanRangeType_e.View_Range)
                {
                    return MZMin.ToString("0.####");
                }
                return "0";
            }
            set
            {
                try
                {
                    if (mzRange_ == ScanRangeType_e.User_Range)
                    {
                        UserMZMin = Double.Parse(value);
                        raisePropertyChanged("MZScanRangeStart");
                    }
                }
                catch (FormatException)
                {
                    raisePropertyChanged("MZScanRangeStart");
                }
            }
        }

        /// <summary>
        /// End of the m/z range as text. It follows the same rules as MZScanRangeStart, using
        /// UserMZMax or MZMax.
        /// </summary>
        public string MZScanRangeEnd
        {
            get
            {
                if (mzRange_ == ScanRangeType_e.User_Range)
                {
                    return UserMZMax.ToString("0.####");
                }
                else if (mzRange_ == ScanRangeType_e.View_Range)
                {
                    return MZMax.ToString("0.####");
                }
                return "0";
            }
            set
            {
                try
                {
                    if (mzRange_ == ScanRangeType_e.User_Range)
                    {
                        UserMZMax = Double.Parse(value);
                        raisePropertyChanged("MZScanRangeEnd");
                    }
                }
                catch (FormatException)
                {
                    raisePropertyChanged("MZScanRangeEnd");
                }
            }
        }

        private double userMZMin_;
        /// <summary>
        /// Lower m/z bound used in user mode. It is set from typed text, from a tolerance window,
        /// or directly by SetUserMZ.
        /// </summary>
        public double UserMZMin
        {
            get
            {
                return userMZMin_;
            }
            set
            {
                if (userMZMin_ != value)
                {
                    userMZMin_ = value;
                    raisePropertyChanged("UserMZMin");
                }
            }
        }
        private double userMZMax_;
        /// <summary>
        /// Upper m/z bound used in user mode, set the same ways as UserMZMin.
        /// </summary>
        public double UserMZMax
        {
            get
            {
                return userMZMax_;
            }
            set
            {
                if (userMZMax_ != value)
                {
                    userMZMax_ = value;
                    raisePropertyChanged("UserMZMax");
                }
            }
        }
        private double userMZ_;
        public double UserMZ
        {
            get
            {
                return userMZ_;
            }
            set
            {
                if (userMZ_ != value)
                {
                    userMZ_ = value;
                    raisePropertyChanged("UserMZ");
                }
            }
        }
        private double mzMin_;
        /// <summary>
        /// Lower and upper m/z of the current spectrum view, filled by SetMZRange.
        /// </summary>
        public double MZMin
        {
            get
            {
                return mzMin_;
            }
            set
            {
                if (mzMin_ != value)
                {
                    mzMin_ = value;
                    raisePropertyChanged("MZMin");
                }
            }
        }
        private double mzMax_;
        public double MZMax
        {
            get
            {
                return mzMax_;
            }
            set
            {
                if (mzMax_ != value)
                {
                    mzMax_ = value;
                    raisePropertyChanged("MZMax");
                }
            }
        }
        private Tolerance tol_;
        public Tolerance Tol
        {
            get
            {
                return tol_;
            }
            set
            {
                if (tol_ != value)
                {
                    tol_ = value;
                    raisePropertyChanged("Tol");
                }
            }
        }
        private bool scanUserDefine_ = false;
        public bool IsScanUserDefine
        {
            get
            {
                return scanUserDefine_;
            }
            set
            {
                if (scanUserDefine_ != value)
                {
                    scanUserDefine_ = value;
                    raisePropertyChanged("IsScanUserDefine");
                }
            }
        }
        private string name_;
        /// <summary>
        /// Name given to the XIC and passed on to the calculator. The dialog replaces a blank name
        /// on confirm.
        /// </summary>
        public string Name
        {
            get
            {
                return name_;
            }
            set
            {
                if (name_ != value)
                {
                    name_ = value;
                    raisePropertyChanged("Name");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When this is null, source_ is null and GetXICRanges returns false. The first constructor
        /// reads its scan view, so that constructor needs a document that is not null.
        /// </summary>
        private GUIProjectDocument document_;
        private IPurifierPeptide peptide_;



        /// <summary>
        /// Names the XIC from the counter without advancing it; the dialog advances it on confirm.
        /// When a spectrum view exists, its visible m/z region becomes the view range, which also
        /// selects view mode. A region with either edge exactly 0 is ignored, and user mode stays
        /// selected.
        /// </summary>
        public CalculateXICOptions(GUIProjectDocument document)
        {
            document_ = document;
            Name = string.Format("XIC {0}", xicCounter_);
            if (document_.ScanView != null)
            {
                double left;
                double right;
                document_.ScanView.ScanViewer.GetViewRegion(out left, out right);
                if (left != 0 && right != 0)
                    SetMZRange(left, right);
            }
            // ticScanRange_ already starts as View_Range, so this assignment keeps the current TIC
            // view selected and raises no notifications.
            IsCurrentTICScanRange = true;
        }
        /// <summary>
        /// Only Mascot peptides get an m/z window here. For any other peptide type, the user m/z
        /// bounds stay at 0 and the retention-time mode keeps its default, the current view.
        /// </summary>
        public CalculateXICOptions(GUIProjectDocument document, IPurifierPeptide peptide)
        {
            document_ = document;
            Name = peptide.Sequence;
            this.peptide_ = peptide;
            if (peptide is PurifierPeptideMascot)
            {
                var purifierHit = peptide as PurifierPeptideMascot;
                var tol = purifierHit.SearchResult.GetTol();
                var mrExp = purifierHit.MrExp;
                // Uses the peptide's own charge when it has one; otherwise it takes the charge
                // observed for its query in the result file.
                var charge = purifierHit.Charge ?? purifierHit.SearchResult.Mascotresfile.getObservedCharge(purifierHit.Query);
                // Derives the m/z from the experimental relative mass and the charge. SetMZTol
                // then stores the tolerance window around it as the user bounds.
                var mz = CalcMass.CalcMzFromRelMass(mrExp, charge);
                SetMZTol(mz, tol);
            }
        }


        /// <summary>
        /// Produces retention-time bounds in seconds and m/z bounds for the calculator, each
        /// ordered low to high. It returns false, with all outputs at 0, when no source is
        /// selected. Any exception is rethrown after conversion to a Purifier exception.
        /// </summary>
        public bool GetXICRanges(out double rtStart, out double rtEnd, out double minMz, out double maxMz)
        {
            try
            {
                // Outputs are set to 0 first, so they hold 0 when the method returns false.
                rtStart = 0;
                rtEnd = 0;
                minMz = 0;
                maxMz = 0;
                if (source_ != null)
                {
                    if (ticScanRange_ == ScanRangeType_e.User_Range)
                    {
                        // User and view bounds are taken in the current Unit; the conversion below
                        // turns them into seconds.
                        rtStart = ScanRangeMin;
                        rtEnd = ScanRangeMax;
                    }
                    else if (ticScanRange_ == ScanRangeType_e.View_Range)
                    {
                        rtStart = TICViewStart;
                        rtEnd = TICViewEnd;
                    }
                    else if (ticScanRange_ == ScanRangeType_e.Whole_Range)
                    {
                        if (Unit == UnitTypes.UNITS_NSCANS)
                        {
                            // In whole mode the bounds come from the first and last scans. They
                            // are scan ids in scan-id units, or the scan's value in the current
                            // unit otherwise.
                            rtStart = source_.Scan(1).MdroScanId;
                            rtEnd = source_.Scan(source_.ScanCount).MdroScanId;
                        }
                        else
                        {
                            rtStart = source_.Scan(1).MdroScan[this.Unit.ToMdroUnits()];
                            rtEnd = source_.Scan(source_.ScanCount).MdroScan[this.Unit.ToMdroUnits()];
                        }
                    }

                    // m/z bounds are passed on as stored, with no unit conversion.
                    if (mzRange_ == ScanRangeType_e.User_Range)
                    {
                        minMz = UserMZMin;
                        maxMz = UserMZMax;
                    }
                    else if (mzRange_ == ScanRangeType_e.View_Range)
                    {
                        minMz = MZMin;
                        maxMz = MZMax;
                    }

                    // The calculator takes seconds. Seconds are passed on unchanged, minutes are
                    // multiplied by 60, and scan ids are replaced by the time in seconds of the
                    // scan with that id.
                    if (Unit != UnitTypes.UNITS_SECONDS)
                        switch (Unit)
                        {
                            // Example: a view range of 2.5 to 4 minutes becomes 150 to 240
                            // seconds.
                            case UnitTypes.UNITS_MINUTES:
                                rtStart = rtStart * 60;
                                rtEnd = rtEnd * 60;
                                break;
                            case UnitTypes.UNITS_NSCANS:
                                {
                                    // Bounds are cast to int scan ids before the lookup, so a user
                                    // start of 15.9 looks up scan 15.
                                    var startScan = source_.FindScanById((int)rtStart);
                                    rtStart = startScan.MdroScan[mdroapi.mdroUnits_e.mdroUnitsSeconds];
                                    var endScan = source_.FindScanById((int)rtEnd);
                                    rtEnd = endScan.MdroScan[mdroapi.mdroUnits_e.mdroUnitsSeconds];
                                }
                                break;
                        }
                    // Bounds given in reverse order are swapped rather than rejected, so 240 to
                    // 150 seconds becomes 150 to 240.
                    if (rtStart > rtEnd)
                    {
                        var tmp = rtStart;
                        rtStart = rtEnd;
                        rtEnd = tmp;
                    }
                    // m/z bounds are ordered the same way, so 500.3 to 499.7 becomes 499.7 to
                    // 500.3.
                    if (minMz > maxMz)
                    {
                        var tmp = minMz;
                        minMz = maxMz;
                        maxMz = tmp;
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                throw ex.ToPurifierException();
            }
        }
        /// <summary>
        /// Advances the static counter, which every dialog and options instance shares.
        /// </summary>
        public void IncrementXICCounter()
        {
            xicCounter_++;
        }
        /// <summary>
        /// Records the visible TIC range and its unit, mapped as in the Unit setter, and marks the
        /// TIC range as set.
        /// </summary>
        public void SetViewTICRange(double start, double end, UnitTypes unit)
        {
            TICViewStart = start;
            TICViewEnd = end;
            Unit = unit;
            IsTICRangeSet = true;
        }
        /// <summary>
        /// Stores the scan ids of the visible TIC range.
        /// </summary>
        public void SetViewTICScanIDRange(int scanIdStart, int scanIdEnd)
        {
            TICFirstId = scanIdStart;
            TICLastId = scanIdEnd;
        }
        /// <summary>
        /// Flags the view m/z range as set before storing it, which switches the m/z mode to the
        /// view.
        /// </summary>
        public void SetMZRange(double min, double max)
        {
            IsMZScanRangeSet = true;
            MZMin = min;
            MZMax = max;
        }
        /// <summary>
        /// Sets the user m/z bounds from a tolerance window around mz, using the tolerance's Min
        /// and Max as the lower and upper edges.
        /// </summary>
        public void SetMZTol(double mz, Tolerance itol)
        {
            IsMZScanRangeSet = false;
            UserMZMin = itol.Min(mz);
            UserMZMax = itol.Max(mz);
        }
        /// <summary>
        /// Stores explicit user m/z bounds. Clearing the flag does not by itself select user mode.
        /// </summary>
        public void SetUserMZ(double min, double max)
        {
            IsMZScanRangeSet = false;
            UserMZMin = min;
            UserMZMax = max;
        }
        private void raisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Next number for default XIC names. It starts at 1, is shared by all instances, and is
        /// read by the dialog and advanced through IncrementXICCounter.
        /// </summary>
        internal static long xicCounter_ = 1;
    }

}
