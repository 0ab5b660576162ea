/*
 * Keeps the search-results explorer tree in step with projects and their searches. Each top-level
 * node stands for one project manager and is built from the matching project node of the source
 * tree held in sourceTree_, which is recorded when that tree raises an ActiveProjectDocument
 * change; until then no new parent node can be created. The Add methods find or create that
 * parent, attach a result or submitted-search node, and move panel visibility and focus changes
 * onto the UI thread. UpdateProjectSearches clears a parent's children and restores its expansion
 * and the focused node, and GetSearchTreeNode lets callers skip duplicates or select a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Trees
{
    public class PurifierSearchResultsTree : PurifierTree
    {
        public override TreeType_e TreeType
        {
            get
            {
                return TreeType_e.Searches;
            }
        }

        /// <summary>
        /// When the base value is unset, the application's active document is fetched and stored
        /// through the setter, so later reads return the stored base value instead of asking the
        /// application again.
        /// </summary>
        public override GUIProjectDocument ActiveProjectDocument
        {
            get
            {
                if (base.ActiveProjectDocument == null)
                {
                    (ActiveProjectDocument) = quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ActiveProjectDocument;
                }
                return base.ActiveProjectDocument;
            }
            set
            {
                base.ActiveProjectDocument = value;
            }
        }

        /// <summary>
        /// Source tree whose project nodes supply captions, icons and managers for new parent nodes
        /// here; assigned only in Purifier_PropertyChangedHandler.
        /// </summary>
        private PurifierSourceTree sourceTree_;

        public override void UpdateProjectDocumentNodes(GUIProjectDocument document) 
        {
            UpdateProjectSearches(document.ProjectManager);
        }

        /// <summary>
        /// Adds a node for a search that has been submitted but has no results yet, identified by
        /// task id and progress id. The parent is first looked up among this tree's top-level nodes
        /// by reference equality with manager. Failing that, a new parent is built from the source
        /// tree node whose manager equals the source tree's active manager. If neither yields a
        /// parent, nothing is added and no refresh is requested.
        /// </summary>
        public void AddSubmittedSearchToTree( IProjectManager manager, String taskid, long progressId)
        {
            var managerNodeExists = false;
            PurifierSearchResultsTreeProjectManagerNode pmNode = null;
            if (NodesCount > 0)
            {
                foreach (var node in GetNodes())
                {
                    var projectManagerNode = node as PurifierSearchResultsTreeProjectManagerNode;
                    if (node is PurifierSearchResultsTreeProjectManagerNode && projectManagerNode.ProjectManager == manager)
                    {
                        managerNodeExists = true;
                        pmNode = projectManagerNode;
                        break;
                    }
                }
            }
            // A project node built here is added to the tree before the child is attached below.
            if (!managerNodeExists && sourceTree_ != null)
            {
                foreach (var node in sourceTree_.GetNodes())
                {
                    var node1 = node as SourceTreeProjectManagerNode;
                    if (node is SourceTreeProjectManagerNode && node1.ProjectManager.Equals(sourceTree_.ActiveProjectManager))
                    {
                        pmNode = new PurifierSearchResultsTreeProjectManagerNode(node1);
                        AddNode(pmNode);
                        break;
                    }
                }
            }

            if (pmNode != null)
            {
                var node = new PurifierSearchSubmittedNode(manager, taskid, progressId);
                pmNode.AddChildNode(node);
                var handle = pmNode;
                // On the UI thread, the panel is shown only when it is hidden and not closed, and
                // ProcessUITasks lets the window apply that. This tree then becomes the active
                // one, and a collapsed parent is expanded through SilentlyExpand so the new child
                // shows.
                Application.InvokeOnUIThread(() =>
                                                  {
                                                    if (Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility
                                                        != Visibility.Visible && !Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.Panel.IsClosed)
                                                    {
                                                        Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility = Visibility.Visible;
                                                        Application.ApplicationMainWindow.ProcessUITasks();
                                                    }
                                                    Application.ExplorerTreesManager.ActiveTree = Application.ExplorerTreesManager.SearchResultsTree;
                                                    if (!handle.Expanded)
                                                    {
                                                        handle.SilentlyExpand();
                                                    }
                                                  }
                                             );

                Application.ApplicationMainWindow.RequestRefresh();
            }
        }

        /// <summary>
        /// Adds a node for a completed search unless GetSearchTreeNode already finds one for it, so
        /// a second call for the same search still leaves a single node. The parent is matched or
        /// created as in AddSubmittedSearchToTree, except that the source tree node is chosen by
        /// the search's own manager.
        /// </summary>
        public void AddSearchToTree(Search search)
        {
            var oldNode = GetSearchTreeNode(search);
            if(oldNode != null)
            {
                return;
            }
            
            var managerNodeExists = false;
            PurifierSearchResultsTreeProjectManagerNode pmNode = null;
            if (NodesCount > 0)
            {
                foreach (var node in GetNodes())
                {
                    var projectManagerNode = node as PurifierSearchResultsTreeProjectManagerNode;
                    if (node is PurifierSearchResultsTreeProjectManagerNode && projectManagerNode.ProjectManager == search.ProjectManager)
                    {
                        managerNodeExists = true;
                        pmNode = projectManagerNode;
                        break;
                    }
                }
            }
            if(! managerNodeExists && sourceTree_ != null)
            {
                foreach (var node in sourceTree_.GetNodes())
                {
                    var node1 = node as SourceTreeProjectManagerNode;
                    if (node is SourceTreeProjectManagerNode && node1.ProjectManager.Equals(search.ProjectManager))
                    {
                        pmNode = new PurifierSearchResultsTreeProjectManagerNode(node1);
                        AddNode(pmNode);
                        break;
                    }
                }
            }

            if (pmNode != null)
            {
                // Independent multifile projects describe a result by its master search; other
                // projects use the search status and distiller entry looked up by task id.
                var node =  search.ProjectManager.IsIndependentMultifile ?  new PurifierSearchResultNode(search.ProjectManager,search.MasterSearch as PurifierMasterSearch ) : new PurifierSearchResultNode(search.ProjectManager, search.ProjectManager.GetSearchStatus(search.TaskId), search.ProjectManager.DistillerData.GetSearch(search.TaskId));
                
                pmNode.AddChildNode(node);
                // Unlike AddSubmittedSearchToTree, only the panel is made visible here; the active
                // tree and the parent's expansion are left unchanged.
                Application.InvokeOnUIThread(() =>
                {
                    if (Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility
                        != Visibility.Visible && !Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.Panel.IsClosed)
                    {
                        Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility = Visibility.Visible;
                        Application.ApplicationMainWindow.ProcessUITasks();
                    }
                }
                             );


                Application.ApplicationMainWindow.RequestRefresh();
            }
        }

        /// <summary>
        /// Adds the result of a newly merged search. Unless the project is an independent multifile
        /// one, it does nothing at all, not even a refresh.
        /// </summary>
        public void AddNewMergedSearchToTree(NewSearchDetails newMergedSearch, IPurifierGUIApplication application)
        {

            if (newMergedSearch.ProjectManager.IsIndependentMultifile)
            {
                var managerNodeExists = false;
                PurifierSearchResultsTreeProjectManagerNode pmNode = null;
                if (NodesCount > 0)
                {
                    foreach (var node in GetNodes())
                    {
                        var projectManagerNode = node as PurifierSearchResultsTreeProjectManagerNode;
                        if (node is PurifierSearchResultsTreeProjectManagerNode && projectManagerNode.ProjectManager == newMergedSearch.ProjectManager)
                        {
                            managerNodeExists = true;
                            pmNode = projectManagerNode;
                            break;
                        }
                    }
                }
                if (!managerNodeExists && sourceTree_ != null)
                {
                    foreach (var node in sourceTree_.GetNodes())
                    {
                        var node1 = node as SourceTreeProjectManagerNode;
                        if (node is SourceTreeProjectManagerNode && node1.ProjectManager.Equals(newMergedSearch.ProjectManager))
                        {
                            pmNode = new PurifierSearchResultsTreeProjectManagerNode(node1);
                            AddNode(pmNode);
                            break;
                        }
                    }
                }

                if (pmNode != null)
                {
                    // The UI-thread delegate sets this flag, and the calling thread polls it every
                    // 200 ms. The caller therefore blocks until the panel and active tree are
                    // updated, and only then is the result fetched and the node added.
                    var finished = new LockableValue<Boolean>(false);
                    Application.InvokeOnUIThread(() =>
                    {
                        if (Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility
                            != Visibility.Visible && !Application.ExplorerTreesManager.SearchResultsTreeBindingHelper.Panel.IsClosed)
                        {
                            Application.PaneSearchResults.Visibility = Visibility.Visible;
                        }
                        Application.ExplorerTreesManager.ActiveTree = Application.ExplorerTreesManager.SearchResultsTree;
                        finished.Value = true;
                    });
                    while (!finished.Value)
                    {
                        System.Threading.Thread.Sleep(200);
                    }


                    // A null result adds no node, but the tree is still refreshed below.
                    var result = newMergedSearch.ProjectManager.GetNewSearchResult(newMergedSearch);
                    if (result != null)
                    {
                        var node = new PurifierSearchResultNode(newMergedSearch.ProjectManager, result.MasterSearch as PurifierMasterSearch);
                        pmNode.AddChildNode(node);
                        if (!pmNode.Expanded)
                        {
                            pmNode.SilentlyExpand();
                        }
                        // Selection goes through GetSearchTreeNode, which finds the node just
                        // added by matching its PurifierSearchResult.
                        this.SelectSearchResultNode(node.PurifierSearchResult);
                    }
                }

                this.Refresh();
                Application.ApplicationMainWindow.RequestRefresh();
            }
        }

        /// <summary>
        /// Returns the first search result node that belongs to manager and has the given task id,
        /// or null. Only nodes gathered by CopyAllLoadedNodesToHashSet are searched, and because
        /// they sit in a HashSet, which of several matches comes first is not fixed.
        /// </summary>
        public PurifierSearchResultNode GetSearchTreeNode(IProjectManager manager,string taskid)
        {
            var projectNodes = new HashSet<IPurifierTreeNode>();
            CopyAllLoadedNodesToHashSet(this, ref projectNodes, false, null);
            return projectNodes.Where(node => node is PurifierSearchResultNode)
                .Where(node => node.IsNodeFromProjectManager(manager))
                .Where(node => ((PurifierSearchResultNode)node).TaskId == taskid)
                .Select(node => node as PurifierSearchResultNode)
                .FirstOrDefault();
        }

        /// <summary>
        /// Looks first for the node holding this exact Search object, then falls back to matching
        /// by the search's manager and task id. A node built from another Search instance for the
        /// same task is therefore still found.
        /// </summary>
        public PurifierSearchResultNode GetSearchTreeNode(Search result)
        {
            var projectNodes = new HashSet<IPurifierTreeNode>();
            CopyAllLoadedNodesToHashSet(this, ref projectNodes, false, null);
            var treeNode = projectNodes.Where(node => node is PurifierSearchResultNode)
                .Where(node => ((PurifierSearchResultNode)node).PurifierSearchResult == result)
                .Select(node => node as PurifierSearchResultNode)
                .FirstOrDefault();
            if (treeNode != null)
            {
                return treeNode;
            }

            return GetSearchTreeNode(result.ProjectManager, result.TaskId);
        }
        
        /// <summary>
        /// Passes the node found by GetSearchTreeNode to SelectNode; that node is null when nothing
        /// matches.
        /// </summary>
        public void SelectSearchResultNode(Search result)
        {
            SelectNode(GetSearchTreeNode(result));
        }

        /// <summary>
        /// Rebuilds the parent node of manager so its searches are reloaded. With an application,
        /// the parent is looked up through ExplorerTreesManager; without one, it is sought among
        /// this tree's top-level nodes by reference. A missing parent is built from the source tree
        /// and added only after its state is set.
        /// </summary>
        internal void UpdateProjectSearches(IProjectManager manager)
        {
            var projectNodeExists = false;
            PurifierSearchResultsTreeProjectManagerNode pmNode = null;
            if (Application != null)
            {
                var projectNode = Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.Searches, manager) as PurifierSearchResultsTreeProjectManagerNode;
                if (projectNode != null)
                {
                    pmNode = projectNode;
                    projectNodeExists = true;
                }
            }
            else if (NodesCount > 0)
            {
                foreach (var node in GetNodes())
                {
                    var projectManagerNode = node as PurifierSearchResultsTreeProjectManagerNode;
                    if (node is PurifierSearchResultsTreeProjectManagerNode && projectManagerNode.ProjectManager == manager)
                    {
                        projectNodeExists = true;
                        pmNode = projectManagerNode;
                        break;
                    }
                }
                
            }

            // Create new parent node for this project manager if necessary
            if (!projectNodeExists && sourceTree_ != null)
            {
                // The new parent is taken from the source tree's node for the manager passed in.
                foreach (var node in sourceTree_.GetNodes())
                {
                    var source = node as SourceTreeProjectManagerNode;
                    if (source != null && source.ProjectManager.Equals(manager))
                    {
                        pmNode = new PurifierSearchResultsTreeProjectManagerNode(source);
                        break;
                    }
                }
            }

            if (pmNode != null)
            {
                // A manager with no searches and no existing parent gets no node, and the freshly
                // built one is never added.
                if (!manager.HasSearches && !projectNodeExists)
                {
                    return;
                }

                // Layout is suspended while children are cleared and expansion restored, then
                // resumed and recalculated once.
                SuspendLayout();
                var expanded = pmNode.Expanded;
                // The focused node's path is kept as a string because the node itself may be
                // removed by ClearChildNodes; the path is used to reselect it after the rebuild.
                var pathToFocusedNode = String.Empty;
                if (FocusedTreeNode != null)
                {
                    pathToFocusedNode = FocusedTreeNode.GetNodePath();
                }

                if (pmNode.NodesCount > 0)
                {
                    // The parent's DoExpandNode fills children only when it has none, so clearing
                    // them here makes the searches load again from the manager.
                    pmNode.ClearChildNodes(true);
                }

                // HasChildren follows the manager's current searches, and a parent that was open
                // is reopened so its reloaded children show.
                if (expanded)
                {
                    pmNode.HasChildren = manager.HasSearches;
                    pmNode.SilentlyExpand();
                }
                else
                {
                    pmNode.HasChildren = manager.HasSearches;
                }

                if (!projectNodeExists)
                {
                    AddNode(pmNode);
                }
                ResumeLayout();
                RecalcLayout();

                Update();
                // Reselection goes through the application, so without one the focus is not
                // restored.
                if (!pathToFocusedNode.IsNullOrWhiteSpace() && Application != null)
                {
                    Application.ExplorerTreesManager.SelectNode(pathToFocusedNode, TreeType_e.Searches, manager);
                }
            }

        }

        /// <summary>
        /// Reacts only to ActiveProjectDocument changes raised by a PurifierSourceTree; every other
        /// property name or sender is ignored.
        /// </summary>
        internal void Purifier_PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "ActiveProjectDocument":
                    if (sender is PurifierSourceTree)
                    {
                        // This assignment and the recording of the sender come before the early
                        // return, so both take effect even when the document has not changed.
                        TreeUIElement = AirspaceDecorator;
                        var tree = (PurifierSourceTree) sender;
                        sourceTree_ = tree;
                        // Because && binds tighter than ||, this returns when both documents are
                        // non-null and equal, or when both are null.
                        if (activeProjectDocument_ != null && tree.ActiveProjectDocument != null
                            && activeProjectDocument_.Equals(tree.ActiveProjectDocument)|| activeProjectDocument_ == null && tree.ActiveProjectDocument == null)
                        {
                            return;
                        }

                        activeProjectDocument_ = tree.ActiveProjectDocument;

                        // A document that already has a search-results parent only needs the
                        // layout recalculated. Otherwise a parent is built from its source tree
                        // node, added and expanded. A null document adds nothing.
                        var needsrecalc = (tree.ActiveProjectDocument != null &&
                                          tree.ActiveProjectDocument.SearchResultsTreeProjectManagerNode != null);


                        if (!needsrecalc && tree.ActiveProjectDocument != null)
                        {
                            var source = tree.ActiveProjectDocument.SourceTreeProjectManagerNode;
                            if (source != null)
                            {
                                var pmNode = new PurifierSearchResultsTreeProjectManagerNode(source);
                                AddNode(pmNode);
                                pmNode.SilentlyExpand();
                                needsrecalc = true;
                            }
                        }
                        if (needsrecalc)
                        {
                            RecalcLayout();
                        }

                    }
                    break;
                
            }
        }
    }
}
