/*
 * Holds the main window's state properties, which WPF bindings and menus read. Project managers
 * are kept in a list that is looked up by position in ProjectDocuments. Selecting a manager opens
 * or reuses its GUI document and makes it active, which moves event subscriptions from the old
 * document to the new one. Tree, scan-view, image-strip and manager properties are either created
 * lazily or forwarded to the explorer trees manager or the active document. The enabled flags for
 * commands combine stored flags with the window's IsEnabled, environment modes and data-format
 * availability, and changes are announced through raisePropertyChanged. The constructor builds the
 * quantitation image strips and initialises the window. If any of that fails, it logs and reports
 * the failure and leaves IsValid false instead of throwing.
 */
using Microsoft.DwayneNeed.Interop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using quasanix.msparser;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Menus;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.Trees.Manager;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.errors;


namespace quasanix.purifier.gui
{
    public partial class PurifierMainWindow : Window, IDisposable, IPurifierGUIApplication, INotifyPropertyChanged, IDynamicFields
    {
        /// <summary>
        /// Every project manager that has ever been made active, in the order it was added. It is
        /// created on first use in the ActiveProjectManager setter, together with ProjectDocuments.
        /// </summary>
        private List<IProjectManager> aProjectManagers_;
        #region Instance Fields
        /// <summary>
        /// Starts as true. IsOpenEnabled still returns false while the window itself is disabled.
        /// </summary>
        private bool openEnabled_ = true;
        System.Windows.Forms.ToolTip TT = new System.Windows.Forms.ToolTip();
        #endregion //Instance Fields

        /// <summary>
        /// The setter moves all document-level subscriptions in one place. Handlers are removed
        /// from the outgoing document and added to the incoming one, so events from a document that
        /// is no longer active stop reaching the menu helper and the window.
        /// </summary>
        public GUIProjectDocument ActiveProjectDocument
        {
            get { return this.activeProjectDocument_; }
            private set
            {
                if (activeProjectDocument_ != null)
                {
                    activeProjectDocument_.PropertyChanged -= MenuHelper.ActiveProjectDocument__PropertyChanged;
                    activeProjectDocument_.PropertyChanged -= projectDocument__PropertyChanged;
                    // This line runs before the field is reassigned, so the getter still returns
                    // the old document and its handler is the one detached.
                    this.MDIViewChanged -= ActiveProjectDocument.MDIWindows_ViewChanged;
                }
                this.activeProjectDocument_ = value;
                if (activeProjectDocument_ != null)
                {
                    // Each handler is removed before it is added. Setting the same document twice
                    // therefore leaves exactly one subscription instead of two.
                    activeProjectDocument_.PropertyChanged -= MenuHelper.ActiveProjectDocument__PropertyChanged;
                    activeProjectDocument_.PropertyChanged += MenuHelper.ActiveProjectDocument__PropertyChanged;
                    activeProjectDocument_.PropertyChanged -= projectDocument__PropertyChanged;
                    activeProjectDocument_.PropertyChanged += projectDocument__PropertyChanged;
                    // The field now holds the new document, so this pair attaches the incoming
                    // document's view-changed handler.
                    this.MDIViewChanged -= ActiveProjectDocument.MDIWindows_ViewChanged;
                    this.MDIViewChanged += ActiveProjectDocument.MDIWindows_ViewChanged;
                    // This is only refreshed when a document is set. Setting null leaves the menu
                    // helper's last linked/unlinked state in place.
                    MenuHelper.IsQuantTableLinked = activeProjectDocument_.QuantitationTableFormat == GUIProjectDocument.QuantitationTableType_e.Linked;
                }
                // The header refresh and the notification run whether the new value is null or
                // not.
                updateProcessingOptionsMenuHeader();
                this.raisePropertyChanged("ActiveProjectDocument");
            }
        }

        public List<GUIProjectDocument> ProjectDocuments { get; private set; }

        /// <summary>
        /// The getter has no field of its own. It is derived from the active document, so it
        /// returns null whenever no document is active.
        /// </summary>
        public IProjectManager ActiveProjectManager
        {
            get
            {
                if (activeProjectDocument_ == null) return null;
                return activeProjectDocument_.ProjectManager;
            }
            private set
            {
                // A null value only resets the title. ActiveProjectDocument stays as it was, so
                // the getter can still return the previous document's manager.
                if (value == null)
                {
                    this.Title = defaultTitle_;
                }
                else
                {
                    if (aProjectManagers_ == null)
                    {
                        aProjectManagers_ = new List<IProjectManager>();
                        ProjectDocuments = new List<GUIProjectDocument>();
                    }
                    // A manager seen for the first time gets a new GUI document. That document is
                    // subscribed to the window's PropertyChanged and becomes active.
                    if (!aProjectManagers_.Contains(value))
                    {
                        aProjectManagers_.Add(value);
                        GUIProjectDocument guiProjectDocument = GUIProjectDocument.OpenProjectDocument(value, this);
                        this.PropertyChanged += guiProjectDocument.Application_PropertyChanged;
                        ActiveProjectDocument = guiProjectDocument;
                    }
                    else
                    {
                        // This path relies on ProjectDocuments holding each manager's document at
                        // the same position as aProjectManagers_. For example, a manager at index
                        // 2 activates ProjectDocuments[2].
                        var index = aProjectManagers_.IndexOf(value);
                        ActiveProjectDocument = ProjectDocuments[index];
                    }
                    // This reads the manager through the document that was just made active. When
                    // there are no searches, the selected search is cleared instead of being left
                    // pointing into another project.
                    if(ActiveProjectManager.Searches != null && ActiveProjectManager.Searches.Count > 0)
                    {
                        SelectedSearch = ActiveProjectManager.LoadedSearch;
                    }
                    else
                    {
                        SelectedSearch = null;
                    }
                }
                UpdateTitle();
                this.raisePropertyChanged("ActiveProjectManager");
                // Save is enabled whenever a manager is set. The IsSaveEnabled getter still
                // applies its read-only, mode and controller checks.
                IsSaveEnabled = value != null;
            }
        }
        public static bool IsRemoteSession { get { return PurifierApiEnvironment.IsRemoteSession; } }

        public List<WinFormsHostAirspaceAware> AirspaceHosts { get; private set; }
        /// <summary>
        /// The notification is raised only when the item actually changes, so setting the same pane
        /// again does not trigger bindings.
        /// </summary>
        public BaseLayoutItem ActiveMDIItem
        {
            get { return this.activeMDIItem_; }
            set
            {
                if (this.activeMDIItem_ != value)
                {
                    this.activeMDIItem_ = value;
                    this.raisePropertyChanged("ActiveMDIItem");
                }
            }
        }
        /// <summary>
        /// The getter always returns a manager, creating it on first access. The setter ignores
        /// null, so the existing manager can be replaced but never cleared.
        /// </summary>
        public PurifierExplorerTreesManager ExplorerTreesManager
        {
            get
            {
                if (treeManager_ == null)
                    treeManager_ = new PurifierExplorerTreesManager(this);
                return treeManager_;
            }
            private set
            {
                if (treeManager_ != value)
                {
                    if (value == null) return;
                    treeManager_ = value;
                }
            }
        }
        /// <summary>
        /// This and the tree UI properties below hold no state of their own. Reading or writing any
        /// of them goes through ExplorerTreesManager, which creates the manager if it does not
        /// exist yet.
        /// </summary>
        public IPurifierTree ActiveTree
        {
            get { return ExplorerTreesManager.ActiveTree; }
            set { ExplorerTreesManager.ActiveTree = value; }
        }
        internal TreeSearchManager TreeSearchManager
        {
            get { return ExplorerTreesManager.TreeSearchManager; }
        }
        public UIElement SourceTreeUI
        {
               get { return ExplorerTreesManager.SourceTreeUI;  }
               set { ExplorerTreesManager.SourceTreeUI = value; }
        }

        public UIElement PrecursorTreeUI
        {
            get { return ExplorerTreesManager.PrecursorTreeUI; }
            set { ExplorerTreesManager.PrecursorTreeUI = value; }
        }
        public UIElement PeakListTreeUI
        {
            get { return ExplorerTreesManager.PeakListTreeUI; }
            set { ExplorerTreesManager.PeakListTreeUI = value; }
        }
        public UIElement SearchResultsTreeUI
        {
            get { return ExplorerTreesManager.SearchResultsTreeUI; }
            set { ExplorerTreesManager.SearchResultsTreeUI = value; }
        }
        public UIElement ProteinsTreeUI
        {
            get { return ExplorerTreesManager.ProteinsTreeUI; }
            set { ExplorerTreesManager.ProteinsTreeUI = value; }
        }
        public UIElement CalculatorTreeUI
        {
            get { return ExplorerTreesManager.CalculatorTreeUI; }
            set { ExplorerTreesManager.CalculatorTreeUI = value; }
        }
        public ScanViewManager ScanViewManager { get; private set; }

        /// <summary>
        /// There are two modes. Without a ScanViewManager, the window's own stored view is
        /// returned. With one, the view comes from the active document and is null when no document
        /// is open or the document is closed.
        /// </summary>
        public PurifierTICView TICView
        {
            get
            {
                if (ScanViewManager == null)
                {
                    return purifierTICView_;
                }
                
                return activeProjectDocument_ == null || activeProjectDocument_.IsClosed ? null : activeProjectDocument_.TICView; 
            }
            private set
            {
                // When a ScanViewManager exists, assignments are silently dropped and no
                // notification is raised, because the getter reads from the document instead.
                if (ScanViewManager == null)
                {
                    purifierTICView_ = value;
                    this.raisePropertyChanged("TICView");
                }
            }
        }

        /// <summary>
        /// This dereferences TICView directly, so it can only be used while the TICView getter
        /// returns a view.
        /// </summary>
        AxScanViewLib.AxScanViewer ScanViewerTic
        {
            get
            {
                return TICView.ScanViewerTic;
            }
        }
        /// <summary>
        /// Follows the same two-mode rule as TICView: use the stored pane when there is no
        /// ScanViewManager, otherwise use the active, unclosed document's scan view.
        /// </summary>
        public ScanViewerPane RawScanViewer
        {
            get
            {
                if (ScanViewManager == null)
                {
                    return purifierRawScanViewer_;
                }
                return activeProjectDocument_ == null || activeProjectDocument_.IsClosed ? null : activeProjectDocument_.ScanView; 
            }
            private set
            {
                if (ScanViewManager == null)
                {
                    purifierRawScanViewer_ = value;
                    this.raisePropertyChanged("RawScanViewer");
                }
            }
        }
        /// <summary>
        /// Created on first access. The ActiveProjectDocument setter subscribes through this
        /// property, so activating a document is enough to create the helper.
        /// </summary>
        public MenuHelper MenuHelper
        {
            get
            {
                if (menuHelper_ == null) menuHelper_ = new MenuHelper();
                return menuHelper_;
            }
        }

        public bool IsOpenEnabled
        {
            // The stored flag is combined with the window's IsEnabled. Disabling the window hides
            // Open without changing openEnabled_, but no IsOpenEnabled notification is raised in
            // that case.
            get { return IsEnabled && openEnabled_; }
            set
            {
                if (value != openEnabled_)
                {
                    openEnabled_ = value;
                    this.raisePropertyChanged("IsOpenEnabled");
                }
            }
        }

        internal bool IsNewProjectEnabled
        {
            get
            {
                // Disabling the window or running in viewer mode overrides the stored flag. In
                // those cases, every per-format property below also returns false.
                if (!IsEnabled) return false;
                if (PurifierApiEnvironment.IsViewerMode) return false;
                return newProjectEnabled_;
            }
            set
            {
                if (value != newProjectEnabled_)
                {
                    newProjectEnabled_ = value;

                    // Every per-format enabled property depends on this flag. The setter therefore
                    // raises a change for each data-source format's binding property name so the
                    // bound menu items re-query.
                    foreach (mdroapi.mdroDataSourceFormat_e format in Enum.GetValues(typeof(mdroapi.mdroDataSourceFormat_e)))
                        raisePropertyChanged(format.GetDataFormatNewProjectBindingProperty());

                    this.raisePropertyChanged("IsNewProjectEnabled");
                }
            }
        }

        /// <summary>
        /// Each per-format property is the general new-project flag ANDed with whether that
        /// data-source format reports itself as available. With IsNewProjectEnabled true and the
        /// text format unavailable, for example, this returns false.
        /// </summary>
        public bool IsTextProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatText.IsAvailable(); }
        }

        public bool IsMzXMLProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMzXML.IsAvailable(); }
        }
        public bool IsMzMLProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMzML.IsAvailable(); }
        }
        public bool IsNewMassLynxMSEProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMasslynxMSE.IsAvailable(); }
        }
        public bool IsNewMassLynxProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMasslynx.IsAvailable(); }
        }

        public bool IsNewThermoXCaliburProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur.IsAvailable(); }
        }

        public bool IsNewShimadzuLCMSProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatLCMSSolution.IsAvailable(); }
        }

        public bool IsNewShimadzuAximaProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatKratos.IsAvailable(); }
        }

        public bool IsNewSciexDataExplorerProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatVoyager.IsAvailable(); }
        }

        public bool IsNewSciexAnalystProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAnalyst.IsAvailable(); }
        }

        public bool IsNewBrukerTofProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTof.IsAvailable(); }
        }
        public bool IsNewBrukerTrapProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTrap.IsAvailable(); }
        }
        public bool IsNewBrukerBafProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerBAF.IsAvailable(); }
        }
        public bool IsNewAgilentQtofProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAgilentQTof.IsAvailable(); }
        }
        public bool IsNewAgilentTrapProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatAgilentTrap.IsAvailable(); }
        }
        public bool IsNewBrukerTIMSProjectEnabled
        {
            get { return IsNewProjectEnabled && mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTIMS.IsAvailable(); }
        }

        public bool IsSaveEnabled
        {
            get
            {
                // A read-only project always disables Save, regardless of the stored flag.
                if (ActiveProjectDocument != null && ActiveProjectDocument.ProjectManager.IsReadOnly) return false;
                bool saveEnabled = ActiveProjectManager != null && saveEnabled_ && PurifierApiEnvironment.IsCoreGUI;
                // For a project that is not an independent multifile project, Save also needs the
                // first project's controller id to be 0 or the Rover controller. Any other
                // controller id turns it off.
                if (saveEnabled && !this.ActiveProjectManager.IsIndependentMultifile)
                    saveEnabled = ActiveProjectManager.Projects.First().MdroProject.ControllerId == 0 || ActiveProjectManager.Projects.First().MdroProject.ControllerId == mdroapi.mdroProjectCtlrId_e.mdroProjectCtlrIdRover;
                return saveEnabled;
            }
            set
            {
                // The setter stores the flag and raises the notification on every call, even when
                // the value is unchanged.
                saveEnabled_ = value;
                this.raisePropertyChanged("IsSaveEnabled");
            }
        }
        internal System.Drawing.Color Magenta
        {
            get
            {
                return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Magenta);
            }
        }

        /// <summary>
        /// The image strips are built from their resource bitmap on first access and then reused.
        /// The 16-pixel strips pass false as the second argument and the 24-pixel strips pass true.
        /// </summary>
        public WpfImageStrip Tree16Images
        {
            get
            {
                if (tree16_ == null)
                {
                    tree16_ = new WpfImageStrip(Properties.Resources.tree16white, false);
                }
                return tree16_;
            }
        }

        public WpfImageStrip Scan16NormalImages
        {
            get
            {
                if (scan16_ == null)
                {
                    scan16_ = new WpfImageStrip(Properties.Resources.scan16normal,false);
                }
                return scan16_;
            }
        }

        public WpfImageStrip Scan24NormalImages
        {
            get
            {
                if (scan24_ == null)
                {
                    scan24_ = new WpfImageStrip(Properties.Resources.scan24normal,true);
                }
                return scan24_;
            }
        }

        public WpfImageStrip Standard16Images
        {
            get
            {
                if (standard16_ == null)
                {
                    standard16_ = new WpfImageStrip(Properties.Resources. standard16hot,false);
                }
                return standard16_;
            }
        }

        public WpfImageStrip Standard24Images
        {
            get
            {
                if (standard24_ == null)
                {
                    standard24_ = new WpfImageStrip(Properties.Resources.standard24hot,true);
                }
                return standard24_;
            }
        }

        public WpfImageStrip Peak16Images
        {
            get
            {
                if (peak16_ == null)
                {
                    peak16_ = new WpfImageStrip(Properties.Resources.peak16normal,false);
                }
                return peak16_;
            }
        }

        public WpfImageStrip Peak24Images
        {
            get
            {
                if (peak24_ == null)
                {
                    peak24_ = new WpfImageStrip(Properties.Resources.peak24normal,true);
                }
                return peak24_;
            }
        }

        public WpfImageStrip Search16Images
        {
            get
            {
                if (search16_ == null)
                {
                    search16_ = new WpfImageStrip(Properties.Resources.search16normal,false);
                }
                return search16_;
            }
        }

        public WpfImageStrip Search24Images
        {
            get
            {
                if (search24_ == null)
                {
                    search24_ = new WpfImageStrip(Properties.Resources.search24normal,true);
                }
                return search24_;
            }
        }

        /// <summary>
        /// Unlike the lazily built strips above, both quantitation strips are get-only and are
        /// assigned once in the constructor.
        /// </summary>
        public WpfImageStrip Quant16Images { get; }

        public WpfImageStrip Quant24Images { get; }
        /// <summary>
        /// Created on first access with this window passed in, then reused for the window's
        /// lifetime.
        /// </summary>
        public MascotSearchManager MascotSearchManager
        {
            get
            {
                if (searchManager_ == null)
                {
                    searchManager_ = new MascotSearchManager(this);
                }
                return searchManager_;
            }
        }

        /// <summary>
        /// Created on first access with this window passed in, then reused.
        /// </summary>
        public PeakListsManager PeakListsManager
        {
            get
            {
                if (peakListsManager_ == null)
                {
                    peakListsManager_ = new PeakListsManager(this);
                }
                return peakListsManager_;
            }
        }
        public ProgressDialogue ProgressDialog { get; private set; }

        private object busyLock_ = new object();
        /// <summary>
        /// The initial header is the resource format string filled with an empty argument. The
        /// setter notifies only when the text actually changes.
        /// </summary>
        private string proteinQuantTableHeader_ = String.Format(quasanix.purifier.gui.resources.Purifier.IDS_QUANT_TABLE, String.Empty);
        public string QuantitationProteinsHeader
        {
            get
            {
                return proteinQuantTableHeader_;
            }
            set
            {
                if (proteinQuantTableHeader_ != value)
                {
                    proteinQuantTableHeader_ = value;
                    raisePropertyChanged("QuantitationProteinsHeader");
                }
            }
        }

        /// <summary>
        /// Starts as the matches-table title filled with an empty argument, and follows the same
        /// notify-on-change rule as the proteins header.
        /// </summary>
        private string peptidesQuantTableHeader_ = String.Format(quasanix.purifier.gui.resources.Purifier.IDS_MATCHESTABLE_TITLE, String.Empty);
        public string QuantitationPeptidesHeader
        {
            get
            {
                return peptidesQuantTableHeader_;
            }
            set
            {
                if (peptidesQuantTableHeader_ != value)
                {
                    peptidesQuantTableHeader_ = value;
                    raisePropertyChanged("QuantitationPeptidesHeader");
                }
            }
        }

        private string mainStatusBarText_ = String.Empty;

        #region Constructors
        public PurifierMainWindow()
        {
            try
            {
                // IsValid is set first, so it stays true only if every step below completes.
                IsValid = true;

                // The quantitation strips are created before InitializeComponent, so they exist
                // while the window's declared content is being built.
                Quant16Images = new WpfImageStrip(Properties.Resources.quant16normal, false);
                Quant24Images = new WpfImageStrip(Properties.Resources.quant24normal, true);

                InitializeComponent();
                msInitialise();
            }
            catch (Exception ex)
            {
                // Startup exceptions are converted to the purifier exception type so that an error
                // code is available for the log entry and the user message.
                var exception = ex.ToPurifierException();
                MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.level_error, ms_loggingmonitor.Source_e.source_api, (int) exception.ErrorCode, exception.Message, 0);
                // The stack trace is written as a second error entry only when the global setting
                // asks for it.
                if (PurifierGlobals.LogExceptionStackTrace())
                    MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.level_error, ms_loggingmonitor.Source_e.source_api, (int) exception.ErrorCode, ex.StackTrace, 0);
                // The exception is not rethrown. The window is still constructed, with IsValid
                // false, so the caller must check IsValid before using it.
                ReportError(String.Format(ErrorMessagesGUI.ERR_STARTUP_FAILED, exception.Message, (int) exception.ErrorCode));
                IsValid = false;
            }
        }
        #endregion //Constructors
    }
}
