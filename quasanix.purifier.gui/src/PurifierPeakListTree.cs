/*
 * Shows peak lists in a tree that follows the project managers of the source tree, and keeps its
 * selection in step with scans, summed scans and peptides chosen elsewhere. Selection requests
 * arrive through Purifier_PropertyChangedHandler, which routes them to SelectScan,
 * SelectSummedScan and SelectPeptide. SearchTree walks the nodes of the active document looking
 * for text, sequence or modification matches, expanding collapsed result nodes on the UI thread
 * when a query matches. When a search or peak list set unloads, the matching nodes are queued and
 * removed in one pass, or their dictionary entries are dropped. Three pieces of state are shared
 * across these paths: the per-project peak list node dictionary, the remembered source tree
 * project manager nodes, and the queue of search result nodes to remove.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using CommonTools;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier.gui;
using quasanix.purifier_api.denovo;
using System.Linq.Expressions;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using System.Windows.Threading;
using System.Threading.Tasks;
using quasanix.purifier.gui.ScanView;
using System.Text.RegularExpressions;
using System.Threading;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Utils;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Peak-list explorer tree. Nodes under a project manager node are either peak list nodes
    /// directly or, for independent multifile project managers, project nodes that in turn hold the
    /// peak list nodes; Sort and Search_PropertyChanged both rely on this two-shape layout.
    /// </summary>
    public class PurifierPeakListTree : PurifierTree
    {
        /// <summary>
        /// Maps each project to the peak list nodes created for it, so SequenceTags_NewSequenceTag
        /// can forward new tags to the right nodes. Entries are removed when the project's peak
        /// lists are deleted or unloaded, or when their document is cleared.
        /// </summary>
        private System.Collections.Generic.Dictionary<IProject, System.Collections.Generic.List<PeakListTreePeakListNode>> projectPeakListNodes_;
        /// <summary>
        /// The selected value is turned into a node comparer by ToIComparer when the SortOrder
        /// change handler resorts the tree.
        /// </summary>
        public enum PeakListTreeSortOrder_e
        {
            ScanID,
            Precursor_MZ,
            Precursor_Mr
        };

        /// <summary>
        /// Starts as ScanID, the first enum member, because no constructor or initializer assigns
        /// it.
        /// </summary>
        private PeakListTreeSortOrder_e sortOrder_;

        /// <summary>
        /// Source tree project manager nodes whose project manager had no peak lists when it became
        /// active. UpdateProjectPeakLists later builds a peak list project manager node from one of
        /// these once peak lists appear.
        /// </summary>
        private System.Collections.Generic.HashSet<SourceTreeProjectManagerNode> sourceTreeProjectManagerNodes_;

        /// <summary>
        /// Filled by Search_PropertyChanged and drained by ProcessSearchNodesToRemoveQueue; it
        /// stays null until first accessed through SearchNodesToRemove.
        /// </summary>
        private System.Collections.Generic.Queue<PeakListTreeSearchResultNode> nodesToRemove_;
        /// <summary>
        /// Created lazily, so callers can index and test keys without a null check.
        /// </summary>
        internal System.Collections.Generic.Dictionary<IProject, List<PeakListTreePeakListNode>> ProjectPeaklistNodes
        {
            get
            {
                if (projectPeakListNodes_ == null)
                {
                    projectPeakListNodes_ = new System.Collections.Generic.Dictionary<IProject, System.Collections.Generic.List<PeakListTreePeakListNode>>();
                }
                return projectPeakListNodes_;
            }
        }

        public override TreeType_e TreeType
        {
            get
            {
                return TreeType_e.PeakList;
            }
        }

        /// <summary>
        /// Created on first access. ProcessSearchNodesToRemoveQueue reads the raw field first, so a
        /// queue that was never created simply means there is nothing to remove.
        /// </summary>
        internal System.Collections.Generic.Queue<PeakListTreeSearchResultNode> SearchNodesToRemove
        {
            get
            {
                if (nodesToRemove_ == null)
                {
                    nodesToRemove_ = new System.Collections.Generic.Queue<PeakListTreeSearchResultNode>();
                }
                return nodesToRemove_;
            }
        }

        /// <summary>
        /// The setter does nothing when the value is unchanged, so setting the same order again
        /// never triggers a resort. A real change raises all four notifications so each of the
        /// three bound IsSortBy flags refreshes, and the "SortOrder" notification makes this tree's
        /// own handler resort.
        /// </summary>
        public PeakListTreeSortOrder_e SortOrder
        {
            get
            {
                return sortOrder_;
            }
            set
            {
                if (sortOrder_ != value)
                {
                    sortOrder_ = value;
                    RaisePropertyChanged("SortOrder");
                    RaisePropertyChanged("IsSortByScanID");
                    RaisePropertyChanged("IsSortByMZ");
                    RaisePropertyChanged("IsSortByMr");
                }
            }
        }

        /// <summary>
        /// Setting this to false is ignored; only setting one of the three flags to true changes
        /// the order. For example, setting IsSortByMZ to true while sorted by scan ID switches
        /// SortOrder to Precursor_MZ, and this getter then reports false.
        /// </summary>
        public bool IsSortByScanID
        {
            get
            {
                return (SortOrder == PeakListTreeSortOrder_e.ScanID);
            }
            set
            {
                if (value)
                {
                    SortOrder = PeakListTreeSortOrder_e.ScanID;
                }
            }
        }

        public bool IsSortByMZ
        {
            get
            {
                return (SortOrder == PeakListTreeSortOrder_e.Precursor_MZ);
            }
            set
            {
                if (value)
                {
                    SortOrder = PeakListTreeSortOrder_e.Precursor_MZ;
                }
            }
        }

        public bool IsSortByMr
        {
            get
            {
                return (SortOrder == PeakListTreeSortOrder_e.Precursor_Mr);
            }
            set
            {
                if (value)
                {
                    SortOrder = PeakListTreeSortOrder_e.Precursor_Mr;
                }
            }
        }

        /// <summary>
        /// Subscribes to its own PropertyChanged so that a SortOrder change resorts the tree. The
        /// set of remembered source tree nodes is created here, while the dictionary and queue are
        /// created on demand.
        /// </summary>
        public PurifierPeakListTree()
        {
            this.PropertyChanged += purifierPeakListTree_PropertyChanged;
            sourceTreeProjectManagerNodes_ = new System.Collections.Generic.HashSet<SourceTreeProjectManagerNode>();
        }

        /// <summary>
        /// Finds the next node after startNode that matches searchString and returns true when one
        /// is found. This override is used only when the active document has a loaded search or de
        /// novo solutions; otherwise the base search runs. Any exception is logged and the result
        /// is false.
        /// </summary>
        public override bool? SearchTree(string searchString, out IPurifierTreeNode matchingNode, IPurifierTreeNode startNode = null, bool expand = false)
        {
            matchingNode = null;
            
            try
            {
                // The long-wait helper keeps the busy indicator up for the whole search, including
                // the base-class fallback.
                using (WFHLongWaitHelper longWaitCursorHelper = new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                {                   
                    // Because && binds tighter than ||, this condition reads as "a loaded search"
                    // or "de novo solutions exist"; with de novo solutions alone, LoadedSearch may
                    // be null.
                    if (ActiveProjectDocument.LoadedSearch != null && ActiveProjectDocument.LoadedSearch.Loaded || ActiveProjectDocument.HasDenovoSolutions)
                    {
                        // PMF is read only from a loaded search. For de novo-only documents it
                        // stays false, but queryMatches is not filled either, since that step also
                        // needs a loaded search.
                        bool pmf = ActiveProjectDocument.LoadedSearch != null && ActiveProjectDocument.LoadedSearch.Loaded ? ActiveProjectDocument.LoadedSearch.IsPMF : false;
                        bool hasDenovoSolutions = ActiveProjectDocument.HasDenovoSolutions;
                        IProjectDocumentNode projectDocumentNode = PurifierGUISettings.PurifierApplication.ExplorerTreesManager.GetProjectDocumentNode(TreeType, ActiveProjectDocument);  
                        
                        using (var task = new WaitAndTaskTimer(resources.Purifier.IDH_SEARCHING.ToResourceMessage(new[]{ TreeType.ToString() }), ms_loggingmonitor.getDefaultMonitor(), ErrorCodes_e.TREE_SEARCH))
                        {
                            using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, resources.Trees.TASK_SEARCH_TREE))
                            {
                                // Progress starts indeterminate and becomes a percentage once the
                                // node list is built.
                                progress.UpdateProgressIndeterminate(string.Empty);
                                
                                //  attempt to find modification, first the isotope targeted type and then the error tolerant type
                                double? targetedMod = null;
                                string targetedModSearchTerm;
                                double searchStringAsMzDelta;
                                // When the string is recognised as modification text, its mass
                                // delta becomes targetedMod. That value later enables the
                                // variable, error tolerant and library modification lookups and
                                // the de novo sequence fallback.
                                if (ActiveProjectManager.LoadedSearch != null && ActiveProjectManager.LoadedSearch.Loaded && ActiveProjectManager.IsSearchTexteModification(searchString, out targetedModSearchTerm, out searchStringAsMzDelta))
                                {
                                    targetedMod = searchStringAsMzDelta;
                                }
                                
                                // Letters only means a sequence search; letters plus brackets,
                                // hyphen and pipe means modification-shaped text. For example,
                                // "PEPTIDE" matches both patterns, "[M|P]" matches only the
                                // second, and "15.99" matches neither.
                                bool searchStringNonNumeric = Regex.IsMatch(searchString, @"^[a-zA-Z]+$");
                                bool searchStringModification = Regex.IsMatch(searchString, @"^[a-zA-Z\[\]\-\|]+$");

                                // Holds the query ids of search result nodes worth expanding. It
                                // stays null for PMF searches or when no search is loaded, and
                                // then search result nodes are compared by their own text in the
                                // final branch of the loop.
                                HashSet<int> queryMatches = null;

                                if (!pmf && ActiveProjectDocument.LoadedSearch != null && ActiveProjectDocument.LoadedSearch.Loaded)
                                {
                                    //  non-pmf - get a list of qids, depending on whether searching matches of sequence, modification text or sequence text
                                    if (searchStringNonNumeric)
                                    {
                                        // A sequence search collects every query with a matching
                                        // peptide sequence.
                                        queryMatches = new HashSet<int>(ActiveProjectDocument.LoadedSearch.PeptidesManager.FindQueriesWithSequenceMatch(searchString));
                                    }
                               
                                    // Modification queries are merged into any sequence matches.
                                    // The set is created here if the sequence step did not run, so
                                    // the AddAll calls below always have a set to add to.
                                    if (targetedMod.HasValue)
                                    {
                                        if (queryMatches == null)
                                        {
                                            queryMatches = new HashSet<int>(ActiveProjectDocument.LoadedSearch.PeptidesManager.FindQueriesWithVariableMod(searchString));
                                        }
                                        else
                                        {
                                            queryMatches.AddAll(ActiveProjectDocument.LoadedSearch.PeptidesManager.FindQueriesWithVariableMod(searchString));
                                        }

         
            
                                        // A numeric string also matches error tolerant
                                        // modifications by mass, but only when the loaded search
                                        // is error tolerant.
                                        if (searchString.IsNumeric())
                                        {
                                            
                                            if (ActiveProjectManager.LoadedSearch.IsErrorTolerant)
                                            {
                                                queryMatches.AddAll(ActiveProjectDocument.LoadedSearch.PeptidesManager.FindQueriesWithETMod(targetedMod.Value));
                                            }
                                        }
                                        // Queries with spectral library modifications are added
                                        // only when some peptide summary has a spectral library.
                                        if (ActiveProjectDocument.LoadedSearch.AnyPeptideSummarySpectralLibrary == true)
                                        {
                                            queryMatches.AddAll(ActiveProjectManager.LoadedSearch.PeptidesManager.FindQueriesWithLibraryMod(searchString));
                                        }

                                    }
                                }

                                // Flattens the whole document subtree in depth-first order, so
                                // "next match" means the next node in display order; expand is
                                // passed through to the traversal.
                                List<IPurifierTreeNode> nodes = new List<IPurifierTreeNode>(((IPurifierTreeNode)projectDocumentNode).AsDepthFirst(expand));
                                // Searching resumes just after startNode. If startNode is not in
                                // the list, IndexOf returns -1 and the search starts at index 0;
                                // with no startNode it also starts at 0.
                                int startNodeIndex = startNode != null ? nodes.IndexOf(startNode) + 1 : 0;
                                int count = nodes.Count;

                                int updateProgress = 0;
                                progress.UpdateProgress(1);

                                // Stops at the first match, after the last node, or when the user
                                // cancels.
                                for (int i = startNodeIndex; i < count && matchingNode == null; ++i)
                                {
                                    if (progress.IsCancelRequested())
                                    {
                                        break;
                                    }

                                    IPurifierTreeNode node = nodes[i];
                                    // Only collapsed search result nodes whose query id is in
                                    // queryMatches get expanded and searched inside. Expanded
                                    // result nodes, and all result nodes when queryMatches is
                                    // null, fall through to the plain text test at the end.
                                    if (node is PeakListTreeSearchResultNode && !node.Expanded && queryMatches != null)
                                    {
                                        if (queryMatches.Contains(((PeakListTreeSearchResultNode)node).Query))
                                        {
                                            // LockableValue carries the result and completion flag
                                            // from the action back to this thread, which may not
                                            // be the UI thread.
                                            LockableValue<IPurifierTreeNode> foundNode = new LockableValue<IPurifierTreeNode>(null);
                                            LockableValue<bool> finished = new LockableValue<bool>(false);
                                            // Expands the node, then looks for the first
                                            // descendant, not the node itself, whose text matches
                                            // the lowercased search string. The node is left
                                            // expanded either way.
                                            Action expandNodeAction = new Action(() =>
                                                {
                                                    try
                                                    {
                                                        //  silently expanding, since otherwise this node will swap back to being collapsed (it appears)
                                                        node.DoExpandNode(null);

                                                        //  is there searchString match?
                                                        foreach (IPurifierTreeNode subNode in node.AsDepthFirst(false))
                                                        {
                                                            // The comparison uses the lowercased search string,
                                                            // the same as the plain node test later in the loop.
                                                            if (subNode != node && subNode.Matches(searchString.ToLower()))
                                                            {
                                                                foundNode.Value = subNode;
                                                                break;
                                                            }
                                                        }

                                                        //  silently leave expanded
                                                        node.Expanded = true;
                                                    }
                                                    finally
                                                    {
                                                        // Set in finally so the waiting loop below ends even
                                                        // if expansion or matching throws.
                                                        finished.Value = true;
                                                    }
                                                }
                                            );

                                            // Tree nodes are changed only on the UI thread. From
                                            // another thread the action is queued there, and this
                                            // thread polls the flag every 200 ms until the action
                                            // has finished.
                                            if (GUIUtils.IsUIThread)
                                            {
                                                expandNodeAction();
                                            }
                                            else
                                            {
                                                PurifierGUISettings.PurifierApplication.InvokeOnUIThread(expandNodeAction);
                                                while (!finished.Value)
                                                {
                                                    Thread.Sleep(200);
                                                }
                                            }

                                            // If no descendant matched, the collapsed node itself
                                            // is not text-tested, and the loop moves on to the
                                            // next node.
                                            if (foundNode.Value != null)
                                            {
                                                matchingNode = foundNode.Value;
                                            }
                                        }
                                    }
                                    else if (node is PeakListTreeDeNovoSolutionsNode)
                                    {
                                        // De novo solutions for the node's peak list are looked up
                                        // by peak list index and precursor m/z.
                                        ms_denovo_solution match = null;
                                        ms_denovo_solutions solutions = ((PeakListTreeDeNovoSolutionsNode)node).DeNovoSearch.DeNovoResults.GetSolutionsForPeakList(((PeakListTreeDeNovoSolutionsNode)node).PeakList.Index, ((PeakListTreeDeNovoSolutionsNode)node).PeakList.PrecursorMZRatio);

                                        // Solutions are tested with their own Matches only when
                                        // the string has the modification-shaped form.
                                        if (searchStringModification)
                                        {
                                            match = solutions.Where(s => s.Matches(searchString)).FirstOrDefault();
                                        }
                                       
                                        // Fallback when a modification was recognised: builds each
                                        // solution's full sequence with variable modifications,
                                        // using the project's configuration files and the de novo
                                        // parameters, and tests for a case-sensitive substring.
                                        if (match == null && targetedMod.HasValue)
                                        {
                                            foreach (ms_denovo_solution solutionIt in solutions)
                                            {
                                                // get the combs
                                                
                                                String sSequence = solutionIt.PurifierDenovoCombs(ActiveProjectManager.MascotConfigFiles, ((PeakListTreeDeNovoSolutionsNode)node).DeNovoSearch.DeNovoResults.GetParams()).GetFullSequenceVarModsOnly(new string[0],true);
                                                // Each 'f' in the built sequence is replaced with
                                                // the bracketed oxidation text, so a search written
                                                // in that bracketed form can match it.
                                                if (sSequence.LastIndexOf('f') > -1)
                                                {
                                                    sSequence = sSequence.Replace("f", "[M (Oxidation) | P]");
                                                }
  
                                                if (sSequence.Contains(searchString))
                                                {
                                                    match = solutionIt;
                                                    break;
                                                }


                                            }

                                        } 
                                        // With a matching solution, the child node holding that
                                        // solution is located on the UI thread in the same way as
                                        // for search result nodes.
                                        if (match != null)
                                        {
                                            LockableValue<bool> finished = new LockableValue<bool>(false);
                                            LockableValue<IPurifierTreeNode> foundNode = new LockableValue<IPurifierTreeNode>(null);
                                            Action expandNodeAction = new Action(() =>
                                                {
                                                    try
                                                    {
                                                        // The traversal here is called with true, while the
                                                        // search result branch above uses false.
                                                        foreach (IPurifierTreeNode deNovoSolutionNode in node.AsDepthFirst(true))
                                                        {
                                                            if (deNovoSolutionNode is PeakListTreeDeNovoSolutionNode)
                                                            {
                                                                if (((PeakListTreeDeNovoSolutionNode)deNovoSolutionNode).DeNovoSolution == match)
                                                                {
                                                                    foundNode.Value = deNovoSolutionNode;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    finally
                                                    {
                                                        finished.Value = true;
                                                    }
                                                }
                                            );

                                            if (GUIUtils.IsUIThread)
                                            {
                                                expandNodeAction();
                                            }
                                            else
                                            {
                                                PurifierGUISettings.PurifierApplication.InvokeOnUIThread(expandNodeAction);
                                                while (!finished.Value)
                                                {
                                                    Thread.Sleep(200);
                                                }
                                            }

                                            if (foundNode.Value != null)
                                            {
                                                matchingNode = foundNode.Value;
                                            }
                                       }
                                    }
                                    else if (matchingNode == null && node.Matches(searchString.ToLower()))
                                    {
                                        // Every node type not handled above, such as peak list and
                                        // scan nodes, is matched by its own lowercased text.
                                        matchingNode = node;
                                    }

                                    if (matchingNode == null)
                                    {
                                        // Progress is the share of the full list already passed.
                                        // For example, i = 50 of 200 nodes gives 25; the progress
                                        // update is sent only when the whole percentage changes.
                                        short newProgress = (short)(((double)i / count) * 100.0);
                                        if (newProgress != updateProgress)
                                        {
                                            updateProgress = newProgress;
                                            progress.UpdateProgress(1, newProgress, newProgress);
                                        }
                                    }
                                }

                                // The dispose chain of the progress, timer and wait helpers still
                                // runs after this return.
                                return matchingNode != null;
                            }
                        }
                    }
                    else
                    {
                        // Without a loaded search or de novo solutions, nothing in this subclass
                        // applies and the generic text search is used.
                        return base.SearchTree(searchString, out matchingNode, startNode, expand);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the method falls through to return false.
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
            
            return false;
        }

        /// <summary>
        /// Removes all references to a closing document. Keys are copied to a list first, because
        /// removing from a dictionary while enumerating its Keys throws. Remembered source tree
        /// nodes whose document is this one, or null, are dropped too.
        /// </summary>
        internal void ClearProjectDocumentReferences(GUIProjectDocument document)
        {
            foreach (var projectIt in new List<IProject>(ProjectPeaklistNodes.Keys.Where(key => key.ProjectManager == document.ProjectManager)))
            {
                ProjectPeaklistNodes.Remove(projectIt);
            }
            sourceTreeProjectManagerNodes_.RemoveWhere(n => (n.ProjectDocument == document || n.ProjectDocument == null));
        }

        /// <summary>
        /// Removes queued search result nodes on the UI thread in one pass. The project document
        /// node is taken from the first dequeued node only; it is collapsed during the removals and
        /// expanded again afterwards if it was open.
        /// </summary>
        internal void ProcessSearchNodesToRemoveQueue()
        {
            if (nodesToRemove_ != null)
            {
                if (nodesToRemove_.Count > 0)
                {
                    Application.InvokeOnUIThread(
                        () =>
                        {
                            // Layout is suspended for the whole batch and recalculated once at the
                            // end.
                            SuspendLayout();
                            using (new WFHLongWaitHelper(Application))
                            {
                                using (new WaitCursor())
                                {
                                    bool first = true;
                                    bool wasExpanded = false;
                                    IProjectDocumentNode projectDocumentNode = null;
                                    // The loop drains the queue through the property, so nodes
                                    // queued before this action runs are also removed.
                                    while (SearchNodesToRemove.Count > 0)
                                    {
                                        PeakListTreeSearchResultNode node = SearchNodesToRemove.Dequeue();
                                        if (first)
                                        {
                                            projectDocumentNode = node.GetProjectDocumentNode();
                                            first = false;
                                            // Collapsing before the removals and expanding
                                            // afterwards, both silently, keeps the visible branch
                                            // in step with the shorter child lists.
                                            if (projectDocumentNode != null && ((IPurifierTreeNode)projectDocumentNode).Expanded)
                                            {
                                                ((IPurifierTreeNode)projectDocumentNode).SilentlyCollapse();
                                                wasExpanded = true;
                                            }
                                        }
                                        IPurifierTreeNode parentNode = node.ParentNode;
                                        // Each node is removed through its own parent, so nodes
                                        // from different peak lists can be in the same batch.
                                        node.ParentNode.RemoveChildNode(node);
                                    }

                                    if (projectDocumentNode != null && wasExpanded)
                                    {
                                        ((IPurifierTreeNode)projectDocumentNode).SilentlyExpand();
                                    };
                                }
                            }
                            ResumeLayout();
                            RecalcLayout();
                        });
                }
            }
        }

        /// <summary>
        /// Reacts only to changes raised by this tree. A SortOrder change schedules the resort on
        /// the dispatcher at Render priority, so it runs after the setter returns rather than
        /// inside it.
        /// </summary>
        private void purifierPeakListTree_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == this)
            {
                switch (e.PropertyName)
                {
                    case "SortOrder":
                        Application.GetDispatcher().BeginInvoke((Action)(() =>
                        {
                            this.SuspendLayout();
                            // Sort is async void. When it awaits its background ordering, control
                            // comes back here early, and the ResumeLayout and Refresh below run
                            // before the new order is applied.
                            Sort(SortOrder.ToIComparer());
                            this.ResumeLayout();
                            this.Refresh();                            
                        }), DispatcherPriority.Render);                        
                        break;
                }
            }
        }

        /// <summary>
        /// Refreshes a document's project manager node. For independent multifile managers, nodes
        /// of the base project (index 0) are removed and a node is added for each project not
        /// already present. Otherwise the node is collapsed, emptied and expanded so its children
        /// are rebuilt.
        /// </summary>
        public override void UpdateProjectDocumentNodes(GUIProjectDocument document)
        {
            PeakListTreeProjectManagerNode projectManagerNode = document.PeakListTreeProjectManagerNode;
            if (projectManagerNode != null)
            {
                if (document.ProjectManager.IsIndependentMultifile)
                {
                    SuspendLayout();

                    try
                    {
                        // find project nodes
                        List<IPurifierTreeNode> projectNodes = new List<IPurifierTreeNode>();
                        HashSet<IProject> uniqueProjects = new HashSet<IProject>();

                        // Projects at index 0 are never recorded as present, so if
                        // ProjectManager.Projects lists that project, it gets a fresh node in
                        // place of the removed one.
                        foreach (IPurifierTreeNode node in projectManagerNode.GetNodes())
                        {
                            PeakListTreeProjectNode projectNode = node as PeakListTreeProjectNode;
                            if (projectNode != null)
                            {
                                // if base project node
                                if (document.ProjectManager.GetProjectIndex(projectNode.Project) == 0)
                                {
                                    projectNodes.Add(projectNode);
                                }
                                else
                                {
                                    uniqueProjects.Add(projectNode.Project);
                                }
                            }
                        }

                        // remove base project node
                        foreach(IPurifierTreeNode node in projectNodes)
                        {
                            projectManagerNode.RemoveChildNode(node);
                        };

                        // add any new projects
                        foreach (IProject project in document.ProjectManager.Projects)
                        {
                            if (!uniqueProjects.Contains(project))
                            {
                                projectManagerNode.AddChildNode(new PeakListTreeProjectNode(project));
                            }
                        }
                    }
                    finally
                    {
                        // Layout is resumed in finally, so a failure while rebuilding nodes does
                        // not leave the tree suspended.
                        ResumeLayout();
                        RecalcLayout();
                    }
                }
                else
                {
                    // Collapsing first and clearing with false before expanding again forces the
                    // expand to rebuild the children from the current data.
                    projectManagerNode.DoCollapseNode(new TreeNodeExpansionEventArgs(projectManagerNode, false));
                    projectManagerNode.ClearChildNodes(false);
                    projectManagerNode.DoExpandNode(new TreeNodeExpansionEventArgs(projectManagerNode, true));
                }   
            }

        }

        /// <summary>
        /// Selects and returns the tree node for a peptide, or null when none is found. It first
        /// checks already selected nodes and the focused node, then expands the project manager
        /// node of the peptide's search, finds the search node, and then finds the peptide node
        /// inside it.
        /// </summary>
        public IPurifierTreeNode SelectPeptide(IPurifierPeptide peptide)
        {
            try
            {
                // SuspendLayout is paired with ResumeLayout in finally, which also covers the
                // early returns further down.
                SuspendLayout();

                using (new TaskTimer("SelectPeptide", ErrorCodes_e.PEPTIDE_SELECT))
                {
                    using (new WFHLongWaitHelper(Application))
                    {
                        using (new WaitCursor())
                        {
                            if (peptide != null)
                            {
                               
                                if (SelectedNodes.Count > 0)
                                {
                                    foreach (IPurifierTreeNode node in SelectedNodes)
                                    {
                                        // A selected node that already yields this peptide is only
                                        // scrolled into view, with no change to the selection.
                                        if (node is IPeptideSource && ((IPeptideSource)node).ToPeptide() == peptide)
                                        {
                                            EnsureVisible(node);
                                            return node;
                                        }
                                    }
                                }
                                if (FocusedTreeNode != null && FocusedTreeNode is IPeptideSource && ((IPeptideSource)FocusedTreeNode).ToPeptide() == peptide)
                                {
                                    return FocusedTreeNode;
                                }
                                Search search = null;
                                // Only the peptide type checked here carries a search; for any
                                // other peptide, search stays null and the method returns null.
                                if (peptide is PurifierPeptideMascot)
                                {
                                    search = ((PurifierPeptideMascot)peptide).SearchResult;
                                }

                                if (search != null)
                                {
                                    IPurifierTreeNode matchingNode = null;

                                    if (this.NodesCount > 0)
                                    {
                                        // is current view project?
                                        foreach (IPurifierTreeNode node in GetNodes())
                                        {
                                            // The root node whose project manager owns the
                                            // peptide's search is expanded inside BeginUpdate and
                                            // CallEndUpdate so the tree redraws once.
                                            if (node is PeakListTreeProjectManagerNode && ((PeakListTreeProjectManagerNode)node).ProjectManager == search.ProjectManager)
                                            {
                                                BeginUpdate();
                                                using (TaskTimer timer = new TaskTimer("Silently expanding peak list tree project manager node", ErrorCodes_e.PEPTIDE_SELECT))
                                                {
                                                    node.SilentlyExpand();
                                                }
                                                this.CallEndUpdate();
                                                matchingNode = node as PeakListTreeProjectManagerNode;
                                                break;
                                            }
                                        }

                                        // For independent multifile managers, peak lists sit under
                                        // project nodes, so the search continues from the first
                                        // project node whose source is loaded.
                                        if (matchingNode != null && ((PeakListTreeProjectManagerNode)matchingNode).ProjectManager.IsIndependentMultifile)
                                        {
                                            // is independent multifile project?
                                            PeakListTreeProjectNode projectNode = matchingNode.GetNodes()
                                                                             .Where(n => n is PeakListTreeProjectNode)
                                                                             .Where(n => ((PeakListTreeProjectNode)n).Source.IsLoaded)
                                                                             .Select(n => n as PeakListTreeProjectNode)
                                                                             .FirstOrDefault();
                                            // The project node is expanded only if it has no
                                            // children yet; otherwise matchingNode stays the
                                            // project manager node and the search starts from
                                            // there.
                                            if (projectNode != null && projectNode.NodesCount == 0)
                                            {
                                                BeginUpdate();
                                                using (TaskTimer timer = new TaskTimer("Silently expanding project node", ErrorCodes_e.PEPTIDE_SELECT))
                                                {
                                                    projectNode.SilentlyExpand();
                                                }
                                                matchingNode = projectNode;
                                                this.CallEndUpdate();
                                            }
                                        }

                                        if (matchingNode != null)
                                        {
                                            // The handler gives two predicates: IsParentNode finds
                                            // the search node that owns the peptide, and
                                            // IsTargetNode finds the peptide node inside it once
                                            // expanded.
                                            PeptideSearchHandler searchHandler = new PeptideSearchHandler();
                                            searchHandler.Peptide = peptide;

                                            // ensure on peptide's search node
                                            IPurifierTreeNode peptideNode = null;
                                            using (TaskTimer timer = new TaskTimer("Finding peptide node", ErrorCodes_e.PEPTIDE_SELECT))
                                            {
                                                var searchNode = matchingNode.FindMatchingNode(searchHandler.IsParentNode);
                                                if (searchNode != null)
                                                {
                                                    searchNode.SilentlyExpand();
                                                    peptideNode = searchNode.FindMatchingNode(searchHandler.IsTargetNode);
                                                }
                                            }
                                            if (peptideNode != null)
                                            {
                                                SelectedNodes.Clear();

                                                // silently ensure search node's parent nodes are expanded
                                                IPurifierTreeNode parentNode = peptideNode;
                                                // Every collapsed ancestor is expanded silently so
                                                // the selected node is reachable in the displayed
                                                // tree.
                                                while ((parentNode = parentNode.ParentNode) != null)
                                                {
                                                    if (!parentNode.Expanded)
                                                    {
                                                        parentNode.SilentlyExpand();
                                                    }
                                                }

                                                SelectedNodes.Add(peptideNode);

                                                // SuppressOnAfterSelect is called before focus
                                                // moves, and focus moves only when it is not already
                                                // on this node.
                                                if (FocusedTreeNode == null || !FocusedTreeNode.Equals(peptideNode))
                                                {
                                                    SuppressOnAfterSelect(peptideNode);
                                                    FocusedTreeNode = peptideNode;
                                                }

                                                return peptideNode;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return null;
            }
            finally
            {
                ResumeLayout();
                RecalcLayout();
            }
        }
    

        /// <summary>
        /// Selects the tree node for a summed scan unless the current focus already relates to it.
        /// Summed scans are compared both by reference and by GetSummedScanSourceTreeId. After the
        /// focus checks, all loaded nodes are searched, and finally the proteins tree's focused
        /// empty query node is used to find the peak list.
        /// </summary>
        public void SelectSummedScan(SummedScan summed)
        {
            if (summed != null)
            {
                // Nothing to do if the focused node is already this summed scan.
                if (FocusedTreeNode != null && FocusedTreeNode is PeakListTreeSummedScanNode && ((PeakListTreeSummedScanNode)FocusedTreeNode).SummedScan == summed)
                {
                    return;
                }

                // not focused so selection is from peptide
                if (FocusedTreeNode != null)
                {
                    // Walks up from the focused node to its nearest summed scan ancestor. If that
                    // ancestor has the same source tree id, the focus is inside this summed scan
                    // and is kept.
                    IPurifierTreeNode node = FocusedTreeNode;
                    PeakListTreeSummedScanNode summedNode = null;
                    // special case a new peptide on a summed scan to prevent selection confusion
                    while ((node = node.ParentNode) != null)
                    {
                        if (node is PeakListTreeSummedScanNode)
                        {
                            summedNode = node as PeakListTreeSummedScanNode;
                            break;
                        }
                    }

                    // A failure while reading the ids is logged, and the selection is left
                    // unchanged.
                    try
                    {
                        if (summedNode != null && summedNode.SummedScan.GetSummedScanSourceTreeId() == summed.GetSummedScanSourceTreeId())
                        {
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
                        return;
                    }

                    IPurifierTreeNode scanNode;

                    // A focused root node has no parent, so the sibling check is skipped for it.
                    if (FocusedTreeNode.ParentNode != null)
                    {
                        // A sibling summed scan node with the same id also counts as already
                        // shown.
                        foreach (IPurifierTreeNode node1 in FocusedTreeNode.ParentNode.GetNodes())
                        {
                            if (node1 is PeakListTreeSummedScanNode && ((PeakListTreeSummedScanNode)node1).SummedScan.GetSummedScanSourceTreeId() == summed.GetSummedScanSourceTreeId())
                            {
                                return;
                            }
                        }
                    }

                    // Every peak list ancestor of the focused node is checked. A child summed scan
                    // with the same id or the same instance keeps the focus, and each comparison
                    // is logged.
                    scanNode = FocusedTreeNode;
                    while ((scanNode = scanNode.ParentNode) != null)
                    {
                        if (scanNode is PeakListTreePeakListNode)
                        {
                            foreach (Node childNode in scanNode.GetNodes())
                            {
                                if (childNode is PeakListTreeSummedScanNode)
                                {
                                    Application.LogMessage( ((PeakListTreeSummedScanNode)childNode).SummedScan.GetSummedScanSourceTreeId() + " : " + summed.GetSummedScanSourceTreeId());
                                }
                                if (childNode is PeakListTreeSummedScanNode && (((PeakListTreeSummedScanNode)childNode).SummedScan.GetSummedScanSourceTreeId() == summed.GetSummedScanSourceTreeId() || ((PeakListTreeSummedScanNode)childNode).SummedScan == summed))
                                {
                                    Application.LogMessage("Found SummedScan");
                                    return;
                                }
                            }
                        }
                    }
                    // Reached only when no nearby match was found; the search then continues over
                    // the whole project manager subtree.
                    Application.LogMessage("Failed to find SummedScan");
                }

                PeakListTreeProjectManagerNode projectManagerNode = ActiveProjectDocument.PeakListTreeProjectManagerNode;
                if (projectManagerNode != null)
                {
                    // find tree's summed node
                    List<IPurifierTreeNode> nodes = new List<IPurifierTreeNode>();
                    // Only loaded descendants are collected, so summed scan nodes under branches
                    // that were never loaded are not found here.
                    projectManagerNode.GetAllLoadedDescendentNodes(ref nodes);
                    
                    // The first summed scan node in collection order whose summed scan is the same
                    // instance or has the same source tree id.
                    PeakListTreeSummedScanNode summedNode = nodes.Where(n => n is PeakListTreeSummedScanNode)
                                                                  .Where(n => ((PeakListTreeSummedScanNode)n).SummedScan == summed || ((PeakListTreeSummedScanNode)n).SummedScan.GetSummedScanSourceTreeId() == summed.GetSummedScanSourceTreeId())
                                                                  .Select(n => n as PeakListTreeSummedScanNode)
                                                                  .FirstOrDefault();

                    if (summedNode != null)
                    {
                        // check whether scan in export parent node (so prexisting view) was actually a summed scan 
                        if (FocusedTreeNode != null)
                        {
                            // If the focus is anywhere under the found node's parent, that
                            // existing view is kept.
                            List<IPurifierTreeNode> parentNodes = new List<IPurifierTreeNode>();
                            summedNode.ParentNode.GetAllLoadedDescendentNodes(ref parentNodes);
                            if (parentNodes.Contains(FocusedTreeNode))
                            {
                                return;
                            }
                        }

                        EnsureVisible(summedNode);
                        SelectNode(summedNode);
                        return;
                    }
                    else
                    {
                        // may have been the MetaQuant peaklist coming in which has no tree nodes as it is not an export format
                        if (Application.ExplorerTreesManager.ProteinsTree.FocusedTreeNode != null &&
                            Application.ExplorerTreesManager.ProteinsTree.FocusedTreeNode is ProteinsTreeEmptyQueryNode &&
                            ((ProteinsTreeEmptyQueryNode)Application.ExplorerTreesManager.ProteinsTree.FocusedTreeNode).SummedScan.GetSummedScanSourceTreeId() == summed.GetSummedScanSourceTreeId())
                        {
                            // get pkl
                            PeakList pkl = ((ProteinsTreeEmptyQueryNode)Application.ExplorerTreesManager.ProteinsTree.FocusedTreeNode).PeakList;

                            // The peak list is matched by its MdroPeakList against every loaded
                            // peak list node.
                            PeakListTreePeakListNode peakListNode = nodes.Where(n => n is PeakListTreePeakListNode)
                                                                  .Where(n => ((PeakListTreePeakListNode)n).PeakList.MdroPeakList == pkl.MdroPeakList)
                                                                  .Select(n => n as PeakListTreePeakListNode)
                                                                  .FirstOrDefault();

                            if (peakListNode != null)
                            {
                                // first, check whether it still has the sel
                                List<IPurifierTreeNode> peakListNodes = new List<IPurifierTreeNode>();
                                peakListNode.GetAllLoadedDescendentNodes(ref peakListNodes);
                                // The focus is kept if it is already inside this peak list node.
                                if (FocusedTreeNode != null && peakListNodes.Contains(FocusedTreeNode))
                                {
                                    return;
                                }

                                // Selects the first summed scan node found under that peak list,
                                // if any.
                                PeakListTreeSummedScanNode peakListSumNode = peakListNodes.Where(n => n is PeakListTreeSummedScanNode)
                                                                                          .Select(n => n as PeakListTreeSummedScanNode)
                                                                                          .FirstOrDefault();

                                if (peakListSumNode != null)
                                {
                                    SelectNode(peakListSumNode);
                                }
                            }
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Selects the scan node for a scan of the active project manager. A scan from another
        /// project manager throws NotImplementedException. A project without peak lists, or a scan
        /// already selected or focused (same source and MdroScan), leaves the tree unchanged.
        /// </summary>
        public void SelectScan(Scan scan)
        {
            if (scan != null)
            {
                if (scan.Source.Project.ProjectManager != ActiveProjectManager)
                {
                    throw new NotImplementedException("Switching projects");
                }
                else if (!scan.Source.Project.HasPeaklists)
                {
                    return;
                }
                else
                {
                    if (SelectedNodes.Count > 0)
                    {
                        foreach (IPurifierTreeNode node in SelectedNodes)
                        {

                            if (node is PeakListTreeScanNode && ((PeakListTreeScanNode)node).Scan.Source == scan.Source && ((PeakListTreeScanNode)node).Scan.MdroScan == scan.MdroScan)
                            {
                                return;
                            }
                        }
                    }
                    if (FocusedTreeNode != null && FocusedTreeNode is PeakListTreeScanNode && ((PeakListTreeScanNode)FocusedTreeNode).Scan.Source == scan.Source && ((PeakListTreeScanNode)FocusedTreeNode).Scan.MdroScan == scan.MdroScan)
                    {
                        return;
                    }

                    HashSet<IPurifierTreeNode> proteinNodes = new HashSet<IPurifierTreeNode>();

                    IPurifierTreeNode matchNode = null;
                    // The lookup id is matched by FindNodeByPurifierId, which is limited to scan
                    // nodes.
                    string scanId = scan.GetScanLookupId();

                    PeakListTreeProjectManagerNode projectManagerNode = ActiveProjectDocument.PeakListTreeProjectManagerNode;
                    if (projectManagerNode != null)
                    {
                        // A collapsed project manager node is expanded for single-file and
                        // independent multifile documents, but for other multifile documents only
                        // when it already has child nodes.
                        if (!projectManagerNode.Expanded)
                        {
                            if (!ActiveProjectDocument.IsMultifile)
                            {
                                projectManagerNode.SilentlyExpand();
                            }
                            else if (ActiveProjectDocument.ProjectManager.IsIndependentMultifile)
                            {
                                projectManagerNode.SilentlyExpand();
                            }
                            else if (projectManagerNode.NodesCount != 0)
                            {
                                projectManagerNode.SilentlyExpand();
                            }
                        }
                        matchNode = FindNodeByPurifierId(projectManagerNode, scanId, typeof(PeakListTreeScanNode));
                    }

                    if (matchNode != null)
                    {
                        SelectedNodes.Clear();
                        SelectedNodes.Add(matchNode);
                        IPurifierTreeNode parentNode = matchNode;
                        // Unlike SelectPeptide, ancestors are expanded with Expand rather than
                        // SilentlyExpand.
                        while ((parentNode = parentNode.ParentNode) != null )
                        {
                            if (!parentNode.Expanded)
                            {
                                parentNode.Expand();
                            }
                        }

                        EnsureVisible(matchNode);


                        if (FocusedTreeNode == null || !FocusedTreeNode.Equals(matchNode))
                        {
                            FocusedTreeNode = matchNode;
                        }
                        this.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Reorders the peak list nodes under each peak list parent: project manager nodes of
        /// ordinary managers, and project nodes of independent multifile managers. The node list is
        /// gathered depth-first without expanding. A PeakListNodeSorter rebuilds the child list in
        /// the new order; any other comparer uses the node's own Sort.
        /// </summary>
        public override async void Sort(IComparer<IPurifierTreeNode> comparator)
        {
            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
                using (new WaitCursor())
                {
                    List<IPurifierTreeNode> nodes = new List<IPurifierTreeNode>();
                    foreach (IPurifierTreeNode rootNode in GetNodes())
                    {
                        nodes.AddRange(rootNode.AsDepthFirst(false));
                    }

                    foreach (IPurifierTreeNode node in nodes)
                    {
                        // peak lists sit under the project manager node, or under each project node for independent multifile projects
                        if ((node is PeakListTreeProjectManagerNode && !((PeakListTreeProjectManagerNode)node).ProjectManager.IsIndependentMultifile) ||
                            (node is PeakListTreeProjectNode && ((PeakListTreeProjectNode)node).ProjectManager.IsIndependentMultifile))
                        {
                            // PeakListNodeSorter returns an ordered sequence rather than comparing
                            // pairs, so its result replaces the children wholesale.
                            if (comparator is PeakListNodeSorter)
                            {
                                List<PeakListTreePeakListNode> sorted = null;
                                bool wasExpanded = node.Expanded;
                                Action sortAction = new Action(() =>
                                {
                                    // The children are cast to peak list nodes and ordered into a
                                    // new list, which is filled in before the clearing step below.
                                    sorted = new List<PeakListTreePeakListNode>(((PeakListNodeSorter)comparator).Order(node.GetNodes().Select(n => n as PeakListTreePeakListNode)));
                                });

                                // When IsMDRONTA is true, the ordering runs on a thread-pool task
                                // while the application is disabled, and it is enabled again in
                                // finally. The await returns control to the caller until the task
                                // completes.
                                if (PurifierApiEnvironment.IsMDRONTA == true)
                                {
                                    PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
                                    try
                                    {
                                        await Task.Factory.StartNew(sortAction);
                                    }
                                    finally
                                    {
                                        PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
                                    }
                                }
                                else
                                {
                                    sortAction();
                                }

                                // The same node objects are cleared and then added back in sorted
                                // order, and the node's earlier expanded state is restored
                                // afterwards.
                                node.ClearChildNodes(true);
                                SuspendLayout();
                                foreach (PeakListTreePeakListNode sortedNode in sorted)
                                {
                                    node.AddChildNode(sortedNode);
                                }
                                node.Expanded = wasExpanded;
                            }
                            else
                            {
                                // SuspendLayout is called only in the sorter branch above, but
                                // ResumeLayout and RecalcLayout below run for both branches.
                                node.Sort(comparator);
                            }
                            ResumeLayout();
                            RecalcLayout();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the peak list project manager node for manager after its peak lists change.
        /// projectIndex selects the project whose HasPeaklists decides whether an expanded node
        /// stays expanded; it defaults to 1.
        /// </summary>
        internal void UpdateProjectPeakLists(IProjectManager manager, int projectIndex = 1)
        {
            bool pmHasPeaklistNodes = false;
            PeakListTreeProjectManagerNode pmNode = null;
            // With an Application, the node comes from the explorer trees manager; otherwise the
            // root nodes are scanned for a project manager node of the same manager.
            if (Application != null)
            {
                IProjectDocumentNode node = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, manager);
                if (node != null && node is PeakListTreeProjectManagerNode)
                {
                    pmNode = node as PeakListTreeProjectManagerNode;
                    pmHasPeaklistNodes = true;
                }
            }
            else if (this.NodesCount > 0)
            {
                foreach (IPurifierTreeNode node in GetNodes())
                {
                    if (node is PeakListTreeProjectManagerNode)
                    {
                        if (((PeakListTreeProjectManagerNode)node).ProjectManager == manager)
                        {
                            pmHasPeaklistNodes = true;
                            pmNode = node as PeakListTreeProjectManagerNode;
                        }
                    }
                }
            }

            // No node in the tree yet: one is built from a remembered source tree node. It is not
            // yet in the tree, so AddNode is called further down.
            if (!pmHasPeaklistNodes)
            {
                // Maybe we haven't created the nodes yet for this new result/search ans need to do that
                foreach (SourceTreeProjectManagerNode sourceTreePMItr in sourceTreeProjectManagerNodes_)
                {
                    if (sourceTreePMItr.ProjectManager == manager)
                    {
                        pmNode = new PeakListTreeProjectManagerNode(sourceTreePMItr);
                        break;
                    }
                }
            }
            
            if (pmNode != null)
            {
                if (manager.IsIndependentMultifile)
                {
                    this.SuspendLayout();
                    // The node is kept open only if it was expanded and the project at
                    // projectIndex now has peak lists. For example, an expanded node whose project
                    // 1 has none becomes false.
                    bool projectWasExpanded = pmNode.Expanded && manager.GetProject(projectIndex).HasPeaklists;

                    // clear out any children that were added to the project manager node
                    if (pmNode.NodesCount > 0)
                    {
                        // Old children are cleared first so a reload never mixes old and new
                        // nodes.
                        pmNode.ClearChildNodes(true);
                    }

                    // if the project was the last selected item (and now has peaklists)   
                    if (projectWasExpanded)
                    {
                        // silently expand
                        if (pmHasPeaklistNodes)
                        {
                            // Re-expansion adds a project node for every project and marks the
                            // node expanded. This happens only for a node that already existed in
                            // the tree.
                            foreach (IProject project in manager.Projects)
                            {
                                pmNode.AddChildNode(new PeakListTreeProjectNode(project));

                            }
                            //  make sure we leave it expanded!
                            pmNode.Expanded = true;
                            pmNode.HasChildren = true;
                        }
                    }
                    else
                    {
                        // Otherwise the expand marker follows whether the manager as a whole has
                        // peak lists.
                        pmNode.HasChildren = manager.HasPeakLists;
                    }

                    // A new node is added after its children and flags are set.
                    if (!pmHasPeaklistNodes)
                    {
                        // if the node was created afresh (by scratch above), then add it
                        AddNode(pmNode);
                    }
                    this.ResumeLayout();
                    this.RecalcLayout();
                    // Resume, recalc and Update together repaint the rebuilt node straight away.
                    this.Update();
                }
                else
                {
                    // handles in the case whereby the node is being reloaded because a tagging has been run
                    // we must clear out the child nodes explcitly since these may have already been created and must be removed to ensure we prevent "duplicates" in that the new project manager may have a greater number of nodes
                    // than the old one - in which case we could be left with a subset of the nodes being old and the rest being new - rather than entirely new
                    this.SuspendLayout();
                    // For ordinary managers, the expanded state is read before clearing, in the
                    // same way as in the multifile branch.
                    bool projectWasExpanded = pmNode.Expanded && manager.GetProject(projectIndex).HasPeaklists;

                    // clear out any children that were added to the project manager node
                    if (pmNode.NodesCount > 0)
                    {
                        pmNode.ClearChildNodes(true);
                    }

                    // if the project was the last selected item (and now has peaklists)
                    if (projectWasExpanded)
                    {
                        // silently expand
                        pmNode.SilentlyExpand();
                    }
                    else
                    {
                        // The expand marker follows the chosen project only; a node left with no
                        // children is also marked collapsed.
                        pmNode.HasChildren = manager.GetProject(projectIndex).HasPeaklists;
                        if (!pmNode.HasChildren)
                        {
                            pmNode.Expanded = false;
                        }
                    }
                    if (!pmHasPeaklistNodes)
                    {
                        // if the node was created afresh (by scratch above), then add it
                        AddNode(pmNode);
                    }
                    this.ResumeLayout();
                    this.RecalcLayout();
                    this.Update();
                }
            }
        }

        /// <summary>
        /// Dispatches change notifications from the source tree, the scan viewer and the explorer
        /// trees manager. An active project manager change adds a mirrored node; selection changes
        /// are passed to SelectScan, SelectPeptide or SelectSummedScan.
        /// </summary>
        public void Purifier_PropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "ActiveProjectManager":
                    if (sender is PurifierSourceTree)
                    {
                        // TreeUIElement is reassigned on every project manager change from a
                        // source tree, before the unchanged check below.
                        this.TreeUIElement = this.AirspaceDecorator;
                        PurifierSourceTree tree = sender as PurifierSourceTree;
                        // Nothing more happens when both trees already have the same project
                        // manager, or both have none.
                        if ((this.ActiveProjectManager != null && tree.ActiveProjectManager != null && this.ActiveProjectManager.Equals(tree.ActiveProjectManager) ||
                            (this.ActiveProjectManager == null && tree.ActiveProjectManager == null)))
                        {
                            break;
                        }
                        // The active document is copied from the source tree; a closing or closed
                        // document is then ignored.
                        activeProjectDocument_ = tree.ActiveProjectDocument;
                        if (activeProjectDocument_ != null && !activeProjectDocument_.IsClosed && !activeProjectDocument_.IsClosing)
                        {
                            bool foundExistingProjectManagerInTree = false;
                            // See if this project already exists in the tree
                            if (this.NodesCount > 0)
                            {
                                if (Application != null)
                                {
                                    foundExistingProjectManagerInTree = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, tree.ActiveProjectDocument) != null;
                                }
                                else
                                {
                                    foundExistingProjectManagerInTree =
                                        this.GetNodes().Cast<object>()
                                            .Where(node => node is PeakListTreeProjectManagerNode)
                                            .Where(node => ((PeakListTreeProjectManagerNode)node).ProjectManager == tree.ActiveProjectManager)
                                            .FirstOrDefault() != null;
                                }
                            }
                            // With no mirrored node yet, the source tree's node for the active
                            // manager is found. A peak list node is added if the manager has peak
                            // lists; otherwise the source node is remembered for
                            // UpdateProjectPeakLists.
                            if (!foundExistingProjectManagerInTree)
                            {
                                // Not found so find the correct SourceTree PM node and add a new PL node for us to mirror the contents of
                                foreach (IPurifierTreeNode node in tree.GetNodes())
                                {
                                    if (node is SourceTreeProjectManagerNode && tree.ActiveProjectManager == ((SourceTreeProjectManagerNode)node).ProjectManager)
                                    {
                                        if (tree.ActiveProjectManager.HasPeakLists)
                                        {
                                            this.AddNode(new PeakListTreeProjectManagerNode((SourceTreeProjectManagerNode)node));
                                            foundExistingProjectManagerInTree = true;
                                            break;
                                        }
                                        else
                                        {
                                            // Record the SourceTree PM node to use if the peaklist node is required later
                                            sourceTreeProjectManagerNodes_.Add(node as SourceTreeProjectManagerNode);
                                        }
                                    }
                                }
                            }
                            RecalcLayout();
                        }
                    }
                    break;
                // The current scan in the scan viewer is mirrored in this tree.
                case "CurrentSpectrum":
                    if (sender is ScanViewerPane && (sender as ScanViewerPane).CurrentScan != null)
                    {
                        SelectScan(((ScanViewerPane)sender).CurrentScan);
                    }
                    break;
                // Scan, peptide and summed scan selections from the explorer trees manager are
                // mirrored only when the value is not null.
                case "SelectedScan":
                    if (sender is PurifierExplorerTreesManager && (sender as PurifierExplorerTreesManager).SelectedScan != null)
                    {
                        SelectScan(((PurifierExplorerTreesManager)sender).SelectedScan);
                    }
                    break;
                case "SelectedPeptide":
                    if (sender is PurifierExplorerTreesManager && (sender as PurifierExplorerTreesManager).SelectedPeptide != null)
                    {
                        SelectPeptide(((PurifierExplorerTreesManager)sender).SelectedPeptide);
                    }
                    break;
                case "SelectedSummedScan":
                    if (sender is PurifierExplorerTreesManager && (sender as PurifierExplorerTreesManager).SelectedSummedScan != null)
                    {
                        SelectSummedScan(((PurifierExplorerTreesManager)sender).SelectedSummedScan);
                    }
                    break;
            }
        }

        /// <summary>
        /// When a search unloads or is deleted, its result node under each peak list node is queued
        /// and then removed in one batch. For independent multifile managers, peak list nodes are
        /// searched one level deeper, under each project node.
        /// </summary>
        internal void Search_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Loaded":
                    {
                        Search search = sender as Search;
                        GUIProjectDocument document = Application.GetProjectDocument(search.ProjectManager);
                        PeakListTreeProjectManagerNode projectManagerNode = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, document) as PeakListTreeProjectManagerNode;
                        
                        // Searches that are still loaded and not deleted are left alone, and this
                        // handler stays subscribed to them.
                        if (!search.Loaded || search.IsDelete)
                        {
                            // Unsubscribes first, so later notifications from the dropped search
                            // do not queue the same nodes again.
                            search.PropertyChanged -= Search_PropertyChanged;
                            // The project manager node is used only for a document that is still
                            // open; a closing or closed document has no nodes removed.
                            if (document != null && !document.IsClosing && !document.IsClosed)
                            {
                                IEnumerable<IPurifierTreeNode> projectNodes = projectManagerNode.GetNodes();
                                SearchResultSearchHandler searchHandler = new SearchResultSearchHandler() { Search = search };

                                if (document.ProjectManager.IsIndependentMultifile)
                                {
                                    foreach (IPurifierTreeNode childNode in projectNodes)
                                    {
                                        if (childNode is PeakListTreeProjectNode)
                                        {
                                            foreach (IPurifierTreeNode peakListNode in childNode.GetNodes())
                                            {
                                                if (peakListNode is PeakListTreePeakListNode)
                                                {
                                                    // FindMatchingNode returns one node, so at most one
                                                    // result node per peak list node is queued for this
                                                    // search.
                                                    IPurifierTreeNode searchNode = peakListNode.FindMatchingNode(searchHandler.IsSearchNode);
                                                    if (searchNode != null)
                                                    {
                                                        SearchNodesToRemove.Enqueue(searchNode as PeakListTreeSearchResultNode);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (IPurifierTreeNode node in projectNodes)
                                    {
                                        if (node is PeakListTreePeakListNode)
                                        {
                                            IPurifierTreeNode searchNode = node.FindMatchingNode(searchHandler.IsSearchNode);
                                            if (searchNode != null)
                                            {
                                                SearchNodesToRemove.Enqueue(searchNode as PeakListTreeSearchResultNode);
                                            }
                                        }
                                    }
                                }
                                // Processing runs straight after queuing, so each unloaded search
                                // is removed as its own batch.
                                ProcessSearchNodesToRemoveQueue();
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// For a tracked project whose peak lists are deleted or unloaded, the node list is
        /// cleared, both handlers are unsubscribed and the entry is removed. Projects not in the
        /// dictionary are ignored, and the handler stays attached to them.
        /// </summary>
        internal void PeakLists_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PeakLists peakLists = (sender as PeakLists);
            if (ProjectPeaklistNodes.ContainsKey(peakLists.Project))
            {
                if ((e.PropertyName == "IsDelete" && peakLists.IsDelete) || (e.PropertyName == "Loaded" && !peakLists.Loaded))
                {
                    ProjectPeaklistNodes[peakLists.Project].Clear();
                    peakLists.PropertyChanged -= PeakLists_PropertyChanged;
                    peakLists.Project.SequenceTags.NewSequenceTag -= SequenceTags_NewSequenceTag;

                    ProjectPeaklistNodes.Remove(peakLists.Project);
                }
            }
        }

        /// <summary>
        /// Forwards a new sequence tag to every tracked node of the sender's project whose
        /// PeakListIndex equals the tag's PeakListID. ToList takes a snapshot before the nodes are
        /// called.
        /// </summary>
        internal void SequenceTags_NewSequenceTag(object sender, NewSequenceTagEventArgs args)
        {
            if (ProjectPeaklistNodes.ContainsKey((sender as SequenceTags).Project))
            {
                ProjectPeaklistNodes[(sender as SequenceTags).Project].Where(n => n.PeakListIndex == args.NewSequenceTag.PeakListID).ToList().ForEach(node =>
                {
                    node.SequenceTags_NewSequenceTag(sender, args);
                });
            }
        }
    }
}
