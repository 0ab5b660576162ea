using Microsoft.DwayneNeed.Interop;
using quasanix.purifier_api;
using quasanix.purifier_api.config;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.Utils;
using quasanix.purifier.gui.ScanView;
using quasanix.msparser;
using static quasanix.msparser.ms_http_client;
using static quasanix.msparser.ms_loggingmonitor;
using static quasanix.msparser.ms_mascotresfile;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Utilities;
using Microsoft.DwayneNeed.User32;
using PurifierApiExtensionMethods;
using ScanViewAx;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms.Integration;
using System.ComponentModel;
using System.Windows.Shapes;
using System.Windows.Threading;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Data;
using FileDlgExtenders;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Forms;
using DevExpress.Xpf.Grid.TreeList.Internal;
using DevExpress.Xpf.Controls.Helpers;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Interaction logic for the main window, whose layout InitializeComponent builds in code
    /// </summary>
    public partial class PurifierMainWindow : Window, IDisposable, IPurifierGUIApplication, INotifyPropertyChanged, IDynamicFields
    {
        /// <summary>
        /// The commandBinding_ can execute sort peak lists tree.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        internal void CommandBinding_CanExecuteSortPeakListsTree(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!this.IsValid)
            {
                e.Handled = true;
                e.CanExecute = false;
                return;
            }

            if (!e.Handled)
            {
                try
                {
                    e.CanExecute = this.CanExecuteSortPeakListsTree();
                    e.Handled = true;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The can execute sort peak lists tree.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        internal bool CanExecuteSortPeakListsTree()
        {
            return this.ExplorerTreesManager.PeakListsTree.NodesCount > 0 ? true : false;
        }

        /// <summary>
        /// The setup help menu.
        /// </summary>
        private void setupHelpMenu()
        {
            this.dxMenuHelp_.Content = MenuHelper.HelpHeader;
            this.dxMenuLaunchHelp_.Content = MenuHelper.LaunchHelpHeader;
            this.dxMenuLaunchHelp_.Glyph = Standard16Images.GetWpfImage((int)Standard16ImagesEnum.Help2Color).Source;
            this.dxMenuLaunchHelp_.LargeGlyph = Standard24Images.GetWpfImage((int)Standard24ImagesEnum.Help2Color).Source;
            this.dxMenuAbout_.Content = MenuHelper.AboutHeader;
            this.dxMenuEnterSerial_.Content = MenuHelper.EnterSerialHeader;
            this.dxMenuEnterLic_.Content = MenuHelper.EnterLicenceDataHeader;
            this.dxMenuCheckForUpdates_.Content = MenuHelper.CheckForUpdatedHeader;
        }

        /// <summary>
		/// Handle show 'About' dialog menu. Open the dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            (new AboutDlg() { Owner = this }).BusyShowDialog();
        }

        /// <summary>
		/// Handler for all help requests which will be encountered by the GUI controls. Open the help page.
        /// </summary>
        /// <param name="sender">object that forwarded this event</param>
        /// <param name="args">arguments for help event</param>
        private void helpProvider_HelpRequest(object sender, quasanix.purifier.gui.Help.HelpEventArgs args)
		{
			string currentDir = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
			string helpPath = Alphaleonis.Win32.Filesystem.Path.Combine(currentDir, "MascotDistiller.chm");
			System.Windows.Forms.Help.ShowHelp(null, helpPath, args.HelpString);
        }



		#region IPurifierGUIApplication members

        /// <summary>
        /// Display a warning message.
        /// </summary>
        /// <param name="message">message to be displayed</param>
        public void DisplayWarningMessage(string message)
        {
            if(GUIUtils.IsUIThread)
                GUIUtils.DisplayWarningMessage(message, true);
            else InvokeOnUIThread(() => GUIUtils.DisplayWarningMessage(message, true));
        }

        /// <summary>
        /// Display a message.
        /// </summary>
        /// <param name="message">message to be displayed</param>
        public void DisplayMessage(string message)
        {
            if (GUIUtils.IsUIThread)
                GUIUtils.DisplayMessage(message, true);
            else InvokeOnUIThread(() => GUIUtils.DisplayMessage(message, true));
        }

		/// <summary>
        ///Report an Exception
        /// </summary>
        /// <param name="e">The Exception</param>
        /// <param name="source">Source of the exception. Teh source must have an error handler associated with the source</param>
        public void ReportException(Exception e, Source_e source)
        {
            if (GUIUtils.IsUIThread)
                GUIUtils.ReportException(e, source, true);
            else InvokeOnUIThread(() => GUIUtils.ReportException(e, source, true));
        }      

        /// <summary>
        /// Report a generic error
        /// </summary>
        /// <param name="handler">The error handler instance</param>
        public void ReportError(ErrorHandler handler, bool clearErrorHandler = false)
        {
            if (GUIUtils.IsUIThread)
            {
                GUIUtils.ReportError(handler, true);
                if(clearErrorHandler)
                    handler.clearAllErrors();
            }
            else InvokeOnUIThread(() => {
                GUIUtils.ReportError(handler, true);
                if(clearErrorHandler)
                    handler.clearAllErrors();
            });            
        }

        /// <summary>
        /// Report a generic Error message
        /// </summary>
        /// <param name="message">The message</param>
        public void ReportError(string message)
        {
            if (GUIUtils.IsUIThread)
                GUIUtils.ReportError(message, true);
            else InvokeOnUIThread(() => GUIUtils.ReportError(message, true));
        }

        /// <summary>
        /// Tries to login to the Mascot server provided
        /// </summary>
        /// <param name="server">The server</param>
        /// <param name="waitCursor"></param>
        /// <param name="showMascotSecurityDialog"></param>
        /// <param name="suppressWarningDlg"></param>
        /// <param name="previousLoginAttemptCode">The result of a previous login attempt, or -1 to log in now</param>
        internal void LogOnToMascotServer(MascotServer server, WaitCursor waitCursor, bool showMascotSecurityDialog = true, bool suppressWarningDlg = false, int previousLoginAttemptCode = -1)
        {
            // A caller that already tried to log in passes that attempt's code so the server is
            // not asked twice; -1 means no attempt yet, so Login() runs here.
            LoginResultCode loginResult = previousLoginAttemptCode != -1 ?
                (LoginResultCode)previousLoginAttemptCode : server.Login();

            // The wait cursor is paused while authentication dialogs may be shown and unpaused on
            // every exit path below, so pause and unpause calls must stay paired.
            if(waitCursor != null)
                waitCursor.PauseWait();

            bool authRequired = false;
            var firstAttempt = true;
            // Loops only while the server answers that authentication or a password is needed; any
            // other code, including success, skips straight to the checks below.
            while (loginResult == LoginResultCode.myrilaccAUTHREQUIRED || loginResult == LoginResultCode.myrilaccPASSWORD)
            {
                authRequired = true;
                AuthenticationDlg dlg = null;
                if (loginResult == LoginResultCode.myrilaccAUTHREQUIRED)
                {
                    // check what kind of authentication is required
                    var status = server.Test(!firstAttempt);
                    if (status == MascotServer.ServerStatus_e.ServerRequiresWindowsAuthentication)
                        dlg = new AuthenticationDlg(PasswordType_e.NT, server);
                    else if (status == MascotServer.ServerStatus_e.ServerRequiresLogin)
                        dlg = new AuthenticationDlg(PasswordType_e.Mascot, server);
				    else 
                    {
						// some other error 
						if(!suppressWarningDlg && !server.LoginCancellationToken.IsCancelRequested)
								DisplayWarningMessage(server.Connection.ErrorMessage);
                        // An early return here must unpause the cursor itself, because the unpause
                        // further down is never reached.
                        if (waitCursor != null)
                            waitCursor.UnpauseWait();
						return;
					}
                }
                else
                {
					// type required has been supplied
					dlg = new AuthenticationDlg(PasswordType_e.Mascot, server);
                }

                // Defensive exit: every branch above either sets dlg or returns, so this only
                // guards against later edits.
                if(dlg == null) 
                    break;

                // show dialog
                if((App.Current as App).MainWindowShown && this.IsOpen() && this.IsLoaded)
                    dlg.Owner = this;
                else
                {
                    dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dlg.Topmost = true;
                }

                var result = dlg.BusyShowDialog();

                if (result == true)
                {
                    // clear cached status and re-login
                    server.ClearServerStatus();
                    // Cached status is cleared first so that the next Test call in the loop
                    // queries the server again rather than reusing the earlier answer.
                    loginResult = server.LoginToServer();
                    LogMessage("Response: " + loginResult.ToString(), Level_e.high);

                    // once credentials have been entered the test method cannot be relied on
                    firstAttempt = false;
                }
                else
                {
                    // Cancelling leaves loginResult at its last failing value, so the security
                    // branch below may still prompt if the server is protected.
                    break;  // user has cancelled so get out of this loop
                }
            }

			if (LoggingMonitor.IsLogLevelSet(Level_e.debug, Source_e.PurifierMascotServer))
				LogMessage(
					  "authentication required=" + authRequired + ", " +
					  server.URL +
					  " IsSecurityEnabled=" + server.IsSecurityEnabled +
					  " server status=" + server.LastKnownStatus.ToString(),
					  Level_e.debug);

			// only when the server is protected: clear the cached status
			if (authRequired && server.IsSecurityEnabled)
			{
					server.ClearServerStatus();
			}

			if (waitCursor != null)
				waitCursor.UnpauseWait();

			//
			// authentication 
			//
			if (server.IsSecurityEnabled && loginResult != LoginResultCode.myrilaccOK)
			{
				var dlg = new AuthenticationDlg(PasswordType_e.NT, server);

				var loginTestResult = server.LoginToServer();
				// Both the access OK code and the response OK code count as success.
				var loginTestResultOK = loginTestResult == LoginResultCode.myrilaccOK || loginTestResult == LoginResultCode.myrilrespOK ?         
					true : false;
				

				if(waitCursor != null)
					waitCursor.PauseWait();

                this.RequestRefresh();

				// When showMascotSecurityDialog is false, a failed login is treated as done, so
				// the loop below never opens a dialog.
				if (!loginTestResultOK && !showMascotSecurityDialog)
					loginTestResultOK = true;

				if (!loginTestResultOK && !suppressWarningDlg)
					GUIUtils.ReportError(loginTestResult.GetErrorMessage(), true);
		
				// Exits on success or cancel; on failure the error is reported unless
				// suppressWarningDlg is set, and a fresh dialog is built for the next try.
				while (!loginTestResultOK)
				{
					if(this.IsOpen())
						dlg.Owner = this;
					else
					{
						dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						dlg.Topmost = true;
					}

					// need to keep the popup after it displays an error message
					var result = dlg.BusyShowDialog();
					
					if (result == true)
					{
						// Unpaused during the login call, so a later retry may call UnpauseWait
						// again without a matching pause.
						if(waitCursor != null)
							waitCursor.UnpauseWait();

							loginTestResult = server.LoginToServer();

						if (loginTestResult == LoginResultCode.myrilaccOK || loginTestResult == LoginResultCode.myrilrespOK)
							loginTestResultOK = true;
						else
						{
							if(!suppressWarningDlg)
								GUIUtils.ReportError(loginTestResult.GetErrorMessage(), true);
						}
                    }
					else
					{
						// Cancelling is recorded as OK only to end the loop; the login itself has
						// not succeeded.
						loginTestResultOK = true;
                        break;
					}

					dlg = null;
					if (!loginTestResultOK)
						dlg = new AuthenticationDlg(PasswordType_e.NT, server);

                    if (loginTestResultOK)
						break;
				}

				if (waitCursor != null)
					waitCursor.UnpauseWait();
			}


			// If the server is not authenticated (or cannot support authentication) try to log in.
			// This deals with the case that the server has changed authentication setting while we
			// were trying to reauthenticate
			if (server.Connection == null)
			{
                using (new WFHLongWaitHelper(this))
                using (new WaitCursor())
                {
                    var responseAfterLogin = server.LoginToServer();

                    if (LoggingMonitor.IsLogLevelSet(Level_e.debug, Source_e.PurifierMascotServer))
                        LoggingMonitor.LogMessage(responseAfterLogin.ToString(), Source_e.PurifierMascotServer, Level_e.debug);
                }
            }
        }

        /// <summary>
        /// Brings active mdi window to the front
        /// </summary>
        public void BringActiveMDIToFront()
        {
            // Only a ScanView wrapper in the active MDI panel is raised, because a hosted COM
            // control draws above WPF content and must be brought to the front explicitly.
            foreach(var h in AirspaceHosts)
            {
                if(h.LayoutPanel == dockLayoutManager_.ActiveMDIItem)
                {
                    if(h is ScanViewAxWrapper)
                    {
                        ((ScanViewAxWrapper)h).BringToFront(100);
                        break;
                    }
                }
            }
            this.RequestRefresh();
        }

        /// <summary>
        /// Gets the GUIProjectDocument for the given IProjectManager.
        /// </summary>
        /// <param name="manager">The IProjectManager linked to the document required</param>
        /// <returns>The GUIProjectDocument</returns>
        public GUIProjectDocument GetProjectDocument(IProjectManager manager)
        {
            // Returns null when there are no documents or none is linked to the given manager.
            if (ProjectDocuments != null)
                return ProjectDocuments.Where(d => d.ProjectManager == manager).FirstOrDefault();

            return null;
        }

        /// <summary>
        /// Mascot config files which are displayed in the mascot config files dialog box, kept in the MSM and
        /// passed in from teh client.
        /// </summary>
        /// <param name="files"></param>
        public void SetDefaultServerMascotConfigFiles(MascotConfigFiles files)
        {
            defaultMascotConfigFiles_ = files;
        }

        /// <summary>
        /// For use when a ScanView COM component is embedded in a Windows form dialog. This dialog must then be handled specially since
        /// the COM coponent needs to be treated as owned by a GUI dialog despite being controled from within the windows form which is
        /// itself wrapped in a dialog
        /// </summary>
        /// <param name="scanViewControl">The embedded ScanView COM component</param>
        /// <returns>An airspace hosts object wrapping the ScanView com component </returns>
        public WinFormsHostAirspaceAware GetScanViewWrapper(ScanViewAxControl scanViewControl)
        {
            // Matches by the wrapped ActiveX viewer instance, so a dialog-embedded viewer finds
            // the wrapper the main window registered for it.
            if (AirspaceHosts != null)
                return AirspaceHosts.Where(h => h is ScanViewAxWrapper)
                    .Where(h => (h as ScanViewAxWrapper).ScanViewer == scanViewControl.axScanViewer1).FirstOrDefault();

            return null;
        }

        /// <summary>
        /// INotifiyPropertyChanged member
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void raisePropertyChanged(String p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
                        
        /// <summary>
        /// Log a message.
        /// </summary>
        /// <param name="message">message to be logged</param>
        /// <param name="lvl">logging level</param>
        public void LogMessage(string message, Level_e lvl = Level_e.high)
        {
            if (LoggingController != null)
                LoggingController.LogMessage(message, lvl);
        }

        /// <summary>
        /// Forwards only the listed tree property names from ExplorerTreesManager under the same
        /// names, so bindings on this window refresh; other names and senders are ignored.
        /// </summary>
        public void ExplorerTreesManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == ExplorerTreesManager)
            {
                if (e.PropertyName.Equals("ActiveTree"))
                    raisePropertyChanged("ActiveTree");
                else if (e.PropertyName.Equals("PrecursorTreeUI"))
                    raisePropertyChanged("PrecursorTreeUI");
                else if (e.PropertyName.Equals("PeakListTreeUI"))
                    raisePropertyChanged("PeakListTreeUI");
                else if (e.PropertyName.Equals("SourceTreeUI"))
                    raisePropertyChanged("SourceTreeUI");
                else if (e.PropertyName.Equals("SearchResultsTreeUI"))
                    raisePropertyChanged("SearchResultsTreeUI");
                else if (e.PropertyName.Equals("ProteinsTreeUI"))
                    raisePropertyChanged("ProteinsTreeUI");
                else if (e.PropertyName.Equals("CalculatorTreeUI"))
                    raisePropertyChanged("CalculatorTreeUI");
            }
        }
        #endregion

        #region IDynamicFields members
        /// <summary>
        /// The dynamic fields pane changed. Used to replace the fragmentation pane with the dynamic pane when the dynamic peak list is selected.
        /// This can be called at application startup when no panels have been created. It will need to wait until the panels are created
        /// before displaying the panel.
        /// </summary>
        public event DynamicPropertyChangedHandler DynamicPropertyChanged;

        /// <summary>
        /// Determines if the Proteins Quantitation panel is visible or not
        /// </summary>
        /// <returns></returns>
        public bool IsProteinsQuantitationTableVisible()
        {
            var visible = false;
            // The result is captured in a local so that the value can be returned after the action
            // has run on the UI thread.
            var funct = new Action(() => { visible = isQuantitationTableVisible(paneQuantitationProteinsTable_);});
            if (GUIUtils.IsUIThread)
                funct.Invoke();
            else
                RunOnUIThread<bool>.RunActionOnUIThread(this, funct, false);
            return visible;
        }

        /// <summary>
        /// Determines if the Peptides Quantitation panel is visible or not
        /// </summary>
        /// <returns></returns>
        public bool IsPeptidesQuantitationTableVisible()
        {
            var visible = false;
            var funct = new Action(() => { visible = isQuantitationTableVisible(paneQuantitationPeptidesTable_); });
            if (GUIUtils.IsUIThread)
                funct.Invoke();
            else
                RunOnUIThread<bool>.RunActionOnUIThread(this, funct, false);
            return visible;
        }

        /// <summary>
        /// Sets the Proteins Quantitation panel visibility
        /// </summary>
        /// <param name="visible"></param>
        public void SetProteinsQuantitationTableVisibility(bool visible)
        {
            var funct = new Action(() => setQuantitationTableVisibility(paneQuantitationProteinsTable_, visible));
            // On the UI thread the pane is used directly without the null check in the lambda;
            // setQuantitationTableVisibility checks for null itself.
            if (GUIUtils.IsUIThread)
                setQuantitationTableVisibility(paneQuantitationProteinsTable_, visible);
            else
                InvokeOnUIThread(funct);             
        }

        /// <summary>
        /// Sets the Peptides Quantitation panel visibility
        /// </summary>
        /// <param name="visible"></param>
        public void SetPeptidesQuantitationTableVisibility(bool visible)
        {
            var funct = new Action(() => {
                if(paneQuantitationPeptidesTable_ != null)
                    setQuantitationTableVisibility(paneQuantitationPeptidesTable_, visible);
            });
            if (GUIUtils.IsUIThread)
                setQuantitationTableVisibility(paneQuantitationPeptidesTable_, visible);
            else
                InvokeOnUIThread(funct);
        }

        /// <summary>
        /// Determine if the quantitation panel is visible or not
        /// </summary>
        /// <param name="panel"></param>
        /// <returns></returns>
        bool isQuantitationTableVisible(LayoutPanel panel)
        {
            return panel.IsClosed == false && panel.Visibility == System.Windows.Visibility.Visible;
        }
            
        /// <summary>
        /// Sets quantitation panel visibility on/off
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="visible"></param>
        void setQuantitationTableVisibility(LayoutPanel panel, bool visible)
        {
            try
            {
                if (panel != null)
                {
                    if (visible)
                    {
                        // The first time a table is shown, the hidden tables group is made visible
                        // at 1.5 star height relative to its sibling groups.
                        if (tablesLayoutGroup_.Visibility == Visibility.Hidden)
                        {
                            tablesLayoutGroup_.ItemHeight = new GridLength(1.5, GridUnitType.Star);
                            tablesLayoutGroup_.Visibility = Visibility.Visible;
                        }

                        // The panel is re-added when it has been removed from the group, for
                        // example after the user closed it.
                        if (!tablesLayoutGroup_.Items.Contains(panel))
                            tablesLayoutGroup_.Add(panel);

                        if (panel.IsClosed)
                        {
                            panel.Closed = false;
                            panel.Visibility = Visibility.Visible;
                        }
                        else if (panel.Visibility != Visibility.Visible)
                            panel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Hiding collapses the panel without closing it, so it keeps its place in
                        // the group.
                        if (panel.Visibility != Visibility.Collapsed)
                            panel.Visibility = Visibility.Collapsed;
                    }
                }
            } catch (Exception ex) {
                // Layout errors are only logged, so a visibility change never throws to callers on
                // other threads.
                LoggingMonitor.LogException(ex, Source_e.PurifierGUIApplication, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }

        /// <summary>
        /// Processes all windows events while a time consuming event is under way so that we do not appear frozen
        /// </summary>
        public void DoEvents()
        {
            // Both the WPF dispatcher and the Windows Forms message loop are pumped, because the
            // window hosts WinForms and ActiveX controls as well as WPF content.
            GUIExtensionMethods.DoEvents(this);
            System.Windows.Forms.Application.DoEvents();
        }
        #endregion

        #region IPurifierGUIApplication properties

        // Reflects the content of the statusBarLocation_ element
        public String StatusBarText {
            get
            {
                // Once set, the cached text is returned even if the label content was changed
                // directly.
                if (statusbarText_ != null)
                    return statusbarText_;

                if (statusBarLocation_ != null && statusBarLocation_.Content != null && statusBarLocation_.Content is String)
                {
                    statusbarText_ = statusBarLocation_.Content.ToString();
                    return statusbarText_;
                }

                return String.Empty;
            }
            set {
                var obj = value;
                // This compares references, so equal text in a different string instance is still
                // written and raises a change.
                if (statusBarLocation_.Content != obj)
                {
                    statusBarLocation_.Content = value;
                    // The element under the mouse is recorded as the text's source; clearing the
                    // text clears the source.
                    if (value.IsNullOrWhiteSpace())
                        statusbarTextSource_ = null;
                    else
                        statusbarTextSource_ = Mouse.DirectlyOver;

                    statusbarText_ = value;
                    raisePropertyChanged("StatusBarText");
                }
            }
        }

        // This provides logic control distinctly separated from the mainStatusbarText_ element
        public string MainStatusBarText
        {
            get { return mainStatusBarText_; }
            set { if (mainStatusBarText_ != value) { mainStatusBarText_ = value; raisePropertyChanged("MainStatusBarText"); } }
        }

        // Public read only
        public DevExpress.Xpf.Docking.DockLayoutManager DockLayoutManager {get{ return dockLayoutManager_;}}

        // Public read only
        public DevExpress.Xpf.Docking.LayoutGroup MdiLayoutGroup {get { return mdiLayoutGroup_; }}

        public bool ShouldRevalidateCommands {
            get
            {
                // Uses the Zoom Back toolbar button's enabled state as the signal that commands
                // need revalidating.
                return ! tbZoomBack_.IsEnabled;
            }
        }
        /// <summary>
        /// read only
        /// </summary>
        public AutoHideGroup AutoHideGroup { get { return autoHideGroup_; } }

        /// <summary>
        /// read only
        /// </summary>
        public DocumentGroup MdiGroup { get { return mdiGroup_; } }

        /// <summary>
        /// read only
        /// </summary>
        public Window ApplicationMainWindow { get { return this; } }

        /// <summary>
        /// read only
        /// </summary>
        public DocumentPanel PaneTicScanViewer
        {
            get
            {
                // While a ScanViewManager exists, the pane comes from its TIC view and is null
                // when that view has no DocumentPanel; the field is used only without a manager.
                if (ScanViewManager != null)
                {
                    var view = this.TICView;
                    if (view != null)
                    {
                        if (view.LayoutPanel is DocumentPanel)
                            return view.LayoutPanel as DocumentPanel;
                    }

                    return null;
                }

                return paneTicScanViewer_;
            }
        }

        /// <summary>
        /// read only
        /// </summary>
        public DocumentPanel PaneRawScanViewer
        {
            get
            {
                // The same rule as PaneTicScanViewer applies, using the raw scan viewer.
                if (ScanViewManager != null)
                {
                    var view = this.RawScanViewer;
                    if (view != null)
                    {
                        if (view.LayoutPanel is DocumentPanel)
                            return view.LayoutPanel as DocumentPanel;
                    }

                    return null;
                }

                return paneRawScanViewer_;
            }
        }

        /// <summary>
        /// read only
        /// </summary>
        public DocumentPanel PanePeakListTable { get { return panePeakListTable_; } }

        /// <summary>
        /// read only
        /// </summary>
        public PeakListTable PeakListTable { get { return peakListTable_; } }

        /// <summary>
        /// read only
        /// </summary>
        public DocumentPanel PaneMSMSFragmentationTable { get { return paneMSMSFragmentationTables_; } }

        /// <summary>
        /// read only
        /// </summary>
        public FragmentIonsPanel MSMSFragmentationTable { get { return msmsFragmentationPanel_; } }

        /// <summary>
        /// read only
        /// </summary>
        public DocumentPanel PaneProteinViewTable { get {  return paneProteinDigestTable_; } }

        /// <summary>
        /// read only
        /// </summary>
        public ProteinViewPanel ProteinViewTable { get { return proteinViewPanel_; } }

        /// <summary>
        /// read only
        /// </summary>
        public DocumentPanel PaneDenovoTable { get { return paneDenovoFragmentationTables_; } }

        /// <summary>
        /// read only
        /// </summary>
        public DenovoGrid DenovoGrid { get { return denovoFragmentationPanel_; } }

        /// <summary>
        /// read only
        /// </summary>
        public LayoutPanel PaneLog { get { return paneLog_; } }

        /// <summary>
        /// read only
        /// </summary>
        public LayoutPanel PanePeakLists { get { return panePeakLists_; } }

        /// <summary>
        /// read only
        /// </summary>
        public LayoutPanel PaneAcquisition { get { return paneAcquisition_; } }

        /// <summary>
        /// read only
        /// </summary>
        public LayoutPanel PanePrecursors { get { return panePrecursors_; } }

        /// <summary>
        /// read only
        /// </summary>
        public LayoutPanel PaneSearchResults { get { return paneSearchResults_; } }


        /// <summary>
        /// read only
        /// </summary>
        public LayoutPanel PaneProteins { get { return paneProteins_; } }

        /// <summary>
        /// read only
        /// </summary>
        public LayoutPanel PaneCalculator { get { return paneCalculator_; } }

        public BarCheckItem MenuShowLog { get { return dxMenuShowLog_; } }

        public Bar StandardToolBar { get { return dxStandardToolBar_; } }

        public Bar ScanToolBar { get { return dxScanToolBar_; } }

        public Bar PeakviewToolbar { get { return dxPeakviewToolbar_; } }

        public BarManager MenuAndToolbarManager { get { return menuAndToolbarManager_; } }

        public System.Windows.Controls.Primitives.StatusBar StatusBar { get { return statusBar_; } }

        public BarSubItem MenuWindows { get { return dxMenuWindows_; } }

        public BarCheckItem MenuShowPrecursors { get { return dxMenuShowPrecursors_; } }

        public BarCheckItem MenuShowAcquisition { get { return dxMenuShowAcquisition_; } }

        public BarCheckItem MenuShowPeakLists { get { return dxMenuShowPeakLists_; } }

        public BarCheckItem MenuShowSearches { get { return dxMenuShowSearches_; } }

        public BarCheckItem MenuShowProteins { get { return dxMenuShowProteins_; } }

        public BarCheckItem MenuShowCalculator { get { return dxMenuShowCalculator_; } }

        /// <summary>
        /// read only
        /// </summary>
        public ProteinsTable ProteinQuantitationTable { get { return quantitationProteinsTable_; } }

        /// <summary>
        /// read only
        /// </summary>
        public PeptidesTable PeptideQuantitationTable {get; private set;}
           
        /// <summary>
        /// Returns the layoutPanel (DocumentPanel) for the given DistillerDocument.ROVERVIEWS_e.
        /// If there is no panel then the returned value will be null
        /// </summary>
        /// <param name="view">The view type</param>
        /// <returns>The layoutPanel or null</returns>
        public DocumentPanel GetPanel(DistillerDocument.ROVERVIEWS_e view)
        {
            // Only the raw scan, TIC and peak list views have panels; every other value is logged
            // and returns null.
            switch (view)
            {
                case DistillerDocument.ROVERVIEWS_e.ALLROVIEWS_NOT_VALID:
                    LogMessage(String.Format("GetPanel for {0}", view.ToString()));
                    break;
                case DistillerDocument.ROVERVIEWS_e.MSCANDATAVIEW:
                    return PaneRawScanViewer;
                case DistillerDocument.ROVERVIEWS_e.TICVIEW:
                    return PaneTicScanViewer;
                case DistillerDocument.ROVERVIEWS_e.PEAKLISTVIEW:
                    return PanePeakListTable;
                case DistillerDocument.ROVERVIEWS_e.HTMLVIEW:
                    LogMessage(String.Format("GetPanel for {0}", view.ToString()));
                    break;
                case DistillerDocument.ROVERVIEWS_e.OMSSAVIEW:
                    LogMessage(String.Format("GetPanel for {0}", view.ToString()));
                    break;
                case DistillerDocument.ROVERVIEWS_e.BATCHTAGVIEW:
                    LogMessage(String.Format("GetPanel for {0}", view.ToString()));
                    break;
                case DistillerDocument.ROVERVIEWS_e.COMPLEXHISTOGRAMVIEW:
                    LogMessage(String.Format("GetPanel for {0}", view.ToString()));
                    break;
                case DistillerDocument.ROVERVIEWS_e.STARTMENU:
                    LogMessage(String.Format("GetPanel for {0}", view.ToString()));
                    break;
            }
            return null;
        }
        #endregion

        #region IPurifierGUIApplication methods
        /// <summary>
        /// Gets the dispatcher object instance - useful when operations on a control must take place on the UI thread
        /// </summary>
        /// <returns></returns>
        public Dispatcher GetDispatcher()
        {
            return Dispatcher;
        }

        /// <summary>
        /// Invoked the action required on the UI thread
        /// </summary>
        /// <param name="action">Action to be executed on the UI thread</param>
        public void InvokeOnUIThread(Action action)
        {
            if (action != null)
            {
                // Runs inline on the UI thread; otherwise it is queued asynchronously at Render
                // priority, so the caller does not wait and side effects happen later.
                if (GUIUtils.IsUIThread)
                    action();
                else GetDispatcher().BeginInvoke(action, DispatcherPriority.Render);
            }
        }
        
        /// <summary>
        /// Sets the start up arguments as obtained in the Application.Startup instance 
        /// </summary>
        /// <param name="e">Application.Startup event instance</param>
        public void SetStartupEventArgs(StartupEventArgs e)
        {
            if(LoggingController != null)
                LoggingController.LogMessage("I have " + e.Args.Length + " startup arguments");
        }

        #endregion



        #region IDisposable Support
        public void Dispose()
        {
            // The standard dispose pattern: managed and unmanaged cleanup runs now, so the
            // finalizer is suppressed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

       
    }
}
