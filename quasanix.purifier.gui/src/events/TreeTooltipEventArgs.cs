namespace quasanix.purifier.gui.events
{
    /// <summary>
    /// Triggered when tooltip is requested using the keyboard
    /// </summary>
    public class TreeTooltipEventArgs : NodeEventArgs
    {
        private bool hide_;

        /// <summary>
        /// Indicates whether to hide the tooltip, else the tooltip will be displayed.
        /// </summary>
        public bool Hide { get { return hide_; } }

        /// <summary>
        /// Pass bHide true to dismiss the tooltip and false to show it.
        /// </summary>
        public TreeTooltipEventArgs(IPurifierTreeNode node, bool bHide)
            : base(node)
        {
            hide_ = bHide;
        }
    }
}
