/*
 * Keeps the logging monitor in line with the main window's LoggingPreferences: it sets the
 * per-source log masks, attaches or detaches a file logger, and tracks every logger it registers
 * together with the index the monitor returned. On construction it subscribes to its own change
 * event and then takes the window's preferences, so the first preferences object runs
 * setLoggingPreferences, which applies every setting. Later edits arrive through
 * loggingPreferences__PropertyChanged one property at a time. A LastErrorMessageLogger stays
 * registered to expose the most recent error. Dispose unregisters and disposes every logger still
 * registered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Alphaleonis.Win32.Filesystem;
using quasanix.msparser;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.settings
{
    public class LoggingController : INotifyPropertyChanged, IDisposable
    {
        private IPurifierGUIApplication parentWindow_;
        private LoggingPreferences loggingPreferences_;
        private ms_loggingmonitor monitor_;
        /// <summary>
        /// Each entry pairs a logger with the handler index the monitor gave it; the list is
        /// created on first AddLogger and set to null after Dispose.
        /// </summary>
        private List<Tuple<ms_logger, int>> registeredLoggers_;
        private FileLogger fileLogger_;
        private bool disposed_;
        /// <summary>
        /// True until setLoggingPreferences has run its one-time startup actions.
        /// </summary>
        private bool startingUp_;
        private LastErrorMessageLogger lastErrorLogger_;

        public LoggingController(IPurifierGUIApplication parentWindow, bool startingUp)
        {
            startingUp_ = startingUp;
            // This subscription must come before MainWindow is assigned, so that the preferences
            // taken from the window fire the handler that applies them.
            PropertyChanged += loggingController_PropertyChanged;
            MainWindow = parentWindow;
            lastErrorLogger_ = new LastErrorMessageLogger();
            // Registered after the preferences are applied, so it appears in the logger list after
            // any file logger created by setLoggingPreferences.
            AddLogger(lastErrorLogger_);
        }

        ~LoggingController()
        {
            Dispose(false);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ms_loggingmonitor LoggingMonitor
        {
            get
            {
                // Without a monitor of its own, the controller falls back to the shared
                // PurifierApiEnvironment monitor.
                if (monitor_ != null)
                {
                    return monitor_;
                }
                return PurifierApiEnvironment.LoggingMonitor;
            }
            private set
            {
                if (monitor_ != value)
                {
                    monitor_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public string LogFilePath
        {
            get
            {
                if (LogFileLogger != null)
                {
                    return LogFileLogger.LogFile;
                }
                // With no file logger, this gives the default Distiller.log in the local
                // application data directory.
                return Path.Combine(new string[] { PurifierApiEnvironment.LocalApplicationDataDirectory, "Distiller.log" });
            }
        }

        public IPurifierGUIApplication MainWindow
        {
            get { return parentWindow_; }
            private set
            {
                if (parentWindow_ != value)
                {
                    // The window must implement INotifyPropertyChanged; otherwise these casts
                    // throw InvalidCastException.
                    if (parentWindow_ != null)
                    {
                        ((INotifyPropertyChanged)parentWindow_).PropertyChanged -= parentWindow__PropertyChanged;
                    }
                    parentWindow_ = value;
                    if (parentWindow_ != null)
                    {
                        ((INotifyPropertyChanged)parentWindow_).PropertyChanged += parentWindow__PropertyChanged;
                        // Assigning through the property raises the change that applies these
                        // preferences to the monitor.
                        LoggingPreferences = parentWindow_.LoggingPreferences;
                    }
                }
            }
        }

        public LoggingPreferences LoggingPreferences
        {
            get { return loggingPreferences_; }
            set
            {
                if (loggingPreferences_ != value)
                {
                    if (loggingPreferences_ != null)
                    {
                        // Unsubscribing the old object stops its later edits from touching the
                        // monitor.
                        loggingPreferences_.PropertyChanged -= loggingPreferences__PropertyChanged;
                    }
                    loggingPreferences_ = value;
                    if (loggingPreferences_ != null)
                    {
                        loggingPreferences_.PropertyChanged += loggingPreferences__PropertyChanged;
                    }
                    // The raised name is "LoggingPreferences", which
                    // loggingController_PropertyChanged matches before calling
                    // setLoggingPreferences.
                    raisePropertyChanged();
                }
            }
        }

        public FileLogger LogFileLogger
        {
            get { return fileLogger_; }
            set
            {
                if (fileLogger_ != value)
                {
                    if (fileLogger_ != null)
                    {
                        // The previous file logger is unregistered but not disposed.
                        RemoveLogger(fileLogger_, false);
                    }
                    fileLogger_ = value;
                    // A new logger is registered only while LogToFile is on, and
                    // LoggingPreferences must already be set at this point.
                    if (fileLogger_ != null && LoggingPreferences.LogToFile)
                    {
                        AddLogger(fileLogger_);
                    }
                }
            }
        }

        public string LastErrorMessage
        {
            get { return lastErrorLogger_.ErrorMessage; }
        }

        public ms_loggingmonitor.Source_e LastErrorSource
        {
            get { return lastErrorLogger_.ErrorSource; }
        }

        public int LastError
        {
            get { return lastErrorLogger_.ErrorMessageId; }
        }

        internal string LastErrorStrackTrace
        {
            get { return lastErrorLogger_.StackTrace; }
        }

        public int? GetLoggerIndex(ms_logger logger)
        {
            if (registeredLoggers_ != null)
            {
                // Matches the logger with ==; null is returned both when nothing is registered yet
                // and when this logger is not in the list.
                Tuple<ms_logger, int> registered = registeredLoggers_.Where(t => t.Item1 == logger).FirstOrDefault();
                if (registered != null)
                {
                    return registered.Item2;
                }
            }
            return null;
        }

        public int AddLogger(ms_logger logger)
        {
            // Registering the same logger twice returns the first index and makes no second call
            // to the monitor.
            int? existingIndex = GetLoggerIndex(logger);
            if (existingIndex.HasValue)
            {
                return existingIndex.Value;
            }
            int index = LoggingMonitor.addLogEventsHandler(logger);
            if (registeredLoggers_ == null)
            {
                registeredLoggers_ = new List<Tuple<ms_logger, int>>();
            }
            registeredLoggers_.Add(new Tuple<ms_logger, int>(logger, index));
            return index;
        }

        public bool RemoveLogger(ms_logger logger, bool dispose = false)
        {
            if (logger != null)
            {
                int? index = GetLoggerIndex(logger);
                // The entry leaves the list only when the monitor accepts the removal, so a
                // refused removal keeps the logger tracked and returns false.
                if (index.HasValue && LoggingMonitor.removeLogEventsHandler(index.Value))
                {
                    Tuple<ms_logger, int> registered = registeredLoggers_.Where(t => t.Item1 == logger).FirstOrDefault();
                    if (registered != null)
                    {
                        registeredLoggers_.Remove(registered);
                    }
                    if (dispose)
                    {
                        // Disposal only happens after a successful removal, so the monitor never
                        // keeps a handler for a disposed logger.
                        logger.Dispose();
                    }
                    return true;
                }
            }
            return false;
        }

        public ms_logger GetLogger(int index)
        {
            if (registeredLoggers_ != null)
            {
                // Reverse lookup by the monitor's handler index; gives null for an unknown index.
                Tuple<ms_logger, int> registered = registeredLoggers_.Where(t => t.Item2 == index).FirstOrDefault();
                if (registered != null)
                {
                    return registered.Item1;
                }
            }
            return null;
        }

        public bool DoesLogFileExist()
        {
            return File.Exists(LogFilePath);
        }

        public void DeleteLogFile()
        {
            // A file logger handles deletion of its own file; without one, the default path is
            // deleted only if the file exists.
            if (LogFileLogger != null)
            {
                LogFileLogger.DeleteLogFile();
                return;
            }
            if (File.Exists(LogFilePath))
            {
                File.Delete(LogFilePath);
            }
        }

        public void OpenLogFile()
        {
            if (File.Exists(LogFilePath))
            {
                // Process.Start with a file path opens the file in the program associated with it
                // by the shell.
                Process.Start(LogFilePath);
            }
        }

        public IEnumerable<string> ReadLogFile()
        {
            // Gives an empty list when file logging is off or the file does not exist, so callers
            // can iterate without checks.
            if (LoggingPreferences.LogToFile && File.Exists(LogFilePath))
            {
                return LogFileLogger.ReadLogFile();
            }
            return new List<string>();
        }

        internal void WarnMDROLogging()
        {
            // The warning is shown when any of INFO, DEBUG1, DEBUG2 or DEBUG3 is set for the MDRO
            // source on the monitor.
            if (LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.LOGGING_LEVEL_INFO, ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO)
                || LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.LOGGING_LEVEL_DEBUG1, ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO)
                || LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.LOGGING_LEVEL_DEBUG2, ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO)
                || LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.LOGGING_LEVEL_DEBUG3, ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO))
            {
                string message = Purifier.TXT_WARN_MDRO_LOGGING_HIGH;
                // The dialog is created with the "IsDisplayLoggingWarning" key and owned by the
                // application main window.
                new DismissableDlg("IsDisplayLoggingWarning", DismissableDlg.DismissableDlgMode_e.Ok)
                {
                    Owner = PurifierGUISettings.PurifierApplication.ApplicationMainWindow,
                    Message = message,
                    Topmost = true
                }.DoShowDialog();
            }
        }

        private void loggingController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == this)
            {
                // A blank property name means every property changed, so the full set is applied
                // again.
                if (e.PropertyName.Equals("LoggingPreferences") || e.PropertyName.IsNullOrWhiteSpace())
                {
                    setLoggingPreferences();
                }
            }
        }

        private void loggingPreferences__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Set by either branch that can raise MDRO levels; the warning dialog is held back
            // until every mask has been updated.
            bool warnMdro = false;
            if (sender == LoggingPreferences)
            {
                string propertyName = e.PropertyName ?? string.Empty;
                bool allProperties = propertyName.IsNullOrWhiteSpace();
                // A blank name sets allProperties, which sends every branch below through.
                if (propertyName.Equals("Logging") | allProperties)
                {
                    if (LoggingPreferences.Logging)
                    {
                        // The default mask goes first, then one mask for each source; Distiller
                        // levels drive both the DISTILLER and DISTILLER_GUI sources.
                        LoggingMonitor.setLogMask(LoggingPreferences.LogLevels);
                        LoggingMonitor.setLogMask(LoggingPreferences.DistillerLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER);
                        LoggingMonitor.setLogMask(LoggingPreferences.DistillerLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI);
                        LoggingMonitor.setLogMask(LoggingPreferences.MDROLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO);
                        LoggingMonitor.setLogMask(LoggingPreferences.MSParserLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_MSPARSER);
                        LoggingMonitor.setLogMask(LoggingPreferences.MSQuantLibLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_MSQUANTLIB);
                        warnMdro = true;
                        // Logged after the masks are set, so the message can pass the new mask.
                        LogMessage("Logging enabled", ms_loggingmonitor.Level_e.LOGGING_LEVEL_INFO);
                    }
                    else
                    {
                        // Logged before the mask is cleared; after setLogMask(0) the message would
                        // be filtered out.
                        LogMessage("Disabling logging", ms_loggingmonitor.Level_e.LOGGING_LEVEL_INFO);
                        LoggingMonitor.setLogMask(0);
                    }
                }
                // `|` binds tighter than `&&`, so this reads (LogLevels changed or all changed)
                // and Logging is on.
                if (propertyName.Equals("LogLevels") | allProperties && LoggingPreferences.Logging)
                {
                    LogMessage(string.Format("Setting logging level to {0}", LoggingPreferences.LogLevels), ms_loggingmonitor.Level_e.LOGGING_LEVEL_INFO);
                    LoggingMonitor.setLogMask(LoggingPreferences.LogLevels);
                    if (parentWindow_.ProjectDocuments != null)
                    {
                        foreach (GUIProjectDocument document in parentWindow_.ProjectDocuments)
                        {
                            if (document.IsLoaded && document.ProjectManager.MdroLogMonitor != null)
                            {
                                // Loaded documents get the MDRO mask read back from the monitor,
                                // so their MDRO monitors match what the monitor now holds.
                                document.ProjectManager.MdroLogMonitor.LogMask = LoggingMonitor.getLogMask((uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO);
                            }
                        }
                    }
                }
                if (propertyName.Equals("DistillerLogLevels") | allProperties && LoggingPreferences.Logging)
                {
                    LoggingMonitor.setLogMask(LoggingPreferences.DistillerLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER);
                    // Both Distiller sources take the same mask, as when logging is turned on.
                    LoggingMonitor.setLogMask(LoggingPreferences.DistillerLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI);
                }
                if (propertyName.Equals("MDROLogLevels") | allProperties && LoggingPreferences.Logging)
                {
                    LoggingMonitor.setLogMask(LoggingPreferences.MDROLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO);
                    if (parentWindow_.ProjectDocuments != null)
                    {
                        foreach (GUIProjectDocument document in parentWindow_.ProjectDocuments)
                        {
                            if (document.IsLoaded && document.ProjectManager.MdroLogMonitor != null)
                            {
                                document.ProjectManager.MdroLogMonitor.LogMask = LoggingMonitor.getLogMask((uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO);
                            }
                        }
                    }
                    // A change to the MDRO levels can raise the verbose MDRO levels, so the
                    // warning check runs afterwards.
                    warnMdro = true;
                }
                if (propertyName.Equals("MSParserLogLevels") | allProperties && LoggingPreferences.Logging)
                {
                    LoggingMonitor.setLogMask(LoggingPreferences.MSParserLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_MSPARSER);
                }
                if (propertyName.Equals("MSQuantLibLogLevels") | allProperties && LoggingPreferences.Logging)
                {
                    LoggingMonitor.setLogMask(LoggingPreferences.MSQuantLibLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_MSQUANTLIB);
                }
                if (propertyName.Equals("LogToFile") | allProperties)
                {
                    if (LoggingPreferences.LogToFile)
                    {
                        if (LogFileLogger == null)
                        {
                            // The LogFileLogger setter registers the new logger because LogToFile
                            // is on at this point.
                            LogFileLogger = new FileLogger(LogFilePath);
                            LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.LOGGING_LEVEL_INFO, ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI,
                                (int)ErrorCodes_e.ERR_LOGGING_TO_FILE, ErrorCodes_e.ERR_LOGGING_TO_FILE.GetErrorString(LogFileLogger.LogFile), 0);
                        }
                        else if (!GetLoggerIndex(LogFileLogger).HasValue)
                        {
                            // An existing logger that was unregistered earlier is added again
                            // rather than replaced.
                            AddLogger(LogFileLogger);
                            LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.LOGGING_LEVEL_INFO, ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI,
                                (int)ErrorCodes_e.ERR_LOGGING_TO_FILE, ErrorCodes_e.ERR_LOGGING_TO_FILE.GetErrorString(LogFileLogger.LogFile), 0);
                        }
                    }
                    else if (LogFileLogger != null && !RemoveLogger(LogFileLogger, false))
                    {
                        // When the monitor refuses the removal, the logger stays registered and a
                        // warning names its type.
                        LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.LOGGING_LEVEL_WARNING, ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI,
                            (int)ErrorCodes_e.ERR_REMOVE_LOGGER_FAILED, ErrorCodes_e.ERR_REMOVE_LOGGER_FAILED.GetErrorString(LogFileLogger.GetType().ToString()), 0);
                    }
                }
            }
            if (warnMdro)
            {
                WarnMDROLogging();
            }
        }

        private void parentWindow__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Follows the window when it replaces its preferences object, which re-subscribes and
            // re-applies the settings.
            if (sender == MainWindow && e.PropertyName.Equals("LoggingPreferences"))
            {
                LoggingPreferences = MainWindow.LoggingPreferences;
            }
        }

        private void setLoggingPreferences()
        {
            // These startup actions run only on the first call: deleting the old log file if
            // requested and showing the log pane through the menu item.
            if (startingUp_)
            {
                if (LoggingPreferences.DeleteLogFile)
                {
                    DeleteLogFile();
                }
                if (LoggingPreferences.DisplayLogPane)
                {
                    MainWindow.MenuShowLog.IsChecked = true;
                }
                startingUp_ = false;
            }
            if (LoggingPreferences.Logging)
            {
                LoggingMonitor.setLogMask(LoggingPreferences.LogLevels);
                LoggingMonitor.setLogMask(LoggingPreferences.DistillerLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER);
                LoggingMonitor.setLogMask(LoggingPreferences.DistillerLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI);
                LoggingMonitor.setLogMask(LoggingPreferences.MDROLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO);
                LoggingMonitor.setLogMask(LoggingPreferences.MSParserLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_MSPARSER);
                LoggingMonitor.setLogMask(LoggingPreferences.MSQuantLibLogLevels, (uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_MSQUANTLIB);
            }
            else
            {
                LoggingMonitor.setLogMask(0);
            }
            // File logging is handled the same way as in the LogToFile branch of the change
            // handler.
            if (LoggingPreferences.LogToFile)
            {
                if (LogFileLogger == null)
                {
                    LogFileLogger = new FileLogger(LogFilePath);
                    LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.LOGGING_LEVEL_INFO, ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI,
                        (int)ErrorCodes_e.ERR_LOGGING_TO_FILE, ErrorCodes_e.ERR_LOGGING_TO_FILE.GetErrorString(LogFileLogger.LogFile), 0);
                }
                else if (!GetLoggerIndex(LogFileLogger).HasValue)
                {
                    AddLogger(LogFileLogger);
                    LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.LOGGING_LEVEL_INFO, ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI,
                        (int)ErrorCodes_e.ERR_LOGGING_TO_FILE, ErrorCodes_e.ERR_LOGGING_TO_FILE.GetErrorString(LogFileLogger.LogFile), 0);
                }
            }
            else if (LogFileLogger != null && !RemoveLogger(LogFileLogger, false))
            {
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.LOGGING_LEVEL_WARNING, ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI,
                    (int)ErrorCodes_e.ERR_REMOVE_LOGGER_FAILED, ErrorCodes_e.ERR_REMOVE_LOGGER_FAILED.GetErrorString(LogFileLogger.GetType().ToString()), 0);
            }
            if (parentWindow_.ProjectDocuments != null)
            {
                foreach (GUIProjectDocument document in parentWindow_.ProjectDocuments)
                {
                    // Unlike the change handler, this copies the MDRO mask to every document,
                    // whether or not it is loaded.
                    if (document.ProjectManager.MdroLogMonitor != null)
                    {
                        document.ProjectManager.MdroLogMonitor.LogMask = LoggingMonitor.getLogMask((uint)ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO);
                    }
                }
            }
        }

        protected internal void LogMessage(string message, ms_loggingmonitor.Level_e lvl = ms_loggingmonitor.Level_e.LOGGING_LEVEL_INFO)
        {
            // The level is tested against the DISTILLER source mask, but the message is logged
            // under DISTILLER_GUI.
            if (LoggingMonitor.IsLogLevelSet(lvl, ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER))
            {
                int messageId = 0;
                switch (lvl)
                {
                    case ms_loggingmonitor.Level_e.LOGGING_LEVEL_DEBUG1:
                        messageId = (int)ErrorCodes_e.ERR_DEBUG1;
                        break;
                    case ms_loggingmonitor.Level_e.LOGGING_LEVEL_DEBUG2:
                        messageId = (int)ErrorCodes_e.ERR_DEBUG2;
                        break;
                    case ms_loggingmonitor.Level_e.LOGGING_LEVEL_DEBUG3:
                        messageId = (int)ErrorCodes_e.ERR_DEBUG3;
                        break;
                    case ms_loggingmonitor.Level_e.LOGGING_LEVEL_ERROR:
                        // ERROR maps to ERR_FATAL; INFO and any level not listed map to ERR_INFO.
                        messageId = (int)ErrorCodes_e.ERR_FATAL;
                        break;
                    case ms_loggingmonitor.Level_e.LOGGING_LEVEL_WARNING:
                        messageId = (int)ErrorCodes_e.ERR_WARNING;
                        break;
                    default:
                        messageId = (int)ErrorCodes_e.ERR_INFO;
                        break;
                }
                LoggingMonitor.logMessage(lvl, ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI, messageId, message, 0);
            }
        }

        private void raisePropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
            {
                // CallerMemberName fills in the caller's name, e.g. "LoggingPreferences" when the
                // call comes from that setter.
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                // Set first, so a repeated Dispose or the later finalizer call does nothing.
                disposed_ = true;
                if (registeredLoggers_ != null)
                {
                    while (registeredLoggers_.Count > 0)
                    {
                        Tuple<ms_logger, int> registered = registeredLoggers_[0];
                        // Each pass removes the first entry, either through RemoveLogger, which
                        // also disposes it, or directly when the monitor refuses, so the loop
                        // always ends.
                        if (!RemoveLogger(registered.Item1, true))
                        {
                            registeredLoggers_.Remove(registered);
                        }
                    }
                }
                registeredLoggers_ = null;
            }
        }
    }
}
