namespace quasanix.purifier.gui
{
    /// <summary>
    /// This interface describes everything that a project node must have in order for the tree view
    /// to show it as a project
    /// </summary>
    public interface IProjectDocumentNode
    {
        /// <summary>
        /// The tree view reads the project through this getter to show a node as a project.
        /// </summary>
        quasanix.purifier.gui.Lib.GUIProjectDocument ProjectDocument
        {
            get;
        }

        /// <summary>
        /// The node's child nodes.
        /// </summary>
        System.Collections.Generic.IEnumerable<IPurifierTreeNode> GetNodes();
    }
}
