/*
 * Mirrors a scan node of the source tree inside the peak list tree, taking its label and icon when
 * constructed and forwarding the scan, ID, tooltip and project ownership to it.
 */
using quasanix.purifier_api;
using IProjectManager = quasanix.purifier_api.IProjectManager;

namespace quasanix.purifier.gui
{
    internal class PeakListTreeScanNode : PurifierNode
    {
        private SourceTreeScanNode scanNode_;
        private bool disposedValue_;

        public Scan Scan { get { return scanNode_.Scan; } }

        public PeakListTreeScanNode(SourceTreeScanNode scanNode)
        {
            scanNode_ = scanNode;

            // Text and icon are copied once here, so later changes on the source node do not show
            // on this node.
            Text = scanNode.Text;
            ImageId = scanNode.ImageId;
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return scanNode_.IsNodeFromProjectManager(manager);
        }

        public override string GetNodeId()
        {
            return scanNode_.GetNodeId();
        }

        public override object GetTooltip()
        {
            return scanNode_.GetTooltip();
        }

        #region IDisposable Support
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                scanNode_ = null;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
