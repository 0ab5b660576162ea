namespace quasanix.purifier.gui
{
    /// <summary>
    /// Layout of the source tree's node cells.
    /// </summary>
    public static class SourceTreeControl
    {
        /// <summary>
        /// Cell index of each value a source tree node shows; the tree has one column.
        /// </summary>
        public enum SourceTreeNodesIndex
        {
            DescriptionIndex = 0
        }
    }
}
