/*
 * Represents one de novo sequencing solution as a node under a peak list in the peak list tree,
 * and serves it to views through the solution-provider, spectrum and peak list interfaces. Peak
 * list, spectrum and source requests are answered through the owning peak list node. The spectrum
 * and source come from its summed-scan child. De novo parameters and ion series come from the
 * project document's preferences. A single matches-table child can be added and removed on demand.
 */
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier_api;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.Fragment;
using IProjectManager = quasanix.purifier_api.IProjectManager;

namespace quasanix.purifier.gui
{
    internal class PeakListTreeDeNovoSolutionNode : PurifierNode, ISpectrumSource, IPeakListSource, IDeNovoSolutionProvider
    {
        /// <summary>
        /// Solution shown by this node; its sequence, score, enzyme flag and charge drive the
        /// label, tooltip and node ID.
        /// </summary>
        private ms_denovo_solution solution_;
        /// <summary>
        /// Peak list node the solution belongs to; most lookups are forwarded through it, so it has
        /// to stay set until disposal.
        /// </summary>
        private PeakListTreePeakListNode pklNode_;

        /// <summary>
        /// Created lazily on first read of SelectedSeries; null until then.
        /// </summary>
        private PurifierIonSeriesCollection selectedIons_;
        private bool disposedValue_;

        /// <summary>
        /// First summed-scan child of the owning peak list node, found by a linear walk of its
        /// children on each read; null when the peak list has none.
        /// </summary>
        internal PeakListTreeSummedScanNode SummedScanNode
        {
            get
            {
                foreach (IPurifierTreeNode node in pklNode_.GetNodes())
                {
                    if (node is PeakListTreeSummedScanNode)
                        return node as PeakListTreeSummedScanNode;
                }
                return null;
            }
        }

        public PeakListTreeDeNovoSolutionNode(PeakListTreePeakListNode pklNode, ms_denovo_solution solution)
        {
            pklNode_ = pklNode;
            solution_ = solution;

            ImageId = 8;
            // The label shows the short sequence and the score, while the tooltip uses the full
            // sequence.
            Text = string.Format("{0}, {1}", solution_.GetShortSeq(), solution_.GetScore());
        }

        public override object GetTooltip()
        {
            return string.Format("{0}, {1}", solution_.GetFullSeq(), solution_.GetScore());
        }

        /// <summary>
        /// Adds the matches table as a child at most once: with no children it adds straight away,
        /// otherwise only when no existing child is already a table node.
        /// </summary>
        internal void AddDeNovoTableNode()
        {
            bool toAdd = NodesCount == 0;

            if (!toAdd)
            {
                bool add_ = true;

                foreach (IPurifierTreeNode node in GetNodes())
                {
                    if (node is PeakListTreeDeNovoTableNode)
                    {
                        add_ = false;
                        break;
                    }
                }

                toAdd = add_;
            }

            if (toAdd)
            {
                // Layout of the peak list tree is suspended around the insertion and expansion,
                // then resumed and refreshed so the new child is drawn in one pass.
                Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().SuspendLayout();

                AddChildNode(new PeakListTreeDeNovoTableNode(this));
                Expanded = true;
                Expand();

                Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().ResumeLayout();
                Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().Refresh();
            }
        }

        /// <summary>
        /// Removes the first table child found, if any; when that leaves the node empty,
        /// HasChildren is cleared and the node collapsed so no expand marker remains.
        /// </summary>
        internal void DeleteDeNovoTableNode()
        {
            IPurifierTreeNode nodeToRemove = null;

            foreach (IPurifierTreeNode node in GetNodes())
            {
                if (node is PeakListTreeDeNovoTableNode)
                {
                    nodeToRemove = node;
                    break;
                }
            }

            if (nodeToRemove != null)
            {
                Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().SuspendLayout();

                RemoveChildNode(nodeToRemove);
                if (NodesCount == 0)
                {
                    HasChildren = false;
                    Collapse();
                }

                Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().ResumeLayout();
                Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().Refresh();
            }
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return pklNode_.IsNodeFromProjectManager(manager);
        }

        public override string GetNodeId()
        {
            // Enzyme, charge and full sequence are all part of the ID, so two solutions under one
            // peak list with the same sequence but a different enzyme flag or charge get separate
            // IDs.
            return pklNode_.GetNodeId() + "_denovo_solution_" + solution_.GetEnzyme() + "_" + solution_.GetCharge() + "_" + solution_.GetFullSeq();
        }

        #region ISpectrumSource, IPeakListSource Members
        public Spectrum ToSpectrum()
        {
            // The property is read once because each read walks the peak list's children again;
            // the result is null when there is no summed scan to draw from.
            PeakListTreeSummedScanNode summedScanNode = SummedScanNode;

            if (summedScanNode != null)
                return summedScanNode.ToSpectrum();

            return null;
        }

        public ISource GetSource()
        {
            PeakListTreeSummedScanNode summedScanNode = SummedScanNode;

            if (summedScanNode != null)
                return summedScanNode.GetSource();

            return null;
        }

        /// <summary>
        /// The peak list comes from the owning peak list node, not from the solution.
        /// </summary>
        public PeakList ToPeakList()
        {
            return pklNode_.PeakList;
        }
        #endregion

        #region IDeNovoSolutionProvider Members
        public ms_denovo_solution DeNovoSolution { get { return solution_; } }

        public GUIProjectDocument Document { get { return Application.GetProjectDocument(pklNode_.ProjectManager); } }

        public PeakList SolutionPeakList { get { return pklNode_.PeakList; } }

        /// <summary>
        /// Read from the project's current de novo preferences on every access, so later preference
        /// changes show through.
        /// </summary>
        public ms_denovo_params DeNovoParameters { get { return Document.ProjectManager.DistillerData.DenovoTagPrefs.Parameters; } }

        public PurifierIonSeriesCollection SelectedSeries
        {
            get
            {
                // Built on first read from the ion series in the project's fragmentation options;
                // a value assigned through the setter replaces it, and that default is then not
                // built.
                if (selectedIons_ == null)
                {
                    selectedIons_ = new PurifierIonSeriesCollection(Document.ProjectManager.DistillerData.FragmentationPrefs.FragmentationOptions.GetIonSeries());
                }
                return selectedIons_;
            }
            set
            {
                if (selectedIons_ != value)
                {
                    selectedIons_ = value;
                }
            }
        }

        /// <summary>
        /// Requires the parent to be a PeakListTreeDeNovoSolutionsNode; any other or missing parent
        /// makes the cast yield null and the member access throw.
        /// </summary>
        public DeNovoSearch DeNovoSearch { get { return (Parent as PeakListTreeDeNovoSolutionsNode).DeNovoSearch; } }
        #endregion

        public quasanix.purifier_api.SummedScan GetSummedScan()
        {
            // Returns null once the project document is closed, before touching the peak list
            // node's children.
            if (GetProjectDocumentNode().ProjectDocument.IsClosed) return null;

            foreach (IPurifierTreeNode node in pklNode_.GetNodes())
            {
                if (node is PeakListTreeSummedScanNode)
                    return (node as PeakListTreeSummedScanNode).SummedScan;
            }
            return null;
        }

        #region IDisposable Support
        protected override void Dispose(bool disposing)
        {
            // Drops the references to the solution, the peak list node and the ion series before
            // the base class disposes the node.
            if (!disposedValue_)
            {
                solution_ = null;
                pklNode_ = null;
                selectedIons_ = null;
            }
            
            base.Dispose(disposing);
        }
        #endregion
    }
}
