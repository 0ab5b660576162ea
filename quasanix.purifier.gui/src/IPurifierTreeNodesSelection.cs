using System.Collections.Generic;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// The selected nodes of an explorer tree (implemented by PurifierTreeNodesSelectionImpl).
    /// </summary>
    public interface IPurifierTreeNodesSelection : IEnumerable<IPurifierTreeNode>
    {
        IPurifierTreeNode this[int index] { get; }
        int Count { get; }
        void Clear();
        void Add(IPurifierTreeNode node);
        void Remove(IPurifierTreeNode node);
    }

    /// <summary>
    /// A WinForms tree node that can carry a checkbox (implemented by PurifierNode).
    /// </summary>
    public interface IPurifierTreeWinFormsCheckBoxNode
    {
        int? CheckBoxLeftPosition { get; set; }
        System.Windows.Forms.CheckBox CheckBox { get; }
    }

    /// <summary>
    /// A tree node that tells the painter which font and colour to draw its text in.
    /// </summary>
    public interface INodeRenderingHints
    {
        System.Drawing.Color FontForegroundColour { get; }
        System.Drawing.Font Font { get; }
    }

    /// <summary>
    /// A source tree node that stands for one data source.
    /// </summary>
    public interface IPurifierApiSourceNode
    {
        quasanix.purifier_api.ISource Source { get; }
    }
}
