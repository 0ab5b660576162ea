using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier.gui.events;

using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Trees
{

    /// <include file='ProteinsTreeTextNode.cs.xml' path='docs/class[@name="ProteinsTreeTextNode"]/*'/>
    public class ProteinsTreeTextNode : PurifierNode
    {
        private string nodeid_;
        private string tooltip_;


        /// <summary>
        /// Constructor for ProteinsTreeTextNode.
        /// </summary>
        /// <param name="text">The text.</param>
        public ProteinsTreeTextNode(string text)
        {

            this[0] = text;
            ImageId = 35;
        }


        /// <summary>
        /// Sets a tooltip.
        /// </summary>
        /// <param name="tooltip">The tooltip.</param>
        public void SetTooltip(string tooltip)
        {
            tooltip_ = tooltip;
        }


        /// <summary>
        /// Executes the 'node collapse' action.
        /// </summary>
        /// <param name="args">Node expansion event arguments.</param>
        public override void DoCollapseNode(TreeNodeExpansionEventArgs args)
        {
        }


        /// <summary>
        /// Determines if the node is from project manager.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <returns>true if node is from project manager, false otherwise.</returns>
        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            ProteinsTreeProjectDocumentNode pnode = this.FindFirstParentNodeOfType<ProteinsTreeProjectDocumentNode>();

            return (pnode != null) && (pnode.IsNodeFromProjectManager(manager));
        }


        /// <summary>
        /// Gets the node's id.
        /// </summary>
        /// <returns>The node's id.</returns>
        public override string GetNodeId()
        {
            // The id combines the text with the owning document's id and is cached once that
            // document is found.
            if (nodeid_.IsNullOrWhiteSpace())
            {
                ProteinsTreeProjectDocumentNode pnode = this.FindFirstParentNodeOfType<ProteinsTreeProjectDocumentNode>();
                if (pnode != null)
                {
                    nodeid_ = string.Format("{0} {1}", this[0], pnode.GetNodeId());
                }
                else
                {
                    // Without a document parent only the text is returned, and nothing is cached,
                    // so a later call can still build the full id.
                    return this[0].ToString();
                }
            }
            return nodeid_;
        }


        /// <summary>
        /// Gets the tooltip.
        /// </summary>
        /// <returns>The tooltip.</returns>
        public override object GetTooltip()
        {
            // Blank or whitespace tooltips fall back to the base tooltip.
            if (!tooltip_.IsNullOrWhiteSpace())
            {
                return tooltip_;
            }
            return base.GetTooltip();
        }
    }
}
