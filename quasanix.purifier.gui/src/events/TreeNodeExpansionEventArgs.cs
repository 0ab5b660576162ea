using System.Collections.Generic;
using System.Diagnostics;


namespace quasanix.purifier.gui.events
{
    /// <summary>
    /// Event args when node is expanding in the tree
    /// </summary>
    public class TreeNodeExpansionEventArgs : NodeEventArgs
    {
        private bool expanding_;
        public bool Expanding 
        { 
            get { return expanding_; } 
        }

        /// <summary>
        /// Indicates if expanding was from a mouse click action
        /// </summary>
        public bool IsFromMouseClick { get; private set; }

        /// <summary>
        /// Optional. A null value leaves the order of the children as it is.
        /// </summary>
        private IComparer<IPurifierTreeNode> m_sortHandler = null;
        /// <summary>
        /// Handle details on sorting the expanded TreeNode
        /// </summary>
        public IComparer<IPurifierTreeNode> SortHandler
        {
            get { return m_sortHandler; }
            set { m_sortHandler = value; }
        }

        /// <summary>
        /// Constructor. Logs information about the node
        /// </summary>
        /// <param name="node">Node that raised the event.</param>
        public TreeNodeExpansionEventArgs(IPurifierTreeNode node, bool expanding) 
            : base(node)
        {
            expanding_ = expanding;

            // Whether the expansion came from a mouse click is found by checking the call stack
            // for an OnMouseClick(MouseEventArgs) frame. Renaming that handler, or inlining it,
            // would make this always false.
            foreach (StackFrame st in new StackTrace().GetFrames())
            {
                if (st.GetMethod().ToString().Contains("OnMouseClick(System.Windows.Forms.MouseEventArgs)"))
                {
                    IsFromMouseClick = true;

                    break;
                }
            }
        }
    }
}
