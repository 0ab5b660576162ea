/*
 * Helpers the GUI uses to talk to the user from any thread: message boxes of several button and
 * icon kinds, error and exception reports, and dialogs that ask for missing data or confirm
 * project changes. Each message-box kind has a short overload that gets its options from
 * getMessageBoxOptions and a full overload that shows the box inside an ApplicationBusyLock and
 * WFHLongWaitHelper scope. Dialog helpers reachable from worker threads either run directly on the
 * UI thread or hand a closure to RunOnUIThread and read the captured results back after that call
 * returns. Several helpers hide an open progress dialog before their own dialog and unhide it in a
 * finally block, often forcing the arrow cursor and restoring the previous override cursor too.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using quasanix.purifier.gui.settings;

using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.tasks;

using quasanix.purifier.gui.resources;
using Resources = quasanix.purifier.gui.resources;

using quasanix.purifier.gui.Dialogs;

using PurifierApiExtensionMethods;

using quasanix.msparser;

namespace quasanix.purifier.gui.Utilities
{
    /// <summary>
    /// Static helpers, some written as extension methods on int and Exception; the state they read
    /// lives in PurifierGUISettings.PurifierApplication and the WPF Application object.
    /// </summary>
    public static class GUIUtils
    {
        #region Related GUI utilities
        /// <summary>
        /// formate the chargeState
        /// </summary>
        internal static string FormatChargeState(this int chargeState)
        {
            // Zero renders as "Mr" with no sign; any other value prints its number followed by a
            // sign suffix chosen from its sign. For example 2 gives "2+", and -3 gives "-3-"
            // because ToString already supplies the minus and the suffix adds another.
            return string.Format("{0}{1}", chargeState == 0 ? "Mr" :
                                 chargeState.ToString(), chargeState == 0 ? "" : chargeState > 0 ? "+" : "-");
        }
        #endregion
        //--------------------------------------
        internal static bool IsUIThread
        {
            // The dialog helpers below branch on this to decide whether to run inline or go
            // through RunOnUIThread.
            get { return Thread.CurrentThread.IsUIThread(); }
        }
        //--------------------------------------
        internal static MessageBoxResult DisplayOkCancelWarningMessage(string message, bool applicationBusy = true)
        {
            // Options are worked out at call time, so the same message can become an ownerless
            // ServiceNotification box while no main window is available.
            return DisplayOkCancelWarningMessage(message, applicationBusy, getMessageBoxOptions());
        }
        internal static MessageBoxResult DisplayOkCancelWarningMessage(string message, bool applicationBusy,
            MessageBoxOptions boxOptions)
        {
            // When applicationBusy is false the lock gets null instead of the application. This is
            // the only message-box method that also enters a HideProgressDialogHelper scope; the
            // three scopes are disposed in reverse order once the modal box returns.
            using (new ApplicationBusyLock(applicationBusy ? PurifierGUISettings.PurifierApplication : null))
            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            using (new HideProgressDialogHelper())
            {
                MessageBoxButton messageBoxButtons = MessageBoxButton.OKCancel;
                MessageBoxImage messageBoxImage = MessageBoxImage.Warning;

                // An owner window cannot be combined with ServiceNotification, so that case uses
                // the ownerless Show overload; otherwise the main window owns the box. OK is the
                // default button in both.
                if ((boxOptions & MessageBoxOptions.ServiceNotification) > 0)
                    return System.Windows.MessageBox.Show(message, Resources.Purifier.IDH_MASCOT_DISTILLER,
                                                      messageBoxButtons, messageBoxImage, MessageBoxResult.OK, boxOptions);

                return System.Windows.MessageBox.Show(PurifierGUISettings.PurifierApplication.ApplicationMainWindow,
                                                      message, Resources.Purifier.IDH_MASCOT_DISTILLER,
                                                      messageBoxButtons, messageBoxImage, MessageBoxResult.OK, boxOptions);

            }
        }
        //--------------------------------------
        internal static MessageBoxResult DisplayYesNoMessage(string message, bool applicationBusy = true)
        {
            return DisplayYesNoMessage(message, applicationBusy, getMessageBoxOptions());

        }
        /// <summary>
        /// Yes/No question with Yes as default. No owner is passed, so this box is ownerless
        /// whatever boxOptions holds.
        /// </summary>
        internal static MessageBoxResult DisplayYesNoMessage(string message, bool applicationBusy, MessageBoxOptions boxOptions)
        {
            using (new ApplicationBusyLock(applicationBusy ? PurifierGUISettings.PurifierApplication : null))
            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
                MessageBoxButton messageBoxButtons = MessageBoxButton.YesNo;
                MessageBoxImage messageBoxImage = MessageBoxImage.Question;

                return System.Windows.MessageBox.Show(message, Resources.Purifier.IDH_MASCOT_DISTILLER,
                                                      messageBoxButtons, messageBoxImage, MessageBoxResult.Yes, boxOptions);
            }
        }
        //--------------------------------------
        internal static MessageBoxResult DisplayYesNoCancelMessage(string message, bool applicationBusy = true)
        {
            return DisplayYesNoCancelMessage(message, applicationBusy, getMessageBoxOptions());

        }
        internal static MessageBoxResult DisplayYesNoCancelMessage(string message, bool applicationBusy,
                                                                   MessageBoxOptions boxOptions)
        {
            using (new ApplicationBusyLock(applicationBusy ? PurifierGUISettings.PurifierApplication : null))
            {
                // If entering the wait helper or showing the box throws, the catch shows the same
                // box again outside the wait-helper scope but still inside the busy lock; an
                // exception from that second Show is not caught here.
                try
                {
                    using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                    {
                        MessageBoxButton messageBoxButtons = MessageBoxButton.YesNoCancel;
                        MessageBoxImage messageBoxImage = MessageBoxImage.Question;

                        return System.Windows.MessageBox.Show(message, Resources.Purifier.IDH_MASCOT_DISTILLER,
                                                              messageBoxButtons, messageBoxImage, MessageBoxResult.Yes, boxOptions);
                    }
                }
                catch (Exception)
                {
                    MessageBoxButton messageBoxButtons = MessageBoxButton.YesNoCancel;
                    MessageBoxImage messageBoxImage = MessageBoxImage.Question;
                    return System.Windows.MessageBox.Show(message, Resources.Purifier.IDH_MASCOT_DISTILLER,
                            messageBoxButtons, messageBoxImage, MessageBoxResult.Yes, boxOptions);
                }
            }

        }
        //--------------------------------------
        internal static void DisplayWarningMessage(string message, bool applicationBusy = true)
        {
            DisplayWarningMessage(message, applicationBusy, getMessageBoxOptions());

        }
        /// <summary>
        /// OK-only warning; the result of Show is discarded because there is only one button.
        /// </summary>
        internal static void DisplayWarningMessage(string message, bool applicationBusy, MessageBoxOptions boxOptions)
        {
            using (new ApplicationBusyLock(applicationBusy ? PurifierGUISettings.PurifierApplication : null))
            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
                MessageBoxButton messageBoxButtons = MessageBoxButton.OK;
                MessageBoxImage messageBoxImage = MessageBoxImage.Warning;

                System.Windows.MessageBox.Show(message, Resources.Purifier.IDH_MASCOT_DISTILLER,
                                               messageBoxButtons, messageBoxImage, MessageBoxResult.OK, boxOptions);
            }
        }
        //--------------------------------------
        internal static void DisplayAPIMessage(string message)
        {
            // Messages coming from the API always mark the application busy.
            DisplayMessage(message, true);
        }

        internal static void DisplayMessage(string message, bool applicationBusy = true)
        {
            DisplayMessage(message, applicationBusy, getMessageBoxOptions());
        }
        /// <summary>
        /// Information box with OK only. On failure the catch retries with MessageBoxOptions.None
        /// rather than the caller's options, outside the wait helper.
        /// </summary>
        internal static void DisplayMessage(string message, bool applicationBusy, MessageBoxOptions boxOptions)
        {
            using (new ApplicationBusyLock(applicationBusy ? PurifierGUISettings.PurifierApplication : null))
            {
                try
                {
                    using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                    {
                        MessageBoxButton messageBoxButtons = MessageBoxButton.OK;
                        MessageBoxImage messageBoxImage = MessageBoxImage.Information;

                        System.Windows.MessageBox.Show(message, Resources.Purifier.IDH_MASCOT_DISTILLER,
                                                       messageBoxButtons, messageBoxImage, MessageBoxResult.OK, boxOptions);
                    }
                }
                catch (Exception)
                {
                    MessageBoxButton messageBoxButtons = MessageBoxButton.OK;
                    MessageBoxImage messageBoxImage = MessageBoxImage.Information;
                    System.Windows.MessageBox.Show(message, Resources.Purifier.IDH_MASCOT_DISTILLER,
                                                   messageBoxButtons, messageBoxImage, MessageBoxResult.OK, MessageBoxOptions.None);

                }
            }
        }
        //--------------------------------------
        internal static void ReportException(this Exception e, ms_loggingmonitor.Source_e source = ms_loggingmonitor.Source_e.GUI, bool applicationBusy = true)
        {
            // Extension form, so callers can write e.ReportException(); the source defaults to the
            // GUI.
            ReportException(e, source, applicationBusy, getMessageBoxOptions());
        }
        internal static void ReportException(Exception e, ms_loggingmonitor.Source_e source, bool applicationBusy, MessageBoxOptions boxOptions)
        {
            using (new ApplicationBusyLock(applicationBusy ? PurifierGUISettings.PurifierApplication : null))
            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
                MessageBoxButton messageBoxButtons = MessageBoxButton.OK;
                MessageBoxImage messageBoxImage = MessageBoxImage.Error;

                // The user sees only e.Message. Because Show is modal, the exception is logged to
                // the default monitor only after the box is dismissed, with a stack trace when the
                // environment flag asks for it.
                MessageBox.Show(e.Message, Resources.Purifier.IDH_MASCOT_DISTILLER, messageBoxButtons, messageBoxImage, MessageBoxResult.OK, boxOptions);

                ms_loggingmonitor.getDefaultMonitor().LogException(e, source, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }
        //--------------------------------------
        internal static void ReportError(ErrorHandler handler, bool applicationBusy = true)
        {
            ReportError(handler, applicationBusy, getMessageBoxOptions());
        }
        internal static void ReportError(ErrorHandler handler, bool applicationBusy, MessageBoxOptions boxOptions)
        {
            // A box appears only when the handler reports itself not valid, and then shows the
            // handler's last error string; a valid handler produces no output at all.
            if (!handler.isValid())
            {
                using (new ApplicationBusyLock(applicationBusy ? PurifierGUISettings.PurifierApplication : null))
                using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                {
                    MessageBoxButton messageBoxButtons = MessageBoxButton.OK;
                    MessageBoxImage messageBoxImage = MessageBoxImage.Error;

                    System.Windows.MessageBox.Show(handler.getLastErrorString(),
                            Resources.Purifier.IDH_MASCOT_DISTILLER,
                            messageBoxButtons, messageBoxImage, MessageBoxResult.OK, boxOptions);
                }
            }
        }
        internal static void ReportError(string message, bool applicationBusy = true)
        {
            ReportError(message, applicationBusy, getMessageBoxOptions());
        }
        internal static void ReportError(string message, bool applicationBusy, MessageBoxOptions boxOptions)
        {
            // Blank messages return before the busy lock is taken, so nothing is shown.
            if (message.IsNullOrWhiteSpace()) return;

            using (new ApplicationBusyLock(applicationBusy ? PurifierGUISettings.PurifierApplication : null))
            {
                try
                {
                    using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                    {
                        MessageBoxButton messageBoxButtons = MessageBoxButton.OK;
                        MessageBoxImage messageBoxImage = MessageBoxImage.Error;

                        System.Windows.MessageBox.Show(message, Resources.Purifier.IDH_MASCOT_DISTILLER,
                                                    messageBoxButtons, messageBoxImage, MessageBoxResult.OK, boxOptions);
                    }
                }
                catch (Exception)
                {
                    MessageBoxButton messageBoxButtons = MessageBoxButton.OK;
                    MessageBoxImage messageBoxImage = MessageBoxImage.Error;

                    // Unlike DisplayMessage's fallback, this retry keeps the caller's boxOptions.
                    System.Windows.MessageBox.Show(message, Resources.Purifier.IDH_MASCOT_DISTILLER,
                                                   messageBoxButtons, messageBoxImage, MessageBoxResult.OK, boxOptions);

                }
            }
        }
        /// <summary>
        /// Picks the options every short overload passes on; None lets the full overloads that take
        /// an owner attach the main window.
        /// </summary>
        private static MessageBoxOptions getMessageBoxOptions()
        {
            MessageBoxOptions messageBoxOptions = MessageBoxOptions.None;

            try
            {
                // && binds tighter than ||, so this reads: no application, or (a progress dialog
                // exists and is open), or the main window has not been shown yet. Any of these
                // means there is no usable owner window.
                if (PurifierGUISettings.PurifierApplication == null || ((PurifierGUISettings.PurifierApplication.ProgressDialog != null && PurifierGUISettings.PurifierApplication.ProgressDialog.IsOpen() ||
                    !(App.Current as App).MainWindowShown)))
                {
                    messageBoxOptions = MessageBoxOptions.ServiceNotification;
                }
            }
            catch (Exception)
            {
                // Any exception while checking, such as App.Current not being an App so the cast
                // yields null, also falls back to ServiceNotification.
                messageBoxOptions = MessageBoxOptions.ServiceNotification;
            }

            return messageBoxOptions;

        }
        //--------------------------------------------------------
        internal static void RevalidateCommandExecution()
        {
            // Dispatcher.CurrentDispatcher is the calling thread's dispatcher, so the requery is
            // queued there at Render priority and runs when that dispatcher reaches it, after the
            // current work item.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                CommandManager.InvalidateRequerySuggested();
            }), DispatcherPriority.Render);
        }

        //--------------------------------------
        internal static IAdditionalDataSourceParameters ObtainMissingTextFormatParameters(string filename, out bool? dlgResult)
        {
            // Locals captured by the closure carry the results out whether act runs inline or on
            // the UI thread; both stay null if the dialog never returns a value.
            bool? returnResult = null;
            IAdditionalDataSourceParameters parameters = null;
            Action act = delegate {
                Cursor prev = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Arrow;
                bool hidden = false;
                // The progress dialog is hidden only if it exists, is not closed and has no close
                // pending; hidden records this so the finally block unhides only what this call
                // hid.
                if (PurifierGUISettings.PurifierApplication.ProgressDialog != null &&
                    !PurifierGUISettings.PurifierApplication.ProgressDialog.IsClosed &&
                    !PurifierGUISettings.PurifierApplication.ProgressDialog.isCloseRequested)
                {
                    PurifierGUISettings.PurifierApplication.ProgressDialog.RequestHide();
                    hidden = true;
                }
                try
                {
                    AmbiguousDataDlg dialog = new AmbiguousDataDlg(filename);
                    try
                    {
                        // Setting the owner is best-effort: any failure is swallowed and the
                        // dialog shows without an owner.
                        if (IsUIThread) dialog.Owner = Application.Current.MainWindow;

                    }
                    catch
                    {
                    }
                    // Parameters are built from the dialog only on a true result; false or null
                    // leaves parameters null while dlgResult still reports which it was.
                    returnResult = dialog.BusyShowDialog();
                    if (returnResult.HasValue && returnResult.Value)
                        parameters = IAdditionalDataSourceParametersFactory.CreateIAdditionalDataSourceParameters(dialog);
                }
                finally
                {
                    Mouse.OverrideCursor = prev;
                    if (hidden)
                        PurifierGUISettings.PurifierApplication.ProgressDialog.RequestUnhide();
                }

            };
            // Off the UI thread the closure goes through RunOnUIThread, and the captured locals
            // are copied out after RunActionOnUIThread returns.
            if (IsUIThread) act();
            else RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, act, false);
            dlgResult = returnResult;
            return parameters;
        }

        //--------------------------------------
        internal static bool? ConfirmReplaceInconsistentIMProjectParameters(List<IProject> inconsistentProjects, bool existingIMP)
        {
            // Off the UI thread this method calls itself again inside a UI-thread action and
            // returns what that inner call stored; retValue stays null if the action never assigns
            // it.
            if (!IsUIThread)
            {
                bool? retValue = null;
                RunOnUIThread<bool?>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, new Action(() =>
                {
                    retValue = ConfirmReplaceInconsistentIMProjectParameters(inconsistentProjects, existingIMP);
                }), false);
                return retValue;
            }
            // The arrow cursor replaces any wait cursor while the dialog is up; the previous
            // override is restored in finally even if the dialog throws.
            Cursor prev = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Arrow;
            bool hidden = false;
            if (PurifierGUISettings.PurifierApplication.ProgressDialog != null &&
                !PurifierGUISettings.PurifierApplication.ProgressDialog.IsClosed &&
                !PurifierGUISettings.PurifierApplication.ProgressDialog.isCloseRequested)
            {
                PurifierGUISettings.PurifierApplication.ProgressDialog.RequestHide();
                hidden = true;
            }
            try
            {
                ConsistencyDlg dialog = new ConsistencyDlg(inconsistentProjects, existingIMP);
                if (IsUIThread) dialog.Owner = Application.Current.MainWindow;
                bool? dlgResult = dialog.BusyShowDialog();
                // For an existing project, accepting the dialog brings up a second Yes/No
                // confirmation, and any answer but Yes turns the result into false. Example:
                // dialog true then No gives false; dialog false or null is returned unchanged
                // without asking.
                if (existingIMP && dlgResult.HasValue && dlgResult.Value && (DisplayYesNoMessage(Resources.Purifier.IDS_WARN_CHANGE_PROCOPT) != MessageBoxResult.Yes))
                    dlgResult = false;
                return dlgResult;
            }
            finally
            {
                Mouse.OverrideCursor = prev;
                if (hidden)
                    PurifierGUISettings.PurifierApplication.ProgressDialog.RequestUnhide();
            }
        }
        /// <summary>
        /// This overload does no UI-thread marshalling of its own and sets the owner only when
        /// already on the UI thread; it adds no second confirmation step.
        /// </summary>
        internal static bool? ConfirmReplaceInconsistentIMProjectParameters(List<IProjectFileDefinition> inconsistentProjects)
        {
            Cursor prev = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Arrow;
            bool hidden = false;
            if (PurifierGUISettings.PurifierApplication.ProgressDialog != null &&
                !PurifierGUISettings.PurifierApplication.ProgressDialog.IsClosed &&
                !PurifierGUISettings.PurifierApplication.ProgressDialog.isCloseRequested)
            {
                PurifierGUISettings.PurifierApplication.ProgressDialog.RequestHide();
                hidden = true;
            }
            try
            {
                ConsistencyDlg dialog = new ConsistencyDlg(inconsistentProjects);
                if (IsUIThread) dialog.Owner = Application.Current.MainWindow;
                return dialog.BusyShowDialog();
            }
            finally
            {
                Mouse.OverrideCursor = prev;
                if (hidden)
                    PurifierGUISettings.PurifierApplication.ProgressDialog.RequestUnhide();
            }
        }
        //--------------------------------------
        internal static void HandlePurifierApiApplicationRefreshRequest()
        {
            // Refresh requests are acted on only when they arrive on the UI thread; calls from
            // other threads return without doing anything.
            if (IsUIThread) RefreshApplication();
        }
        internal static void RefreshApplication()
        {
            Action act = delegate
            {
                try
                {
                    PurifierGUISettings.PurifierApplication.ApplicationMainWindow.InvalidateVisual();
                    PurifierGUISettings.PurifierApplication.ApplicationMainWindow.RequestRefresh();
                    // A nested-frame pump: a Background-priority callback ends the frame, so
                    // PushFrame processes the pending higher-priority work, including the render
                    // just requested, before it returns.
                    DispatcherFrame frame = new DispatcherFrame();
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                        new DispatcherOperationCallback(delegate(object parameter)
                    {
                        frame.Continue = false;
                        return null;
                    }), null);
                    Dispatcher.PushFrame(frame);
                }
                catch (System.Threading.Tasks.TaskCanceledException) { }

            };

            // Unlike the refresh handler above, this method marshals to the UI thread through
            // InvokeOnUIThread instead of skipping the work.
            if (IsUIThread) act();
            else PurifierGUISettings.PurifierApplication.InvokeOnUIThread(act);
        }
        //--------------------------------------
        internal static void RunWorkerJobOnUIThread(WorkerJob job)
        {
            // On the UI thread the job runs inline; otherwise a RunOnUIThread wrapper is started
            // with doRunWorkerJobOnUIThread as callback and the job as its only parameter.
            if (IsUIThread) job.RunJob();
            else new RunOnUIThread<bool>(PurifierGUISettings.PurifierApplication, doRunWorkerJobOnUIThread, job).Start();
        }
        //--------------------------------------
        internal static Version GetApplicationVersion()
        {

            return PurifierProperties.GetApplicationVersion();
        }
        //--------------------------------------
        internal static bool? MDROVerifyFailed(string path)
        {
            // Yes maps to true and No to false; any other result gives null.
            MessageBoxResult mbr = DisplayYesNoMessage(string.Format(Resources.Purifier.IDS_DS_COULDNOTBEVERIFIED, path));
            if (mbr == MessageBoxResult.Yes)
                return true;
            else if (mbr == MessageBoxResult.No)
                return false;
            return null;
        }
        //--------------------------------------
        internal static bool MissingRawDatafile(string problemFilePath, mdroapi.mdroDataSourceFormat_e format, string reason, out string updatedPath, out int sample)
		{
			// Same re-entry pattern as above, carrying both out values back through captured
			// locals. If the action never assigns them, the path stays null, the sample stays -1
			// and the result is false.
			if (!IsUIThread)
			{
				string temppath = null;
				int tempsample = -1;
				bool retValue = false;
				RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, new Action(() =>
				{
					retValue = MissingRawDatafile(problemFilePath, format, reason, out temppath, out tempsample);
				}), false);
				updatedPath = temppath;
				sample = tempsample;
				return retValue;
			}

            // Unlike the other dialog helpers, this one leaves the mouse cursor as it is.
            bool hidden = false;
            if (PurifierGUISettings.PurifierApplication.ProgressDialog != null &&
                !PurifierGUISettings.PurifierApplication.ProgressDialog.IsClosed &&
                !PurifierGUISettings.PurifierApplication.ProgressDialog.isCloseRequested)
            {
                PurifierGUISettings.PurifierApplication.ProgressDialog.RequestHide();
                hidden = true;
            }
            try
            {
                // The out parameters are assigned before anything can throw, so every normal
                // return has them set; on this path the sample defaults to 0 rather than -1.
                updatedPath = null;
                sample = 0;
                bool retValue = false;

                FileTypes.GetSupportedFileTypes().GetMdroDataFormatFileType(format);
                mdroapi.DataSourceCollection dsc = new mdroapi.DataSourceCollection();
                // Without a reason the prompt names the missing file; with one it quotes the
                // reason instead. Both name the format through a DataSourceCollection that is
                // closed straight after the question.
                MessageBoxResult mbr = DisplayYesNoMessage((reason.IsNullOrWhiteSpace()) ? string.Format(Resources.Purifier.IDS_RAW_FILE_NOT_FOUND,
                                                                                                problemFilePath, dsc.GetFormatLabel(format)) :
                                                                                string.Format(Resources.Purifier.IDS_DS_OPEN_FAILED, reason,
                                                                                                    dsc.GetFormatLabel(format)));
                dsc.CloseAll();
                // Only Yes opens the data-source picker. On OK the chosen file name and sample
                // index are returned with true; No, or cancelling the picker, returns false with a
                // null path and sample 0.
                if (mbr == MessageBoxResult.Yes)
                {
                    // The picker is disposed with its help helper when the using block ends,
                    // whatever the user chose.
                    using (OpenDatasourceDlg dialog = new OpenDatasourceDlg(format, PurifierGUISettings.PurifierApplication.Settings, false, true))
                    using (new Help.WinFormsHelpHelper(dialog, "Documents/Overview/Projects.htm"))
                    {
                        if (dialog.ShowDialog(PurifierGUISettings.PurifierApplication.ApplicationMainWindow) == System.Windows.Forms.DialogResult.OK)
                        {
                            updatedPath = dialog.MSDialog.FileName;
                            sample = dialog.SelectedSampleIndex;
                            retValue = true;
                        }
                    }
                }
                return retValue;
            }
            finally
            {
                if (hidden)
                    PurifierGUISettings.PurifierApplication.ProgressDialog.RequestUnhide();
            }
		}
        
        /// <summary>
        /// Wraps the three-button question: Yes gives true, No gives false, and Cancel or any other
        /// result gives null.
        /// </summary>
        internal static bool? ShowQuestionDialog(string question)
        {
            switch (GUIUtils.DisplayYesNoCancelMessage(question))
            {
                case MessageBoxResult.Yes:
                    return true;
                case MessageBoxResult.No:
                    return false;
                default:
                    break;
            }

            return null;
        }

        internal static string GetClipboardStringContents(bool emptyClipboard = false)
        {
            string clipboardContents = string.Empty;

            // Either plain or Unicode text qualifies; with neither present the method returns an
            // empty string and leaves the clipboard untouched.
            if (Clipboard.ContainsText(TextDataFormat.Text) || Clipboard.ContainsText(TextDataFormat.UnicodeText))
            {
                clipboardContents = Clipboard.GetText();
                // The clipboard is cleared only when the caller asks and the text read is not
                // blank, so an empty read never wipes it.
                if (!clipboardContents.IsNullOrWhiteSpace() && emptyClipboard)
                    Clipboard.Clear();
            }

            return clipboardContents;
        }
        //--------------------------------------
        #region private methods
        private static bool doRunWorkerJobOnUIThread(params object[] parameters)
        {
            ((parameters[0] as WorkerJob)).RunJob();
            // Callback in the shape RunOnUIThread expects: the first parameter is taken as the
            // WorkerJob and run, and the method reports true.
            return true;
        }
        #endregion
    }
}
