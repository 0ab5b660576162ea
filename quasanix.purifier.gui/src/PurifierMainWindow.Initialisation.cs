using Microsoft.DwayneNeed.Interop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using System.ComponentModel;

using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Layout;
using DevExpress.Xpf.Layout.Core;
using DevExpress.Xpf.Controls;

using System.Windows.Forms.Integration;

using quasanix.purifier.gui;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Menus;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;

using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.resources;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;
using quasanix.purifier_api.Utils;

using quasanix.msparser;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    using quasanix.purifier.gui.Lib;

    /// <summary>
    /// Interaction logic for the main window, whose layout InitializeComponent builds in code.
    /// </summary>
    public partial class PurifierMainWindow : Window, IDisposable, IPurifierGUIApplication, INotifyPropertyChanged, IDynamicFields
    {
        #region Initialisation
        private void msInitialise()
        {

            // Create the custom logging controller
            LoggingController = new settings.LoggingController(this, true);

            // Create the log window
            LogPanel = new LogPanel(LoggingController);
            paneLog_.Content = LogPanel;

            // Logged right after the logging controller is created, so the startup entry comes
            // before anything else the initialisation logs.
            LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                        (int)ErrorCodes_e.GENERAL_APP_STARTUP, ErrorCodes_e.GENERAL_APP_STARTUP.GetErrorString());

            // add quantitation and denovo settings
            PurifierApiEnvironment.AdditionalSettings = this.AddSettings();

            // This needs to be set up early so that parameter dialogs can get this before data is available
            // which would block
            ScanViewManager = new ScanViewManager(this);

            // Setup Help
            HelpProvider.HelpRequest += new HelpRequestHandler(helpProvider_HelpRequest);
            HelpProvider.DefaultHelp = "Documents/Introduction.htm";
            // Any DXBorder without its own help topic falls back to the toolbar reference page.
            HelpProvider.SetDefaultHelpForType(typeof(DXBorder), "Documents/Reference/Toolbars.htm");

            // Registered here because later steps can change IsEnabled.
            IsEnabledChanged += new DependencyPropertyChangedEventHandler(purifierMainWindow_IsEnabledChanged);

            // yes this is a mouthful :/ but contains import stuff.
            dataPath_ = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            XmlSchemaPath = PurifierApiEnvironment.XmlSchemaDirectory;
            // This is plain concatenation with a trailing separator, so a data path of C:\App
            // gives C:\App\cache\. The cache directory logged below comes from
            // PurifierApiEnvironment, not from this field.
            cachePath_ = String.Concat(dataPath_, @"\cache\");

            // Closed cleanup is registered before Settings and the trees exist, so the handler
            // checks each member for null.
            this.Closed += new EventHandler(purifierMainWindow_Closed);

            // update splash screen
            if (System.Windows.Application.Current is App) {
                (System.Windows.Application.Current as App).SplashScreen.SplashMessage = Purifier.IDS_SPLASH_LOADING_PREFS;
            }

            // Need to initialise general settings here so the log is set up for other initialisation
            Settings = new PurifierGUISettings();

            // The whole version and licence block runs only when info logging is on for the
            // application source, which also guards the viewer creation inside it.
            if (LoggingMonitor.IsLogLevelSet(
                ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER_APP))
            {
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.GENERAL_KEY_VALUE, ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("Is Viewer mode", PurifierApiEnvironment.IsViewerMode));
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.GENERAL_KEY_VALUE, ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("Is Core GUI licensed", PurifierApiEnvironment.IsCoreGUI));
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.GENERAL_KEY_VALUE, ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("Is Search Toolbox licensed", PurifierApiEnvironment.IsSearchToolbox));
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.GENERAL_KEY_VALUE, ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("Is Quantitation Toolbox licensed", PurifierApiEnvironment.IsQuantitationToolbox));
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.GENERAL_KEY_VALUE, ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("Is Daemon Toolbox licensed", PurifierApiEnvironment.IsDaemonToolbox));
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.GENERAL_KEY_VALUE, ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("MDRO Version", PurifierApiEnvironment.MdroVersion));
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.GENERAL_KEY_VALUE, ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("PurifierAPI Version", PurifierApiEnvironment.Version));
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.GENERAL_KEY_VALUE, ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("MSQuantLib Version", PurifierApiEnvironment.MSQuantLibVersion));
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.GENERAL_KEY_VALUE, ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("msparser Version", PurifierApiEnvironment.ParserVersion));
                // This viewer instance exists only to read its ProductVersion for the log and is
                // disposed at once. It is created only when info logging is on, so normal startup
                // skips the cost.
                AxScanViewLib.AxScanViewer dummy = new AxScanViewLib.AxScanViewer();
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.GENERAL_KEY_VALUE, ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("ScanViewLib Version", dummy.ProductVersion));
                dummy.Dispose();
                dummy = null;
            }

            // The null test must come first; the || stops IsValid() from running on a null
            // reference. Failing here clears IsValid, which stops creation of the explorer trees
            // below and makes window_Loaded return before any wiring.
            if (DefaultPreferences == null || !DefaultPreferences.IsValid())
            {
                // The log entry and the on-screen warning carry the same text, built from the
                // default settings' user RST file name.
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_ERROR, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.USER_NO_PREFERENCES, ErrorCodes_e.USER_NO_PREFERENCES.GetErrorString(
                    String.Format("Preferences file {0} is not available", PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.USER_RST_FILE))));
                DisplayWarningMessage(ErrorCodes_e.USER_NO_PREFERENCES.GetErrorString(
                    String.Format("Preferences file {0} is not available", PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.USER_RST_FILE))));
                // Everything later that checks IsValid, including tree creation and window_Loaded,
                // depends on this flag.
                IsValid = false;
            }
            else if (LoggingMonitor.IsLogLevelSet(
                ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER_APP))
            {
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.GENERAL_KEY_VALUE, ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("User RST file", PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.USER_RST_FILE)));
                LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                    (int)ErrorCodes_e.GENERAL_KEY_VALUE, ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("Default Mascot server", DefaultPreferences.DefaultMascotServer.URL));
            }

            // Visual styles must be on before any Windows Forms control is created so hosted
            // controls use themed rendering.
            System.Windows.Forms.Application.EnableVisualStyles();

            // set up main window
            Width = SystemParameters.PrimaryScreenWidth;
            // These primary-screen sizes are only a starting point.
            // setWindowLocationAndSizeParameters and ShowWindowSettings may set the size and
            // position later.
            Height = SystemParameters.PrimaryScreenHeight;
            defaultTitle_ = Purifier.IDH_MASCOT_DISTILLER;

            // No project is active at startup. Handlers that read ActiveProjectManager get null
            // until a project is opened.
            ActiveProjectManager = null;

            LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                (int)ErrorCodes_e.GENERAL_KEY_VALUE,
                ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("Cache directory", PurifierApiEnvironment.CacheDirectory));

            LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.MSP_INFO, ms_loggingmonitor.Source_e.MSP_PURIFIER,
                (int)ErrorCodes_e.GENERAL_KEY_VALUE,
                ErrorCodes_e.GENERAL_KEY_VALUE.GetErrorString("XML Schema path", XmlSchemaPath));

            // Schema versions are logged from the same path logged just above.
            XmlSchemaUtils.LogSchemaVersions(XmlSchemaPath);

            // So dock items can be hidden when not active
            this.dockLayoutManager_.ShowInvisibleItems = false;

            // Set up a list of items that hide when in full screen mode
            this.AirspaceHosts = new List<WinFormsHostAirspaceAware>();

            //Initialise bindings associated with selected peak list changing
            this.MdiViewBindingHelper = new PurifierGUIMDIViewBindingHelper(this);

            // ExplorerTreesManager exists only when preferences are valid. Anything that uses it
            // must respect the same IsValid check.
            if (this.IsValid)
            {
                ExplorerTreesManager = new PurifierExplorerTreesManager(this);
            }
            // Saving stays off until there is something to save.
            IsSaveEnabled = false;

            // The menu setup comes after Settings and the explorer trees are created, so the menus
            // can read them.
            setupNewProjectMenu();
            setupOpenCloseProjectMenuItems();
            setupSavePeakListMenuItems();

            // lazy way to get this in the menu bar - could be a bit neater
            dxExportAllDenovo_.SetBinding(BarItem.ContentProperty, new Binding("ExportAllDenovoHeader") { Source = MenuHelper });
            setupExportProfileData();
            setupPrintMenutItems();
            setupRecentFilesMenuItems();

            setupEditMenu();
            setupViewMenu();
            setupProcessingMenu();
            setupAnalysisMenu();
            setupToolsMenu();
            setupWindowsMenu();
            setupHelpMenu();

            // so changes work better than binding this
            dxExitMenu_.Content = Purifier.IDM_EXIT;

            // Quantitation Header Bindings
            Binding quantitationHeaderBinding = new Binding("QuantitationProteinsHeader") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.OneWay };
            // OneWay binding: the pane caption follows QuantitationProteinsHeader whenever this
            // window raises PropertyChanged for it.
            BindingOperations.SetBinding(paneQuantitationProteinsTable_, BaseLayoutItem.CaptionProperty, quantitationHeaderBinding);

            // Warning in Windows 7 about HKCU settings being overridden
            RegistryHelper.RegistryKey_e? compatMode;
            // When the application runs in compatibility mode, the warning is always logged; the
            // dialog is shown only if it has not been dismissed.
            if (PurifierApiEnvironment.IsRunningInCompatibilityMode(out compatMode))
            {
                // The HKCU message is chosen only for an HKCU key; any other result, including
                // null, gets the HKLM message. The application directory is put into either one.
                string warning = string.Format(compatMode == RegistryHelper.RegistryKey_e.HkcuKey
                    ? Purifier.IDS_REMOVE_HKCU_WIN7_COMPAT
                    : Purifier.IDS_REMOVE_HKLM_WIN7_COMPAT, PurifierApiEnvironment.ApplicationDirectory);
                // A missing registry value reads as 0, so the warning shows until the dialog
                // records the dismissal. The dialog is given the same value name that is read
                // here.
                if (RegistryHelper.ReadInt("Settings", "DontDisplayWin7CompatWarning",
                    0, RegistryHelper.RegistryKey_e.HklmAndHkcuKey) == 0)
                {
                    // Display message box here
                    DismissableDlg dismissableDlg = new DismissableDlg("DontDisplayWin7CompatWarning", DismissableDlg.DismissableDlgMode_e.Ok) { WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen, Message = warning, Topmost = true };
                    dismissableDlg.DoShowDialog();
                }
                // Also log the message
                PurifierApiEnvironment.LoggingMonitor.LogMessage(warning, ms_loggingmonitor.Source_e.MSP_PURIFIER, ms_loggingmonitor.Level_e.MSP_WARNING, (int)ErrorCodes_e.USER_SYSTEM_CONFIGURATION_WIN7COMPAT);
            }

            // Window Settings are attached properties in the XAML. This initialised properties from settings
            ShowWindowSettings.InitialiseWindow(this);
        }

        /// <summary>
        /// Called for every progress item the default progress pump raises; this opens, reuses or
        /// skips the progress dialog.
        /// </summary>
        private void purifierMainWindow_ProgressItemRaised(object sender, PurifierProgressItemRaisedEventArgs args)
        {
            string progressItemType = PurifierProgressPump.GetDefaultProgressPump().GetProgressItemName(args.Id);
            // Progress items whose name starts with the search submission task name never open or
            // feed a dialog unless the active project is an independent multifile one. The match
            // is by prefix, so any task name that begins with that text is covered too.
            if (progressItemType.StartsWith(TaskNames.TASK_SUBMITMASCOTSEARCH) &&
                !ActiveProjectManager.IsIndependentMultifile)
            {
                return;
            }
            // Only one progress dialog is open at a time. A closed dialog is disposed and
            // replaced, and an open one takes further items through its queue.
            if (ProgressDialog == null || ProgressDialog.IsClosed)
            {
                //Dispose of the old ProgressDialogue
                if ((ProgressDialog != null) && (ProgressDialog.IsClosed))
                {
                    // The closed dialog is disposed before the reference is replaced, so its
                    // resources are released and not left unreachable.
                    ProgressDialog.Dispose();
                    ProgressDialog = null;
                }

                //Construct a new ProgressDialog
                ProgressDialog = ProgressDialogue.OpenDialog(this,
                    PurifierProgressPump.GetDefaultProgressPump().GetProgressItemDisplayName(args.Id), args.Id,
                    args.ShowCancel, args.ShowTotalProgress);
            }
            else
            {
                // if the task has a parent, then we should be tracking that parent (closing will close all the 
                // windows where tracking), otherwise track seperately
                bool? parented = PurifierProgressPump.GetDefaultProgressPump().HasParentProgressItem(args.Id);
                // An item with a parent is not queued, because the dialog tracks the parent and
                // closing it closes its child windows. A null result from HasParentProgressItem
                // counts as having no parent, so the item is queued.
                if (ProgressDialog != null && !(parented.HasValue && parented.Value))
                {
                    ProgressDialog.QueueProgressItem(args);
                }
                // otherwise do nothing - if the parent isnt tracked then the item finishes and the event used to open
                // the dialog isnt raised
            }
        }

        /// <summary>
        /// Shutdown: log the close, release the logging controller, save recent files and detach
        /// the tree panel notifier.
        /// </summary>
        private void purifierMainWindow_Closed(object sender, EventArgs e)
        {
            // Send a message to warn that we have closed
            if (LoggingMonitor != null)
            {
                ErrorCodes_e.PF_GENERIC_APP_CLOSE.LogMessage(
                    ms_loggingmonitor.Source_e.MSP_PURIFIER, "Shutting down",
                    ms_loggingmonitor.Source_e.MSP_PURIFIER);

                // Disposed after the shutdown message so that message still goes through the
                // controller.
                LoggingController.Dispose();
            }

            // Write out recent files
            if (RecentFiles != null)
            {
                // Written on close, so recent-file changes made during the session persist only if
                // the window closes normally.
                RecentFiles.WriteList();
            }

            if (activeTreePanelChangedNotifier_ != null)
            {
                activeTreePanelChangedNotifier_.Dispose();
            }
        }

        /// <summary>
        /// Called by Window_Loaded to allow hooking things up after all custom data items have been initialised.
        /// </summary>
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // When preferences were invalid ExplorerTreesManager was never created, and nearly
            // every step below uses it, so all wiring is skipped.
            if (!IsValid)
            {
                return;
            }

            // make sure the application gets focus whatever else starts - e.g. opening projects or showing
            // START page
            Activate();

            // This should be left as near the top of the method as possible for the initialisation of important
            // properties
            PurifierProperties.initProperties();

            // check MDRO logging to get any errors out
            LoggingController.WarnMDROLogging();

            // May use a none standard view on some installations
            if (ScanViewManager == null)
            {
                TICView = new PurifierTICView { parentWindow_ = this };
                RawScanViewer = new ScanViewerPane { parentWindow_ = this };

                // Both viewers get the same remote desktop mode, each bound to its own pane.
                if (IsRemoteSession)
                {
                    TICView.EnableRemoteDesktopMode(true, PaneTicScanViewer);
                    RawScanViewer.EnableRemoteDesktopMode(true, PaneRawScanViewer);

                }
                else
                {
                    TICView.EnableRemoteDesktopMode(false, PaneTicScanViewer);
                    RawScanViewer.EnableRemoteDesktopMode(false, PaneRawScanViewer);
                }

                // These hosted viewers are added to the list of controls hidden in full screen
                // mode.
                AirspaceHosts.Add(TICView);
                AirspaceHosts.Add(RawScanViewer);
            }


            // Created before the wiring below, which subscribes handlers to its events.
            PeptideQuantitationTable = new PeptidesTable();

            // hide auto panes - this needs to be in the loaded event to stop DX messing with the panes
            dockLayoutManager_.DockController.Dock(autoHideGroup_);

            // A pane that has not been placed in a group has no Parent, so the width and tab
            // layout can only be set once it is docked.
            if (paneAcquisition_.Parent != null)
            {
                // resizeable tree components
                paneAcquisition_.Parent.ItemWidth = new GridLength(225);

                // Tab header for pane is messed up by switch away from floating documents - so fix it
                paneAcquisition_.Parent.TabHeaderLayoutType = TabHeaderLayoutType.Scroll | TabHeaderLayoutType.Stretch;
            }

            // Now initialise anything that is dependent on non-XAML objects / property changes
            // link source tree selection change to things that are dependent on it
            PropertyChanged += new PropertyChangedEventHandler(this.ExplorerTreesManager.SourceTree.Purifier_PropertyChangedHandler);
            // The main window listens to the source tree, and the source tree listens to the main
            // window. Changes flow both ways, so handlers must not re-raise the same property
            // unconditionally.
            ExplorerTreesManager.SourceTree.PropertyChanged +=
                new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);

            // link precursors to precursors tree because it gets selected
            ExplorerTreesManager.SourceTree.PropertyChanged += new PropertyChangedEventHandler(this.ExplorerTreesManager.PrecursorsTree.purifier_PropertyChangedHandler);
            ExplorerTreesManager.PrecursorsTree.PropertyChanged += new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);

            //link to update 
            ExplorerTreesManager.SourceTree.PropertyChanged += new PropertyChangedEventHandler(this.ExplorerTreesManager.PeakListsTree.Purifier_PropertyChangedHandler);
            ExplorerTreesManager.SourceTree.PropertyChanged += new PropertyChangedEventHandler(this.ExplorerTreesManager.SearchResultsTree.Purifier_PropertyChangedHandler);

            //link to proteins tree
            this.ExplorerTreesManager.SourceTree.PropertyChanged += new PropertyChangedEventHandler(this.ExplorerTreesManager.ProteinsTree.Purifier_PropertyChangedHandler);

            ExplorerTreesManager.PeakListsTree.PropertyChanged +=
                new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);
            ExplorerTreesManager.ProteinsTree.PropertyChanged += new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);
            ExplorerTreesManager.SearchResultsTree.PropertyChanged += new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);
            ExplorerTreesManager.CalculatorTree.PropertyChanged += new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);

            // link selection change to calculator tree
            PropertyChanged += new PropertyChangedEventHandler(ExplorerTreesManager.CalculatorTree.Purifier_PropertyChangedHandler);

            if (ScanViewManager == null)
            {
                this.PropertyChanged += new PropertyChangedEventHandler(this.TICView.Purifier_PropertyChangedHandler);
                this.RawScanViewer.PropertyChanged += new PropertyChangedEventHandler(this.ExplorerTreesManager.SourceTree.Purifier_PropertyChangedHandler);
                this.RawScanViewer.PropertyChanged += new PropertyChangedEventHandler(this.TICView.Purifier_PropertyChangedHandler);
                this.RawScanViewer.PropertyChanged += new PropertyChangedEventHandler(this.ExplorerTreesManager.PrecursorsTree.purifier_PropertyChangedHandler);
                this.RawScanViewer.PropertyChanged += new PropertyChangedEventHandler(this.ExplorerTreesManager.PeakListsTree.Purifier_PropertyChangedHandler);
            }
            else
            {
                // With a scan view manager, the viewers follow the trees manager's property
                // changes rather than the individual trees.
                ExplorerTreesManager.PropertyChanged += new PropertyChangedEventHandler(ScanViewManager.ExplorerTreesManager_PropertyChangedHandler);
            }

            //peaklist table and main window
            peakListTable_.PropertyChanged += new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);
            // The menu helper watches the peak list table directly, so menu state follows table
            // changes without going through the window.
            peakListTable_.PropertyChanged += new PropertyChangedEventHandler(MenuHelper.PeakListsTable_PropertyChangedHandler);

            //Set current peaklist for the secondary tables and link selection changed event to notify them when it changes
            MSMSFragmentationTable.PropertyChanged += new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);
            ProteinViewTable.PropertyChanged += new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);
            DenovoGrid.PropertyChanged += new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);

            //Link proteins table to clear itself when current project is changed
            PropertyChanged += new PropertyChangedEventHandler(quantitationProteinsTable_.Purifier_PropertyChangedHandler);
            quantitationProteinsTable_.PropertyChanged += new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);

            //link the current project to the peptide table and vice versa
            //Note that the quantitation protein table is linked to the peptide table (quantitation data is structured as peptide data)
            //and provide a update available as well as a current project changed for peptide table
            PropertyChanged += new PropertyChangedEventHandler(PeptideQuantitationTable.Purifier_PropertyChangedHandler);
            // The peptide table follows both the current project and the quantitation protein
            // table, since quantitation data is held as peptide data.
            quantitationProteinsTable_.PropertyChanged += new PropertyChangedEventHandler(PeptideQuantitationTable.Purifier_PropertyChangedHandler);
            PeptideQuantitationTable.PropertyChanged += new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);

            //Set quantitation mudpit proteins header when current project is changed
            PropertyChanged += new PropertyChangedEventHandler(this.purifier_PropertyChangedHandler);

            // This should be linked now
            PropertyChanged += new PropertyChangedEventHandler(MenuHelper.mainWindow_PropertyChangedHandler);
            // Menu enable state follows the window's enable state as well as its property changes.
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(MenuHelper.mainWindow_IsEnabledChanged);

            PeakListsManager.PeakDetectionFinished +=
                new quasanix.purifier.gui.events.PeakDetectionCompletedHandler(MenuHelper.Purifier_PeakDetectionFinished);
            // PropertyChangeNotifier turns changes of the dock manager's ActiveDockItem dependency
            // property into a ValueChanged event. It is disposed on close.
            activeTreePanelChangedNotifier_ = new PropertyChangeNotifier(dockLayoutManager_, DockLayoutManager.ActiveDockItemProperty);
            activeTreePanelChangedNotifier_.ValueChanged +=
                new EventHandler(dockLayoutManager_ActiveDockItemChanged);
            // Same pattern for the active MDI item, feeding
            // dockLayoutManager__ActiveMDIPanelChanged.
            activeMDIPanelChangedNotifier_ = new PropertyChangeNotifier(dockLayoutManager_, DockLayoutManager.ActiveMDIItemProperty);
            activeMDIPanelChangedNotifier_.ValueChanged +=
                new EventHandler(dockLayoutManager__ActiveMDIPanelChanged);


            // Set this up for all controls for tooltips on middle mouse button
            this.MouseMove += new MouseEventHandler(purifierMainWindow_MouseMove);

            // now all initialised refresh current tree to have the selected item and hence other things initialised too
            this.UpdateLayout();

            // Runs after UpdateLayout so measured sizes are available when the window position and
            // size are applied.
            setWindowLocationAndSizeParameters(true);

            // need to remember window sizes after minimise/maxamise
            StateChanged += new EventHandler(this.purifierMainWindow_StateChanged);

            // make sure the global action is informed of progress
            PurifierProgressPump.GetDefaultProgressPump().ProgressItemRaised +=
                new ProgressItemRaisedEventHandler(purifierMainWindow_ProgressItemRaised);

            // set initial status of buttons
            IsNewProjectEnabled = !PurifierApiEnvironment.IsViewerMode;

            // set initial state to the DX source tree initially the prec. tree appears when needed
            ActiveTree = ExplorerTreesManager.SourceTree;

            // Toolbars are set up after ActiveTree is assigned so their initial state reflects the
            // source tree.
            setupToolbars();

            // Notify user that purifier application link is set up
            if (PurifierGUISettings.PurifierApplication != null)
            {
                LogMessage(ErrorMessagesGUI.LOG_GLOBAL_APP_LINK_SET, ms_loggingmonitor.Level_e.MSP_DEBUG);
            }

            // Clear cached button state
            GUIExtensionMethods.RequestRefresh(this);

            // clean up the splash screen
            if (System.Windows.Application.Current is App) {
                (System.Windows.Application.Current as App).SplashScreen.SplashMessage = string.Empty;
            }

            // Once we're set up check updates
            PurifierApiEnvironment.UpdateServer.CheckUpdateServer += new EventHandler(UpdateServer_CheckUpdateServer);
            // The handler is attached before the timer starts, so the first check is not missed.
            // The check starts only after the rest of the window is set up.
            PurifierApiEnvironment.UpdateServer.StartTimer(false);

            // Open any files from command line.
            // The files are opened in here so as post-laoding activity such as resizing docs etc doesn't happen.
            string[] strArgs = Environment.GetCommandLineArgs();
            if (strArgs.Length > 1 && Alphaleonis.Win32.Filesystem.File.Exists(strArgs[1]))
            {
                // Deferring to ApplicationIdle lets the remaining startup and layout work finish
                // before the project opens, so post-load resizing of documents does not act on it.
                // Index 0 is the executable path, so only the first real argument is used, and it
                // is opened only if the file exists.
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    new Action(() =>
                    {
                        OpenExistingProject(strArgs[1]);
                    }));
            }
        }
        #endregion Initialisation
    }
}
