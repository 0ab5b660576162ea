using quasanix.msparser;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier.gui.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Help;
using MenuItem = System.Windows.Controls.MenuItem;
using Binding = System.Windows.Data.Binding;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for LoggingPreferencesDlg.xaml
    /// </summary>
    public partial class LoggingPreferencesDlg : Window, INotifyPropertyChanged
    {
        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region class state

        private settings.ExtendedLoggingPreferences preferences_;
        private LoggingPreferences workingPreferences_;
        #endregion

        #region promoted properties
        /// <summary>
        /// The headers display in the dialog can be configured by the UI resource settings
        /// </summary>
        #region user visible values for the dialog controls
        public string DlgHeader { get { return string.Format(resources.Purifier.IDS_LOG_PREFS_WINDOW_HEADER, resources.Purifier.IDH_MASCOT_DISTILLER, string.Format("{0}{1}", preferences_.RSTFileName, changed_ ? "*":"")); } }
        public string LevelHeader { get { return resources.Purifier.TXT_LEVEL; } }
        public string EnableLoggingHeader { get { return resources.Purifier.IDS_ENABLE_LOGGING; } }
        public string ErrorHeader { get { return Lib.MsParserExtensionClasses.ToDisplayString(ms_loggingmonitor.Level_e.LOGERROR); } }
        public string WarningHeader { get { return Lib.MsParserExtensionClasses.ToDisplayString(ms_loggingmonitor.Level_e.LOGWARN); } }
        public string InfoHeader { get { return Lib.MsParserExtensionClasses.ToDisplayString(ms_loggingmonitor.Level_e.LOGINFO); } }
        public string Debug1Header { get { return Lib.MsParserExtensionClasses.ToDisplayString(ms_loggingmonitor.Level_e.LOGDEBUG1); } }
        public string Debug2Header { get { return Lib.MsParserExtensionClasses.ToDisplayString(ms_loggingmonitor.Level_e.LOGDEBUG2); } }
        public string Debug3Header { get { return Lib.MsParserExtensionClasses.ToDisplayString(ms_loggingmonitor.Level_e.LOGDEBUG3); } }
        public string LogToFileHeader { get { return resources.Purifier.IDS_LOG_TO_FILE; } }
        public string DeleteLogHeader { get { return resources.Purifier.IDS_DELETE_LOGFILE_STARTUP; } }
        public string ShowLogHeader { get { return resources.Purifier.IDS_SHOW_LOG_STARTUP; } }
        public string SaveHeader { get { return resources.Purifier.TXT_SAVE; } }
        public string CancelHeader { get { return resources.Purifier.TXT_CANCEL; } }
        public string HelpHeader { get { return resources.Purifier.TXT_HELP; } }
        public string LoggingSourceTT { get { return resources.Purifier.TT_LOGGING_SOURCE; } }
        #endregion

        #region user visible values for the file menu
        /// <summary>
        /// The menu that appears when clicking on the 'save' button
        /// </summary>
        private StackPanel saveButtonPopup_ = null;
        public StackPanel SavePopupContents
        {
            get { return saveButtonPopup_; }
            set
            {
                if (saveButtonPopup_ != value)
                {
                    saveButtonPopup_ = value;
                    raisePropertyChanged();
                }
            }
        }

        #endregion

        #region dialog state

        /// <summary>
        /// Was a value in the logging prefs changed?
        /// </summary>
        private bool changed_ = false;
        public bool IsChanged {
            get
            {
                return changed_;
            }

            set
            {
                // DlgHeader appends "*" while changed_ is true, so it must be re-raised whenever
                // the flag flips.
                if (changed_ != value)
                {
                    changed_ = value;
                    raisePropertyChanged("DlgHeader");
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Whether logging is currently enabled
        /// </summary>
        private bool enableLogging_;
        public bool IsLogging
        {
            get
            {
                return enableLogging_;
            }
            set
            {
                if (enableLogging_ != value)
                {
                    enableLogging_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Triple value indicating whether Errors are enabled. 
        /// </summary>
        public bool? IsError
        {
            // A mixed level under ALL reads as null, which shows the indeterminate box. The setter
            // ignores null, so the user cycling through the third state never writes it into the
            // masks.
            get { return IsErrorThreeState ? null : new bool?(isDlgLogLevelSelected(ms_loggingmonitor.Level_e.LOGERROR, LoggingSource)); }
            set
            {
                if (value != null)
                {
                    // The null test forces a write when the box was mixed. The ALL mask alone may
                    // already equal the new value while the sources still differ.
                    if ((isDlgLogLevelSelected(ms_loggingmonitor.Level_e.LOGERROR, LoggingSource) != value.Value) || IsError == null)
                    {
                        setDlgLogLevel(ms_loggingmonitor.Level_e.LOGERROR, LoggingSource, value.Value);
                        raisePropertyChanged();
                        // Writing may clear or create the mixed state, so the bound IsThreeState
                        // must be re-read together with the value.
                        raisePropertyChanged("IsErrorThreeState");
                    }
                }
            }
        }
        /// <summary>
        /// Returns true if the state of the Error flag is fixed and cannot be changed
        /// by the user.
        /// </summary>
        public bool IsErrorThreeState
        {
            // A checkbox is only three-state while ALL is selected. A specific source always has a
            // definite on or off value, so its box shows two states.
            get { return (LoggingSource == ms_loggingmonitor.Source_e.LOGSRC_ALL) && isLogLevelThreeState(ms_loggingmonitor.Level_e.LOGERROR); }
        }

        /// <summary>
        /// Triple value indicating whether Warnings are enabled.
        /// </summary>
        public bool? IsWarning
        {
            get { return IsWarningThreeState ? null : new bool?(isDlgLogLevelSelected(ms_loggingmonitor.Level_e.LOGWARN, LoggingSource)); }
            set
            {
                if (value != null)
                {
                    if ((isDlgLogLevelSelected(ms_loggingmonitor.Level_e.LOGWARN, LoggingSource) != value.Value) || IsWarning == null)
                    {
                        setDlgLogLevel(ms_loggingmonitor.Level_e.LOGWARN, LoggingSource, value.Value);
                        raisePropertyChanged();
                        raisePropertyChanged("IsWarningThreeState");
                    }
                }
            }
        }
        /// <summary>
        /// Returns true if the state of the Warning flag is fixed and cannot be 
        /// changed by the user.
        /// </summary>
        public bool IsWarningThreeState
        {
            get { return (LoggingSource == ms_loggingmonitor.Source_e.LOGSRC_ALL) && isLogLevelThreeState(ms_loggingmonitor.Level_e.LOGWARN); }
        }

        /// <summary>
        /// Triple value indicating whether Info messages are enabled.
        /// </summary>
        public bool? IsInfo
        {
            get { return IsInfoThreeState ? null : new bool?(isDlgLogLevelSelected(ms_loggingmonitor.Level_e.LOGINFO, LoggingSource)); }
            set
            {
                if (value != null)
                {
                    if ((isDlgLogLevelSelected(ms_loggingmonitor.Level_e.LOGINFO, LoggingSource) != value.Value) || IsInfo == null)
                    {
                        setDlgLogLevel(ms_loggingmonitor.Level_e.LOGINFO, LoggingSource, value.Value);
                        raisePropertyChanged();
                        raisePropertyChanged("IsInfoThreeState");
                    }
                }
            }
        }
        /// <summary>
        /// Returns true if the Info message checkbox is in an immutable state.
        /// </summary>
        public bool IsInfoThreeState
        {
            get { return (LoggingSource == ms_loggingmonitor.Source_e.LOGSRC_ALL) && isLogLevelThreeState(ms_loggingmonitor.Level_e.LOGINFO); }
        }

        /// <summary>
        /// Triple value indicating whether debug1 messages are enabled.
        /// </summary>
        public bool? IsDebug1
        {
            get { return IsDebug1ThreeState ? null : new bool?(isDlgLogLevelSelected(ms_loggingmonitor.Level_e.LOGDEBUG1, LoggingSource)); }
            set
            {
                if (value != null)
                {
                    if ((isDlgLogLevelSelected(ms_loggingmonitor.Level_e.LOGDEBUG1, LoggingSource) != value.Value) || IsDebug1 == null)
                    {
                        setDlgLogLevel(ms_loggingmonitor.Level_e.LOGDEBUG1, LoggingSource, value.Value);
                        raisePropertyChanged();
                        raisePropertyChanged("IsDebug1ThreeState");
                    }
                }
            }
        }
        /// <summary>
        /// Returns true if the Debug1 flag is fixed and cannot be changed by 
        /// the user.
        /// </summary>
        public bool IsDebug1ThreeState
        {
            get { return (LoggingSource == ms_loggingmonitor.Source_e.LOGSRC_ALL) && isLogLevelThreeState(ms_loggingmonitor.Level_e.LOGDEBUG1); }
        }

        /// <summary>
        /// Triple value indicating whether debug2 messages are enabled.
        /// </summary>
        public bool? IsDebug2
        {
            get { return IsDebug2ThreeState ? null : new bool?(isDlgLogLevelSelected(ms_loggingmonitor.Level_e.LOGDEBUG2, LoggingSource)); }
            set
            {
                if (value != null)
                {
                    if ((isDlgLogLevelSelected(ms_loggingmonitor.Level_e.LOGDEBUG2, LoggingSource) != value.Value) || IsDebug2 == null)
                    {
                        setDlgLogLevel(ms_loggingmonitor.Level_e.LOGDEBUG2, LoggingSource, value.Value);
                        raisePropertyChanged();
                        raisePropertyChanged("IsDebug2ThreeState");
                    }
                }
            }
        }
        /// <summary>
        /// Returns true if the Debug2 flag is fixed and cannot be changed by the user.
        /// </summary>
        public bool IsDebug2ThreeState
        {
            get { return (LoggingSource == ms_loggingmonitor.Source_e.LOGSRC_ALL) && isLogLevelThreeState(ms_loggingmonitor.Level_e.LOGDEBUG2); }
        }

        /// <summary>
        /// Triple value indicating whether debug3 messages are enabled.
        /// </summary>
        public bool? IsDebug3
        {
            get { return IsDebug3ThreeState ? null : new bool?(isDlgLogLevelSelected(ms_loggingmonitor.Level_e.LOGDEBUG3, LoggingSource)); }
            set
            {
                if (value != null)
                {
                    if ((isDlgLogLevelSelected(ms_loggingmonitor.Level_e.LOGDEBUG3, LoggingSource) != value.Value) || IsDebug3 == null)
                    {
                        setDlgLogLevel(ms_loggingmonitor.Level_e.LOGDEBUG3, LoggingSource, value.Value);
                        raisePropertyChanged();
                        raisePropertyChanged("IsDebug3ThreeState");
                    }
                }
            }
        }
        /// <summary>
        /// Returns true if the Debug3 flag is fixed and cannot be changed by the user.
        /// </summary>
        public bool IsDebug3ThreeState
        {
            get { return (LoggingSource == ms_loggingmonitor.Source_e.LOGSRC_ALL) && isLogLevelThreeState(ms_loggingmonitor.Level_e.LOGDEBUG3); }
        }


        /// <summary>
        /// Whether logging information should be written to the log file
        /// </summary>
        private bool logToFile_ = false;
        public bool IsLogToFile
        {
            get
            {
                return logToFile_;
            }
            set
            {
                if (logToFile_ != value)
                {
                    logToFile_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Whether the log file should be deleted on startup
        /// </summary>
        private bool delete_ = false;
        public bool IsDeleteLogFile
        {
            get
            {
                return delete_;
            }
            set
            {
                if (delete_ != value)
                {
                    delete_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Whether the log pane should be displayed on startup
        /// </summary>
        private bool showAtStartup_ = false;
        public bool IsDisplayLogPane
        {
            get
            {
                return showAtStartup_;
            }
            set
            {
                if (showAtStartup_ != value)
                {
                    showAtStartup_ = value;
                    raisePropertyChanged();
                }
            }
        }
        /// <summary>
        /// The currently selected source
        /// </summary>
        internal ms_loggingmonitor.Source_e LoggingSource
        {
            get
            {
                if (LoggingSources == null || LoggingSources.Count == 0)
                {
                    return ms_loggingmonitor.Source_e.LOGSRC_ALL;
                }
                // The ALL entry is added first and selected first, so index 0 always maps to
                // LOGSRC_ALL. Before msInitialise sets SelectedIndex, the index would be -1 and
                // this indexer would throw if the list were filled.
                return LoggingSources[cbLoggingSource_.SelectedIndex].Item2;
            }
        }

        /// <summary>
        /// The service's logging preferences
        /// </summary>
        public settings.ExtendedLoggingPreferences Preferences
        {
            get
            {
                return preferences_;
            }
        } 

        /// <summary>
        /// The list of logging sources.
        /// </summary>
        public ObservableCollection<Tuple<string, quasanix.msparser.ms_loggingmonitor.Source_e>> LoggingSources { get; } = new ObservableCollection<Tuple<string, quasanix.msparser.ms_loggingmonitor.Source_e>>();

        #endregion

        #endregion

        #region construction
        /// <summary>
        /// Initialises the control and its member classes.
        /// </summary>
        public LoggingPreferencesDlg(settings.ExtendedLoggingPreferences preferences)
        {
            preferences_ = preferences;
            // Edits go to this working copy. The supplied preferences_ are only written in
            // updatePreferences, so a Cancel leaves them untouched.
            workingPreferences_ = new LoggingPreferences(preferences);
            // InitializeComponent must run before msInitialise, because msInitialise uses
            // cbLoggingSource_ and saveButton_.
            InitializeComponent();
            msInitialise();
            Help.HelpProvider.SetHelpString(this, "Documents/Log_Preferences.htm");
            // The handler is attached only after msInitialise has set the initial values, so
            // loading does not mark the dialog as changed.
            PropertyChanged += loggingPreferencesDlg_PropertyChanged;
        }

        /// <summary>
        /// Something was changed - update the dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void loggingPreferencesDlg_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property whose name starts with "Is" marks the dialog dirty, including the
            // IsXxxThreeState notifications. IsChanged is excluded because its own setter raises
            // this event. New "Is" properties that are not user edits will also set the dirty
            // flag.
            if (sender == this && e.PropertyName.StartsWith("Is") && !e.PropertyName.Equals("IsChanged"))
            {
                IsChanged = true;
            }
        }

        /// <summary>
        /// Load the values from the settings when the dialog is displayed.
        /// </summary>
        private void msInitialise()
        {
            using (new WaitCursor())
            using (new WFHLongWaitHelper(settings.PurifierGUISettings.PurifierApplication))
            {
                // Cleared before refilling because msInitialise runs again after a file is loaded.
                LoggingSources.Clear();
                LoggingSources.Add(new Tuple<string, quasanix.msparser.ms_loggingmonitor.Source_e>(resources.Purifier.IDH_SRC_ALL, quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_ALL));
                LoggingSources.Add(new Tuple<string, quasanix.msparser.ms_loggingmonitor.Source_e>(resources.Purifier.IDH_SRC_DISTILLER, quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_APPSPECIFIC));
                LoggingSources.Add(new Tuple<string, quasanix.msparser.ms_loggingmonitor.Source_e>(resources.Purifier.IDH_SRC_MDRO, quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MDRO));
                LoggingSources.Add(new Tuple<string, quasanix.msparser.ms_loggingmonitor.Source_e>(resources.Purifier.IDH_SRC_MSPARSER, quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MSPARSER));
                LoggingSources.Add(new Tuple<string, quasanix.msparser.ms_loggingmonitor.Source_e>(resources.Purifier.IDH_SRC_MSQUANTLIB, quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MSQUANTLIB));

                // first begin by setting the item source to cbLoggingSource so then we get a name with a corresponding LOGSRC_xxx identifier, then
                // initialise the current selection to LOGSRC_ALL so the enum is correctly configured (we're starting from scratch each time in the 
                // absence of editing of the same preferences).
                cbLoggingSource_.ItemsSource = LoggingSources;
                // Selecting index 0 (ALL) on every initialisation, including a reload, restarts
                // the display from the combined view.
                cbLoggingSource_.SelectedIndex = 0;

                IsLogging = preferences_.Logging;
                IsLogToFile = preferences_.LogToFile;
                IsDeleteLogFile = preferences_.DeleteLogFile;
                IsDisplayLogPane = preferences_.DisplayLogPane;

                // if we're in viewer mode disable the save button
                if (settings.PurifierGUISettings.IsViewerMode)
                {
                    saveButton_.IsEnabled = false;
                };

                // create the menu panel for the save button once and reuse it
                // on later initialisations.
                if (SavePopupContents == null)
                {
                    SavePopupContents = new StackPanel();

                    // save
                    MenuItem save = new MenuItem();
                    save.SetBinding(MenuItem.HeaderProperty, new Binding("SaveHeader") { Source = this });
                    save.Click += save__Click;
                    save.IsEnabled = saveButton_.IsEnabled;
                    SavePopupContents.Children.Add(save);

                    // save as
                    MenuItem saveAs = new MenuItem();
                    saveAs.Header = resources.Purifier.IDS_SAVE_AS;
                    saveAs.Click += saveAs_Click;
                    saveAs.IsEnabled = saveButton_.IsEnabled;
                    SavePopupContents.Children.Add(saveAs);

                    MenuItem loadFrom = new MenuItem();
                    loadFrom.Header = resources.Purifier.IDS_LOAD_FROM;
                    loadFrom.Click += loadFrom_Click;
                    loadFrom.IsEnabled = saveButton_.IsEnabled;
                    SavePopupContents.Children.Add(loadFrom);
                }
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters can call this without
        /// an argument. Other names must be passed as strings and must match the property exactly.
        /// </summary>
        private void raisePropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region UI controls
        /// <summary>
        /// Copy our GUI state into our private preferences 
        /// </summary>
        private void updatePreferences()
        {
            Preferences.Logging = IsLogging;
            Preferences.LogToFile = IsLogToFile;
            Preferences.DeleteLogFile = IsDeleteLogFile;
            Preferences.DisplayLogPane = IsDisplayLogPane;
            // All five masks are copied across, so the saved file keeps both the ALL mask and each
            // per-source mask.
            Preferences.LogLevels = workingPreferences_.LogLevels;
            Preferences.MDROLogLevels = workingPreferences_.MDROLogLevels;
            Preferences.MSParserLogLevels = workingPreferences_.MSParserLogLevels;
            Preferences.MSQuantLibLogLevels = workingPreferences_.MSQuantLibLogLevels;
            Preferences.DistillerLogLevels = workingPreferences_.DistillerLogLevels;
        }

        /// <summary>
        /// Save the log levels to another preference file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saveAs_Click(object sender, RoutedEventArgs e)
        {
            using(new WaitCursor())
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "Mascot Distiller Preferences (*.rst)|*.rst|All files (*.*)|*.*";
                // The initial folder is the parent of the current settings file.
                dlg.InitialDirectory = Alphaleonis.Win32.Filesystem.Directory.GetParent(Preferences.RSTFile.RSTFilePath).FullName;
                dlg.FileName = Preferences.RSTFileName;

                using (new WinFormsHelpHelper(dlg, this))
                {
                    // Preferences are copied from the dialog only when the user confirms, so a
                    // cancelled Save As writes nothing.
                    if (dlg.BusyShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                    {
                        // Save As does not close the dialog or clear IsChanged, so the dialog
                        // stays open and stays marked as changed after a successful save.
                        updatePreferences();
                        if (!Preferences.SaveAs(dlg.FileName))
                        {
                            GUIUtils.ReportError(Preferences.RSTFile.PurifierErrorHandler,true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Save logging preferences to the preferences file if anything has
        /// been changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void save__Click(object sender, RoutedEventArgs e)
        {
            using (new WaitCursor())
            {
                updatePreferences();
                // When nothing changed, no file is written, but the dialog still closes with a
                // positive result. updatePreferences has still copied the unchanged values.
                if (IsChanged)
                {
                    if (!Preferences.SaveAs(Preferences.RSTFile.RSTFilePath))
                    {
                        GUIUtils.ReportError(Preferences.RSTFile.PurifierErrorHandler, true);
                    }
                    else
                    {
                        // Setting DialogResult closes the dialog. After a failed save, the error
                        // is reported and the dialog stays open.
                        DialogResult = true;
                    }
                }
                else
                {
                    DialogResult = true;
                }
            }
        }

        /// <summary>
        /// Load logging preferences from another file in the file system
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void loadFrom_Click(object sender, RoutedEventArgs e)
        {
            using (WaitCursor wc = new WaitCursor())
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "Mascot Distiller Preferences (*.rst)|*.rst|All files (*.*)|*.*";
                dlg.InitialDirectory = Alphaleonis.Win32.Filesystem.Directory.GetParent(Preferences.RSTFile.RSTFilePath).FullName;

                // The wait cursor is paused while the file dialog is open and resumed only if a
                // file was chosen.
                wc.PauseWait();
                using (new WinFormsHelpHelper(dlg, this))
                {
                    if (dlg.BusyShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                    {
                        wc.UnpauseWait();

                        // update the service
                        DistillerData2 service = new DistillerData2(dlg.FileName);
                        // Loading replaces preferences_ with a new object built from the chosen
                        // file. Callers that kept the previous Preferences reference do not see
                        // the loaded values.
                        preferences_ = new settings.ExtendedLoggingPreferences(service.LoggingPrefs, service);
                        workingPreferences_ = new LoggingPreferences(preferences_);

                        // update the dialog
                        msInitialise();
                        // The SelectedIndex set in msInitialise may already be 0, in which case
                        // SelectionChanged does not fire. Calling the handler directly makes every
                        // level checkbox re-read the new masks. The null event args are unused.
                        cbLoggingSource__SelectionChanged(this, null);
                        raisePropertyChanged("DlgHeader");
                        // Reset last, because the property setters in msInitialise and the
                        // notifications above mark the dialog dirty through the PropertyChanged
                        // handler.
                        IsChanged = false;
                    }
                }
            }
        }

        /// <summary>
        /// A new logging source has been selected - update the display for the new source.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbLoggingSource__SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The three-state flags are raised before the values. IsThreeState changes how the
            // bound checkbox treats a null IsChecked value.
            raisePropertyChanged("IsErrorThreeState");
            raisePropertyChanged("IsWarningThreeState");
            raisePropertyChanged("IsInfoThreeState");
            raisePropertyChanged("IsDebug1ThreeState");
            raisePropertyChanged("IsDebug2ThreeState");
            raisePropertyChanged("IsDebug3ThreeState");

            raisePropertyChanged("IsError");
            raisePropertyChanged("IsWarning");
            raisePropertyChanged("IsInfo");
            raisePropertyChanged("IsDebug1");
            raisePropertyChanged("IsDebug2");
            raisePropertyChanged("IsDebug3");
        }
        #endregion

        #region dialog api functions
        /// <summary>
        /// Returns true if the provided log level flag cannot be changed by the user
        /// whilst the current source selection is enabled.
        /// </summary>
        /// <param name="lvl"></param>
        /// <returns></returns>
        private bool isLogLevelThreeState(ms_loggingmonitor.Level_e lvl)
        {
            // The bitwise & joins the four comparisons without short-circuiting. The result is 1
            // only when every source agrees with ALL for this level. Returning 0 == that means
            // "mixed": at least one source differs from the ALL mask.
            return 0 == Convert.ToInt32((isDlgLogLevelSelected(lvl, ms_loggingmonitor.Source_e.LOGSRC_ALL) == isDlgLogLevelSelected(lvl, ms_loggingmonitor.Source_e.LOGSRC_APPSPECIFIC)) &
              (isDlgLogLevelSelected(lvl, ms_loggingmonitor.Source_e.LOGSRC_ALL) == isDlgLogLevelSelected(lvl, ms_loggingmonitor.Source_e.LOGSRC_MSPARSER)) &
              (isDlgLogLevelSelected(lvl, ms_loggingmonitor.Source_e.LOGSRC_ALL) == isDlgLogLevelSelected(lvl, ms_loggingmonitor.Source_e.LOGSRC_MSQUANTLIB)) &
              (isDlgLogLevelSelected(lvl, ms_loggingmonitor.Source_e.LOGSRC_ALL) == isDlgLogLevelSelected(lvl, ms_loggingmonitor.Source_e.LOGSRC_MDRO)));
        }

        /// <summary>
        /// Whether the given log level should be written to the log file.
        /// </summary>
        /// <param name="lvl">The level to test.</param>
        /// <param name="src">The source to test.</param>
        /// <returns></returns>
        private bool isDlgLogLevelSelected( ms_loggingmonitor.Level_e lvl,  ms_loggingmonitor.Source_e src)
        {
            // LOGSRC_MSEXCELDISTILLER shares the Distiller mask with LOGSRC_APPSPECIFIC. Any
            // source not listed falls through to the ALL mask.
            switch(src)
            {
                case quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_APPSPECIFIC:
                case quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MSEXCELDISTILLER:
                    // Each level is a single bit within the mask. A result greater than 0 tests
                    // whether that bit is present.
                    return (workingPreferences_.DistillerLogLevels & (int)lvl) > 0;

                case quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MDRO:
                    return (workingPreferences_.MDROLogLevels & (int) lvl) > 0;

                case quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MSPARSER:
                    return (workingPreferences_.MSParserLogLevels & (int) lvl) > 0;

                case quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MSQUANTLIB:
                    return (workingPreferences_.MSQuantLibLogLevels & (int)lvl) > 0;

                case quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_ALL:
                default:
                    return ((workingPreferences_.LogLevels & (int) lvl) > 0);
            }
        }

        /// <summary>
        ///  Sets the logging level as a bitmask for the given source.
        /// </summary>
        /// <param name="lvl">Level to set</param>
        /// <param name="src">Source to set</param>
        /// <param name="set">Bool true to enable/false to disable</param>
        private void setDlgLogLevel( ms_loggingmonitor.Level_e lvl,  ms_loggingmonitor.Source_e src, bool set)
        {
            // The level value is used directly as the bit: it is OR-ed in to enable the level and
            // removed with &~ to disable it, leaving other levels alone.
            int orable = (int)lvl;
            switch (src)
            {
                case quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_APPSPECIFIC:
                case quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MSEXCELDISTILLER:
                    if (set)
                        workingPreferences_.DistillerLogLevels |= orable;
                    else
                        workingPreferences_.DistillerLogLevels &= ~orable;
                    break;

                case quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MDRO:
                    if (set)
                        workingPreferences_.MDROLogLevels |= orable;
                    else
                        workingPreferences_.MDROLogLevels &= ~orable;
                    break;

                case quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MSPARSER:
                    if (set)
                        workingPreferences_.MSParserLogLevels |= orable;
                    else
                        workingPreferences_.MSParserLogLevels &= ~orable;
                    break;

                case quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MSQUANTLIB:
                    if (set)
                        workingPreferences_.MSQuantLibLogLevels |= orable;
                    else
                        workingPreferences_.MSQuantLibLogLevels &= ~orable;
                    break;


                // Setting ALL overwrites every individual source for this level, so any per-source
                // difference for this level is lost.
                case quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_ALL:
                default:
                    if (set)
                        workingPreferences_.LogLevels |= orable;
                    else
                        workingPreferences_.LogLevels &= ~orable;

                    // update all the individual sources too
                    setDlgLogLevel(lvl, quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MDRO, set);
                    setDlgLogLevel(lvl, quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MSPARSER, set);
                    setDlgLogLevel(lvl, quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_MSQUANTLIB, set);
                    setDlgLogLevel(lvl, quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_APPSPECIFIC, set);

                    break;
            }


            // this level is now in a range as one of the
            // others has been set and it agrees with all or one of the other selections
            if ((src != ms_loggingmonitor.Source_e.LOGSRC_ALL) && 
                isLogLevelThreeState(lvl) &&
                (1 == Convert.ToInt32((isDlgLogLevelSelected(lvl,src) == isDlgLogLevelSelected(lvl, ms_loggingmonitor.Source_e.LOGSRC_MDRO)) &
                (isDlgLogLevelSelected(lvl, src) == isDlgLogLevelSelected(lvl, ms_loggingmonitor.Source_e.LOGSRC_MSPARSER)) &
                (isDlgLogLevelSelected(lvl, src) == isDlgLogLevelSelected(lvl, ms_loggingmonitor.Source_e.LOGSRC_MSQUANTLIB)) &
                (isDlgLogLevelSelected(lvl, src) == isDlgLogLevelSelected(lvl, ms_loggingmonitor.Source_e.LOGSRC_APPSPECIFIC)))))
            {
                // This recursive call also re-applies the value to each source. That changes
                // nothing, because they already agree with set.
                setDlgLogLevel(lvl, quasanix.msparser.ms_loggingmonitor.Source_e.LOGSRC_ALL, set);
            }
        }
        #endregion
    }
}
