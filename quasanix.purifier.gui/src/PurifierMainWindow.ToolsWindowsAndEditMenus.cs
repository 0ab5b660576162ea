using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using DevExpress.Data;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;

using FileDlgExtenders;

using Microsoft.DwayneNeed.Interop;

using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Menus;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Trees.Manager;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;

using mdroapi;

using PurifierApiExtensionMethods;

using Size = System.Windows.Size;

namespace quasanix.purifier.gui
{
    public partial class PurifierMainWindow: IPurifierGUIApplication
    {
        #region Private methods

        #region Private methods - Commands

        #region Private methods - Tree Buffer Command

        #region Private methods - Preferences Command

        internal void PreferencesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Handled is set first so no other binding for the same routed command runs the dialog
            // a second time.
            if (!e.Handled)
            {
                e.Handled = true;
                try
                {
                    using (WaitCursor waitCursor = new WaitCursor())
                    {
                        PreferencesDlg preferences = new PreferencesDlg(ActiveProjectDocument) { Owner = this };

                        // Paused before the modal dialog so the user gets a normal cursor while it
                        // is open; the wait cursor is still disposed when the using block ends.
                        waitCursor.PauseWait();

                        bool? returnValue = preferences.BusyShowDialog();

                        // Did the user click OK?
                        if (returnValue.HasValue && returnValue.Value)
                        {
                            // Did the user choose to save the changes?
                            if (preferences.ReturnAction == PreferencesDlg.SelectedAction.OK && ActiveProjectDocument != null)
                            {
                                // Only reached for OK with an open project; the preferences
                                // replace the project's settings, not the application defaults.
                                // Without a project, OK falls through to the branch below and
                                // updates the defaults instead.
                                ActiveProjectManager.DistillerData = preferences.Preferences;

                                // Did the user choose to save the mascot servers?
                                if (preferences.IsUpdateMascotServers)
                                {
                                    // Compared before the server list is replaced, because after
                                    // the Clear and re-add below the old default URL is gone and
                                    // the change could no longer be detected.
                                    bool needToDeleteSearches = !ActiveProjectManager.MascotServer.URL.Equals(preferences.UpdatedMascotServers.GetDefaultServer().URL);

                                    // Save selected Mascot Server(s) for this project only.
                                    ActiveProjectManager.DistillerData.MascotServers.Clear();
                                    foreach (MascotServer server in preferences.UpdatedMascotServers)
                                    {
                                        // Servers are re-added in the order the dialog returns
                                        // them; the default is set afterwards, so it must be one
                                        // of the servers just added.
                                        ActiveProjectManager.DistillerData.AddMascotServer(server, false);
                                    }

                                    // Runs after all servers are added so the default refers to an
                                    // entry already in the project's list.
                                    ActiveProjectManager.DistillerData.MascotServers.SetDefaultServer(preferences.UpdatedMascotServers.GetDefaultServer());

                                    // If the active Mascot Server has changed, we need to delete any current searches.
                                    if (needToDeleteSearches)
                                    {
                                        // Search parameters are now invalid.  Delete them.
                                        ActiveProjectDocument.DeleteSearches(false);
                                    }
                                }
                            }
                            else if (preferences.ReturnAction == PreferencesDlg.SelectedAction.OK
                                     || preferences.ReturnAction == PreferencesDlg.SelectedAction.SAVE_AS
                                     || preferences.ReturnAction == PreferencesDlg.SelectedAction.SAVE_AS_DEFAULTS)
                            {
                                // Update the default preference settings.
                                DefaultPreferences = preferences.Preferences;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // The failure is both shown to the user and written to the log; stack traces
                    // are logged only when the environment enables them.
                    ReportException(exception, ms_loggingmonitor.Source_e.MODULE_GUI);
                    LoggingMonitor.LogException(exception, ms_loggingmonitor.Source_e.MODULE_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
            }
        }

        /// <summary>
        /// Ensures that the Preferences menu command is enabled and
        /// visible.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="object"/> that raised this event.</param>
        /// <param name="eventArgs">
        /// A <see cref="CanExecuteRoutedEventArgs"/> object
        /// containing event data.</param>
        internal void CommandBinding_CanExecutePreferences(object sender,
                                                      CanExecuteRoutedEventArgs eventArgs)
        {
            // All commands must check the Valid state of the application.
            if (!IsValid)
            {
                // Mark this event as handled.
                eventArgs.Handled = true;
                // Disallow executing this command.
                eventArgs.CanExecute = false;
                // Returning here ignores whether another handler already set Handled, so an
                // invalid application always disables the command.
                return;
            }

            // Only process the event if nothing has marked it as handled.
            if (!eventArgs.Handled)
            {
                // Show that we have handled this event.
                eventArgs.Handled = true;
                // Make the menu item visible and enabled.
                eventArgs.CanExecute = true;
            }

        }

        #endregion Private methods - Preferences Command

        #region DatasetInfo Command

        internal void DatasetInfoCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                DataSourceInfoDlg dlg = new DataSourceInfoDlg(ActiveProjectDocument) { Owner = this };

                dlg.BusyShowDialog();
            }
        }

        /// <summary>
        /// Ensures that the Dataset Information menu command is enabled and
        /// visible.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="object"/> that raised this event.</param>
        /// <param name="eventArgs">
        /// A <see cref="CanExecuteRoutedEventArgs"/> object
        /// containing event data.</param>
        internal void CommandBinding_CanExecuteDatasetInfo(object sender,
                                          CanExecuteRoutedEventArgs eventArgs)
        {
            // All commands must check the Valid state of the application.
            if (!IsValid)
            {
                // Mark this event as handled.
                eventArgs.Handled = true;
                // Disallow executing this command.
                eventArgs.CanExecute = false;
                return;
            }

            // Only process the event if nothing has marked it as handled.
            if (!eventArgs.Handled)
            {
                try
                {
                    // Show that we have handled this event.
                    eventArgs.Handled = true;

                    // A project that exists but is already closed also disables the command; the
                    // try guards against property access while the project is still being set up.
                    eventArgs.CanExecute = ActiveProjectDocument != null && !ActiveProjectDocument.IsClosed;

                }
                catch
                {
                    // Ignore; we could be handling events before the project
                    // is completely initialized.
                }
            }
        }

        #endregion DatasetInfo Command

        #endregion Private methods - Tree Buffer Command

        #region ClearLogWindow Command

        private void ClearLogWindowCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                LogPanel.UserClearLog();
            }
        }

        /// <summary>
        /// Ensures that the ClearLogWindow menu command is enabled and
        /// visible.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="object"/> that raised this event.</param>
        /// <param name="eventArgs">
        /// A <see cref="CanExecuteRoutedEventArgs"/> object
        /// containing event data.</param>
        internal void CommandBinding_CanExecuteClearLogWindow(object sender,
                                          CanExecuteRoutedEventArgs eventArgs)
        {
            // Only process the event if nothing has marked it as handled.
            if (!eventArgs.Handled)
            {
                // Unlike most commands here, IsValid is not checked, so the log can be cleared
                // whenever the window itself is enabled.
                eventArgs.CanExecute = IsEnabled;
                eventArgs.Handled = true;
            }
        }

        #endregion ClearLogWindow Command

        #region OpenLogFile & DeleteLogFile Commands

        internal void OpenLogFileCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                LoggingController.OpenLogFile();
            }
        }

        /// <summary>
        /// Enable the OpenFileLog command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        internal void CommandBinding_CanExecuteOpenLogFile(object sender,
                                 CanExecuteRoutedEventArgs eventArgs)
        {
            // Only process the event if nothing has marked it as handled.
            if (!eventArgs.Handled)
            {
                // The log file path is checked on disk each time the command state is queried, so
                // the menu item disables itself as soon as the file is deleted.
                eventArgs.CanExecute = IsEnabled && Alphaleonis.Win32.Filesystem.File.Exists(LoggingController.LogFilePath);
                eventArgs.Handled = true;
            }
        }

        internal void DeleteLogFileCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                // Confirm deletion of log file.
                if (GUIUtils.DisplayOkCancelWarningMessage(Purifier.IDS_CONFIRM_DELETE_LOG, true) == MessageBoxResult.OK)
                {
                    try
                    {
                        // Any failure to delete is reported but not rethrown, so the command
                        // leaves the window usable.
                        LoggingController.LogFileLogger.DeleteLogFile();
                    }
                    catch (Exception ex)
                    {
                        ReportException(ex, ms_loggingmonitor.Source_e.MODULE_LOG);
                    }
                }
            }
        }

        /// <summary>
        /// Enable the DeleteLogFile command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        internal void CommandBinding_CanExecuteDeleteLogFile(object sender,
                                 CanExecuteRoutedEventArgs eventArgs)
        {
            // Only process the event if nothing has marked it as handled.
            if (!eventArgs.Handled)
            {
                eventArgs.Handled = true;
                eventArgs.CanExecute = IsEnabled && Alphaleonis.Win32.Filesystem.File.Exists(LoggingController.LogFilePath);
            }
        }

        internal void LoggingPreferencesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The cast yields null if the current preferences are not the extended type; the
            // dialog then receives null.
            LoggingPreferencesDlg dlg = new LoggingPreferencesDlg(LoggingPreferences as ExtendedLoggingPreferences) { Owner = this };

            bool? returnValue = dlg.BusyShowDialog();

            // Did the user click OK?
            if (returnValue.HasValue && returnValue.Value && !ReferenceEquals(dlg.Preferences, LoggingPreferences))
            {
                LoggingPreferences = dlg.Preferences;
            }
        }

        /// <summary>
        /// Ensures that the Logging Preferences menu command is enabled and
        /// visible.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="object"/> that raised this event.</param>
        /// <param name="eventArgs">
        /// A <see cref="CanExecuteRoutedEventArgs"/> object
        /// containing event data.</param>
        internal void CommandBinding_CanExecuteLoggingPreferences(object sender,
                                                      CanExecuteRoutedEventArgs eventArgs)
        {
            // All commands must check the Valid state of the application.
            if (!IsValid)
            {
                // Mark this event as handled.
                eventArgs.Handled = true;
                // Disallow executing this command.
                eventArgs.CanExecute = false;
                return;
            }

            // Only process the event if nothing has marked it as handled.
            if (!eventArgs.Handled)
            {
                // Show that we have handled this event.
                eventArgs.Handled = true;
                // Make the menu item visible and enabled.
                eventArgs.CanExecute = IsEnabled;
            }

        }

        #endregion OpenLogFile & DeleteLogFile Commands

        #region External Servers Command

        internal void ExternalServersCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                PurifierApiGUIHelper.HandleExternalServersDialog(this, false);
            }
        }

        /// <summary>
        /// Ensures that the External Servers menu command is enabled and
        /// visible.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="object"/> that raised this event.</param>
        /// <param name="eventArgs">
        /// A <see cref="CanExecuteRoutedEventArgs"/> object
        /// containing event data.</param>
        internal void CommandBinding_CanExecuteExternalServers(object sender,
                                                      CanExecuteRoutedEventArgs eventArgs)
        {
            // All commands must check the Valid state of the application.
            if (!IsValid)
            {
                // Mark this event as handled.
                eventArgs.Handled = true;
                // Disallow executing this command.
                eventArgs.CanExecute = false;
                return;
            }

            // Only process the event if nothing has marked it as handled.
            if (!eventArgs.Handled)
            {
                // Show that we have handled this event.
                eventArgs.Handled = true;
                // Make the menu item visible and enabled.
                eventArgs.CanExecute = IsEnabled;
            }
        }

        #endregion External Servers Command

        #endregion Private methods - Commands

        #region Private methods - Windows Menu

        private void setupWindowsMenu()
        {
            dxMenuWindows_.Content = MenuHelper.WindowsHeader;
            dxMenuCascade_.Content = MenuHelper.CascadeHeader;
            dxMenuTileHorizontally_.Content = MenuHelper.TileHorizontallyHeader;
            dxMenuTileVertically_.Content = MenuHelper.TileVerticallyHeader;
            dxMenuArrangeIcons_.Content = MenuHelper.ArrangeIconsHeader;
            dxMenuAutoArrange_.Content = MenuHelper.AutoArrangeHeader;

            // Two-way binding so checking the menu item writes back to the helper, and changes in
            // the helper update the check mark at once.
            dxMenuAutoArrange_.SetBinding(BarCheckItem.IsCheckedProperty,
                                         new Binding("IsAutoArrangeChecked")
                                         {
                                             Source = menuHelper_,
                                             Mode = BindingMode.TwoWay,
                                             UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                         });

            dxMenuAutoArrange_.SetBinding(IsEnabledProperty,
                                         new Binding("IsAutoArrangeEnabled") { Source = menuHelper_ });

            // Image index 6 in the scan image lists; magenta is the colour treated as transparent
            // in these bitmaps.
            dxMenuAutoArrange_.Glyph = Scan16NormalImages.GetWpfImage(6, Magenta).Source;
            dxMenuAutoArrange_.LargeGlyph = Scan24NormalImages.GetWpfImage(6, Magenta).Source;

        }

        internal void CascadeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Cascade is applied per item through the layout manager that owns the MDI group.
            foreach (BaseLayoutItem item in mdiGroup_.Items)
            {
                LayoutItemsHelper.GetDockLayoutManager(mdiGroup_).MDIController.Cascade(item);
            }
        }

        /// <summary>
        /// Ensures that the Cascade menu command is enabled and
        /// visible.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="object"/> that raised this event.</param>
        /// <param name="e">
        /// A <see cref="CanExecuteRoutedEventArgs"/> object
        /// containing event data.</param>
        internal void CommandBinding_CanExecuteCascade(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                try
                {
                    // Show that we have handled this event.
                    e.Handled = true;
                    e.CanExecute = mdiGroup_.EnableArrangementMenuItems();
                }
                catch
                {
                    // Ignore; we could be handling events before the project
                    // is completely initialized.
                }
            }
        }

        internal void TileHorizontallyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (BaseLayoutItem item in mdiGroup_.Items)
            {
                // Hidden or closed document panels are skipped so they take no space in the tiled
                // layout; non-document items are always tiled.
                if (!(item is DocumentPanel && (item as DocumentPanel).IsHiddenOrClosed()))
                {
                    LayoutItemsHelper.GetDockLayoutManager(mdiGroup_).MDIController.TileHorizontal(item);
                }
            }

            // Run after tiling so each visible document is resized once the new layout is in
            // place.
            fixMDIWindowSize();
        }

        /// <summary>
        /// Ensures that the TileHorizontally menu command is enabled and
        /// visible.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="object"/> that raised this event.</param>
        /// <param name="e">
        /// A <see cref="CanExecuteRoutedEventArgs"/> object
        /// containing event data.</param>
        internal void CommandBinding_CanExecuteTileHorizontally(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                try
                {
                    e.Handled = true;
                    e.CanExecute = mdiGroup_.EnableArrangementMenuItems();
                }
                catch
                {
                    // Ignore; we could be handling events before the project
                    // is completely initialized.
                }
            }
        }

        internal void TileVerticallyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (BaseLayoutItem item in mdiGroup_.Items)
            {
                if (!(item is DocumentPanel && (item as DocumentPanel).IsHiddenOrClosed()))
                {
                    LayoutItemsHelper.GetDockLayoutManager(mdiGroup_).MDIController.TileVertical(item);
                }
            }

            fixMDIWindowSize();
        }

        /// <summary>
        /// Ensures that the TileVertically menu command is enabled and
        /// visible.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="object"/> that raised this event.</param>
        /// <param name="e">
        /// A <see cref="CanExecuteRoutedEventArgs"/> object
        /// containing event data.</param>
        internal void CommandBinding_CanExecuteTileVertically(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                try
                {
                    e.Handled = true;
                    e.CanExecute = mdiGroup_.EnableArrangementMenuItems();
                }
                catch
                {
                    // Ignore; we could be handling events before the project
                    // is completely initialized.
                }
            }
        }

        /// <summary>
        /// Shrinks each visible document by 50 pixels and restores the original size later at
        /// background priority, forcing the content to re-layout. Example: 800x600 becomes 750x550,
        /// then returns to 800x600. Sizes are clamped to at least 1 so a small window never gets a
        /// zero or negative size.
        /// </summary>
        private void fixMDIWindowSize()
        {
            foreach (var window in mdiGroup_.Items)
            {
                if (!(window is DocumentPanel && (window as DocumentPanel).IsHiddenOrClosed()))
                {
                    if (window is DocumentPanel)
                    {
                        double height = (window as DocumentPanel).MDISize.Height;
                        double width = (window as DocumentPanel).MDISize.Width;

                        (window as DocumentPanel).MDISize = new Size(Math.Max(width - 50, 1),
                                                                     Math.Max(height - 50, 1));

                        // Background priority lets the shrunk size be laid out first; restoring it
                        // synchronously would leave no size change to lay out.
                        GetDispatcher().BeginInvoke(new Action(() =>
                        {
                            (window as DocumentPanel).MDISize = new Size(width, height);
                        }),
                        DispatcherPriority.Background);
                    }
                }
            }
        }

        internal void ArrangeIconsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                // Every document's state is recorded, not only minimized ones, because arranging
                // icons can change the state of the others.
                Dictionary<DocumentPanel, MDIState> documentRestoreState = new Dictionary<DocumentPanel, MDIState>();
                DocumentPanel lowestX = null;

                foreach (var docPanel in mdiGroup_.Items)
                {
                    if (docPanel is DocumentPanel)
                    {
                        DocumentPanel docPanelIter = docPanel as DocumentPanel;

                        // Store off the previous state so that we can restore it at the end.
                        documentRestoreState.Add(docPanelIter, docPanelIter.MDIState);

                        // Only consider minimized panels.
                        if (docPanelIter.MDIState == MDIState.Minimized)
                        {
                            // Keep track of the lowest X position of any window.
                            if (lowestX != null)
                            {
                                // Strictly less, so among panels at the same X the first one found
                                // in the group is kept.
                                if (docPanelIter.MDILocation.X < lowestX.MDILocation.X)
                                {
                                    lowestX = docPanelIter;
                                }
                            }
                            else
                            {
                                lowestX = docPanelIter;
                            }
                        }
                    }
                }

                // With no minimized panel nothing is arranged and no state is restored.
                if (lowestX != null)
                {
                    // Call ArrangeIcons with the window with the lowest X position.
                    LogMessage(lowestX.Caption.ToString(), ms_loggingmonitor.Level_e.DEBUG_1);

                    // ArrangeIcons is given the minimized panel furthest to the left as the anchor
                    // for the arrangement.
                    LayoutItemsHelper.GetDockLayoutManager(mdiGroup_).MDIController.ArrangeIcons(lowestX as BaseLayoutItem);

                    foreach (DocumentPanel doc in documentRestoreState.Keys)
                    {
                        // Restore document to previous state.
                        if (documentRestoreState[doc] != MDIState.Minimized)
                        {
                            doc.MDIState = documentRestoreState[doc];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ensures that the ArrangeIcons menu command is enabled and
        /// visible.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="object"/> that raised this event.</param>
        /// <param name="e">
        /// A <see cref="CanExecuteRoutedEventArgs"/> object
        /// containing event data.</param>
        internal void CommandBinding_CanExecuteArrangeIcons(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                try
                {
                    e.Handled = true;
                    // Starts disabled and is enabled only when arrangement is allowed and at least
                    // one document is minimized.
                    e.CanExecute = false;

                    if (mdiGroup_.EnableArrangementMenuItems())
                    {
                        foreach (BaseLayoutItem item in mdiGroup_.Items)
                        {
                            if (item is DocumentPanel
                                && (item as DocumentPanel).MDIState == MDIState.Minimized)
                            {
                                e.CanExecute = true;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    // Ignore; we could be handling events before the project
                    // is completely initialized.
                }
            }
        }

        #endregion Private methods - Windows Menu

        #region Private methods - Menu Handling

        private PeakListFormatOptions getPeakListFormatOptions()
        {
            PeakListFormatOptions options = new PeakListFormatOptions();

            // The options are built from the active project's settings, so an active project must
            // exist.
            options.SetupPeakListFormatOptions(ActiveProjectManager.DistillerData, true);

            return options;
        }

        #region Private methods - Edit Menu Handling

        private void setupEditMenu()
        {
            // The leading underscore marks the first letter as the access key in WPF menu text.
            dxEditMenu_.Content = "_" + Purifier.IDM_EDIT;
            dxCutMenu_.Content = MenuHelper.CutHeader;
            // Index 4, 5 and 6 of the standard image lists are the cut, copy and paste images
            // respectively; each has a 16 and a 24 pixel variant.
            dxCutMenu_.Glyph = Standard16Images.GetWpfImage(4, Color.FromKnownColor(KnownColor.Magenta)).Source;
            dxCutMenu_.LargeGlyph = Standard24Images.GetWpfImage(4, Color.FromKnownColor(KnownColor.Magenta)).Source;
            dxCopyMenu_.Content = MenuHelper.CopyHeader;
            dxCopyMenu_.Glyph = Standard16Images.GetWpfImage(5, Color.FromKnownColor(KnownColor.Magenta)).Source;
            dxCopyMenu_.LargeGlyph = Standard24Images.GetWpfImage(5, Color.FromKnownColor(KnownColor.Magenta)).Source;
            dxPasteMenu_.Content = MenuHelper.PasteHeader;
            dxPasteMenu_.Glyph = Standard16Images.GetWpfImage(6, Color.FromKnownColor(KnownColor.Magenta)).Source;
            dxPasteMenu_.LargeGlyph = Standard24Images.GetWpfImage(6, Color.FromKnownColor(KnownColor.Magenta)).Source;

            dxMenuCopyPeak_.Content = MenuHelper.CopyPeakHeader;
            dxMenuDeletePeak_.Content = MenuHelper.DeletePeakHeader;
            dxMenuNewPeak_.Content = MenuHelper.NewPeakHeader;

            // Enabled state of the peak items comes from the helper's properties, which it updates
            // from the peak table events subscribed at the end of this method.
            dxMenuDeletePeak_.SetBinding(IsEnabledProperty,
                                         new Binding("IsDeletePeakMenuItemEnabled") { Source = MenuHelper });

            dxMenuCopyPeak_.SetBinding(IsEnabledProperty,
                                         new Binding("IsCopyPeakMenuItemEnabled") { Source = MenuHelper });

            dxMenuNewPeak_.SetBinding(IsEnabledProperty,
                                         new Binding("IsNewPeakMenuItemEnabled") { Source = MenuHelper });

            dxMenuNewPeak_.Glyph = Peak16Images.GetWpfImage(0, Color.FromKnownColor(KnownColor.Magenta)).Source;
            dxMenuNewPeak_.LargeGlyph = Peak24Images.GetWpfImage(0, Color.FromKnownColor(KnownColor.Magenta)).Source;
            dxMenuDeletePeak_.Glyph = Peak16Images.GetWpfImage(1, Color.FromKnownColor(KnownColor.Magenta)).Source;
            dxMenuDeletePeak_.LargeGlyph = Peak24Images.GetWpfImage(1, Color.FromKnownColor(KnownColor.Magenta)).Source;
            dxMenuCopyPeak_.Glyph = Peak16Images.GetWpfImage(2, Color.FromKnownColor(KnownColor.Magenta)).Source;
            dxMenuCopyPeak_.LargeGlyph = Peak24Images.GetWpfImage(2, Color.FromKnownColor(KnownColor.Magenta)).Source;

            dxMenuFind_.Content = MenuHelper.FindHeader;

            dxMenuFind_.SetBinding(IsEnabledProperty,
                                   new Binding("IsFindEnabled") { Source = MenuHelper });

            dxMenuFindNext_.Content = MenuHelper.FindNextHeader;

            dxMenuCopyQuantTable_.Content = Purifier.IDM_COPY_QUANT_TABLE;

            // These handlers keep the helper's peak item state in step with the table's selection,
            // visibility and ignored peaks. They are added on every call, so this method should
            // run only once per window.
            peakListTable_.DataGrid.SelectedCellsChanged += new SelectedCellsChangedEventHandler(MenuHelper.PeakListTable_SelectedCellsChanged);
            peakListTable_.IsVisibleChanged += new DependencyPropertyChangedEventHandler(MenuHelper.PeakListTable_IsVisibleChanged);
            peakListTable_.PeakIgnoredChanged += new PeakIgnoredHandler(MenuHelper.PeakListTable_PeakIgnoredChanged);
        }

        internal void CopyCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Specifically handle the case where we do not have the element focused.
                if (e.Source is AirspaceDecorator)
                {
                    // Handled reflects whether the copy actually happened, so a failed copy lets
                    // other handlers try.
                    e.Handled = (e.Source as AirspaceDecorator).CopyToClipboard();
                }
                else if (e.Source == this)
                {
                    // If Source is 'PurifierMainWindow', it is possible the keyboard focus was wrong when this event was raised.
                    // For example, we may not have processed the MarkItemForClosure() event yet.
                    if (dockLayoutManager_.ActiveMDIItem != null
                        && !dockLayoutManager_.ActiveMDIItem.IsClosed
                        && DevExpress.Xpf.Docking.LayoutItemsHelper.GetUIElement(dockLayoutManager_.ActiveMDIItem)
                               is AirspaceDecorator)
                    {
                        e.Handled = (DevExpress.Xpf.Docking.LayoutItemsHelper.GetUIElement(dockLayoutManager_.ActiveMDIItem) as AirspaceDecorator)
                                        .CopyToClipboard();
                    }
                }
            }
        }

        /// <summary>
        /// Ensures that the File Copy menu command is enabled and
        /// visible.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="object"/> that raised this event.</param>
        /// <param name="e">
        /// A <see cref="CanExecuteRoutedEventArgs"/> object
        /// containing event data.</param>
        internal void CommandBinding_CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                try
                {
                    // Mirrors the Executed handler: enabled for a focused AirspaceDecorator or,
                    // via the window, for an open active document that hosts one.
                    e.CanExecute = e.Source is Microsoft.DwayneNeed.Interop.AirspaceDecorator;

                    // Specifically handle the case where we do not have the element focused.
                    if (!e.CanExecute && e.Source == this)
                    {
                        // If Source is 'PurifierMainWindow', it is possible the keyboard focus was wrong when this event was raised.
                        // For example, we may not have processed the MarkItemForClosure() event yet.
                        e.CanExecute = dockLayoutManager_.ActiveMDIItem != null
                               && !dockLayoutManager_.ActiveMDIItem.IsClosed
                               && DevExpress.Xpf.Docking.LayoutItemsHelper.GetUIElement(dockLayoutManager_.ActiveMDIItem)
                               is Microsoft.DwayneNeed.Interop.AirspaceDecorator;
                    }

                    e.Handled = true;
                }
                catch
                {
                    // Ignore; we could be handling events before the project
                    // is completely initialized.
                }
            }
        }

        /// <summary>
        /// Handle the Paste command.
        /// </summary>
        internal void PasteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Paste is always disabled in the CanExecute handler, so this only marks the event
                // as handled.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ensures that the File Paste menu command is correctly enabled.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="object"/> that raised this event.</param>
        /// <param name="e">
        /// A <see cref="CanExecuteRoutedEventArgs"/> object
        /// containing event data.</param>
        internal void CommandBinding_CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only process the event if nothing has marked it as handled.
            if (!e.Handled)
            {
                // Show that we have handled the event.
                e.Handled = true;

                e.CanExecute = false;
            }
        }

        internal async void Find__Click(object sender, RoutedEventArgs e)
        {
            // Returns without showing the dialog when the application is not valid.
            if (!IsValid)
            {
                return;
            }

            // Create a FindDlg and initialize it with the value of the
            // last searchstring.
            FindDlg dlg = new FindDlg { Owner = this, SearchString = TreeSearchManager.SearchString };

            // Has the user clicked OK?
            bool? returnStatus = dlg.BusyShowDialog();
            if (returnStatus == true)
            {
                bool? searchStatus = false;

                IPurifierTreeNode resultNode;

                // Search the active tree.
                using (new WaitAndTaskTimer(string.Format("Searching {0} tree for '{1}'",
                                                          ActiveTree.TreeType,
                                                          dlg.SearchString),
                                            LoggingMonitor, ErrorCodes_e.GUI_SEARCH_TREE))
                using (new ApplicationBusyLock())
                {
                    // Offload work to thread in MDRO mode because sometimes the search can take a long time.
                    if (PurifierApiEnvironment.IsMDRONTA == true)
                    {
                        // Disable the window; it is enabled again once the search
                        // has finished, also if an error is thrown.
                        PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
                        try
                        {
                            // The search string is trimmed, so leading or trailing spaces never
                            // affect the match.
                            Tuple<bool?, IPurifierTreeNode> result = await TreeSearchManager.FindAsync(dlg.SearchString.Trim());
                            searchStatus = result.Item1;
                            resultNode = result.Item2;
                        }
                        finally
                        {
                            // In finally, so the window is enabled again even when the search
                            // throws.
                            PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
                        }
                    }
                    else
                    {
                        searchStatus = TreeSearchManager.Find(dlg.SearchString.Trim(), out resultNode);
                    }
                }

                // Only an explicit false shows the message; a null status shows nothing.
                if (searchStatus == false)
                {
                    // Search reached the end without finding the node.
                    DisplayMessage(Purifier.IDS_FINISHSEARCHTREE);
                }
            }
        }

        /// <summary>
        /// Ensures that the Purifier FindNext menu command is enabled and
        /// properly configured.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="object"/> that raised this event.</param>
        /// <param name="e">
        /// A <see cref="CanExecuteRoutedEventArgs"/> object
        /// containing event data.</param>
        internal void CommandBinding_CanExecuteFindNext(object sender, CanExecuteRoutedEventArgs e)
        {
            // All commands must check the Valid state of the application.
            if (!IsValid)
            {
                // Mark this event as handled.
                e.Handled = true;
                // Disallow executing this command.
                e.CanExecute = false;
                return;
            }

            // Only process the event if nothing has marked it as handled.
            if (!e.Handled)
            {
                try
                {
                    // Can only execute if a Find Next is possible and the
                    // application is enabled.
                    e.CanExecute = IsEnabled && TreeSearchManager.IsFindNext;
                    e.Handled = true;
                }
                catch
                {
                    // Ignore; we could be handling events before the project
                    // is completely initialized.
                }
            }
        }

        #endregion Private methods - Edit Menu Handling

        #endregion Private methods - Menu Handling

        #endregion Private methods
    }
}
