/*
 * Handles the main window's lifecycle and user-interface events. At startup it checks the scan
 * viewer version and the display scaling. It runs shutdown through either the window's Closing
 * event or the close-application command, clears the status bar as the mouse moves and sets up the
 * toolbars. It also reacts to project document property changes and to docking panel activation.
 * Both shutdown paths first call questionShutDownApplication, which can ask the user to save
 * changed projects and to confirm quitting while jobs are active. Once the user agrees, each path
 * marks the environment as shutting down, cancels progress tasks and queued work, closes all
 * projects and asks any progress dialog to close. Project property notifications are routed by
 * property name to explorer tree updates, title changes or an MDI arrange event, and some are
 * marshalled to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ScanViewAx;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    public partial class PurifierMainWindow : Window, IDisposable, IPurifierGUIApplication, System.ComponentModel.INotifyPropertyChanged, quasanix.purifier_api.Utils.IDynamicFields
    {
        /// <summary>
        /// Runs two checks in order. If the scan viewer version check fails, it shows the returned
        /// message and shuts the application down. Otherwise it reads the main window's device
        /// transform and warns when the display is scaled. It expects the main window to be
        /// presented already, because it reads the composition target of that window's presentation
        /// source.
        /// </summary>
        internal void RunFinalChecks()
        {
            string mascotMinimumVersionWarning = null;
            // The version check reports pass or fail as its return value and hands back the text
            // to show through the out parameter.
            if (!quasanix.purifier.gui.settings.PurifierGUISettings.CheckScanViewVersion(out mascotMinimumVersionWarning))
            {
                MessageBox.Show(mascotMinimumVersionWarning, resources.Purifier.TXT_MASCOT_DISTILLER);
                // Shutdown does not end this method, so the return stops the scaling check from
                // running on an application that is closing.
                Application.Current.Shutdown();
                return;
            }

            System.Windows.PresentationSource presentationSource = System.Windows.PresentationSource.FromVisual(Application.Current.MainWindow);
            System.Windows.Media.Matrix matrix = presentationSource.CompositionTarget.TransformToDevice;

            // M11 and M22 are the horizontal and vertical device scale factors. At 96 DPI both are
            // 1.0; at 144 DPI both are 1.5, which triggers the warning.
            double scaleX = matrix.M11;
            double scaleY = matrix.M22;
            if ((scaleX != 1.00d) || (scaleY != 1.00d))
            {
                // The registry read defaults to 0, so the dialog appears when the value is
                // missing. It is skipped only when the stored value is nonzero. The dialog is
                // given the same value name.
                if (0 == quasanix.purifier_api.settings.RegistryHelper.ReadInt("Settings", "DontDisplayScalingWarning", 0))
                {
                    Dialogs.DismissableDlg dismissableDlg = new Dialogs.DismissableDlg("DontDisplayScalingWarning", Dialogs.DismissableDlg.DismissableDlgMode_e.Ok)
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        Message = resources.ErrorMessagesGUI.WRN_SCALING_FROM_DOTNET,
                        Topmost = true
                    };

                    dismissableDlg.DoShowDialog();
                }

                // The warning is logged with both scale factors whether or not the dialog was
                // shown. For example, a 125% display logs 1.25 for each axis.
                string warningMessage = string.Format(resources.ErrorMessagesGUI.WRN_DOTNET_SCALING, scaleX, scaleY);
                quasanix.purifier_api.internalclasses.PurifierApiEnvironment.LoggingMonitor.LogMessage(warningMessage,
                            msparser.ms_loggingmonitor.Source_e.Purifier_GUI,
                            msparser.ms_loggingmonitor.Level_e.warning);
            }

        }

        /// <summary>
        /// Handles everything that normally would be done by WindowStateChanged
        /// </summary>
        private void purifierMainWindow_StateChanged(object sender, EventArgs e)
        {
            setWindowLocationAndSizeParameters(false);
        }

        /// <summary>
        /// Monitors hovered element to decide when to clear the text in the statusbar.
        /// </summary>
        private void purifierMainWindow_MouseMove(object sender, MouseEventArgs e)
        {
            // Mouse.DirectlyOver is the element directly under the pointer and may be null when
            // the pointer is over no element of this application.
            IInputElement inputElement = Mouse.DirectlyOver;

            // set it after we know which element is directly over right now
            this.mouseDirectlyOver = inputElement;

            // The text is cleared only after the pointer has left statusbarTextSource_, and only
            // when it is not already blank, so a blank status bar is not set again on every move.
            bool changeText = false;

            // exit if still over the source
            if (inputElement == statusbarTextSource_)
            {
                // don't change text
            }
            else
            {
                // change it to empty only if it is not already
                changeText = !string.IsNullOrWhiteSpace(this.StatusBarText);
            }

            if (changeText)
            {
                this.StatusBarText = string.Empty;
            }
        }

        /// <summary>
        /// If the user agrees to quit, the close goes ahead and the shutdown steps run in turn. An
        /// exception from any step is logged, and the steps after it are skipped. If the user
        /// declines, the close is cancelled.
        /// </summary>
        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            if (questionShutDownApplication())
            {
                e.Cancel = false;
                try
                {
                    ScanViewManager.HandleShutdown();
                    // The environment is flagged as shutting down before progress and queued work
                    // are cancelled and projects are closed.
                    quasanix.purifier_api.internalclasses.PurifierApiEnvironment.IsShuttingDown = true;
                    quasanix.purifier_api.progress.PurifierProgressPump.GetDefaultProgressPump().CancellationSource.Cancel();
                    quasanix.purifier_api.progress.PurifierProgressPump.GetDefaultProgressPump().CancelAllActiveProgressTasks();
                    quasanix.purifier_api.tasks.WorkerJobQueue.GetDefaultWorkerJobQueue().CancelAndClearQueue();
                    closeAllProjects();
                    if (null != this.ProgressDialog)
                    {
                        this.ProgressDialog.RequestClose();
                    }

                }
                catch (Exception ex)
                {
                    quasanix.purifier_api.internalclasses.PurifierApiEnvironment.LoggingMonitor.LogException(ex, msparser.ms_loggingmonitor.Source_e.Purifier_GUI, quasanix.purifier_api.internalclasses.PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
                finally
                {
                    // Runs in the finally block so the window state is saved even when a shutdown
                    // step throws.
                    quasanix.purifier.gui.settings.ShowWindowSettings.SaveWindowState(this);
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Marks the command as handled so it is processed only once. After the user confirms, it
        /// sets exitInProgress_, removes the log panel's logger, hides a visible log pane, cancels
        /// work, closes projects and shuts the application down.
        /// </summary>
        private void closeApplicationCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                if (questionShutDownApplication())
                {
                    ScanViewManager.HandleShutdown();

                    LoggingController.RemoveLogger(LoggingController.GetLogger(this.LogPanel.LoggerId), true);
                    // After this is set, any later call to questionShutDownApplication returns
                    // true without asking again. That includes the call from window_Closing.
                    exitInProgress_ = true;

                    if ((null != paneLog_) && logPanelBindingHelper_.IsLogPanelVisible)
                    {
                        paneLog_.Visibility = Visibility.Hidden;
                    }

                    quasanix.purifier_api.internalclasses.PurifierApiEnvironment.IsShuttingDown = true;
                    quasanix.purifier_api.tasks.WorkerJobQueue.GetDefaultWorkerJobQueue().CancelAndClearQueue();
                    closeAllProjects();
                    quasanix.purifier_api.progress.PurifierProgressPump.GetDefaultProgressPump().CancelAllActiveProgressTasks();
                    quasanix.purifier_api.progress.PurifierProgressPump.GetDefaultProgressPump().CancellationSource.Cancel();
                    if (null != this.ProgressDialog)
                    {
                        this.ProgressDialog.RequestClose();
                    }

                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Closes every open project document, then empties the document and project manager
        /// collections and clears the active document. It does nothing when the collection is null
        /// or empty.
        /// </summary>
        private void closeAllProjects()
        {
            if (null != ProjectDocuments && ProjectDocuments.Count > 0)
            {
                // close all projects
                foreach (quasanix.purifier.gui.Lib.GUIProjectDocument proj in ProjectDocuments)
                {
                    proj.Close();
                }

                // The collections are cleared after the loop rather than inside it, because
                // removing items during a foreach over the same collection would throw.
                ProjectDocuments.Clear();
                aProjectManagers_.Clear();
                ActiveProjectDocument = null;
            }
        }

        /// <summary>
        /// Returns true when the application may exit. Questions are asked only when there is an
        /// active project manager. An open progress dialog takes priority. Otherwise each changed
        /// document is offered a save, and then the user is asked to confirm if queued jobs are
        /// still active.
        /// </summary>
        private bool questionShutDownApplication()
        {
            if (exitInProgress_)
            {
                return true;
            }

            if (null != ActiveProjectManager)
            {
                // If original dialog still open, just switch it off
                if ((null != ProgressDialog) && !ProgressDialog.isCloseRequested)
                {
                    bool? returnValue;

                    // If the progress dialog is open and no close has been requested, the result
                    // of its cancel action alone decides, and a null result counts as false.
                    returnValue = ProgressDialog.CallCancelClick();
                    if (returnValue ?? false)
                    {
                        return true;
                    }
                    else return false;
                }

                string question;

                foreach (quasanix.purifier.gui.Lib.GUIProjectDocument projDoc in ProjectDocuments)
                {
                    if (projDoc.IsChanged)
                    {
                        if (projDoc.ProjectManager.IsExistingProjectFile)
                        {
                            // Documents already saved to a file are named by their file name; new
                            // documents are named by their default project file.
                            question = string.Format(resources.Purifier.IDS_SAVE_CHANGES_TO, projDoc.ProjectManager.Filename);
                        }
                        else
                        {
                            question = string.Format(resources.Purifier.IDS_SAVE_CHANGES_TO, projDoc.GetDefaultProjectFile());
                        }
                        MessageBoxResult result = quasanix.purifier.gui.Utilities.GUIUtils.DisplayYesNoCancelMessage(question, true);

                        // In viewer mode the answer is not acted on, and no further documents are
                        // asked about.
                        if (quasanix.purifier_api.internalclasses.PurifierApiEnvironment.IsViewerMode)
                        {
                            break;
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            if (projDoc.ProjectManager.IsExistingProjectFile)
                            {
                                projDoc.DoSave();
                            }
                            else
                            {
                                // A new document needs Save As. Any dialog result other than OK,
                                // such as Cancel, stops the shutdown.
                                if (projDoc.DoSaveAs() != System.Windows.Forms.DialogResult.OK)
                                {
                                    return false;
                                }
                            }
                        }
                        else if (result != MessageBoxResult.No)
                        {
                            return false;
                        }
                    }
                }


                bool shouldShowWarning = false;
                string jobWarning = string.Empty;

                quasanix.purifier_api.tasks.WorkerJobQueue queue = quasanix.purifier_api.tasks.WorkerJobQueue.GetDefaultWorkerJobQueue();
                // Active job titles are joined with line breaks, so three jobs give three lines.
                // If the queue reports active jobs but returns no titles, no warning is shown.
                if (queue.HasActiveJobs)
                {
                    System.Text.StringBuilder queueJobs = new System.Text.StringBuilder();
                    List<string> activeJobs = queue.GetActiveJobTitles();
                    if (activeJobs.Count > 0)
                    {
                        foreach (string jobTitle in activeJobs)
                        {
                            if (queueJobs.Length > 0)
                            {
                                queueJobs.AppendLine();
                            }

                            // Each title is passed through ToResourceMessage before it is
                            // appended.
                            queueJobs.Append(jobTitle.ToResourceMessage());
                        }

                        jobWarning = string.Format(resources.Purifier.IDS_JOBS_ACTIVE_REALLY_QUIT, queueJobs.ToString());
                        shouldShowWarning = true;
                    }
                }

                if (shouldShowWarning)
                {
                    // Only Yes lets the shutdown continue; No or dismissing the box returns false.
                    if (MessageBox.Show(jobWarning, this.Title, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Lets the close-application command run at any time, unless another handler has already
        /// handled the query.
        /// </summary>
        void commandBinding_CloseApplication(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Sets the toolbars to override their default style, sets the peak view and quantitation
        /// toolbar captions and turns off menu bar customization. It then attaches the same help
        /// page to each toolbar and standard toolbar button.
        /// </summary>
        private void setupToolbars()
        {
            dxStandardToolBar_.OverridesDefaultStyle = true;
            dxScanToolBar_.OverridesDefaultStyle = true;
            dxPeakviewToolbar_.OverridesDefaultStyle = true;
            dxPeakviewToolbar_.Caption = MenuHelper.PeakviewToolbarHeader;
            dxQuantToolbar_.OverridesDefaultStyle = true;
            dxQuantToolbar_.Caption = resources.Purifier.IDH_QUANTITATION;

            menubarContainer_.Manager.AllowCustomization = false;

            quasanix.purifier.gui.Help.HelpProvider.SetHelpString(dxStandardToolBar_, "Documents/Reference/Toolbars.htm");
            quasanix.purifier.gui.Help.HelpProvider.SetHelpString(dxScanToolBar_, "Documents/Reference/Toolbars.htm");
            quasanix.purifier.gui.Help.HelpProvider.SetHelpString(dxPeakviewToolbar_, "Documents/Reference/Toolbars.htm");
            quasanix.purifier.gui.Help.HelpProvider.SetHelpString(tbCloseProject_, "Documents/Reference/Toolbars.htm");
            quasanix.purifier.gui.Help.HelpProvider.SetHelpString(tbCopy_, "Documents/Reference/Toolbars.htm");
            quasanix.purifier.gui.Help.HelpProvider.SetHelpString(tbCut_, "Documents/Reference/Toolbars.htm");
            quasanix.purifier.gui.Help.HelpProvider.SetHelpString(tbNewProject_, "Documents/Reference/Toolbars.htm");
            quasanix.purifier.gui.Help.HelpProvider.SetHelpString(tbOpenProject_, "Documents/Reference/Toolbars.htm");
            quasanix.purifier.gui.Help.HelpProvider.SetHelpString(tbPaste_, "Documents/Reference/Toolbars.htm");
            quasanix.purifier.gui.Help.HelpProvider.SetHelpString(tbPreferences_, "Documents/Reference/Toolbars.htm");
            quasanix.purifier.gui.Help.HelpProvider.SetHelpString(tbPrint_, "Documents/Reference/Toolbars.htm");
            quasanix.purifier.gui.Help.HelpProvider.SetHelpString(tbSaveProject_, "Documents/Reference/Toolbars.htm");
        }

        /// <summary>
        /// Can be set to true to stop a possible infinite loop that can occur when event is fired due to setting the ActiveDocument in response to the previous event
        /// </summary>
        internal bool SuppressArrangeMDIWindowsEvent
        {
            get;
            set;
        }

        /// <summary>
        /// Fire this event from controlling classes such as ProjectDocument to cause the MainWindow to rearrange the windows based on the setting in the controlling class
        /// </summary>
        /// <param name="viewType"> Type of window layout to arrange</param>
        /// <param name="source"> Instance of the class raising the event</param>
        /// <param name="changeZOrder"> If true this indicates that the mode change should change the Z order on windows that do not currently have the Z order matching the arrange mode</param>
        public void RaiseArrangeMDIWindowsEvent(quasanix.purifier.gui.Events.PurifierMDIView_e viewType, object source, bool changeZOrder)
        {
            // The event is raised only when it has subscribers and SuppressArrangeMDIWindowsEvent
            // is false. While the flag is set, calls are dropped, not queued.
            if (MDIViewChanged != null && !SuppressArrangeMDIWindowsEvent)
            {
                MDIViewChanged(this, new quasanix.purifier.gui.Events.ArrangeMDIWindowsEventArgs(viewType, source, changeZOrder));
            }
        }

        /// <summary>
        /// Handles property change notifications only from GUIProjectDocument senders and picks the
        /// action by property name. PeakLists and Searches are ignored when raised off the UI
        /// thread. AutoArrange, Title, Projects, LoadedSearch and IsChanged are passed to the UI
        /// thread. Tags, Denovo and Quantitation do nothing.
        /// </summary>
        private void projectDocument__PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            if (sender is quasanix.purifier.gui.Lib.GUIProjectDocument)
            {
                quasanix.purifier.gui.Lib.GUIProjectDocument documentSender = sender as quasanix.purifier.gui.Lib.GUIProjectDocument;

                #region Project Manager Notifications

                if (e.PropertyName == "PeakLists")
                {
                    if (!quasanix.purifier.gui.Utilities.GUIUtils.IsUIThread)
                    {
                        // A notification from a worker thread returns here, so the trees keep
                        // their old content until a later notification arrives on the UI thread.
                        return;
                    }

                    quasanix.purifier_api.IProjectManager projMgr = documentSender.ProjectManager;

                    // update all top level nodes
                    for (int i = 0; i < projMgr.GetNumberOfProjects(); i++)
                    {
                        // start at 1 because the dummy top folder is "Project 0"
                        ExplorerTreesManager.PeakListsTree.UpdateProjectPeakLists(projMgr, i + 1);
                        // Tree numbering starts at 1, so with two projects the peak list tree is
                        // updated for projects 1 and 2.
                        ExplorerTreesManager.SearchResultsTree.UpdateProjectSearches(projMgr);
                    }

                    // A selected search that has been marked for deletion is deselected, so the
                    // window does not keep a removed search selected.
                    if (null != SelectedSearch && SelectedSearch.IsDelete)
                    {
                        SelectedSearch = null;
                    }

                    // remove any protein nodes
                    if (!projMgr.HasPeakLists)
                    {
                        // When the project no longer has any peak lists, this document's nodes are
                        // removed from the proteins tree.
                        ExplorerTreesManager.ProteinsTree.deleteProjectDocumentNodes(documentSender);
                    }
                }
                else if (e.PropertyName == "Searches")
                {
                    if (!quasanix.purifier.gui.Utilities.GUIUtils.IsUIThread)
                    {
                        return;
                    }

                    quasanix.purifier_api.IProjectManager projMgr = documentSender.ProjectManager;

                    ExplorerTreesManager.SearchResultsTree.UpdateProjectSearches(projMgr);

                    if (null != SelectedSearch && SelectedSearch.IsDelete)
                    {
                        SelectedSearch = null;
                    }
                }
                else if (e.PropertyName == "Tags")
                {
                    // intentional empty block
                }
                else if (e.PropertyName == "Denovo")
                {
                    // intentional empty block
                }
                else if (e.PropertyName == "Quantitation")
                {
                    // intentional empty block
                }
                else if (e.PropertyName == "AutoArrange")
                {
                    if (!quasanix.purifier.gui.Utilities.GUIUtils.IsUIThread)
                    {
                        // can not leave on separate thread as other operations are dependent on the 'Arrange' completing
                        // but don't want to do it if it is done by another process
                        InvokeOnUIThread(delegate { RaiseArrangeMDIWindowsEvent(quasanix.purifier.gui.Events.PurifierMDIView_e.RESIZE, this, false); });
                        return;
                    }
                    // On the UI thread the resize arrange is raised directly, with this window as
                    // the source.
                    RaiseArrangeMDIWindowsEvent(quasanix.purifier.gui.Events.PurifierMDIView_e.RESIZE, this, false);
                }
                else if (e.PropertyName == "Title")
                {
                    if (null != ActiveProjectManager)
                    {
                        if (quasanix.purifier.gui.Utilities.GUIUtils.IsUIThread)
                        {
                            // The title takes the form "<application title> - <project title>". It
                            // is built from the active project manager, not from the document that
                            // raised the notification.
                            this.Title = resources.Purifier.IDH_MASCOT_DISTILLER + " - " + ActiveProjectManager.Title;
                        }
                        else
                        {
                            InvokeOnUIThread(delegate { this.Title = resources.Purifier.IDH_MASCOT_DISTILLER + " - " + ActiveProjectManager.Title; });
                        }
                    }
                }
                else if (e.PropertyName == "Projects")
                {
                    // Project node updates are always sent through InvokeOnUIThread for the
                    // document that raised the change.
                    InvokeOnUIThread(delegate { ExplorerTreesManager.UpdateProjectDocumentNodes(documentSender); });
                }
                else if (e.PropertyName == "LoadedSearch")
                {
                    // The selected search is taken from the active project manager's loaded
                    // search, not from the sender.
                    InvokeOnUIThread(delegate { SelectedSearch = ActiveProjectManager.LoadedSearch; });
                }
                else if (e.PropertyName == "IsChanged")
                {
                    InvokeOnUIThread(delegate
                            {
                                // An asterisk is added to the title while the active document has
                                // unsaved changes; for example, "<application title> - <project
                                // title>*".
                                if (ActiveProjectDocument.IsChanged)
                                {
                                    this.Title = resources.Purifier.IDH_MASCOT_DISTILLER + " - " + ActiveProjectManager.Title + "*";
                                }
                                else
                                {
                                    this.Title = resources.Purifier.IDH_MASCOT_DISTILLER + " - " + ActiveProjectManager.Title;
                                }
                            }
                        );
                }

                #endregion
            }
        }

        /// <summary>
        /// Updates ActiveMDIItem only for notifications from the dock layout manager itself or from
        /// the proxy notifier. Notifications from other senders are ignored.
        /// </summary>
        private void dockLayoutManager__ActiveMDIPanelChanged(object sender, EventArgs e)
        {
            // 'active document' notification is fired for proxied MDI panels
            if ((sender == this.dockLayoutManager_) || (sender == this.activeMDIPanelChangedNotifier_))
            {
                this.ActiveMDIItem = this.dockLayoutManager_.ActiveMDIItem;
            }
        }

        /// <summary>
        /// Maps the newly active layout panel to its explorer tree. Items without a caption, items
        /// that are not LayoutPanels and panels not listed here leave ActiveTree unchanged.
        /// </summary>
        private void dockLayoutManager_ActiveDockItemChanged(object sender, EventArgs args)
        {
            // 'active document' notification is fired for proxied MDI panels
            if ((sender == this.dockLayoutManager_) || (sender == this.activeTreePanelChangedNotifier_))
            {
                if ((this.dockLayoutManager_.ActiveDockItem != null) && (this.dockLayoutManager_.ActiveDockItem.Caption != null))
                {
                    if (this.dockLayoutManager_.ActiveDockItem is DevExpress.Xpf.Docking.LayoutPanel)
                    {
                        DevExpress.Xpf.Docking.LayoutPanel panel = (this.dockLayoutManager_.ActiveDockItem as DevExpress.Xpf.Docking.LayoutPanel);

                        if (panel == this.paneAcquisition_)
                        {
                            this.ActiveTree = ExplorerTreesManager.SourceTree;
                        }
                        else if (panel == this.panePeakLists_)
                        {
                            this.ActiveTree = ExplorerTreesManager.PeakListsTree;
                        }
                        else if (panel == this.panePrecursors_)
                        {
                            this.ActiveTree = ExplorerTreesManager.PrecursorsTree;
                        }
                        else if (panel == this.paneSearchResults_)
                        {
                            this.ActiveTree = ExplorerTreesManager.SearchResultsTree;
                        }
                        else if (panel == this.PaneProteins)
                        {
                            this.ActiveTree = ExplorerTreesManager.ProteinsTree;
                        }
                        else if (panel == this.PaneCalculator)
                        {
                            this.ActiveTree = ExplorerTreesManager.CalculatorTree;
                        }
                    }
                }
            }
        }

    }
}
