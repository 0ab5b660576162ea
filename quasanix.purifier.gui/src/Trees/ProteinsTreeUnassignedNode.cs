using System.Linq;

using quasanix.purifier_api;

using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;

namespace quasanix.purifier.gui.Trees
{
    /// <include file='ProteinsTreeUnassignedNode.cs.xml' path='docs/class[@name="ProteinsTreeUnassignedNode"]/*'/>
    public class ProteinsTreeUnassignedNode : PurifierNode
    {

        /// <value> A value indicating whether this node can expand all. </value>
        public override bool CanExpandAll
        {
            get
            {
                return NodesCount > 0;
            }
        }


        private bool disposedValue_;

        /// <value> The search. </value>
        public Search Search { get; private set; }


        /// <summary>
        /// Constructor for ProteinsTreeUnassignedNode.
        /// </summary>
        /// <param name="search">The search.</param>
        public ProteinsTreeUnassignedNode(Search search)
        {
            Search = search;
            // The node shows an expander only when unassigned queries are set to load.
            HasChildren = Search.SearchDisplaySettings.IsLoadUnassigned;
            ImageId = 14;
            this[0] = resources.Trees.IDS_UNASSIGNED;
        }


        /// <summary>
        /// Determines if the node is from project manager.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <returns>true if node is from project manager, false otherwise.</returns>
        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return (Search.ProjectManager == manager);
        }


        /// <summary>
        /// Gets the node's id.
        /// </summary>
        /// <returns>The node's id.</returns>
        public override string GetNodeId()
        {
            // The id depends on the search object's hash code, so it holds only while that search
            // instance lives.
            return string.Format("Unassigned_{0}", Search.GetHashCode());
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
            if (Search.SearchDisplaySettings.IsLoadUnassigned)
            {
                // Loading is delegated to the document's handler; with no handler registered the
                // node stays empty.
                GUIProjectDocument projectdocument = GetProjectDocumentNode().ProjectDocument;
                if (projectdocument.LoadUnassignedListPeptideNodesHandler != null)
                {
                    projectdocument.LoadUnassignedListPeptideNodesHandler(this);
                }
            }
        }


        #region IDispose Support

        /// <summary>
        /// Releases the unmanaged resources used by the
        ///  <see cref="T:quasanix.purifier.gui.Trees.ProteinsTreeUnassignedNode"/>.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged
        /// resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                Search = null;
            }
            base.Dispose(disposing);
        }


        #endregion


    }
}
