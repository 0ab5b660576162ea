/*
 * Shows the matches-table entry beneath a de novo solution node and passes every solution-provider
 * request through to the provider it was created with. The table therefore reads the same
 * solution, peak list, parameters and ion series as that provider. Writing SelectedSeries here
 * changes the provider's selection as well.
 */
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.Fragment;
using IProjectManager = quasanix.purifier_api.IProjectManager;

namespace quasanix.purifier.gui
{
    internal class PeakListTreeDeNovoTableNode : PurifierNode, IDeNovoSolutionProvider
    {
        /// <summary>
        /// Provider this node forwards every request to; cleared on disposal.
        /// </summary>
        private IDeNovoSolutionProvider solution_;
        private bool disposedValue_;

        public PeakListTreeDeNovoTableNode(IDeNovoSolutionProvider solution)
        {
            solution_ = solution;

            ImageId = 27;
            Text = resources.Trees.IDH_MATCHES_TABLE;
        }

        public override object GetTooltip()
        {
            return string.Format(Purifier.IDH_DENOVO_MATCH, solution_.DeNovoSolution.GetFullSeq());
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            // Ownership is decided by the provider's project document rather than by the parent
            // node.
            return Document.ProjectManager == manager;
        }

        public override string GetNodeId()
        {
            // The ID extends the parent's ID with a fixed suffix, so it is empty while the node
            // has no parent.
            return Parent != null ? (Parent as IPurifierTreeNode).GetNodeId() + "_matches_grid" : string.Empty;
        }

        #region IDeNovoSolutionProvider Members
        public ms_denovo_solution DeNovoSolution { get { return solution_.DeNovoSolution; } }

        public GUIProjectDocument Document { get { return solution_.Document; } }

        public PeakList SolutionPeakList { get { return solution_.SolutionPeakList; } }

        public ms_denovo_params DeNovoParameters { get { return solution_.DeNovoParameters; } }

        public PurifierIonSeriesCollection SelectedSeries { get { return solution_.SelectedSeries; } set { solution_.SelectedSeries = value; } }

        public DeNovoSearch DeNovoSearch { get { return solution_.DeNovoSearch; } }
        #endregion

        #region IDisposable Support
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                solution_ = null;
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
