/*
 * Wraps one loaded project manager as a GUI document that keeps the explorer trees, scan viewers,
 * tables and MDI layout in step with the project data. OpenProjectDocument creates or reuses the
 * document, and initialise subscribes to change events from the preferences, sources, search
 * status lists and explorer trees. Those handlers mostly set IsChanged and re-raise
 * PropertyChanged, and RaiseGUIRefreshRequest pushes tree refreshes through the dispatcher. The
 * selection properties (source, scan, protein, peptide, quant match) drive tree selection and
 * viewer display, while long work such as saving, processing-and-search and de novo runs through
 * workers, tasks and busy locks. Close undoes the wiring before unloading and disposing the
 * project manager, and most getters return null or defaults once closing has started.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

using DevExpress.Xpf.Docking;

using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Toolkits;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.Digest;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Events;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.Rover;
using quasanix.purifier_api.sequencetags;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.xic;

using mdroapi;
using PeakList = quasanix.purifier_api.PeakList;
using Scan = quasanix.purifier_api.Scan;
using ProcessingOptions = mdroapi.ProcessingOptions;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Peptide;

using PurifierApiExtensionMethods;
using Alphaleonis.Win32.Filesystem;

using static quasanix.msparser.ms_loggingmonitor;

namespace quasanix.purifier.gui.Lib {
  public partial class GUIProjectDocument : DynamicFields, INotifyPropertyChanged {
    /// <summary>
    /// Values for MS1QuantReloadSettings; this class only stores the chosen value and never
    /// branches on it.
    /// </summary>
    public enum MS1QuantReloadOptions_e {
      None,
      DeleteQuant,
      ReloadQuant,
      RecalcQuant
    }

    /// <summary>
    /// Layout options for the quantitation table; QuantitationTableFormat holds the current choice,
    /// starting at Linked.
    /// </summary>
    public enum QuantitationTableType_e {
      Linked,
      Indented
    }

    /// <summary>
    /// Subscribed to the explorer trees manager's refresh handler in initialise and removed in
    /// disconnectPropertyChangedHandlers; raised only through RaiseGUIRefreshRequest, which defers
    /// it to the dispatcher.
    /// </summary>
    public event RequestGUIRefreshHandler GUIRefreshRequested;

    public IPurifierGUIApplication Application { get; private set; }
    public IProjectManager ProjectManager { get; private set; }
    private int selectedPeakListIndex_;
    private IPurifierTreeNode lastSelectedNode_ = null;
    private bool changed_ = false;
    /// <summary>
    /// Makes doSetDefaultView restore the saved view only the first time it is called for this
    /// document.
    /// </summary>
    private bool displayedOnce_ = false;
    private IPurifierPeptide selectedPeptide_ = null;
    /// <summary>
    /// Backing field for CurrentQuantMatch; SilentlySetCurrentQuantMatch writes it directly to skip
    /// the setter's source loading, XIC clearing and change event.
    /// </summary>
    private IQuantitationPeptideMatch currentQuantMatch_ = null;

    /// <summary>
    /// Empty until ProcessingOptionsPath fills it lazily for a new project or a caller sets it.
    /// </summary>
    private string procOptPath_ = string.Empty;

    /// <summary>
    /// The ticDisplayed_ and scanDisplayed_ flags make MDIWindows_ViewChanged ignore the first TIC
    /// or scan view event while they are false, so saved window positions are not overwritten by an
    /// automatic arrange. initialise, an AutoArrange preference change and
    /// SetIgnoreExistingLocations set them true.
    /// </summary>
    private bool ticDisplayed_ = false;
    private bool scanDisplayed_ = false;
    private SummedScan currentSummedScan_ = null;
    private QuantitationTableType_e quantTableType_ = QuantitationTableType_e.Linked;
    private XICManager xicManager_ = null;
    private IPurifierProtein selectedProtein_ = null;
    /// <summary>
    /// Closing and closed state are held in LockableValue wrappers, and IsClosing and IsClosed read
    /// and write them through Value.
    /// </summary>
    private LockableValue<bool> closing_ = new LockableValue<bool>(false);
    private LockableValue<bool> closed_ = new LockableValue<bool>(false);
    /// <summary>
    /// Peak list tree nodes gathered when a de novo run starts; ExpandCompletedDeNovoQueueNodes and
    /// doExpandDeNovoQueue turn them into a lookup by peak list and then clear the list.
    /// </summary>
    private List<PeakListTreePeakListNode> pklNodes_ = new List<PeakListTreePeakListNode>();
    /// <summary>
    /// Created in initialise only when both IsMDRONTA and IsSearchToolbox hold, otherwise it stays
    /// null; it queues peak lists whose de novo run produced solutions until their tree nodes are
    /// added in one batch.
    /// </summary>
    private QueueWrapper<PeakList> ntaDenovoPeakLists_;
    /// <summary>
    /// Per-calculator caches filled on demand by GetFragmentation and GetDigest and emptied entry
    /// by entry by the matching Remove methods.
    /// </summary>
    private Dictionary<FragmentT, GUIMSMSFragmentation> fragmentFragmentations_;
    private Dictionary<DigestT, EnzymeDigest> digestDigests_;
    private ISource currentSource_;
    private Scan currentScan_;

    /// <summary>
    /// Feature handlers that stay null unless a delegate set connects them. Most wrapper methods
    /// below check their handler for null and do nothing without it, and IsAnalysisInfoEnabled and
    /// IsCalculateXICEnabled report availability from these fields.
    /// </summary>
    internal LoadProteinsTreeHandler LoadProteinsTreeHandler;
    internal LoadSearchHandler LoadSearchHandler;
    internal LoadPeakListMascotMatchesHandler PeakListTreeLoadPeptidesHandler;
    internal LoadProteinsTreeProteinsHandler LoadProteinsTreeProteinsHandler;
    internal LoadProteinsTreeProteinPeptideMatchesHandler LoadProteinsTreeProteinPeptideMatchesHandler;
    internal LoadProteinsTreePeptideNodeDuplicatesHandler LoadProteinsTreePeptideNodeDuplicatesHandler;
    internal LoadUnassignedPeptidesNodesHandler LoadUnassignedListPeptideNodesHandler;
    internal UpdateSearchFormatOptionsHandler UpdateSearchFormatOptionsHandler;
    internal DigestProteinHandler DigestProteinHandler;
    internal FragmentPeptideHandler FragmentPeptideHandler;
    internal StartSequenceTagMenuHandler StartSequenceTagMenuHandler;
    internal UpdateSequenceTagHandler UpdateSequenceTagHandler;
    internal DeNovoPeakListHandler DeNovoPeakListHandler;
    internal DeNovoAllPeakListsHandler DeNovoAllPeakListsHandler;
    internal DeNovoScanRangeHandler DeNovoScanRangeHandler;
    internal DeNovoUnassignedListHandler DeNovoUnassignedListHandler;
    internal DisplayAnalysisInfoHandler DisplayAnalysisInfoHandler;
    internal CopyQuantitationTableHandler CopyQuantitationTableHandler;
    internal CalculateXICHandler CalculateXICHandler;
    internal CalculatePeptideXICHandler CalculatePeptideXICHandler;
    internal DoMS1QuantitationHandler DoMS1QuantitationHandler;
    internal ExportQuantitationXMLHandler ExportQuantitationXMLHandler;
    internal ExportStatisticsReportHandler ExportStatisticsReportHandler;
    internal DPPPerfectPeakCalculator DPPPerfectPeakCalculator;
    internal SPPPeakCalculator SPPPeakCalculator;

    /// <summary>
    /// For a project not yet saved to a project file, the path is filled on first read from the new
    /// project definition: its settings project path if one is given, otherwise its processing
    /// options path. For an existing project file it stays whatever was last set, possibly empty.
    /// </summary>
    internal string ProcessingOptionsPath {
      get {
        if (procOptPath_.IsNullOrWhiteSpace() && !ProjectManager.IsExistingProjectFile) {
          procOptPath_ = (ProjectManager.NewProjectDefinition.RovFileForSettingsPath.IsNullOrWhiteSpace()) ? ProjectManager.NewProjectDefinition.ProcessingOptionsPath : ProjectManager.NewProjectDefinition.RovFileForSettingsPath;
        }
        return procOptPath_;
      }
      // Raises the change event only when the value actually differs, so assigning the same path
      // twice does not notify bindings.
      set {
        if (procOptPath_ != value) {
          procOptPath_ = value;
          RaisePropertyChanged("ProcessingOptionsPath");
        }
      }
    }

    internal bool ProcessingOptionsEdited { get; set; }

    /// <summary>
    /// Set true once at the start of Close and never reset, so from then on the node, view and
    /// experiment getters below return null or defaults.
    /// </summary>
    internal bool IsClosing {
      get { return closing_.Value; }
      private set { closing_.Value = value; }
    }

    /// <summary>
    /// Returns null both when the peak list tree has no node for this document and when the node
    /// found is of another type.
    /// </summary>
    internal PeakListTreeProjectManagerNode PeakListTreeProjectManagerNode {
      get {
        IProjectDocumentNode node = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, this);
        return (node != null && node is PeakListTreeProjectManagerNode) ? node as PeakListTreeProjectManagerNode : null;
      }
    }

    /// <summary>
    /// When this document becomes the active one, QuantitationTableFormat is re-announced so
    /// controls bound to the active document pick up this document's table layout.
    /// </summary>
    internal void Application_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      if ((sender == Application) && (e.PropertyName.Equals("ActiveProjectDocument"))) {
        if (Application.ActiveProjectDocument == this) {
          RaisePropertyChanged("QuantitationTableFormat");
        }
      }
    }

    /// <summary>
    /// The precursor tree can return its root node rather than a per-document node, and in that
    /// case the root is asked for its active project manager node.
    /// </summary>
    internal PrecursorTreeProjectManagerNode PrecursorTreeProjectManagerNode {
      get {
        IProjectDocumentNode node = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.Precursor, this);
        if (node != null) {
          if (node is PrecursorTreeProjectManagerNode) {
            return node as PrecursorTreeProjectManagerNode;
          }
          else if (node is PrecursorTreeRootNode) {
            return (node as PrecursorTreeRootNode).GetActiveProjectManagerNode();
          }
        }
        return null;
      }
    }

    /// <summary>
    /// Null while closing or closed, so callers during teardown do not reach tree nodes that are
    /// being removed.
    /// </summary>
    internal PurifierSearchResultsTreeProjectManagerNode SearchResultsTreeProjectManagerNode {
      get {
        if (IsClosed || IsClosing) {
          return null;
        }
        IProjectDocumentNode node = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.Searches, this);
        return (node != null && node is PurifierSearchResultsTreeProjectManagerNode) ? node as PurifierSearchResultsTreeProjectManagerNode : null;
      }
    }

    internal SourceTreeProjectManagerNode SourceTreeProjectManagerNode {
      get {
        if (IsClosing || IsClosed) {
          return null;
        }
        IProjectDocumentNode node = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.Source, this);
        return (node != null && node is SourceTreeProjectManagerNode) ? node as SourceTreeProjectManagerNode : null;
      }
    }

    /// <summary>
    /// Asks the scan view manager for this project's TIC viewer through an out parameter; null
    /// while closing, closed, or when there is no scan view manager.
    /// </summary>
    internal PurifierTICView TICView {
      get {
        if (IsClosing || IsClosed) {
          return null;
        }

        if (Application.ScanViewManager != null) {
          PurifierTICView ticView;
          Application.ScanViewManager.GetTICViewer(ProjectManager, out ticView);
          return ticView;
        }

        return null;
      }
    }

    internal ScanViewerPane ScanView {
      get {
        if (IsClosing || IsClosed) {
          return null;
        }
        if (Application.ScanViewManager != null) {
          ScanViewerPane scanView = null;
          Application.ScanViewManager.GetScanViewer(ProjectManager, out scanView);
          return scanView;
        }
        return null;
      }
    }

    /// <summary>
    /// Gives null, not an empty list, when the search manager has no clients for this document, so
    /// callers must check for null.
    /// </summary>
    internal List<MascotSearchClient> SearchClients {
      get {
        List<MascotSearchClient> lst = null;
        if (Application.MascotSearchManager.TryGetSearchClients(this, out lst)) {
          return lst;
        }
        return null;
      }
    }

    /// <summary>
    /// The private setter acts only on a real transition, raising IsChanged and queueing a GUI
    /// refresh; the preference, source and project manager handlers set it true and a successful
    /// save sets it false.
    /// </summary>
    public bool IsChanged {
      get { return changed_; }
      private set {
        if (changed_ != value) {
          changed_ = value;
          RaisePropertyChanged("IsChanged");
          RaiseGUIRefreshRequest();
        }
      }
    }

    /// <summary>
    /// True as soon as any project holds peak lists; false once the document is closed.
    /// </summary>
    public bool HasPeaklists {
      get {
        if (IsClosed) {
          return false;
        }

        foreach (var project in ProjectManager.Projects) {
          if (project.HasPeaklists) {
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// True when any project has de novo search results; false once closed.
    /// </summary>
    public bool HasDenovoSolutions {
      get {
        if (IsClosed) {
          return false;
        }
        foreach (var project in ProjectManager.Projects) {
          if (project.HasDenovoSearchResults) {
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// True when any project has sequence tags; false once closed.
    /// </summary>
    public bool HasSequenceTags {
      get {
        if (IsClosed) {
          return false;
        }
        foreach (var project in ProjectManager.Projects) {
          if (project.HasSequenceTags) {
            return true;
          }
        }
        return false;
      }
    }

    public int SelectedPeakListIndex {
      get { return selectedPeakListIndex_; }
      internal set {
        if (selectedPeakListIndex_ != value) {
          selectedPeakListIndex_ = value;
          RaisePropertyChanged("SelectedPeakListIndex");
        }
      }
    }

    /// <summary>
    /// Clears the current quant match when the new node is null or asks for quant XICs to be
    /// cleared. Except for search display settings nodes, the node's tree type and path are written
    /// to the project's document data. Exceptions are reported and logged rather than rethrown, so
    /// the field can already hold the new node when a later step fails.
    /// </summary>
    public IPurifierTreeNode LastSelectedTreeNode {
      get { return lastSelectedNode_; }
      internal set {
        try {
          if (lastSelectedNode_ != value) {
            lastSelectedNode_ = value;
            if (lastSelectedNode_ == null || lastSelectedNode_.ShouldNodeSelectionClearQuantXICs()) {
              CurrentQuantMatch = null;
            }
            if (!(LastSelectedTreeNode is ProteinsTreeSearchDisplaySettingsNode)) {
              var tree = Application.ExplorerTreesManager.GetTreeForNode(LastSelectedTreeNode);
              if (tree != null) {
                ProjectManager.DistillerData.Document.SetItemTree(tree.TreeType);
                ProjectManager.DistillerData.Document.ItemPath = LastSelectedTreeNode.GetNodePath();
              }
            }
            RaisePropertyChanged("LastSelectedTreeNode");
          }
        }
        catch (Exception exception) {
          var ex = exception.ToPurifierException();
          PurifierGUISettings.PurifierApplication.ReportException(ex, Source_e.gui);
          PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(exception, Source_e.gui, PurifierApiEnvironment.IsLogExceptionStackTrace);
        }
      }
    }

    /// <summary>
    /// Taken from the first source of the first project; a closed document reports the text format.
    /// </summary>
    public mdroDataSourceFormat_e DataSourceFormat {
      get {
        if (IsClosed) {
          return mdroDataSourceFormat_e.mdroDataSourceFormatText;
        }
        return ProjectManager.Projects[0].Sources.First().Format;
      }
    }

    public quasanix.purifier_api.Search LoadedSearch {
      get { return ProjectManager.LoadedSearch; }
      set { ProjectManager.LoadedSearch = value; }
    }

    /// <summary>
    /// Chooses between the MS/MS and peptide mass fingerprint search forms. When peak lists exist,
    /// the first project whose peak lists are loaded decides, whichever way it answers. Otherwise
    /// any source with MS/MS data gives true, where MS1 summing projects count only loaded sources.
    /// Errors are reported and give false.
    /// </summary>
    public bool IsMSMSSearchDataSet {
      get {
        try {
          if (IsClosed) {
            return false;
          }
          if (ProjectManager.HasPeakLists) {
            foreach (var project in ProjectManager.Projects) {
              var proj = project as quasanix.purifier_api.Project;
              if (proj.HasPeaklists && proj.PeakLists.Loaded) {
                return proj.PeakLists.IsMSMSPresent;
              }
            }
          }
          foreach (var project in ProjectManager.Projects) {
            foreach (var source in project.Sources) {
              var src = source as quasanix.purifier_api.Source;
              if ((ProjectManager.ProjectType != QuantlibProject.PRJ_TYPE.PRJ_MS1SUMMING) || src.IsLoaded) {
                if (src.IsMSMSPresent) {
                  return true;
                }
              }
            }
          }
        }
        catch (Exception exception) {
          var ex = exception.ToPurifierException();
          PurifierGUISettings.PurifierApplication.ReportException(ex, Source_e.gui);
          PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(exception, Source_e.gui, PurifierApiEnvironment.IsLogExceptionStackTrace);
        }
        return false;
      }
    }

    /// <summary>
    /// True when the project holds at least one calculator fragmentation or digest;
    /// calculator_PropertyChanged raises IsCalculator whenever either collection's count changes.
    /// </summary>
    public bool IsCalculator {
      get {
        if (IsClosed) {
          return false;
        }
        return (ProjectManager.DistillerData.Fragmentations != null && ProjectManager.DistillerData.Fragmentations.Count > 0) ||
               (ProjectManager.DistillerData.Digests != null && ProjectManager.DistillerData.Digests.Count > 0);
      }
    }

    /// <summary>
    /// For an independent multifile project the first project whose first source is loaded decides;
    /// otherwise, or if none is loaded, the first source of the first project does. Unknown while
    /// closing or closed, or when there is no source.
    /// </summary>
    public mdroExperimentType_e ExperimentType {
      get {
        if (IsClosed || IsClosing) {
          return mdroExperimentType_e.mdroExperimentTypeUnknown;
        }

        if (ProjectManager.IsIndependentMultifile) {
          foreach (var proj in ProjectManager.Projects) {
            if (proj.Sources.Count() > 0 && proj.Sources.First().IsLoaded) {
              return proj.Sources.First().ExperimentType;
            }
          }
        }
        if (ProjectManager.Projects[0] != null && ProjectManager.Projects[0].Sources != null && ProjectManager.Projects[0].Sources.Count() > 0) {
          return ProjectManager.Projects[0].Sources.First().ExperimentType;
        }
        return mdroExperimentType_e.mdroExperimentTypeUnknown;
      }
    }

    /// <summary>
    /// Here projects are looked up by 1-based index; for example, a single project holding two
    /// sources counts as multifile.
    /// </summary>
    public bool IsMultifile {
      get {
        if (IsClosed) {
          return false;
        }

        return ProjectManager.IsIndependentMultifile || ProjectManager.GetProject(1).Sources.Count() > 1;
      }
    }

    /// <summary>
    /// Updated from the explorer trees manager when the selected scan belongs to this project;
    /// Close clears it before disposing the old scan.
    /// </summary>
    public Scan SelectedScan {
      get { return currentScan_; }
      set {
        if (currentScan_ != value) {
          currentScan_ = value;
          RaisePropertyChanged("SelectedScan");
        }
      }
    }

    public SummedScan SelectedSummedScan {
      get { return currentSummedScan_; }
      set {
        if (currentSummedScan_ != value) {
          currentSummedScan_ = value;
          RaisePropertyChanged("SelectedSummedScan");
        }
      }
    }

    /// <summary>
    /// The getter can change state: with no current source it assigns a loaded source found by
    /// scanning projects 1 to N, and in an independent multifile project a source that is no longer
    /// loaded is replaced by the first loaded first source of any project. Each assignment goes
    /// through the setter and raises SelectedSource. Errors are reported and the current value is
    /// returned.
    /// </summary>
    public ISource SelectedSource {
      get {
        try {
          if (currentSource_ == null) {
            for (int i = 1; i <= ProjectManager.GetNumberOfProjects(); i++) {
              foreach (var source in ProjectManager.GetProject(i).Sources) {
                if (source.IsLoaded) {
                  SelectedSource = source;
                  break;
                }
              }
            }
          }
          else {
            if (!currentSource_.IsLoaded && ProjectManager.IsIndependentMultifile) {
              foreach (var prj in ProjectManager.Projects) {
                if (prj.Sources.First().IsLoaded) {
                  SelectedSource = prj.Sources.First();
                  break;
                }
              }
            }
          }
        }
        catch (Exception exception) {
          var ex = exception.ToPurifierException();
          PurifierGUISettings.PurifierApplication.ReportException(ex, Source_e.gui);
          PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(exception, Source_e.gui, PurifierApiEnvironment.IsLogExceptionStackTrace);
        }
        return currentSource_;
      }
      set {
        if (currentSource_ != value) {
          currentSource_ = value;
          RaisePropertyChanged("SelectedSource");
        }
      }
    }

    /// <summary>
    /// A selected protein that has since been disposed is dropped in the getter; the finally block
    /// raises the change only after null has been handed back, so listeners that read the property
    /// again see null.
    /// </summary>
    public IPurifierProtein SelectedProtein {
      get {
        bool setIt = false;
        if (selectedProtein_ != null && (selectedProtein_ is PurifierProteinMascot) && (selectedProtein_ as PurifierProteinMascot).IsDisposed) {
          selectedProtein_ = null;
          setIt = true;
        }
        try {
          return selectedProtein_;
        }
        finally {
          if (setIt) {
            RaisePropertyChanged("SelectedProtein");
          }
        }
      }
      // Proteins from another project manager are ignored. A protein with the same accession,
      // compared without case, and the same score counts as the current one and changes nothing.
      // Only for the active document is the proteins tree synchronised, and the quantitation table
      // too when in the quantitation toolbox or viewer mode with loaded quantitation results.
      set {
        try {
          if (value != null && value.ProjectManager != ProjectManager) {
            return;
          }
          if (selectedProtein_ != null && (selectedProtein_ is PurifierProteinMascot) && (selectedProtein_ as PurifierProteinMascot).IsDisposed) {
            selectedProtein_ = null;
          }
          if (selectedProtein_ != value) {
            if (value != null && selectedProtein_ != null) {
              if (value.Accession.EqualsIgnoreCase(SelectedProtein.Accession) && value.Score == selectedProtein_.Score) {
                return;
              }
            }
            selectedProtein_ = value;
            if (selectedProtein_ != null && this == Application.ActiveProjectDocument) {
              Application.ExplorerTreesManager.ProteinsTree.SelectProteinNode(selectedProtein_);
              if (Application.ProteinQuantitationTable != null) {
                if (PurifierApiEnvironment.IsQuantitationToolbox || PurifierApiEnvironment.IsViewerMode) {
                  if (LoadedSearch.QuantitationResults != null && LoadedSearch.QuantitationResults.Loaded) {
                    Application.ProteinQuantitationTable.SelectProtein(selectedProtein_);
                  }
                }
              }
            }
            RaisePropertyChanged("SelectedProtein");
          }
        }
        catch (Exception exception) {
          var ex = exception.ToPurifierException();
          PurifierGUISettings.PurifierApplication.ReportException(ex, Source_e.gui);
          PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(exception, Source_e.gui, PurifierApiEnvironment.IsLogExceptionStackTrace);
        }
      }
    }
    /// <summary>
    /// For the active document the owning peak lists are loaded if needed and the peak lists tree
    /// is asked to select the peptide. If the tree finds no node, the previous peptide is restored
    /// and no change event is raised. A found node that can supply a spectrum is shown in the scan
    /// viewer, and with a selected protein the protein tree and quantitation table also select the
    /// match.
    /// </summary>
    public IPurifierPeptide SelectedPeptide {
      get { return selectedPeptide_; }
      set {
        try {
          if (selectedPeptide_ != value) {
            var prev = selectedPeptide_;
            selectedPeptide_ = value;
            if ((this == Application.ActiveProjectDocument) && (selectedPeptide_ != null)) {

              PeakList ownerPeakList = ProjectManager.LoadedSearch.GetPeakListForQuery(selectedPeptide_.Query);
              if (!ownerPeakList.PeakLists.Loaded) {
                ownerPeakList.PeakLists.LoadPeaklists();
              }
              var node = Application.ExplorerTreesManager.PeakListsTree.SelectPeptide(SelectedPeptide);
              if (node != null) {
                Application.ExplorerTreesManager.SelectedPeptide = SelectedPeptide;
                if (node != null && node is ISpectrumSource) {
                  ScanViewerPane scanView = null;
                  Application.ScanViewManager.GetScanViewer(ProjectManager, out scanView);
                  if (scanView != null) {
                    try {
                      scanView.ShowSpectrum(node as ISpectrumSource, false, Application.Settings.IsDisplayedMassRangeLocked);
                    }
                    catch (Exception ex) {
                      GUIUtils.ReportException(ex, Source_e.gui, true);
                    }
                  }
                }
                if (SelectedProtein != null) {
                  Application.ExplorerTreesManager.ProteinsTree.SelectProteinPeptideMatchNode(SelectedProtein, SelectedPeptide);
                  if (Application.ProteinQuantitationTable != null && (PurifierApiEnvironment.IsQuantitationToolbox || PurifierApiEnvironment.IsViewerMode)) {
                    Application.ProteinQuantitationTable.SelectProteinPeptideMatch(SelectedProtein, SelectedPeptide);
                  }
                }
              }
              else {
                selectedPeptide_ = prev;
              }
            }
            // Compared with the saved previous value because a failed tree selection above puts
            // the old peptide back.
            if (selectedPeptide_ != prev) {
              RaisePropertyChanged("SelectedPeptide");
            }

          }
        }
        catch (Exception exception) {
          var ex = exception.ToPurifierException();
          Application.LoggingMonitor.LogException(exception, Source_e.gui, PurifierApiEnvironment.IsLogExceptionStackTrace);
          Application.ReportException(ex, Source_e.gui);
        }
      }
    }
    /// <summary>
    /// A newly set match loads its source when needed, and null clears all XICs. The match's source
    /// becomes the selected source: the only one, or else the first loaded one, which may be null.
    /// For an MS2 match the first peptide is selected and, when the method has a reporter protocol
    /// and an m/z range, the scan viewer zooms to that range padded by 1.0 each side; for example
    /// 113 to 121 is shown as 112 to 122.
    /// </summary>
    public IQuantitationPeptideMatch CurrentQuantMatch {
      get { return currentQuantMatch_; }
      set {
        try {
          if (currentQuantMatch_ != value) {
            currentQuantMatch_ = value;
            if ((currentQuantMatch_ != null) && (!currentQuantMatch_.IsSourceLoaded)) {
              currentQuantMatch_.LoadQuantMatchSource();
            }
            else if (currentQuantMatch_ == null) {
              XICManager.Clear();
            }
            if (currentQuantMatch_ != null) {
              var sources = currentQuantMatch_.GetSource();
              if (sources.Length == 1) {
                SelectedSource = sources[0];
              }
              else {
                SelectedSource = sources.Where(s => s.IsLoaded).FirstOrDefault();
              }
              if (currentQuantMatch_ is MS2QuantMatchPeptide) {
                var peptide = currentQuantMatch_.Peptides.FirstOrDefault();
                if (peptide != null) {
                  SelectedPeptide = peptide;
                  ms_quant_method method = LoadedSearch.QuantitationResults.GetQuantitationMethod();
                  double massStart, massEnd;
                  if ((method.getProtocol() != null) && (method.getProtocol().getReporter() != null) &&
                      (method.GetComponentMZRange(out massStart, out massEnd))) {
                    ScanViewerPane pane = null;
                    Application.ScanViewManager.GetScanViewer(ProjectManager, out pane);
                    if (pane != null) {
                      pane.ScanViewer.ViewRegion(massStart - 1.0, massEnd + 1.0);
                    }
                  }
                }
              }
            }
            RaisePropertyChanged("CurrentQuantMatch");
          }
        }
        catch (Exception exception) {
          PurifierGUISettings.PurifierApplication.ReportException(exception.ToPurifierException(), Source_e.gui);
          PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(exception, Source_e.gui, PurifierApiEnvironment.IsLogExceptionStackTrace);
        }
      }
    }

    /// <summary>
    /// Mirrors the project manager's own loaded flag with no closed check.
    /// </summary>
    public bool IsLoaded { get { return ProjectManager.IsLoaded; } }

    /// <summary>
    /// A 1-based index: 1 unless this is an independent multifile project, where the multiproject's
    /// current index is used.
    /// </summary>
    public int ActiveProjectIndex {
      get {
        if (IsClosed) {
          return 1;
        }
        if (ProjectManager.IsIndependentMultifile) {
          return ProjectManager.Multiproject.CurrentProjectIndex;
        }
        return 1;
      }
    }

    /// <summary>
    /// Also tidies up: a search that is not deleted, has no error and has no results file yet,
    /// while the search manager holds no submitted searches for this document, is deleted as stale.
    /// changed_ is restored directly afterwards so the deletion raises no change event. True is
    /// returned at the first pending search whose submission is still live.
    /// </summary>
    public bool IsSearchSubmitted {
      get {
        if (IsClosed) {
          return false;
        }

        foreach (var proj in ProjectManager.Projects) {
          Project project = project = proj as Project;
          if (project.PurifierSearchStatusList != null) {
            foreach (var search in project.PurifierSearchStatusList) {
              if (!search.isDelete() && search.getError() == 0 && search.getResultsFile().IsNullOrWhiteSpace()) {
                if (!Application.MascotSearchManager.HasSubmittedSearches(this)) {
                  var changed = IsChanged;
                  ProjectManager.DeleteSearch(search);
                  changed_ = changed;
                }
                else {
                  return true;
                }
              }
            }
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Setting it also asks the main window to refresh so command states follow the document's open
    /// state.
    /// </summary>
    public bool IsClosed {
      get { return closed_.Value; }
      private set {
        if (closed_.Value != value) {
          closed_.Value = value;
          RaisePropertyChanged("IsClosed");
          PurifierGUISettings.PurifierApplication.ApplicationMainWindow.RequestRefresh();
        }
      }
    }

    public bool HasSubmittedSearches { get { return Application.MascotSearchManager.HasSubmittedSearches(this); } }

    /// <summary>
    /// Builds a new options object on every read, filled from the project data unless the document
    /// is closed.
    /// </summary>
    public IPeakListFormatOptions PeakListFormatOptions {
      get {
        IPeakListFormatOptions options = new PeakListFormatOptions();
        if (!IsClosed) {
          options.SetupPeakListFormatOptions(ProjectManager.DistillerData, true);
        }
        return options;
      }
    }

    public bool IsAnalysisInfoEnabled {
      get { return DisplayAnalysisInfoHandler != null; }
    }

    public QuantitationTableType_e QuantitationTableFormat {
      get { return quantTableType_; }
      set {
        if (quantTableType_ != value) {
          quantTableType_ = value;
          RaisePropertyChanged("QuantitationTableFormat");
        }
      }
    }

    /// <summary>
    /// Needs both a loaded project and a connected XIC handler.
    /// </summary>
    public bool IsCalculateXICEnabled {
      get { return IsLoaded && CalculateXICHandler != null; }
    }

    /// <summary>
    /// Created on first use, and again after Close has set it to null; HasXICs reads the field so
    /// that checking does not create one.
    /// </summary>
    public XICManager XICManager {
      get {
        if (xicManager_ == null) {
          xicManager_ = new XICManager(this);
        }
        return xicManager_;
      }
    }

    public bool HasXICs { get { return xicManager_ != null && xicManager_.Count > 0; } }

    public MS1QuantReloadOptions_e MS1QuantReloadSettings {
      get;
      set;
    }

    public event
        System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Private: documents are made through OpenProjectDocument, which registers the instance before
    /// initialise wires it up.
    /// </summary>
    private GUIProjectDocument(IProjectManager manager, IPurifierGUIApplication application) : base() {
      ProjectManager = manager;
      Application = application;
    }

    /// <summary>
    /// Wiring order matters: delegates are connected and change handlers subscribed before the
    /// saved search is loaded, so events raised while loading reach this document. The saved search
    /// index is 1-based with 0 meaning none; index 2 loads Searches[1] and waits for it. IsClosed
    /// is set false at the end, and a project with peak lists gets its processing range reset with
    /// -1 for both scan bounds.
    /// </summary>
    private void initialise() {
      if ((PurifierApiEnvironment.IsMDRONTA == true) && PurifierApiEnvironment.IsSearchToolbox) {
        ntaDenovoPeakLists_ = new QueueWrapper<PeakList>(new ConcurrentQueue<PeakList>());
      }

      STBDelegates.Connect(this);
      QTBDelegates.Connect(this);

      ProjectManager.PropertyChanged += projectManager_PropertyChanged;
      ProjectManager.DistillerData.GeneralPrefs.PropertyChanged += generalPrefs_PropertyChanged;
      ProjectManager.DistillerData.TicPrefs.PropertyChanged += ticPrefs_PropertyChanged;
      ProjectManager.DistillerData.ScanPrefs.PropertyChanged += scanPrefs_PropertyChanged;
      ProjectManager.DistillerData.PeakListPrefs.PropertyChanged += peakListPrefs_PropertyChanged;
      ProjectManager.DistillerData.GlobalPrefs.PropertyChanged += globalPrefs_PropertyChanged;
      ProjectManager.DistillerData.MassDeltaPrefs.PropertyChanged += massDeltaPrefs_PropertyChanged;
      ProjectManager.DistillerData.Digests.PropertyChanged += calculator_PropertyChanged;
      ProjectManager.DistillerData.Fragmentations.PropertyChanged += calculator_PropertyChanged;
      ProjectManager.DistillerData.DenovoTagPrefs.Parameters.PropertyChanged += denovoTagPrefs_PropertyChanged;
      ProjectManager.DistillerData.FragmentationPrefs.PropertyChanged += fragmentationPrefs_PropertyChanged;
      ProjectManager.DistillerData.QuantTablePrefs.PropertyChanged += quantTablePrefs_PropertyChanged;
      // Peak lists the project manager wants loaded are routed through doLoadPeakLists so that
      // loading happens on the UI thread.
      ProjectManager.LoadPeakLists = doLoadPeakLists;

      foreach (var proj in ProjectManager.Projects) {
        var project = proj as quasanix.purifier_api.Project;
        foreach (var src in project.Sources) {
          (src as quasanix.purifier_api.Source).PropertyChanged += source_PropertyChanged;
        }
        project.PurifierSearchStatusList.PropertyChanged += purifierSearchStatusList_PropertyChanged;
      }
      (Application.ExplorerTreesManager as INotifyPropertyChanged).PropertyChanged += explorerTreesManager_PropertyChanged;

      GUIRefreshRequested += Application.ExplorerTreesManager.ProjectDocument_RefreshRequested;

      if ((ProjectManager.Searches != null) && (ProjectManager.Searches.Count > 0) &&
          (ProjectManager.DistillerData.getLoadedSearchIndex() > 0)) {
        var search = ProjectManager.Searches[ProjectManager.DistillerData.getLoadedSearchIndex() - 1];

        LoadSearch(search, true);
      }

      // With auto-arrange off, or with no saved TIC or raw scan window position, the flags start
      // true so the first view event is handled normally; only windows with saved positions have
      // their first event ignored.
      if (!ProjectManager.DistillerData.GeneralPrefs.AutoArrange) {
        ticDisplayed_ = true;
        scanDisplayed_ = true;
      }
      else {
        var ticLoc = ProjectManager.DistillerData.Document.GetWinPos(quasanix.purifier_api.distillerdata.DistillerDocument.ROVERVIEWS_e.ROV_TICSCAN);
        var rovLoc = ProjectManager.DistillerData.Document.GetWinPos(quasanix.purifier_api.distillerdata.DistillerDocument.ROVERVIEWS_e.ROV_RAWSCAN);
        if (ticLoc == null || !ticLoc.IsSet) {
          ticDisplayed_ = true;
        }
        if (rovLoc == null || !rovLoc.IsSet) {
          scanDisplayed_ = true;
        }
      }

      IsClosed = false;

      if (ProjectManager.HasPeakLists) {
        Application.PeakListsManager.SetPeaklistsProcessingRange(this, -1, -1, mdroUnits_e.mdroUnitsScanNumber);
      }
    }

    /// <summary>
    /// Returns the existing document when one already wraps this manager, so the same project is
    /// never wired twice. A new document is added to the application's list before initialise runs,
    /// so the list already holds it while initialise loads the saved search.
    /// </summary>
    internal static GUIProjectDocument OpenProjectDocument(IProjectManager manager, IPurifierGUIApplication application) {
      var doc = application.ProjectDocuments.Where(d => d.ProjectManager == manager).FirstOrDefault();
      if (doc != null) {
        return doc;
      }

      doc = new GUIProjectDocument(manager, application);
      application.ProjectDocuments.Add(doc);
      doc.initialise();
      return doc;
    }

    /// <summary>
    /// Gives the saved project file, the multifile master path, or a name derived from the first
    /// source of project 1. Folder-based sources get the suffix appended, so C:\data\sample.dir
    /// becomes C:\data\sample.dir.rov; file sources swap their extension in the same folder, so
    /// C:\data\sample.mzML becomes C:\data\sample.rov.
    /// </summary>
    public string GetDefaultProjectFile() {
      if (ProjectManager.IsExistingProjectFile) {
        return ProjectManager.ProjectFilename;
      }
      else if (ProjectManager.IsIndependentMultifile) {
        return ProjectManager.Multiproject.MasterProjectPath;
      }
      var path = ProjectManager.GetProject(1).Sources.First().Path;
      if (DataSourceFormat.IsFileFolder()) {
        return path + ".rov";
      }
      return Path.Combine(Directory.GetParent(path).FullName, string.Format("{0}.rov", Path.GetFileNameWithoutExtension(path)));
    }

    /// <summary>
    /// Reacts only to Count changes of the digest or fragmentation collections. While calculators
    /// exist the calculator tree and scan viewer panels are refreshed on the UI thread, and
    /// IsCalculator is raised in every case so commands can follow.
    /// </summary>
    private void calculator_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == "Count") {
        if (IsCalculator) {
          Action update = () => {
            Application.ExplorerTreesManager.CalculatorTree.UpdateProjectDocumentNodes(this);
            ScanViewerPane pane = null;
            if (Application.ScanViewManager.GetScanViewer(ProjectManager, out pane)) {
              pane.RefreshPanels(this);
            }
            else {
              pane.RefreshPanels(this);
            }
          };
          if (GUIUtils.IsUIThread) {
            update();
          }
          else {
            Application.InvokeOnUIThread(update);
          }
        }
        RaisePropertyChanged("IsCalculator");
      }
    }

    /// <summary>
    /// Marks the document changed and forwards the original sender and arguments, so subscribers
    /// see the preferences object as sender rather than this document; the peak list, scan, TIC and
    /// de novo tag handlers below follow the same pattern.
    /// </summary>
    private void massDeltaPrefs_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      IsChanged = true;
      if (PropertyChanged != null) {
        PropertyChanged(sender, e);
      }
    }

    private void peakListPrefs_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      IsChanged = true;
      if (PropertyChanged != null) {
        PropertyChanged(sender, e);
      }
    }

    private void scanPrefs_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      IsChanged = true;
      if (PropertyChanged != null) {
        PropertyChanged(sender, e);
      }
    }

    private void ticPrefs_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      IsChanged = true;
      if (PropertyChanged != null) {
        PropertyChanged(sender, e);
      }
    }

    private void denovoTagPrefs_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      IsChanged = true;
      if (PropertyChanged != null) {
        PropertyChanged(sender, e);
      }
    }

    /// <summary>
    /// Besides marking the change, pushes the new C-terminal and N-terminal colours to every
    /// calculator fragmentation so they redraw with the current preferences.
    /// </summary>
    private void fragmentationPrefs_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      IsChanged = true;
      foreach (var frag in ProjectManager.DistillerData.Fragmentations) {
        frag.CTermClr = (sender as quasanix.purifier_api.distillerdata.FragmentationPreferences).ClrCTerm;
        frag.NTermClr = (sender as quasanix.purifier_api.distillerdata.FragmentationPreferences).ClrNTerm;
      }
      if (PropertyChanged != null) {
        PropertyChanged(sender, e);
      }
    }

    /// <summary>
    /// Only a change to the table columns marks the document changed and is forwarded; other
    /// quantitation table preference changes are ignored.
    /// </summary>
    private void quantTablePrefs_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == "Columns") {
        IsChanged = true;
        if (PropertyChanged != null) {
          PropertyChanged(sender, e);
        }
      }
    }

    /// <summary>
    /// An AutoArrange change turns both view flags on, so the next TIC or scan view event is
    /// handled instead of being ignored. The property name is re-raised with this document as
    /// sender.
    /// </summary>
    private void generalPrefs_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      IsChanged = true;
      if (e.PropertyName.Equals("AutoArrange")) {
        if (!ticDisplayed_) {
          ticDisplayed_ = true;
        }
        if (!scanDisplayed_) {
          scanDisplayed_ = true;
        }
      }

      RaisePropertyChanged(e.PropertyName);
    }

    private void globalPrefs_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      IsChanged = true;
      RaisePropertyChanged(e.PropertyName);
    }

    /// <summary>
    /// A source's IsLoaded change is re-raised under the name LoadedSource and updates the main
    /// window title, which can depend on the loaded source.
    /// </summary>
    private void source_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      if (sender is quasanix.purifier_api.Source) {
        if (e.PropertyName == "SummedScans") {
          IsChanged = true;
          RaisePropertyChanged("SummedScans");
        }
        else if (e.PropertyName == "IsLoaded") {
          IsChanged = true;
          RaisePropertyChanged("LoadedSource");

          if ((Application != null) && (Application is PurifierMainWindow)) {
            (Application as PurifierMainWindow).UpdateTitle();
          }
        }
      }
    }

    /// <summary>
    /// Only changes in the number of searches mark the document changed.
    /// </summary>
    private void purifierSearchStatusList_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == "NumberOfSearches") {
        IsChanged = true;
        RaisePropertyChanged("NumberOfSearches");
      }
    }

    /// <summary>
    /// Maps project manager changes onto this document's own events; all but Title also mark the
    /// document changed, and unknown property names are logged at info level.
    /// </summary>
    private void projectManager_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      if (sender == ProjectManager) {
        if (e.PropertyName == "PeakLists") {
          IsChanged = true;
          RaisePropertyChanged("PeakLists");
        }
        else if (e.PropertyName == "Searches") {
          IsChanged = true;
          RaisePropertyChanged("Searches");
        }
        else if (e.PropertyName == "Tags") {
          IsChanged = true;
          RaisePropertyChanged("Tags");
        }
        else if (e.PropertyName == "Denovo") {
          IsChanged = true;
          RaisePropertyChanged("Denovo");
        }
        else if (e.PropertyName == "Quantitation") {
          IsChanged = true;
          RaisePropertyChanged("Quantitation");
        }
        else if (e.PropertyName == "Title") {
          RaisePropertyChanged("Title");
        }
        else if (e.PropertyName == "Projects") {
          IsChanged = true;
          RaisePropertyChanged("Projects");
        }
        else if (e.PropertyName == "LoadedSearch") {
          IsChanged = true;
          RaisePropertyChanged("LoadedSearch");
        }
        else {
          quasanix.msparser.ms_loggingmonitor.getDefaultMonitor().LogMessage(string.Format("PropertyChanged: {0}, but I don't know what to do with it...", e.PropertyName),
                                                                                  Source_e.purifier, Level_e.Info, (int)ErrorCodes_e.ERR_INFO);
        }
      }
    }

    /// <summary>
    /// The long-wait helper and wait cursor cover the deletion, then a tree refresh is queued.
    /// </summary>
    public void DeleteSearch(PurifierSearchStatus search) {
      using (new WFHLongWaitHelper(Application)) {
        using (new WaitCursor()) {
          ProjectManager.DeleteSearch(search);
          RaiseGUIRefreshRequest();
        }
      }
    }

    public void DeleteSearch(PurifierMasterSearch search) {
      using (new WFHLongWaitHelper(Application)) {
        using (new WaitCursor()) {
          ProjectManager.DeleteSearch(search);
          RaiseGUIRefreshRequest();
        }
      }
    }

    /// <summary>
    /// Does nothing when no search loading handler is connected.
    /// </summary>
    internal void LoadSearch(Search search, bool wait = false) {
      LoadSearchHandler?.Invoke(this, search, wait);
    }

    /// <summary>
    /// Saves in place for an existing project file, otherwise falls through to DoSaveAs. On failure
    /// the project manager's error is reported, except that when the manager itself is valid the
    /// first invalid search is reported instead. Success with warnings reports them; clean success
    /// records a recent file once and clears IsChanged. Multifile projects have their tree item
    /// path set again whatever the outcome.
    /// </summary>
    public void DoSave() {
      if (ProjectManager.IsExistingProjectFile) {
        using (new ApplicationBusyLock()) {
          using (ProjectManager.CreateSaveProgressWrapper(false, true)) {
            try {
              using (new WFHLongWaitHelper(Application.ScanViewManager, Application.ExplorerTreesManager)) {
                if (!ProjectManager.SaveAs(ProjectManager.ProjectFilename)) {
                  ErrorHandler handler = ProjectManager;
                  if (handler.isValid() && ProjectManager.HasSearches) {
                    foreach (var search in ProjectManager.Searches) {
                      if (!search.IsValid) {
                        handler = search;
                        break;
                      }
                    }
                  }
                  Application.ReportError(handler);
                  handler.clearAllErrors();

                  ProjectManager.clearAllErrors();
                }
                else {
                  if (!ProjectManager.IsValid) {
                    Application.ReportError(ProjectManager);
                    ProjectManager.clearAllErrors();
                  }
                  else {
                    // The recent-file entry keeps the project path together with the sample number
                    // of the first source of project 1.
                    RecentFileList recents = (Application as PurifierMainWindow).RecentFiles;
                    RecentFile newRecentFile = new RecentFile(ProjectManager.ProjectFilename, FileTypes.FileType_e.Rover,
                                                              string.Empty, ProjectManager.GetProject(1).Sources.First().SampleNumber);
                    if (!recents.IsFilePresent(newRecentFile)) {
                      recents.Add(newRecentFile, true);
                    }
                    IsChanged = false;
                  }
                }
              }
            }
            catch (Exception ex) {
              Application.ReportException(ex, Source_e.purifier);
            }
            finally {
              if (ProjectManager.IsIndependentMultifile) {
                Application.ExplorerTreesManager.SetItemPath(this);
              }
            }
          }
        }
      }
      else {
        DoSaveAs();
      }
    }

    /// <summary>
    /// Returns the dialog's result even when the save itself fails; Cancel when the user dismissed
    /// it. A missing .rov suffix is added with a case-insensitive check, so "run1" is saved as
    /// run1.rov while "RUN1.ROV" stays as typed. A failed save or an exception also cancels every
    /// active progress task and closes the progress dialog once the wait helpers have been
    /// released.
    /// </summary>
    public DialogResult DoSaveAs() {
      DialogResult res = DialogResult.Cancel;
      bool exceptionOccurred = false;
      using (new ApplicationBusyLock()) {
        using (SaveFileDialog sfd = new SaveFileDialog()) {
          sfd.Filter = "Mascot Distiller Files (*.rov)|*.rov|All files (*.*)|*.*";
          if (ProjectManager.IsExistingProjectFile) {
            sfd.FileName = ProjectManager.ProjectFilename;
          }
          else {
            sfd.FileName = GetDefaultProjectFile();
          }
          using (new WinFormsHelpHelper(sfd, "Documents/Reference/Toolbars.htm")) {
            res = sfd.BusyShowDialog();
            if (res == DialogResult.OK) {
              using (ProjectManager.CreateSaveProgressWrapper(false, true)) {
                using (new WFHLongWaitHelper(Application.ScanViewManager, Application.ExplorerTreesManager)) {
                  if (!sfd.FileName.IsNullOrWhiteSpace()) {
                    try {
                      string path = sfd.FileName;
                      if (!path.ToLower().EndsWith(".rov")) {
                        path = path + ".rov";
                      }
                      if (!ProjectManager.SaveAs(path)) {
                        exceptionOccurred = true;
                        // The project manager's error is used unless the manager is valid, in
                        // which case the first invalid search holds the error to report.
                        ErrorHandler handler = ProjectManager;
                        if (handler.isValid() && ProjectManager.HasSearches) {
                          foreach (var search in ProjectManager.Searches) {
                            if (!search.IsValid) {
                              handler = search;
                              break;
                            }
                          }
                        }
                        Application.ReportError(handler);
                        handler.clearAllErrors();

                        ProjectManager.clearAllErrors();
                      }
                      else {
                        if (!ProjectManager.IsValid) {
                          Application.ReportError(ProjectManager);
                          ProjectManager.clearAllErrors();
                        }
                        else {
                          IsChanged = false;
                          (Application as PurifierMainWindow).RecentFiles.Add(new RecentFile(sfd.FileName, FileTypes.FileType_e.Rover, "",
                                                                                              ProjectManager.GetProject(1).Sources.First().SampleNumber), true);
                        }
                      }
                    }
                    catch (Exception ex) {
                      exceptionOccurred = true;
                      Application.ReportException(ex, Source_e.purifier);
                    }
                    finally {
                      if (ProjectManager.IsIndependentMultifile) {
                        Application.ExplorerTreesManager.SetItemPath(this);
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      if (exceptionOccurred) {
        PurifierProgressPump.GetDefaultProgressPump().CancelAllActiveProgressTasks();
        if (Application.ProgressDialog != null) {
          Application.ProgressDialog.RequestClose();
        }
      }
      return res;
    }

    /// <summary>
    /// Does nothing for an invalid project manager; independent multifile projects take the
    /// queued-worker path, everything else the awaited single path.
    /// </summary>
    public void doProcessAndSearch() {
      if (!ProjectManager.IsValid) {
        return;
      }

      if (ProjectManager.IsIndependentMultifile) {
        doProcessAndSearchIndependentMultifile();
      }
      else {
        doProcessAndSearchNonIndependent();
      }
    }

    /// <summary>
    /// Declared async void, so all exceptions are caught inside; the busy lock and the disabled
    /// application span the awaits, and the finally block re-enables the application even on the
    /// early returns. The wait cursor is paused while dialogs are open and resumed for processing.
    /// </summary>
    private async void doProcessAndSearchNonIndependent() {
      using (new ApplicationBusyLock()) {
        Application.SetIsEnabled(false);
        try {
          try {
            using (WaitCursor wc = new WaitCursor()) {
              bool arePeaklists = ProjectManager.HasPeakLists;

              wc.PauseWait();
              Dictionary<string, string> searchOptions = null;
              // The form type follows IsMSMSSearchDataSet: the MS/MS ion search form when MS/MS
              // data exists, the peptide mass fingerprint form otherwise.
              SubmitMascotSearchDlg subDlg = new SubmitMascotSearchDlg(Application, IsMSMSSearchDataSet ?
                      SubmitMascotSearchDlg.SearchFormType_e.MIS : SubmitMascotSearchDlg.SearchFormType_e.PMF);
              subDlg.Owner = Application.ApplicationMainWindow;
              bool? ret = subDlg.DoShowDialog(false);
              if (ret.HasValue && ret.Value) {
                if (subDlg.SearchOptions.ContainsKey(SearchMimeNames_e.QUANTITATION.ToString())) {
                  var ok = DataSourceFormat.DisplayIonMobilitySearchWarning(PeakListFormatOptions as IPeakListFormatOptions7,
                                                                            subDlg.SearchOptions[SearchMimeNames_e.QUANTITATION.ToString()],
                                                                            ProjectManager.MascotServer);
                  if (ok == false) {
                    // Ion mobility data for MS1 quantitation, but the peak list lacks ion mobility: the user chose not to submit.
                    return;
                  }
                }
                searchOptions = subDlg.SearchOptions;
                Application.DumpSearchSettings(searchOptions);
              }
              else {
                return;
              }
              wc.UnpauseWait();

              // Existing peak lists that cover the full scan range do not need to be detected again
              bool doPeakListDetection = true;
              if (arePeaklists) {
                if (ProjectManager.DistillerData.ProcessedScanRange.HasValue) {
                  var range = ProjectManager.DistillerData.ProcessedScanRange.Value;
                  int minScan = range.MinScanNumber;
                  int maxScan = range.MaxScanNumber;
                  quasanix.msparser.ms_loggingmonitor.getDefaultMonitor().logMessage(Level_e.Debug, Source_e.purifier, (int)ErrorCodes_e.MASCOT_APPLICATION,
                                                                                          string.Format("Processed peaklists range={0} to {1}", minScan, maxScan), 0);
                  // A stored processed range of -1 to -1 marks peak lists built over the whole
                  // scan range; any other range, or no stored range, means peak detection runs
                  // again.
                  if (minScan == -1 && maxScan == -1) {
                    doPeakListDetection = false;
                  }
                }
              }

              if (doPeakListDetection) {
                // Ask if user is sure if ok to remove peaklists
                if (arePeaklists) {
                  // Existing peak lists are deleted only after the user accepts losing them and
                  // any results built on them.
                  if (QuestionDeletePeakLists() != MessageBoxResult.OK) {
                    return;
                  }
                  Application.PeakListsManager.DeletePeakLists(null);
                }
                var args = new Dictionary<string, object>();
                args["start_scan"] = -1;
                args["end_scan"] = -1;
                var peakDetectionWorker = new Worker(true, false);
                peakDetectionWorker.DoWork += Application.PeakListsManager.DoWork_PeakDetectionWorker;
                peakDetectionWorker.RunWorkerCompleted += Application.PeakListsManager.DoWork_PeakDetectionWorkerCompleted;

                var waitForIt = new WaitForPeakDetectionCompleted(ProjectManager, 1);
                Application.PeakListsManager.PeakDetectionFinished += waitForIt.PeakDetectionFinished;

                // Detection is weighted as 6 progress units per project, for example 12 for two
                // projects, and runs on a separate thread under IsMDRONTA, multithreaded
                // otherwise.
                WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new WorkerJob(peakDetectionWorker, args, 6 * ProjectManager.Projects.Count,
                    TaskNames.TASK_PROCESSSCANS, (PurifierApiEnvironment.IsMDRONTA == true) ? WorkerJob.ThreadSettings.Separate : WorkerJob.ThreadSettings.MultiThread));

                // Waiting happens on a thread-pool task so the UI thread keeps pumping while the
                // worker runs.
                await Task.Run(() => { WorkerExtensionMethods.WaitForWorkerToFinish(peakDetectionWorker); });
                if (peakDetectionWorker.IsCancelled) {
                  Application.PeakListsManager.PeakDetectionFinished -= waitForIt.PeakDetectionFinished;
                  return;
                }

                // After the worker ends, waits on the PeakDetectionFinished notification for one
                // project with a limit of 60, always unsubscribing afterwards so the helper is not
                // left attached.
                await Task.Run(() => {
                  try {
                    waitForIt.WaitForCompletion(60);
                  }
                  finally {
                    Application.PeakListsManager.PeakDetectionFinished -= waitForIt.PeakDetectionFinished;
                  }
                });
              }
              wc.PauseWait();
              // Under IsMDRONTA the asynchronous submission call is used; otherwise the
              // synchronous one.
              if (PurifierApiEnvironment.IsMDRONTA == true) {
                Application.MascotSearchManager.SubmitAllPeakListsAsync(searchOptions);
              }
              else {
                Application.MascotSearchManager.SubmitAllPeakLists(searchOptions);
              }
              searchOptions = null;
            }
          }
          catch (Exception ex) {
            Application.ReportException(ex, Source_e.gui);
            Application.LoggingMonitor.LogException(ex, Source_e.gui, PurifierApiEnvironment.IsLogExceptionStackTrace);
          }
        }
        finally {
          Application.SetIsEnabled(true);
        }
      }
    }

    /// <summary>
    /// When searches or merged results already exist, the user can cancel, reuse existing search
    /// settings, which skips the submission dialog, or define new ones. The main window is disabled
    /// once the worker is queued and re-enabled in
    /// workCompleted_ProcessAndSearchIndependentMultifile.
    /// </summary>
    private void doProcessAndSearchIndependentMultifile() {
      using (new ApplicationBusyLock()) {
        using (WaitCursor wc = new WaitCursor()) {
          Dictionary<string, string> searchOptions = null;
          bool? ret = null;
          bool submitSearch = true;
          wc.PauseWait();
          if (ProjectManager.IsIndependentMultifile) { // No need to ask this for a standalone project
            if (ProjectManager.HasSearches || ProjectManager.HasMergedSearchResults()) {
              SelectSearchParametersDlg searchDlg = new SelectSearchParametersDlg(this);
              searchDlg.Owner = Application.ApplicationMainWindow;
              ret = searchDlg.BusyShowDialog();
              // An explicit cancel leaves ret false, so nothing is queued; choosing existing
              // settings leaves ret true with those settings.
              if (ret.HasValue && !ret.Value) {
                submitSearch = false;
              }
              else if (!searchDlg.IsUserDefined) {
                submitSearch = false;
                searchOptions = searchDlg.SearchSettings;
              }
            }
          }
          if (submitSearch) {
            SubmitMascotSearchDlg subDlg = new SubmitMascotSearchDlg(Application, IsMSMSSearchDataSet ? SubmitMascotSearchDlg.SearchFormType_e.MIS :
                                                                                      SubmitMascotSearchDlg.SearchFormType_e.PMF);
            subDlg.Owner = Application.ApplicationMainWindow;
            ret = subDlg.DoShowDialog(false);
            if (ret.HasValue && ret.Value) {
              if (subDlg.SearchOptions.ContainsKey(SearchMimeNames_e.QUANTITATION.ToString())) {
                var ok = DataSourceFormat.DisplayIonMobilitySearchWarning(PeakListFormatOptions as IPeakListFormatOptions7,
                                                                          subDlg.SearchOptions[SearchMimeNames_e.QUANTITATION.ToString()],
                                                                          ProjectManager.MascotServer);
                if (ok == false) {
                  // Ion mobility data for MS1 quantitation, but the peak list lacks ion mobility: the user chose not to submit.
                  return;
                }
              }
              searchOptions = subDlg.SearchOptions;
            }
          }
          wc.UnpauseWait();
          if (ret.HasValue && ret.Value) {
            // The progress total is 7 units per project, for example 21 for three projects; the
            // same figure weights the queued job.
            Application.ApplicationMainWindow.IsEnabled = false;
            // Create worker that will handle the projects independently multifile peaklist search
            Worker worker = new Worker(true, false);
            worker.DoWork += doWork_ProcessAndSearchIndependentMultifile;
            worker.RunWorkerCompleted += workCompleted_ProcessAndSearchIndependentMultifile;
            Dictionary<string, object> workerDetails = new Dictionary<string, object>();
            // 50% for peak detection, 50% for search submission
            PurifierRedirectingProgressWrapper progress = new PurifierRedirectingProgressWrapper(7 * ProjectManager.Projects.Count,
                                                                                                TaskNames.TASK_PROCESSANDSEARCH, TaskNames.TASK_SUBMITMASCOTSEARCH, true,
                                                                                                true, Application,
                                                                                                new string[] {PurifierApiResources.IDS_SUBMIT_MASCOTSEARCH,
                                                                                                              TaskNames.TASK_DOWNLOADRESULTFILE,
                                                                                                              TaskNames.TASK_DOWNLOADRESULTFILE.ToResourceMessage()}) 
                                                                                                { Asynchronous = true };
            workerDetails["start_scan"] = -1;
            workerDetails["end_scan"] = -1;
            workerDetails["search_options"] = searchOptions;
            workerDetails["progress"] = progress;
            // Add worker to queue
            WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new WorkerJob(worker, workerDetails, 7 * ProjectManager.Projects.Count,
                TaskNames.TASK_PROCESSANDSEARCH, WorkerJob.ThreadSettings.MultiThread));
          }
        }
      }
    }

    /// <summary>
    /// Runs on a worker thread. The existing peak list check runs directly on the UI thread or
    /// under IsMDRONTA, otherwise it is marshalled to the UI thread. A false result means all
    /// projects already have matching peak lists, so a matching merged search can be reused without
    /// any submission. Otherwise a detection worker is queued and a submission worker is always
    /// queued, and the method polls both every 100 ms until they finish.
    /// </summary>
    private void doWork_ProcessAndSearchIndependentMultifile(Worker sender, DoWorkEventArgs args) {
      using (new ApplicationBusyLock()) {
        Dictionary<string, object> arguments = args.Argument as Dictionary<string, object>;
        // 50% for submitting peak lists, 50% for downloading results
        PurifierRedirectingProgressWrapper progress = arguments["progress"] as PurifierRedirectingProgressWrapper;
        // The completion handler reads the progress wrapper back through this parameter so it can
        // dispose of it.
        sender.AddRunWorkerCompletedEventArgsParameters("progress", progress);
        progress.AdjustChildTotalPercentageHandler = processAndSearchIndependentMultifile_AdjustPercentageCompleted;
        Dictionary<string, string> searchOptions = arguments["search_options"] as Dictionary<string, string>;
        int start = -1;
        int end = -1;
        using (new WaitCursor()) {
          // Pass 1 - enqueue peak list extraction operations.
          bool ret = true;
          if (GUIUtils.IsUIThread || PurifierApiEnvironment.IsMDRONTA == true) {
            ret = Application.PeakListsManager.HandleExistingPeakLists(this, sender, start, end, progress);
          }
          else {
            ret = RunOnUIThread<bool>.Run(Application, new UIMethod<bool>(Application.PeakListsManager.CheckExistingPeaklists),
                                          new object[] { this, sender, start, end, progress });
          }
          // A false result that came from cancellation cancels the whole job rather than being
          // read as existing peak lists.
          if (!ret && sender.CancellationPending) {
            args.Cancel = true;
            return;
          }

          Worker peakDetectionWorker = null;
          Worker searchWorker = null;
          if (!ret) {
            Application.LogMessage("Process And Search: All projects have matching peaklists");
            sender.AddRunWorkerCompletedEventArgsParameters("UpdatePeaklists", false);
            // There are peaklists in all projects.  See if we have search results before we
            // (re-)generate the peaklists
            if (ProjectManager.HasMergedSearchResults()) {
              Search search = null;
              // A reused search goes back as the result with NewSearch false, which makes the
              // completion handler select the existing search node instead of adding one.
              if (ProjectManager.TryFindMatchingSearchResult(searchOptions, out search, progress)) {
                Application.LogMessage("Process And Search: Matching search result found");
                args.Result = search;
                sender.AddRunWorkerCompletedEventArgsParameters("NewSearch", false);
                return;
              }
              else if (progress.IsCancelRequested()) {  // User could of decided to cancel it when it looked for an existing result
                args.Cancel = true;
                sender.RequestCancellation();
                return;
              }
            }
          }
          else {
            sender.AddRunWorkerCompletedEventArgsParameters("UpdatePeaklists", true);
            // Create worker to handle project peak list generation...
            List<Project> lstProcessScans = new List<Project>();
            foreach (var proj in ProjectManager.Projects) {
              var project = proj as Project;
              if (!project.HasPeaklists) {
                lstProcessScans.Add(project);
              }
            }
            progress.UpdateProgressIndeterminate("", ProgressStatus.INDETERMINATE, -1);
            peakDetectionWorker = new Worker(true, false);
            var peakDetectionParams = new Dictionary<string, object>();
            peakDetectionParams["start_scan"] = start;
            peakDetectionParams["end_scan"] = end;
            peakDetectionParams["progress"] = progress;
            peakDetectionParams["format"] = mdroPeakListFormat_e.mdroPeakListFormatMGF;
            peakDetectionParams["load_as_completed"] = true;
            // MS1 summing projects also auto-save and export MGF as peak lists complete, and the
            // search worker auto-saves under the same rule.
            peakDetectionParams["autosave"] = ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_MS1SUMMING;
            peakDetectionParams["autoexportmgf"] = ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_MS1SUMMING;

            peakDetectionWorker.DoWork += Application.PeakListsManager.doWork_PeakDetectionWorkerIM;
            peakDetectionWorker.RunWorkerCompleted += Application.PeakListsManager.DoWork_PeakDetectionWorkerCompleted;
            WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new WorkerJob(peakDetectionWorker, peakDetectionParams, 6 * ProjectManager.Projects.Count,
                TaskNames.TASK_PROCESSSCANS, WorkerJob.ThreadSettings.MultiThread));
          }

          // Create worker to handle submission of peak lists to the Mascot Server as they become available..
          searchWorker = new Worker(true, false);
          searchWorker.DoWork += Application.MascotSearchManager.DoWork_SubmitAllPeakListsAsAvailableIM;
          searchWorker.RunWorkerCompleted += Application.MascotSearchManager.DoWork_SearchPeakListsAsAvailableIMCompleted;
          var searchParams = new Dictionary<string, object>();
          searchParams["document"] = this;
          searchParams["search_options"] = searchOptions;
          searchParams["autosave"] = ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_MS1SUMMING;
          // The submission worker takes peak lists as they become available and gets its own
          // thread, weighted one unit per project.
          WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new WorkerJob(searchWorker, searchParams, ProjectManager.Projects.Count,
                TaskNames.TASK_SUBMITMASCOTSEARCH, WorkerJob.ThreadSettings.Separate));

          // The search worker is always set by this point, so the polling loop runs at least once.
          bool allFinished = (peakDetectionWorker is null);
          allFinished &= (searchWorker is null);

          // If we didn't submit any peaklist extraction jobs to the queue - then we should no show that
          // secondary progress bar...
          if (peakDetectionWorker is null) {
            progress.ShowSecondaryProgress = false;
          }

          // Cancellation spreads both ways: a user cancel stops both workers, a failed worker
          // stops the other, and a cancelled worker raises a cancel on the shared progress.
          while (!allFinished) {
            if (progress.IsCancelRequested()) {
              peakDetectionWorker?.RequestCancellation();
              searchWorker?.RequestCancellation();
            }
            // PeakDetection Fails
            if ((peakDetectionWorker != null) && peakDetectionWorker.IsCompleted && (peakDetectionWorker.Error != 0) &&
                (searchWorker != null) && !searchWorker.IsCompleted) {
              searchWorker.RequestCancellation();
            }
            // Search Submit Fails
            if ((searchWorker != null) && searchWorker.IsCompleted && (searchWorker.Error != 0) &&
                (peakDetectionWorker != null) && !peakDetectionWorker.IsCompleted) {
              peakDetectionWorker.RequestCancellation();
            }
            if ((peakDetectionWorker != null && peakDetectionWorker.IsCancelled) || (searchWorker != null && searchWorker.IsCancelled)) {
              if (!progress.IsCancelRequested()) {
                progress.RequestCancellation();
              }
            }

            // It is possible that the primary and secondary progresses are the same...
            if (peakDetectionWorker != null && peakDetectionWorker.IsCompleted && progress.ShowSecondaryProgress) {
              progress.ShowSecondaryProgress = false;
            }
            Thread.Sleep(100);
            allFinished = true;
            allFinished &= (peakDetectionWorker != null) ? peakDetectionWorker.IsCompleted : true;
            allFinished &= (searchWorker != null) ? searchWorker.IsCompleted : true;
          }
          // Any cancellation, from the user or from either worker, marks the job cancelled.
          if (progress.IsCancelRequested() || (peakDetectionWorker != null && peakDetectionWorker.IsCancelled) || (searchWorker != null && searchWorker.IsCancelled)) {
            args.Cancel = true;
            sender.RequestCancellation();
          }

          // A search worker error is logged in preference to a detection error; only with neither
          // is the search worker's result passed on as a new search.
          if (searchWorker != null && searchWorker.Error != 0) {
            Application.LogMessage("SearchWorker: Error=" + searchWorker.Error + " " + searchWorker.ErrorMessage + "\n" + Application.LoggingController.LastErrorStrackTrace);
          }
          else if (peakDetectionWorker != null && peakDetectionWorker.Error != 0) {
            Application.LogMessage("peakDetectionWorker: Error=" + peakDetectionWorker.Error + " " + peakDetectionWorker.ErrorMessage + "\n" + Application.LoggingController.LastErrorStrackTrace);
          }
          else if (searchWorker != null) {
            // We have no errors, we can display the  results of the search...
            sender.AddRunWorkerCompletedEventArgsParameters("NewSearch", true);
            args.Result = searchWorker.Result;
          }
        }
      }
    }

    /// <summary>
    /// Each project is worth 50 / projects, truncated to a short, for having peak lists and again
    /// for each completed search. For example with three projects the share is 16, so two projects
    /// with peak lists and one completed search give 16 + 16 + 16 = 48.
    /// </summary>
    private double processAndSearchIndependentMultifile_AdjustPercentageCompleted(PurifierAggregatingProgressWrapper source, PurifierProgressItem sender,
                                                                                  ProgressEventArgs e) {
      // Need to use the results form the peak detection progress to decide what percentage complete
      short ret = (short)(50 / ProjectManager.GetNumberOfProjects());
      short cumulative = 0;
      foreach (var project in ProjectManager.Projects) {
        if (project.HasPeaklists) {
          cumulative += ret;
        }
      }

      // Add the share of searches that have already completed
      if (IsDynamicFieldPresent(DynamicFieldNames.COMPLETEDSEARCHES)) {
        int searchesComplete = GetDynamicFieldValue<int>(DynamicFieldNames.COMPLETEDSEARCHES);
        cumulative += (short)(ret * searchesComplete);
      }

      return cumulative;
    }

    /// <summary>
    /// The main window is re-enabled at render priority whatever the outcome. Outcomes are checked
    /// in order: worker error, exception, cancellation, then result. A Search result with NewSearch
    /// true is added to the search results tree and made the active tree, with NewSearch false the
    /// existing node is selected, and with no flag an exception is thrown after the progress is
    /// disposed. A NewSearchDetails result is added as a merged search.
    /// </summary>
    private void workCompleted_ProcessAndSearchIndependentMultifile(Worker sender, RunWorkerCompletedEventArgs args) {
      PurifierProgressWrapper progress = null;
      object obj = null;
      if ((args as PurifierRunWorkerCompletedEventArgs).TryGetParameterValue("progress", out obj) &&
          (obj is PurifierProgressWrapper)) {
        progress = obj as PurifierProgressWrapper;
      }
      try {
        // Just need to setup the tree panels to receive the new search
        Application.GetDispatcher().BeginInvoke((Action)(() => {
          Application.ApplicationMainWindow.IsEnabled = true;
        }), DispatcherPriority.Render);
        if (sender.Error != 0) {
          Application.ReportError(sender.ErrorMessage);
        }
        else if (args.Error != null) {
          Application.ReportException(args.Error, Source_e.purifier);
        }
        else if (args.Cancelled || (progress != null && progress.IsCancelRequested())) {
          return;
        }
        else {
          if (args is PurifierRunWorkerCompletedEventArgs) {
            PurifierRunWorkerCompletedEventArgs pargs = args as PurifierRunWorkerCompletedEventArgs;
            bool? ret = pargs.TryGetParameterValueBool("UpdatePeaklists");
            if (ret.HasValue && ret.Value) {
              // Refresh the peaklists in the GUI
              Application.InvokeOnUIThread(() => Application.ExplorerTreesManager.PeakListsTree.UpdateProjectPeakLists(ProjectManager, 1));
            }
            if (args.Result is Search) {
              ret = pargs.TryGetParameterValueBool("NewSearch");
              if (ret.HasValue) {
                if (ret.Value) {
                  // Oh, its a new search!
                  Application.InvokeOnUIThread(() => {
                    using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication)) {
                      // The results panel is shown again only if it was hidden rather than closed
                      // by the user, and the UI is pumped so the panel exists before the search is
                      // added.
                      if (Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility != Visibility.Visible &&
                          !(Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.Panel.IsClosed)) {
                        Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility = Visibility.Visible;
                        Application.ApplicationMainWindow.ProcessUITasks();
                      }
                      Application.ExplorerTreesManager.SearchResultsTree.AddSearchToTree(args.Result as Search);
                      Application.ExplorerTreesManager.ActiveTree = Application.ExplorerTreesManager.SearchResultsTree;
                    }
                  });
                }
                else {
                  Application.InvokeOnUIThread(() => {
                    using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication)) {
                      if (Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility != Visibility.Visible &&
                          !(Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.Panel.IsClosed)) {
                        Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility = Visibility.Visible;
                        Application.ApplicationMainWindow.ProcessUITasks();
                      }
                      Application.ExplorerTreesManager.SearchResultsTree.SelectSearchResultNode(args.Result as Search);
                    }
                  });
                }
              }
              else {
                throw ErrorCodes_e.INVALID_DATA_SOURCE.GenerateException("NewSearch");
              }
            }
            else if (args.Result is NewSearchDetails) {
              NewSearchDetails nuSearch = args.Result as NewSearchDetails;
              Application.InvokeOnUIThread(() => {
                using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication)) {
                  Application.ExplorerTreesManager.SearchResultsTree.AddNewMergedSearchToTree(nuSearch, Application);
                  (Application.ExplorerTreesManager.SearchResultsTree as IPurifierWinFormsTree).RequestRefresh();
                  if (Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility != Visibility.Visible &&
                      !(Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.Panel.IsClosed)) {
                    Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility = Visibility.Visible;
                    Application.ApplicationMainWindow.ProcessUITasks();
                  }
                }
              });
            }
          }
        }
      }
      finally {
        progress?.Dispose();
      }
    }

    /// <summary>
    /// For independent multifile projects every project must have peak lists; otherwise the project
    /// manager's own flag decides. False while closing or closed.
    /// </summary>
    internal bool DoAllProjectsHavePeakLists() {
      if (IsClosed || IsClosing) {
        return false;
      }
      if (ProjectManager.IsIndependentMultifile) {
        foreach (var prj in ProjectManager.Projects) {
          if (!(prj as Project).HasPeaklists) {
            return false;
          }
        }
        return true;
      }
      else {
        return ProjectManager.HasPeakLists;
      }
    }

    /// <summary>
    /// Installed as the project manager's peak list loading callback; peak lists from another
    /// manager are ignored. Loading runs directly on the UI thread or under IsMDRONTA, and is
    /// marshalled to the UI thread otherwise, always inside the long-wait helper.
    /// </summary>
    private void doLoadPeakLists(PeakLists peaklists) {
      if (peaklists.Project.ProjectManager == ProjectManager) {
        if (GUIUtils.IsUIThread || PurifierApiEnvironment.IsMDRONTA == true) {
          using (new WFHLongWaitHelper(Application.ScanViewManager, Application.ExplorerTreesManager)) {
            peaklists.DoLoadPeaklists();
          }
        }
        else {
          RunOnUIThread<bool>.RunActionOnUIThread(Application,
                                 () => {
                                   using (new WFHLongWaitHelper(Application.ScanViewManager, Application.ExplorerTreesManager)) {
                                     peaklists.DoLoadPeaklists();
                                   }
                                 },
                                 false);
        }
      }
    }

    /// <summary>
    /// The de novo starters share one pattern: disable the application, collect the loaded peak
    /// list nodes for the later batch of solution nodes, mark the document changed, then run the
    /// handler on a task with the progress pump's cancellation token under IsMDRONTA or inline
    /// otherwise. The busy lock is held until the awaited task finishes.
    /// </summary>
    public async void DeNovoUnassigned() {
      using (new ApplicationBusyLock()) {
        if (DeNovoUnassignedListHandler != null) {
          PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
          IProjectDocumentNode pdNode = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, this);
          if (pdNode != null) {
            pklNodes_.Clear();
            (pdNode as IPurifierTreeNode).GetAllLoadedDescendentNodes<PeakListTreePeakListNode>(ref pklNodes_);
          }
          IsChanged = true;

          Action tf = () => {
            DeNovoUnassignedListHandler(this);
          };

          if (PurifierApiEnvironment.IsMDRONTA == true) {
            await Task.Factory.StartNew(tf, PurifierProgressPump.GetDefaultProgressPump().CancellationToken);
          }
          else {
            tf();
          }
        }
      }
    }

    /// <summary>
    /// Same pattern as DeNovoUnassigned, running the all-peak-lists handler.
    /// </summary>
    public async void DeNovoAllPeakLists() {
      using (new ApplicationBusyLock()) {
        if (DeNovoAllPeakListsHandler != null) {
          PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
          IProjectDocumentNode pdNode = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, this);
          if (pdNode != null) {
            pklNodes_.Clear();
            (pdNode as IPurifierTreeNode).GetAllLoadedDescendentNodes<PeakListTreePeakListNode>(ref pklNodes_);
          }
          IsChanged = true;

          Action tf = () => {
            DeNovoAllPeakListsHandler(this);
          };

          if (PurifierApiEnvironment.IsMDRONTA == true) {
            await Task.Factory.StartNew(tf, PurifierProgressPump.GetDefaultProgressPump().CancellationToken);
          }
          else {
            tf();
          }
        }
      }
    }

    /// <summary>
    /// A single peak list needs no node collection, so only the application is disabled and the
    /// document marked changed before the handler runs.
    /// </summary>
    public async void DeNovoPeakList(PeakList peaklist) {
      using (new ApplicationBusyLock()) {
        if (DeNovoPeakListHandler != null) {
          PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
          IsChanged = true;

          Action tf = () => {
            DeNovoPeakListHandler(this, peaklist);
          };

          if (PurifierApiEnvironment.IsMDRONTA == true) {
            await Task.Factory.StartNew(tf, PurifierProgressPump.GetDefaultProgressPump().CancellationToken);
          }
          else {
            tf();
          }
        }
      }
    }

    /// <summary>
    /// Same pattern as DeNovoUnassigned, passing the scan range through to the handler unchanged.
    /// </summary>
    public async void DeNovoScanRange(int startScan, int endScan) {
      using (new ApplicationBusyLock()) {
        if (DeNovoScanRangeHandler != null) {
          PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
          IProjectDocumentNode pdNode = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, this);
          if (pdNode != null) {
            pklNodes_.Clear();
            (pdNode as IPurifierTreeNode).GetAllLoadedDescendentNodes<PeakListTreePeakListNode>(ref pklNodes_);
          }
          IsChanged = true;

          Action tf = () => {
            DeNovoScanRangeHandler(this, startScan, endScan);
          };

          if (PurifierApiEnvironment.IsMDRONTA == true) {
            await Task.Factory.StartNew(tf, PurifierProgressPump.GetDefaultProgressPump().CancellationToken);
          }
          else {
            tf();
          }
        }
      }
    }

    /// <summary>
    /// A null result counts as success. A failure is reported on the UI thread, with a dedicated
    /// message when charge states are missing, and the de novo manager's errors are cleared. The
    /// finally block re-enables the application that the starter disabled.
    /// </summary>
    internal void SinglePeakListDeNovoFinished(PeakList peaklist, bool? ok) {
      try {
        if ((ok.HasValue && ok.Value) || (!ok.HasValue)) {
          doPeakListDeNovoFinishedOK(peaklist, true, true);
        }
        else if (ok.HasValue && !ok.Value) {
          Application.InvokeOnUIThread(new Action(() => {
            DenovoManager manager = peaklist.GetProject().DenovoManager;
            if (manager.getLastError() == (int)ErrorCodes_e.ERR_DENOVO_MISSING_CHARGES) {
              GUIUtils.ReportError(ErrorMessagesGUI.ERR_DENOVO_MISSING_CHARGES);
            }
            else {
              GUIUtils.ReportError(manager);
            }
            manager.clearAllErrors();
          }));
        }
      }
      finally {
        Application.SetIsEnabled(true);
      }
    }

    /// <summary>
    /// Part of a multi-peak-list run: success shows no warning for an empty result, and failures
    /// are not reported here. Under IsMDRONTA the peak list is queued for batched node creation
    /// instead of adding its node at once.
    /// </summary>
    internal void OnePeakListOfManyDeNovoFinished(PeakList peaklist, bool? ok) {
      if ((ok.HasValue && ok.Value) || (!ok.HasValue)) {
        if (PurifierApiEnvironment.IsMDRONTA == true) {
          doPeakListDeNovoFinishedOKNTA(peaklist, false, false);
        }
        else {
          doPeakListDeNovoFinishedOK(peaklist, false, true);
        }
      }
    }

    /// <summary>
    /// Peak lists are queued only when they produced at least one solution.
    /// </summary>
    private void doPeakListDeNovoFinishedOKNTA(PeakList peaklist, bool showNoSolutionsWarning = true, bool expandAndShowNode = true) {
      var solutionSet = peaklist.GetProject().DenovoSearch.DeNovoResults.GetSolutionsForPeakList(peaklist.Index, peaklist.PrecursorMZRatio);
      if (solutionSet == null || solutionSet.GetNumberOfSolutions() == 0) {
        // No solutions
        if (showNoSolutionsWarning) {
          if (!GUIUtils.IsUIThread) {
            Application.InvokeOnUIThread(new Action(() => {
              GUIUtils.DisplayWarningMessage(quasanix.purifier.gui.resources.Purifier.IDS_NODENOVOSOLUTIONS);
            }));
          }
          else {
            GUIUtils.DisplayWarningMessage(quasanix.purifier.gui.resources.Purifier.IDS_NODENOVOSOLUTIONS);
          }
        }
      }
      else if (PurifierApiEnvironment.IsMDRONTA == true) {
        ntaDenovoPeakLists_.Enqueue(peaklist);
      }
    }

    /// <summary>
    /// On the UI thread, finds the tree node for this peak list by its underlying peak list object
    /// and inserts a solutions node after its summed scan node, or at the end if there is none.
    /// Layout is suspended during the change; expanding and scrolling into view happen only when
    /// asked for.
    /// </summary>
    private void doPeakListDeNovoFinishedOK(PeakList peaklist, bool showNoSolutionsWarning = true, bool expandAndShowNode = true) {
      if (peaklist == null) {
        return;
      }

      var solutionSet = peaklist.GetProject().DenovoSearch.DeNovoResults.GetSolutionsForPeakList(peaklist.Index, peaklist.PrecursorMZRatio);
      if (solutionSet == null || solutionSet.GetNumberOfSolutions() == 0) {
        // No solutions
        if (showNoSolutionsWarning) {
          if (!GUIUtils.IsUIThread) {
            Application.InvokeOnUIThread(new Action(() => {
              GUIUtils.DisplayWarningMessage(quasanix.purifier.gui.resources.Purifier.IDS_NODENOVOSOLUTIONS);
            }));
          }
          else {
            GUIUtils.DisplayWarningMessage(quasanix.purifier.gui.resources.Purifier.IDS_NODENOVOSOLUTIONS);
          }
        }
      }
      else {
        Action update = () => {
          IProjectDocumentNode pdNode = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, this);
          if (pdNode != null) {
            Application.ExplorerTreesManager.PeakListsTree.SuspendLayout();
            List<IPurifierTreeNode> lst = new List<IPurifierTreeNode>();
            (pdNode as IPurifierTreeNode).GetAllLoadedDescendentNodes(ref lst);
            PeakListTreePeakListNode peaklistNode =
                lst.Where(n => n is PeakListTreePeakListNode).
                    Where(n => (n as PeakListTreePeakListNode).PeakList.MdroPeakList == peaklist.MdroPeakList).Select(n => n as PeakListTreePeakListNode).FirstOrDefault();
            if (peaklistNode != null) {
              PeakListTreeDeNovoSolutionsNode deNovoNode = new PeakListTreeDeNovoSolutionsNode(peaklistNode);
              IPurifierTreeNode scanNode = null;
              foreach (var node in peaklistNode.GetNodes()) {
                if (node is PeakListTreeSummedScanNode) {
                  scanNode = node;
                  break;
                }
              }
              if (scanNode != null) {
                peaklistNode.InsertChildNodeAfter(deNovoNode, scanNode);
              }
              else {
                peaklistNode.AddChildNode(deNovoNode);
              }
              if (expandAndShowNode) {
                deNovoNode.ExpandAllChildNodes();
                Application.ExplorerTreesManager.PeakListsTree.EnsureVisible(deNovoNode);
              }
            }
            Application.ExplorerTreesManager.PeakListsTree.ResumeLayout();
            if (expandAndShowNode) {
              Application.ExplorerTreesManager.PeakListsTree.RecalcLayout();
            }
          }
        };

        Application.InvokeOnUIThread(update);
      }
    }

    /// <summary>
    /// Runs on the UI thread and reuses the nodes gathered when de novo started, collecting them
    /// again only if that list is empty. A lookup by underlying peak list lets each queued peak
    /// list be matched without searching the tree, and queued entries with no node are skipped.
    /// Progress is the fraction drained; with 4 queued, the first dequeue leaves 3 and shows (4 -
    /// 3) / 4 × 100 = 25. Cancelling stops draining and leaves the rest queued. With no nodes the
    /// list and queue are both cleared.
    /// </summary>
    internal void ExpandCompletedDeNovoQueueNodes(bool? ok) {
      if (ntaDenovoPeakLists_ != null && ntaDenovoPeakLists_.Count > 0) {
        Action update = () => {
          int cnt = ntaDenovoPeakLists_.Count;
          Application.ExplorerTreesManager.PeakListsTree.SuspendLayout();
          {
            IProjectDocumentNode pdNode = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, this);
            if (pdNode != null && pklNodes_.Count == 0) {
              pklNodes_.Clear();
              (pdNode as IPurifierTreeNode).GetAllLoadedDescendentNodes<PeakListTreePeakListNode>(ref pklNodes_);
            }
          }
          if (pklNodes_.Count > 0) {
            using (new WFHLongWaitHelper(Application)) {
              using (new WaitCursor(Application)) {
                using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, quasanix.purifier.gui.resources.Purifier.IDS_ADDING_SOLUTIONS, false, false)) {
                  Dictionary<IPeakList, PeakListTreePeakListNode> dict = new Dictionary<IPeakList, PeakListTreePeakListNode>();
                  progress.UpdateProgressIndeterminate("", ProgressStatus.INDETERMINATE, -1);
                  int i;
                  for (i = 0; i < pklNodes_.Count; i++) {
                    dict[pklNodes_[i].PeakList.MdroPeakList] = pklNodes_[i];
                  }
                  pklNodes_.Clear();
                  if (Application.ExplorerTreesManager.PeakListsTree != null)
                    Application.ExplorerTreesManager.PeakListsTree.BeginUpdate();
                  try {
                    // BeginUpdate is paired with the CallEndUpdate, ResumeLayout and RecalcLayout
                    // in the finally block, so every return path ends the tree update.
                    while (ntaDenovoPeakLists_.Count > 0) {
                      var pkl = ntaDenovoPeakLists_.Dequeue();

                      PeakListTreePeakListNode plNode = null;
                      if (dict.ContainsKey(pkl.MdroPeakList)) {
                        plNode = dict[pkl.MdroPeakList];
                      }

                      if (plNode != null) {
                        new PeakListTreeDeNovoSolutionsNode(plNode).AddToTree();
                      }

                      short perc = (short)((double)(cnt - ntaDenovoPeakLists_.Count) / cnt * 100.0);
                      progress.UpdateProgress(1, perc, perc, false, "", ProgressStatus.UPDATE);
                      if (progress.IsCancelRequested()) {
                        return;
                      }
                    }
                    return;
                  }
                  finally {
                    if (Application.ExplorerTreesManager.PeakListsTree != null) {
                      Application.ExplorerTreesManager.PeakListsTree.CallEndUpdate();
                      Application.ExplorerTreesManager.PeakListsTree.ResumeLayout();
                      Application.ExplorerTreesManager.PeakListsTree.RecalcLayout();
                    }
                  }
                }
              }
            }
          }
          if (Application.ExplorerTreesManager.PeakListsTree != null)
            Application.ExplorerTreesManager.PeakListsTree.BeginUpdate();
          pklNodes_.Clear();
          ntaDenovoPeakLists_.Clear();
          if (Application.ExplorerTreesManager.PeakListsTree != null) {
            Application.ExplorerTreesManager.PeakListsTree.CallEndUpdate();
            Application.ExplorerTreesManager.PeakListsTree.ResumeLayout();
            Application.ExplorerTreesManager.PeakListsTree.RecalcLayout();
          }
        };

        RunOnUIThread<bool>.RunActionOnUIThread(Application, update, false);
      }
    }

    internal void ClearDeNovoSolutionsNodeQueue(bool? ok) {
      if (ntaDenovoPeakLists_ != null && ntaDenovoPeakLists_.Count > 0) {
        ntaDenovoPeakLists_.Clear();
      }
    }

    /// <summary>
    /// The suggested file name swaps .rov for .csv, so C:\data\run1.rov becomes C:\data\run1.csv.
    /// For an MS1 summing project with index 0, progress is split evenly per project, for example
    /// 25 each for four projects; otherwise one child takes 100. ret stays true when the dialog is
    /// cancelled, but with no file name no message is shown.
    /// </summary>
    public void ExportDenovoSolutions(int projectIndex = 0) {
      try {
        bool ret = true;
        string fn = string.Empty;
        using (new WFHLongWaitHelper(Application.ScanViewManager, Application.ExplorerTreesManager)) {
          using (SaveFileDialog sfd = new SaveFileDialog()) {
            sfd.Filter = "Comma Separated Files (*.csv)|*.csv|All files (*.*)|*.*";
            if (ProjectManager.IsExistingProjectFile) {
              sfd.FileName = ProjectManager.ProjectFilename.Replace(".rov", ".csv");
            }
            else {
              sfd.FileName = GetDefaultProjectFile().Replace(".rov", ".csv");
            }
            using (new WinFormsHelpHelper(sfd, "Documents/Reference/Toolbars.htm")) {
              if (sfd.BusyShowDialog() == DialogResult.OK) {
                using (new ApplicationBusyLock()) {
                  using (PurifierAggregatingProgressWrapper progress = new PurifierAggregatingProgressWrapper(1, TaskNames.TASK_EXPORTDENOVO,
                                                                                             true, (ProjectManager.IsIndependentMultifile) && (projectIndex == 0))) {
                    if (ProjectManager.ProjectType != QuantlibProject.PRJ_TYPE.PRJ_MS1SUMMING || projectIndex > 0) {
                      progress.AddChildProgressInformation(TaskNames.TASK_EXPORTDENOVO, 100.0);
                    }
                    else {
                      double t = 100.0 / ProjectManager.GetNumberOfProjects();
                      for (int i = 0; i < ProjectManager.GetNumberOfProjects(); i++) {
                        progress.AddChildProgressInformation(TaskNames.TASK_EXPORTDENOVO, t);
                      }
                    }
                    if (ProjectManager.ExportDeNovoCSV(sfd.FileName, projectIndex)) {
                      ret = true;
                      fn = sfd.FileName;
                    }
                    else {
                      ret = false;
                    }
                  }
                }
              }
            }
          }
        }
        if (ret) {
          if (!fn.IsNullOrWhiteSpace()) {
            Application.DisplayMessage(String.Format(Purifier.IDS_EXPORT_DENOVO_SUCCESS, Path.GetFileName(fn)));
          }
        }
        else {
          Application.ReportError(ProjectManager);
          ProjectManager.clearAllErrors();
        }
      }
      catch (Exception ex) {
        Application.LoggingMonitor.LogException(ex, Source_e.purifier, PurifierApiEnvironment.IsLogExceptionStackTrace);
        Application.ReportException(ex, Source_e.purifier);
      }
    }

    /// <summary>
    /// Exports a single peak list only when it belongs to this project manager, its project has de
    /// novo results and it has at least one solution; otherwise nothing happens. An export that
    /// returns false is reported only if the project manager holds an error.
    /// </summary>
    public void ExportDenovoSolutions(PeakList peaklist) {
      try {
        if (ProjectManager == peaklist.GetProjectManager() && peaklist.GetProject().HasDenovoSearchResults) {
          using (new WFHLongWaitHelper(Application)) {
            var deNovoSearch = peaklist.GetProject().DenovoSearch.GetResultsForPeakList(peaklist);
            if (deNovoSearch.DeNovoResults.GetSolutionsForPeakList(peaklist.Index, peaklist.PrecursorMZRatio).GetNumberOfSolutions() > 0) {
              using (SaveFileDialog sfd = new SaveFileDialog()) {
                sfd.Filter = "Comma Separated Files (*.csv)|*.csv|All files (*.*)|*.*";
                if (ProjectManager.IsExistingProjectFile) {
                  sfd.FileName = ProjectManager.ProjectFilename.Replace(".rov", ".csv");
                }
                else {
                  sfd.FileName = GetDefaultProjectFile().Replace(".rov", ".csv");
                }
                using (new WinFormsHelpHelper(sfd, "Documents/Reference/Toolbars.htm")) {
                  if (sfd.BusyShowDialog() == DialogResult.OK) {
                    bool ok = false;
                    using (new PurifierAggregatingProgressWrapper(1, TaskNames.TASK_EXPORTDENOVO, false, false)) {
                      using (System.IO.StreamWriter sw = new System.IO.StreamWriter(sfd.FileName)) {
                        ok = deNovoSearch.ExportToCSV(sw);
                      }
                    }
                    if (ok) {
                      Application.DisplayMessage(String.Format(Purifier.IDS_EXPORT_DENOVO_SUCCESS, Path.GetFileName(sfd.FileName)));
                    }
                    else if (!ProjectManager.IsValid) {  // if there was an actual export error, display it...
                      Application.ReportError(ProjectManager);
                      ProjectManager.clearAllErrors();
                    }
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex) {
        Application.LoggingMonitor.LogException(ex, Source_e.purifier, PurifierApiEnvironment.IsLogExceptionStackTrace);
        Application.ReportException(ex, Source_e.purifier);
      }
    }

    /// <summary>
    /// Runs the refresh on the UI thread, marshalling when called from elsewhere.
    /// </summary>
    internal void RefreshDenovoSolutions() {
      if (!GUIUtils.IsUIThread) {
        Application.InvokeOnUIThread(new Action(() => {
          doRefreshDenovoSolutions();
        }));
      }
      else {
        doRefreshDenovoSolutions();
      }
    }

    /// <summary>
    /// For projects that no longer report de novo results but whose de novo search is marked
    /// deleted, removes the solutions nodes still linked to that search. The node list is gathered
    /// once, on first need, and nested solutions nodes are skipped because removing their parent
    /// removes them too.
    /// </summary>
    private void doRefreshDenovoSolutions() {
      using (new WFHLongWaitHelper(Application)) {
        PurifierPeakListTree tree = Application.ExplorerTreesManager.PeakListsTree;
        IProjectDocumentNode pdNode = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, this);
        if (tree != null && pdNode != null) {
          tree.SuspendLayout();
          List<IPurifierTreeNode> childNodes = null;
          foreach (var project in ProjectManager.Projects) {
            if (!project.HasDenovoSearchResults) {
              if (project.DenovoSearch != null && project.DenovoSearch.IsDelete) {
                // This denovo should of been deleted, but it is still referenced by the GUI, delete all
                // the denovo solution nodes that for the associated project...
                if (childNodes == null) {
                  childNodes = new List<IPurifierTreeNode>();
                  (pdNode as IPurifierTreeNode).GetAllLoadedDescendentNodes(ref childNodes);
                }
                var peakListSolutionsNodes = from n in childNodes
                                             where n is PeakListTreeDeNovoSolutionsNode &&
                                                   !(n.ParentNode is PeakListTreeDeNovoSolutionsNode) &&
                                                   (n as PeakListTreeDeNovoSolutionsNode).DeNovoSearch == project.DenovoSearch
                                             select n as PeakListTreeDeNovoSolutionsNode;
                if (peakListSolutionsNodes != null) {
                  foreach (var peakListSolutionsNode in peakListSolutionsNodes) {
                    peakListSolutionsNode.ParentNode.RemoveChildNode(peakListSolutionsNode);
                  }
                }
              }
            }
          }
          tree.ResumeLayout();
          tree.RecalcLayout();
        }
      }
    }

    /// <summary>
    /// False when the peak list's project has no de novo search; otherwise the search reports
    /// whether solutions were deleted.
    /// </summary>
    internal bool DeletePeakListDeNovoSolutions(PeakList pkl) {
      if (pkl.GetProject().DenovoSearch == null) {
        return false;
      }
      return pkl.GetProject().DenovoSearch.DeletePeaklistSolutions(pkl.Index, pkl.PrecursorMZRatio);
    }

    /// <summary>
    /// De novo progress over several projects: each project is worth 100 / projects and completed
    /// projects count in full. For example with four projects, two done and the current one at 40
    /// %, the total is 25 × 2 + 0.4 × 25 = 60. Other tasks report the aggregate's own figure.
    /// </summary>
    internal double AdjustMultifileDenovoTotalPercentageCompleted(PurifierAggregatingProgressWrapper source, PurifierProgressItem sender, ProgressEventArgs e) {
      if (sender.Name == TaskNames.TASK_DENOVO_PEAKLISTS.ToResourceMessage()) {
        double projectPercentage = (100.0 / ProjectManager.GetNumberOfProjects());
        int completedProjects = GetDynamicFieldValue<int>(DynamicFieldNames.DENOVOPROJECTSCOMPLETED);
        return projectPercentage * completedProjects + (e.TotalPercentageComplete / 100.0) * projectPercentage;
      }
      else {
        return source.GetPercentageCompleted();
      }
    }

    /// <summary>
    /// Closed and closing states are checked again inside the dispatched action because the
    /// document may close between queueing and running. Render priority lets the refresh come
    /// before lower-priority work, and exceptions from subscribers are logged, not rethrown.
    /// </summary>
    internal void RaiseGUIRefreshRequest() {
      if ((!IsClosing) && (!IsClosed) && (GUIRefreshRequested != null)) {
        Application.GetDispatcher().BeginInvoke((Action)(() => {
          try {
            if ((GUIRefreshRequested != null) && (!IsClosed) && (!IsClosing)) {
              GUIRefreshRequested(this, new EventArgs());
            }
          }
          catch (Exception exception) {
            PurifierApiEnvironment.LoggingMonitor.LogException(exception.ToPurifierException(), Source_e.gui, PurifierApiEnvironment.IsLogExceptionStackTrace);
          }
        }), DispatcherPriority.Render);
      }
    }

    /// <summary>
    /// Submitted search clients are closed first so no results arrive for deleted searches. The de
    /// novo flag is read before deletion so that the solution nodes are refreshed only when there
    /// were results that the deletion could remove.
    /// </summary>
    internal void DeleteSearches(bool deleteSequenceTags = true) {
      if (Application.MascotSearchManager.HasSubmittedSearches(this)) {
        Application.MascotSearchManager.CloseSearchClients(this);
      }
      var hasDenovoResults = HasDenovoSolutions;
      ProjectManager.DeleteSearches(deleteSequenceTags);
      if (hasDenovoResults) {
        RefreshDenovoSolutions();
      }
      RaiseGUIRefreshRequest();
    }

    /// <summary>
    /// Tags are flagged for deletion rather than removed, and SequenceTags is raised once however
    /// many were flagged; IsChanged is not touched here.
    /// </summary>
    internal void DeleteSequenceTags() {
      if (HasSequenceTags) {
        bool removedSequenceTags = false;
        foreach (var project in ProjectManager.Projects) {
          foreach (var seqTag in project.SequenceTags.Tags) {
            if (!seqTag.IsDelete) {
              seqTag.IsDelete = true;
              if (!removedSequenceTags) {
                removedSequenceTags = true;
              }
            }
          }
        }
        if (removedSequenceTags) {
          RaisePropertyChanged("SequenceTags");
        }
      }
    }

    /// <summary>
    /// Re-entry is refused once closing has started. Delegates and change handlers are disconnected
    /// first, so the teardown below cannot mark the document changed or queue refreshes. Viewers
    /// and tree nodes are removed before the project manager is unloaded and disposed, and the
    /// selected scans are cleared before disposal so listeners see null rather than a disposed
    /// scan.
    /// </summary>
    internal void Close() {
      using (new ApplicationBusyLock()) {
        if (IsClosed || IsClosing) {
          return;
        }
        IsClosing = true;

        STBDelegates.Disconnect(this);
        QTBDelegates.Disconnect(this);
        disconnectPropertyChangedHandlers();

        PurifierGUISettings.PurifierApplication.MDIViewChanged -= MDIWindows_ViewChanged;

        ProjectManager.LoadPeakLists = null;

        Application.PeakListsManager.ClearProjectDocumentProcessRange(this);
        using (new WFHLongWaitHelper(Application)) {
          using (new WaitCursor()) {
            if (HasSubmittedSearches) {
              Application.MascotSearchManager.CloseSearchClients(this);
            }
            if (Application.PeakListTable.PurifierPeakList != null) {
              if (Application.PeakListTable.PurifierPeakList.GetProjectManager() == ProjectManager) {
                Application.PeakListTable.PeakListTreeNode = null;
              }
            }
            Application.ScanViewManager.RemoveProjectScanViewers(this);
            Application.ExplorerTreesManager.RemoveProjectDocumentNodes(this);
            if (SelectedSource != null) {
              SelectedSource.IsLoaded = false;
            }
            if (SelectedScan != null) {
              var scan = SelectedScan;
              SelectedScan = null;
              scan.Dispose();
            }
            if (SelectedSummedScan != null) {
              var sscan = SelectedSummedScan;
              SelectedSummedScan = null;
              sscan.Dispose();
            }
            // The fragmentation table is cleared only when the peptide it shows comes from a
            // search of this project manager, leaving other documents' displays intact.
            if (Application.MSMSFragmentationTable != null) {
              if (Application.MSMSFragmentationTable.Fragmentation != null) {
                if (Application.MSMSFragmentationTable.Fragmentation.Peptide != null) {
                  if (Application.MSMSFragmentationTable.Fragmentation.Peptide is PurifierPeptideMascot) {
                    if ((Application.MSMSFragmentationTable.Fragmentation.Peptide as PurifierPeptideMascot).SearchResult.ProjectManager == ProjectManager) {
                      Application.MSMSFragmentationTable.Fragmentation = null;
                      Application.MSMSFragmentationTable.massErrorGraph_.ClearData();
                    }
                  }
                }
              }
            }
            ProjectManager.Unload();
            ProjectManager.Dispose();
            // Dropping the subscribers first means the IsClosed change below reaches no document
            // listeners, though the main window refresh still runs.
            PropertyChanged = null;
            xicManager_ = null;
            IsClosed = true;
          }
        }
        // A full collection runs after unloading, and command states are revalidated because the
        // closed document can no longer serve them.
        GC.Collect();
        GUIUtils.RevalidateCommandExecution();
      }
    }

    /// <summary>
    /// Runs on the UI thread, marshalling when called from elsewhere.
    /// </summary>
    internal void SetDefaultView() {
      if (GUIUtils.IsUIThread) {
        doSetDefaultView();
      }
      else {
        Application.InvokeOnUIThread(new Action(() => {
          doSetDefaultView();
        }));
      }
    }

    /// <summary>
    /// Restores the saved view once per document. The saved tree becomes active if its panel is
    /// visible. A zero-width tree is replaced by a screenshot while the saved item path is applied,
    /// then restored. If no node was selected, the current project's first source is selected,
    /// loading it first in multifile projects. The finally block re-enables the application and
    /// clears IsChanged, since restoring the view raises changes that are not user edits.
    /// </summary>
    private void doSetDefaultView() {
      using (new ApplicationBusyLock()) {
        if (!displayedOnce_) {
          displayedOnce_ = true;
          Application.SetIsEnabled(false);
          try {
            using (new WFHLongWaitHelper(Application)) {
              using (new WaitCursor()) {
                if (ProjectManager.DistillerData.Document != null) {
                  var ddoc = ProjectManager.DistillerData.Document;
                  var curTree = Application.ExplorerTreesManager.GetTree(ddoc.GetCurrentTree());
                  Application.ExplorerTreesManager.ActiveTree = curTree != null && Application.ExplorerTreesManager.GetTreeBindingHelperForTree(curTree).PanelVisibility == Visibility.Visible ? curTree : Application.ExplorerTreesManager.ActiveTree;
                  bool unhider = (curTree is IPurifierWinFormsTree) && ((curTree as CommonTools.TreeListView).Width == 0);

                  if (unhider) {
                    curTree.ReplaceTreeWithScreenShot();
                  }
                  LockableValue<bool> treeNodeSelected = new LockableValue<bool>(false);
                  try {
                    treeNodeSelected.Value = Application.ExplorerTreesManager.SetItemPath(this);
                  }
                  catch (Exception e) {
                    PurifierApiEnvironment.LoggingMonitor.LogException(e, Source_e.gui, PurifierApiEnvironment.IsLogExceptionStackTrace);
                  }

                  if (unhider) {
                    curTree.RestoreTreeFromScreenShot();
                  }

                  if (!treeNodeSelected.Value) {
                    if (ProjectManager.IsIndependentMultifile) {
                      if (!ProjectManager.GetProject(ProjectManager.Multiproject.CurrentProjectIndex).Sources.First().IsLoaded) {
                        ProjectManager.GetProject(ProjectManager.Multiproject.CurrentProjectIndex).Sources.First().IsLoaded = true;
                      }
                      Application.ExplorerTreesManager.SelectedSource = ProjectManager.GetProject(ProjectManager.Multiproject.CurrentProjectIndex).Sources.First();
                    }
                    else {
                      Application.ExplorerTreesManager.SelectedSource = ProjectManager.GetProject(1).Sources.First();
                    }
                  }
                  else {
                    // Set the TIC displays outside of the FileTree.SetCurrentItemPath method call. With (v.v. large projects
                    // particular) this call can change the current item (always see with TIC mz vs intensity displays)...
                    var source = ProjectManager.GetLoadedSource();
                    if ((source != null) && (Application.ExplorerTreesManager.SelectedSource == null)) {
                      Application.ExplorerTreesManager.SelectedSource = source;
                    }
                  }
                  // Failures while restoring the digest table position are ignored so they cannot
                  // stop the rest of the view from opening.
                  try {
                    ddoc.SetViewPosition(Application, quasanix.purifier_api.distillerdata.DistillerDocument.ROVERVIEWS_e.ROV_DIGESTTABLE);
                  }
                  catch {
                  }
                }
              }
            }
          }
          finally {
            // Don't want everything to be disabled when the project is loaded
            Application.SetIsEnabled(true);
            if (IsChanged) {
              IsChanged = false;
            }
          }
        }
      }
    }

    /// <summary>
    /// Writes the backing field directly, so no GUI refresh is queued, but always raises IsChanged,
    /// even when the document was already marked changed.
    /// </summary>
    internal void MarkAsModified() {
      if (!IsChanged) {
        changed_ = true;
      }
      RaisePropertyChanged("IsChanged");
    }

    /// <summary>
    /// Writes the panel's bounds into the saved window position for the view. A maximized panel
    /// takes the full MDI group size; otherwise right and bottom are location plus size, so X 10
    /// with width 300 gives right 310.
    /// </summary>
    internal void UpdateMDILocation(quasanix.purifier_api.distillerdata.DistillerDocument.ROVERVIEWS_e view, DocumentPanel panel) {
      if (panel != null) {
        var pt = panel.MDILocation;
        WinPos pos = ProjectManager.DistillerData.Document.GetWinPos(view);
        pos.Left = (int)panel.MDILocation.X;
        pos.Top = (int)panel.MDILocation.Y;
        if (panel.IsMaximized || (panel.MDIState == MDIState.Maximized)) {
          pos.Right = (int)Application.MdiLayoutGroup.RenderSize.Width;
          pos.Bottom = (int)Application.MdiLayoutGroup.RenderSize.Height;
        }
        else {
          pos.Right = (int)(panel.MDILocation.X + panel.MDISize.Width);
          pos.Bottom = (int)(panel.MDILocation.Y + panel.MDISize.Height);
        }
      }
    }

    /// <summary>
    /// An existing project, or one with no processing options path, uses the project title;
    /// otherwise the path is shortened with an ellipsis to 100 characters, split at backslashes.
    /// </summary>
    internal string GetProcOptsDialogTitle() {
      if (ProjectManager.IsExistingProjectFile || ProcessingOptionsPath.IsNullOrWhiteSpace()) {
        return ProjectManager.Title;
      }
      return StringExtensionMethods.EllipsisFilePath(ProcessingOptionsPath, 100, '\\');
    }

    internal void DisplayAnalysisInfoDialog() {
      if (DisplayAnalysisInfoHandler != null) {
        DisplayAnalysisInfoHandler(this);
      }
    }

    /// <summary>
    /// Skipped when the fragment mass type is MH+ negative. Projects are checked one by one, and
    /// the loop stops at the start of the next pass once a warning has been shown. MS1 summing
    /// projects check only projects whose first source is loaded.
    /// </summary>
    internal void DisplayChargeStateWarning() {
      bool showWarn = false;
      if (ProjectManager.DistillerData.PeakListPrefs.MassTypeFragment != mdroMassType_e.mdroMassTypeMHPlusNeg) {
        foreach (var proj in ProjectManager.Projects) {
          var project = proj as quasanix.purifier_api.Project;
          if (showWarn) {
            return;
          }
          if (ProjectManager.ProjectType != QuantlibProject.PRJ_TYPE.PRJ_MS1SUMMING || project.Sources.First().IsLoaded) {
            ProcessingOptions options = project.ProjectProcessingOptions;
            if (options.MSMS != null) {
              showWarn = MDROExtensionMethods.DisplayChargeStateWarning(options, (ProjectManager.DistillerData.PeakListFormatOptions as mdroapi.IPeakListFormatOptions2).FragmentIonsMassType,
                                                                        ProjectManager.DistillerData.PeakListFormatOptions as mdroapi.IPeakListFormatOptions7,
                                                                        ProjectManager.MascotServer);
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds one warning that lists what a server change would remove. Any project-level search,
    /// or any search in the project manager, counts as a search result, and quantitation counts
    /// once a search has quantitation results. OK is returned without asking when nothing would be
    /// lost.
    /// </summary>
    internal MessageBoxResult QuestionChangeServer() {
      bool hasDenovo = false;
      bool hasSearch = false;
      bool hasQuant = false;

      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("{0}\n", Purifier.TXT_WARN_REMOVAL);
      foreach (var proj in ProjectManager.Projects) {
        var project = proj as quasanix.purifier_api.Project;
        if (project.HasDenovoSearchResults) {
          hasDenovo = true;
        }
        if (project.HasSubSearches) {
          hasSearch = true;
        }
      }

      if (ProjectManager.HasSearches) {
        if (hasSearch == false) {
          hasSearch = true;
        }
        foreach (var search in ProjectManager.Searches) {
          if (search.QuantitationResults != null) {
            hasQuant = true;
            break;
          }
        }
      }
      if (hasDenovo || hasSearch || hasQuant) {
        if (hasSearch) {
          sb.Append("\t-Mascot Search Results\n");
        }
        if (hasQuant) {
          sb.Append("\t-Quantitation Results\n");
        }
        if (hasDenovo) {
          sb.Append("\t-Denovo Results\n");
        }
        return GUIUtils.DisplayOkCancelWarningMessage(sb.ToString());
      }
      return MessageBoxResult.OK;
    }

    /// <summary>
    /// Peak lists are always listed, but the dialog appears only when something besides them would
    /// be lost; otherwise OK is returned without asking. The scan over projects and searches is
    /// timed.
    /// </summary>
    internal MessageBoxResult QuestionDeletePeakLists() {
      bool hasDenovo = false;
      bool hasSearch = false;
      bool hasTags = false;
      bool hasQuant = false;

      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("{0}\n", Purifier.TXT_WARN_REMOVAL);
      sb.Append("\t-Peak Lists\n");

      using (new TaskTimer("Checking for existing denovo, tags, searches and quantitation data", ErrorCodes_e.MASCOT_APPLICATION)) {
        foreach (var proj in ProjectManager.Projects) {
          var project = proj as quasanix.purifier_api.Project;
          if (project.HasDenovoSearchResults) {
            hasDenovo = true;
          }
          if (project.HasSequenceTags) {
            hasTags = true;
          }
          if (project.HasSubSearches) {
            hasSearch = true;
          }
        }

        if (ProjectManager.HasSearches) {
          if (hasSearch == false) {
            hasSearch = true;
          }
          foreach (var search in ProjectManager.Searches) {
            if (search.QuantitationResults != null) {
              hasQuant = true;
              break;
            }
          }
        }
      }
      if (hasSearch) {
        sb.Append("\t-Mascot Search Results\n");
      }
      if (hasQuant) {
        sb.Append("\t-Quantitation Results\n");
      }
      if (hasDenovo) {
        sb.Append("\t-Denovo Results\n");
      }
      if (hasTags) {
        sb.Append("\t-Sequence Tag Results\n");
      }
      if (hasSearch || hasQuant || hasDenovo || hasTags) {
        return GUIUtils.DisplayOkCancelWarningMessage(sb.ToString());
      }
      return MessageBoxResult.OK;
    }

    /// <summary>
    /// Always asks; independent multifile projects add a line with the number of sub-projects
    /// affected.
    /// </summary>
    internal MessageBoxResult QuestionDeleteSearch() {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("{0}\n", Purifier.TXT_WARN_REMOVAL);
      sb.Append("\t-Mascot Search Result\n");
      if (ProjectManager.IsIndependentMultifile) {
        sb.AppendFormat("\t-Mascot Search Results in {0} sub-project(s)\n", ProjectManager.Projects.Count);
      }
      return GUIUtils.DisplayOkCancelWarningMessage(sb.ToString());
    }

    /// <summary>
    /// Always asks; the quantitation line is added only when recalcQuant is set.
    /// </summary>
    internal MessageBoxResult QuestionUpdateFormatOptions(bool recalcQuant = false) {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("{0}\n", Purifier.TXT_WARN_UPDATE);
      sb.AppendFormat("\t-Re-load Mascot search results\n");
      if (recalcQuant) {
        sb.Append("\t-Re-calculate Quantitation result\n");
      }

      return GUIUtils.DisplayOkCancelWarningMessage(sb.ToString());
    }

    /// <summary>
    /// A normalisation method with no peptide or protein list gets the normalisation warning when
    /// only some ranges are used or the report hit count is limited (anything but -1), and the
    /// general recalculation advisory otherwise; no normalisation method also gives the advisory. A
    /// method that normalises against named peptides or proteins returns OK without asking.
    /// </summary>
    internal MessageBoxResult QuestionRecalcQuantitation(PurifierNumberRanges ranges, ms_quant_method method) {
      bool needAdvisory = false;
      if (method.HaveNormalisationMethod()) {
        if (!method.getNormalisation().havePeptides() && !method.getNormalisation().haveProteins()) {
          if (!ranges.IsAll || (ranges.IsAll && LoadedSearch.SearchDisplaySettings.ReportNumberHits != -1)) {
            return GUIUtils.DisplayOkCancelWarningMessage(Purifier.TXT_WARN_NORMALISATION);
          }
          else {
            needAdvisory = true;
          }
        }
      }
      else {
        needAdvisory = true;
      }
      if (needAdvisory) {
        return GUIUtils.DisplayOkCancelWarningMessage(Purifier.TXT_WARN_QUANT_RECALC);
      }
      return MessageBoxResult.OK;
    }

    /// <summary>
    /// OK without asking when there are no de novo results or tags, or when neither de novo nor tag
    /// settings changed. Search and quantitation lines appear only for a server change, and de novo
    /// results are listed for a de novo or server change.
    /// </summary>
    internal MessageBoxResult QuestionUpdatePreferences(bool denovo, bool tag, bool serverChanged) {
      if (!HasDenovoSolutions && !HasSequenceTags) {
        return MessageBoxResult.OK;
      }

      if (!denovo && !tag) {
        return MessageBoxResult.OK;
      }

      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("{0}\n", Purifier.TXT_WARN_UPDATE_REMOVAL);
      if (serverChanged && ProjectManager.HasSearches) {
        sb.Append("\t-Mascot Search Results\n");
        foreach (var search in ProjectManager.Searches) {
          if (search.QuantitationResults != null) {
            sb.Append("\t-Quantitation Results\n");
            break;
          }
        }
      }
      if ((denovo || serverChanged) && HasDenovoSolutions) {
        sb.Append("\t-Denovo Results\n");
      }
      if (tag && HasSequenceTags) {
        sb.Append("\t-Sequence Tag Results\n");
      }

      sb.AppendFormat("\n{0}", Purifier.TXT_WISH_TO_CONTINUE);
      return GUIUtils.DisplayOkCancelWarningMessage(sb.ToString());
    }

    /// <summary>
    /// Cancel, not OK, when there are no quantitation results to delete, so callers treat that as
    /// nothing to do.
    /// </summary>
    internal MessageBoxResult QuestionDeleteQuantitation() {
      if (LoadedSearch != null) {
        if (LoadedSearch.QuantitationResults != null) {
          StringBuilder sb = new StringBuilder();
          sb.AppendFormat("{0}\n", Purifier.TXT_WARN_REMOVAL);
          sb.Append("\t-Quantitation Results\n");
          return GUIUtils.DisplayOkCancelWarningMessage(sb.ToString());
        }
      }
      return MessageBoxResult.Cancel;
    }

    /// <summary>
    /// Flags the results for deletion rather than removing them.
    /// </summary>
    internal void DeleteQuantitationResults() {
      if (LoadedSearch != null && (LoadedSearch.QuantitationResults != null)) {
        LoadedSearch.QuantitationResults.IsDelete = true;
        IsChanged = true;
      }
    }

    /// <summary>
    /// Applies only to results for the loaded search. New results mark the old ones deleted before
    /// replacing them; the same object marks the document changed only when it carries a new
    /// report.
    /// </summary>
    internal void SetQuantitationResults(QuantitationData quantResults) {
      if ((LoadedSearch != null) && (LoadedSearch == quantResults.Search)) {
        if (LoadedSearch.QuantitationResults != quantResults) {
          DeleteQuantitationResults();
          LoadedSearch.QuantitationResults = quantResults;
          IsChanged = true;
        }
        else {
          if (quantResults.IsNewReport && !IsChanged) {
            IsChanged = true;
          }
        }
      }
    }

    /// <summary>
    /// True only when there are quantitation results and reloading them succeeds, in which case the
    /// document is marked changed.
    /// </summary>
    internal bool ReloadQuantitationResultsAfterDisplayChange(PurifierNumberRanges quantRange = null) {
      if (LoadedSearch != null) {
        if (LoadedSearch.QuantitationResults != null) {
          if (LoadedSearch.LoadQuantitationResults(quantRange)) {
            IsChanged = true;
            return true;
          }
        }
      }
      return false;
    }

    private void RaisePropertyChanged(String property) {
      if (PropertyChanged != null) {
        PropertyChanged(this, new PropertyChangedEventArgs(property));
      }
    }

    /// <summary>
    /// While any open MDI window is not yet visible, the suppress flag is set and the event
    /// ignored; the first event after all are visible clears the flag and is ignored as well. The
    /// first TIC or scan event is then dropped while its display flag is false. After that, TIC and
    /// scan events are either auto-arranged or cascaded for new projects, and ChangeZOrder makes
    /// the matching pane the active MDI item.
    /// </summary>
    internal void MDIWindows_ViewChanged(Object sender, ArrangeMDIWindowsEventArgs args) {

      // If the GUIApplication is not loading a project then all MDI windows should be visible
      if (Application.MdiGroup.Items.Where(w => !w.IsClosed && !w.IsVisible && w.Visibility == System.Windows.Visibility.Visible).FirstOrDefault() != null) {
        if (Application is PurifierMainWindow && !(Application as PurifierMainWindow).SuppressArrangeMDIWindowsEvent) {
          (Application as PurifierMainWindow).SuppressArrangeMDIWindowsEvent = true;
        }
        return;
      }

      // ...otherwise, reset it for next time.
      if (Application is PurifierMainWindow && (Application as PurifierMainWindow).SuppressArrangeMDIWindowsEvent) {
        (Application as PurifierMainWindow).SuppressArrangeMDIWindowsEvent = false;
        return;
      }

      if (args.ViewType == PurifierMDIView_e.TIC) {
        if (!ticDisplayed_) {
          ticDisplayed_ = true;
          return;
        }
      }
      else if (args.ViewType == PurifierMDIView_e.SCAN) {
        if (!scanDisplayed_) {
          scanDisplayed_ = true;
          return;
        }
      }

      IPurifierGUIApplication app = null;
      if (sender is IPurifierGUIApplication) {
        app = sender as IPurifierGUIApplication;
      }
      if (app != null) {
        var scanViewMgr = app.ScanViewManager;
        if ((args.ViewType == PurifierMDIView_e.TIC) || (args.ViewType == PurifierMDIView_e.SCAN)) {
          var tic = scanViewMgr.DoesProjectManagerHaveTICViewer(ProjectManager) ? app.PaneTicScanViewer : null;
          var scan = scanViewMgr.DoesProjectManagerHaveScanViewer(ProjectManager) ? app.PaneRawScanViewer : null;
          // A pane belonging to this project is preferred; otherwise the application's pane for
          // the requested type is used.
          var bringToFront = (args.ViewType == PurifierMDIView_e.SCAN) ? scan : tic;
          if (bringToFront == null) {
            bringToFront = (args.ViewType == PurifierMDIView_e.TIC) ? app.PaneTicScanViewer : app.PaneRawScanViewer;
          }

          if (ProjectManager.DistillerData.GeneralPrefs.AutoArrange) {
            if (!bringToFront.IsHiddenOrClosed()) {
              doScanTICResize(tic, scan, app, args.ViewType);
            }
          }
          else {
            if (!bringToFront.IsHiddenOrClosed()) {
              if (!ProjectManager.IsExistingProjectFile) {
                // Different project types, means that they might be on top of each other
                DockLayoutManager dlm = LayoutItemsHelper.GetDockLayoutManager(app.MdiLayoutGroup);
                dlm.MDIController.Cascade(bringToFront);
              }
            }
          }
          if (args.ChangeZOrder) {
            // Try and make the appropriate window the "active" document in the MDI Layout Group...
            if (!bringToFront.IsHiddenOrClosed() && (LayoutItemsHelper.GetDockLayoutManager(app.MdiGroup).ActiveMDIItem != bringToFront)) {
              LayoutItemsHelper.GetDockLayoutManager(app.MdiGroup).ActiveMDIItem = bringToFront;
            }
          }
        }
        else if (args.ViewType == PurifierMDIView_e.PEAKLISTTABLE) {
          var pkl = app.PanePeakLists;
          if (args.ChangeZOrder) {
            // Try and make the appropriate window the "active" document in the MDI Layout Group...
            if (pkl.IsVisible && !pkl.IsClosed && (LayoutItemsHelper.GetDockLayoutManager(app.MdiGroup).ActiveMDIItem != pkl)) {
              LayoutItemsHelper.GetDockLayoutManager(app.MdiGroup).ActiveMDIItem = pkl;
            }
          }
        }
        else if (args.ViewType == PurifierMDIView_e.FRAGMENTATIONTABLE) {
          var mst = app.PaneMSMSFragmentationTable;
          if (args.ChangeZOrder) {
            // Try and make the appropriate window the "active" document in the MDI Layout Group...
            if (mst.IsVisible && !mst.IsClosed && (LayoutItemsHelper.GetDockLayoutManager(app.MdiGroup).ActiveMDIItem != mst)) {
              LayoutItemsHelper.GetDockLayoutManager(app.MdiGroup).ActiveMDIItem = mst;
            }
          }
        }
        else if (args.ViewType == PurifierMDIView_e.RESIZE) {
          if (ProjectManager.DistillerData.GeneralPrefs.AutoArrange) {
            var tic = scanViewMgr.DoesProjectManagerHaveTICViewer(ProjectManager) ? app.PaneTicScanViewer : null;
            var scan = scanViewMgr.DoesProjectManagerHaveScanViewer(ProjectManager) ? app.PaneRawScanViewer : null;
            doScanTICResize(tic, scan, app, args.ViewType);
          }
        }
        else if (args.ViewType == PurifierMDIView_e.DIGESTTABLE) {
          var pvt = app.PaneProteinViewTable;
          if (args.ChangeZOrder) {

            // Try and make the appropriate window the "active" document in the MDI Layout Group...
            if (pvt.IsVisible && !pvt.IsClosed && (LayoutItemsHelper.GetDockLayoutManager(app.MdiGroup).ActiveMDIItem != pvt)) {
              LayoutItemsHelper.GetDockLayoutManager(app.MdiGroup).ActiveMDIItem = pvt;
            }
          }
        }
      }
    }

    /// <summary>
    /// The TIC takes 25 % of the MDI height, all of it when only the TIC is showing, none when only
    /// the scan is. At 800 pixels the TIC gets 200 and the scan 600. Maximized panes are restored
    /// first. The scan is sized 50 pixels short and then to full height at background priority, and
    /// the TIC is placed through the dispatcher; sizes never drop below 1.
    /// </summary>
    private void doScanTICResize(DocumentPanel tic, DocumentPanel scan, IPurifierGUIApplication parentWindow, PurifierMDIView_e viewType) {
      if (tic == null && scan == null) {
        return;
      }
      double perc = 0.25;

      if (viewType == PurifierMDIView_e.RESIZE) {
        if ((tic == null) || (tic.IsHiddenOrClosed())) {
          if ((scan != null) && !scan.IsHiddenOrClosed()) {
            perc = 0;
          }
        }
        if ((tic != null) && (!tic.IsHiddenOrClosed())) {
          if ((scan == null) || (scan.IsHiddenOrClosed())) {
            perc = 1;
          }
        }
      }
      else {
        if ((tic == null) || (tic.IsHiddenOrClosed())) {
          if ((scan != null) && !scan.IsHiddenOrClosed()) {
            perc = 0;
          }
        }
        if ((tic != null) && (!tic.IsHiddenOrClosed())) {
          if ((scan == null) || (scan.IsHiddenOrClosed())) {
            perc = 1;
          }
        }
      }

      var rct = new Rect(0, 0, parentWindow.MdiLayoutGroup.RenderSize.Width, parentWindow.MdiLayoutGroup.RenderSize.Height);
      double ticHeight = Math.Floor(rct.Height * perc);
      double scanHeight = Math.Floor(rct.Height - ticHeight);
      if ((tic != null) && (!tic.IsHiddenOrClosed())) {
        if (tic.IsMaximized) {
          LayoutItemsHelper.GetDockLayoutManager(parentWindow.MdiLayoutGroup).MDIController.Restore(tic);
        }
        Application.GetDispatcher().BeginInvoke(new Action(() => {
          tic.MDILocation = new Point(0, 0);
          tic.MDISize = new Size(Math.Max(rct.Width, 1), Math.Max(ticHeight, 1));
        }));
      }
      if ((scan != null) && (!scan.IsHiddenOrClosed())) {
        if (scan.IsMaximized) {
          LayoutItemsHelper.GetDockLayoutManager(parentWindow.MdiLayoutGroup).MDIController.Restore(scan);
        }
        scan.MDILocation = new Point(0, ticHeight);
        scan.MDISize = new Size(Math.Max(rct.Width, 1), Math.Max(scanHeight - 50, 1));
        Application.GetDispatcher().BeginInvoke(new Action(() => {
          if (scan != null && (!scan.IsHiddenOrClosed())) {
            scan.MDISize = new Size(Math.Max(rct.Width, 1), Math.Max(scanHeight, 1));
          }
        }), DispatcherPriority.Background);
      }
    }

    /// <summary>
    /// Turns both view flags on so the next TIC and scan events are handled rather than ignored.
    /// </summary>
    internal void SetIgnoreExistingLocations() {
      ticDisplayed_ = true;
      scanDisplayed_ = true;
    }

    /// <summary>
    /// Mirrors the trees manager's selection into this document only for items of this project
    /// manager, and clears it when the tree's selection is cleared. The active tree is recorded
    /// only while this is the active open document.
    /// </summary>
    private void explorerTreesManager_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      if ((sender == Application.ExplorerTreesManager) && (e.PropertyName.Equals("ActiveTree"))) {
        if ((Application.ActiveProjectDocument == this) && (!IsClosed)) {
          ProjectManager.DistillerData.Document.SetCurrentTree(Application.ExplorerTreesManager.ActiveTree.TreeType);
        }
      }
      else if ((sender == Application.ExplorerTreesManager) && (e.PropertyName.Equals("SelectedScan"))) {
        if (Application.ExplorerTreesManager.SelectedScan != null) {
          if (Application.ExplorerTreesManager.SelectedScan.Source.Project.ProjectManager == ProjectManager) {
            SelectedScan = Application.ExplorerTreesManager.SelectedScan;
          }
        }
        else {
          SelectedScan = null;
        }
      }
      else if ((sender == Application.ExplorerTreesManager) && (e.PropertyName.Equals("SelectedSummedScan"))) {
        if (Application.ExplorerTreesManager.SelectedSummedScan != null && Application.ExplorerTreesManager.SelectedSummedScan.Source != null) {
          if (Application.ExplorerTreesManager.SelectedSummedScan.Source.Project.ProjectManager == ProjectManager) {
            SelectedSummedScan = Application.ExplorerTreesManager.SelectedSummedScan;
          }
        }
        else {
          SelectedSummedScan = null;
        }
      }
      else if ((sender == Application.ExplorerTreesManager) && (e.PropertyName.Equals("SelectedSource"))) {
        if (Application.ExplorerTreesManager.SelectedSource != null) {
          if (Application.ExplorerTreesManager.SelectedSource.Project.ProjectManager == ProjectManager) {
            SelectedSource = Application.ExplorerTreesManager.SelectedSource;
          }
        }
        else {
          SelectedSource = null;
        }
      }
    }

    /// <summary>
    /// Does nothing when no format options handler is connected.
    /// </summary>
    internal void HandleFormatOptionsClicked() {
      if (UpdateSearchFormatOptionsHandler != null) {
        UpdateSearchFormatOptionsHandler(this);
      }
    }

    /// <summary>
    /// Loads the unassigned list on a thread-pool task and ignores the load result. When the count
    /// is available, the unassigned node is marked as having children and, if asked, collapsed and
    /// then expanded on the UI thread under suspended layout. The document is marked changed and
    /// the cursor and application restored even if loading failed.
    /// </summary>
    internal async void LoadUnassignedList(bool expand = false) {
      Application.SetIsEnabled(false);
      Application.UseWaitCursor();
      await Task.Run<bool>(() => {
        return ProjectManager.LoadedSearch.LoadUnassigned();
      });
      if (ProjectManager.LoadedSearch.PeptidesManager.NumberOfUnassigned != null) {
        foreach (IPurifierTreeNode node in
            Application.ExplorerTreesManager.ProteinsTree.GetProjectDocumentNode(this).GetNodes()) {
          if (node is ProteinsTreeUnassignedNode) {
            (node as ProteinsTreeUnassignedNode).HasChildren = true;
            if (expand) {
              Application.InvokeOnUIThread(new Action(() => {
                Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Proteins);
                using (new WFHLongWaitHelper(Application)) {
                  node.SetExpanded(false);
                  (node as ProteinsTreeUnassignedNode).Expand();
                }
                Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Proteins);
              }));
            }
            break;
          }
        }
      }
      IsChanged = true;
      Application.UseStandardCursor();
      Application.SetIsEnabled(true);
    }

    /// <summary>
    /// Acts only when unassigned peptides are set to load: turns that off, marks the document
    /// changed and empties the unassigned node.
    /// </summary>
    internal void UnloadUnassignedList() {
      if (ProjectManager.LoadedSearch.SearchDisplaySettings.IsLoadUnassigned) {
        ProjectManager.LoadedSearch.SearchDisplaySettings.IsLoadUnassigned = false;
        IsChanged = true;
        using (new WFHLongWaitHelper(Application)) {
          Application.UseWaitCursor();
          foreach (IPurifierTreeNode node in
              Application.ExplorerTreesManager.ProteinsTree.GetProjectDocumentNode(this).GetNodes()) {
            if (node is ProteinsTreeUnassignedNode) {
              Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Proteins);
              (node as ProteinsTreeUnassignedNode).ClearChildNodes(true);
              (node as ProteinsTreeUnassignedNode).HasChildren = false;
              Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Proteins);
            }
          }
          Application.UseStandardCursor();
        }
      }
    }

    /// <summary>
    /// Undoes the subscriptions made in initialise, and also removes the handler for the
    /// application's active document change.
    /// </summary>
    private void disconnectPropertyChangedHandlers() {
      ProjectManager.PropertyChanged -= projectManager_PropertyChanged;
      ProjectManager.DistillerData.GeneralPrefs.PropertyChanged -= generalPrefs_PropertyChanged;
      ProjectManager.DistillerData.TicPrefs.PropertyChanged -= ticPrefs_PropertyChanged;
      ProjectManager.DistillerData.ScanPrefs.PropertyChanged -= scanPrefs_PropertyChanged;
      ProjectManager.DistillerData.PeakListPrefs.PropertyChanged -= peakListPrefs_PropertyChanged;
      ProjectManager.DistillerData.GlobalPrefs.PropertyChanged -= globalPrefs_PropertyChanged;
      ProjectManager.DistillerData.MassDeltaPrefs.PropertyChanged -= massDeltaPrefs_PropertyChanged;
      ProjectManager.DistillerData.Digests.PropertyChanged -= calculator_PropertyChanged;
      ProjectManager.DistillerData.Fragmentations.PropertyChanged -= calculator_PropertyChanged;
      ProjectManager.DistillerData.DenovoTagPrefs.Parameters.PropertyChanged -= denovoTagPrefs_PropertyChanged;
      ProjectManager.DistillerData.FragmentationPrefs.PropertyChanged -= fragmentationPrefs_PropertyChanged;
      ProjectManager.DistillerData.QuantTablePrefs.PropertyChanged -= quantTablePrefs_PropertyChanged;
      ProjectManager.LoadPeakLists = doLoadPeakLists;

      foreach (var proj in ProjectManager.Projects) {
        var project = proj as quasanix.purifier_api.Project;
        foreach (var src in project.Sources) {
          (src as quasanix.purifier_api.Source).PropertyChanged -= source_PropertyChanged;
        }
        project.PurifierSearchStatusList.PropertyChanged -= purifierSearchStatusList_PropertyChanged;
      }
      (Application.ExplorerTreesManager as INotifyPropertyChanged).PropertyChanged -= explorerTreesManager_PropertyChanged;

      GUIRefreshRequested -= Application.ExplorerTreesManager.ProjectDocument_RefreshRequested;
      (Application as INotifyPropertyChanged).PropertyChanged -= Application_PropertyChanged;
    }

    /// <summary>
    /// One fragmentation object per calculator fragment, created on first request with the
    /// project's data and reused until RemoveMSMSFragmentation drops it.
    /// </summary>
    public GUIMSMSFragmentation GetFragmentation(FragmentT fragment) {
      if (fragmentFragmentations_ == null) {
        fragmentFragmentations_ = new Dictionary<FragmentT, GUIMSMSFragmentation>();
      }
      if (!fragmentFragmentations_.ContainsKey(fragment)) {
        fragmentFragmentations_.Add(fragment, new GUIMSMSFragmentation(fragment, ProjectManager.DistillerData));
      }
      return fragmentFragmentations_[fragment];
    }

    public void RemoveMSMSFragmentation(FragmentT fragment) {
      if (fragmentFragmentations_ != null) {
        if (fragmentFragmentations_.ContainsKey(fragment)) {
          fragmentFragmentations_.Remove(fragment);
        }
      }
    }

    public EnzymeDigest GetDigest(DigestT digest) {
      if (digestDigests_ == null) {
        digestDigests_ = new Dictionary<DigestT, EnzymeDigest>();
      }
      if (!digestDigests_.ContainsKey(digest)) {
        // Digests are cached per calculator digest, like the fragmentations above, until
        // RemoveEnzymeDigest is called.
        digestDigests_.Add(digest, new EnzymeDigestUser(digest, ProjectManager));
      }
      return digestDigests_[digest];
    }

    public void RemoveEnzymeDigest(DigestT digest) {
      if (digestDigests_ != null) {
        if (digestDigests_.ContainsKey(digest)) {
          digestDigests_.Remove(digest);
        }
      }
    }

    internal void ExportQuantitationXML(bool completeReport) {
      if (ExportQuantitationXMLHandler != null) {
        ExportQuantitationXMLHandler(this, completeReport);
      }
    }

    internal void ExportStatsReport() {
      if (ExportStatisticsReportHandler != null) {
        ExportStatisticsReportHandler(this);
      }
    }

    internal void DoMS1Quantitation(PurifierNumberRanges ranges) {
      if (DoMS1QuantitationHandler != null) {
        DoMS1QuantitationHandler(this, ranges);
      }
    }

    /// <summary>
    /// Copies only for the active document, under the busy lock.
    /// </summary>
    internal void CopyQuantitationTablesToClipboard() {
      using (new ApplicationBusyLock()) {
        if ((CopyQuantitationTableHandler != null) && (Application.ActiveProjectDocument == this)) {
          CopyQuantitationTableHandler(this);
        }
      }
    }

    /// <summary>
    /// The handler runs only when the project is loaded and the XIC handler is connected.
    /// </summary>
    internal void CalculateUserXIC() {
      using (new ApplicationBusyLock()) {
        if (IsCalculateXICEnabled) {
          CalculateXICHandler(this);
        }
      }
    }

    /// <summary>
    /// Enabled by the same check as CalculateUserXIC, which tests the project's loaded state and
    /// the user XIC handler.
    /// </summary>
    internal void CalculatePeptideXIC(IPurifierPeptide peptide) {
      using (new ApplicationBusyLock()) {
        if (IsCalculateXICEnabled) {
          CalculatePeptideXICHandler(this, peptide);
        }
      }
    }

    /// <summary>
    /// Creates the XIC manager on demand, as the XICManager property does.
    /// </summary>
    internal void AddXIC(XIC xic) {
      if (xicManager_ == null) {
        xicManager_ = new XICManager(this);
      }
      xicManager_.AddXIC(xic);
    }

    /// <summary>
    /// Changes only the field: no source loading, no XIC clearing, no selection change and no
    /// event.
    /// </summary>
    internal void SilentlySetCurrentQuantMatch(MS1QuantMatch match) {
      if (currentQuantMatch_ != match) {
        currentQuantMatch_ = match;
      }
    }

    /// <summary>
    /// Only for an MS1 quant match with a connected calculator. Under IsMDRONTA the calculation
    /// runs on a task that is waited for under a wait cursor; otherwise it runs inline inside the
    /// long-wait helper. Null is returned for other matches or after a reported error.
    /// </summary>
    internal Tuple<List<PurifierXYTrace>, IPeakListCollection2> GetPerfectPeakDPP(ISpectrumSource spectrum) {
      try {
        if (DPPPerfectPeakCalculator != null && (CurrentQuantMatch is MS1QuantMatch)) {
          Tuple<List<PurifierXYTrace>, IPeakListCollection2> ret = null;

          Action action = () => {
            ret = DPPPerfectPeakCalculator(CurrentQuantMatch as MS1QuantMatch, spectrum);
          };

          if (PurifierApiEnvironment.IsMDRONTA == true) {
            using (new WaitCursor()) {
              TaskExtensionMethods.WaitForCompleted(Task.Factory.StartNew(action, PurifierProgressPump.GetDefaultProgressPump().CancellationToken));
            }
          }
          else {
            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication)) {
              using (new WaitCursor()) {
                action();
              }
            }
          }
          return ret;
        }
      }
      catch (Exception exception) {
        Application.LoggingMonitor.LogException(exception, Source_e.gui, PurifierApiEnvironment.IsLogExceptionStackTrace);
        Application.ReportException(exception, Source_e.gui);
      }

      return null;
    }

    /// <summary>
    /// Clears the caller's marker and selection lists first, so they hold only what this
    /// calculation adds; null for other matches or after an error.
    /// </summary>
    internal IPeakListCollection2 GetSPPPeak(ISpectrumSource spectrum, ref List<MassMark> markers, ref List<bool> selected) {
      if ((SPPPeakCalculator != null) && (CurrentQuantMatch is MS1QuantMatch)) {
        try {
          if (markers != null) {
            markers.Clear();
          }
          if (selected != null) {
            selected.Clear();
          }
          return SPPPeakCalculator(CurrentQuantMatch as MS1QuantMatch, spectrum.ToSpectrum().MdroSpectrum.Scans, ref markers, ref selected);
        }
        catch (Exception exception) {
          Application.LoggingMonitor.LogException(exception, Source_e.gui, PurifierApiEnvironment.IsLogExceptionStackTrace);
          Application.ReportException(exception, Source_e.gui);
        }
      }
      return null;
    }

    /// <summary>
    /// The calculator tree and scan viewer refresh from calculator_PropertyChanged, run on the
    /// calling thread.
    /// </summary>
    private void doRefreshCalculators() {
      Application.ExplorerTreesManager.CalculatorTree.UpdateProjectDocumentNodes(this);
      ScanViewerPane pane = null;
      if (Application.ScanViewManager.GetScanViewer(ProjectManager, out pane)) {
        pane.RefreshPanels(this);
      }
      else {
        pane.RefreshPanels(this);
      }
    }

    /// <summary>
    /// The same batch as ExpandCompletedDeNovoQueueNodes, run on the calling thread with the tree's
    /// layout suspended through its Control base.
    /// </summary>
    private void doExpandDeNovoQueue() {
      int cnt = ntaDenovoPeakLists_.Count;
      var ctrl = Application.ExplorerTreesManager.PeakListsTree as Control;
      ctrl?.SuspendLayout();
      IProjectDocumentNode pdNode = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, this);
      if (pdNode != null && pklNodes_.Count == 0) {
        pklNodes_.Clear();
        (pdNode as IPurifierTreeNode).GetAllLoadedDescendentNodes<PeakListTreePeakListNode>(ref pklNodes_);
      }
      if (pklNodes_.Count > 0) {
        using (new WFHLongWaitHelper(Application)) {
          using (new WaitCursor(Application)) {
            using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, quasanix.purifier.gui.resources.Purifier.IDS_ADDING_SOLUTIONS, false, false)) {
              Dictionary<IPeakList, PeakListTreePeakListNode> dict = new Dictionary<IPeakList, PeakListTreePeakListNode>();
              progress.UpdateProgressIndeterminate("", ProgressStatus.INDETERMINATE, -1);
              int i;
              for (i = 0; i < pklNodes_.Count; i++) {
                dict[pklNodes_[i].PeakList.MdroPeakList] = pklNodes_[i];
              }
              pklNodes_.Clear();
              if (Application.ExplorerTreesManager.PeakListsTree != null)
                Application.ExplorerTreesManager.PeakListsTree.BeginUpdate();
              try {
                while (ntaDenovoPeakLists_.Count > 0) {
                  var pkl = ntaDenovoPeakLists_.Dequeue();

                  PeakListTreePeakListNode plNode = null;
                  if (dict.ContainsKey(pkl.MdroPeakList)) {
                    plNode = dict[pkl.MdroPeakList];
                  }

                  if (plNode != null) {
                    new PeakListTreeDeNovoSolutionsNode(plNode).AddToTree();
                  }
                  short perc = (short)((double)(cnt - ntaDenovoPeakLists_.Count) / cnt * 100.0);
                  progress.UpdateProgress(1, perc, perc, false, "", ProgressStatus.UPDATE);
                  if (progress.IsCancelRequested()) {
                    return;
                  }
                }
                return;
              }
              finally {
                if (Application.ExplorerTreesManager.PeakListsTree != null) {
                  Application.ExplorerTreesManager.PeakListsTree.CallEndUpdate();
                  Application.ExplorerTreesManager.PeakListsTree.ResumeLayout();
                  Application.ExplorerTreesManager.PeakListsTree.RecalcLayout();
                }
              }
            }
          }
        }
      }
      if (Application.ExplorerTreesManager.PeakListsTree != null) {
        Application.ExplorerTreesManager.PeakListsTree.BeginUpdate();
      }
      pklNodes_.Clear();
      ntaDenovoPeakLists_.Clear();
      if (Application.ExplorerTreesManager.PeakListsTree != null) {
        Application.ExplorerTreesManager.PeakListsTree.CallEndUpdate();
        Application.ExplorerTreesManager.PeakListsTree.ResumeLayout();
        Application.ExplorerTreesManager.PeakListsTree.RecalcLayout();
      }
    }

    /// <summary>
    /// Loads the loaded search's unassigned list synchronously and returns its result.
    /// </summary>
    private bool doLoadUnassignedList() {
      return ProjectManager.LoadedSearch.LoadUnassigned();
    }
  }
}
