/*
 * Names the explorer trees and declares how the rest of the GUI handles them. TreeType_e tags each
 * tree, and IPurifierTree provides focus, selection, search, node lookup and project-document
 * updates. IPurifierWinFormsTree adds layout and redraw control for a tree hosted in a
 * WindowsFormsHost.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms.Integration;
using quasanix.purifier.gui.Lib;
using quasanix.purifier_api;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Which explorer tree a tree is.
    /// </summary>
    public enum TreeType_e
    {
        /// <summary>
        /// Unknown comes first, so it is 0, the value of an unset TreeType_e.
        /// </summary>
        Unknown,
        PeptideTree,
        Source,
        /// <summary>
        /// SourceTree is an alias with Source's value, so the two compare equal; Precursor then
        /// continues from it as Source plus one.
        /// </summary>
        SourceTree = Source,
        Precursor,
        PeakList,
        Proteins,
        Searches,
        Calculator,
        HistoryTree
    }

    /// <summary>
    /// An explorer tree, as the managers, menus and nodes see it (implemented by PurifierTree).
    /// </summary>
    public interface IPurifierTree
    {
        bool Visible { get; }
        TreeType_e TreeType { get; }
        GUIProjectDocument ActiveProjectDocument { get; }
        IProjectManager ActiveProjectManager { get; }
        void EnsureVisible(IPurifierTreeNode node);
        IPurifierTreeNode FocusedTreeNode { get; set; }
        IEnumerable<IPurifierTreeNode> GetNodes();
        List<IPurifierTreeNode> GetNodesList();
        IPurifierTreeNode HiddenSelectedNode { get; set; }
        IPurifierTreeNode HitNode { get; }
        bool IsNodeChild(IPurifierTreeNode node);
        int NodesCount { get; }
        void RemoveNode(IPurifierTreeNode node);
        void ReplaceTreeWithScreenShot();
        void RestoreTreeFromScreenShot();
        /// <summary>
        /// Returns a nullable bool alongside the matching node; startNode defaults to null and
        /// expand defaults to false.
        /// </summary>
        bool? SearchTree(string searchString, out IPurifierTreeNode matchingNode, IPurifierTreeNode startNode = null, bool expand = false);
        void SelectNode(IPurifierTreeNode selectedNode);
        IPurifierTreeNodesSelection SelectedNodes { get; }
        void SuppressOnAfterSelect(IPurifierTreeNode node);
        UIElement TreeUIElement { get; }
        void UpdateProjectDocumentNodes(GUIProjectDocument document);
    }

    /// <summary>
    /// The WinForms side of an explorer tree hosted in a WindowsFormsHost (implemented by PurifierTree).
    /// </summary>
    public interface IPurifierWinFormsTree : IPurifierTree
    {
        void DoMouseEventReset();
        /// <summary>
        /// visibleNodeCount is optional and is null when a caller leaves it out.
        /// </summary>
        void RecalcLayout(int? visibleNodeCount = null);
        WindowsFormsHost WfhTree { get; }
        void Refresh();
        Microsoft.DwayneNeed.Interop.AirspaceDecorator AirspaceDecorator { get; }
        void SuspendLayout();
        void ResumeLayout();
        void BeginUpdate();
        void EndUpdate();
    }
}
