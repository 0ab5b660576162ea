/*
 * Precursor-tree leaf that mirrors a source-tree scan node. Its label, icon, scan, id and tooltip
 * all come from that node, and its project manager and source are reached through the scan and the
 * node's parent chain.
 */
using System;
using quasanix.purifier.gui.events;
using quasanix.purifier_api;
using mdroapi;
using Scan = quasanix.purifier_api.Scan;

namespace quasanix.purifier.gui
{
    public class PrecursorTreeScanNode : PurifierNode
    {
        private SourceTreeScanNode sourceTreeNode_;

        public Scan Scan
        {
            get { return sourceTreeNode_.Scan; }
        }

        private bool disposedValue_ = false;

        private IProjectManager projectManager
        {
            get { return sourceTreeNode_.Scan.Source.Project.ProjectManager; }
        }

        public PrecursorTreeScanNode(SourceTreeScanNode source)
        {
            sourceTreeNode_ = source;
            this[0] = sourceTreeNode_[0];
            ImageId = sourceTreeNode_.ImageId;

        }
    

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return projectManager == manager;
        }

        /// <summary>
        /// Any children are dropped on collapse and HasChildren stays true so the node can be
        /// expanded again; the base collapse runs in every case.
        /// </summary>
        public override void DoCollapseNode(TreeNodeExpansionEventArgs args)
        {
            if (NodesCount > 0)
            {
                ClearChildNodes(true);
                HasChildren = true;
            }
            base.DoCollapseNode(args);
        }

        public override string GetNodeId()
        {
            return sourceTreeNode_.GetNodeId();
        }

        public override object GetTooltip()
        {
            return sourceTreeNode_.GetTooltip();
        }

        public ISource Source
        {
            get
            {
                // Returns null when the source-tree node has no parent source node; otherwise the
                // parent lookup runs a second time to read its source.
                if (sourceTreeNode_.FindParentSourceNode() == null)
                {
                    return null;
                }
                return sourceTreeNode_.FindParentSourceNode().Source;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// After disposal sourceTreeNode_ is null, so Scan, Source and the id, tooltip and
        /// ownership members would throw.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                sourceTreeNode_ = null;
                base.Dispose(disposing);
                disposedValue_ = true;
            }
        }


        #endregion
    }
}
