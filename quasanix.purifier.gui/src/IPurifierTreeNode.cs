/*
 * Declares what a node of an explorer tree exposes to the trees, menus and managers that use it.
 * That covers navigation to its parent, its siblings and its children, and expanding or collapsing
 * it. It also covers adding, removing, clearing and sorting its children, and matching it against
 * a search. The declarations carry no behaviour of their own.
 */
using System.Collections.Generic;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier_api;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// A node of one of the explorer trees, as the trees, menus and managers see it
    /// (implemented by PurifierNode).
    /// </summary>
    public interface IPurifierTreeNode
    {
        /// <summary>
        /// Returns object rather than a node, so callers must cast whatever an index yields.
        /// </summary>
        object this[int index] { get; }
        bool HasChildren { get; set; }
        void Expand();
        void Collapse();
        bool Expanded { get; set; }
        IPurifierTreeNode ParentNode { get; }
        string GetNodeId();
        bool IsNodeFromProjectManager(IProjectManager manager);
        void AddChildNode(IPurifierTreeNode node);
        IPurifierGUIApplication Application { get; }
        bool CanExpandAll { get; }
        /// <summary>
        /// A caller that passes nothing gets collapseNode as true.
        /// </summary>
        void ClearChildNodes(bool collapseNode = true);
        void DoCollapseNode(TreeNodeExpansionEventArgs args);
        void DoExpandNode(TreeNodeExpansionEventArgs args);
        /// <summary>
        /// The constraint limits T to node types, so the result can be used as a node without a
        /// cast.
        /// </summary>
        T FindFirstParentNodeOfType<T>() where T : IPurifierTreeNode;
        IEnumerable<IPurifierTreeNode> GetNodes();
        IProjectDocumentNode GetProjectDocumentNode();
        object GetTooltip();
        bool IsCheckBoxNode { get; }
        bool Matches(string searchString);
        int NodesCount { get; }
        IPurifierTreeNode OlderSibling { get; }
        void RemoveChildNode(IPurifierTreeNode node);
        void SetExpanded(bool expanded);
        void SilentlyCollapse();
        void SilentlyExpand();
        void Sort(IComparer<IPurifierTreeNode> comparer);
        bool SuppressOnNotifyBeforeExpand { get; }
        IPurifierTreeNode YoungerSibling { get; }
    }
}
