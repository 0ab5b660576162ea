/*
 * Builds the main window entirely in code. Window events and command bindings are set up first,
 * then the bar manager and the top bar container, then menus, toolbars, status bar and docking, in
 * that order. Each menu entry is created once, registered with the bar manager and then placed in
 * menus, the main menu and toolbars as links that name it. A toolbar button and its menu entry
 * therefore share one command, one enabled state and one click handler. The result is a menu strip
 * on top, a status bar at the bottom and the dock layout filling the rest, all hosted inside the
 * bar manager.
 */
using System.Windows;
using System.Windows.Input;

using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;

using quasanix.purifier.gui.Dialogs;


namespace quasanix.purifier.gui
{
    /// <summary>
    /// Main window layout: command bindings, menus, toolbars, docked panes and status bar
    /// </summary>
    public partial class PurifierMainWindow
    {
        /// <summary>
        /// Set to this window itself at the start of InitializeComponent, so it always refers to
        /// the same object as this.
        /// </summary>
        internal PurifierMainWindow purifierMainWindow_;
        internal System.Windows.Controls.DockPanel mainDockPanel_;
        /// <summary>
        /// Central registry for every bar item and toolbar. NewButton, NewCheck, NewSubItem and
        /// NewSeparator add items to its Items collection, and NewBar adds to its Bars. Links find
        /// their item by Name among these, so it must exist before InitializeMenus runs, and each
        /// Name must be unique. The bar manager also hosts the window's whole content panel as its
        /// Child.
        /// </summary>
        internal BarManager menuAndToolbarManager_;
        /// <summary>
        /// Given the Name "menubarContainer_" and docked to the top. NewBar reads this Name for
        /// each toolbar's DockInfo, so the toolbars dock in the same strip that holds the main
        /// menu. The container must be created before InitializeToolbars runs.
        /// </summary>
        internal BarContainerControl menubarContainer_;
        /// <summary>
        /// Holds only links to the eight top-level submenus. The links are added by name at the end
        /// of InitializeMenus, in File, Edit, View, Processing, Analysis, Tools, Windows, Help
        /// order.
        /// </summary>
        internal MainMenuControl dxMainMenu_;

        /// <summary>
        /// File menu entries. Each field keeps the one item instance. The same instance may appear
        /// in several menus or toolbars through links, so changing an item here changes every place
        /// it appears.
        /// </summary>
        internal BarSubItem dxFileMenu_;
        internal BarSubItem dxNewProjectMenu_;
        internal BarButtonItem dxNewMultiFileProjectMenu_;
        internal BarButtonItem dxManageMultiFileProjectMenu_;
        internal BarButtonItem dxOpenMenu_;
        internal BarButtonItem dxCloseMenu_;
        internal BarButtonItem dxCloseAllMenu_;
        internal BarButtonItem dxSaveMenu_;
        internal BarButtonItem dxSaveAsMenu_;
        /// <summary>
        /// This submenu is also linked on the Peak View toolbar, so the four peak list format
        /// buttons under it open from both places.
        /// </summary>
        internal BarSubItem dxSavePeakListAs_;
        /// <summary>
        /// The format buttons in the three Save As submenus get no command and no click handler in
        /// this file. Whatever they do has to be attached elsewhere, by field.
        /// </summary>
        internal BarButtonItem dxSavePeakListComprehensive_;
        internal BarButtonItem dxSavePeakListMGF_;
        internal BarButtonItem dxSavePeakListDTA_;
        internal BarButtonItem dxSavePeakListMzData_;
        internal BarSubItem dxSaveCollectionAs_;
        internal BarButtonItem dxSaveCollectionComprehensive_;
        internal BarButtonItem dxSaveCollectionMGF_;
        internal BarButtonItem dxSaveCollectionDTA_;
        internal BarButtonItem dxSaveCollectionMzData_;
        internal BarSubItem dxSaveSubProjectAs_;
        internal BarButtonItem dxSaveSubProjectComprehensive_;
        internal BarButtonItem dxSaveSubProjectMGF_;
        internal BarButtonItem dxSaveSubProjectDTA_;
        internal BarButtonItem dxSaveSubProjectMzData_;
        internal BarButtonItem dxMenuExportProfileData_;
        internal BarButtonItem dxExportAllDenovo_;
        internal BarButtonItem dxMenuPrint_;
        internal BarButtonItem dxMenuPrintPreview_;
        /// <summary>
        /// Sits in the File menu between Print Preview and Exit. As a named registered item, it
        /// gives a fixed position inside that menu.
        /// </summary>
        internal BarItemSeparator dxBeforeRecentFiles_;
        internal BarButtonItem dxExitMenu_;

        internal BarSubItem dxEditMenu_;
        internal BarButtonItem dxCutMenu_;
        internal BarButtonItem dxCopyMenu_;
        internal BarButtonItem dxPasteMenu_;
        /// <summary>
        /// Delete, Copy and New Peak use ItemClick handlers rather than routed commands. No
        /// CanExecute handler decides whether they are enabled.
        /// </summary>
        internal BarButtonItem dxMenuDeletePeak_;
        internal BarButtonItem dxMenuCopyPeak_;
        internal BarButtonItem dxMenuNewPeak_;
        internal BarButtonItem dxMenuFind_;
        internal BarButtonItem dxMenuFindNext_;
        internal BarButtonItem dxMenuCopyQuantTable_;

        /// <summary>
        /// View menu items. Most are check items created without a command, so their checked state
        /// has no effect unless other code reads or handles it.
        /// </summary>
        internal BarSubItem dxViewMenu_;
        internal BarSubItem dxMenuToolbars_;
        internal BarCheckItem dxMenuTBStandard_;
        internal BarCheckItem dxMenuTBScan_;
        internal BarCheckItem dxMenuTBPeakview_;
        internal BarSubItem dxMenuExplorer_;
        internal BarCheckItem dxMenuShowAcquisition_;
        internal BarCheckItem dxMenuShowPrecursors_;
        internal BarCheckItem dxMenuShowPeakLists_;
        internal BarCheckItem dxMenuShowProteins_;
        internal BarCheckItem dxMenuShowSearches_;
        internal BarCheckItem dxMenuShowCalculator_;
        internal BarSubItem dxMenuQuantTable_;
        internal BarCheckItem dxMenuTableIndented_;
        internal BarCheckItem dxMenuTableLinked_;
        internal BarCheckItem dxMenuShowLog_;
        internal BarCheckItem dxMenuShowStatusBar_;
        internal BarCheckItem dxMenuToolbarIcons_;
        /// <summary>
        /// Home Spectrum, the two Y scale buttons, Zoom Back and Range each raise a routed command.
        /// Their enabled state follows the matching CanExecute handler bound in
        /// InitializeCommandBindings.
        /// </summary>
        internal BarButtonItem dxMenuHomeSpectrum_;
        internal BarButtonItem dxMenuYScaleUp_;
        internal BarButtonItem dxMenuYScaleDown_;
        internal BarCheckItem dxMenuAutoRangeY_;
        internal BarSubItem dxMenuDrawAs_;
        internal BarCheckItem dxMenuDrawAsSolid_;
        internal BarCheckItem dxMenuDrawAsLine_;
        internal BarButtonItem dxMenuZoomBack_;
        internal BarButtonItem dxMenuRange_;
        internal BarCheckItem dxMenuLockMassRange_;
        internal BarSubItem dxMenuSortPeakList_;
        internal BarCheckItem dxMenuSortPeakListScanId_;
        internal BarCheckItem dxMenuSortPeakListMoverZ_;
        internal BarCheckItem dxMenuSortPeakListMr_;

        internal BarSubItem dxMenuProcessing_;
        internal BarButtonItem dxMenuProcessScan_;
        internal BarButtonItem dxMenuProcessRange_;
        internal BarButtonItem dxMenuPeakDetectionAllScans_;
        internal BarButtonItem dxMenuProcessAndSearch_;
        internal BarButtonItem dxMenuDeletePeakListCollection_;
        internal BarButtonItem dxMenuCreateSummedSpectrum_;
        /// <summary>
        /// Opens the same command as dxMenuProcessingOptions_. The command is reachable both
        /// directly from the Processing menu and from inside its Processing Options submenu.
        /// </summary>
        internal BarButtonItem dxMenuEditProcessingOptions_;
        internal BarSubItem dxMenuProcessingOptionsGroup_;
        /// <summary>
        /// Header entry of the Processing Options submenu, shown above a separator. It has neither
        /// a command nor a click handler in this file.
        /// </summary>
        internal BarButtonItem dxMenuProcessingOptionsHeader_;
        internal BarItemSeparator dxProcessingOptionsHeaderSepatator_;
        internal BarButtonItem dxMenuProcessingOptions_;
        internal BarButtonItem dxMenuLoadProcOpts_;
        internal BarButtonItem dxMenuSaveProcOpts_;
        internal BarButtonItem dxMenuCallibration_;

        internal BarSubItem dxMenuAnalysis_;
        internal BarSubItem dxMenuMascotSearch_;
        internal BarButtonItem dxMenuMascotAllPeaklists_;
        internal BarButtonItem dxMenuMascotCurrentPeaklist_;
        internal BarButtonItem dxMenuMascotAllTags_;
        internal BarButtonItem dxMenuMascotCurrentTag_;
        internal BarButtonItem dxMenuMascotPeaklistAllTags_;
        internal BarSubItem dxMenuDenovoSearch_;
        internal BarButtonItem dxMenuDenovoPeakList_;
        internal BarButtonItem dxMenuDenovoTICRange_;
        internal BarButtonItem dxMenuDenovoUnassigned_;
        internal BarButtonItem dxMenuDenovoAll_;
        internal BarButtonItem dxMenuDeleteAllDenovo_;
        internal BarButtonItem dxMenuDigestProtein_;
        internal BarButtonItem dxMenuFragmentPeptide_;
        internal BarButtonItem dxMenuDisplayAnalysisInfo_;
        internal BarButtonItem dxMenuCalculateXIC_;
        /// <summary>
        /// Raises Quantitate. The Quantitation toolbar has its own separate item, tbQuantRange_,
        /// that raises the same command, so both follow one CanExecute handler.
        /// </summary>
        internal BarButtonItem dxMenuQuantitate_;
        internal BarButtonItem dxMenuDeleteQuantitation_;
        internal BarSubItem dxMenuRunReport_;
        internal BarSubItem dxMenuExportQuantitation_;
        internal BarButtonItem dxMenuExportAbbriviatedQuantXML_;
        internal BarButtonItem dxMenuExportFullQuantXML_;
        internal BarButtonItem dxMenuExportStatsReport_;

        internal BarSubItem dxMenuTools_;
        internal BarButtonItem dxMenuDatasetInfo_;
        internal BarButtonItem dxMenuPreferences_;
        internal BarSubItem dxMenuLog_;
        internal BarButtonItem dxMenuClearLogWindow_;
        internal BarButtonItem dxMenuOpenLogFile_;
        internal BarButtonItem dxMenuDeleteLogFile_;
        internal BarButtonItem dxMenuLoggingPreferences_;
        internal BarButtonItem dxMenuExternalServers_;
        /// <summary>
        /// Wired to a click handler, not a routed command, so this entry is never disabled by
        /// command routing.
        /// </summary>
        internal BarButtonItem dxMenuClearCaches_;
        internal BarButtonItem dxMenuFormatOptions_;
        internal BarButtonItem dxMenuReportingOptions_;

        internal BarSubItem dxMenuWindows_;
        internal BarButtonItem dxMenuCascade_;
        internal BarButtonItem dxMenuTileHorizontally_;
        internal BarButtonItem dxMenuTileVertically_;
        internal BarButtonItem dxMenuArrangeIcons_;
        /// <summary>
        /// Also linked on the Scan toolbar, so toggling it in either place changes the same check
        /// item.
        /// </summary>
        internal BarCheckItem dxMenuAutoArrange_;

        internal BarSubItem dxMenuHelp_;
        internal BarButtonItem dxMenuLaunchHelp_;
        internal BarButtonItem dxMenuEnterSerial_;
        internal BarButtonItem dxMenuEnterLic_;
        internal BarButtonItem dxMenuCheckForUpdates_;
        internal BarButtonItem dxMenuAbout_;

        /// <summary>
        /// Toolbar fields hold links, not items. Each link points by name at a menu item created in
        /// InitializeMenus, so the toolbar button shares that item's command, caption and state.
        /// </summary>
        internal Bar dxStandardToolBar_;
        internal BarSubItemLink tbNewProject_;
        internal BarButtonItemLink tbOpenProject_;
        internal BarButtonItemLink tbCloseProject_;
        internal BarButtonItemLink tbSaveProject_;
        internal BarButtonItemLink tbCut_;
        internal BarButtonItemLink tbCopy_;
        internal BarButtonItemLink tbPaste_;
        internal BarButtonItemLink tbPrint_;
        internal BarButtonItemLink tbHelp_;
        internal BarButtonItemLink tbPreferences_;

        internal Bar dxScanToolBar_;
        internal BarButtonItemLink tbHomSpectrum_;
        internal BarCheckItemLink tbLockMassRange_;
        internal BarButtonItemLink tbRange_;
        internal BarButtonItemLink tbYScaleUp_;
        /// <summary>
        /// Link to the Y Scale Down menu item. It carries that item's command and its command
        /// parameter.
        /// </summary>
        internal BarButtonItemLink tbUScaleDown_;
        internal BarButtonItemLink tbZoomBack_;
        /// <summary>
        /// Check link to the Windows menu's Auto Arrange item, placed on the Scan toolbar.
        /// </summary>
        internal BarCheckItemLink tbAutoArrange_;
        internal BarButtonItemLink tbProcessScan_;
        internal BarButtonItemLink tbProcessRange_;
        internal BarButtonItemLink tbProcessAllScans_;
        internal BarButtonItemLink tbProcessingOptions_;

        internal Bar dxPeakviewToolbar_;
        internal BarButtonItemLink tbNewPeak_;
        internal BarButtonItemLink tbDeletePeak_;
        internal BarButtonItemLink tbCopyPeak_;
        internal BarSubItemLink tbSavePeakListAs_;
        internal BarButtonItemLink tbMascotCurrentPeaklist_;
        internal BarButtonItemLink tbMascotAllPeaklists_;
        internal BarButtonItemLink tbDigestProtein_;
        internal BarButtonItemLink tbFragmentPeptide_;
        internal BarButtonItemLink tbDenovoPeakList_;
        internal BarButtonItemLink tbDenovoTICRange_;
        internal BarButtonItemLink tbDenovoAll_;

        /// <summary>
        /// This toolbar holds two items of its own, not links to menu items. They exist only here.
        /// </summary>
        internal Bar dxQuantToolbar_;
        internal BarButtonItem tbQuantRange_;
        internal BarButtonItem tbQuantAll_;

        /// <summary>
        /// Status bar with three entries in fixed order: main text item, progress bar, location
        /// item.
        /// </summary>
        internal System.Windows.Controls.Primitives.StatusBar statusBar_;
        internal System.Windows.Controls.Primitives.StatusBarItem mainStatusBar_;
        /// <summary>
        /// A plain progress bar placed directly in the status bar's items. The status bar wraps it
        /// in its own item container.
        /// </summary>
        internal System.Windows.Controls.ProgressBar progressBar1;
        internal System.Windows.Controls.Primitives.StatusBarItem statusBarLocation_;

        /// <summary>
        /// Docking host. Its root is a vertical group with the quantitation table above the
        /// document area, and it has two auto-hide groups docked left and bottom.
        /// </summary>
        internal DockLayoutManager dockLayoutManager_;
        internal LayoutGroup mainLayoutGroup_;
        internal LayoutGroup tablesLayoutGroup_;
        /// <summary>
        /// The only pane in the upper table group. It holds the quantitation proteins table.
        /// </summary>
        internal LayoutPanel paneQuantitationProteinsTable_;
        internal ProteinsTable quantitationProteinsTable_;
        internal LayoutGroup mdiLayoutGroup_;
        /// <summary>
        /// Document area shown in MDI style. The six document panels are child windows inside this
        /// group, not tabs.
        /// </summary>
        internal DocumentGroup mdiGroup_;
        internal DocumentPanel paneTicScanViewer_;
        internal System.Windows.Controls.Grid ticScanViewGrid_;
        internal DocumentPanel paneRawScanViewer_;
        internal System.Windows.Controls.Grid rawScanViewGrid_;
        internal DocumentPanel panePeakListTable_;
        internal PeakListTable peakListTable_;
        internal DocumentPanel paneMSMSFragmentationTables_;
        internal FragmentIonsPanel msmsFragmentationPanel_;
        internal DocumentPanel paneDenovoFragmentationTables_;
        internal DenovoGrid denovoFragmentationPanel_;
        internal DocumentPanel paneProteinDigestTable_;
        internal ProteinViewPanel proteinViewPanel_;
        /// <summary>
        /// Left auto-hide group. It holds six panes created with captions only in this file.
        /// </summary>
        internal AutoHideGroup autoHideGroup_;
        internal LayoutPanel paneAcquisition_;
        internal LayoutPanel panePrecursors_;
        internal LayoutPanel panePeakLists_;
        internal LayoutPanel paneProteins_;
        internal LayoutPanel paneSearchResults_;
        internal LayoutPanel paneCalculator_;
        /// <summary>
        /// Bottom auto-hide group. Its only pane is the log pane.
        /// </summary>
        internal AutoHideGroup autoHideGroup2_;
        internal LayoutPanel paneLog_;


        /// <summary>
        /// Builds the window: event handlers, command bindings, menus, toolbars,
        /// docked panes and the status bar
        /// </summary>
        private void InitializeComponent()
        {
            purifierMainWindow_ = this;
            AllowDrop = true;
            Loaded += window_Loaded;
            Closing += window_Closing;
            Activated += purifierMainWindow__Activated;
            Drop += purifierMainWindow__Drop;

            InitializeCommandBindings();

            mainDockPanel_ = new System.Windows.Controls.DockPanel();
            menuAndToolbarManager_ = new BarManager();
            menubarContainer_ = new BarContainerControl { Name = "menubarContainer_", ContainerType = BarContainerType.Top };
            dxMainMenu_ = new MainMenuControl();
            menubarContainer_.Content = dxMainMenu_;

            InitializeMenus();
            InitializeToolbars();
            InitializeStatusBar();
            InitializeDocking();

            System.Windows.Controls.DockPanel contentPanel = new System.Windows.Controls.DockPanel();
            System.Windows.Controls.DockPanel.SetDock(menubarContainer_, System.Windows.Controls.Dock.Top);
            System.Windows.Controls.DockPanel.SetDock(statusBar_, System.Windows.Controls.Dock.Bottom);
            contentPanel.Children.Add(menubarContainer_);
            contentPanel.Children.Add(statusBar_);
            contentPanel.Children.Add(dockLayoutManager_);

            menuAndToolbarManager_.Child = contentPanel;
            mainDockPanel_.Children.Add(menuAndToolbarManager_);
            Content = mainDockPanel_;
        }

        /// <summary>
        /// Registers every routed command the menus use with the window. Each binding pairs an
        /// Executed handler with a CanExecute handler. Command sources such as menu items find the
        /// binding by routing up from focus to the window, and they are enabled only while
        /// CanExecute reports true. It runs before the menus are built, so the bindings are in
        /// place when items are first shown.
        /// </summary>
        private void InitializeCommandBindings()
        {
            // One binding per command. Binding the same command twice would make WPF call the
            // first matching binding only, so each command appears once here.
            CommandBindings.Add(new CommandBinding(PurifierCommands.FindNext, FindNextCommandBinding_Executed, CommandBinding_CanExecuteFindNext));
            CommandBindings.Add(new CommandBinding(PurifierCommands.YScaleUp, YScaleUpCommand_Executed, CommandBinding_CanExecuteYScaleUp));
            CommandBindings.Add(new CommandBinding(PurifierCommands.YScaleDown, YScaleDownCommand_Executed, CommandBinding_CanExecuteYScaleDown));
            CommandBindings.Add(new CommandBinding(PurifierCommands.HomeSpectrum, HomeSpectrumCommand_Executed, CommandBinding_CanExecuteHomeSpectrum));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ZoomBack, ZoomBackCommand_Executed, CommandBinding_CanExecuteZoomBack));
            CommandBindings.Add(new CommandBinding(PurifierCommands.DisplayRange, DisplayRangeCommand_Executed, CommandBinding_CanExecuteDisplayRange));
            CommandBindings.Add(new CommandBinding(PurifierCommands.SortPeakListsTree, SortPeakListsTreeCommand_Executed, CommandBinding_CanExecuteSortPeakListsTree));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ProcessAllScans, ProcessAllScansCommand_Executed, CommandBinding_CanExecuteProcessAllScans));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ProcessScan, ProcessScanCommand_Executed, CommandBinding_CanExecuteProcessScan));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ProcessScanRange, ProcessScanRangeCommand_Executed, CommandBinding_CanExecuteProcessScanRange));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ProcessAndSearch, processAndSearchCommand_Executed, commandBinding_CanExecuteProcessAndSearch));
            CommandBindings.Add(new CommandBinding(PurifierCommands.DeletePeakLists, DeletePeakListsCommand_Executed, CommandBinding_CanExecuteDeletePeakLists));
            CommandBindings.Add(new CommandBinding(PurifierCommands.CreateSummedSpectrum, createSummedSpectrumCommand_Executed, commandBinding_CanExecuteCreateSummedSpectrum));
            CommandBindings.Add(new CommandBinding(PurifierCommands.EditProcessingOptions, EditProcessingOptionsCommand_Executed, CommandBinding_CanExecuteEditProcessingOptions));
            CommandBindings.Add(new CommandBinding(PurifierCommands.LoadProcessingOptions, loadProcessingOptionsCommand_Executed, commandBinding_CanExecuteLoadProcessingOptions));
            CommandBindings.Add(new CommandBinding(PurifierCommands.MascotSearchAllPeakLists, MascotSearchAllPeakListsCommand_Executed, CommandBinding_CanExecuteMascotSearchAllPeakLists));
            CommandBindings.Add(new CommandBinding(PurifierCommands.MascotSearchCurrentPeakList, MascotSearchCurrentPeakListCommand_Executed, CommandBinding_CanExecuteMascotSearchCurrentPeakList));
            CommandBindings.Add(new CommandBinding(PurifierCommands.DatasetInfo, DatasetInfoCommand_Executed, CommandBinding_CanExecuteDatasetInfo));
            CommandBindings.Add(new CommandBinding(PurifierCommands.Preferences, PreferencesCommand_Executed, CommandBinding_CanExecutePreferences));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ClearLogWindow, ClearLogWindowCommand_Executed, CommandBinding_CanExecuteClearLogWindow));
            CommandBindings.Add(new CommandBinding(PurifierCommands.OpenLogFile, OpenLogFileCommand_Executed, CommandBinding_CanExecuteOpenLogFile));
            CommandBindings.Add(new CommandBinding(PurifierCommands.DeleteLogFile, DeleteLogFileCommand_Executed, CommandBinding_CanExecuteDeleteLogFile));
            CommandBindings.Add(new CommandBinding(PurifierCommands.LoggingPreferences, LoggingPreferencesCommand_Executed, CommandBinding_CanExecuteLoggingPreferences));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ExternalServers, ExternalServersCommand_Executed, CommandBinding_CanExecuteExternalServers));
            CommandBindings.Add(new CommandBinding(PurifierCommands.Cascade, CascadeCommand_Executed, CommandBinding_CanExecuteCascade));
            CommandBindings.Add(new CommandBinding(PurifierCommands.TileHorizontally, TileHorizontallyCommand_Executed, CommandBinding_CanExecuteTileHorizontally));
            CommandBindings.Add(new CommandBinding(PurifierCommands.TileVertically, TileVerticallyCommand_Executed, CommandBinding_CanExecuteTileVertically));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ArrangeIcons, ArrangeIconsCommand_Executed, CommandBinding_CanExecuteArrangeIcons));
            CommandBindings.Add(new CommandBinding(PurifierCommands.CloseProject, CloseProjectCommand_Executed, CommandBinding_CanExecuteCloseProject));
            // Exit in the File menu raises this command, so closing from the menu goes through
            // these handlers rather than straight to Close.
            CommandBindings.Add(new CommandBinding(PurifierCommands.CloseApplication, closeApplicationCommand_Executed, commandBinding_CloseApplication));
            // Cut is bound to a program-specific command, unlike Copy and Paste below, which use
            // the standard application commands.
            CommandBindings.Add(new CommandBinding(PurifierCommands.CutPeak, CutPeakCommand_Executed, CommandBindings_CanExecuteCutPeak));
            CommandBindings.Add(new CommandBinding(PurifierCommands.CloseAll, closeAllCommand_Executed, commandBinding_CanExecuteCloseAll));
            CommandBindings.Add(new CommandBinding(PurifierCommands.SaveProcessingOptions, saveProcessingOptionsCommand_Executed, commandBinding_SaveProcessingOptionsCommand));
            CommandBindings.Add(new CommandBinding(PurifierCommands.Callibration, callibrationCommand_Executed, commandBinding_CanExecuteCallibration));
            CommandBindings.Add(new CommandBinding(PurifierCommands.NewMultiFileProject, newMultiFileProjectCommand_Executed, commandBinding_CanExecuteNewMultiFileProject));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ManageMultFileProject, manageMultFileProjectCommand_Executed, commandBinding_CanExecuteManageMultFileProject));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ExportAllDenovo, ExportAllDenovoCommand_Executed, CommandBinding_CanExecuteExportAllDenovo));
            CommandBindings.Add(new CommandBinding(PurifierCommands.DigestProtein, DigestProtein_Executed, CommandBinding_CanExecuteDigestProtein));
            CommandBindings.Add(new CommandBinding(PurifierCommands.FragmentPeptide, FragmentPeptide_Executed, CommandBinding_CanExecuteFragmentPeptide));
            CommandBindings.Add(new CommandBinding(PurifierCommands.MascotSearchAllTags, MascotSearchAllTags_Executed, CommandBinding_CanExecuteMascotSearchAllTags));
            CommandBindings.Add(new CommandBinding(PurifierCommands.SearchCurrentTag, SearchCurrentTagCommand_Executed, CommandBinding_CanExecuteSearchCurrentTag));
            CommandBindings.Add(new CommandBinding(PurifierCommands.PeaklistSearchAllTags, PeaklistSearchAllTagsCommand_Executed, CommandBinding_CanExecutePeaklistSearchAllTags));
            CommandBindings.Add(new CommandBinding(PurifierCommands.DenovoAllPeaklists, DenovoAllPeaklistsCommand_Executed, CommandBinding_CanExecuteDenovoAllPeaklists));
            CommandBindings.Add(new CommandBinding(PurifierCommands.DenovoTICRange, DenovoTICRangeCommand_Executed, CommandBinding_CanExecuteDenovoTICRange));
            CommandBindings.Add(new CommandBinding(PurifierCommands.DenovoCurrentPeaklist, DenovoCurrentPeaklistCommand_Executed, CommandBinding_CanExecuteDenovoCurrentPeaklist));
            CommandBindings.Add(new CommandBinding(PurifierCommands.DenovoAllUnassigned, DenovoAllUnassignedCommand_Executed, CommandBinding_CanExecuteDenovoAllUnassigned));
            CommandBindings.Add(new CommandBinding(PurifierCommands.DeleteAllDenovo, DeleteAllDenovoCommand_Executed, CommandBinding_CanExecuteDeleteAllDenovo));
            CommandBindings.Add(new CommandBinding(PurifierCommands.DisplayAnalysisInfo, DisplayAnalysisInfoCommand_Executed, CommandBinding_CanExecuteDisplayAnalysisInfo));
            CommandBindings.Add(new CommandBinding(PurifierCommands.CopyQuantitationTable, CopyQuantitationTableCommand_Executed, CommmandBinding_CanExecuteCopyQuantitationTable));
            CommandBindings.Add(new CommandBinding(PurifierCommands.CalculateXIC, CalculateXICCommand_Executed, CommandBinding_CanExecuteCalculateXIC));
            CommandBindings.Add(new CommandBinding(PurifierCommands.Quantitate, QuantitateCommand_Executed, CommandBinding_CanExecuteQuantitate));
            CommandBindings.Add(new CommandBinding(PurifierCommands.DeleteQuantitationResults, DeleteQuantitationResultsCommand_Executed, CommandBinding_CanExecuteDeleteQuantitationResults));
            // Quantitate and QuantitateAll share one CanExecute handler, so both are enabled or
            // disabled together.
            CommandBindings.Add(new CommandBinding(PurifierCommands.QuantitateAll, QuantitateAllCommand_Executed, CommandBinding_CanExecuteQuantitate));
            // Both XML export commands share one CanExecute handler, so the abbreviated and
            // complete exports are always enabled together.
            CommandBindings.Add(new CommandBinding(PurifierCommands.ExportAbbreviatedXML, ExportAbbreviatedXMLCommand_Executed, CommandBinding_CanExecuteExportQuantXML));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ExportCompleteXML, ExportCompleteXMLCommand_Executed, CommandBinding_CanExecuteExportQuantXML));
            CommandBindings.Add(new CommandBinding(PurifierCommands.EnterLicenceData, EnterLicenceDataCommand_Executed, CommandBinding_CanExecuteEnterLicenceData));
            CommandBindings.Add(new CommandBinding(PurifierCommands.EnterSerialNumber, EnterSerialNumberCommand_Executed, CommandBinding_CanExecuteEnterSerialNumber));
            CommandBindings.Add(new CommandBinding(PurifierCommands.CheckForUpdates, CheckForUpdatesCommand_Executed, CommandBinding_CanExecuteCheckForUpdates));
            CommandBindings.Add(new CommandBinding(PurifierCommands.FormatOptions, FormatOptionsCommand_Executed, CommandBinding_CanExecuteFormatOptions));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ExportStatisticsReport, ExportStatisticsReportCommand_Executed, CommandBinding_CanExecuteExportStatisticsReport));
            CommandBindings.Add(new CommandBinding(PurifierCommands.RunReport, RunReportCommand_Executed, CommandBinding_CanExecuteRunReport));
            CommandBindings.Add(new CommandBinding(PurifierCommands.ReportingOptions, ReportingOptionsCommand_Executed, CommandBinding_CanExecuteReportingOptions));
            // Standard application commands carry their usual key gestures, such as Ctrl+O for
            // Open. These bindings therefore also answer those shortcuts anywhere within the
            // window.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, openCommandBinding_Executed, commandBinding_CanExecuteOpen));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, saveCommandBinding_Executed, commandBinding_CanExecuteSave));
            // Print and Print Preview run different handlers but share one CanExecute, so both
            // menu entries are always enabled together.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, printCommandBinding_Executed, commandBinding_CanExecutePrint));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.PrintPreview, printPreviewCommandBinding_Executed, commandBinding_CanExecutePrint));
            // Routed from the focused element upward. A focused control that handles Copy or Paste
            // itself, such as a text box, acts first, and the window binding sees the command only
            // otherwise.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopyCommandBinding_Executed, CommandBinding_CanExecuteCopy));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, saveAsCommand_Executed, commandBinding_CanExecuteSaveAs));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, PasteCommand_Executed, CommandBinding_CanExecutePaste));
        }

        /// <summary>
        /// Creates every menu item and builds the menu tree. Within each section, items are created
        /// first and then placed with AddItems; the argument order is the display order. It needs
        /// menuAndToolbarManager_ to exist, because every New* helper registers with it. It must
        /// finish before InitializeToolbars, which links to these items by name.
        /// </summary>
        private void InitializeMenus()
        {
            // File
            dxFileMenu_ = NewSubItem("dxFileMenu_", "File");
            // A submenu whose two entries are linked below. The same submenu also appears as the
            // first Standard toolbar button.
            dxNewProjectMenu_ = NewSubItem("dxNewProjectMenu_", "New Project");
            dxNewMultiFileProjectMenu_ = NewButton("dxNewMultiFileProjectMenu_", "Multi-File Project...", PurifierCommands.NewMultiFileProject);
            dxManageMultiFileProjectMenu_ = NewButton("dxManageMultiFileProjectMenu_", "Manage Multi-File Project...", PurifierCommands.ManageMultFileProject);
            // Items given a command take their enabled state from that command's CanExecute
            // binding. Items created without one stay enabled unless other code changes them.
            dxOpenMenu_ = NewButton("dxOpenMenu_", "Open...", ApplicationCommands.Open);
            dxCloseMenu_ = NewButton("dxCloseMenu_", "Close", PurifierCommands.CloseProject);
            dxCloseAllMenu_ = NewButton("dxCloseAllMenu_", "Close All", PurifierCommands.CloseAll);
            dxSaveMenu_ = NewButton("dxSaveMenu_", "Save", ApplicationCommands.Save);
            dxSaveAsMenu_ = NewButton("dxSaveAsMenu_", "Save As...", ApplicationCommands.SaveAs);
            dxSavePeakListAs_ = NewSubItem("dxSavePeakListAs_", "Save Peak List As");
            // The same four captions appear in three submenus. Each is a separate item with its
            // own unique Name, because links find items by Name.
            dxSavePeakListComprehensive_ = NewButton("dxSavePeakListComprehensive_", "Comprehensive...");
            dxSavePeakListMGF_ = NewButton("dxSavePeakListMGF_", "MGF...");
            dxSavePeakListDTA_ = NewButton("dxSavePeakListDTA_", "DTA...");
            dxSavePeakListMzData_ = NewButton("dxSavePeakListMzData_", "mzData...");
            dxSaveCollectionAs_ = NewSubItem("dxSaveCollectionAs_", "Save Collection As");
            dxSaveCollectionComprehensive_ = NewButton("dxSaveCollectionComprehensive_", "Comprehensive...");
            dxSaveCollectionMGF_ = NewButton("dxSaveCollectionMGF_", "MGF...");
            dxSaveCollectionDTA_ = NewButton("dxSaveCollectionDTA_", "DTA...");
            dxSaveCollectionMzData_ = NewButton("dxSaveCollectionMzData_", "mzData...");
            dxSaveSubProjectAs_ = NewSubItem("dxSaveSubProjectAs_", "Save Sub-Project As");
            dxSaveSubProjectComprehensive_ = NewButton("dxSaveSubProjectComprehensive_", "Comprehensive...");
            dxSaveSubProjectMGF_ = NewButton("dxSaveSubProjectMGF_", "MGF...");
            dxSaveSubProjectDTA_ = NewButton("dxSaveSubProjectDTA_", "DTA...");
            dxSaveSubProjectMzData_ = NewButton("dxSaveSubProjectMzData_", "mzData...");
            dxMenuExportProfileData_ = NewButton("dxMenuExportProfileData_", "Export Profile Data...");
            dxExportAllDenovo_ = NewButton("dxExportAllDenovo_", "Export All De Novo Results...", PurifierCommands.ExportAllDenovo);
            dxMenuPrint_ = NewButton("dxMenuPrint_", "Print...", ApplicationCommands.Print);
            dxMenuPrintPreview_ = NewButton("dxMenuPrintPreview_", "Print Preview", ApplicationCommands.PrintPreview);
            dxBeforeRecentFiles_ = NewSeparator("dxBeforeRecentFiles_");
            dxExitMenu_ = NewButton("dxExitMenu_", "Exit", PurifierCommands.CloseApplication);

            // Fills the three Save As submenus before placing everything in File. Since links name
            // items rather than copy them, the order of these calls does not change what the menus
            // show.
            AddItems(dxNewProjectMenu_, dxNewMultiFileProjectMenu_, dxManageMultiFileProjectMenu_);
            AddItems(dxSavePeakListAs_, dxSavePeakListComprehensive_, dxSavePeakListMGF_, dxSavePeakListDTA_, dxSavePeakListMzData_);
            AddItems(dxSaveCollectionAs_, dxSaveCollectionComprehensive_, dxSaveCollectionMGF_, dxSaveCollectionDTA_, dxSaveCollectionMzData_);
            AddItems(dxSaveSubProjectAs_, dxSaveSubProjectComprehensive_, dxSaveSubProjectMGF_, dxSaveSubProjectDTA_, dxSaveSubProjectMzData_);
            // Sets the File menu's top-down order, from New Project through the separator to Exit.
            AddItems(dxFileMenu_, dxNewProjectMenu_, dxOpenMenu_, dxCloseMenu_, dxCloseAllMenu_, dxSaveMenu_, dxSaveAsMenu_,
                     dxSavePeakListAs_, dxSaveCollectionAs_, dxSaveSubProjectAs_, dxMenuExportProfileData_, dxExportAllDenovo_,
                     dxMenuPrint_, dxMenuPrintPreview_, dxBeforeRecentFiles_, dxExitMenu_);

            // Edit
            dxEditMenu_ = NewSubItem("dxEditMenu_", "Edit");
            // Cut uses PurifierCommands.CutPeak, while Copy and Paste use the standard application
            // commands. The three entries follow different CanExecute handlers.
            dxCutMenu_ = NewButton("dxCutMenu_", "Cut", PurifierCommands.CutPeak);
            dxCopyMenu_ = NewButton("dxCopyMenu_", "Copy", ApplicationCommands.Copy);
            dxPasteMenu_ = NewButton("dxPasteMenu_", "Paste", ApplicationCommands.Paste);
            dxMenuDeletePeak_ = NewButton("dxMenuDeletePeak_", "Delete Peak");
            // Delete Peak, Copy Peak, New Peak and Find are driven by ItemClick. These handlers
            // run on every click, including clicks on their toolbar links.
            dxMenuDeletePeak_.ItemClick += DeletePeak__Click;
            dxMenuCopyPeak_ = NewButton("dxMenuCopyPeak_", "Copy Peak");
            dxMenuCopyPeak_.ItemClick += CopyPeak__Click;
            dxMenuNewPeak_ = NewButton("dxMenuNewPeak_", "New Peak");
            dxMenuNewPeak_.ItemClick += newPeak__Click;
            dxMenuFind_ = NewButton("dxMenuFind_", "Find...");
            dxMenuFind_.ItemClick += Find__Click;
            // Find Next is a routed command, unlike Find above. It is enabled only while
            // CommandBinding_CanExecuteFindNext allows it.
            dxMenuFindNext_ = NewButton("dxMenuFindNext_", "Find Next", PurifierCommands.FindNext);
            dxMenuCopyQuantTable_ = NewButton("dxMenuCopyQuantTable_", "Copy Quantitation Table", PurifierCommands.CopyQuantitationTable);

            AddItems(dxEditMenu_, dxCutMenu_, dxCopyMenu_, dxPasteMenu_, dxMenuDeletePeak_, dxMenuCopyPeak_, dxMenuNewPeak_,
                     dxMenuFind_, dxMenuFindNext_, dxMenuCopyQuantTable_);

            // View
            dxViewMenu_ = NewSubItem("dxViewMenu_", "View");
            // Nested View submenus for toolbars, explorer panes, the quantitation table, drawing
            // style and peak list sorting. They are all filled by AddItems further down.
            dxMenuToolbars_ = NewSubItem("dxMenuToolbars_", "Toolbars");
            dxMenuTBStandard_ = NewCheck("dxMenuTBStandard_", "Standard");
            dxMenuTBScan_ = NewCheck("dxMenuTBScan_", "Scan");
            dxMenuTBPeakview_ = NewCheck("dxMenuTBPeakview_", "Peak View");
            dxMenuExplorer_ = NewSubItem("dxMenuExplorer_", "Explorer");
            dxMenuShowAcquisition_ = NewCheck("dxMenuShowAcquisition_", "Acquisition");
            dxMenuShowPrecursors_ = NewCheck("dxMenuShowPrecursors_", "Precursors");
            dxMenuShowPeakLists_ = NewCheck("dxMenuShowPeakLists_", "Peak Lists");
            dxMenuShowProteins_ = NewCheck("dxMenuShowProteins_", "Proteins");
            dxMenuShowSearches_ = NewCheck("dxMenuShowSearches_", "Search Results");
            dxMenuShowCalculator_ = NewCheck("dxMenuShowCalculator_", "Calculator");
            dxMenuQuantTable_ = NewSubItem("dxMenuQuantTable_", "Quantitation Table");
            dxMenuTableIndented_ = NewCheck("dxMenuTableIndented_", "Indented");
            dxMenuTableLinked_ = NewCheck("dxMenuTableLinked_", "Linked");
            dxMenuShowLog_ = NewCheck("dxMenuShowLog_", "Log");
            dxMenuShowStatusBar_ = NewCheck("dxMenuShowStatusBar_", "Status Bar");
            dxMenuToolbarIcons_ = NewCheck("dxMenuToolbarIcons_", "Toolbar Icons");
            dxMenuHomeSpectrum_ = NewButton("dxMenuHomeSpectrum_", "Home Spectrum", PurifierCommands.HomeSpectrum);
            dxMenuYScaleUp_ = NewButton("dxMenuYScaleUp_", "Y Scale Up", PurifierCommands.YScaleUp);
            dxMenuYScaleDown_ = NewButton("dxMenuYScaleDown_", "Y Scale Down", PurifierCommands.YScaleDown);
            // The two Y scale commands each receive a parameter, FtUp or FtDown. Their Executed
            // handlers can read it from the event's Parameter. The parameter also travels with the
            // Scan toolbar links, since those share the same items.
            dxMenuYScaleUp_.CommandParameter = FtUp;
            dxMenuYScaleDown_.CommandParameter = FtDown;
            dxMenuAutoRangeY_ = NewCheck("dxMenuAutoRangeY_", "Auto Range Y");
            dxMenuDrawAs_ = NewSubItem("dxMenuDrawAs_", "Draw As");
            dxMenuDrawAsSolid_ = NewCheck("dxMenuDrawAsSolid_", "Solid");
            dxMenuDrawAsLine_ = NewCheck("dxMenuDrawAsLine_", "Line");
            dxMenuZoomBack_ = NewButton("dxMenuZoomBack_", "Zoom Back", PurifierCommands.ZoomBack);
            dxMenuRange_ = NewButton("dxMenuRange_", "Range...", PurifierCommands.DisplayRange);
            dxMenuLockMassRange_ = NewCheck("dxMenuLockMassRange_", "Lock Mass Range");
            dxMenuSortPeakList_ = NewSubItem("dxMenuSortPeakList_", "Sort Peak Lists");
            // All three sort choices raise the same command, each with its sort order as the
            // parameter. The checks are not grouped, so keeping only one checked is left to the
            // command handlers.
            dxMenuSortPeakListScanId_ = NewCheck("dxMenuSortPeakListScanId_", "Scan ID", PurifierCommands.SortPeakListsTree);
            dxMenuSortPeakListMoverZ_ = NewCheck("dxMenuSortPeakListMoverZ_", "m/z", PurifierCommands.SortPeakListsTree);
            dxMenuSortPeakListMr_ = NewCheck("dxMenuSortPeakListMr_", "Mr", PurifierCommands.SortPeakListsTree);
            dxMenuSortPeakListScanId_.CommandParameter = SortScanID;
            dxMenuSortPeakListMoverZ_.CommandParameter = SortMZ;
            dxMenuSortPeakListMr_.CommandParameter = SortMr;

            // Fills the View submenus before listing them in the View menu. Toolbar Icons, Home
            // Spectrum, the Y scale buttons and the rest sit directly in the View menu after the
            // three submenus.
            AddItems(dxMenuToolbars_, dxMenuTBStandard_, dxMenuTBScan_, dxMenuTBPeakview_);
            AddItems(dxMenuExplorer_, dxMenuShowAcquisition_, dxMenuShowPrecursors_, dxMenuShowPeakLists_, dxMenuShowProteins_,
                     dxMenuShowSearches_, dxMenuShowCalculator_);
            AddItems(dxMenuQuantTable_, dxMenuTableIndented_, dxMenuTableLinked_);
            AddItems(dxMenuDrawAs_, dxMenuDrawAsSolid_, dxMenuDrawAsLine_);
            AddItems(dxMenuSortPeakList_, dxMenuSortPeakListScanId_, dxMenuSortPeakListMoverZ_, dxMenuSortPeakListMr_);
            AddItems(dxViewMenu_, dxMenuToolbars_, dxMenuExplorer_, dxMenuQuantTable_, dxMenuShowLog_, dxMenuShowStatusBar_,
                     dxMenuToolbarIcons_, dxMenuHomeSpectrum_, dxMenuYScaleUp_, dxMenuYScaleDown_, dxMenuAutoRangeY_,
                     dxMenuDrawAs_, dxMenuZoomBack_, dxMenuRange_, dxMenuLockMassRange_, dxMenuSortPeakList_);

            // Processing
            dxMenuProcessing_ = NewSubItem("dxMenuProcessing_", "Processing");
            // The first three processing entries are also linked on the Scan toolbar, so they
            // share these items' commands and enabled state.
            dxMenuProcessScan_ = NewButton("dxMenuProcessScan_", "Process Scan", PurifierCommands.ProcessScan);
            dxMenuProcessRange_ = NewButton("dxMenuProcessRange_", "Process Range", PurifierCommands.ProcessScanRange);
            dxMenuPeakDetectionAllScans_ = NewButton("dxMenuPeakDetectionAllScans_", "Process All Scans", PurifierCommands.ProcessAllScans);
            dxMenuProcessAndSearch_ = NewButton("dxMenuProcessAndSearch_", "Process and Search", PurifierCommands.ProcessAndSearch);
            dxMenuDeletePeakListCollection_ = NewButton("dxMenuDeletePeakListCollection_", "Delete Peak Lists", PurifierCommands.DeletePeakLists);
            dxMenuCreateSummedSpectrum_ = NewButton("dxMenuCreateSummedSpectrum_", "Create Summed Spectrum", PurifierCommands.CreateSummedSpectrum);
            dxMenuEditProcessingOptions_ = NewButton("dxMenuEditProcessingOptions_", "Processing Options...", PurifierCommands.EditProcessingOptions);
            // Submenu holding a header, a separator and an Edit entry. Its Edit entry raises the
            // same command as the Processing Options entry above it.
            dxMenuProcessingOptionsGroup_ = NewSubItem("dxMenuProcessingOptionsGroup_", "Processing Options");
            dxMenuProcessingOptionsHeader_ = NewButton("dxMenuProcessingOptionsHeader_", "Current Options");
            dxProcessingOptionsHeaderSepatator_ = NewSeparator("dxProcessingOptionsHeaderSepatator_");
            dxMenuProcessingOptions_ = NewButton("dxMenuProcessingOptions_", "Edit...", PurifierCommands.EditProcessingOptions);
            dxMenuLoadProcOpts_ = NewButton("dxMenuLoadProcOpts_", "Load Processing Options...", PurifierCommands.LoadProcessingOptions);
            dxMenuSaveProcOpts_ = NewButton("dxMenuSaveProcOpts_", "Save Processing Options...", PurifierCommands.SaveProcessingOptions);
            dxMenuCallibration_ = NewButton("dxMenuCallibration_", "Calibration...", PurifierCommands.Callibration);

            // The submenu is filled first and then placed between Processing Options and Load
            // Processing Options in the Processing menu.
            AddItems(dxMenuProcessingOptionsGroup_, dxMenuProcessingOptionsHeader_, dxProcessingOptionsHeaderSepatator_, dxMenuProcessingOptions_);
            AddItems(dxMenuProcessing_, dxMenuProcessScan_, dxMenuProcessRange_, dxMenuPeakDetectionAllScans_, dxMenuProcessAndSearch_,
                     dxMenuDeletePeakListCollection_, dxMenuCreateSummedSpectrum_, dxMenuEditProcessingOptions_,
                     dxMenuProcessingOptionsGroup_, dxMenuLoadProcOpts_, dxMenuSaveProcOpts_, dxMenuCallibration_);

            // Analysis
            dxMenuAnalysis_ = NewSubItem("dxMenuAnalysis_", "Analysis");
            // Mascot Search entries each raise their own command. The current and all peak list
            // searches are also linked on the Peak View toolbar.
            dxMenuMascotSearch_ = NewSubItem("dxMenuMascotSearch_", "Mascot Search");
            dxMenuMascotAllPeaklists_ = NewButton("dxMenuMascotAllPeaklists_", "All Peak Lists", PurifierCommands.MascotSearchAllPeakLists);
            dxMenuMascotCurrentPeaklist_ = NewButton("dxMenuMascotCurrentPeaklist_", "Current Peak List", PurifierCommands.MascotSearchCurrentPeakList);
            dxMenuMascotAllTags_ = NewButton("dxMenuMascotAllTags_", "All Tags", PurifierCommands.MascotSearchAllTags);
            dxMenuMascotCurrentTag_ = NewButton("dxMenuMascotCurrentTag_", "Current Tag", PurifierCommands.SearchCurrentTag);
            dxMenuMascotPeaklistAllTags_ = NewButton("dxMenuMascotPeaklistAllTags_", "Peak List, All Tags", PurifierCommands.PeaklistSearchAllTags);
            dxMenuDenovoSearch_ = NewSubItem("dxMenuDenovoSearch_", "De Novo");
            dxMenuDenovoPeakList_ = NewButton("dxMenuDenovoPeakList_", "Current Peak List", PurifierCommands.DenovoCurrentPeaklist);
            dxMenuDenovoTICRange_ = NewButton("dxMenuDenovoTICRange_", "TIC Range", PurifierCommands.DenovoTICRange);
            dxMenuDenovoUnassigned_ = NewButton("dxMenuDenovoUnassigned_", "All Unassigned", PurifierCommands.DenovoAllUnassigned);
            dxMenuDenovoAll_ = NewButton("dxMenuDenovoAll_", "All Peak Lists", PurifierCommands.DenovoAllPeaklists);
            dxMenuDeleteAllDenovo_ = NewButton("dxMenuDeleteAllDenovo_", "Delete All De Novo Results", PurifierCommands.DeleteAllDenovo);
            dxMenuDigestProtein_ = NewButton("dxMenuDigestProtein_", "Digest Protein", PurifierCommands.DigestProtein);
            dxMenuFragmentPeptide_ = NewButton("dxMenuFragmentPeptide_", "Fragment Peptide", PurifierCommands.FragmentPeptide);
            dxMenuDisplayAnalysisInfo_ = NewButton("dxMenuDisplayAnalysisInfo_", "Analysis Information", PurifierCommands.DisplayAnalysisInfo);
            dxMenuCalculateXIC_ = NewButton("dxMenuCalculateXIC_", "Calculate XIC", PurifierCommands.CalculateXIC);
            dxMenuQuantitate_ = NewButton("dxMenuQuantitate_", "Quantitate", PurifierCommands.Quantitate);
            dxMenuDeleteQuantitation_ = NewButton("dxMenuDeleteQuantitation_", "Delete Quantitation Results", PurifierCommands.DeleteQuantitationResults);
            // Reports holds a further Export Quantitation submenu, so the XML exports sit three
            // levels deep: Analysis, Reports, Export Quantitation.
            dxMenuRunReport_ = NewSubItem("dxMenuRunReport_", "Reports");
            dxMenuExportQuantitation_ = NewSubItem("dxMenuExportQuantitation_", "Export Quantitation");
            dxMenuExportAbbriviatedQuantXML_ = NewButton("dxMenuExportAbbriviatedQuantXML_", "Abbreviated XML...", PurifierCommands.ExportAbbreviatedXML);
            dxMenuExportFullQuantXML_ = NewButton("dxMenuExportFullQuantXML_", "Complete XML...", PurifierCommands.ExportCompleteXML);
            dxMenuExportStatsReport_ = NewButton("dxMenuExportStatsReport_", "Statistics Report", PurifierCommands.ExportStatisticsReport);

            AddItems(dxMenuMascotSearch_, dxMenuMascotAllPeaklists_, dxMenuMascotCurrentPeaklist_, dxMenuMascotAllTags_,
                     dxMenuMascotCurrentTag_, dxMenuMascotPeaklistAllTags_);
            AddItems(dxMenuDenovoSearch_, dxMenuDenovoPeakList_, dxMenuDenovoTICRange_, dxMenuDenovoUnassigned_, dxMenuDenovoAll_,
                     dxMenuDeleteAllDenovo_);
            // Inner submenus are filled before their parents. For example, the two XML exports go
            // into Export Quantitation, which then goes into Reports with the Statistics Report
            // entry.
            AddItems(dxMenuExportQuantitation_, dxMenuExportAbbriviatedQuantXML_, dxMenuExportFullQuantXML_);
            AddItems(dxMenuRunReport_, dxMenuExportQuantitation_, dxMenuExportStatsReport_);
            // Sets the Analysis menu order: the two search submenus first, then the single-command
            // entries, then Reports.
            AddItems(dxMenuAnalysis_, dxMenuMascotSearch_, dxMenuDenovoSearch_, dxMenuDigestProtein_, dxMenuFragmentPeptide_,
                     dxMenuDisplayAnalysisInfo_, dxMenuCalculateXIC_, dxMenuQuantitate_, dxMenuDeleteQuantitation_, dxMenuRunReport_);

            // Tools
            dxMenuTools_ = NewSubItem("dxMenuTools_", "Tools");
            // Most Tools entries raise routed commands. Clear Caches is the exception and uses a
            // click handler instead.
            dxMenuDatasetInfo_ = NewButton("dxMenuDatasetInfo_", "Dataset Information", PurifierCommands.DatasetInfo);
            dxMenuPreferences_ = NewButton("dxMenuPreferences_", "Preferences...", PurifierCommands.Preferences);
            dxMenuLog_ = NewSubItem("dxMenuLog_", "Log");
            dxMenuClearLogWindow_ = NewButton("dxMenuClearLogWindow_", "Clear Log Window", PurifierCommands.ClearLogWindow);
            dxMenuOpenLogFile_ = NewButton("dxMenuOpenLogFile_", "Open Log File", PurifierCommands.OpenLogFile);
            dxMenuDeleteLogFile_ = NewButton("dxMenuDeleteLogFile_", "Delete Log File", PurifierCommands.DeleteLogFile);
            dxMenuLoggingPreferences_ = NewButton("dxMenuLoggingPreferences_", "Logging Preferences...", PurifierCommands.LoggingPreferences);
            dxMenuExternalServers_ = NewButton("dxMenuExternalServers_", "External Servers...", PurifierCommands.ExternalServers);
            dxMenuClearCaches_ = NewButton("dxMenuClearCaches_", "Clear Caches");
            dxMenuClearCaches_.ItemClick += clearCaches_clicked;
            dxMenuFormatOptions_ = NewButton("dxMenuFormatOptions_", "Format Options...", PurifierCommands.FormatOptions);
            dxMenuReportingOptions_ = NewButton("dxMenuReportingOptions_", "Reporting Options...", PurifierCommands.ReportingOptions);

            AddItems(dxMenuLog_, dxMenuClearLogWindow_, dxMenuOpenLogFile_, dxMenuDeleteLogFile_, dxMenuLoggingPreferences_);
            AddItems(dxMenuTools_, dxMenuDatasetInfo_, dxMenuPreferences_, dxMenuLog_, dxMenuExternalServers_, dxMenuClearCaches_,
                     dxMenuFormatOptions_, dxMenuReportingOptions_);

            // Windows
            dxMenuWindows_ = NewSubItem("dxMenuWindows_", "Windows");
            // The four layout commands are routed commands, so each one's enabled state is set by
            // its own CanExecute binding. Auto Arrange is a plain check item with no command.
            dxMenuCascade_ = NewButton("dxMenuCascade_", "Cascade", PurifierCommands.Cascade);
            dxMenuTileHorizontally_ = NewButton("dxMenuTileHorizontally_", "Tile Horizontally", PurifierCommands.TileHorizontally);
            dxMenuTileVertically_ = NewButton("dxMenuTileVertically_", "Tile Vertically", PurifierCommands.TileVertically);
            dxMenuArrangeIcons_ = NewButton("dxMenuArrangeIcons_", "Arrange Icons", PurifierCommands.ArrangeIcons);
            dxMenuAutoArrange_ = NewCheck("dxMenuAutoArrange_", "Auto Arrange");

            AddItems(dxMenuWindows_, dxMenuCascade_, dxMenuTileHorizontally_, dxMenuTileVertically_, dxMenuArrangeIcons_, dxMenuAutoArrange_);

            // Help
            dxMenuHelp_ = NewSubItem("dxMenuHelp_", "Help");
            // Uses the standard Help command, which carries the F1 gesture, rather than a
            // program-specific one.
            dxMenuLaunchHelp_ = NewButton("dxMenuLaunchHelp_", "Help", ApplicationCommands.Help);
            dxMenuEnterSerial_ = NewButton("dxMenuEnterSerial_", "Enter Serial Number...", PurifierCommands.EnterSerialNumber);
            dxMenuEnterLic_ = NewButton("dxMenuEnterLic_", "Enter Licence Data...", PurifierCommands.EnterLicenceData);
            dxMenuCheckForUpdates_ = NewButton("dxMenuCheckForUpdates_", "Check for Updates", PurifierCommands.CheckForUpdates);
            // About is wired to a click handler, so it has no CanExecute and is never disabled by
            // command routing.
            dxMenuAbout_ = NewButton("dxMenuAbout_", "About...");
            dxMenuAbout_.ItemClick += menuAbout_Click;

            AddItems(dxMenuHelp_, dxMenuLaunchHelp_, dxMenuEnterSerial_, dxMenuEnterLic_, dxMenuCheckForUpdates_, dxMenuAbout_);

            // Puts the eight top-level menus on the main menu in the order listed. Each appears as
            // a link naming the registered submenu.
            foreach (BarSubItem menu in new BarSubItem[] { dxFileMenu_, dxEditMenu_, dxViewMenu_, dxMenuProcessing_, dxMenuAnalysis_,
                                                           dxMenuTools_, dxMenuWindows_, dxMenuHelp_ })
            {
                // The link finds its submenu by Name. A renamed or unregistered submenu would
                // leave this entry pointing at nothing.
                dxMainMenu_.Items.Add(new BarSubItemLink { BarItemName = menu.Name });
            }
        }

        /// <summary>
        /// Builds four toolbars. The first three are made only of links to menu items created in
        /// InitializeMenus, so this must run after that method. AddLink reads each item's Name, and
        /// a null field there would throw. The link type must suit the item: sub-item links for
        /// submenus, check links for check items, button links for buttons.
        /// </summary>
        private void InitializeToolbars()
        {
            dxStandardToolBar_ = NewBar("dxStandardToolBar_", "Standard");
            // Linking the New Project submenu gives the toolbar a drop-down showing the same two
            // entries as the File menu.
            tbNewProject_ = AddLink(dxStandardToolBar_, new BarSubItemLink(), dxNewProjectMenu_);
            tbOpenProject_ = AddLink(dxStandardToolBar_, new BarButtonItemLink(), dxOpenMenu_);
            tbCloseProject_ = AddLink(dxStandardToolBar_, new BarButtonItemLink(), dxCloseMenu_);
            tbSaveProject_ = AddLink(dxStandardToolBar_, new BarButtonItemLink(), dxSaveMenu_);
            tbCut_ = AddLink(dxStandardToolBar_, new BarButtonItemLink(), dxCutMenu_);
            tbCopy_ = AddLink(dxStandardToolBar_, new BarButtonItemLink(), dxCopyMenu_);
            tbPaste_ = AddLink(dxStandardToolBar_, new BarButtonItemLink(), dxPasteMenu_);
            tbPrint_ = AddLink(dxStandardToolBar_, new BarButtonItemLink(), dxMenuPrint_);
            tbHelp_ = AddLink(dxStandardToolBar_, new BarButtonItemLink(), dxMenuLaunchHelp_);
            tbPreferences_ = AddLink(dxStandardToolBar_, new BarButtonItemLink(), dxMenuPreferences_);

            dxScanToolBar_ = NewBar("dxScanToolBar_", "Scan");
            tbHomSpectrum_ = AddLink(dxScanToolBar_, new BarButtonItemLink(), dxMenuHomeSpectrum_);
            // A check link, so the toolbar shows and toggles the same checked state as the View
            // menu's Lock Mass Range entry.
            tbLockMassRange_ = AddLink(dxScanToolBar_, new BarCheckItemLink(), dxMenuLockMassRange_);
            tbRange_ = AddLink(dxScanToolBar_, new BarButtonItemLink(), dxMenuRange_);
            tbYScaleUp_ = AddLink(dxScanToolBar_, new BarButtonItemLink(), dxMenuYScaleUp_);
            tbUScaleDown_ = AddLink(dxScanToolBar_, new BarButtonItemLink(), dxMenuYScaleDown_);
            tbZoomBack_ = AddLink(dxScanToolBar_, new BarButtonItemLink(), dxMenuZoomBack_);
            tbAutoArrange_ = AddLink(dxScanToolBar_, new BarCheckItemLink(), dxMenuAutoArrange_);
            tbProcessScan_ = AddLink(dxScanToolBar_, new BarButtonItemLink(), dxMenuProcessScan_);
            tbProcessRange_ = AddLink(dxScanToolBar_, new BarButtonItemLink(), dxMenuProcessRange_);
            tbProcessAllScans_ = AddLink(dxScanToolBar_, new BarButtonItemLink(), dxMenuPeakDetectionAllScans_);
            tbProcessingOptions_ = AddLink(dxScanToolBar_, new BarButtonItemLink(), dxMenuEditProcessingOptions_);

            dxPeakviewToolbar_ = NewBar("dxPeakviewToolbar_", "Peak View");
            tbNewPeak_ = AddLink(dxPeakviewToolbar_, new BarButtonItemLink(), dxMenuNewPeak_);
            tbDeletePeak_ = AddLink(dxPeakviewToolbar_, new BarButtonItemLink(), dxMenuDeletePeak_);
            tbCopyPeak_ = AddLink(dxPeakviewToolbar_, new BarButtonItemLink(), dxMenuCopyPeak_);
            // A sub-item link to the Save Peak List As submenu, so the toolbar opens the same four
            // format entries.
            tbSavePeakListAs_ = AddLink(dxPeakviewToolbar_, new BarSubItemLink(), dxSavePeakListAs_);
            tbMascotCurrentPeaklist_ = AddLink(dxPeakviewToolbar_, new BarButtonItemLink(), dxMenuMascotCurrentPeaklist_);
            tbMascotAllPeaklists_ = AddLink(dxPeakviewToolbar_, new BarButtonItemLink(), dxMenuMascotAllPeaklists_);
            tbDigestProtein_ = AddLink(dxPeakviewToolbar_, new BarButtonItemLink(), dxMenuDigestProtein_);
            tbFragmentPeptide_ = AddLink(dxPeakviewToolbar_, new BarButtonItemLink(), dxMenuFragmentPeptide_);
            tbDenovoPeakList_ = AddLink(dxPeakviewToolbar_, new BarButtonItemLink(), dxMenuDenovoPeakList_);
            tbDenovoTICRange_ = AddLink(dxPeakviewToolbar_, new BarButtonItemLink(), dxMenuDenovoTICRange_);
            tbDenovoAll_ = AddLink(dxPeakviewToolbar_, new BarButtonItemLink(), dxMenuDenovoAll_);

            // The Quantitation toolbar makes two new items rather than linking menu items.
            // tbQuantRange_ shares its Quantitate command with the Analysis menu entry, but it is
            // a separate item with its own caption and state.
            dxQuantToolbar_ = NewBar("dxQuantToolbar_", "Quantitation");
            tbQuantRange_ = NewButton("tbQuantRange_", "Quantitate", PurifierCommands.Quantitate);
            tbQuantAll_ = NewButton("tbQuantAll_", "Quantitate All", PurifierCommands.QuantitateAll);
            // Adding a bar item directly to ItemLinks creates a link to it. The fields keep the
            // items themselves.
            dxQuantToolbar_.ItemLinks.Add(tbQuantRange_);
            dxQuantToolbar_.ItemLinks.Add(tbQuantAll_);
        }

        /// <summary>
        /// Creates the status bar and its three entries. It must run before the status bar is
        /// docked to the bottom in InitializeComponent.
        /// </summary>
        private void InitializeStatusBar()
        {
            statusBar_ = new System.Windows.Controls.Primitives.StatusBar();
            mainStatusBar_ = new System.Windows.Controls.Primitives.StatusBarItem();
            // The fixed width of 150 keeps the progress bar from sizing to its content between the
            // two text items.
            progressBar1 = new System.Windows.Controls.ProgressBar { Width = 150 };
            statusBarLocation_ = new System.Windows.Controls.Primitives.StatusBarItem();

            // Insertion order is display order: main text, then the progress bar, then the
            // location.
            statusBar_.Items.Add(mainStatusBar_);
            statusBar_.Items.Add(progressBar1);
            statusBar_.Items.Add(statusBarLocation_);
        }

        /// <summary>
        /// Builds the dock layout: a vertical root with the quantitation table group on top and the
        /// document area below, plus left and bottom auto-hide groups. It must run before the
        /// layout manager is added to the content panel.
        /// </summary>
        private void InitializeDocking()
        {
            dockLayoutManager_ = new DockLayoutManager();
            // Vertical orientation stacks the two child groups. The first added, the table group,
            // goes on top and the document area below it.
            mainLayoutGroup_ = new LayoutGroup { Orientation = System.Windows.Controls.Orientation.Vertical };

            tablesLayoutGroup_ = new LayoutGroup();
            paneQuantitationProteinsTable_ = new LayoutPanel { Caption = "Quantitation" };
            quantitationProteinsTable_ = new ProteinsTable();
            paneQuantitationProteinsTable_.Content = quantitationProteinsTable_;
            tablesLayoutGroup_.Items.Add(paneQuantitationProteinsTable_);

            mdiLayoutGroup_ = new LayoutGroup();
            // MDI style shows the document panels as movable child windows inside the group.
            // Without it, the document group would show them as tabs.
            mdiGroup_ = new DocumentGroup { MDIStyle = MDIStyle.MDI };

            // Each document panel wraps one control. The two scan viewers get empty grids as
            // content, for scan views to be placed into elsewhere.
            paneTicScanViewer_ = new DocumentPanel { Caption = "TIC" };
            ticScanViewGrid_ = new System.Windows.Controls.Grid();
            paneTicScanViewer_.Content = ticScanViewGrid_;

            paneRawScanViewer_ = new DocumentPanel { Caption = "Raw Scan" };
            rawScanViewGrid_ = new System.Windows.Controls.Grid();
            paneRawScanViewer_.Content = rawScanViewGrid_;

            panePeakListTable_ = new DocumentPanel { Caption = "Peak List" };
            peakListTable_ = new PeakListTable();
            panePeakListTable_.Content = peakListTable_;

            paneMSMSFragmentationTables_ = new DocumentPanel { Caption = "MS/MS Fragmentation" };
            msmsFragmentationPanel_ = new FragmentIonsPanel();
            paneMSMSFragmentationTables_.Content = msmsFragmentationPanel_;

            paneDenovoFragmentationTables_ = new DocumentPanel { Caption = "De Novo" };
            denovoFragmentationPanel_ = new DenovoGrid();
            paneDenovoFragmentationTables_.Content = denovoFragmentationPanel_;

            paneProteinDigestTable_ = new DocumentPanel { Caption = "Protein Digest" };
            proteinViewPanel_ = new ProteinViewPanel();
            paneProteinDigestTable_.Content = proteinViewPanel_;

            // Order of addition sets the initial order of the six documents: TIC, Raw Scan, Peak
            // List, MS/MS Fragmentation, De Novo, Protein Digest.
            mdiGroup_.Items.Add(paneTicScanViewer_);
            mdiGroup_.Items.Add(paneRawScanViewer_);
            mdiGroup_.Items.Add(panePeakListTable_);
            mdiGroup_.Items.Add(paneMSMSFragmentationTables_);
            mdiGroup_.Items.Add(paneDenovoFragmentationTables_);
            mdiGroup_.Items.Add(paneProteinDigestTable_);
            mdiLayoutGroup_.Items.Add(mdiGroup_);

            // Tables group first, document area second, matching the vertical stacking chosen for
            // the root group.
            mainLayoutGroup_.Items.Add(tablesLayoutGroup_);
            mainLayoutGroup_.Items.Add(mdiLayoutGroup_);
            // Setting the root only after both groups are filled means the layout manager receives
            // a complete tree.
            dockLayoutManager_.LayoutRoot = mainLayoutGroup_;

            // Panes in an auto-hide group appear as tabs along the window edge and slide out when
            // selected. This group sits on the left edge with six panes.
            autoHideGroup_ = new AutoHideGroup { DockType = System.Windows.Controls.Dock.Left };
            paneAcquisition_ = new LayoutPanel { Caption = "Acquisition" };
            panePrecursors_ = new LayoutPanel { Caption = "Precursors" };
            panePeakLists_ = new LayoutPanel { Caption = "Peak Lists" };
            paneProteins_ = new LayoutPanel { Caption = "Proteins" };
            paneSearchResults_ = new LayoutPanel { Caption = "Search Results" };
            paneCalculator_ = new LayoutPanel { Caption = "Calculator" };
            autoHideGroup_.Items.Add(paneAcquisition_);
            autoHideGroup_.Items.Add(panePrecursors_);
            autoHideGroup_.Items.Add(panePeakLists_);
            autoHideGroup_.Items.Add(paneProteins_);
            autoHideGroup_.Items.Add(paneSearchResults_);
            autoHideGroup_.Items.Add(paneCalculator_);
            // Auto-hide groups are registered separately from the layout root, so these panes are
            // not part of the vertical group.
            dockLayoutManager_.AutoHideGroups.Add(autoHideGroup_);

            // A second auto-hide group, on the bottom edge, that holds only the log pane.
            autoHideGroup2_ = new AutoHideGroup { DockType = System.Windows.Controls.Dock.Bottom };
            paneLog_ = new LayoutPanel { Caption = "Log" };
            autoHideGroup2_.Items.Add(paneLog_);
            dockLayoutManager_.AutoHideGroups.Add(autoHideGroup2_);
        }

        /// <summary>
        /// Creates a button, registers it with the bar manager so links can find it by Name, and
        /// returns it for the caller's field. With a null command, the item routes no command, and
        /// its action must come from an ItemClick handler.
        /// </summary>
        private BarButtonItem NewButton(string name, string content, ICommand command = null)
        {
            BarButtonItem item = new BarButtonItem { Name = name, Content = content, Command = command };
            // Registration is what lets a link's BarItemName resolve to this item. An item that is
            // never registered can't be shown through a link.
            menuAndToolbarManager_.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Same as NewButton, but for a check item. The menu calls pass a command only for the
        /// three sort choices.
        /// </summary>
        private BarCheckItem NewCheck(string name, string content, ICommand command = null)
        {
            BarCheckItem item = new BarCheckItem { Name = name, Content = content, Command = command };
            menuAndToolbarManager_.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Submenus carry no command. Their entries are added later with AddItems.
        /// </summary>
        private BarSubItem NewSubItem(string name, string content)
        {
            BarSubItem item = new BarSubItem { Name = name, Content = content };
            menuAndToolbarManager_.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Separators are registered items too, so a menu can hold a link to one at a fixed
        /// position.
        /// </summary>
        private BarItemSeparator NewSeparator(string name)
        {
            BarItemSeparator item = new BarItemSeparator { Name = name };
            menuAndToolbarManager_.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Adds each item to the parent's links in argument order. That order is the order shown in
        /// the menu. The same item may be added to several parents, because each addition makes a
        /// new link.
        /// </summary>
        private static void AddItems(BarSubItem parent, params BarItem[] items)
        {
            foreach (BarItem item in items)
                parent.ItemLinks.Add(item);
        }

        private Bar NewBar(string name, string caption)
        {
            // The DockInfo names the top container, so every toolbar docks in the same top strip
            // as the main menu. Reading the Name property keeps the two in step if the container's
            // Name changes.
            Bar bar = new Bar { Name = name, Caption = caption, DockInfo = new BarDockInfo { ContainerName = menubarContainer_.Name } };
            menuAndToolbarManager_.Bars.Add(bar);
            return bar;
        }

        /// <summary>
        /// Points the given link at an item by its Name, appends it to the toolbar and returns the
        /// same link typed as T, so the field keeps its exact link type. For example,
        /// tbLockMassRange_ receives a BarCheckItemLink naming "dxMenuLockMassRange_".
        /// </summary>
        private static T AddLink<T>(Bar bar, T link, BarItem item) where T : BarItemLink
        {
            // The link holds only the name, not the item, so the item must be registered under
            // exactly this Name for the toolbar button to appear.
            link.BarItemName = item.Name;
            bar.ItemLinks.Add(link);
            return link;
        }
    }
}
