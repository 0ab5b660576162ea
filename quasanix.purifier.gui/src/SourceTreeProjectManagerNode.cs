/*
 * Serves as the root tree node for one open project document in the source tree. It labels itself
 * from the document's project and source counts and builds its child nodes on first expansion. It
 * also resolves scan nodes by lookup id through two linked caches: a set of all descendant nodes,
 * and a dictionary from scan lookup id to scan node that is built from that set.
 * ClearChildNodeLookups drops both caches, so the next FindScanNode call rebuilds them from the
 * current tree; raw file nodes call it when a source finishes loading. Assigning a different
 * document collapses the node and discards its children.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.tasks;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.events;
using PurifierApiExtensionMethods;


namespace quasanix.purifier.gui
{
    public class SourceTreeProjectManagerNode : PurifierNode, IProjectDocumentNode, IProjectSourceTreeManager
    {
        /// <summary>
        /// Tooltip text set by the ProjectDocument setter and returned by GetTooltip; it stays null
        /// until an open document is assigned.
        /// </summary>
        string tip_ = null;

        private HashSet<IPurifierTreeNode> allChildNodes_;
        /// <summary>
        /// The cache is rebuilt by a depth-first walk whenever it is null or holds fewer than two
        /// nodes, so a set of zero or one node is never reused. A populated cache is emptied once
        /// this node has no direct children. Otherwise the stored set is returned as is, even if
        /// the tree changed, until ClearChildNodeLookups runs.
        /// </summary>
        private HashSet<IPurifierTreeNode> allChildNodes { get { if (allChildNodes_ == null || allChildNodes_.Count < 2) allChildNodes_ = new HashSet<IPurifierTreeNode>(this.AsDepthFirst(true)); else if (NodesCount == 0 && allChildNodes_.Count > 0) allChildNodes_.Clear(); return allChildNodes_; } }
        /// <summary>
        /// Shares the cache with allChildNodes but fills it under a worker, and resets the scan
        /// lookup so it is rebuilt from the new set. On cancellation the partial set is discarded
        /// and null is returned, so callers must check for null.
        /// </summary>
        public HashSet<IPurifierTreeNode> FetchAllChildNodes(Worker worker) { if (allChildNodes_ != null && allChildNodes_.Count > 1) return allChildNodes_; allChildNodes_ = new HashSet<IPurifierTreeNode>(); scanNodesLookup_ = null; PurifierTree.CopyAllLoadedNodesToHashSet(this, ref allChildNodes_, true, worker); if (worker.CancellationPending) allChildNodes_ = null; return allChildNodes_; }


        private IDictionary<string, SourceTreeScanNode> scanNodesLookup_;
        private IDictionary<string, SourceTreeScanNode> scanNodesLookup
        {
            get
            {
                // Reading allChildNodes may rebuild allChildNodes_, which the branches below then
                // read directly. An empty tree empties the lookup, and a non-empty lookup is
                // reused unchanged.
                if (allChildNodes.Count == 0) { if (scanNodesLookup_ != null && scanNodesLookup_.Count > 0) scanNodesLookup_.Clear(); }
                else if (scanNodesLookup_ == null || scanNodesLookup_.Count == 0)
                {
                    bool concurrent;
                    // The concurrent path is taken only when IsMDRONTA is true and MaxThreads is
                    // not 1; for example, MaxThreads 4 allows up to four parallel workers.
                    if ((PurifierApiEnvironment.IsMDRONTA == true) && PurifierApiEnvironment.MaxThreads != 1) concurrent = true; else concurrent = false;
                    if (concurrent) scanNodesLookup_ = new ConcurrentDictionary<string, SourceTreeScanNode>();
                    else scanNodesLookup_ = new Dictionary<string, SourceTreeScanNode>();

                    using (var t_ = new TaskTimer("Making ScanNodes Lookup"))
                    {
                        if (concurrent)
                        {
                            ParallelOptions po = new ParallelOptions();
                            po.MaxDegreeOfParallelism = PurifierApiEnvironment.MaxThreads;
                            var queue = new List<IPurifierTreeNode>(allChildNodes_);
                            Parallel.For(0, queue.Count, po, index =>
                            {
                                IPurifierTreeNode obj = queue[index];
                                if (obj is SourceTreeScanNode)
                                {
                                    string sLookupId = (obj as SourceTreeScanNode).Scan.GetScanLookupId();
                                    // Writing through the indexer means that on a duplicate id the
                                    // last writer wins, with no log and no error, unlike the
                                    // sequential branch.
                                    scanNodesLookup_[sLookupId] = obj as SourceTreeScanNode;
                                }
                            });
                        }
                        else
                            foreach (var obj in allChildNodes_.Where((n) => { return n is SourceTreeScanNode; }))
                            {
                                if (obj is SourceTreeScanNode)
                                {
                                    string sLookupId = (obj as SourceTreeScanNode).Scan.GetScanLookupId();
                                    // A duplicate id is logged when low-level logging is enabled.
                                    // The same node seen twice is tolerated, but a different node
                                    // with the same id throws.
                                    if (scanNodesLookup_.ContainsKey(sLookupId))
                                    {
                                        if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.LOW, ms_loggingmonitor.Source_e.APP))
                                            ms_loggingmonitor.getDefaultMonitor().logMessage(
                                                ms_loggingmonitor.Level_e.LOW,
                                                ms_loggingmonitor.Source_e.GUI,
                                                263069,
                                                string.Format(ErrorMessagesGUI.ERR_DUPLICATE_SCANID, sLookupId));
                                        if (!obj.Equals(scanNodesLookup_[sLookupId]))
                                            throw new Exception(string.Format(ErrorMessagesGUI.ERR_DUPLICATE_SCANID, sLookupId));
                                    }
                                    else scanNodesLookup_.Add(sLookupId, obj as SourceTreeScanNode);
                                }
                            }
                    }
                }

                // This is reached when the tree is empty and no lookup existed, so callers always
                // get a dictionary; here the concurrent kind depends on IsMDRONTA alone.
                if (scanNodesLookup_ == null)
                    if ((PurifierApiEnvironment.IsMDRONTA == true))
                        scanNodesLookup_ = new ConcurrentDictionary<string, SourceTreeScanNode>();
                    else
                        scanNodesLookup_ = new Dictionary<string, SourceTreeScanNode>();
                return scanNodesLookup_;
            }
        }


        private GUIProjectDocument projectDocument_ = null;
        /// <summary>
        /// Acts only on a real change: it collapses the node, removes all children, and then sets
        /// the label, icon and tooltip. With one project and one source, the label is the source
        /// title shortened to 20 characters, and the tooltip is the path, or the title and path
        /// when SampleName is not blank. With one project and several sources, the label is the
        /// project title; with several projects, it is the manager title. A null, closing or closed
        /// document leaves no children, and a closing or closed one is not kept.
        /// </summary>
        public GUIProjectDocument ProjectDocument { get { return projectDocument_; } set { if (projectDocument_ != value) { projectDocument_ = value; Expanded = false; ClearChildNodes(true); if (value != null && !value.IsClosed && !value.IsClosing) { HasChildren = true; if (value.ProjectManager.Projects.Count() == 1) { var p = value.ProjectManager.Projects.First(); if (p.Sources.Count() == 1) { var source = p.Sources.First(); this[0] = source.Title.RoverAbbreviateName(20, true); ImageId = source.GetSourceIconIndex(); if (String.IsNullOrWhiteSpace(source.SampleName)) { this.tip_ = source.Path; } else {   this.tip_ = source.Title + "\n" + source.Path; } } else { this[0] = p.Title; this.tip_ = value.ProjectManager.Title; ImageId = 0; } } else { this[0] = value.ProjectManager.Title; this.tip_ = value.ProjectManager.Title; ImageId = 0; } } else { if(value != null) { if ((value.IsClosing || value.IsClosed)) projectDocument_ = null; }  HasChildren = false; } } } }
        /// <summary>
        /// Null while no document is set or the document is closing or closed.
        /// </summary>
        public IProjectManager ProjectManager { get { if (ProjectDocument == null || ProjectDocument.IsClosing || ProjectDocument.IsClosed) return null; return ProjectDocument.ProjectManager; } }

        public SourceTreeProjectManagerNode(GUIProjectDocument projectDocument) { ProjectDocument = projectDocument; }


        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return ProjectManager == manager;
        }


        public override object GetTooltip()
        {
            return this.tip_;
        }

        public override IEnumerable<IPurifierTreeNode> FetchChildNodes(TreeNodeExpansionEventArgs args)
        {
            // A single project with a single source yields one tic node; every other shape falls
            // back to the base implementation.
            if (ProjectManager.Projects.Count() == 1)
            {
                var p = ProjectManager.Projects.First();
                int count = p.Sources.Count();
                if (count == 1)
                {

                    IPurifierTreeNode ticNode = new SourceTreeTicNode(p.Sources.First());
                    return new IPurifierTreeNode[] { ticNode };
                }
            }
            return base.FetchChildNodes(args);
        }
        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            // Children are built only once, and only for an open document.
            if (NodesCount > 0) return;
            if (ProjectDocument == null || ProjectDocument.IsClosed || ProjectDocument.IsClosing) return;
            int i;
            int count = ProjectManager.Projects.Count();
            if (!ProjectManager.IsIndependentMultifile)
            {
                var p = ProjectManager.Projects.First();
                int nbr = p.Sources.Count();
                if (nbr == 1)
                {
                    SourceTreeTicNode ticNode = new SourceTreeTicNode(p.Sources.First());

                    // With exactly one scan, the tic node is expanded here and its scan nodes are
                    // attached directly to this node, skipping the tic level; otherwise the tic
                    // node itself becomes the only child.
                    if (p.Sources.First().ScanCount == 1)
                    {
                        ticNode.DoExpandNode(args);
                        foreach (var scanNode in ticNode.GetNodes())
                        {
                            AddChildNode(scanNode);
                        }
                    }
                    else
                    {
                        AddChildNode(ticNode);
                        return;
                    }
                }
                else
                {
                    foreach (ISource source in p.Sources)
                    {
                        // Each source gets its own raw file node; the cast requires every ISource
                        // to be a Source.
                        AddChildNode(new SourceTreeRawFileNode((Source)source));
                    }
                }
            }
            else
            {
                // Projects are fetched by one-based index, and each one contributes a raw file
                // node for its first source.
                for (i = 1; i <= count; i++)
                {
                    var p = ProjectManager.GetProject(i);
                    AddChildNode(new SourceTreeRawFileNode(p.Sources.First()));
                }
            }            
        }
        public override void DoCollapseNode(TreeNodeExpansionEventArgs args)
        { }
        public override string GetNodeId()
        {
            return this.ProjectManager.GetType().Name + " "+this.ProjectManager.GetHashCode();
        }
        public override IProjectSourceTreeManager GetProjectDocumentSourceManager()
        {
            return this;
        }
        internal void ClearChildNodeLookups()
        {
            // Dropping both caches forces the next read of allChildNodes or scanNodesLookup to
            // rebuild from the current tree.
            if (allChildNodes_ != null) { allChildNodes_.Clear(); this.allChildNodes_ = null; }
            if (this.scanNodesLookup_ != null) { this.scanNodesLookup_.Clear(); this.scanNodesLookup_ = null; }
        }
        public SourceTreeScanNode FindScanNode(string sScanId)
        {
            // Returns null when no scan node has the id; reading scanNodesLookup may first rebuild
            // both caches.
            if (this.scanNodesLookup.ContainsKey(sScanId)) return this.scanNodesLookup[sScanId];
            return null;
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected override void Dispose(bool disposing)
        {
            // The guard makes cleanup and base.Dispose run only on the first call.
            if (!disposedValue)
            {
                if (disposing)
                {
                    ClearChildNodeLookups();
                    this.allChildNodes_ = null;
                    this.projectDocument_ = null;
                }

                disposedValue = true;
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
