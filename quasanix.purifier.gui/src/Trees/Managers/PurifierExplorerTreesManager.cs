/*
 * Creates the six explorer trees (source, precursor, peak list, search results, proteins and
 * calculator) on first request through GetTree<T> and pairs each with its docking pane in a
 * TreeBindingHelper. It routes every tree's expansion, selection, tooltip and click events to one
 * shared set of handlers. The selection handler turns the chosen node into shared selection state
 * (SelectedSource, SelectedScan, SelectedSummedScan, SelectedPeptide) plus calls into the main
 * window's viewers and tables. Each selection change is raised through PropertyChanged, which the
 * constructor wires to the main window and to every tree. SelectNode restores a saved item path by
 * collecting nodes and expanding downward in up to three passes. GetProjectDocumentNode caches
 * each document's root node per tree type, and RemoveProjectDocumentNodes empties that cache when
 * a document goes; handlers reached off the UI thread re-invoke themselves on it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms.Integration;

using DevExpress.Xpf.Docking;

using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.progress;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Trees.Manager;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.resources;
using System.Collections;

using PurifierApiExtensionMethods;


namespace quasanix.purifier.gui.Trees.Managers
{
    public partial class PurifierExplorerTreesManager : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the selection properties further down. SelectedScan,
        /// SelectedSummedScan and SelectedPeptide raise PropertyChanged only when the reference
        /// changes, while SelectedSource raises on every assignment.
        /// </summary>
        private ISource currentSource_;
        private Scan currentScan_;
        /// <summary>
        /// Stays null until TreeSearchManager is first read; after that the same instance is
        /// returned on every read.
        /// </summary>
        private TreeSearchManager findManager_ = null;

        /// <summary>
        /// Backing fields for the *TreeUI properties. Each setter raises PropertyChanged only when
        /// the stored element really changes, and that includes a change from null to an element or
        /// from an element back to null.
        /// </summary>
        private System.Windows.UIElement sourceTreePaneContents_ = null;
        private System.Windows.UIElement precursorTreePaneContents_ = null;
        private System.Windows.UIElement peakListTreePaneContents_ = null;
        private System.Windows.UIElement searchResultsTreePaneContents_ = null;
        private System.Windows.UIElement proteinsTreePaneContents_ = null;
        private System.Windows.UIElement calculatorTreePaneContents_ = null;

        /// <summary>
        /// Maps each tree type to the helper that pairs the tree with its pane. Entries are added
        /// only by GetTree&lt;T&gt; on first request, and GetTreeBindingHelperForTree indexes it
        /// directly, so a tree must be requested before its helper is looked up. The constructor
        /// requests all six trees, so after construction every type except Unknown has an entry.
        /// </summary>
        private Dictionary<TreeType_e, TreeBindingHelper> Trees { get; set; }
        /// <summary>
        /// Set once in the constructor before any tree is created, because GetTree&lt;T&gt; reads
        /// the pane properties from it when it builds a helper.
        /// </summary>
        private IPurifierGUIApplication ApplicationMainWindow { get; set; }

        /// <summary>
        /// Backing field for ActiveTree; it is only assigned inside the setter's UI-thread branch.
        /// </summary>
        private IPurifierTree activeTree_;

        private SummedScan currentSummedScan_;
        private IPurifierPeptide currentPeptide_;

        internal TreeSearchManager TreeSearchManager
        {
            get
            {
                // The manager is created with the main window on first access and is then reused.
                if (findManager_ == null)
                {
                    findManager_ = new TreeSearchManager(ApplicationMainWindow);
                }
                return findManager_;
            }
        }

        /// <summary>
        /// Includes only the source, precursor, peak list and search results trees, in that order,
        /// and only those with Visible set. The proteins and calculator trees are never listed, so
        /// ClearTreesSelectedNodes and ProjectDocument_RefreshRequested never touch them.
        /// </summary>
        internal List<IPurifierTree> VisibleExplorerTrees
        {
            get
            {
                // A new list is built on every read, so callers may change it freely. Reading it
                // also creates any of the four trees that does not exist yet, because the tree
                // properties create on demand.
                List<IPurifierTree> trees = new List<IPurifierTree>();
                if (SourceTree != null && SourceTree.Visible)
                {
                    trees.Add(SourceTree);
                }

                if (PrecursorsTree != null && PrecursorsTree.Visible)
                {
                    trees.Add(PrecursorsTree);
                }

                if (PeakListsTree != null && PeakListsTree.Visible)
                {
                    trees.Add(PeakListsTree);
                }

                if (SearchResultsTree != null && SearchResultsTree.Visible)
                {
                    trees.Add(SearchResultsTree);
                }
                return trees;
            }
        }

        /// <summary>
        /// Gets the source tree for the application - creating it on demand
        /// the first time it is requested
        /// </summary>
        public PurifierSourceTree SourceTree
        {
            get
            {
                return GetTree<PurifierSourceTree>();
            }
        }

        /// <summary>
        /// Gets the precursors tree for the application - creating it on demand
        /// the first time it is requested
        /// </summary>
        public PurifierPrecursorTree PrecursorsTree
        {
            get
            {
                return GetTree<PurifierPrecursorTree>();
            }
        }

        /// <summary>
        /// Gets the peak lists tree for the application - creating it on demand
        /// the first time it is requested
        /// </summary>
        public PurifierPeakListTree PeakListsTree
        {
            get
            {
                return GetTree<PurifierPeakListTree>();
            }
        }

        /// <summary>
        /// Gets the search results tree for the application - creating it on demand
        /// the first time it is requested
        /// </summary>
        public PurifierSearchResultsTree SearchResultsTree
        {
            get
            {
                return GetTree<PurifierSearchResultsTree>();
            }
        }

        /// <summary>
        /// Gets the proteins tree for the application - creating it on demand
        /// the first time it is requested
        /// </summary>
        public PurifierProteinsTree ProteinsTree
        {
            get
            {
                return GetTree<PurifierProteinsTree>();
            }
        }

        /// <summary>
        /// Gets the calculator tree for the application - creating it on demand
        /// the first time it is requested
        /// </summary>
        public PurifierCalculatorTree CalculatorTree
        {
            get
            {
                return GetTree<PurifierCalculatorTree>();
            }
        }

        public IPurifierTreeNode LastClickedNode { get; internal set; }

        /// <summary>
        /// Gets or sets the <see cref="PurifierTree"> which is currently focused 
        /// in the <see cref="PurifierExplorerTreesManager"></see>
        /// </summary>
        public IPurifierTree ActiveTree
        {
            get
            {
                return activeTree_;
            }

            set
            {
                // The guard stops repeated work and repeated notifications when the same tree is
                // assigned again.
                if (activeTree_ != value)
                {
                    // When this runs on a worker thread, the assignment is sent to the UI thread
                    // and the setter runs again there with the same value. The guard above passes
                    // a second time because activeTree_ has not changed yet.
                    if (GUIUtils.IsUIThread)
                    {
                        activeTree_ = value;
                        // if the current PurifierTree has changed, or the DockLayoutManager ActiveDockItem doesn't match the current PurifierTree
                        bool doChanges = false;
                        // The pane is brought forward when no dock item is active, or when the
                        // active item is not this tree's panel. An active item that is not a
                        // LayoutPanel becomes null through the as cast, so it also counts as a
                        // mismatch unless the tree has no panel. The value must be a tree with an
                        // entry in Trees, because its TreeType is looked up there.
                        if (ApplicationMainWindow.DockLayoutManager.ActiveDockItem != null)
                        {
                            if (ApplicationMainWindow.DockLayoutManager.ActiveDockItem as LayoutPanel != GetTreeBindingHelperForTree(ActiveTree).Panel)
                            {
                                doChanges = true;
                            }
                        }
                        else
                        {
                            doChanges = true;
                        }

                        if (doChanges)
                        {
                            // The helper is looked up again so the panel belongs to the tree just
                            // stored. A tree without a panel leaves the dock manager as it is.
                            LayoutPanel newTreePane = GetTreeBindingHelperForTree(ActiveTree).Panel;
                            if (newTreePane != null)
                            {
                                ApplicationMainWindow.DockLayoutManager.ActiveDockItem = newTreePane; // setting this property will bring the pane the active tree is inside to the front of the docking manager
                            }
                        }

                        // WinForms-hosted trees get an explicit refresh request after the pane
                        // switch and before listeners are notified.
                        if (ActiveTree.IsWinForms())
                        {
                            (ActiveTree as IPurifierWinFormsTree).RequestRefresh();
                        }

                        // Listeners hear of the change only after the pane has been activated and
                        // the tree refreshed.
                        RaisePropertyChanged("ActiveTree");
                    }
                    else
                    {
                        // The boolean type argument belongs to the helper's signature; the action
                        // only re-runs the setter.
                        RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, () =>
                            {
                                ActiveTree = value;
                            });
                    }
                }
            }
        }

        public System.Windows.UIElement SourceTreeUI
        {
            get
            {
                return sourceTreePaneContents_;
            }
            set
            {
                // The set is skipped when the old and new values are the same element or are both
                // null, so PropertyChanged fires only on a real change. For UIElement, Equals and
                // == both compare references, so this form and the shorter forms in the setters
                // below behave alike.
                if ((sourceTreePaneContents_ != null && value != null && sourceTreePaneContents_.Equals(value)) ||
                    (sourceTreePaneContents_ == null && value == null))
                {
                    return;
                }
                sourceTreePaneContents_ = value;
                RaisePropertyChanged("SourceTreeUI");
            }
        }

        public System.Windows.UIElement PrecursorTreeUI
        {
            get
            {
                return precursorTreePaneContents_;
            }
            set
            {
                if ((precursorTreePaneContents_ != null && value != null && precursorTreePaneContents_.Equals(value)) ||
                    (precursorTreePaneContents_ == null && value == null))
                {
                    return;
                }
                precursorTreePaneContents_ = value;
                RaisePropertyChanged("PrecursorTreeUI");
            }
        }

        public System.Windows.UIElement PeakListTreeUI
        {
            get
            {
                return peakListTreePaneContents_;
            }
            set
            {
                if ((peakListTreePaneContents_ != null && value != null && peakListTreePaneContents_.Equals(value)) ||
                    (peakListTreePaneContents_ == null && value == null))
                {
                    return;
                }
                peakListTreePaneContents_ = value;
                RaisePropertyChanged("PeakListTreeUI");
            }
        }

        public System.Windows.UIElement SearchResultsTreeUI
        {
            get
            {
                return searchResultsTreePaneContents_;
            }
            set
            {
                // Same rule as the source pane setter, written with reference equality and the
                // operands in the other order.
                if ((value != null && searchResultsTreePaneContents_ != null && searchResultsTreePaneContents_ == value) ||
                    (value == null && searchResultsTreePaneContents_ == null))
                {
                    return;
                }
                searchResultsTreePaneContents_ = value;
                RaisePropertyChanged("SearchResultsTreeUI");
            }
        }

        public System.Windows.UIElement ProteinsTreeUI
        {
            get
            {
                return proteinsTreePaneContents_;
            }
            set
            {
                if ((value != null && proteinsTreePaneContents_ != null && proteinsTreePaneContents_ == value) ||
                    (value == null && proteinsTreePaneContents_ == null))
                {
                    return;
                }
                proteinsTreePaneContents_ = value;
                RaisePropertyChanged("ProteinsTreeUI");
            }
        }

        public System.Windows.UIElement CalculatorTreeUI
        {
            get
            {
                return calculatorTreePaneContents_;
            }
            set
            {
                // A single reference comparison covers both the same-element case and the
                // both-null case that the setters above spell out.
                if (calculatorTreePaneContents_ == value)
                {
                    return;
                }
                calculatorTreePaneContents_ = value;
                RaisePropertyChanged("CalculatorTreeUI");
            }
        }


        #region SelectionProperties

        public Scan SelectedScan
        {
            get
            {
                return currentScan_;
            }
            set
            {
                // Raised only when a different scan object is assigned. The main window and every
                // tree receive the notification through the handlers the constructor added.
                if (currentScan_ != value)
                {
                    currentScan_ = value;
                    RaisePropertyChanged("SelectedScan");
                }
            }
        }

        public SummedScan SelectedSummedScan
        {
            get
            {
                return currentSummedScan_;
            }
            set
            {
                // The summed scan is tracked apart from SelectedScan; neither setter clears the
                // other.
                if (currentSummedScan_ != value)
                {
                    currentSummedScan_ = value;
                    RaisePropertyChanged("SelectedSummedScan");
                }
            }
        }

        public ISource SelectedSource
        {
            get
            {
                return currentSource_;
            }
            // Unlike the other selection setters, this one raises PropertyChanged on every
            // assignment, even for the same source. Reselecting a node for the current source
            // therefore notifies the listeners again.
            set
            {
                currentSource_ = value;
                RaisePropertyChanged("SelectedSource");
            }
        }

        public IPurifierPeptide SelectedPeptide
        {
            get
            {
                return currentPeptide_;
            }
            set
            {
                // Raised only when a different peptide object is assigned.
                // RemoveProjectDocumentNodes sets it back to null when the peptide's document
                // closes.
                if (currentPeptide_ != value)
                {
                    currentPeptide_ = value;
                    RaisePropertyChanged("SelectedPeptide");
                }
            }
        }
        #endregion



        /// <summary>
        /// Reading the tree property first creates the tree and its Trees entry if needed, so these
        /// helper properties never meet a missing key.
        /// </summary>
        public TreeBindingHelper SourceTreeBindingHelper
        {
            get
            {
                return GetTreeBindingHelperForTree(SourceTree);
            }
        }

        public TreeBindingHelper PrecursorTreeBindingHelper
        {
            get
            {
                return GetTreeBindingHelperForTree(PrecursorsTree);
            }
        }

        public TreeBindingHelper PeakListsTreeBindingHelper
        {
            get
            {
                return GetTreeBindingHelperForTree(PeakListsTree);
            }
        }

        public TreeBindingHelper SearchResultsTreeBindingHelper
        {
            get
            {
                return GetTreeBindingHelperForTree(SearchResultsTree);
            }
        }

        public TreeBindingHelper ProteinsTreeBindingHelper
        {
            get
            {
                return GetTreeBindingHelperForTree(ProteinsTree);
            }
        }

        public TreeBindingHelper CalculatorTreeBindingHelper
        {
            get
            {
                return GetTreeBindingHelperForTree(CalculatorTree);
            }
        }
        #region Constructors

        /// <summary>
        /// Order matters in this constructor. Trees and projectDocumentNodesLookup_ must exist
        /// before the first tree property is read, because each read goes through GetTree&lt;T&gt;,
        /// which stores a helper in Trees, and the main window must be stored before that, because
        /// GetTree&lt;T&gt; reads its panes.
        /// </summary>
        public PurifierExplorerTreesManager(IPurifierGUIApplication parentWindow)
        {
            ApplicationMainWindow = parentWindow;
            // The main window subscribes before any tree does. Multicast delegates run in
            // subscription order, so the main window's handler runs before the trees' handlers on
            // every change.
            PropertyChanged += ApplicationMainWindow.ExplorerTreesManager_PropertyChanged;

            // Must be assigned before the first tree property is read below, because GetTree<T>
            // writes into it.
            Trees = new Dictionary<TreeType_e, TreeBindingHelper>();

            // Keyed by project manager and then by tree type; GetProjectDocumentNode fills it and
            // RemoveProjectDocumentNodes removes entries.
            projectDocumentNodesLookup_ = new Dictionary<IProjectManager, Dictionary<TreeType_e, IProjectDocumentNode>>();

            // This first read of SourceTree creates the tree and its helper. The later reads in
            // this block return the same instance from Trees.
            SourceTree.TreeTooltip += Tree__TreeTooltip;
            SourceTree.TreeNodeExpansion += Tree__TreeNodeExpansion;
            SourceTree.TreeNodeSelection += Tree__TreeNodeSelection;
            SourceTree.Click += Tree_Click;
            // Each tree's property-changed handler is added to this manager's PropertyChanged, so
            // every selection property change reaches all six trees.
            PropertyChanged += SourceTree.Purifier_PropertyChangedHandler;

            PrecursorsTree.TreeNodeExpansion += Tree__TreeNodeExpansion;
            PrecursorsTree.TreeTooltip += Tree__TreeTooltip;
            PrecursorsTree.TreeNodeSelection += Tree__TreeNodeSelection;
            PrecursorsTree.Click += Tree_Click;
            PropertyChanged += PrecursorsTree.purifier_PropertyChangedHandler;

            PeakListsTree.TreeNodeExpansion += Tree__TreeNodeExpansion;
            PeakListsTree.TreeTooltip += Tree__TreeTooltip;
            PeakListsTree.TreeNodeSelection += Tree__TreeNodeSelection;
            PeakListsTree.Click += Tree_Click;
            PropertyChanged += PeakListsTree.Purifier_PropertyChangedHandler;
            // Only the peak lists tree also sends its selection events to the menu helper, and
            // that handler is added after the shared Tree__TreeNodeSelection.
            PeakListsTree.TreeNodeSelection += ApplicationMainWindow.MenuHelper.peakListsTree_TreeNodeSelection;

            SearchResultsTree.TreeNodeExpansion += Tree__TreeNodeExpansion;
            SearchResultsTree.TreeTooltip += Tree__TreeTooltip;
            SearchResultsTree.TreeNodeSelection += Tree__TreeNodeSelection;
            SearchResultsTree.Click += Tree_Click;
            PropertyChanged += SearchResultsTree.Purifier_PropertyChangedHandler;

            ProteinsTree.TreeNodeExpansion += Tree__TreeNodeExpansion;
            ProteinsTree.TreeTooltip += Tree__TreeTooltip;
            ProteinsTree.TreeNodeSelection += Tree__TreeNodeSelection;
            ProteinsTree.Click += Tree_Click;
            PropertyChanged += ProteinsTree.Purifier_PropertyChangedHandler;

            // The calculator tree gets the same four handlers as the others, even though
            // VisibleExplorerTrees never lists it.
            CalculatorTree.TreeNodeExpansion += Tree__TreeNodeExpansion;
            CalculatorTree.TreeTooltip += Tree__TreeTooltip;
            CalculatorTree.TreeNodeSelection += Tree__TreeNodeSelection;
            CalculatorTree.Click += Tree_Click;
            PropertyChanged += CalculatorTree.Purifier_PropertyChangedHandler;
        }
        #endregion Constructors

        #region PublicMethods

        /// <summary>
        /// Works through the tree's TreeType, so it fails for any tree whose type has no entry in
        /// Trees.
        /// </summary>
        public TreeBindingHelper GetTreeBindingHelperForTree(IPurifierTree tree)
        {
            return GetTreeBindingHelperForTree(tree.TreeType);
        }

        public TreeBindingHelper GetTreeBindingHelperForTree(TreeType_e type)
        {
            // The dictionary indexer throws KeyNotFoundException for a type that was never created
            // through GetTree<T>. That includes TreeType_e.Unknown, which GetTree<T> never
            // registers.
            return Trees[type];
        }

        /// <summary>
        /// Returns the single instance of tree class T and creates it with its pane on first
        /// request. Each branch looks up its tree type in Trees and either casts the stored tree
        /// back to T or builds a new tree plus a TreeBindingHelper bound to the matching pane of
        /// the main window. C# allows a concrete class to be cast to the type parameter T only by
        /// going through object, hence the double casts.
        /// </summary>
        public T GetTree<T>() where T : IPurifierTree
        {
            T tree = default(T);

            // The tests compare exact types, so a subclass of one of the six tree classes matches
            // no branch and ends in the exception below.
            if (typeof(T) == typeof(PurifierSourceTree))
            {
                if (Trees.ContainsKey(TreeType_e.Source))
                {
                    tree = (T)Trees[TreeType_e.Source].Tree;
                }
                else
                {
                    tree = (T)(object)(new PurifierSourceTree());
                    // The helper ties the new tree to the main window's acquisition pane. Later
                    // requests for the same type return the tree stored in this helper.
                    Trees[TreeType_e.Source] = new TreeBindingHelper(tree, ApplicationMainWindow.PaneAcquisition, ApplicationMainWindow);
                }
            }
            else if (typeof(T) == typeof(PurifierPrecursorTree))
            {
                if (Trees.ContainsKey(TreeType_e.Precursor))
                {
                    tree = (T)Trees[TreeType_e.Precursor].Tree;
                }
                else
                {
                    tree = (T)(object)(new PurifierPrecursorTree());
                    Trees[TreeType_e.Precursor] = new TreeBindingHelper(tree, ApplicationMainWindow.PanePrecursors, ApplicationMainWindow);
                }
            }
            else if (typeof(T) == typeof(PurifierPeakListTree))
            {
                if (Trees.ContainsKey(TreeType_e.PeakList))
                {
                    tree = (T)Trees[TreeType_e.PeakList].Tree;
                }
                else
                {
                    tree = (T)(object)(new PurifierPeakListTree());
                    Trees[TreeType_e.PeakList] = new TreeBindingHelper(tree, ApplicationMainWindow.PanePeakLists, ApplicationMainWindow);
                }
            }
            else if (typeof(T) == typeof(PurifierSearchResultsTree))
            {
                if (Trees.ContainsKey(TreeType_e.Searches))
                {
                    tree = (T)Trees[TreeType_e.Searches].Tree;
                }
                else
                {
                    tree = (T)(object)(new PurifierSearchResultsTree());
                    Trees[TreeType_e.Searches] = new TreeBindingHelper(tree, ApplicationMainWindow.PaneSearchResults, ApplicationMainWindow);
                }
            }
            else if (typeof(T) == typeof(PurifierProteinsTree))
            {
                if (Trees.ContainsKey(TreeType_e.Proteins))
                {
                    tree = (T)Trees[TreeType_e.Proteins].Tree;
                }
                else
                {
                    tree = (T)(object)(new PurifierProteinsTree());
                    Trees[TreeType_e.Proteins] = new TreeBindingHelper(tree, ApplicationMainWindow.PaneProteins, ApplicationMainWindow);
                }
            }
            else if (typeof(T) == typeof(PurifierCalculatorTree))
            {
                if (Trees.ContainsKey(TreeType_e.Calculator))
                {
                    tree = (T)Trees[TreeType_e.Calculator].Tree;
                }
                else
                {
                    tree = (T)(object)(new PurifierCalculatorTree());
                    Trees[TreeType_e.Calculator] = new TreeBindingHelper(tree, ApplicationMainWindow.PaneCalculator, ApplicationMainWindow);
                }
            }
            else
            {
                // For example GetTree<IPurifierTree>() reaches this line, so a new tree class
                // needs its own branch here and a case in GetTree(TreeType_e).
                throw new Exception("Tree type " + typeof(T).ToString() + " unknown");
            }
            return tree;
        }

        /// <summary>
        /// Maps a tree type onto the matching GetTree&lt;T&gt; call, so it also creates the tree on
        /// first use. TreeType_e.Unknown, or any value without a case, returns null instead of
        /// throwing. GetTreeForNode and UpdateProjectDocumentNodes check for that null when they
        /// walk the enum.
        /// </summary>
        public IPurifierTree GetTree(TreeType_e treeType)
        {
            switch (treeType)
            {
                case TreeType_e.PeakList:
                {
                    return GetTree<PurifierPeakListTree>();
                }
                case TreeType_e.Precursor:
                {
                    return GetTree<PurifierPrecursorTree>();
                }
                case TreeType_e.Proteins:
                {
                    return GetTree<PurifierProteinsTree>();
                }
                case TreeType_e.Searches:
                {
                    return GetTree<PurifierSearchResultsTree>();
                }
                case TreeType_e.Source:
                {
                    return GetTree<PurifierSourceTree>();
                }
                case TreeType_e.Calculator:
                {
                    return GetTree<PurifierCalculatorTree>();
                }
            }
            return null;
        }

        public IPurifierWinFormsTree GetWinFormsTree(TreeType_e treeType)
        {
            // Returns null both for a type with no tree and for a tree not hosted through
            // WinForms. The is test alone already fails for null.
            IPurifierTree tree = GetTree(treeType);
            if (tree != null && tree is IPurifierWinFormsTree)
            {
                return tree as IPurifierWinFormsTree;
            }
            return null;
        }

        /// <summary>
        /// The return value tells whether a suspend happened, so callers know whether a matching
        /// ResumeTreeLayout has any effect.
        /// </summary>
        public bool SuspendTreeLayout(TreeType_e treeType)
        {
            IPurifierWinFormsTree tree = GetWinFormsTree(treeType);
            if (tree != null)
            {
                tree.SuspendLayout();
                return true;
            }
            return false;
        }

        public bool ResumeTreeLayout(TreeType_e treeType)
        {
            // RecalcLayout runs after ResumeLayout, so the tree lays out every change made while
            // it was suspended.
            IPurifierWinFormsTree tree = GetWinFormsTree(treeType);
            if (tree != null)
            {
                tree.ResumeLayout();
                tree.RecalcLayout();
                return true;
            }
            return false;
        }

        #endregion

        #region Internal Explorer Tree Methods

        internal void ReplaceTreesWithScreenshots()
        {
            // Works through all six trees in a fixed order. RestoreTreeUIFromScreenshots reverses
            // this for the same six trees, so the two calls belong together as a pair.
            SourceTree.ReplaceTreeWithScreenShot();
            PrecursorsTree.ReplaceTreeWithScreenShot();
            PeakListsTree.ReplaceTreeWithScreenShot();
            SearchResultsTree.ReplaceTreeWithScreenShot();
            ProteinsTree.ReplaceTreeWithScreenShot();
            CalculatorTree.ReplaceTreeWithScreenShot();
        }
        internal void RestoreTreeUIFromScreenshots()
        {
            SourceTree.RestoreTreeFromScreenShot();
            PrecursorsTree.RestoreTreeFromScreenShot();
            PeakListsTree.RestoreTreeFromScreenShot();
            SearchResultsTree.RestoreTreeFromScreenShot();
            ProteinsTree.RestoreTreeFromScreenShot();
            CalculatorTree.RestoreTreeFromScreenShot();
        }

        internal void ClearTreesSelectedNodes()
        {
            // Only visible source, precursor, peak list and search results trees are cleared; the
            // proteins and calculator selections stay.
            foreach (var tree in VisibleExplorerTrees)
            {
                if (tree.IsWinForms())
                {
                    (tree as IPurifierWinFormsTree).SuspendLayout();
                }
                // The focused node is cleared before the selection list, and only when one is set.
                if (tree.FocusedTreeNode != null)
                {
                    tree.FocusedTreeNode = null;
                }
                // For WinForms trees the suspend and resume bracket both changes, so the tree is
                // laid out and repainted once at the end.
                tree.ClearNodesSelection();
                if (tree.IsWinForms())
                {
                    (tree as IPurifierWinFormsTree).ResumeLayout();
                    (tree as IPurifierWinFormsTree).RecalcLayout();
                    (tree as IPurifierWinFormsTree).RequestRefresh();
                }
            }
        }

        internal bool SetItemPath(GUIProjectDocument document)
        {
            // Uses the item path and the tree type stored in the document's DistillerData and
            // returns SelectNode's success flag.
            return SelectNode(document.ProjectManager.DistillerData.Document.ItemPath, document.ProjectManager.DistillerData.Document.GetItemTree(), document.ProjectManager, document);
        }

        /// <summary>
        /// Finds the node for path in the given tree and selects it, returning true only after a
        /// selection. On a blank path, a caught error or a search that fails, it logs an error,
        /// asks the passed document to ignore existing locations and returns false. The search runs
        /// up to three passes under a cancellable progress wrapper: pass 0 collects from
        /// GetNodesList, passes 1 and 2 start from nodes whose own path is a prefix of path, pass 1
        /// also walks down from the best of them expanding unloaded children, and pass 2 collects
        /// only loaded nodes.
        /// </summary>
        internal bool SelectNode(String path, TreeType_e treeType, IProjectManager manager, Lib.GUIProjectDocument document = null)
        {
            // returns if a node for the itempath is successfully found
            // this method may take a while to return since if we need to we will be expanding nodes to load 
            // them into the UI (since the tree is virtualized), and finding the node within the tree
            // the long time to return can also be explained by somewhat inefficient methods of node navigation in the purifier tree
            if (document != null && document.IsClosing)
            {
                // A closing document is skipped whether it is passed directly or found through the
                // manager, so nothing is expanded or selected in a tree being torn down.
                return false;
            }
            else if (manager != null && ApplicationMainWindow.GetProjectDocument(manager) != null && ApplicationMainWindow.GetProjectDocument(manager).IsClosing)
            {
                return false;
            }

            // A null, empty or whitespace path skips the search and goes straight to the error
            // log, SetIgnoreExistingLocations and false.
            if (!path.IsNullOrWhiteSpace())
            {
                if (path.StartsWith("--")) // this indicates that we are from a search results
                {
                    // For example --P\S\T becomes P\S\T; only the first two characters are
                    // removed.
                    path = path.Substring(2);
                }

                // GetTree creates the tree if needed. It is null only for an unmapped type, and in
                // that case the passes are skipped and the method still returns false.
                IPurifierTree tree = GetTree(treeType);
                // Layout stays suspended for the whole search and is resumed in the finally block,
                // including after a successful return or an exception.
                if (tree is IPurifierWinFormsTree)
                {
                    (tree as IPurifierWinFormsTree).SuspendLayout();
                }
                try
                {
                    using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                    {
                        // Every cancel check below polls this wrapper. Returning from inside the
                        // using disposes it.
                        using (PurifierAggregatingProgressWrapper progress = new PurifierAggregatingProgressWrapper(5, resources.Trees.TASK_RESTORING_PROJECT_SELECTION, true, false))
                        {
                            ApplicationMainWindow.LogMessage(string.Format("Opening selected item '{0}'", path), ms_loggingmonitor.Level_e.Debug);
                            // there seems to be an inconsistency here where some nodes are returned when querying all the loaded nodes
                            // that we can't order for instance, this is most likely because we only fetch the TIC node by default but
                            // this may come up still so we will check the name of the nodes returned before selecting them

                            string[] splitPath = path.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                            // objectName is the last non-empty segment. For example, P\S\T splits
                            // into P, S and T, giving T, and P\S\ still gives S because empty
                            // entries are removed. It is compared with each candidate's first
                            // indexed value further down.
                            String objectName = splitPath[splitPath.Count() - 1];

                            // Need to continue to do this search until we find the closest pre-loaded node that we can, then we need to go down expanding nodes
                            // until our specified path can no longer be found by load all
                            if (tree != null) // we found a tree so lets look for the node in question
                            {
                                // Created once outside the pass loop and passed by ref on every
                                // pass, so this method never resets it between passes.
                                List<IPurifierTreeNode> nodes = new List<IPurifierTreeNode>();
                                // run this in several passes:
                                // 1st version of this code: load the nodes (so all the ones with names loaded) and check them for the closest matching path (in the correct project document)
                                //                           - if the match found by LoadAll is more than 1 node level shorter than the selected path we will run the second version of this code
                                // 2nd version of this code: select the closest previously found node match and start recursively expanding nodes down to the specified path
                                // thus we can avoid expanding all the way down the tree if we can select a node much lower down in the tree first

                                // which may take us here later on before selecting the node:
                                // if this is still not doable (because the closest existing node match is more than a couple of nodes down the path) then try and expand the next node

                                // NOTE: that a number of virtual nodes will not have names so we will still have to go down the path and expand, its just that in some cases
                                //       e.g. source tree nodes->tic node->spectra, that we know that it is already selected and can select it before we expand the nodes down
                                for (int i = 0; i < 3; i++)
                                {
                                    // Set only in pass 1, from the downward walk. In passes 0 and
                                    // 2 it stays null, so only pass 1 can add a node that the
                                    // collection step did not return.
                                    IPurifierTreeNode targetMatchedNode = null;
                                    if (progress.IsCancelRequested())
                                    {
                                        break;
                                    }

                                    IEnumerable nodeEnumerable = null;
                                    // Pass 0 takes the tree's own node list. Passes 1 and 2 keep
                                    // only nodes whose backslash path is a prefix of path: for
                                    // P\S\T, nodes P and P\S stay and P\X is dropped. The test
                                    // compares characters, not segments, so a node P\S would also
                                    // stay for path P\ST\T. Copying into a list fixes the set
                                    // before any node is expanded below.
                                    if (i == 0)
                                    {
                                        nodeEnumerable = tree.GetNodesList();
                                    }
                                    else
                                    {
                                        IEnumerable<IPurifierTreeNode> enumerable = tree.GetNodes().Where(n => path.StartsWith(n.GetNodePath("\\")));
                                        nodeEnumerable = new List<IPurifierTreeNode>();
                                        (nodeEnumerable as List<IPurifierTreeNode>).AddRange(enumerable);
                                    }

                                    if (progress.IsCancelRequested())
                                    {
                                        break;
                                    }
                                    // Keeps the progress display indeterminate on each pass,
                                    // because the amount of work is not known in advance.
                                    progress.UpdateProgressIndeterminate("", ProgressStatus.Indeterminate);

                                    // Find the closest match and select it if we are in the right place
                                    if (i == 1)
                                    {
                                        // find the closest matching node that belongs to the correct project manager
                                        IPurifierTreeNode closestMatchedNode = null;
                                        // Picks the candidate with the highest
                                        // GetNodePathStartMatchCount(path). On a tie the earlier
                                        // node stays, because only a strictly larger count
                                        // replaces it.
                                        foreach (IPurifierTreeNode node in nodeEnumerable)
                                        {
                                            if (closestMatchedNode == null)
                                            {
                                                closestMatchedNode = node;
                                            }
                                            else
                                            {
                                                if (node.GetNodePathStartMatchCount(path) > closestMatchedNode.GetNodePathStartMatchCount(path))
                                                {
                                                    closestMatchedNode = node;
                                                }
                                            }
                                        }

                                        // we will want to load that node to find more specific matches
                                        if (closestMatchedNode != null && closestMatchedNode.GetNodePathStartMatchCount(path) < path.Length && closestMatchedNode.GetNodePathStartMatchCount(path) == closestMatchedNode.GetNodePath("\\").Length && closestMatchedNode.IsNodeFromProjectManager(manager))
                                        {
                                            // we should pretty much always go and load the node
                                            closestMatchedNode.SilentlyExpand();
                                        }

                                        // Before this walk, the best node is expanded only when it
                                        // belongs to manager and its match count is below
                                        // path.Length but equal to the length of its own backslash
                                        // path. The walk then goes down at most 100 levels, each
                                        // time moving to the child with the best match count.
                                        bool madeSelection = false;
                                        int count = 0;
                                        // The walk stops when a child's path equals path, when the
                                        // chosen child has no children, when there are no children
                                        // to choose from, or after 100 steps. The exact-path test
                                        // comes before the has-children test, so a childless node
                                        // with the right path still counts as an exact hit.
                                        while (!madeSelection && count < 100 && closestMatchedNode != null) // limit the number of expansions used to find the match we want
                                        {
                                            // keep going until we get a node which is an exact match or if we cannot make a more specific match
                                            // get child nodes and find the closest match
                                            IEnumerable<IPurifierTreeNode> closestNodeChildren = closestMatchedNode.GetNodes();
                                            IPurifierTreeNode newClosestMatchedNode = null;
                                            // Children are scored the same way as the top-level
                                            // candidates, and a tie goes to the first child.
                                            foreach (IPurifierTreeNode node in closestNodeChildren)
                                            {
                                                if (newClosestMatchedNode == null)
                                                {
                                                    newClosestMatchedNode = node;
                                                }
                                                else
                                                {
                                                    if (node.GetNodePathStartMatchCount(path) > newClosestMatchedNode.GetNodePathStartMatchCount(path))
                                                    {
                                                        newClosestMatchedNode = node;
                                                    }
                                                }
                                            }
                                            if (newClosestMatchedNode == closestMatchedNode)
                                            {
                                                // check for a tie before just setting the selected node to the closest previous match
                                                madeSelection = true;
                                            }
                                            else if (newClosestMatchedNode == null)
                                            {
                                                // stop expanding
                                                // just set the closestMatchedNode to be the node found 
                                                madeSelection = true;
                                            }
                                            else if (newClosestMatchedNode.GetNodePath("\\") == path) // take priority over has children check (some nodes will have no children, i.e. PeakListTreePeakScanNode)
                                            {
                                                // select it!
                                                madeSelection = true;
                                            }
                                            else if (!newClosestMatchedNode.HasChildren)
                                            {
                                                // just set the closestMatchedNode to be the node found 
                                                madeSelection = true;
                                            }
                                            // The chosen child becomes the current node even when
                                            // the walk is about to stop, so targetMatchedNode
                                            // below takes the last value assigned here.
                                            closestMatchedNode = newClosestMatchedNode;
                                            count++;

                                            // expand the child node only if the node is from the correct project manager
                                            if (!madeSelection && newClosestMatchedNode != null && newClosestMatchedNode.HasChildren && newClosestMatchedNode.GetNodes().Count() == 0 && newClosestMatchedNode.IsNodeFromProjectManager(manager))
                                            {
                                                // Reached only for a child that reports children but
                                                // has none loaded yet, and that belongs to manager,
                                                // so nodes of other project documents are never
                                                // expanded during the walk.
                                                using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                                                {
                                                    // we should pretty much always go and load the node
                                                    GUIUtils.HandlePurifierApiApplicationRefreshRequest();
                                                    // Pending refresh requests are handled before the
                                                    // expansion is triggered.
                                                    newClosestMatchedNode.SilentlyExpand();
                                                    // Protein and peptide nodes, and any node still
                                                    // empty after SilentlyExpand, are polled. Each round
                                                    // handles refresh requests and sleeps 200 ms, for up
                                                    // to 1000 rounds or about 200 seconds, and it ends
                                                    // early once children appear or a cancel is
                                                    // requested.
                                                    if (newClosestMatchedNode is ProteinsTreeProteinNode || newClosestMatchedNode is ProteinsTreePeptideNode || newClosestMatchedNode.NodesCount == 0)
                                                    {
                                                        for (int j = 0; newClosestMatchedNode.NodesCount == 0 && j < 1000; j++)
                                                        {
                                                            // wait a little while and then run this over again
                                                            if (progress.IsCancelRequested())
                                                            {
                                                                break;
                                                            }
                                                            try
                                                            {
                                                                GUIUtils.HandlePurifierApiApplicationRefreshRequest();
                                                                // An exception in one polling round is ignored, and
                                                                // the loop moves on to the next round.
                                                                System.Threading.Thread.Sleep(200);
                                                            }
                                                            catch
                                                            {
                                                                // swallow exceptions in here for multithreading glitches
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        targetMatchedNode = closestMatchedNode;
                                    }

                                    // Pass 2 collects only loaded nodes; passes 0 and 1 pass
                                    // false.
                                    bool findLoadedOnly = i > 1;

                                    // The manager, the progress wrapper and the path go to the
                                    // collection step, which decides which nodes are added to
                                    // nodes.
                                    PurifierTree.CopyAllLoadedNodesToList(nodeEnumerable, ref nodes, findLoadedOnly, null, manager, progress, path);

                                    // when this is false the root node is throwing an exception
                                    if (targetMatchedNode != null && !nodes.Contains(targetMatchedNode) && targetMatchedNode.IsNodeFromProjectManager(manager))
                                    {
                                        // The walk's end node is added when collection missed it
                                        // and it belongs to manager, so pass 1 can still select it
                                        // by name below.
                                        nodes.Add(targetMatchedNode);
                                    }

                                    if (progress.IsCancelRequested())
                                    {
                                        break;
                                    }
                                    if (nodes.Count > 0)
                                    {
                                        if (progress.IsCancelRequested())
                                        {
                                            break;
                                        }
                                        // we want to select the first of all of the nodes which has the word right too
                                        List<IPurifierTreeNode> matchedNodes = new List<IPurifierTreeNode>();
                                        // A node is a candidate when its first indexed value, as
                                        // text, equals objectName and it belongs to manager. The
                                        // candidates keep the order they have in nodes.
                                        for (int j = 0; j < nodes.Count; j++)
                                        {
                                            if (nodes[j][0].ToString().Equals(objectName) && nodes[j].IsNodeFromProjectManager(manager))
                                            {
                                                matchedNodes.Add(nodes[j]);
                                            }
                                        }
                                        if (matchedNodes != null && matchedNodes.Count > 0)
                                        {
                                            // Taken once, so the single-candidate rule below uses
                                            // the number of name matches, not how many candidates
                                            // have been tried.
                                            int matchedNodesCount = matchedNodes.Count;
                                            foreach (IPurifierTreeNode foundNode in matchedNodes)
                                            {
                                                // Pending refresh requests are handled before each
                                                // candidate is tested, so the UI stays responsive
                                                // during long candidate lists.
                                                GUIUtils.HandlePurifierApiApplicationRefreshRequest();
                                                if (progress.IsCancelRequested())
                                                {
                                                    break;
                                                }
                                                // A candidate is selected when its full path equals
                                                // path, or in pass 2 when it is the only name match.
                                                // For example, a lone node named T under a different
                                                // parent is accepted in pass 2 but not in passes 0
                                                // or 1.
                                                if (foundNode.GetNodePath() == path || (matchedNodesCount == 1 && i == 2))
                                                {
                                                    // When several name matches exist, a search result
                                                    // node whose result is not the manager's
                                                    // LoadedSearch is skipped, so the loaded search
                                                    // wins. With no loaded search, the first matching
                                                    // node is taken.
                                                    if (matchedNodesCount > 1 && foundNode is PurifierSearchResultNode)
                                                    {
                                                        if (manager.LoadedSearch != null && (foundNode as PurifierSearchResultNode).PurifierSearchResult != manager.LoadedSearch)
                                                        {
                                                            // we have multiple possible search results, so we only have to continue
                                                            // looking if we have found more than one search results and the one we just found isn't loaded in the project manager
                                                            continue;
                                                        }
                                                    }

                                                    if (progress.IsCancelRequested())
                                                    {
                                                        break;
                                                    }

                                                    // The node is selected first. Then the target
                                                    // document, either the one passed in or the
                                                    // manager's own, records it as the last selected
                                                    // node and commands are revalidated, all before the
                                                    // return.
                                                    tree.SelectNode(foundNode);

                                                    GUIProjectDocument doc = null;
                                                    if (document == null)
                                                    {
                                                        doc = ApplicationMainWindow.GetProjectDocument(manager);
                                                    }
                                                    else
                                                    {
                                                        doc = document;
                                                    }
                                                    if (doc != null)
                                                    {
                                                        // we want to allow repeated similar file opens, so we always have to reset the last selected node here
                                                        // possibly there this should be in one or two other places to catch
                                                        // all possible cases
                                                        doc.LastSelectedTreeNode = foundNode;
                                                        GUIUtils.RevalidateCommandExecution();
                                                    }

                                                    // once the item is found and selected we stop this method from running
                                                    return true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (progress.IsCancelRequested())
                                            {
                                                break;
                                            }

                                            // stop expanding, we found a matching node but it doesn't go far enough for us
                                            // in some cases we may here try to just select that match and then expand down from that if there is one?
                                            if (i == 0 && nodes.Where(n => path.StartsWith(n.GetNodePath()) || n.GetNodePath().StartsWith(path)).FirstOrDefault() == null)
                                            {
                                                // In pass 0 with no name match, the search ends when
                                                // no collected node's path is a prefix of path or
                                                // starts with path, that is, when nothing collected
                                                // lies on or below the requested path. Otherwise the
                                                // next pass runs.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            // Reached after all passes or after a break, but not after a
                            // successful return, which leaves through the usings directly.
                            ApplicationMainWindow.ProgressDialog.RequestClose();
                        }
                    }
                }
                catch (Exception e)
                {
                    // An error in the search is reported rather than thrown, and the method then
                    // goes on to the not-found handling and returns false.
                    ApplicationMainWindow.ReportException(e, ms_loggingmonitor.Source_e.GUI);
                }
                finally
                {
                    if (tree is IPurifierWinFormsTree)
                    {
                        (tree as IPurifierWinFormsTree).ResumeLayout();
                    }
                }

                // if we get here we need to show the user that the requested file can't be found
                // with the reason being one of:
                // - its confusing to follow the AllMessages path when opening a file since it bears no 
                //   resemblance as to whats on the screen
                // - it could be that a processing path was specified that makes no sense on this computer
                //   we may as well try and open the file anyway per the user settings for the project document
            }
            // Every unsuccessful route ends here: a blank path, no tree, a cancel, passes that
            // found nothing, or a caught exception.
            ApplicationMainWindow.LogMessage(string.Format("No matching path found for {0}, defaulting to the TIC node", path), ms_loggingmonitor.Level_e.Error);

            if (document != null)
            {
                // Done only when the caller passed a document; a call with just a manager leaves
                // everything else unchanged.
                document.SetIgnoreExistingLocations();
            }
            return false;
        }


        #region IProjectDocumentNode methods

        /// <summary>
        /// Caches each project manager's document node per tree type. Entries are stored only for
        /// non-null results, and RemoveProjectDocumentNodes drops a manager's whole entry.
        /// </summary>
        private Dictionary<IProjectManager, Dictionary<TreeType_e, IProjectDocumentNode>> projectDocumentNodesLookup_;

        public IProjectDocumentNode GetProjectDocumentNode(TreeType_e treeType, Lib.GUIProjectDocument projectDocument)
        {
            // A missing, closed or manager-less document gives null, so the overload below is only
            // reached with a manager from an open document.
            if (projectDocument == null || projectDocument.IsClosed || projectDocument.ProjectManager == null)
            {
                return null;
            }
            return GetProjectDocumentNode(treeType, projectDocument.ProjectManager);
        }

        /// <summary>
        /// Precursor nodes of independent multifile managers are searched afresh among the
        /// precursor tree's top nodes every time and are never cached. In all other cases a cached
        /// node is returned when present. Otherwise the first top node of the tree that is a
        /// project document node of this manager is cached when found and returned. Any exception
        /// is logged and gives null.
        /// </summary>
        public IProjectDocumentNode GetProjectDocumentNode(TreeType_e treeType, IProjectManager projectManager)
        {
            try
            {
                // everytime a project document is closed this cache should be cleared to ensure it stays valid 
                if (treeType == TreeType_e.Precursor && projectManager.IsIndependentMultifile)
                {
                    // find the node from the tree in this case rather than the project manager so we get one with all the data
                    foreach (IPurifierTreeNode node in (PrecursorsTree as IPurifierTree).GetNodes())
                    {
                        // Compares the root node's document manager with the requested one; the
                        // first match is returned.
                        if (node is PrecursorTreeRootNode && (node as PrecursorTreeRootNode).ProjectDocument.ProjectManager == projectManager)
                        {
                            return node as IProjectDocumentNode;
                        }
                    }
                    return null;
                }

                // Creates the tree if needed, and gives null only for an unmapped type, which then
                // returns null without caching.
                IPurifierTree xamlTree = GetTree(treeType);
                if (xamlTree != null)
                {
                    // Adding the empty inner dictionary first makes the first test of the next
                    // check always true, and gives the store further down a place to write.
                    if (!projectDocumentNodesLookup_.ContainsKey(projectManager))
                    {
                        projectDocumentNodesLookup_.Add(projectManager, new Dictionary<TreeType_e, IProjectDocumentNode>());
                    }
                    if (projectDocumentNodesLookup_.ContainsKey(projectManager) && projectDocumentNodesLookup_[projectManager].ContainsKey(treeType))
                    {
                        return projectDocumentNodesLookup_[projectManager][treeType];
                    }
                }

                // An empty tree returns null without caching, so a later call searches again once
                // nodes exist.
                if (xamlTree != null && xamlTree.NodesCount > 0)
                {
                    // otherwise it will be loaded from the tree, and we cache the result for next time
                    // however this result may be invalidated
                    IProjectDocumentNode result = xamlTree.GetNodes().Where(node => node is IProjectDocumentNode && (node as IProjectDocumentNode).ProjectDocument != null && (node as IProjectDocumentNode).ProjectDocument.ProjectManager == projectManager).Select(node => node as IProjectDocumentNode).FirstOrDefault();
                    // cache the result
                    if (result != null)
                    {
                        // Stored only for a non-null result, so a miss is searched again on the
                        // next call.
                        projectDocumentNodesLookup_[projectManager][treeType] = result;
                    }

                    return result;
                }
            }
            catch (Exception e)
            {
                // Errors are logged through the default monitor; the caller only sees null.
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }

            return null;
        }

        /// <summary>
        /// Removes a closing document's root node from each of the six trees, from Calculator down
        /// to Source, then drops its cache entry and clears any shared selection tied to its
        /// manager. With IsMDRONTA set, the node lookup runs on a worker task, awaited when async
        /// is true and otherwise waited for under a long-wait helper. Because the method is async
        /// void, with async true the caller gets control back at the first await, and the remaining
        /// trees and the selection clearing finish later.
        /// </summary>
        internal async void RemoveProjectDocumentNodes(GUIProjectDocument projectDocument, bool async = false)
        {
            // Selections are cleared only when the removed document is the active one or no
            // document is active, so removing a background document keeps the current selection.
            bool showCurrentTreeSelection = projectDocument == ApplicationMainWindow.ActiveProjectDocument || ApplicationMainWindow.ActiveProjectDocument == null;
            // The order runs from Calculator to Source; each tree is handled fully before the
            // next.
            TreeType_e[] types = new TreeType_e[] { TreeType_e.Calculator, TreeType_e.Proteins, TreeType_e.Searches, TreeType_e.PeakList, TreeType_e.Precursor, TreeType_e.Source };
            for (int i = 0; i < types.Length; i++)
            {
                TreeType_e treeType = types[i];
                // Fetching through GetTree creates any missing tree, so the null branch logs only
                // for an unmapped type.
                IPurifierTree tree = GetTree(treeType);
                if (tree != null)
                {
                    IProjectDocumentNode node = null;

                    if (showCurrentTreeSelection)
                    {
                        tree.ClearNodesSelection();
                    }

                    if (PurifierApiEnvironment.IsMDRONTA == true && async)
                    {
                        // The lookup runs on a worker task and this method resumes after it
                        // finishes; the cache may still be read there, because it is removed only
                        // after the loop.
                        await System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                node = GetProjectDocumentNode(treeType, projectDocument);
                            }
                            catch
                            {
                                // swallow exceptions if the node can't be found for whatever reason
                                // this was whilst the project doc is still open
                            }
                        });
                    }
                    else if (PurifierApiEnvironment.IsMDRONTA == true)
                    {
                        // The task is started and then blocked on, so the lookup runs off the
                        // calling thread while this iteration still waits for it.
                        Task findingProjectDocumentNodes = System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                node = GetProjectDocumentNode(treeType, projectDocument);
                            }
                            catch
                            {
                                // swallow exceptions if the node can't be found for whatever reason
                                // this was whilst the project doc is still open
                            }
                        });

                        using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                        {
                            findingProjectDocumentNodes.WaitForCompleted();
                        }
                    }
                    else
                    {
                        // A failed lookup is swallowed in all three modes, which leaves node null
                        // so the else branch logs it.
                        try
                        {
                            node = GetProjectDocumentNode(treeType, projectDocument);
                        }
                        catch
                        {
                            // swallow exceptions if the node can't be found for whatever reason
                            // this was whilst the project doc is still open
                        }
                    }

                    if (node != null)
                    {
                        // selectively log when specific trees have nodes removed
                        ms_loggingmonitor.getDefaultMonitor().LogMessage("Removing node for " + treeType, ms_loggingmonitor.Source_e.Purifier, ms_loggingmonitor.Level_e.Debug, 263068);

                        if (tree.IsWinForms())
                        {
                            (tree as IPurifierWinFormsTree).SuspendLayout();
                        }

                        // The node is removed first, then the tree's active document is cleared if
                        // it was this one, then source tree child lookups are cleared, then the
                        // node is disposed, all while layout is suspended.
                        tree.RemoveNode(node as IPurifierTreeNode);
                        if (tree.ActiveProjectDocument == projectDocument)
                        {
                            (tree as PurifierTree).ClearActiveProjectDocument();
                        }
                        if (node is SourceTreeProjectManagerNode)
                        {
                            (node as SourceTreeProjectManagerNode).ClearChildNodeLookups();
                        }

                        // dispose of these in ways to speed them up, all these dispose functions would be incredibly expensive on
                        //  a tree intensive to load

                        using (new WaitAndTaskTimer("Disposing of " + node.GetType(), ms_loggingmonitor.getDefaultMonitor(), ErrorCodes_e.ERR_WFH_TREE))
                        {
                            // Disposal is wrapped in a WaitAndTaskTimer with the tree error code
                            // and in a long-wait helper.
                            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                            {
                                (node as IPurifierTreeNode).DisposeOfNode();
                            }
                        }
                        // these take probably a little time as well
                        if (tree.TreeType == TreeType_e.PeakList)
                        {
                            (tree as PurifierPeakListTree).ClearProjectDocumentReferences(projectDocument);
                        }
                        node = null;

                        // Layout resumes only after disposal and reference cleanup, so the tree is
                        // laid out and repainted once per removal.
                        if (tree.IsWinForms())
                        {
                            (tree as IPurifierWinFormsTree).ResumeLayout();
                            (tree as IPurifierWinFormsTree).RecalcLayout();
                            (tree as IPurifierWinFormsTree).RequestRefresh();
                        }
                    }
                    else
                    {
                        // A document with no node in a tree is logged as an error and the next
                        // tree is tried.
                        ApplicationMainWindow.LogMessage("Can't find node for " + treeType, ms_loggingmonitor.Level_e.Error);
                    }
                }
                else
                {
                    ApplicationMainWindow.LogMessage("Can't find tree " + types[i], ms_loggingmonitor.Level_e.Error);
                }
            }

            // remove any bindings referencing this project document
            if (projectDocumentNodesLookup_.ContainsKey(projectDocument.ProjectManager))
            {
                // Removed after all trees, so the lookups above could still use the cached nodes.
                projectDocumentNodesLookup_.Remove(projectDocument.ProjectManager);
            }

            // remove selections of things in the curent project document
            if (SelectedPeptide != null && !(SelectedPeptide is PurifierPeptideInternal) && SelectedPeptide is PurifierPeptideMascot)
            {
                if ((SelectedPeptide as PurifierPeptideMascot).SearchResult == null || (SelectedPeptide as PurifierPeptideMascot).SearchResult.ProjectManager == null || (SelectedPeptide as PurifierPeptideMascot).SearchResult.ProjectManager == projectDocument.ProjectManager)
                {
                    SelectedPeptide = null;
                }
            }
            if (SelectedSummedScan != null)
            {
                // For example, a summed scan whose source has no project is cleared even if it
                // came from another document.
                if (SelectedSummedScan.Source == null || SelectedSummedScan.Source.Project == null || SelectedSummedScan.Source.Project.ProjectManager == projectDocument.ProjectManager)
                {
                    SelectedSummedScan = null;
                }
            }
            if (SelectedScan != null)
            {
                if (SelectedScan.Source == null || SelectedScan.Source.Project == null || SelectedScan.Source.Project.ProjectManager == projectDocument.ProjectManager)
                {
                    SelectedScan = null;
                }
            }
            if (SelectedSource != null)
            {
                // The source itself is tested through its project, with no Source step as for the
                // scans.
                if (SelectedSource.Project == null || SelectedSource.Project.ProjectManager == projectDocument.ProjectManager)
                {
                    SelectedSource = null;
                }
            }
        }

        /// <summary>
        /// Refreshes the trees if the project documents loaded have been changed, meaning otherwise we would not see the
        /// changes in the source tree
        /// </summary>
        internal void UpdateProjectDocumentNodes(GUIProjectDocument projectDocument)
        {
            // Runs under a long-wait helper for the scan view manager and this manager, and under
            // a wait cursor. The source tree is updated first, then every tree type except Unknown
            // is fetched, creating any missing tree, and updated.
            using (new WFHLongWaitHelper(ApplicationMainWindow.ScanViewManager, ApplicationMainWindow.ExplorerTreesManager))
            using (new WaitCursor())
            {
                SourceTree.UpdateProjectDocumentNodes(projectDocument);
                foreach (TreeType_e treeType in Enum.GetValues(typeof(TreeType_e)))
                {
                    if(treeType != TreeType_e.Unknown)
                    {
                        IPurifierTree tree = GetTree(treeType);
                        if (tree != null)
                        {
                            tree.UpdateProjectDocumentNodes(projectDocument);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries each tree type in enum order and returns the first tree whose IsNodeChild accepts
        /// the node. Unknown maps to no tree and is skipped; a null result means no tree claimed
        /// the node.
        /// </summary>
        internal IPurifierTree GetTreeForNode(IPurifierTreeNode node)
        {
            foreach (TreeType_e treeType in Enum.GetValues(typeof(TreeType_e)))
            {
                IPurifierTree tree = GetTree(treeType);
                if (tree != null && tree.IsNodeChild(node))
                {
                    return tree;
                }
            }
            return null;
        }

        #endregion
        #endregion Public Methods

        #region Explorer Tree Setup Methods

        #region Explorer Tree Event Handlers

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every property notification here goes through this method. All callers pass the name
        /// explicitly, so the CallerMemberName default is never used by this class.
        /// </summary>
        private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Shows or hides a node tooltip on a WinForms-hosted tree and ignores other senders. A
        /// call from another thread is re-sent to the UI thread and this call returns. An open
        /// context menu wins: any tooltip is closed and nothing new is shown. Otherwise the host
        /// captures the mouse for the update, and the finally block resets the tree's mouse state
        /// and releases capture on every path, including the early returns.
        /// </summary>
        public void Tree__TreeTooltip(object sender, TreeTooltipEventArgs args)
        {
            if (GUIUtils.IsUIThread == false)
            {
                PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
                {
                        Tree__TreeTooltip(sender, args);
                });
                return;
            }
            else
            {
                if (sender is IPurifierTree && (sender as IPurifierTree).IsWinForms())
                {
                    if ((sender as IPurifierWinFormsTree).WfhTree.ContextMenu != null && (sender as IPurifierWinFormsTree).WfhTree.ContextMenu.IsOpen == true)
                    {
                        // we don't need to show the tooltip
                        if ((sender as IPurifierWinFormsTree).WfhTree.ToolTip != null && (sender as IPurifierWinFormsTree).WfhTree.ToolTip is System.Windows.Controls.ToolTip)
                        {
                            ((sender as IPurifierWinFormsTree).WfhTree.ToolTip as System.Windows.Controls.ToolTip).IsOpen = false;
                        }
                        return;
                    }

                    IPurifierTree tree = sender as IPurifierTree;
                    WindowsFormsHost wfhTree = (tree as IPurifierWinFormsTree).WfhTree;

                    try
                    {
                        // Capture is taken before any tooltip change and always released in
                        // finally.
                        wfhTree.CaptureMouse();

                        // A hide request only closes an existing WPF tooltip and never builds a
                        // new one.
                        if (args.Hide)
                        {
                            if (wfhTree.ToolTip != null && wfhTree.ToolTip is System.Windows.Controls.ToolTip)
                            {
                                (wfhTree.ToolTip as System.Windows.Controls.ToolTip).IsOpen = false;
                            }
                        }
                        else
                        {
                            IPurifierTreeNode sourceNode = args.SourceNode;
                            // The new tooltip is built for the node before the comparison and
                            // dropped if the current one already shows this node.
                            ExtendedToolTip newToolTip = new ExtendedToolTip(sourceNode)
                            {
                                HorizontalOffset = 5
                            };
                            newToolTip.Content = sourceNode.GetTooltip();
                            if (wfhTree.ToolTip != null && wfhTree.ToolTip is System.Windows.Controls.ToolTip)
                            {
                                // With the same owner and open, the tooltip is kept. With the same
                                // content but open for another owner, it is closed and replaced.
                                // With the same content and closed, it is replaced. With different
                                // content, it is closed and replaced.
                                if (wfhTree.ToolTip is ExtendedToolTip && sourceNode.Equals((wfhTree.ToolTip as ExtendedToolTip).Owner) && (wfhTree.ToolTip as System.Windows.Controls.ToolTip).IsOpen == true)
                                {
                                    // the tooltip is already open for this tree node
                                    return;
                                }
                                // check if we are mouseovering over the same node, and if so only show the tooltip if it
                                // isn't already open
                                if ((wfhTree.ToolTip as System.Windows.Controls.ToolTip).Content.Equals(newToolTip.Content))
                                {
                                    if ((wfhTree.ToolTip as System.Windows.Controls.ToolTip).IsOpen)
                                    {
                                        // if we are mouseovering a new node we need to always refresh the tooltip for accuracy of the information therein
                                        if (wfhTree.ToolTip is ExtendedToolTip && !sourceNode.Equals((wfhTree.ToolTip as ExtendedToolTip).Owner))
                                        {
                                            (wfhTree.ToolTip as System.Windows.Controls.ToolTip).IsOpen = false;
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    (wfhTree.ToolTip as System.Windows.Controls.ToolTip).IsOpen = false;
                                }
                            }

                            // With StaysOpen false, the WPF tooltip closes when the user clicks
                            // outside it. It is opened before being attached to the host.
                            newToolTip.StaysOpen = false;
                            newToolTip.IsOpen = true;

                            System.Windows.Controls.ToolTipService.SetToolTip(wfhTree, newToolTip);
                        }
                    }
                    finally
                    {
                        (tree as IPurifierWinFormsTree).DoMouseEventReset();
                        // Released after the tree's mouse event reset, so the reset happens while
                        // capture is still held.
                        wfhTree.ReleaseMouseCapture();
                    }
                }
            }
        }

        /// <summary>
        /// Expands or collapses a node on the UI thread and re-sends itself there when needed.
        /// Layout of a WinForms tree is suspended for the work. In finally, a cancelled request has
        /// the node's Expanded flag set back, true when a collapse was cancelled and false when an
        /// expand was, and layout is resumed; both steps are queued through InvokeOnUIThread, with
        /// the revert queued first.
        /// </summary>
        public void Tree__TreeNodeExpansion(object sender, TreeNodeExpansionEventArgs args)
        {
            if (GUIUtils.IsUIThread == false)
            {
                RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, () =>
                {
                    Tree__TreeNodeExpansion(sender, args);
                });
                return;
            }
            else
            {
                try
                {
                    if (sender is IPurifierWinFormsTree)
                    {
                        (sender as IPurifierWinFormsTree).SuspendLayout();
                    }

                    IPurifierTreeNode sourceNode = args.SourceNode;

                    // The long-wait helper covers the scan view manager and this manager for the
                    // whole expand or collapse.
                    using (new WFHLongWaitHelper(ApplicationMainWindow.ScanViewManager, this))
                    {
                        if (args.Expanding)
                        {
                            // Only the peak lists tree passes its current sort order into the
                            // expansion, as a comparer on the event args.
                            if (sender == PeakListsTree)
                            {
                                args.SortHandler = (sender as PurifierPeakListTree).SortOrder.ToIComparer();
                            }


                            using (new WaitCursor())
                            {
                                sourceNode.DoExpandNode(args);
                            }
                        }
                        else
                        {
                            using (new WaitCursor())
                            {
                                sourceNode.DoCollapseNode(args);
                            }
                        }
                    }
                }
                finally
                {
                    if (args.Cancelled)
                    {
                        Action action = new Action(() =>
                        {
                            // Restores the state from before the request, because a cancelled
                            // expansion must not leave the node marked as changed.
                            args.SourceNode.Expanded = !args.Expanding;
                            if (sender is IPurifierWinFormsTree)
                            {
                                (sender as IPurifierWinFormsTree).RecalcLayout();
                                (sender as IPurifierWinFormsTree).RequestRefresh();
                            }
                        });
                        ApplicationMainWindow.InvokeOnUIThread(action);
                    }

                    if (sender is IPurifierWinFormsTree)
                    {
                        // Queued even when the work threw, so a suspended WinForms tree is always
                        // resumed.
                        Action action = new Action(() =>
                        {
                                (sender as IPurifierWinFormsTree).ResumeLayout();
                                (sender as IPurifierWinFormsTree).RecalcLayout();
                                (sender as IPurifierWinFormsTree).RequestRefresh();
                        });
                        ApplicationMainWindow.InvokeOnUIThread(action);
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to a node selection in any tree. The tooltip is closed, the active document is
        /// switched to the node's document when they differ, and the node is recorded as the last
        /// selected one; then the sender and the node type decide which selection properties,
        /// viewers and tables change. As an async void method, a branch that awaits a source load
        /// returns to the event source at the await, and the rest, including finally, runs after
        /// the load. Errors are shown and logged; finally revalidates commands, brings the active
        /// MDI window forward and refreshes a visible WinForms tree.
        /// </summary>
        public async void Tree__TreeNodeSelection(object sender, NodeEventArgs args)
        {
            if (GUIUtils.IsUIThread == false)
            {
                RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, () =>
                {
                    Tree__TreeNodeSelection(sender, args);
                }, true);
                return;
            }
            else
            {
                // Any open tooltip on a WinForms tree is closed first, so it does not stay over a
                // view that is about to change.
                if (sender is IPurifierTree && (sender as IPurifierTree).IsWinForms() && (sender as IPurifierWinFormsTree).WfhTree.ToolTip != null)
                {
                    (((sender as IPurifierWinFormsTree).WfhTree.ToolTip) as System.Windows.Controls.ToolTip).IsOpen = false;
                }
                try
                {
                    if (args != null)
                    {
                        // A node without a document node keeps the current document, and
                        // LastSelectedTreeNode is then written to whichever document is active.
                        if (args.SourceNode.GetProjectDocumentNode() != null && args.SourceNode.GetProjectDocumentNode().ProjectDocument != ApplicationMainWindow.ActiveProjectDocument)
                        {
                            ApplicationMainWindow.SwitchProjectDocument(args.SourceNode.GetProjectDocumentNode().ProjectDocument, false);
                        }
                        ApplicationMainWindow.ActiveProjectDocument.LastSelectedTreeNode = args.SourceNode;
                        GUIUtils.RevalidateCommandExecution();
                    }

                    // Trees are matched by reference against the tree properties. Node types are
                    // tested in the order written, so a node type deriving from an earlier one
                    // would take the earlier branch.
                    if (sender == SourceTree)
                    {
                        if (args.SourceNode is SourceTreeProjectManagerNode)
                        {
                            // nothing to do for project manager nodes
                        }
                        else if (args.SourceNode is SourceTreeRawFileNode)
                        {
                            SourceTreeRawFileNode itemRaw = args.SourceNode as SourceTreeRawFileNode;
                            // help the MDRO PO out by running this in a spearate thread whilst waiting for the raw file to load up
                            if (PurifierApiEnvironment.IsMDRONTA == true && !itemRaw.Source.IsLoaded)
                            {
                                // With IsMDRONTA set and the source not loaded, the application is
                                // disabled while the load runs on a worker task, and it is
                                // re-enabled in finally even if loading throws. In every case
                                // SelectedSource is set afterwards.
                                try
                                {
                                    PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
                                    // Update the source
                                    // load the source in a seperate task thread so the application can listen for other stuff whilst it is waiting to load
                                    await System.Threading.Tasks.Task.Factory.StartNew(() =>
                                    {
                                        itemRaw.Source.IsLoaded = true;
                                    });
                                }
                                finally
                                {
                                    PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
                                }
                            }
                            SelectedSource = itemRaw.Source;
                        }
                        else if (args.SourceNode is SourceTreeTicNode)
                        {
                            SourceTreeTicNode itemTic = args.SourceNode as SourceTreeTicNode;
                            IProjectManager manager = itemTic.Source.Project.ProjectManager;
                            IProjectManager activeManager = ApplicationMainWindow.ActiveProjectManager;

                            // With no scan view manager, the TIC view is built directly for the
                            // source with the mass range lock setting. With one, only
                            // SelectedSource is set, which reaches listeners through
                            // PropertyChanged.
                            if (ApplicationMainWindow.ScanViewManager == null)
                            {
                                bool firstShown = ApplicationMainWindow.TICView.LayoutPanel.Visibility == System.Windows.Visibility.Hidden || ApplicationMainWindow.TICView.LayoutPanel.IsClosed;
                                ApplicationMainWindow.TICView.CreateView(itemTic.Source, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                            }
                            else
                            {
                                SelectedSource = itemTic.Source;
                            }
                        }
                        else if (args.SourceNode is SourceTreeScanNode)
                        {
                            using (new WaitCursor())
                            {
                                SourceTreeScanNode itemScan = args.SourceNode as SourceTreeScanNode;
                                // Without a scan view manager, the scan is shown directly unless
                                // Shift is held, and Ctrl selects the second ShowScan argument; no
                                // active-manager check is made here, unlike the precursor and peak
                                // list scan branches. With a manager, source and scan are selected
                                // before ShowSpectrum.
                                if (ApplicationMainWindow.ScanViewManager == null)
                                {
                                    IProjectManager manager = itemScan.Scan.Source.Project.ProjectManager;
                                    IProjectManager activeManager = ApplicationMainWindow.ActiveProjectManager;
                                    {
                                        if (!args.ShiftDown)
                                        {
                                            if (args.CtrlDown)
                                            {
                                                ApplicationMainWindow.RawScanViewer.ShowScan(itemScan.Scan, true, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                                            }
                                            else
                                            {
                                                ApplicationMainWindow.RawScanViewer.ShowScan(itemScan.Scan, false, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    SelectedSource = itemScan.Scan.Source;
                                    SelectedScan = itemScan.Scan;
                                    ApplicationMainWindow.RawScanViewer.ShowSpectrum(itemScan.Scan, args.CtrlDown, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                                }
                            }
                        }
                        else if (args.SourceNode is SourceTreeSummedScanNode)
                        {
                            using (new WaitCursor())
                            {
                                SourceTreeSummedScanNode itemScan = args.SourceNode as SourceTreeSummedScanNode;
                                if (ApplicationMainWindow.ScanViewManager == null)
                                {
                                    // Without a scan view manager, only summed scans of the active
                                    // project manager are shown, and Shift is not checked in this
                                    // branch.
                                    if (itemScan.Source.Project.ProjectManager == ApplicationMainWindow.ActiveProjectManager)
                                    {
                                        if (args.CtrlDown)
                                        {
                                            ApplicationMainWindow.RawScanViewer.ShowSpectrum(itemScan, true, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                                        }
                                        else
                                        {
                                            ApplicationMainWindow.RawScanViewer.ShowSpectrum(itemScan, false, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                                        }
                                    }
                                }
                                else
                                {
                                    SelectedSource = itemScan.Source;
                                    SelectedSummedScan = itemScan.SummedScan;
                                    ApplicationMainWindow.RawScanViewer.ShowSummedScan(itemScan.SummedScan, args.CtrlDown, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                                }
                            }
                        }
                    }
                    else if (sender == PrecursorsTree)
                    {
                        if (args.SourceNode is PrecursorTreeProjectManagerNode)
                        {
                            if ((args.SourceNode as PrecursorTreeProjectManagerNode).ProjectManager.IsIndependentMultifile) // since we stop expanding these nodes at the first step, we want to expand it automatically if its a new format from a user
                            {
                                IProject project = (args.SourceNode as PrecursorTreeProjectManagerNode).Project;
                                // Only the project's first source is loaded and selected. With
                                // IsMDRONTA set, the load runs on a worker task with the
                                // application disabled; otherwise it runs inline.
                                if (project != null && !project.Sources.First().IsLoaded)
                                {
                                    // help the MDRO PO out by running this in a spearate thread whilst waiting for the raw file to load up
                                    if (PurifierApiEnvironment.IsMDRONTA == true)
                                    {
                                        // As in the other branches, the finally block re-enables
                                        // the application even when an exception is raised while
                                        // loading.
                                        PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
                                        try
                                        {
                                            // Update the source
                                            // load the source in a seperate task thread so the application can listen for other stuff whilst it is waiting to load
                                            await System.Threading.Tasks.Task.Factory.StartNew(() =>
                                            {
                                                project.Sources.First().IsLoaded = true;
                                            });
                                        }
                                        finally
                                        {
                                            PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
                                        }
                                    }
                                    else
                                    {
                                        project.Sources.First().IsLoaded = true;
                                    }
                                }
                                SelectedSource = project.Sources.First();

                            }
                        }
                        else if (args.SourceNode is PrecursorTreeScanNode)
                        {
                            PrecursorTreeScanNode itemScan = args.SourceNode as PrecursorTreeScanNode;

                            // this should be fine for independent multifiles, opening the HTML chroma
                            // the ticgroup should be the correct spectra group that this spectra belongs to
                            // since we are using the IDs of the spectra from purifier api
                            if (ApplicationMainWindow.ScanViewManager == null)
                            {
                                // Shown directly only for scans of the active manager and only
                                // when Shift is not held.
                                if (itemScan.Scan.Source.Project.ProjectManager == ApplicationMainWindow.ActiveProjectManager)
                                {
                                    if (!args.ShiftDown)
                                    {
                                        if (args.CtrlDown)
                                        {
                                            ApplicationMainWindow.RawScanViewer.ShowScan(itemScan.Scan, true, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                                        }
                                        else
                                        {
                                            ApplicationMainWindow.RawScanViewer.ShowScan(itemScan.Scan, false, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With a scan view manager, source and scan are selected first and
                                // then shown with Ctrl as the second argument, with no manager or
                                // Shift check.
                                SelectedSource = itemScan.Source;
                                SelectedScan = itemScan.Scan;
                                ApplicationMainWindow.RawScanViewer.ShowScan(itemScan.Scan, args.CtrlDown, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                            }
                        }
                    }
                    else if (sender == PeakListsTree)
                    {
                        if (args.SourceNode is PeakListTreeProjectManagerNode)
                        {
                            // nothing to do for project manager nodes
                        }
                        else if (args.SourceNode is PeakListTreeProjectNode)
                        {
                            // Update the source
                            if (!(args.SourceNode as PeakListTreeProjectNode).Source.IsLoaded)
                            {
                                // The load is wrapped in an action so the same code can run either
                                // on a worker task or inline.
                                Action loadSourceAction = () => (args.SourceNode as PeakListTreeProjectNode).Source.IsLoaded = true;

                                // help the MDRO PO out by running this in a spearate thread whilst waiting for the raw file to load up
                                if (PurifierApiEnvironment.IsMDRONTA == true)
                                {
                                    PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
                                    try
                                    {
                                        // load the source in a seperate task thread so the application can listen for other stuff whilst it is waiting to load
                                        await System.Threading.Tasks.Task.Factory.StartNew(loadSourceAction);
                                    }
                                    finally
                                    {
                                        PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
                                    }
                                }
                                else
                                {
                                    loadSourceAction();
                                }
                            }
                            SelectedSource = (args.SourceNode as PeakListTreeProjectNode).Source;
                        }
                        else if (args.SourceNode is PeakListTreePeakListNode)
                        {
                            PeakListTreePeakListNode itemPeakList = args.SourceNode as PeakListTreePeakListNode;
                            // Hands the node to the peak list table and stores its index on the
                            // active document.
                            ApplicationMainWindow.PeakListTable.PeakListTreeNode = itemPeakList;
                            ApplicationMainWindow.ActiveProjectDocument.SelectedPeakListIndex = itemPeakList.PeakListIndex;
                        }
                        else if (args.SourceNode is PeakListTreeScanNode)
                        {
                            PeakListTreeScanNode itemScan = args.SourceNode as PeakListTreeScanNode;
                            if (ApplicationMainWindow.ScanViewManager == null)
                            {
                                if (itemScan.Scan.Source.Project.ProjectManager == ApplicationMainWindow.ActiveProjectManager)
                                {
                                    if (!args.ShiftDown)
                                    {
                                        if (args.CtrlDown)
                                        {
                                            ApplicationMainWindow.RawScanViewer.ShowScan(itemScan.Scan, true, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                                        }
                                        else
                                        {
                                            ApplicationMainWindow.RawScanViewer.ShowScan(itemScan.Scan, false, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                SelectedSource = itemScan.GetSource();
                                SelectedScan = itemScan.Scan;
                                ApplicationMainWindow.RawScanViewer.ShowScan(itemScan.Scan, args.CtrlDown, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                            }
                        }
                        else if (args.SourceNode is PeakListTreeSummedScanNode)
                        {
                            PeakListTreeSummedScanNode itemScan = args.SourceNode as PeakListTreeSummedScanNode;
                            if (ApplicationMainWindow.ScanViewManager == null)
                            {
                                // Uses the node's project, not a scan's source, for the
                                // active-manager check.
                                if (itemScan.Project.ProjectManager == ApplicationMainWindow.ActiveProjectManager)
                                {
                                    if (!args.ShiftDown)
                                    {
                                        if (args.CtrlDown)
                                        {
                                            ApplicationMainWindow.RawScanViewer.ShowSpectrum(itemScan, true, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                                        }
                                        else
                                        {
                                            ApplicationMainWindow.RawScanViewer.ShowSpectrum(itemScan, false, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                SelectedSource = itemScan.Source;
                                SelectedSummedScan = itemScan.SummedScan;
                                ApplicationMainWindow.RawScanViewer.ShowSpectrum(itemScan, args.CtrlDown, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                            }
                        }
                        else if (args.SourceNode is PeakListTreeMascotPeptideNode)
                        {
                            // Source and summed scan come from the node's summed scan node and the
                            // peptide from the node itself, all set before the spectrum is shown.
                            SelectedSource = (args.SourceNode as PeakListTreeMascotPeptideNode).SummedScanNode.Source;
                            SelectedSummedScan = (args.SourceNode as PeakListTreeMascotPeptideNode).SummedScanNode.SummedScan;
                            SelectedPeptide = (args.SourceNode as PeakListTreeMascotPeptideNode).ToPeptide();
                            ApplicationMainWindow.RawScanViewer.ShowSpectrum((args.SourceNode as PeakListTreeMascotPeptideNode), args.CtrlDown, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                        }
                        else if (args.SourceNode is PeakListTreePeptideTableNode)
                        {
                            // Table nodes only feed their tables and change none of the shared
                            // selection properties.
                            ApplicationMainWindow.MSMSFragmentationTable.PeptideSource = args.SourceNode as IPeptideSource;
                        }
                        else if (args.SourceNode is PeakListTreeProteinNode)
                        {
                            SelectedSource = (args.SourceNode as PeakListTreeProteinNode).SummedScanNode.Source;
                            SelectedSummedScan = (args.SourceNode as PeakListTreeProteinNode).SummedScanNode.SummedScan;
                            ApplicationMainWindow.RawScanViewer.ShowSpectrum(args.SourceNode as ISpectrumSource, args.CtrlDown, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                        }
                        else if (args.SourceNode is PeakListTreeProteinViewNode)
                        {
                            ApplicationMainWindow.ProteinViewTable.ProteinSource = args.SourceNode as IProteinSource;
                        }
                        else if (args.SourceNode is PeakListTreeSequenceTagNode)
                        {
                            // Sequence tag and de novo solution nodes supply their own source and
                            // summed scan before being shown.
                            PeakListTreeSequenceTagNode itemSequenceTag = args.SourceNode as PeakListTreeSequenceTagNode;
                            SelectedSource = itemSequenceTag.GetSource();
                            SelectedSummedScan = itemSequenceTag.GetSummedScan();
                            ApplicationMainWindow.RawScanViewer.ShowSpectrum(itemSequenceTag, args.CtrlDown, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                        }
                        else if (args.SourceNode is PeakListTreeDeNovoSolutionNode)
                        {
                            PeakListTreeDeNovoSolutionNode itemTableRow = args.SourceNode as PeakListTreeDeNovoSolutionNode;
                            SelectedSource = itemTableRow.GetSource();
                            SelectedSummedScan = itemTableRow.GetSummedScan();
                            ApplicationMainWindow.RawScanViewer.ShowSpectrum(itemTableRow, args.CtrlDown, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                        }
                        else if (args.SourceNode is PeakListTreeDeNovoTableNode)
                        {
                            ApplicationMainWindow.DenovoGrid.DenovoSource = args.SourceNode as IDeNovoSolutionProvider;
                        }
                    }
                    else if (sender == SearchResultsTree)
                    {
                        // Results that cannot load are ignored. An unloaded result is loaded
                        // asynchronously through its document, while a loaded one becomes the
                        // manager's loaded search and the quantitation table follows the
                        // document's LoadedSearch.
                        if (args.SourceNode is PurifierSearchResultNode)
                        {
                            PurifierSearchResultNode resultNode = args.SourceNode as PurifierSearchResultNode;
                            if (resultNode.PurifierSearchResult != null && resultNode.PurifierSearchResult.CanLoad)
                            {
                                if (!resultNode.PurifierSearchResult.Loaded)
                                {
                                    ApplicationMainWindow.GetProjectDocument(resultNode.PurifierSearchResult.ProjectManager).LoadSearchAsync(resultNode);
                                }
                                else
                                {
                                    resultNode.PurifierSearchResult.ProjectManager.LoadedSearch = resultNode.PurifierSearchResult;
                                    GUIProjectDocument doc = ApplicationMainWindow.GetProjectDocument(resultNode.PurifierSearchResult.ProjectManager);
                                    doc.Application.ProteinQuantitationTable.CurrentSearch = doc.LoadedSearch;
                                }
                            }
                        }
                    }
                    else if (sender == ProteinsTree)
                    {
                        if (args.SourceNode is ProteinsTreePeptideNode)
                        {
                            // An unloaded peptide node loads its source under ApplicationBusyLock
                            // before the validity check.
                            if (!(args.SourceNode as ProteinsTreePeptideNode).Loaded)
                            {
                                using (new ApplicationBusyLock())
                                {
                                    (args.SourceNode as ProteinsTreePeptideNode).Source.IsLoaded = true;
                                }
                            }

                            // An invalid manager is reported and the handler returns; the finally
                            // block still runs.
                            if (!(args.SourceNode as ProteinsTreePeptideNode).Source.Project.ProjectManager.IsValid)
                            {
                                PurifierGUISettings.PurifierApplication.ReportError((args.SourceNode as ProteinsTreePeptideNode).Source.Project.ProjectManager, true);
                                // stop doing this node since its no longer valid and this will display a no spectrum available message
                                return;
                            }

                            SelectedSource = (args.SourceNode as ProteinsTreePeptideNode).Source;
                            // The nearest protein ancestor sets its document's selected protein.
                            // Without one, the node's own document has its selected protein
                            // cleared.
                            ProteinsTreeProteinNode protein = args.SourceNode.FindFirstParentNodeOfType<ProteinsTreeProteinNode>();
                            if (protein != null)
                            {
                                // find the first parent occuring protein node of this peptide, we need one surely? or we null the display
                                ApplicationMainWindow.GetProjectDocument(protein.ProjectManager).SelectedProtein = protein.ToProtein();
                            }
                            else
                            {
                                // all peptides are supposed to have proteins but this is broken so this stops it showing in multiple project docs currently 
                                args.SourceNode.GetProjectDocumentNode().ProjectDocument.SelectedProtein = null;
                            }
                            // The peptide is stored on the document of the node's project manager,
                            // not on SelectedPeptide here.
                            ApplicationMainWindow.GetProjectDocument((args.SourceNode as ProteinsTreePeptideNode).Project.ProjectManager).SelectedPeptide = (args.SourceNode as IPeptideSource).ToPeptide();
                            ApplicationMainWindow.RawScanViewer.ShowSpectrum((args.SourceNode as ProteinsTreePeptideNode), args.CtrlDown, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                        }
                        else if (args.SourceNode is ProteinsTreeEmptyQueryNode)
                        {
                            ProteinsTreeEmptyQueryNode node = args.SourceNode as ProteinsTreeEmptyQueryNode;
                            // The node is loaded on first selection; then its source and summed
                            // scan are selected and its spectrum shown.
                            if (!node.IsLoaded)
                            {
                                node.IsLoaded = true;
                            }

                            SelectedSource = node.GetSource();
                            SelectedSummedScan = node.SummedScan;
                            ApplicationMainWindow.RawScanViewer.ShowSpectrum(node, args.CtrlDown, ApplicationMainWindow.Settings.IsDisplayedMassRangeLocked);
                        }
                        else if (args.SourceNode is ProteinsTreeSearchDisplaySettingsNode)
                        {
                            ProteinsTreeSearchDisplaySettingsNode node = args.SourceNode as ProteinsTreeSearchDisplaySettingsNode;
                            // Selecting this node only opens the document's format options; no
                            // selection state changes.
                            node.Document.HandleFormatOptionsClicked();
                        }
                        else if (args.SourceNode is ProteinsTreeProteinNode)
                        {
                            IProteinSource node = args.SourceNode as IProteinSource;
                            ApplicationMainWindow.GetProjectDocument(node.ProjectManager).SelectedProtein = node.ToProtein();
                        }
                    }
                    else if (sender == CalculatorTree)
                    {
                        if (args.SourceNode is PurifierCalculatorTreeDigestNode)
                        {
                            // When the same digest node is already the table's source, the table
                            // is cleared before the source is assigned again, so reselecting it
                            // starts from an empty table.
                            if (ApplicationMainWindow.ProteinViewTable.ProteinSource == args.SourceNode)
                            {
                                ApplicationMainWindow.ProteinViewTable.ClearTableData();
                            }
                            ApplicationMainWindow.ProteinViewTable.ProteinSource = args.SourceNode as IProteinSource;
                        }
                        else if (args.SourceNode is PurifierCalculatorTreeFragmentationNode)
                        {
                            ApplicationMainWindow.MSMSFragmentationTable.PeptideSource = args.SourceNode as IPeptideSource;
                        }
                    }
                }
                catch (Exception e)
                {
                    ApplicationMainWindow.ReportError("Tree selection failed.  Reason: '" + e.Message + "'");
                    ApplicationMainWindow.LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
                finally
                {
                    // Runs after every branch, including the early return for an invalid manager
                    // and a caught error.
                    GUIUtils.RevalidateCommandExecution();

                    ApplicationMainWindow.BringActiveMDIToFront();
                    if ((sender as IPurifierTree).Visible && sender is IPurifierWinFormsTree)
                    {
                        (sender as IPurifierWinFormsTree).RequestRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// Any click on a tree turns off the active document's suppression of quant XIC clearing if
        /// it was on. Without an active document nothing happens.
        /// </summary>
        private void Tree_Click(object sender, EventArgs e)
        {
            if (ApplicationMainWindow.ActiveProjectDocument != null)
            {
                if (ApplicationMainWindow.ActiveProjectDocument.IsSuppressClearQuantXICs())
                {
                    ApplicationMainWindow.ActiveProjectDocument.SetSuppressClearQuantXICs(false);
                }
            }
        }

        #endregion Explorer Tree Event Handlers

        #region View Event Handlers


        /// <summary>
        /// Copies the raw scan viewer's CurrentSpectrum into the selection; other senders and
        /// properties are ignored. A new scan wins, and the summed scan is compared and copied only
        /// when the current scan is null or already selected. For example, if CurrentScan equals
        /// SelectedScan and CurrentSummedScans differs, SelectedSummedScan is updated.
        /// </summary>
        internal void ScanView_PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender == ApplicationMainWindow.RawScanViewer && e.PropertyName.Equals("CurrentSpectrum"))
            {
                if (ApplicationMainWindow.RawScanViewer.CurrentScan != null && ApplicationMainWindow.RawScanViewer.CurrentScan != SelectedScan)
                {
                    SelectedScan = ApplicationMainWindow.RawScanViewer.CurrentScan;
                }
                else if (ApplicationMainWindow.RawScanViewer.CurrentSummedScans != null && ApplicationMainWindow.RawScanViewer.CurrentSummedScans != SelectedSummedScan)
                {
                    SelectedSummedScan = ApplicationMainWindow.RawScanViewer.CurrentSummedScans;
                }
            }
        }
        #endregion View Event Handlers

        #region Document Event Handlers

        /// <summary>
        /// Refresh requests from a document reach only the visible source, precursor, peak list and
        /// search results trees, and only those hosted through WinForms.
        /// </summary>
        internal void ProjectDocument_RefreshRequested(object sender, EventArgs e)
        {
            foreach (IPurifierTree tree in VisibleExplorerTrees)
            {
                if (tree.IsWinForms())
                {
                    (tree as IPurifierWinFormsTree).RequestRefresh();
                }
            }
        }
        #endregion Document Event Handlers

        #endregion Explorer Tree Setup Methods
    }
}
