/*
 * User control that shows log messages from a LoggingController, which feeds it through a
 * LogWindowLogger registered in the constructor. AddLogEntry pushes each non-blank entry into
 * buffer_ and then either appends it to the text box or, while the application is busy or the
 * panel disabled, defers it to missedTextBuffer_ to be flushed ahead of the next shown entry. Once
 * bufferSize_ entries have been counted, the whole text box is rebuilt from buffer_ and the
 * counters reset. ReadLogFile reloads the text from the log file or from buffer_ on a background
 * task, appending through the dispatcher in large chunks. OpenLogPanel can host the panel on its
 * own STA thread with its own dispatcher, and lock_ serialises text box changes made from
 * dispatcher callbacks.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using quasanix.msparser;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Interaction logic for LogPanel.xaml
    /// </summary>
    public partial class LogPanel : UserControl, INotifyPropertyChanged
    {
        public static RoutedCommand ClearAllCommand = new RoutedCommand();
        public static RoutedCommand ViewLogFileCommand = new RoutedCommand();

        /// <summary>
        /// Capacity passed to both decks, and the count at which AddLogEntry rebuilds the whole
        /// text box from buffer_ instead of appending.
        /// </summary>
        private static int bufferSize_ = 13100;

        private StringBuilder sbLog_;

        /// <summary>
        /// Set by UserClearLog; once true, ReadLogFile no longer rereads the log file and shows
        /// only what buffer_ holds.
        /// </summary>
        private LockableValue<bool> logCleared_ =
            new LockableValue<bool>(false);

        /// <summary>
        /// Recent entries, filled by AddLogEntry and, when reloading from the file, by ReadLogFile.
        /// </summary>
        private ConcurrentDeck<String> buffer_ = 
            new ConcurrentDeck<string>(bufferSize_);

        /// <summary>
        /// Entries that arrived while the application was busy or the panel disabled. They are
        /// flushed ahead of the next entry that is shown.
        /// </summary>
        private ConcurrentDeck<String> missedTextBuffer_ = 
            new ConcurrentDeck<string>(bufferSize_);

        /// <summary>
        /// When true, the next visible update empties the text box before appending.
        /// </summary>
        private LockableValue<bool> reset_ = 
            new LockableValue<bool>(false);

        /// <summary>
        /// Counts the non-blank entries pushed since the last rebuild or user clear; AddLogEntry
        /// compares it with bufferSize_.
        /// </summary>
        private LockableValue<int> bufferCount_ =
            new LockableValue<int>(0);

        private LoggingController loggingController_;
        /// <summary>
        /// Guards text box changes made in dispatcher callbacks and ClearLog, and the LogText
        /// getter.
        /// </summary>
        private Object lock_;

        public string CopyHeader
        {
            get { return resources.Purifier.IDM_COPY; }
        }

        public string ClearAllHeader
        {
            get { return resources.Purifier.IDM_LOG_CLEAR_ALL; }
        }

        public string ViewLogFileHeader
        {
            get { return resources.Purifier.IDM_VIEW_LOGFILE; }
        }

        public string LogText
        {
            get
            {
                // Returns an empty string, not null, when the builder is null or empty.
                lock(lock_)
                {
                    if (sbLog_ != null && sbLog_.Length > 0)
                    {
                        return sbLog_.ToString();
                    }

                    return String.Empty;
                }
            }
        }

        internal int LoggerId { get; private set; }

        internal LogPanelBindingHelper Helper { get; set; }

        public LogPanel(LoggingController loggingController)
        {
            // Created first because ClearLog and the dispatcher callbacks lock on it.
            lock_ = new object();

            InitializeComponent();

            logText_.DataContext = this;

            sbLog_ = new StringBuilder();

            // Registers a logger wrapping this panel, so the controller's messages arrive through
            // AddLogEntry; the returned id is kept as LoggerId.
            LoggerId = loggingController.AddLogger(new LogWindowLogger(this));
            loggingController_ = loggingController;

            // Watches IsBusy so that text deferred while busy is flushed once the application
            // becomes idle.
            PurifierGUISettings.PurifierApplication.PropertyChanged +=
                new PropertyChangedEventHandler(this.purifierApplication_PropertyChanged);
        }

        /************************************************************/
        public async void ReadLogFile()
        {
            /* clear the log text */
            ClearLog();

            // The method is async void, so callers do not wait for it. Exceptions from either
            // branch are caught below and logged rather than thrown.
            try
            {
                // The file is reread only when file logging is on and the user has not cleared the
                // log; otherwise only buffer_ is replayed.
                if (loggingController_.LoggingPreferences.LogToFile &&
                    !logCleared_.Value)
                {
                    await Task.Run(() =>
                    {
                        StringBuilder sbText = new StringBuilder();

                        // buffer_ is emptied so that it ends up holding the file's entries, which
                        // the next loop then displays.
                        buffer_.Clear();

                        using (new Utilities.WFHLongWaitHelper(
                                        PurifierGUISettings.PurifierApplication))
                        {
                            /* read the log file */
                            foreach (String logEntry in
                                loggingController_.ReadLogFile())
                            {
                                // Entries longer than 1024 characters are cut to their first 1024
                                // plus "...", the same as in AddLogEntry.
                                if (logEntry.Length > 1024)
                                {
                                    buffer_.Push(
                                        logEntry.Substring(0, 1024) + "...");
                                }
                                else
                                {
                                    buffer_.Push(logEntry);
                                }
                            }
                            
                            /* broke up into separate iterations to 
                             * help UI not to slow down */
                            foreach (String line in buffer_.ReadDeck())
                            {
                                sbText.AppendLine(line);
                                // Text goes to the UI in chunks of just over 1048576 characters,
                                // so each Invoke appends one large block instead of one line.
                                if (sbText.Length > 1048576)
                                {
                                    // The chunk is copied out before the builder is cleared, so
                                    // the callback appends this chunk and not the next one.
                                    String txt = sbText.ToString();
                                    sbText.Clear();

                                    // Invoke blocks this background task until the UI thread has
                                    // appended the chunk, at Background priority so that input is
                                    // handled first.
                                    logText_.Dispatcher.Invoke(
                                        new Action(() =>
                                        {
                                            try
                                            {
                                                // Locking lock_ keeps this append from interleaving
                                                // with ClearLog.
                                                lock (lock_)
                                                {
                                                    using (new
                                                        Utilities.WFHLongWaitHelper(
                                                            PurifierGUISettings.
                                                                PurifierApplication))
                                                    {
                                                        logText_.AppendText(txt);
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                                // Happens if window was closed.
                                            }
                                        }), DispatcherPriority.Background);
                                }
                            }

                            // Sends the remainder below the chunk size. Reading sbText directly
                            // works here because Invoke waits for the callback to finish.
                            if (sbText.Length > 0)
                            {
                                logText_.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        try
                                        {
                                            lock (lock_)
                                            {
                                                using (new 
                                                    Utilities.WFHLongWaitHelper(
                                                        PurifierGUISettings.
                                                            PurifierApplication))
                                                {
                                                    logText_.AppendText(
                                                        sbText.ToString());
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            // Happens if window was closed.
                                        }
                                    }), DispatcherPriority.Background);
                            }
                        }
                    });
                }
                else
                {
                    /* just dump the contents of the buffer into the window,
                       the contents of this buffer should be at most the buffer
                       size. */
                    await Task.Run(() =>
                    {
                        StringBuilder sbText = new StringBuilder();

                        using (new
                            Utilities.WFHLongWaitHelper(
                                PurifierGUISettings.PurifierApplication))
                        {
                            // Unlike the file branch, this branch skips blank entries and applies
                            // no truncation.
                            foreach (String line in buffer_.ReadDeck())
                            {
                                if (!line.IsNullOrWhiteSpace())
                                {
                                    sbText.AppendLine(line);
                                    if (sbText.Length > 1048576)
                                    {
                                        String text = sbText.ToString();
                                        sbText.Clear();

                                        logText_.Dispatcher.Invoke(
                                            new Action(() =>
                                            {
                                                try
                                                {
                                                    lock (lock_)
                                                    {
                                                        logText_.AppendText(text);
                                                    }
                                                }
                                                catch
                                                {
                                                    // Happens if window was closed.
                                                }
                                            }), DispatcherPriority.Background);
                                    }
                                }
                            }

                            if (sbText.Length > 0)
                            {
                                logText_.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        try
                                        {
                                            lock (lock_)
                                            {
                                                logText_.AppendText(sbText.ToString());
                                            }
                                        }
                                        catch
                                        {
                                            // Happens if window was closed.
                                        }
                                    }), DispatcherPriority.Background);
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the log-window source, with a stack trace only when the
                // environment asks for one.
                loggingController_.LoggingMonitor.LogException(ex,
                    ms_loggingmonitor.Source_e.LOGWINDOW,
                    PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }

        /************************************************************/
        public void AddLogEntry(String logEntry)
        {
            // Blank entries are neither counted nor buffered, but they still run the rest of the
            // method; this is how an empty call flushes deferred text.
            if (!logEntry.IsNullOrWhiteSpace())
            {
                // Buffer log entry in queue.
                ++bufferCount_.Value;
                buffer_.Push(logEntry);
            }

            // With no helper, a hidden panel or the application shutting down, the entry is kept
            // in buffer_ only and the text box is left untouched.
            if (Helper == null)
            {
                return;
            }

            if (!Helper.IsLogPanelVisible)
            {
                return;
            }

            if (PurifierApiEnvironment.IsShuttingDown)
            {
                return;
            }

            /* update the log text box if user not busy and panel is enabled. */
            if (!PurifierGUISettings.PurifierApplication.IsBusy &&
                Helper.IsPanelEnabled)
            {
                // reset_ is cleared before the text box is emptied, so the clear happens once per
                // reset.
                if (reset_.Value)
                {
                    reset_.Value = false;
                    using (new Utilities.WFHLongWaitHelper(
                                        PurifierGUISettings.
                                            PurifierApplication))
                    {
                        PurifierGUISettings.PurifierApplication.
                            InvokeOnUIThread(() =>
                                {
                                    logText_.Clear();
                                });
                    }
                }

                // Deferred entries are joined into one block. If the text box does not already end
                // in a newline, one is prepended so the block starts on its own line. The text is
                // read through Dispatcher.Invoke because this method may run off the UI thread.
                StringBuilder sbMissedText = new StringBuilder();
                foreach (String missedText in missedTextBuffer_.ReadDeck())
                {
                    if (!missedText.IsNullOrWhiteSpace())
                    {
                        if (sbMissedText.Length == 0 &&
                            !logText_.Dispatcher.Invoke(new Func<bool>(
                                () => logText_.Text.EndsWith("\n"))))
                        {
                            sbMissedText.AppendLine();
                        }

                        if (missedText.Length > 1024)
                        {
                            sbMissedText.AppendLine(
                                missedText.Substring(0, 1024) + "...");
                        }
                        else
                        {
                            sbMissedText.AppendLine(missedText);
                        }
                    }
                }
                // Emptied after reading, so each deferred entry is flushed once.
                missedTextBuffer_.Clear();

                String[] logEntryLines = buffer_.ReadDeck();

                // Rebuild path, taken once 13100 non-blank entries have been counted since the
                // last reset: the text box is replaced by buffer_'s contents, and the decks and
                // counter are reset. The missed-text block built above is not used on this path.
                if (bufferCount_.Value >= bufferSize_)
                {
                    StringBuilder sbText = new StringBuilder();

                    using (new Utilities.WFHLongWaitHelper(
                                        PurifierGUISettings.
                                            PurifierApplication))
                    {
                        foreach (String line in logEntryLines)
                        {
                            if (!line.IsNullOrWhiteSpace())
                            {
                                if (line.Length > 1024)
                                {
                                    sbText.AppendLine(
                                        line.Substring(0, 1024) + "...");
                                }
                                else
                                {
                                    sbText.AppendLine(line);
                                }
                            }
                        }

                        // Cleared before the UI update, so entries arriving meanwhile start a
                        // fresh count.
                        buffer_.Clear();
                        bufferCount_.Value = 0;
                        missedTextBuffer_.Clear();

                        // Invoke without a priority runs at Send priority and blocks until the
                        // text has been replaced.
                        logText_.Dispatcher.Invoke(new Action(() =>
                            {
                                try
                                {
                                    logText_.Clear();
                                    logText_.Text = sbText.ToString();
                                }
                                catch
                                {
                                    // Happens if window was closed.
                                }
                            }));
                    }
                }
                else
                {
                    // Captured into a local so the closure appends exactly this block.
                    String missedText = sbMissedText.ToString();
                    Action appendLogEntryAction =
                        new Action(() =>
                        {
                            try
                            {
                                if (!missedText.IsNullOrWhiteSpace())
                                {
                                    logText_.AppendText(missedText);
                                }

                                // A line break goes before each entry when needed rather than
                                // after it, so the text normally ends without one. For example,
                                // text "a" plus entry "b" becomes "a\r\nb".
                                if (!logText_.Text.EndsWith("\n"))
                                {
                                    logText_.AppendText("\r\n");
                                }

                                if (!logEntry.IsNullOrWhiteSpace())
                                {
                                    if (logEntry.Length > 1024)
                                    {
                                        logText_.AppendText(
                                            logEntry.Substring(0, 1024) + "...");
                                    }
                                    else
                                    {
                                        logText_.AppendText(logEntry);
                                    }
                                }
                            }
                            catch
                            {
                                // Happens if window was closed.
                            }
                        });

                    // On the UI thread the action runs directly; other threads block at Background
                    // priority until it completes.
                    if (GUIUtils.IsUIThread)
                    {
                        appendLogEntryAction();
                    }
                    else
                    {
                        logText_.Dispatcher.Invoke(
                            appendLogEntryAction, DispatcherPriority.Background);
                    }
                }
            }
            else
            {
                // While busy or disabled, the entry is deferred. Blank ones are pushed too but
                // skipped when flushed.
                missedTextBuffer_.Push(logEntry);
            }
        }

        /// <summary>
        /// Empties only the text box, on the UI thread; the decks and counters are untouched, so
        /// buffered entries can still be replayed.
        /// </summary>
        public void ClearLog()
        {
            PurifierGUISettings.PurifierApplication.
                InvokeOnUIThread(new Action(() =>
                    {
                        try
                        {
                            lock (lock_)
                            {
                                logText_.Clear();
                            }
                        }
                        catch
                        {
                            // Happens if window was closed.
                        }
                    }));
        }

        /// <summary>
        /// Clears the text and all buffered state and sets logCleared_, so a later ReadLogFile
        /// shows only newer entries rather than the file.
        /// </summary>
        internal void UserClearLog()
        {
            ClearLog();
            
            buffer_.Clear();
            missedTextBuffer_.Clear();
            logCleared_.Value = true;
            bufferCount_.Value = 0;
        }

        private void purifierApplication_PropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsBusy")
            {
                // When the application stops being busy, an empty entry is sent through
                // AddLogEntry to flush text deferred in the meantime.
                if (!(sender as IPurifierGUIApplication).IsBusy)
                {
                    AddLogEntry(String.Empty);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        /// <summary>
        /// Builds the panel on a new STA thread, which WPF requires for UI objects, and keeps that
        /// thread pumping with Dispatcher.Run so the panel's dispatcher stays live. The caller
        /// polls every 100 ms until the constructor has assigned the panel.
        /// </summary>
        public static LogPanel OpenLogPanel(
            LoggingController logControl)
        {
            LogPanel logPanel = null;
            Thread t = new Thread(
                    new ThreadStart(() => 
                    {
                        logPanel = 
                            new LogPanel(logControl);

                        Dispatcher.Run();  //start dispatcher processing
                    }));

            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true; // close window when app exits
            t.Start();

            while (logPanel == null)
            {
                Thread.Sleep(100);
            }

            return logPanel;
        }

        /// <summary>
        /// Returns early if another handler already answered; clearing is offered only when the
        /// text box has text.
        /// </summary>
        private void clearAllCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            e.Handled = true;
            e.CanExecute = logText_.Text.Length > 0;
        }

        /// <summary>
        /// Skips events already handled by another handler; otherwise clears the text box together
        /// with all buffered state.
        /// </summary>
        private void execute_ClearAllCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            e.Handled = true;

            UserClearLog();
        }

        /// <summary>
        /// Viewing is offered only when the controller reports that the log file exists.
        /// </summary>
        private void viewLogFileCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            e.Handled = true;
            e.CanExecute = loggingController_.DoesLogFileExist();
        }

        private void execute_ViewLogFileCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            e.Handled = true;

            loggingController_.OpenLogFile();
        }
    }
}
