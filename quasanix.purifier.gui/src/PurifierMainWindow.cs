/*
 * Opens an existing project file into the main window and keeps the window title and a few view
 * helpers up to date. addExistingProject disables the window and opens the file through
 * IProjectManagerFactory. When PurifierApiEnvironment.IsMDRONTA is true the open is awaited under
 * a progress wrapper; otherwise it runs synchronously. If the first open fails for lack of write
 * permission, the user may retry read-only. The method then settles the server login and the
 * config-file source, lets the manager decide whether to continue, and on success makes it
 * ActiveProjectManager, adds a recent-file entry and may show a lockspray warning. The static
 * fields expose routed commands, FactorTypes values and tree sort orders as static members.
 */
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Events;
using FileDlgExtenders;
using mdroapi;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.tasks;
using ScanViewLib;
using Microsoft.Win32;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using Alphaleonis.Win32.Filesystem;
using System.ComponentModel;
using System;
using Microsoft.DwayneNeed.Win32;
using System.Windows.Threading;
using quasanix.purifier_api;
using quasanix.purifier_api.Utils;
using quasanix.msparser;
using static quasanix.msparser.ms_loggingmonitor;
using quasanix.msquantlib;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;
namespace quasanix.purifier.gui
{
    public partial class PurifierMainWindow : Window, IDisposable, IPurifierGUIApplication, INotifyPropertyChanged, IDynamicFields
    {
        #region Routed Commands
        /// <summary>
        /// Each command is built with the parameterless RoutedCommand constructor, so it has an
        /// empty Name and no input gestures. Anything that executes one has to supply them through
        /// a CommandBinding and an InputBinding.
        /// </summary>
        public static RoutedCommand FindNextCommand = new RoutedCommand();
        public static RoutedCommand YScaleUpCommand = new RoutedCommand();
        public static RoutedCommand YScaleDownCommand = new RoutedCommand();
        public static RoutedCommand HomeSpectrumCommand = new RoutedCommand();
        public static RoutedCommand ZoomBackCommand = new RoutedCommand();
        public static RoutedCommand DisplayRangeCommand = new RoutedCommand();
        public static RoutedCommand SortPeakListsTreeCommand = new RoutedCommand();
        public static RoutedCommand ProcessAllScansCommand = new RoutedCommand();
        public static RoutedCommand ProcessScanCommand = new RoutedCommand();
        public static RoutedCommand ProcessScanRangeCommand = new RoutedCommand();
        public static RoutedCommand ProcessAndSearchCommand = new RoutedCommand();
        public static RoutedCommand DeletePeakListsCommand = new RoutedCommand();
        public static RoutedCommand CreateSummedSpectrumCommand = new RoutedCommand();
        public static RoutedCommand EditProcessingOptionsCommand = new RoutedCommand();
        public static RoutedCommand LoadProcessingOptionsCommand = new RoutedCommand();
        public static RoutedCommand SaveProcessingOptionsCommand = new RoutedCommand();
        public static RoutedCommand MascotSearchAllPeakListsCommand = new RoutedCommand();
        public static RoutedCommand MascotSearchCurrentPeakListCommand = new RoutedCommand();
        public static RoutedCommand DatasetInfoCommand = new RoutedCommand();
        public static RoutedCommand PreferencesCommand = new RoutedCommand();
        public static RoutedCommand ClearLogWindowCommand = new RoutedCommand();
        public static RoutedCommand OpenLogFileCommand = new RoutedCommand();
        public static RoutedCommand DeleteLogFileCommand = new RoutedCommand();
        public static RoutedCommand LoggingPreferencesCommand = new RoutedCommand();
        public static RoutedCommand ExternalServersCommand = new RoutedCommand();
        public static RoutedCommand CascadeCommand = new RoutedCommand();
        public static RoutedCommand TileHorizontallyCommand = new RoutedCommand();
        public static RoutedCommand TileVerticallyCommand = new RoutedCommand();
        public static RoutedCommand ArrangeIconsCommand = new RoutedCommand();
        public static RoutedCommand CloseProjectCommand = new RoutedCommand();
        public static RoutedCommand CloseApplicationCommand = new RoutedCommand();
        public static RoutedCommand CutPeakCommand = new RoutedCommand();
        public static RoutedCommand CloseAllCommand = new RoutedCommand();
        public static RoutedCommand CallibrationCommand = new RoutedCommand();
        public static RoutedCommand NewMultiFileProjectCommand = new RoutedCommand();
        public static RoutedCommand ManageMultFileProjectCommand = new RoutedCommand();
        public static RoutedCommand ExportAllDenovoCommand = new RoutedCommand();
        public static RoutedCommand DigestProteinCommand = new RoutedCommand();
        public static RoutedCommand FragmentPeptideCommand = new RoutedCommand();
        public static RoutedCommand MascotSearchAllTagsCommand = new RoutedCommand();
        public static RoutedCommand SearchCurrentTagCommand = new RoutedCommand();
        public static RoutedCommand PeaklistSearchAllTagsCommand = new RoutedCommand();
        public static RoutedCommand DenovoAllPeaklistsCommand = new RoutedCommand();
        public static RoutedCommand DenovoTICRangeCommand = new RoutedCommand();
        public static RoutedCommand DenovoCurrentPeaklistCommand = new RoutedCommand();
        public static RoutedCommand DenovoAllUnassignedCommand = new RoutedCommand();
        public static RoutedCommand DeleteAllDenovoCommand = new RoutedCommand();
        public static RoutedCommand DisplayAnalysisInfoCommand = new RoutedCommand();
        public static RoutedCommand CopyQuantitationTableCommand = new RoutedCommand();
        public static RoutedCommand CalculateXICCommand = new RoutedCommand();
        public static RoutedCommand QuantitateCommand = new RoutedCommand();
        public static RoutedCommand DeleteQuantitationResultsCommand = new RoutedCommand();
        public static RoutedCommand QuantitateAllCommand = new RoutedCommand();
        public static RoutedCommand ExportAbbreviatedXMLCommand = new RoutedCommand();
        public static RoutedCommand ExportCompleteXMLCommand = new RoutedCommand();
        public static RoutedCommand EnterLicenceDataCommand = new RoutedCommand();
        public static RoutedCommand EnterSerialNumberCommand = new RoutedCommand();
        public static RoutedCommand CheckForUpdatesCommand = new RoutedCommand();
        public static RoutedCommand FormatOptionsCommand = new RoutedCommand();
        public static RoutedCommand ExportStatisticsReportCommand = new RoutedCommand();
        public static RoutedCommand RunReportCommand = new RoutedCommand();
        public static RoutedCommand ReportingOptionsCommand = new RoutedCommand();

        #endregion

        /// <summary>
        /// These are ordinary static fields, not constants or readonly, each holding a copy of one
        /// FactorTypes value so it can be referenced as a static member.
        /// </summary>
        public static FactorTypes FtUp = FactorTypes.ftUp;
        public static FactorTypes FtLargeUp = FactorTypes.ftLargeUp;
        public static FactorTypes FtDown = FactorTypes.ftDown;
        public static FactorTypes FtLargeDown = FactorTypes.ftLargeDown;

        /// <summary>
        /// These are static copies of the peak-list tree sort orders, exposed the same way as the
        /// factor values above.
        /// </summary>
        public static PurifierPeakListTree.PeakListTreeSortOrder_e SortScanID = PurifierPeakListTree.PeakListTreeSortOrder_e.ScanID;
        public static PurifierPeakListTree.PeakListTreeSortOrder_e SortMZ = PurifierPeakListTree.PeakListTreeSortOrder_e.Precursor_MZ;
        public static PurifierPeakListTree.PeakListTreeSortOrder_e SortMr = PurifierPeakListTree.PeakListTreeSortOrder_e.Precursor_Mr;

        /// <summary>
        /// Raises the arrange event in RESIZE mode with this window as the sender, so the MDI views
        /// are laid out again.
        /// </summary>
        void SetLayout()
        {
            RaiseArrangeMDIWindowsEvent(PurifierMDIView_e.RESIZE, this, false);
        }

        /// <summary>
        /// ActiveProjectManager is dereferenced without a null check, so a project must already be
        /// active when this is called.
        /// </summary>
        void UpdateLoadedSearch()
        {
            SelectedSearch = ActiveProjectManager.LoadedSearch;
        }

        /// <summary>
        /// Appends "*" while the document has unsaved changes, giving for example "&lt;app name&gt;
        /// - MyProject*". Otherwise the title is the project title.
        /// </summary>
        void UpdateTitleToIndicateOutstandingChanges()
        {
            // ActiveProjectDocument must be non-null. Unlike RefreshTitle, this uses
            // ActiveProjectManager.Title rather than GetWindowTitle() and does not check IsLoaded.
            if (ActiveProjectDocument.IsChanged)
            {
                Title = Purifier.IDH_MASCOT_DISTILLER + " - " + ActiveProjectManager.Title + "*";
            }
            else
            {
                Title = Purifier.IDH_MASCOT_DISTILLER + " - " + ActiveProjectManager.Title;
            }
        }

        /// <summary>
        /// A document qualifies only if it has a manager, is neither closed nor closing, and is not
        /// the active document. For example, the active document returns false even while fully
        /// open, and a second open document with a manager returns true.
        /// </summary>
        private bool ShouldUpdateExplorerTree(GUIProjectDocument d)
        {
            return d.ProjectManager != null && !d.IsClosed && !d.IsClosing && d != ActiveProjectDocument;
        }

        /// <summary>
        /// Falls back to defaultTitle_ when there is no manager or it has not finished loading.
        /// Otherwise the title comes from GetWindowTitle().
        /// </summary>
        void RefreshTitle()
        {
            if (ActiveProjectManager == null || !ActiveProjectManager.IsLoaded)
            {
                Title = defaultTitle_;
            }
            else
            {
                Title = Purifier.IDH_MASCOT_DISTILLER + " - " + ActiveProjectManager.GetWindowTitle();
            }
        }

        // Called by OpenExistingProject (PurifierMainWindow.NewProjectAndProcessingMenu.cs) on the UI thread.
        private async void addExistingProject(string filename)
        {
            // Because the method is async void, these using blocks end only when the whole method
            // finishes, after every await, not when control first returns to the caller. Callers
            // cannot await completion, so failures are handled by the catch below.
            using (new ApplicationBusyLock())
            {
                // clh.Token goes to every open call and is checked again before the server login
                // and the login prompt.
                using (var clh = new ServerLoginCancellationHelper())
                {
                    // The finally at the end re-enables the window on every exit, including the
                    // early returns after cancellation, refusal or a failed open, and after an
                    // exception.
                    this.SetIsEnabled(false);
                    try
                    {
                        // The parent folder is recorded before the open is attempted, so it is
                        // kept even if opening fails.
                        Settings.LastSelectedRovProjectPath = Directory.GetParent(filename).FullName;

                        // wt is built from the ERR_OPENING_FILE message for this file; its Cursor
                        // is later handed to the login prompt and paused around the config-source
                        // dialog. Both helpers are disposed when this block exits, whatever path
                        // leaves it.
                        using (var wt = new WaitAndTaskTimer(ErrorCodes_e.ERR_OPENING_FILE.GetErrorString(filename), this.LoggingMonitor, ErrorCodes_e.ERR_OPENING_FILE))
                        using (var wl = new WFHLongWaitHelper(ScanViewManager, ExplorerTreesManager))
                        {

                            // The screenshot swap happens whenever IsMDRONTA is false or null,
                            // matching the synchronous branch below.
                            if (PurifierApiEnvironment.IsMDRONTA != true)
                            {
                                ExplorerTreesManager.ReplaceTreesWithScreenshots();
                            }

                            IProjectManager manager = null;

                            // IsMDRONTA is compared with true, so null behaves like false. That
                            // means the synchronous open, with the explorer trees swapped for
                            // screenshots above.
                            if (PurifierApiEnvironment.IsMDRONTA == true)
                            {
                                // A single-step progress wrapper is titled with the open-project
                                // task name and the file name without its folder.
                                using (var loadingProgress = new PurifierAggregatingProgressWrapper(1, string.Format(quasanix.purifier_api.tasks.TaskNames.TASK_OPEN_EXISTING_PROJECT.ToResourceMessage(new string[] { Path.GetFileName(filename) }))))
                                {
                                    // The open reports no step count, so progress is shown as
                                    // indeterminate.
                                    loadingProgress.UpdateProgressIndeterminate("", ProgressStatus.Started);
                                    manager = await IProjectManagerFactory.OpenProjectFileAsync(IProjectManagerFactory.CreateProjectFileDefinition(filename), XmlSchemaPath, true, clh.Token);
                                    // Cancellation is checked only after the open completes. If
                                    // the user cancelled through the progress display, the opened
                                    // manager is disposed and nothing else is loaded.
                                    if (loadingProgress.IsCancelRequested())
                                    {
                                        manager.Dispose();
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // This call runs on the UI thread and does not return until the
                                // file has been opened.
                                manager = IProjectManagerFactory.OpenProjectFile(IProjectManagerFactory.CreateProjectFileDefinition(filename), XmlSchemaPath, true, clh.Token, false);
                            }
                            // An invalid manager ends the load, except when the error is
                            // NO_WRITE_PERMISSION, which alone offers a read-only retry.
                            if (!manager.IsValid)
                            {
                                if (manager.getLastError() == (int)ErrorCodes_e.NO_WRITE_PERMISSION)
                                {
                                    // The read-write manager is disposed before the question is
                                    // asked, so a retry replaces it and a refusal leaves nothing
                                    // to clean up.
                                    manager.Dispose();

                                    // Only an explicit true retries. False or null, for example
                                    // when the dialog is closed, takes the else branch and returns
                                    // quietly.
                                    bool? res = GUIUtils.ShowQuestionDialog(Purifier.TXT_OPEN_READ_ONLY);
                                    if (res == true)
                                    {
                                        if (PurifierApiEnvironment.IsMDRONTA == true)
                                        {
                                            using (var loadingProgress = new PurifierAggregatingProgressWrapper(1, string.Format(quasanix.purifier_api.tasks.TaskNames.TASK_OPEN_EXISTING_PROJECT.ToResourceMessage(new string[] { Path.GetFileName(filename) }))))
                                            {
                                                loadingProgress.UpdateProgressIndeterminate("", ProgressStatus.Started);
                                                // The trailing true asks for a read-only open. The
                                                // first attempt omitted it (async) or passed false
                                                // (the synchronous open above).
                                                manager = await IProjectManagerFactory.OpenProjectFileAsync(IProjectManagerFactory.CreateProjectFileDefinition(filename), XmlSchemaPath, true, clh.Token, true);
                                                // As on the first attempt, a cancel noticed after
                                                // the await disposes the read-only manager and
                                                // stops.
                                                if (loadingProgress.IsCancelRequested())
                                                {
                                                    manager.Dispose();
                                                    return;
                                                }   
                                            }
                                        }
                                        else
                                        {
                                            manager = IProjectManagerFactory.OpenProjectFile(IProjectManagerFactory.CreateProjectFileDefinition(filename), XmlSchemaPath, true, clh.Token, true);
                                        }

                                        // A failed read-only retry is reported and disposed the
                                        // same way as any other failed open.
                                        if (!manager.IsValid)
                                        {
                                            ReportError(manager, false);
                                            manager.Dispose();
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    // Any other open error is reported with the manager and then
                                    // the manager is disposed.
                                    ReportError(manager, false);
                                    manager.Dispose();
                                    return;
                                }
                            }



                            if (manager.IsValid)
                            {
                                // A missing preferences file is logged and shown as a warning, but
                                // loading still continues.
                                if (DefaultPreferences == null)
                                {
                                    this.LogMessage("Preferences file is not available", Level_e.ERROR);
                                    this.DisplayWarningMessage("Preferences file is not available");
                                }

                                // All server handling below is skipped for projects with no
                                // MascotServer.
                                if (manager.MascotServer != null)
                                {
                                    // If a connection already exists, its last result is reused
                                    // instead of logging in again. If cancellation was requested,
                                    // the result stays Unknown, and the check below skips the prompt for
                                    // the same reason.
                                    var loginResult = ms_http_client.LoginResultCode.LoginResultUnknown;
                                    if (manager.MascotServer.Connection != null)
                                    {
                                        loginResult = manager.MascotServer.Connection.LastLoginResultCode;
                                    }
                                    else
                                    {
                                        if (!clh.Token.IsCancelRequested)
                                        {
                                            // The login runs on a worker thread so the UI thread
                                            // is not blocked. The lambda writes the captured
                                            // loginResult, and the await guarantees the write
                                            // happens before the check below reads it.
                                            await Task.Run(() => loginResult = manager.MascotServer.LoginToServer());
                                        }
                                    }
                                    // The prompt appears only when the result is not LoggedInOk
                                    // and no cancel is pending. For example, an existing
                                    // connection whose last result was a failure goes straight to
                                    // the prompt without a new login attempt. Errors on the
                                    // manager are cleared first, and the result code is passed to
                                    // the prompt as an int.
                                    if (loginResult != ms_http_client.LoginResultCode.LoggedInOk && !clh.Token.IsCancelRequested)
                                    {
                                        manager.clearAllErrors();
                                        LogOnToMascotServer(manager.MascotServer, wt.Cursor, true, true, (int)loginResult);
                                    }
                                    // This branch runs when no config files are set, or when their
                                    // source is anything other than MascotServer. A set source
                                    // other than None only earns an optional notice; an unset or
                                    // None source is rebuilt below.
                                    if (!manager.IsMascotConfigFilesSet || manager.MascotConfigFiles.ConfigFileSource != purifier_api.config.MascotConfigFiles.ConfigFileSources_e.MascotServer)
                                    {
                                        if (manager.IsMascotConfigFilesSet && manager.MascotConfigFiles.ConfigFileSource != purifier_api.config.MascotConfigFiles.ConfigFileSources_e.None)
                                        {
                                            string displayMessage = string.Empty;
                                            string whichFilesDontShowAgain = string.Empty;
                                            bool displayMessageBox = false;
                                            // Example: with source LocalCacheDirectory and
                                            // IsShowUseCachedConfigFilesAgain true, the notice
                                            // gives the server without its CGI part and the last
                                            // config error, under the key
                                            // "DontDisplayUseConfigFromCache".
                                            if (manager.MascotConfigFiles.ConfigFileSource == purifier_api.config.MascotConfigFiles.ConfigFileSources_e.LocalCacheDirectory)
                                            {
                                                if (Settings.IsShowUseCachedConfigFilesAgain)
                                                {
                                                    whichFilesDontShowAgain = "DontDisplayUseConfigFromCache";
                                                    displayMessage = string.Format(ErrorMessagesGUI.ERR_USE_LOCAL_CACHED_CONFIG, manager.MascotServer.ServerWithoutCGI(), manager.MascotConfigFiles.getLastErrorString());
                                                    displayMessageBox = true;
                                                }
                                            }
                                            else
                                            {
                                                // Every set source other than LocalCacheDirectory
                                                // and None reaches this branch. It is shown only
                                                // while IsShowUseFileConfigFilesAgain is true.
                                                if (Settings.IsShowUseFileConfigFilesAgain)
                                                {
                                                    whichFilesDontShowAgain = "DontDisplayUseConfigFromFile";
                                                    displayMessage = string.Format(ErrorMessagesGUI.ERR_WILL_USE_CACHED_CONFIG, manager.MascotServer.ServerWithoutCGI(), manager.MascotConfigFiles.getLastErrorString());
                                                    displayMessageBox = true;
                                                }
                                            }
                                            if (displayMessageBox)
                                            {
                                                // The notice is modal, owned by this window, and
                                                // offers only Ok, so it informs and cannot stop the
                                                // load.
                                                var dismiss = new DismissableDlg(whichFilesDontShowAgain, DismissableDlg.DismissableDlgMode_e.Ok) { Owner = this, Message = displayMessage };
                                                dismiss.DoShowDialog();
                                            }
                                        }
                                        else
                                        {
                                            if (manager.MascotServer.Connection == null)
                                            {
                                                // Connection is dereferenced just below, so this
                                                // branch relies on Login() leaving a connection in
                                                // place.
                                                manager.MascotServer.Login();
                                            }
                                            // A new MascotConfigFiles is built from the manager
                                            // whatever was there before. This happens before the
                                            // login check, so the source dialog works on the fresh
                                            // object.
                                            manager.MascotConfigFiles = new purifier_api.config.MascotConfigFiles(manager);
                                            if (manager.MascotServer.Connection.LastLoginResultCode != ms_http_client.LoginResultCode.LoggedInOk)
                                            {
                                                // The wait cursor is paused while the user chooses a
                                                // configuration source. UnpauseWait is in a finally,
                                                // so the cursor is restored even when the branch below
                                                // returns.
                                                wt.Cursor.PauseWait();
                                                try
                                                {
                                                    //ASK USER TO CONFIGURE CONFIG FILE SOURCE NOW OR CANCEL LOADING
                                                    if (manager.ShowConfigFilesSourceDlg(6) == false)
                                                    {
                                                        // Declining the source dialog abandons the load. The
                                                        // manager is disposed without an error report, and
                                                        // the window is re-enabled by the outer finally.
                                                        manager.Dispose();
                                                        return;
                                                    }
                                                }
                                                finally
                                                {
                                                    wt.Cursor.UnpauseWait();
                                                }
                                            }
                                        }
                                    }
                                }
                                // ContinueLoading makes the final decision. On false the manager's
                                // error is reported and the manager is disposed without becoming
                                // active.
                                if (manager.ContinueLoading())
                                {
                                    // This must come before the recent-file entry below, which reads the sample
                                    // through ActiveProjectManager and ActiveProjectDocument.
                                    ActiveProjectManager = manager;

                                    // The replicate warning applies only to quantitation projects
                                    // whose loaded search has a replicate quantitation method. The
                                    // project still opens afterwards.
                                    if (manager.ProjectType == QuantlibProject.PRJ_TYPE.QUANTITATION)
                                    {
                                        if (manager.LoadedSearch != null)
                                        {
                                            if (manager.LoadedSearch.QuantitationMethod != null)
                                            {
                                                if (manager.LoadedSearch.QuantitationMethod.IsReplicate())
                                                {
                                                    DisplayWarningMessage(ErrorMessagesGUI.WRN_REPLICATE_IDM_ONLY);
                                                }
                                            }
                                        }
                                    }
                                    // Sample number 1 is the fallback. The empty catch keeps it
                                    // when any step fails, for example when the project has no
                                    // sources and First() throws.
                                    int sample = 1;
                                    try
                                    {
                                        sample = ActiveProjectManager.GetProject(ActiveProjectDocument.ActiveProjectIndex).Sources.First().SampleNumber;
                                    }
                                    catch { }
                                    // The entry is recorded as a Rover file with an empty third
                                    // field and the sample found above.
                                    RecentFiles.Add(new RecentFile(filename, FileTypes.FileType_e.Rover, "", sample), true);
                                    // The processing options are read only to check them for a
                                    // lockspray warning, whose text comes back in s.
                                    IProcessingOptions p = ActiveProjectManager.GetProcessingOptions();

                                    string s;
                                    if (ActiveProjectManager.AnyLocksprayWarning(p, out s))
                                    {
                                        // This dialog is owned by the application main window
                                        // taken from the settings, not by this instance, and opens
                                        // centred on that owner.
                                        DismissableDlg d1 = new DismissableDlg("DontDisplayLocksprayWarning", DismissableDlg.DismissableDlgMode_e.Ok);
                                        d1.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                        d1.Owner = settings.PurifierGUISettings.PurifierApplication.ApplicationMainWindow;
                                        d1.Message = s;
                                        d1.DoShowDialog();
                                    }

                                }
                                else
                                {
                                    ReportError(manager, false);
                                    manager.Dispose();
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions are kept as PurifierApiInternalException when they already
                        // are one, or converted with ToPurifierException otherwise, and are then
                        // reported with the GUI as source.
                        PurifierApiInternalException pe = (e is PurifierApiInternalException) ? (e as PurifierApiInternalException) : e.ToPurifierException();
                        ReportException(pe, Source_e.GUI);
                    }
                    finally
                    {
                        this.SetIsEnabled(true);
                    }
                }
            }
        }
    }
}
