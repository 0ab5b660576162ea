using System.Linq;

using quasanix.msparser;

using quasanix.purifier_api;
using quasanix.purifier_api.Protein;

using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using System.Windows;
using quasanix.purifier.gui.Utilities;
using System.Windows.Controls;
using System.Windows.Forms;

namespace quasanix.purifier.gui.Trees
{
    /// <summary>
    /// Class used to represent protein groupings in the protein explorer tree
    /// </summary>
    class ProteinsTreeProteinGroupingNode : PurifierNode
    {
        internal bool IsSameset { get; private set; }
        internal ProteinsTreeProteinNode ParentProteinNode { get; private set; }

        private bool disposedValue_;


        /// <summary>
        /// Constructor for ProteinsTreeProteinGroupingNode.
        /// </summary>
        /// <param name="parent">The parent protein node</param>
        /// <param name="sameset">true if the groupings are are samesets, false for subsets.</param>
        internal ProteinsTreeProteinGroupingNode(ProteinsTreeProteinNode parent, bool sameset)
        {
            IsSameset = sameset;
            ParentProteinNode = parent;
            HasChildren = true;
            ImageId = (IsSameset ? 17 : 18);
            this[0] = IsSameset ? resources.Trees.IDS_SAMESET : resources.Trees.IDS_SUBSET;
            // With a protein summary the groupings are filled in at once without visual expansion;
            // otherwise they load when the user expands.
            if (parent.Search.ProteinSummary != null)
            {
                SilentlyExpand();
            }
        }


        /// <summary>
        /// Executes the 'node expand' action.
        /// </summary>
        /// <param name="args">Node expansion event arguments.</param>
        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            if (NodesCount > 0)
            {
                return;
            }
            PurifierProteinMascot protein_grouping;
            // A non-Mascot parent protein becomes null here and is still passed to the manager.
            PurifierProteinMascot protein = (ParentProteinNode.Protein as PurifierProteinMascot);
            Search search = ParentProteinNode.Search;
            // Grouping indexes start at 1 and are read until the manager returns null, so an empty
            // group adds no children.
            int count = 1;
            while ((protein_grouping = (IsSameset ? 
                search.ProteinsManager.GetNextSimilarProteinOf(protein, count)
                :
                search.ProteinsManager.GetNextSubsetProteinOf(protein, count)
                ))
                    != null)
            {
                AddChildNode(new ProteinsTreeProteinNode(protein_grouping, search, true));
                count++;
            }
        }


        /// <summary>
        /// Determines if the node is from project manager.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <returns>true if node is from project manager, false otherwise.</returns>
        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return ParentProteinNode.IsNodeFromProjectManager(manager);
        }


        /// <summary>
        /// Gets the node's id.
        /// </summary>
        /// <returns>The node's id.</returns>
        public override string GetNodeId()
        {
            // The id only adds the sameset flag, so sameset and subset nodes under one protein
            // stay distinct.
            return string.Format("{0}_{1}", ParentProteinNode.GetNodeId(), IsSameset);
        }


        #region IDispose Support

        /// <summary>
        /// Releases the unmanaged resources used by the
        /// <see cref="T:quasanix.purifier.gui.Trees.ProteinsTreeProteinGroupingNode"/>.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged
        /// resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Dispose does not set disposedValue_, so the parent is cleared on every call.
            if (!disposedValue_)
            {
                ParentProteinNode = null;
            }
            base.Dispose(disposing);
        }


        #endregion

    }
}
