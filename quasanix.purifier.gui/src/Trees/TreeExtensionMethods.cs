/*
 * Extension helpers for the tree controls and their nodes, covering several jobs. They bridge the
 * generic tree and node interfaces to the WinForms Node, NodeCollection and NodesSelection types.
 * They also walk subtrees, select, sort and dispose nodes, and map node types to sources and
 * profile data. Loaded-only walks (GetAllLoadedDescendentNodes, FindMatchingNode) never expand
 * anything. The optionally expanding walks (Descendents, AsDepthFirst) load a collapsed node's
 * children for the walk and then clear them and collapse the node again. Type tests run in a fixed
 * order, so the first matching branch decides each result.
 */
namespace quasanix.purifier.gui.Trees
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using quasanix.msparser;
    using quasanix.purifier.gui.Lib;
    using quasanix.purifier.gui.settings;
    using quasanix.purifier.gui.Utilities;
    using quasanix.purifier_api;
    using quasanix.purifier_api.tasks;
    using CommonTools;
    using PurifierApiExtensionMethods;

    public static class TreeExtensionMethods
    {

        /// <summary>
        /// Only the PurifierTree implementation is supported; any other implementation throws
        /// NotImplementedException naming its runtime type.
        /// </summary>
        internal static void ClearActiveProjectDocument(this IPurifierTree tree)
        {
            PurifierTree pTree = tree as PurifierTree;
            if (pTree != null)
            {
                pTree.ActiveProjectDocument = null;
            }
            else
            {
                throw new NotImplementedException(String.Format("Unknown IPurifierTree implementation {0}", tree.GetType().ToString()));
            }
        }

        /// <summary>
        /// Both a TreeListView and any IPurifierWinFormsTree count as WinForms; this test gates the
        /// SuspendLayout, ResumeLayout and EndUpdate calls below.
        /// </summary>
        internal static bool IsWinForms(this IPurifierTree tree)
        {
            return (tree is TreeListView) || (tree is IPurifierWinFormsTree);
        }

        internal static void DisposeOfNode(this IPurifierTreeNode node)
        {
            if (node != null)
            {
                // The list is built before ClearChildNodes detaches the children, because a walk
                // made afterwards would reach only the node itself. It holds the node and every
                // loaded descendant, each parent before its children.
                List<IPurifierTreeNode> allnodes = new List<IPurifierTreeNode>();
                allnodes.AddRange(AsDepthFirst(node));
                Worker disposer = new SilentWorker();
                disposer.DoWork += (source, args) =>
                {
                    List<IPurifierTreeNode> todispose = args.Argument as List<IPurifierTreeNode>;
                    ms_loggingmonitor.getDefaultMonitor().LogMessage(String.Concat("Disposing of ", todispose.Count, " nodes"),
                                         ms_loggingmonitor.Source_e.MODULE_PURIFIER,
                                         ms_loggingmonitor.Level_e.INFO | ms_loggingmonitor.Level_e.BENCHMARK);
                    // Each entry is nulled once disposed; a cancel request ends the loop after the
                    // current node and leaves the remaining ones undisposed.
                    for (int i = 0; i < todispose.Count; i++)
                    {
                        (todispose[i] as IDisposable).Dispose();
                        todispose[i] = null;
                        if (source.CancellationPending || source.IsCancelled)
                        {
                            break;
                        }
                    }
                    ms_loggingmonitor.getDefaultMonitor().LogMessage("Finished disposing of nodes",
                                        ms_loggingmonitor.Source_e.MODULE_PURIFIER,
                                        ms_loggingmonitor.Level_e.INFO | ms_loggingmonitor.Level_e.BENCHMARK);
                    todispose = null;
                };
                //Needed to do this to remove any event handlers etc
                node.ClearChildNodes(true);
                //Put this lower priority so Purifer stays responsive while it's doing it
                WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new WorkerJob(disposer, allnodes,
                    1, "Cleaning up", WorkerJob.ThreadSettings.STA));
            }
        }

        /// <summary>
        /// Only Node instances count, so the collection and selection helpers below ignore any
        /// other node type, and null as well.
        /// </summary>
        internal static bool IsWinForms(this IPurifierTreeNode node)
        {
            return node is Node;
        }

        public static String GetNodePath(this IPurifierTreeNode node)
        {
            // The default delimiter is a backslash, which GetNodePathStartMatchCount relies on
            // when splitting.
            return GetNodePath(node, "\\");
        }

        /// <summary>
        /// A null node, or any node that is not a CommonTools.Node, yields an empty path instead of
        /// an exception.
        /// </summary>
        public static String GetNodePath(this IPurifierTreeNode node, String deliminator)
        {
            if (node != null)
            {
                if (node is CommonTools.Node)
                {
                    return (node as CommonTools.Node).GetNodePath(deliminator);
                }
                else
                {
                    return String.Empty;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Scores how closely a node's path fits a given path. The score is the number of leading
        /// characters the two share, plus the number of segments equal at the same position. For
        /// example, "A\B\C" against "A\X\C" gives 2 characters ("A\") plus 2 segments (A and C), so
        /// 4. A null node scores 0.
        /// </summary>
        internal static int GetNodePathStartMatchCount(this IPurifierTreeNode node, String path)
        {
            int matchCount = 0;
            if (node != null)
            {
                String nodePath = node.GetNodePath();
                int len = Math.Min(nodePath.Length, path.Length);
                for (int i = 0; i < len; i++)
                {
                    if (nodePath[i] != path[i])
                    {
                        break;
                    }
                    matchCount++;
                }
                String[] pathElems = path.Split('\\');
                String[] nodeElems = nodePath.Split('\\');
                len = Math.Min(pathElems.Length, nodeElems.Length);
                // Segments are compared position by position and this loop does not stop at the
                // first difference, unlike the character loop above.
                for (int i = 0; i < len; i++)
                {
                    if (pathElems[i] == nodeElems[i])
                    {
                        matchCount++;
                    }
                }
            }
            return matchCount;
        }

        /// <summary>
        /// Items that don't implement IPurifierTreeNode are skipped silently.
        /// </summary>
        internal static IEnumerable<IPurifierTreeNode> ToEnumerable(this NodeCollection collection)
        {
            foreach (Object node in collection)
            {
                if (node is IPurifierTreeNode)
                {
                    yield return node as IPurifierTreeNode;
                }
            }
        }

        /// <summary>
        /// A null node, or one that is not a Node, is ignored rather than added.
        /// </summary>
        internal static void Add(this NodeCollection collection, IPurifierTreeNode node)
        {
            if (node.IsWinForms())
            {
                collection.Add(node as Node);
            }
        }

        internal static void Remove(this NodeCollection collection, IPurifierTreeNode node)
        {
            if (node.IsWinForms())
            {
                collection.Remove(node as Node);
            }
        }

        internal static void Add(this NodesSelection selection, IPurifierTreeNode node)
        {
            if (node.IsWinForms())
            {
                selection.Add(node as Node);
            }
        }

        internal static void Remove(this NodesSelection collection, IPurifierTreeNode node)
        {
            if (node.IsWinForms())
            {
                collection.Remove(node as Node);
            }
        }

        internal static IEnumerable<IPurifierTreeNode> ToEnumerable(this TreeListViewNodes collection)
        {
            // Enumerated through the NodeCollection view, keeping only IPurifierTreeNode items.
            foreach (Object node in (NodeCollection)collection)
            {
                if (node is IPurifierTreeNode)
                {
                    yield return node as IPurifierTreeNode;
                }
            }
        }

        internal static IEnumerable<IPurifierTreeNode> ToEnumerable(this NodesSelection selection)
        {
            foreach (Object node in selection)
            {
                if (node is IPurifierTreeNode)
                {
                    yield return node as IPurifierTreeNode;
                }
            }
        }

        /// <summary>
        /// For WinForms trees the layout is suspended while both selection and focus are cleared,
        /// so the control lays out once rather than after each change.
        /// </summary>
        public static void ClearNodesSelection(this IPurifierTree tree)
        {
            if (tree.IsWinForms())
            {
                ((IPurifierWinFormsTree)tree).SuspendLayout();
            }
            tree.SelectedNodes.Clear();
            tree.FocusedTreeNode = null;
            if (tree.IsWinForms())
            {
                ((IPurifierWinFormsTree)tree).ResumeLayout();
            }
        }

        public static void DeselectNode(this IPurifierTree tree, IPurifierTreeNode node)
        {
            // Does nothing unless the node is selected or focused; focus is cleared only when it
            // rests on this node.
            if (tree.SelectedNodes.Contains(node) || tree.FocusedTreeNode == node)
            {
                if (tree.IsWinForms())
                {
                    ((IPurifierWinFormsTree)tree).SuspendLayout();
                }
                tree.SelectedNodes.Remove(node);
                if (tree.FocusedTreeNode == node)
                {
                    tree.FocusedTreeNode = null;
                }
                if (tree.IsWinForms())
                {
                    ((IPurifierWinFormsTree)tree).ResumeLayout();
                }
            }
        }

        internal static void Sort(this NodeCollection nodes, IComparer<IPurifierTreeNode> comparer)
        {
            // The sorted order is copied into a list before Clear, because OrderBy is lazy and
            // would otherwise read the collection after it had been emptied. Items that aren't
            // IPurifierTreeNode are filtered out by ToEnumerable and are therefore gone after the
            // Clear.
            List<IPurifierTreeNode> sortedNodes = new List<IPurifierTreeNode>(nodes.ToEnumerable().OrderBy(x => x, comparer));
            nodes.Clear();
            foreach (IPurifierTreeNode node in sortedNodes)
            {
                nodes.Add(node as Node);
            }
        }

        public static IComparer<IPurifierTreeNode> ToIComparer(this PurifierPeakListTree.PeakListTreeSortOrder_e sortOrder)
        {
            // Precursor m/z and Mr each have their own comparer; every other value falls back to
            // ordering by scan id.
            switch (sortOrder)
            {
                case PurifierPeakListTree.PeakListTreeSortOrder_e.Precursor_MZ:
                    return new IncreasingMoverZSort();
                case PurifierPeakListTree.PeakListTreeSortOrder_e.Precursor_Mr:
                    return new IncreasingMrSort();
            }
            return new IncreasingScanIdSort();
        }

        //Just get all child nodes, lazy version
        public static void GetAllLoadedDescendentNodes(this IPurifierTreeNode node, ref List<IPurifierTreeNode> childNodes)
        {
            // Appends the node's loaded descendants in pre-order to the caller's list, without the
            // node itself. Nothing is expanded, so a collapsed subtree whose children aren't
            // loaded adds nothing.
            if (node.HasChildren && node.NodesCount > 0)
            {
                foreach (IPurifierTreeNode childNode in node.GetNodes())
                {
                    childNodes.Add(childNode);
                    GetAllLoadedDescendentNodes(childNode, ref childNodes);
                }
            }
        }

        //Just get all child nodes, lazy version
        public static void GetAllLoadedDescendentNodes<T>(this IPurifierTreeNode node, ref List<T> childNodes) where T : IPurifierTreeNode
        {
            // Only nodes of type T are collected, but the walk still descends through nodes of
            // other types.
            if (node.HasChildren && node.NodesCount > 0)
            {
                foreach (IPurifierTreeNode childNode in node.GetNodes())
                {
                    if (childNode is T)
                    {
                        childNodes.Add((T)childNode);
                    }
                    GetAllLoadedDescendentNodes(childNode, ref childNodes);
                }
            }
        }

        public static void ExpandAllChildNodes(this IPurifierTreeNode node)
        {
            // The node is expanded before NodesCount is read, so children loaded by that expansion
            // are expanded in turn. Each recursive call opens its own wait helper, nesting one per
            // level.
            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
                node.SilentlyExpand();
                if (node.NodesCount > 0)
                {
                    foreach (IPurifierTreeNode childNode in node.GetNodes())
                    {
                        childNode.ExpandAllChildNodes();
                    }
                }
            }
        }

        /// <summary>
        /// Walks each root node's subtree in turn, passing the expand flag on to each walk.
        /// </summary>
        public static IEnumerable<IPurifierTreeNode> Descendents(this IPurifierTree tree, bool expand = false)
        {
            foreach (IPurifierTreeNode node in tree.GetNodes())
            {
                foreach (IPurifierTreeNode child in node.Descendents(expand))
                {
                    yield return child;
                }
            }
        }

        public static IEnumerable<IPurifierTreeNode> AsDepthFirst(this IPurifierTree tree, bool expand = false)
        {
            foreach (IPurifierTreeNode node in tree.GetNodes())
            {
                foreach (IPurifierTreeNode child in node.AsDepthFirst(expand))
                {
                    yield return child;
                }
            }
        }

        public static IEnumerable<IPurifierTreeNode> Descendents(this IPurifierTreeNode head, bool expand = false)
        {
            // Iterative pre-order walk with an explicit stack. Children are pushed in order and
            // popped last-first, so siblings come out in reverse order, unlike AsDepthFirst.
            Stack<IPurifierTreeNode> nodes = new Stack<IPurifierTreeNode>(new IPurifierTreeNode[] { head });
            while (nodes.Any())
            {
                IPurifierTreeNode node = nodes.Pop();
                // The node is yielded before it is expanded, so the consumer sees it while its
                // children are still unloaded.
                yield return node;
                bool reset = false;
                // Only a node that reports children but has none loaded is expanded; children
                // already loaded are used as they are.
                if (expand && node.HasChildren && node.NodesCount == 0)
                {
                    node.SilentlyExpand();
                    reset = true;
                }
                foreach (IPurifierTreeNode child in node.GetNodes())
                {
                    nodes.Push(child);
                }
                //Reset the expand state
                if (reset)
                {
                    // The children are already on the stack, so clearing them from the node still
                    // lets the walk visit them. HasChildren is set back to true so the node still
                    // shows as expandable.
                    node.ClearChildNodes(false);
                    node.HasChildren = true;
                    node.SetExpanded(false);
                }
            }
        }

        public static IEnumerable<IPurifierTreeNode> AsDepthFirst(this IPurifierTreeNode head, bool expand = false)
        {
            // Recursive pre-order walk that yields siblings in their stored order.
            yield return head;
            if (expand && head.HasChildren && head.NodesCount == 0)
            {
                head.SilentlyExpand();
                // The loaded children are copied before they are walked. The node is cleared,
                // marked as having children and collapsed again only after its whole subtree has
                // been yielded.
                List<IPurifierTreeNode> childnodes = new List<IPurifierTreeNode>(head.GetNodes());
                foreach (IPurifierTreeNode child in childnodes)
                {
                    foreach (IPurifierTreeNode temp in child.AsDepthFirst(expand))
                    {
                        yield return temp;
                    }
                }
                head.ClearChildNodes(false);
                head.HasChildren = true;
                head.SetExpanded(false);
            }
            else
            {
                foreach (IPurifierTreeNode child in head.GetNodes())
                {
                    foreach (IPurifierTreeNode temp in child.AsDepthFirst(expand))
                    {
                        yield return temp;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first match in pre-order among loaded nodes, or null. The handler reports a
        /// match, and through its out flag whether to look below the node; no node is expanded.
        /// </summary>
        public static IPurifierTreeNode FindMatchingNode(this IPurifierTreeNode node, NodeSearchMatchHandler matchHandler)
        {
            bool searchChildNodes;
            if (matchHandler(node, out searchChildNodes))
            {
                return node;
            }
            if (searchChildNodes && node.HasChildren && node.NodesCount > 0)
            {
                foreach (IPurifierTreeNode childNode in node.GetNodes())
                {
                    // A child is tested here and, when its subtree is to be searched, tested again
                    // as the head of the recursive call. The handler therefore sees it twice and
                    // has to answer the same way both times.
                    if (matchHandler(childNode, out searchChildNodes))
                    {
                        return childNode;
                    }
                    if (searchChildNodes)
                    {
                        IPurifierTreeNode temp = childNode.FindMatchingNode(matchHandler);
                        if (temp != null)
                        {
                            return temp;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true, meaning clear, unless a project document is found and one of three cases
        /// holds: the document suppresses clearing, the node is a TIC node for the document's
        /// selected source, or the node is a project manager node. A null node, or no document,
        /// also gives true.
        /// </summary>
        public static bool ShouldNodeSelectionClearQuantXICs(this IPurifierTreeNode node)
        {
            if (node != null)
            {
                GUIProjectDocument pd = null;
                IProjectDocumentNode pdn = node.GetProjectDocumentNode();
                if (pdn != null)
                {
                    pd = pdn.ProjectDocument;
                }
                else
                {
                    // A node without a project document node falls back to the application's
                    // active project document.
                    pd = PurifierGUISettings.PurifierApplication.ActiveProjectDocument;
                }
                if (pd != null)
                {
                    if (pd.IsSuppressClearQuantXICs())
                    {
                        return false;
                    }
                    IProjectManager pm = pd.ProjectManager;
                    if (node is SourceTreeTicNode)
                    {
                        ISource src = (node as IPurifierApiSourceNode).Source;
                        // Reselecting the TIC of the source already selected in the document gives
                        // false.
                        if (src != null && src == pd.SelectedSource)
                        {
                            return false;
                        }
                    }
                    else if (node is SourceTreeProjectManagerNode)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        internal static IProfileData GenerateProfileData(this IPurifierTreeNode node)
        {
            // IsProfileDataNode accepts exactly the types handled below, so any other node returns
            // null.
            if (node != null && node.IsProfileDataNode())
            {
                // Branches are tried in order and the first matching type wins. A source node
                // yields a TIC newly built from its source rather than a stored spectrum.
                if (node is SourceTreeScanNode)
                {
                    return (node as SourceTreeScanNode).Scan.Spectrum;
                }
                else if (node is PrecursorTreeScanNode)
                {
                    return (node as PrecursorTreeScanNode).Scan.Spectrum;
                }
                else if (node is PeakListTreeSummedScanNode)
                {
                    return (node as PeakListTreeSummedScanNode).PeakList.Spectrum;
                }
                else if (node is PeakListTreeScanNode)
                {
                    return (node as PeakListTreeScanNode).Scan.Spectrum;
                }
                else if (node is IPurifierApiSourceNode)
                {
                    return TIC.CreateTIC((node as IPurifierApiSourceNode).Source);
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the same types that GenerateProfileData handles, since that method returns null
        /// for anything rejected here.
        /// </summary>
        internal static bool IsProfileDataNode(this IPurifierTreeNode node)
        {
            if (node != null)
            {
                if (node is SourceTreeScanNode)
                {
                    return true;
                }
                else if (node is PrecursorTreeScanNode)
                {
                    return true;
                }
                else if (node is PeakListTreeSummedScanNode)
                {
                    return true;
                }
                else if (node is PeakListTreeScanNode)
                {
                    return true;
                }
                else if (node is IPurifierApiSourceNode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts everything IsProfileDataNode does, plus peak list nodes and any ISpectrumSource;
        /// GetSource uses it as its gate.
        /// </summary>
        internal static bool MayHaveProfileData(this IPurifierTreeNode node)
        {
            if (node != null)
            {
                if (node is IPurifierApiSourceNode)
                {
                    return true;
                }
                else if (node is SourceTreeScanNode)
                {
                    return true;
                }
                else if (node is PrecursorTreeScanNode)
                {
                    return true;
                }
                else if (node is PeakListTreeSummedScanNode)
                {
                    return true;
                }
                else if (node is PeakListTreePeakListNode)
                {
                    return true;
                }
                else if (node is PeakListTreeScanNode)
                {
                    return true;
                }
                else if (node is ISpectrumSource)
                {
                    return true;
                }
            }
            return false;
        }

        internal static ISource GetSource(this IPurifierTreeNode node)
        {
            // Any node rejected by MayHaveProfileData returns null, whichever branch below names
            // its type.
            if (node.MayHaveProfileData())
            {
                if (node is IPurifierApiSourceNode)
                {
                    return (node as IPurifierApiSourceNode).Source;
                }
                else if (node is SourceTreeScanNode)
                {
                    return (node as SourceTreeScanNode).Scan.Source;
                }
                else if (node is PrecursorTreeScanNode)
                {
                    // A precursor scan node supplies its own Source property rather than going
                    // through its scan.
                    return (node as PrecursorTreeScanNode).Source;
                }
                else if (node is SourceTreeMSMSNode)
                {
                    return (node as SourceTreeMSMSNode).Scan.Source;
                }
                else if (node is PrecursorTreeScanNode)
                {
                    return (node as PrecursorTreeScanNode).Scan.Source;
                }
                else if (node is PeakListTreePeakListNode)
                {
                    return (node as PeakListTreePeakListNode).Source;
                }
                else if (node is PeakListTreeSummedScanNode)
                {
                    return (node as PeakListTreeSummedScanNode).Source;
                }
                else if (node is PrecursorTreeProjectManagerNode)
                {
                    // A project manager node without a source falls through to the final null.
                    if ((node as PrecursorTreeProjectManagerNode).HasSource)
                    {
                        return (node as PrecursorTreeProjectManagerNode).Source;
                    }
                }
                else if (node is PeakListTreeScanNode)
                {
                    return (node as PeakListTreeScanNode).Scan.Source;
                }
                else if (node is ISpectrumSource)
                {
                    /* could be :
                     * PrecursorTreeNode    (also complex multi-file)
                     * PrecursorTreeScanNode
                     * SourceTreeScanNode
                     * PeakListTreePeakListNode  (also multiple file)
                     * PeakListTreeScanNode
                     * PeakListTreeSummedScanNode
                     * XICTreeNode   (complex multi-file)
                     */
                    return (node as ISpectrumSource).GetSource();
                }
            }
            return null;
        }

        /// <summary>
        /// Ends the update only for WinForms trees. An exception whose message contains
        /// "LargeChange" is swallowed and any other is rethrown.
        /// </summary>
        internal static void CallEndUpdate(this IPurifierTree tree)
        {
            try
            {
                if (tree is IPurifierWinFormsTree)
                    (tree as IPurifierWinFormsTree).EndUpdate();
            }
            catch (Exception e)
            {
                if (!e.Message.Contains("LargeChange"))
                    throw e;
            }
        }
    }
}
