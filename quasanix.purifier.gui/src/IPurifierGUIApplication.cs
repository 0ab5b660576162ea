/*
 * Declares the application surface that trees, dialogs and helpers reach through a single
 * reference. It covers docking panels and layout groups, menu and toolbar items, explorer trees
 * and their managers, project documents, logging and error reporting, status text, and UI-thread
 * dispatch. Members are read-only unless a setter is declared, as for ActiveTree, IsBusy, the
 * Mascot and preference defaults, and the header and status texts.
 */
using Microsoft.DwayneNeed.Interop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using ScanViewAx;
using quasanix.msparser;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Menus;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.config;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Utils;
using static quasanix.msparser.ms_loggingmonitor;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// The desktop application as its trees, dialogs and helpers see it (implemented by PurifierMainWindow).
    /// </summary>
    public interface IPurifierGUIApplication
    {
        BaseLayoutItem ActiveMDIItem { get; }
        GUIProjectDocument ActiveProjectDocument { get; }
        IProjectManager ActiveProjectManager { get; }
        /// <summary>
        /// ActiveTree is the one tree property with a setter, so callers can change which explorer
        /// tree counts as active.
        /// </summary>
        IPurifierTree ActiveTree { get; set; }
        void AddNewProject(NewProjectDefinition definition);
        /// <summary>
        /// GetScanViewWrapper returns the airspace-aware WinForms host for a given ScanView
        /// control, one of the hosts kept in AirspaceHosts.
        /// </summary>
        List<WinFormsHostAirspaceAware> AirspaceHosts { get; }
        Window ApplicationMainWindow { get; }
        void BringActiveMDIToFront();
        /// <summary>
        /// Besides this setter, SetDefaultServerMascotConfigFiles also takes a MascotConfigFiles,
        /// and IsDefaultMascotConfigFilesSet reports whether the defaults are present.
        /// </summary>
        MascotConfigFiles DefaultMascotConfigFiles { get; set; }
        DistillerData2 DefaultPreferences { get; set; }
        DenovoGrid DenovoGrid { get; }
        void DisplayMessage(string message);
        void DisplayWarningMessage(string message);
        DevExpress.Xpf.Docking.DockLayoutManager DockLayoutManager { get; }
        PurifierExplorerTreesManager ExplorerTreesManager { get; }
        /// <summary>
        /// This handler is exposed with the PropertyChangedEventHandler signature, so it can be
        /// subscribed to the explorer trees manager's PropertyChanged event.
        /// </summary>
        void ExplorerTreesManager_PropertyChanged(object sender, PropertyChangedEventArgs e);
        /// <summary>
        /// This method has the RoutedEventHandler signature, so it can be attached directly to a
        /// WPF click event.
        /// </summary>
        void ExportProfileData__Click(object sender, RoutedEventArgs e);
        /// <summary>
        /// Code running off the UI thread can reach WPF objects through this dispatcher or through
        /// InvokeOnUIThread.
        /// </summary>
        Dispatcher GetDispatcher();
        DocumentPanel GetPanel(DistillerDocument.ROVERVIEWS_e view);
        GUIProjectDocument GetProjectDocument(IProjectManager manager);
        WinFormsHostAirspaceAware GetScanViewWrapper(ScanViewAxControl scanViewControl);
        void InvokeOnUIThread(Action action);
        bool IsBusy { get; set; }
        bool IsDefaultMascotConfigFilesSet { get; }
        bool IsValid { get; }
        /// <summary>
        /// When the level is omitted, the message is logged at Level_e.high.
        /// </summary>
        void LogMessage(string message, Level_e lvl = Level_e.high);
        quasanix.purifier.gui.settings.LoggingController LoggingController { get; }
        LoggingPreferences LoggingPreferences { get; }
        ms_loggingmonitor LoggingMonitor { get; }
        /// <summary>
        /// This event uses ArrangeMDIWindowsHandler; RaiseArrangeMDIWindowsEvent below takes the
        /// view type, the source object and whether the z-order should change.
        /// </summary>
        event ArrangeMDIWindowsHandler MDIViewChanged;
        FragmentIonsPanel MSMSFragmentationTable { get; }
        MascotSearchManager MascotSearchManager { get; }
        DocumentGroup MdiGroup { get; }
        DevExpress.Xpf.Docking.LayoutGroup MdiLayoutGroup { get; }
        PurifierGUIMDIViewBindingHelper MdiViewBindingHelper { get; }
        BarManager MenuAndToolbarManager { get; }
        MenuHelper MenuHelper { get; }
        BarCheckItem MenuShowAcquisition { get; }
        BarCheckItem MenuShowCalculator { get; }
        BarCheckItem MenuShowLog { get; }
        BarCheckItem MenuShowPeakLists { get; }
        BarCheckItem MenuShowPrecursors { get; }
        BarCheckItem MenuShowProteins { get; }
        BarCheckItem MenuShowSearches { get; }
        BarSubItem MenuWindows { get; }
        void OpenExistingProject(string path);
        LayoutPanel PaneAcquisition { get; }
        LayoutPanel PaneCalculator { get; }
        LayoutPanel PaneLog { get; }
        DocumentPanel PaneMSMSFragmentationTable { get; }
        DocumentPanel PanePeakListTable { get; }
        LayoutPanel PanePeakLists { get; }
        LayoutPanel PanePrecursors { get; }
        DocumentPanel PaneProteinViewTable { get; }
        LayoutPanel PaneProteins { get; }
        DocumentPanel PaneRawScanViewer { get; }
        LayoutPanel PaneSearchResults { get; }
        DocumentPanel PaneTicScanViewer { get; }
        PeakListTable PeakListTable { get; }
        PeakListsManager PeakListsManager { get; }
        Bar PeakviewToolbar { get; }
        PeptidesTable PeptideQuantitationTable { get; }
        ProgressDialogue ProgressDialog { get; }
        List<GUIProjectDocument> ProjectDocuments { get; }
        event PropertyChangedEventHandler PropertyChanged;
        ProteinsTable ProteinQuantitationTable { get; }
        ProteinViewPanel ProteinViewTable { get; }
        string QuantitationPeptidesHeader { get; set; }
        string QuantitationProteinsHeader { get; set; }
        void RaiseArrangeMDIWindowsEvent(quasanix.purifier.gui.Events.PurifierMDIView_e viewType, object source, bool changeZOrder);
        ScanViewerPane RawScanViewer { get; }
        /// <summary>
        /// clearErrorHandler defaults to false. A second overload takes a plain message, and
        /// ReportException uses LOGGING_SOURCE_DISTILLER_GUI as its source when none is given.
        /// </summary>
        void ReportError(ErrorHandler handler, bool clearErrorHandler = false);
        void ReportError(string message);
        void ReportException(Exception e, Source_e source = Source_e.LOGGING_SOURCE_DISTILLER_GUI);
        Bar ScanToolBar { get; }
        ScanViewManager ScanViewManager { get; }
        Search SelectedSearch { get; }
        void SetDefaultServerMascotConfigFiles(MascotConfigFiles files);
        void SetPeptidesQuantitationTableVisibility(bool visible);
        void SetProteinsQuantitationTableVisibility(bool visible);
        PurifierGUISettings Settings { get; }
        bool ShouldRevalidateCommands { get; }
        WpfImageStrip Standard16Images { get; }
        WpfImageStrip Standard24Images { get; }
        Bar StandardToolBar { get; }
        System.Windows.Controls.Primitives.StatusBar StatusBar { get; }
        /// <summary>
        /// StatusBarText and MainStatusBarText are separate settable properties, so setting one
        /// does not set the other through this interface.
        /// </summary>
        String StatusBarText { get; set; }
        string MainStatusBarText { get; set; }
        /// <summary>
        /// clearSelected defaults to true when a caller switches documents without passing it.
        /// </summary>
        void SwitchProjectDocument( GUIProjectDocument document, bool clearSelected = true );
        PurifierTICView TICView { get; }
        WpfImageStrip Tree16Images { get; }
        string XmlSchemaPath { get; }
    }
}
