/*
 * Predicates used while searching the tree for a given peptide: one matches its Mascot peptide
 * node, the other the search result node for its query. Both report through couldBeAncestor
 * whether the search should keep descending below a node that does not match.
 */
using quasanix.purifier_api.Peptide;
using IProjectManager = quasanix.purifier_api.IProjectManager;

namespace quasanix.purifier.gui
{
    class PeptideSearchHandler
    {
        internal IPurifierPeptide Peptide { get; set; }

        internal bool IsTargetNode(IPurifierTreeNode node, out bool couldBeAncestor)
        {
            // A matching node reports true; a node that does not match is pruned only by
            // checkCouldBeAncestor.
            couldBeAncestor = true;

            bool found = node is PeakListTreeMascotPeptideNode && (node as PeakListTreeMascotPeptideNode).ToPeptide() == Peptide;

            if (!found)
                couldBeAncestor = checkCouldBeAncestor(node);

            return found;
        }

        internal bool IsParentNode(IPurifierTreeNode node, out bool couldBeAncestor)
        {
            couldBeAncestor = true;

            bool found = node is PeakListTreeSearchResultNode && (node as PeakListTreeSearchResultNode).Query == Peptide.Query;

            if (!found)
                couldBeAncestor = checkCouldBeAncestor(node);

            return found;
        }

        /// <summary>
        /// Only a peak list node can be ruled out, and only when the peptide carries a peak list ID
        /// that differs from the node's index; any other node could still lead to the target.
        /// </summary>
        private bool checkCouldBeAncestor(IPurifierTreeNode node)
        {
            if (node is PeakListTreePeakListNode)
            {
                if (Peptide.PeakListId.HasValue)
                {
                    if ((node as PeakListTreePeakListNode).PeakListIndex != Peptide.PeakListId.Value)
                        return false;
                }
            }

            return true;
        }
    }
}
