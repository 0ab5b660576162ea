/*
 * Defines the scan-node types of the source tree. Each subclass of SourceTreeScanNode puts a
 * description in the description column, sets an icon, and returns the base FormatTip result as
 * its tooltip. The zoom, SRM, SIM, NL, NG and calibration nodes store a description string read
 * once at construction. The MS, MS/MS and MS3 nodes store a ScanDescriptionWrapper, which asks the
 * scan for its text on each ToString call. These three also clear that column the first time they
 * are disposed, and then hand every Dispose call on to the base.
 */
using quasanix.purifier.gui.Lib;

namespace quasanix.purifier.gui
{
    public class SourceTreeZoomNode : SourceTreeScanNode
    {
        public SourceTreeZoomNode(quasanix.purifier_api.Scan scan, int iScanIndex) : base(scan, iScanIndex)
        {
            // A plain string copied now; if the scan's description changes later, this cell keeps
            // the old text.
            this[(int)SourceTreeControl.SourceTreeNodesIndex.DescriptionIndex] = Scan.GetScanDescription();
            // Stores the TreeImages value as an int; the other node types differ only in which
            // member they choose.
            ImageId = (int)TreeImages.MZOMSIcon;
        }

        /// <summary>
        /// Return a tooltip string.
        /// </summary>
        public override object GetTooltip()
        {
            // Tooltip text comes entirely from the base FormatTip.
            return this.FormatTip();
        }

    }

    public class SourceTreeSRMNode : SourceTreeScanNode
    {
        public SourceTreeSRMNode(quasanix.purifier_api.Scan scan, int iScanIndex) : base(scan, iScanIndex)
        {
            // Same fixed-string approach as the zoom node, so the text is frozen at construction.
            this[(int)SourceTreeControl.SourceTreeNodesIndex.DescriptionIndex] = Scan.GetScanDescription();
            ImageId = (int)TreeImages.MSMSIcon;
        }

        /// <summary>
        /// Return a tooltip string.
        /// </summary>
        public override object GetTooltip()
        {
            return this.FormatTip();
        }

    }

    public class SourceTreeSIMNode : SourceTreeScanNode
    {
        public SourceTreeSIMNode(quasanix.purifier_api.Scan scan, int iScanIndex) : base(scan, iScanIndex)
        {
            // The description is fetched once here; rebuilding the node is the only way this cell
            // picks up a new description.
            this[(int)SourceTreeControl.SourceTreeNodesIndex.DescriptionIndex] = Scan.GetScanDescription();
            ImageId = (int)TreeImages.SIMIcon;
        }

        /// <summary>
        /// Return a tooltip string.
        /// </summary>
        public override object GetTooltip()
        {
            return this.FormatTip();
        }

    }

    public class SourceTreeNLNode : SourceTreeScanNode
    {
        public SourceTreeNLNode(quasanix.purifier_api.Scan scan, int iScanIndex) : base(scan, iScanIndex)
        {
            this[(int)SourceTreeControl.SourceTreeNodesIndex.DescriptionIndex] = Scan.GetScanDescription();
            ImageId = (int)TreeImages.NLMSMSIcon;
        }

        /// <summary>
        /// Return a tooltip string.
        /// </summary>
        public override object GetTooltip()
        {
            return this.FormatTip();
        }

    }

    public class SourceTreeNGNode : SourceTreeScanNode
    {
        public SourceTreeNGNode(quasanix.purifier_api.Scan scan, int iScanIndex) : base(scan, iScanIndex)
        {
            this[(int)SourceTreeControl.SourceTreeNodesIndex.DescriptionIndex] = Scan.GetScanDescription();
            ImageId = (int)TreeImages.NGMSMSIcon;
        }

        /// <summary>
        /// Return a tooltip string.
        /// </summary>
        public override object GetTooltip()
        {
            return this.FormatTip();
        }

    }

    public class SourceTreeCalibrationNode : SourceTreeScanNode
    {
        public SourceTreeCalibrationNode(quasanix.purifier_api.Scan scan, int iScanIndex) : base(scan, iScanIndex)
        {
            // Calibration scans get the same frozen description as the other fixed-string nodes,
            // only with a different icon.
            this[(int)SourceTreeControl.SourceTreeNodesIndex.DescriptionIndex] = Scan.GetScanDescription();
            ImageId = (int)TreeImages.IMSCalIcon;
        }

        /// <summary>
        /// Return a tooltip string.
        /// </summary>
        public override object GetTooltip()
        {
            return this.FormatTip();
        }
    }

    // This is a bit unusual, but necessary for the scan descriptions to be dynamically updated when the cluster descriptions
    // are changed in the project explorer.
    partial class ScanDescriptionWrapper
    {
        /// <summary>
        /// Only the scan reference is kept, so the text is looked up again each time rather than
        /// cached.
        /// </summary>
        private readonly quasanix.purifier_api.Scan scan;
        internal ScanDescriptionWrapper(quasanix.purifier_api.Scan scan)
        {
            this.scan = scan;
        }

        /// <summary>
        /// Returns the scan's current description on each call; for example, if it changes from "A"
        /// to "B", the next call returns "B".
        /// </summary>
        public override string ToString()
        {
            return scan.GetScanDescription();
        }

    }
    public class SourceTreeMSNode : SourceTreeScanNode
    {
        public SourceTreeMSNode(quasanix.purifier_api.Scan scan, int iScanIndex)
            : base(scan, iScanIndex)
        {
            // The wrapper, rather than a string, makes this cell follow later description changes.
            this[(int)SourceTreeControl.SourceTreeNodesIndex.DescriptionIndex] = new ScanDescriptionWrapper(scan);
            ImageId = (int)TreeImages.MSIcon;
        }

        /// <summary>
        /// Return a tooltip string.
        /// </summary>
        public override object GetTooltip()
        {
            return this.FormatTip();
        }

        #region IDisposable Support
        /// <summary>
        /// Ensures the column is cleared only once even if Dispose is called repeatedly.
        /// </summary>
        private bool disposedValue_ = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                // Drops this node's reference to the wrapper; this runs whether disposing is true
                // or false.
                this[(int)SourceTreeControl.SourceTreeNodesIndex.DescriptionIndex] = null;
                disposedValue_ = true;
            }
            // Outside the guard, so the base receives every Dispose call, including repeated ones.
            base.Dispose(disposing);
        }
        #endregion

    }

    public class SourceTreeMSMSNode : SourceTreeScanNode
    {
        public SourceTreeMSMSNode(quasanix.purifier_api.Scan scan, int iScanIndex) : base(scan, iScanIndex)
        {
            this[(int)SourceTreeControl.SourceTreeNodesIndex.DescriptionIndex] = new ScanDescriptionWrapper(scan);
            ImageId = (int)TreeImages.MSMSIcon;
        }

        /// <summary>
        /// Return a tooltip string.
        /// </summary>
        public override object GetTooltip()
        {
            return this.FormatTip();
        }

        #region IDisposable Support
        private bool disposedValue_ = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                this[(int)SourceTreeControl.SourceTreeNodesIndex.DescriptionIndex] = null;
                disposedValue_ = true;
            }
            base.Dispose(disposing);
        }
        #endregion

    }
    public class SourceTreeMS3Node : SourceTreeScanNode
    {
        public SourceTreeMS3Node(quasanix.purifier_api.Scan scan, int iScanIndex) : base(scan, iScanIndex)
        {
            // Built from the Scan property, whereas the MS and MS/MS nodes pass the constructor's
            // scan argument.
            this[(int)SourceTreeControl.SourceTreeNodesIndex.DescriptionIndex] = new ScanDescriptionWrapper(Scan);
            // Reuses the MS/MS icon, so MS3 and MS/MS scans look the same in the tree.
            ImageId = (int)TreeImages.MSMSIcon;
        }

        /// <summary>
        /// Return a tooltip string.
        /// </summary>
        public override object GetTooltip()
        {
            return this.FormatTip();
        }

        #region IDisposable Support
        private bool disposedValue_ = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                this[(int)SourceTreeControl.SourceTreeNodesIndex.DescriptionIndex] = null;
                disposedValue_ = true;
            }

            // As in the other wrapper nodes, the base cleanup runs after the column has been
            // cleared.
            base.Dispose(disposing);
        }
        #endregion
    }
}
