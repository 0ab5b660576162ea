/*
 * Holds the main window's state and the properties that read it: window geometry, the element
 * under the mouse, the busy flag, preferences, Mascot config files, logging objects, the timer,
 * the selected search and many private fields for panels, managers and image strips. Several
 * getters create their value on first read and cache it in a backing field: the dynamic fields,
 * the default Mascot config files, the log panel and the logging preferences. Setters mostly act
 * only when the value really changes and then call raisePropertyChanged. The DefaultPreferences
 * setter also rebuilds LoggingPreferences, but only when the current logging preferences still
 * come from the old defaults.
 */
using System;
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.Docking;
using quasanix.msparser;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.Menus;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api;
using quasanix.purifier_api.config;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using Source_e = quasanix.msparser.ms_loggingmonitor.Source_e;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Interaction logic for the main window, whose layout InitializeComponent builds in code
    /// </summary>
    public partial class PurifierMainWindow : Window, IDisposable, IPurifierGUIApplication, INotifyPropertyChanged, IDynamicFields
    {
        //******************************************************************************
        //  Protected variables:
        //******************************************************************************
        #region Protected Variables

        //******************************************************************************
        // Custom events.
        //******************************************************************************
        #region Custom events.

        public event ArrangeMDIWindowsHandler MDIViewChanged;

        #endregion Custom events.


        //******************************************************************************
        // Public properties:
        //******************************************************************************
        #region Public properties

        public double WindowLeft { get; private set; }
        public double WindowTop { get; private set; }
        public double WindowWidth { get; private set; }
        public double WindowHeight { get; private set; }

        public PurifierGUIMDIViewBindingHelper MdiViewBindingHelper { get; private set; }

        public event MouseDirectlyOverChangedHandler MouseDirectlyOverChanged;
        private IInputElement mouseDirectlyOver_;
        /// <summary>
        /// The setter raises MouseDirectlyOverChanged only when the element reference changes. The
        /// event carries both the previous and the new element, and the field is updated before
        /// handlers run, so handlers that read the property see the new value.
        /// </summary>
        private IInputElement mouseDirectlyOver
        {
            get { return mouseDirectlyOver_; }
            set
            {
                if (mouseDirectlyOver_ != value)
                {
                    var previous = mouseDirectlyOver_;
                    mouseDirectlyOver_ = value; 

                    // raise event.
                    var handler = MouseDirectlyOverChanged;
                    if (handler != null)
                        handler(this, new MouseDirectlyOverChangedEventArgs(previous, mouseDirectlyOver_));
                }
            }
        }

        private quasanix.purifier_api.Utils.IDynamicFields dynamicFields_;
        /// <summary>
        /// Created on first read. The DynamicPropertyChanged subscription happens only inside the
        /// null check, so it is attached once per created instance and never twice.
        /// </summary>
        private quasanix.purifier_api.Utils.IDynamicFields dynamicFields
        {
            get
            {
                if (dynamicFields_ == null)
                {
                    dynamicFields_ = quasanix.purifier.gui.Lib.DynamicFieldsImp.GetDynamicFields();
                    dynamicFields_.DynamicPropertyChanged += DynamicFields__DynamicPropertyChanged;
                }
                return dynamicFields_;
            }
        }

        private quasanix.purifier.gui.Lib.PropertyChangeNotifier activeTreePanelChangedNotifier_;
        private quasanix.purifier.gui.Lib.PropertyChangeNotifier activeMDIPanelChangedNotifier_;
        private bool busy_;

        /// <summary>
        /// Reads and writes both take busyLock_. The setter notifies only on a real change, and it
        /// does so while still holding the lock.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                lock (busyLock_)
                {
                    return this.busy_;
                }
            }

            set
            {
                lock (busyLock_)
                {
                    if (this.busy_ != value)
                    {
                        this.busy_ = value;
                        raisePropertyChanged("IsBusy");
                    }
                }
            }
        }

        public bool IsValid { get; private set; }
        public PurifierGUISettings Settings { get; private set; }

        /// <summary>
        /// Stored in Settings rather than in a field here, so Settings must already be assigned
        /// before this property is read or written.
        /// </summary>
        public bool IsDisplayedMassRangeLocked
        {
            get { return Settings.IsDisplayedMassRangeLocked; }
            set
            {
                if (value != Settings.IsDisplayedMassRangeLocked)
                {
                    Settings.IsDisplayedMassRangeLocked = value;
                    raisePropertyChanged("IsDisplayedMassRangeLocked");
                }
            }
        }

        public DistillerData2 DefaultPreferences
        {
            get
            {
                try
                {
                    // If PurifierApiEnvironment.RSTPreferences throws, the exception is logged
                    // with a stack trace and reported, and the getter returns null instead of
                    // rethrowing.
                    return PurifierApiEnvironment.RSTPreferences;
                }
                catch (Exception e)
                {
                    ms_loggingmonitor.getDefaultMonitor().LogException(e,
                        Source_e.MainWindow, PurifierGlobals.LogExceptionStackTrace());
                    ReportException(e, Source_e.MainWindow);
                }
                return null;
            }

            set
            {
                // Null and unchanged values are ignored, so assigning null leaves the current
                // global preferences in place.
                if (DefaultPreferences != value && value != null)
                {
                    // This is checked before the swap because afterwards DefaultPreferences
                    // already returns the new object. Logging preferences count as following the
                    // defaults when they are the old defaults' LoggingPrefs itself or the wrapper
                    // cached in defaultLoggingPreferences_. Logging preferences chosen any other
                    // way are kept unchanged.
                    var loggingWasPointToDefault = false;
                    if (LoggingPreferences == DefaultPreferences.LoggingPrefs ||
                        LoggingPreferences == defaultLoggingPreferences_)
                        loggingWasPointToDefault = true;

                    PurifierApiEnvironment.RSTPreferences = value;
                    // When the new defaults have no default Mascot server, the cached config files
                    // from before remain in use.
                    if (DefaultPreferences.DefaultMascotServer != null)
                        defaultMascotConfigFiles_ = DefaultPreferences.DefaultMascotServer.ConfigFiles;
                    raisePropertyChanged(@"DefaultPreferences");
                    // The new wrapper is stored in both the property and
                    // defaultLoggingPreferences_, so a later swap of defaults recognises it again
                    // as following the defaults.
                    if (loggingWasPointToDefault)
                        LoggingPreferences = defaultLoggingPreferences_ = new ExtendedLoggingPreferences(DefaultPreferences.LoggingPrefs,
                            DefaultPreferences);
                }
            }
        }

        private MascotConfigFiles defaultMascotConfigFiles_;
        public MascotConfigFiles DefaultMascotConfigFiles
        {
            get
            {
                // While nothing is cached, each read logs MASCOT_CONFIG_MISSING and then builds
                // the files. It copies the default server's config files when they exist and their
                // source is not DEFAULT. Otherwise it builds them from XmlSchemaPath.
                if (defaultMascotConfigFiles_ == null)
                {
                    ErrorCodes_e.MASCOT_CONFIG_MISSING.LogMessage(Source_e.MainWindow,
                        @"default Mascot server config files");

                    if (DefaultPreferences.DefaultMascotServer.ConfigFiles != null &&
                        DefaultPreferences.DefaultMascotServer.ConfigFiles.ConfigFileSource !=
                        MascotConfigFiles.ConfigFileSources_e.DEFAULT)
                        defaultMascotConfigFiles_ = new MascotConfigFiles(DefaultPreferences,
                            DefaultPreferences.DefaultMascotServer.ConfigFiles);
                    else
                        defaultMascotConfigFiles_ = new MascotConfigFiles(DefaultPreferences, XmlSchemaPath);
                }
                return defaultMascotConfigFiles_;
            }
            set
            {
                if (defaultMascotConfigFiles_ != value)
                {
                    defaultMascotConfigFiles_ = value;
                    raisePropertyChanged(@"DefaultMascotConfigFiles");
                }
            }
        }
        public RecentFileList RecentFiles { get; private set; }

        public bool IsDefaultMascotConfigFilesSet
        {
            // Checks the backing field rather than the getter, so asking the question neither
            // builds config files nor logs the missing-config message.
            get { return defaultMascotConfigFiles_ != null; }
        }

        public string XmlSchemaPath { get; private set; }

        private string defaultTitle_;
        private string dataPath_;
        private string cachePath_;

        public ms_loggingmonitor LoggingMonitor
        {
            get
            {
                // With no controller assigned, falls back to the process-wide default monitor.
                return LoggingController != null
                    ? LoggingController.LoggingMonitor
                    : ms_loggingmonitor.getDefaultMonitor();
            }
        }

        private LogPanel logPanel_;
        public LogPanel LogPanel
        {
            get
            {
                // The panel is built with whatever LoggingController holds at the time of the
                // first read, and it is not rebuilt if the controller changes later.
                if (logPanel_ == null)
                    logPanel_ = new LogPanel(LoggingController);

                // The binding helper is created once and tied to the panel that exists at that
                // moment.
                if (logPanelBindingHelper_ == null)
                    logPanelBindingHelper_ = new Utilities.LogPanelBindingHelper(this, logPanel_);
                
                return logPanel_;
            }
            private set
            {
                if (logPanel_ != value)
                    logPanel_ = value;
            }
        }

        private Utilities.LogPanelBindingHelper logPanelBindingHelper_;
        private LoggingController loggingController_;
        public quasanix.purifier.gui.settings.LoggingController LoggingController
        {
            get { return loggingController_; }
            private set
            {
                if (loggingController_ != value)
                    loggingController_ = value;
            }
        }


        public LoggingPreferences LoggingPreferences
        {
            get
            {
                // On first read, the preferences wrap the default LoggingPrefs and are also
                // recorded in defaultLoggingPreferences_ so that the DefaultPreferences setter can
                // tell they follow the defaults. If the defaults are unavailable, a plain
                // LoggingPreferences is used instead. Assigning through the property setter raises
                // the change notification.
                if (loggingPreferences_ == null)
                {
                    if (DefaultPreferences != null)
                        LoggingPreferences = defaultLoggingPreferences_ = new ExtendedLoggingPreferences(DefaultPreferences.LoggingPrefs,
                            DefaultPreferences);
                    else LoggingPreferences = new LoggingPreferences();
                }
                return loggingPreferences_;
            }

            set
            {
                if (loggingPreferences_ != value)
                {
                    loggingPreferences_ = value;
                    raisePropertyChanged("LoggingPreferences");
                }
            }
        }

        internal WaitAndTaskTimer Timer
        {
            get { return timer_; }
            // Any existing timer is disposed before the new one is stored, so assigning null stops
            // and releases the current timer.
            set
            {
                if (timer_ != null)
                {
                    timer_.Dispose();
                    timer_ = null;
                }
                timer_ = value;
            }
        }

        private LoggingPreferences loggingPreferences_;
        /// <summary>
        /// Holds the wrapper built from the default logging preferences. Comparing
        /// LoggingPreferences against this field shows whether logging still follows the defaults.
        /// </summary>
        private LoggingPreferences defaultLoggingPreferences_;
        private WaitAndTaskTimer timer_;

        private Search selectedSearch_;
        public Search SelectedSearch
        {
            get
            {
                return selectedSearch_;
            }
            private set
            {
                // Change is judged with Equals rather than by reference. For example, null to null
                // raises nothing, null to a search raises the event, and a search to an equal
                // search raises nothing.
                if (selectedSearch_ != null && !selectedSearch_.Equals(value) || selectedSearch_ == null && value != null)
                {
                    selectedSearch_ = value;
                    raisePropertyChanged("SelectedSearch");
                }
            }
        }

        private GUIProjectDocument activeProjectDocument_;

        private BaseLayoutItem activeMDIItem_;
        private Trees.Managers.PurifierExplorerTreesManager treeManager_;
        private PurifierTICView purifierTICView_;
        private ScanViewerPane purifierRawScanViewer_;

        private MenuHelper menuHelper_;
        private bool exitInProgress_;

        private bool newProjectEnabled_;
        private bool saveEnabled_;

        private Utilities.WpfImageStrip tree16_;
        private Utilities.WpfImageStrip scan16_;
        private Utilities.WpfImageStrip scan24_;
        private Utilities.WpfImageStrip standard16_;
        private Utilities.WpfImageStrip standard24_;
        private Utilities.WpfImageStrip peak16_;
        private Utilities.WpfImageStrip peak24_;
        private Utilities.WpfImageStrip search16_;
        private Utilities.WpfImageStrip search24_;

        private LayoutPanel paneQuantitationPeptidesTable_;

        private MascotSearchManager searchManager_;
        private PeakListsManager peakListsManager_;

        private bool shiftDown;

        #region StatusBar
        private IInputElement statusbarTextSource_;
        private String statusbarText_;
        #endregion StatusBar

        private CheckUpdateDlg autoCheckUpdateDlg_;

        #endregion Public properties

        #endregion Protected Variables
    }
}
