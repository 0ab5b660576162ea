/*
 * Matches tree nodes to a given search: a node is the target when it is a search result node for
 * that search, and its subtree is worth descending into only when it belongs to the same project
 * manager as the search.
 */
using quasanix.purifier_api;
using IProjectManager = quasanix.purifier_api.IProjectManager;

namespace quasanix.purifier.gui
{
    class SearchResultSearchHandler
    {
        internal Search Search { get; set; }

        internal bool IsSearchNode(IPurifierTreeNode node, out bool couldBeAncestor)
        {
            couldBeAncestor = node.GetProjectDocumentNode().ProjectDocument.ProjectManager == Search.ProjectManager;
            return node is PeakListTreeSearchResultNode && (node as PeakListTreeSearchResultNode).Search == Search;
        }
    }
}
