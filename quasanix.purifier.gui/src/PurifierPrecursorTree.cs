/*
 * Precursor tree view. For the active project document it shows either a
 * PrecursorTreeProjectManagerNode or, for an independent multifile project, a
 * PrecursorTreeRootNode with one child per project. purifier_PropertyChangedHandler drives it:
 * when the source tree changes its active project manager, a node for the new document is added if
 * none exists yet. Scan changes from the scan viewer pane or the explorer trees manager go to
 * SelectScan, which expands as needed and selects the node for that scan.
 * UpdateProjectDocumentNodes brings a document's nodes in line with its projects, and SearchTree
 * first makes sure the active node's children are loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using CommonTools;
using DevExpress.Xpf.Docking;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using mdroapi;
using Scan = quasanix.purifier_api.Scan;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    public class PurifierPrecursorTree : PurifierTree
    {
        public override TreeType_e TreeType
        {
            get { return TreeType_e.Precursor; }
        }

        public PurifierPrecursorTree()
        {
        }

        /// <summary>
        /// Does nothing for a null scan or an MS-level scan, which has no precursor node. A scan
        /// from a project manager other than the active one raises NotImplementedException.
        /// </summary>
        public void SelectScan(Scan scan)
        {
            if (scan == null)
            {
                return;
            }

            if (scan.IsTypeMs)
            {
                return;
            }
            if (scan.Source.Project.ProjectManager != ActiveProjectManager)
            {
                throw new NotImplementedException("Switching projects");
            }

            // A scan counts as already shown when a selected or focused scan node has the same
            // source and the same MdroScan; nothing is changed then.
            if (SelectedNodes.Count > 0)
            {
                foreach (IPurifierTreeNode node in SelectedNodes)
                {
                    if (node is PrecursorTreeScanNode &&
                        (node as PrecursorTreeScanNode).Scan.Source == scan.Source &&
                        (node as PrecursorTreeScanNode).Scan.MdroScan == scan.MdroScan)
                    {
                        return;
                    }
                }
            }

            if (FocusedTreeNode != null && FocusedTreeNode is PrecursorTreeScanNode &&
                (FocusedTreeNode as PrecursorTreeScanNode).Scan.Source == scan.Source &&
                (FocusedTreeNode as PrecursorTreeScanNode).Scan.MdroScan == scan.MdroScan)
            {
                return;
            }

            IPurifierTreeNode desiredNode = null;

            // The node is looked up by the scan's lookup id under the active document's precursor
            // node.
            var idToFind = scan.GetScanLookupId();
            var node2 = ActiveProjectDocument.PrecursorTreeProjectManagerNode;
            if (node2 != null && !node2.Expanded)
            {
                // Expansion is skipped only for a multifile document that is not independent
                // multifile and whose node has no children yet.
                if (!ActiveProjectDocument.IsMultifile || ActiveProjectDocument.ProjectManager.IsIndependentMultifile ||
                    node2.NodesCount != 0)
                {
                    node2.SilentlyExpand();
                }
            }
            if (node2 != null)
            {
                desiredNode = FindNodeByPurifierId(node2, idToFind);
            }

            // Ancestors are expanded from the nearest parent upward so the node can be scrolled
            // into view. Focus moves only if it is elsewhere, and then the tree is redrawn.
            if (desiredNode != null)
            {
                SelectedNodes.Clear();
                SelectedNodes.Add(desiredNode);
                IPurifierTreeNode node = desiredNode;
                while ((node = node.ParentNode) != null)
                {
                    if (!node.Expanded)
                    {
                        node.Expand();
                    }
                }

                EnsureVisible(desiredNode);

                if (FocusedTreeNode == null || !FocusedTreeNode.Equals(desiredNode))
                    FocusedTreeNode = desiredNode;

                Refresh();
            }
        }

        /// <summary>
        /// For an independent multifile document the root node of that document is reconciled.
        /// Children whose source's project has index 0 in the manager are removed, and a child is
        /// added for each project not already shown. For any other document the precursor node is
        /// collapsed and expanded again, which throws away and refetches its scan children.
        /// </summary>
        public override void UpdateProjectDocumentNodes(GUIProjectDocument document)
        {
            var node2 = document.PrecursorTreeProjectManagerNode;
            if (document.ProjectManager.IsIndependentMultifile)
            {
                SuspendLayout();
                try
                {
                    PrecursorTreeRootNode rootNode = null;
                    foreach (var node in GetNodes())
                    {
                        if (node is PrecursorTreeRootNode && (node as PrecursorTreeRootNode).ProjectDocument == document)
                        {
                            rootNode = node as PrecursorTreeRootNode;
                            break;
                        }
                    }

                    // If no root node belongs to the document, nothing is changed; finally still
                    // resumes layout.
                    if (rootNode != null)
                    {
                        List<IPurifierTreeNode> nodesToRemove = new List<IPurifierTreeNode>();
                        HashSet<IProject> existingProjects = new HashSet<IProject>();
                        foreach (var node in rootNode.GetNodes())
                        {
                            if (node is PrecursorTreeProjectManagerNode)
                            {
                                if (document.ProjectManager.GetProjectIndex((node as PrecursorTreeProjectManagerNode).Source.Project) == 0)
                                {
                                    nodesToRemove.Add(node);
                                }
                                else
                                {
                                    existingProjects.Add((node as PrecursorTreeProjectManagerNode).Source.Project);
                                }
                            }
                        }

                        foreach (var node in nodesToRemove)
                        {
                            rootNode.RemoveChildNode(node);
                        }

                        foreach (var project in document.ProjectManager.Projects)
                        {
                            if (!existingProjects.Contains(project))
                            {
                                rootNode.AddProjectManagerNode(project.Sources.First());
                            }
                        }
                        return;
                    }
                }
                finally
                {
                    ResumeLayout();
                }
            }
            else
            {
                node2.DoCollapseNode(new TreeNodeExpansionEventArgs(node2, false));
                node2.DoExpandNode(new TreeNodeExpansionEventArgs(node2, true));
            }
        }

        /// <summary>
        /// If the active document's precursor node has no children yet, its expansion is started
        /// before searching.
        /// </summary>
        public override bool? SearchTree(string searchString, out IPurifierTreeNode matchingNode,
                                         IPurifierTreeNode startNode = null,
                                         bool expand = false)
        {
            var isExpanded = false;
            var projManager = ActiveProjectDocument.PrecursorTreeProjectManagerNode;
            if (projManager != null && projManager.NodesCount == 0)
            {
                TreeNodeExpansionEventArgs args = new TreeNodeExpansionEventArgs(projManager, true);
                projManager.DoExpandNode(args);
                isExpanded = true;
            }

            var startingNode = startNode;
            // After such an expansion the start node is looked up again among all loaded nodes of
            // the active project manager, matching by reference or by node id. This way a start
            // node held from before resolves to the node now in the tree; with no match, the given
            // start node is used.
            if (isExpanded && startNode != null)
            {
                var nodesToVisit = new List<IPurifierTreeNode>();
                CopyAllLoadedNodesToList(GetNodes(),
                                          ref nodesToVisit,
                                          false);
                if (ActiveProjectManager != null)
                {
                    nodesToVisit =
                    nodesToVisit.Where(n => n.IsNodeFromProjectManager(ActiveProjectManager)).ToList();
                }

                foreach (var nodesNode in nodesToVisit)
                {
                    if (nodesNode == startNode || nodesNode.GetNodeId() == startNode.GetNodeId())
                    {
                        startingNode = nodesNode;
                        break;
                    }
                }
            }
            return base.SearchTree(searchString, out matchingNode, startingNode, expand);
        }

        public void purifier_PropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "ActiveProjectManager":
                    // The handler acts only when the source tree's active project manager differs
                    // from this tree's, treating two nulls as equal. It then takes over the source
                    // tree's active document.
                    if (sender is PurifierSourceTree)
                    {
                        TreeUIElement = AirspaceDecorator;
                        var tree = sender as PurifierSourceTree;
                        if ((ActiveProjectManager != null && tree.ActiveProjectManager != null &&
                             ActiveProjectManager.Equals(tree.ActiveProjectManager)) ||
                            (ActiveProjectManager == null && tree.ActiveProjectManager == null))
                        {
                            //If we do not do this we will then progressively create new versions of the project tree.
                            return;
                        }
                        activeProjectDocument_ = tree.ActiveProjectDocument;

                        var match = false;
                        // With nodes present, the explorer trees manager is asked for a precursor
                        // node of the document when an Application exists. Otherwise the top-level
                        // nodes are scanned for a project node with the same manager.
                        if (NodesCount > 0)
                        {
                            if (Application != null)
                            {
                                if (
                                    Application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.Precursor,
                                                                                            tree.ActiveProjectDocument) !=
                                    null)
                                {
                                    match = true;
                                }
                            }
                            else
                            {
                                foreach (var node in GetNodes())
                                {
                                    if (node is PrecursorTreeProjectManagerNode && (node as PrecursorTreeProjectManagerNode).ProjectManager == tree.ActiveProjectManager)
                                    {
                                        match = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // Only an open document of known experiment type gets a new node: a root
                        // node for an independent multifile project, otherwise a project node.
                        if (!match && tree.ActiveProjectDocument != null &&
                            !tree.ActiveProjectDocument.IsClosed && !tree.ActiveProjectDocument.IsClosing &&
                            tree.ActiveProjectDocument.ExperimentType != mdroapi.mdroExperimentType_e.mdroExperimentTypeUnknown)
                        {
                            var ch = tree.ActiveProjectDocument.SourceTreeProjectManagerNode;
                            if (ch != null)
                            {
                                if (ch.ProjectManager.IsIndependentMultifile)
                                {
                                    this.AddNode(new PrecursorTreeRootNode(ch));
                                }
                                else
                                {
                                    this.AddNode(new PrecursorTreeProjectManagerNode(ch));
                                }

                                match = true;
                            }
                        }

                        // Layout is recalculated whenever the early return was not taken, whether
                        // or not a node was added.
                        RecalcLayout();
                    }
                    break;
                // CurrentSpectrum from a scan viewer pane and SelectedScan from the explorer trees
                // manager both lead to selecting a non-null scan in this tree.
                case "CurrentSpectrum":
                    if (sender is ScanViewerPane)
                    {
                        if ((sender as ScanViewerPane).CurrentScan != null)
                        {
                            SelectScan((sender as ScanViewerPane).CurrentScan);
                        }
                    }
                    break;
                case "SelectedScan":
                    if (sender is PurifierExplorerTreesManager)
                    {
                        if ((sender as PurifierExplorerTreesManager).SelectedScan != null)
                        {
                            SelectScan((sender as PurifierExplorerTreesManager).SelectedScan);
                        }
                    }
                    break;
            }
        }

    }
}
