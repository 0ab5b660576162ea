/*
 * Keeps one project-manager node per opened project document in the source explorer tree, rebuilds
 * those nodes when a project changes, and moves the selection to scans and summed scans chosen
 * elsewhere in the application. AddProjectToTree and the ActiveProjectDocument setter call each
 * other: setting a document that has no node adds one, and adding a node while no document is
 * active makes that document active. UpdateProjectDocumentNodes either reconciles per-file child
 * nodes in place or clears and re-expands the children while restoring the selected path.
 * SelectScan and SelectSummedScan return early when the target is already selected or focused;
 * otherwise they expand nodes until the target is loaded, then select, focus and reveal it.
 * Purifier_PropertyChangedHandler routes property-change notifications from the application, the
 * scan viewer pane and the explorer trees manager into these methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using quasanix.purifier;
using quasanix.purifier_api;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Menus;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Explorer tree whose top-level nodes are SourceTreeProjectManagerNode instances, one per
    /// project document added through AddProjectToTree.
    /// </summary>
    public class PurifierSourceTree : PurifierTree
    {
        /// <summary>
        /// Fixed at Source; UpdateProjectDocumentNodes passes this value to the explorer trees
        /// manager when it restores a selection by path.
        /// </summary>
        public override TreeType_e TreeType
        {
            get
            {
                return TreeType_e.Source;
            }
        }

        /// <summary>
        /// A null document is ignored. There is no check here for an existing node for the same
        /// document; the ActiveProjectDocument setter does that lookup before it calls this method.
        /// </summary>
        public void AddProjectToTree(GUIProjectDocument projectDocument)
        {
            if (projectDocument != null)
            {
                var n = new quasanix.purifier.gui.SourceTreeProjectManagerNode(projectDocument);
                this.AddNode(n);
                // The new node is expanded before RecalcLayout runs, so the layout pass covers the
                // node's children as well as the node.
                n.Expand();
                this.RecalcLayout();
                // WfhTree can be null, so the refresh request is sent only when it exists.
                if (this.WfhTree != null)
                {
                    this.WfhTree.RequestRefresh();
                }

                // Only the first document added while none is active becomes active. When the
                // setter calls this method, the backing field already holds the document, so this
                // branch is skipped and the setter is not re-entered.
                if (this.ActiveProjectDocument == null)
                {
                    this.ActiveProjectDocument = projectDocument;
                }
            }
        }

        public override GUIProjectDocument ActiveProjectDocument
        {
            get
            {
                return base.ActiveProjectDocument;
            }
            set
            {
                try
                {
                    if (value != null)
                    {
                        // Assigning the document that is already active changes nothing here, but
                        // the finally block still runs and both change notifications are raised.
                        if (this.activeProjectDocument_ != value)
                        {
                            this.activeProjectDocument_ = value;

                            // Scans the top-level nodes for a project-manager node whose
                            // ProjectDocument is the new value. If none matches, the document gets
                            // a node; the field was assigned first, so AddProjectToTree will not
                            // try to set it active again.
                            if (GetNodes().Cast<object>().Where(n => n is quasanix.purifier.gui.SourceTreeProjectManagerNode).Where(n => (n as quasanix.purifier.gui.SourceTreeProjectManagerNode).ProjectDocument == value).FirstOrDefault() == null)
                            {
                                this.AddProjectToTree(value);
                            }
                        }
                    }
                    else
                    {
                        // Clearing the active document leaves every existing project node in the
                        // tree.
                        this.activeProjectDocument_ = null;
                    }                    
                }
                finally
                {
                    // Runs on every assignment, including null and unchanged values. The condition
                    // reduces to: not a remote session, or a remote session whose airspace mode is
                    // ScanView; in that case the tree's UI element is set to the airspace
                    // decorator.
                    if (!PurifierMainWindow.IsRemoteSession || (PurifierMainWindow.IsRemoteSession && PurifierGlobals.RemoteSessionAirspaceMode == global::RemoteDesktopAirspaceMode.ScanView))
                    {
                        this.TreeUIElement = this.AirspaceDecorator;
                    }
                    // Listeners of both property names are notified after each assignment, whether
                    // or not the value changed.
                    this.RaisePropertyChanged("ActiveProjectDocument");
                    this.RaisePropertyChanged("ActiveProjectManager");
                }
            }
        }

        /// <summary>
        /// Asks the explorer trees manager first; if it returns null or a node of another type,
        /// falls back to scanning this tree's top-level nodes for one whose ProjectManager equals
        /// pm. Returns null when neither lookup finds a node.
        /// </summary>
        public SourceTreeProjectManagerNode GetSourceTreeProjectManagerNode(IProjectManager pm)
        {
            if (this.Application != null)
            {
                IProjectDocumentNode pdn = this.Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.Source, pm);
                if (pdn != null)
                {
                    if (pdn is SourceTreeProjectManagerNode)
                    {
                        return pdn as SourceTreeProjectManagerNode;
                    }
                }
            }
            var node = this.GetNodes().Where(n => n is SourceTreeProjectManagerNode).Where(n => (n as SourceTreeProjectManagerNode).ProjectManager.Equals(pm)).FirstOrDefault();
            if (node != null)
            {
                return node as SourceTreeProjectManagerNode;
            }
            return null;
        }

        public override void UpdateProjectDocumentNodes(GUIProjectDocument document)
        {
            // document must be non-null, since its ProjectManager is read immediately. If the tree
            // has no node for it, the else branch adds the project instead of updating it.
            SourceTreeProjectManagerNode pmNode = this.GetSourceTreeProjectManagerNode(document.ProjectManager);
            if (pmNode != null)
            {
                // Layout is suspended for the whole rebuild, and the finally block resumes it even
                // if an update step throws.
                this.SuspendLayout();
                try
                {
                    // In independent multifile mode each project is shown as a raw-file child, so
                    // the children are reconciled in place rather than rebuilt.
                    if (document.ProjectManager.IsIndependentMultifile)
                    {
                        System.Collections.Generic.List<IPurifierTreeNode> rfNodesToBeRemoved = new System.Collections.Generic.List<IPurifierTreeNode>();
                        System.Collections.Generic.HashSet<IProject> existingRfNodeIProject = new System.Collections.Generic.HashSet<IProject>();

                        // First remove any file nodes which no longer correspond to Sources (e.g. because sources have been filtered out)
                        foreach (IPurifierTreeNode child in pmNode.GetNodes())
                        {
                            if (child is SourceTreeRawFileNode)
                            {
                                // A project index of 0 queues the node for removal; any other
                                // index records its project as already shown, so the add loop
                                // below skips it.
                                if (document.ProjectManager.GetProjectIndex(((SourceTreeRawFileNode)child).Source.Project) == 0)
                                {
                                    rfNodesToBeRemoved.Add(child);
                                }
                                else
                                {
                                    existingRfNodeIProject.Add(((SourceTreeRawFileNode)child).Source.Project);
                                }
                            }
                        }
                        // Removal happens in a second pass, after the enumeration of
                        // pmNode.GetNodes() has finished, so the collection being iterated is not
                        // changed mid-loop. Removed nodes that implement IDisposable are disposed
                        // here.
                        foreach (IPurifierTreeNode child in rfNodesToBeRemoved)
                        {
                            pmNode.RemoveChildNode(child);
                            if (child is IDisposable)
                            {
                                (child as IDisposable).Dispose();
                            }
                        }

                        // Now add in any Sources by RF File which weren't present before
                        foreach (quasanix.purifier_api.IProject p in document.ProjectManager.Projects)
                        {
                            // Each project without a raw-file node gets one, built from its first
                            // source. Every such project needs at least one source, as First()
                            // throws on an empty sequence.
                            if (!existingRfNodeIProject.Contains(p))
                            {
                                pmNode.AddChildNode(new SourceTreeRawFileNode(p.Sources.First()));
                            }
                        }
                    }
                    else
                    {
                        // Expansion state is captured before the children are cleared, because
                        // clearing would lose it.
                        bool expanded = pmNode.Expanded;
                        {
                            // The path of the first selected node is remembered. If nothing is
                            // selected but a node has focus, the focused node's path is used; for
                            // example, with no selection and focus on a scan node, that scan's
                            // path is restored later.
                            string selectedPath = SelectedNodes.Count > 0 ? TreeExtensionMethods.GetNodePath(SelectedNodes[0]) : string.Empty;
                            if (selectedPath.IsNullOrWhiteSpace() && this.FocusedTreeNode != null)
                            {
                                selectedPath = TreeExtensionMethods.GetNodePath(this.FocusedTreeNode);
                            }

                            // Children and their lookup tables are both cleared, so the
                            // re-expansion below reloads the children and they are not found
                            // through old lookups.
                            pmNode.ClearChildNodes(true);
                            pmNode.ClearChildNodeLookups();
                            if (expanded)
                            {
                                pmNode.DoExpandNode(new TreeNodeExpansionEventArgs(pmNode, true));
                            }

                            // The selection is restored by path through the explorer trees
                            // manager, after re-expansion has recreated the children that the path
                            // may point to.
                            if (!selectedPath.IsNullOrWhiteSpace())
                            {
                                document.Application.ExplorerTreesManager.SelectNode(selectedPath, this.TreeType, document.ProjectManager);
                            }
                        }
                    }
                }
                finally
                {
                    this.ResumeLayout();
                }
            }
            else
            {
                this.AddProjectToTree(document);
            }
        }

        public void SelectSummedScan(SummedScan summedScan)
        {
            // A null summed scan is ignored. A summed scan from a project manager other than the
            // active one throws NotImplementedException instead of switching projects.
            if (summedScan != null)
            {
                if (summedScan.Source.Project.ProjectManager != ActiveProjectManager)
                {
                    throw new NotImplementedException("Switching projects");
                }

                // If already selected, don't do anything
                if (SelectedNodes.Count > 0)
                {
                    foreach (IPurifierTreeNode n in this.SelectedNodes)
                    {
                        if (n is SourceTreeSummedScanNode)
                        {
                            if ((n as SourceTreeSummedScanNode).SummedScan == summedScan)
                            {
                                return;
                            }
                        }
                    }
                }
                // A focused node holding the same summed scan also counts as already selected, so
                // nothing changes.
                if (FocusedTreeNode != null)
                {
                    if (FocusedTreeNode is SourceTreeSummedScanNode)
                    {
                        if ((FocusedTreeNode as SourceTreeSummedScanNode).SummedScan == summedScan)
                        {
                            return;
                        }
                    }
                }
                {
                    IPurifierTreeNode nToSelect = null;

                    // First check for already loaded nodes.
                    SourceTreeProjectManagerNode ptmNode = this.GetSourceTreeProjectManagerNode(this.ActiveProjectManager);
                    if (ptmNode != null)
                    {
                        // The first search covers only nodes that are already loaded under the
                        // active project's node.
                        nToSelect = this.FindNodeByPurifierId(ptmNode, summedScan.GetSummedScanSourceTreeId(), null);
                    }

                    // We didn't find any already loaded nodes, we need to do an expansion
                    if (nToSelect == null && ptmNode != null)
                    {
                        // The project node is expanded if needed. Then the first tic node in
                        // depth-first order whose Source matches the summed scan's is expanded
                        // silently, so its summed-scan children exist for the second search.
                        if (!ptmNode.Expanded)
                        {
                            ptmNode.DoExpandNode(new TreeNodeExpansionEventArgs(ptmNode, true));
                        }

                        IPurifierTreeNode tic_node_to_expand = ptmNode.AsDepthFirst().Where(n =>
                            n is SourceTreeTicNode &&
                            ((SourceTreeTicNode)n).Source == summedScan.Source
                        ).FirstOrDefault();
                        if (tic_node_to_expand != null)
                        {
                            tic_node_to_expand.SilentlyExpand();
                        }
                        nToSelect = this.FindNodeByPurifierId(ptmNode, summedScan.GetSummedScanSourceTreeId(), null);
                    }
                    // Selection is replaced with the single found node. If neither search finds
                    // it, the tree is left untouched.
                    if (nToSelect != null)
                    {
                        SelectedNodes.Clear();
                        SelectedNodes.Add(nToSelect);
                        // Make sure the node and it's parents are expanded && visible
                        IPurifierTreeNode n = nToSelect;
                        // Walks up to the root, silently expanding every collapsed ancestor so
                        // that EnsureVisible can scroll to a displayed row.
                        while ((n = n.ParentNode) != null)
                        {
                            if (!n.Expanded)
                            {
                                n.SilentlyExpand();
                            }
                        }
                        this.EnsureVisible(nToSelect);

                        // Reduces to: no focused node, or a focused node not equal to the target;
                        // focus then moves to the target before the redraw.
                        if (FocusedTreeNode == null ||
                            ((FocusedTreeNode != null) && !FocusedTreeNode.Equals(nToSelect)))
                        {
                            FocusedTreeNode = nToSelect;
                        }
                        Refresh();
                    }
                }
            }
        }

        public void SelectScan(Scan scan)
        {
            // The long-wait helper is created from Application's scan view and explorer trees
            // managers, so Application must be non-null. The using block disposes the helper after
            // selection finishes or throws.
            using (WFHLongWaitHelper wlh = new WFHLongWaitHelper(
                this.Application.ScanViewManager, this.Application.ExplorerTreesManager))
            {
                doSelectScan(scan);
            }
        }

        /// <summary>
        /// Follows SelectSummedScan, but matches scans by Source and MdroScan instead of by
        /// reference. A different Scan instance for the same source and MdroScan therefore counts
        /// as already selected.
        /// </summary>
        private void doSelectScan(Scan scan)
        {
            if (scan != null)
            {
                if (scan.Source.Project.ProjectManager != ActiveProjectManager)
                {
                    throw new NotImplementedException("Switching projects");
                }

                // If already selected, don't do anything
                if (SelectedNodes.Count > 0)
                {
                    foreach (IPurifierTreeNode n in this.SelectedNodes)
                    {
                        if (n is SourceTreeScanNode)
                        {
                            if ((n as SourceTreeScanNode).Scan.Source == scan.Source &&
                                (n as SourceTreeScanNode).Scan.MdroScan == scan.MdroScan)
                            {
                                return;
                            }
                        }
                    }
                }
                if (FocusedTreeNode != null)
                {
                    if ((FocusedTreeNode is SourceTreeScanNode &&
                        (FocusedTreeNode as SourceTreeScanNode).Scan.Source == scan.Source &&
                        (FocusedTreeNode as SourceTreeScanNode).Scan.MdroScan == scan.MdroScan))
                    {
                        return;
                    }
                }
                {
                    IPurifierTreeNode nToSelect = null;
                    // The lookup id is computed once and used by every search branch below.
                    string sScanId = scan.GetScanLookupId();

                    // The node comes from ActiveProjectDocument, not from
                    // GetSourceTreeProjectManagerNode, so an active document must exist here.
                    SourceTreeProjectManagerNode ptmNode = this.ActiveProjectDocument.SourceTreeProjectManagerNode;
                    if (ptmNode != null)
                    {
                        if (this.ActiveProjectDocument.ProjectManager.IsIndependentMultifile)
                        {
                            foreach (IPurifierTreeNode child in ptmNode.GetNodes())
                            {
                                // Expands every child that is not a raw-file node, plus the
                                // raw-file node for the scan's source. For example, with raw-file
                                // nodes for sources A and B and a scan from B, only B's raw-file
                                // node among them is expanded.
                                if (!(child is SourceTreeRawFileNode tempChild) || tempChild.Source == scan.Source)
                                {
                                    child.DoExpandNode(new TreeNodeExpansionEventArgs(child, true));
                                }
                            }

                            List<IPurifierTreeNode> structuralSourceNodes = new List<IPurifierTreeNode>();
                            // Matching source nodes are collected into a list before any of them
                            // is expanded, so expansion does not change the depth-first sequence
                            // while it is being enumerated.
                            if (ptmNode.IsNodeFromProjectManager(this.ActiveProjectManager))
                            {
                                structuralSourceNodes.AddRange(ptmNode.AsDepthFirst().Where(n => n is IPurifierApiSourceNode && ((IPurifierApiSourceNode)n).Source == scan.Source));
                            }

                            foreach (IPurifierTreeNode child in structuralSourceNodes)
                            {
                                if (child is IPurifierApiSourceNode && ((IPurifierApiSourceNode)child).Source == scan.Source)
                                {
                                    // Only nodes whose children are not loaded yet are expanded;
                                    // nodes that already hold children are left as they are.
                                    if (!child.HasChildren || child.NodesCount == 0)
                                    {
                                        child.DoExpandNode(new TreeNodeExpansionEventArgs(child, true));
                                    }
                                }
                            }
                            structuralSourceNodes.Clear();
                            // Searches the whole expanded subtree depth-first for a scan node
                            // whose id equals the lookup id.
                            nToSelect = ptmNode.AsDepthFirst().Where(n => n is SourceTreeScanNode && n.GetNodeId() == sScanId).FirstOrDefault();
                        }
                        else  // Not Independent Multifile
                        {
                            if (this.ActiveProjectDocument.IsMultifile && !this.ActiveProjectDocument.ProjectManager.IsIndependentMultifile)
                            {
                                List<IPurifierTreeNode> loadedNodes = new List<IPurifierTreeNode>();
                                // In dependent multifile mode only already-loaded nodes are
                                // gathered. A matching source node is expanded only if it is
                                // collapsed and already has child nodes.
                                PurifierTree.CopyAllLoadedNodesToList(ptmNode.GetNodes(), ref loadedNodes, false, null, this.ActiveProjectDocument.ProjectManager, null, null);
                                foreach (IPurifierTreeNode child in loadedNodes)
                                {
                                    if (child is IPurifierApiSourceNode && ((IPurifierApiSourceNode)child).Source == scan.Source)
                                    {
                                        if (!child.Expanded && child.NodesCount > 0)
                                        {
                                            child.DoExpandNode(new TreeNodeExpansionEventArgs(child, true));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Single-file documents expand every collapsed direct child of the
                                // project node before the id search.
                                foreach (IPurifierTreeNode child in ptmNode.GetNodes())
                                {
                                    if (!child.Expanded)
                                    {
                                        child.DoExpandNode(new TreeNodeExpansionEventArgs(child, true));
                                    }
                                }
                            }
                            nToSelect = this.FindNodeByPurifierId(ptmNode, sScanId);
                        }
                    }
                    // Uses the same selection, expansion, focus and redraw sequence as
                    // SelectSummedScan.
                    if (nToSelect != null)
                    {
                        SelectedNodes.Clear();
                        SelectedNodes.Add(nToSelect);
                        // Make sure the node and it's parents are expanded && visible
                        IPurifierTreeNode n = nToSelect;
                        while ((n = n.ParentNode) != null)
                        {
                            if (!n.Expanded)
                            {
                                n.SilentlyExpand();
                            }
                        }
                        this.EnsureVisible(nToSelect);

                        if (FocusedTreeNode == null ||
                            ((FocusedTreeNode != null) && !FocusedTreeNode.Equals(nToSelect)))
                        {
                            FocusedTreeNode = nToSelect;
                        }
                        Refresh();
                    }
                }
            }
        }

        internal void Purifier_PropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            // Dispatches on the property name; for each known name the sender must be of the
            // matching type, or the notification is ignored.
            switch (args.PropertyName)
            {
                case "ActiveProjectManager":
                    // reset active project document but don't get active project manager
                    if (sender is IPurifierGUIApplication)
                    {
                        // Copies the application's active document into the setter, which adds a
                        // tree node for it when none exists.
                        this.ActiveProjectDocument = (sender as IPurifierGUIApplication).ActiveProjectDocument;
                    }
                    break;
                case "CurrentSpectrum":
                    // When the scan viewer's spectrum changes, a current single scan takes
                    // priority; the summed scans are selected only when no single scan is set.
                    if (sender is ScanView.ScanViewerPane)
                    {
                        if ((sender as ScanView.ScanViewerPane).CurrentScan != null)
                        {
                            this.SelectScan((sender as ScanView.ScanViewerPane).CurrentScan);
                        }
                        else if ((sender as ScanView.ScanViewerPane).CurrentSummedScans != null)
                        {
                            this.SelectSummedScan((sender as ScanView.ScanViewerPane).CurrentSummedScans);
                        }
                    }
                    break;
                // A non-null scan selected through the explorer trees manager is mirrored into
                // this tree, and a null one is ignored.
                case "SelectedScan":
                    if (sender is quasanix.purifier.gui.Trees.Managers.PurifierExplorerTreesManager)
                    {
                        if ((sender as quasanix.purifier.gui.Trees.Managers.PurifierExplorerTreesManager).SelectedScan != null)
                        {
                            this.SelectScan((sender as quasanix.purifier.gui.Trees.Managers.PurifierExplorerTreesManager).SelectedScan);
                        }
                    }
                    break;
                case "SelectedSource":
                    if (sender is quasanix.purifier.gui.Trees.Managers.PurifierExplorerTreesManager)
                    {
                        if ((sender as quasanix.purifier.gui.Trees.Managers.PurifierExplorerTreesManager).SelectedSource != null)
                        {
                            // Source selection is handed to TreeUtils.SelectSource rather than
                            // handled in this class.
                            TreeUtils.SelectSource(this, (sender as quasanix.purifier.gui.Trees.Managers.PurifierExplorerTreesManager).SelectedSource);
                        }
                    }
                    break;
                // Any other property name is ignored.
                default:
                    break;
            }
        }
    }
}
