// Stand-in for the CommonTools WinForms tree-list control: a tree of nodes with columns, selection,
// expansion and the painter and option objects the desktop program subclasses or sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CommonTools
{
	public class TreeListColumn
	{
		public TreeListColumn(string fieldname) { Fieldname = fieldname; Caption = fieldname; }
		public TreeListColumn(string fieldname, string caption) { Fieldname = fieldname; Caption = caption; }
		public TreeListColumn(string fieldname, string caption, int width) : this(fieldname, caption) { Width = width; }
		public string Fieldname { get; private set; }
		public string Caption { get; set; }
		public int Width { get; set; } = 50;
		public int Index { get; internal set; }
		/// <summary>Where the column was last laid out, in control coordinates.</summary>
		public Rectangle CalculatedRect { get; set; }
	}

	public class TreeListColumnCollection : List<TreeListColumn>
	{
		public new void Add(TreeListColumn column) { column.Index = Count; base.Add(column); }
		public new void AddRange(IEnumerable<TreeListColumn> columns) { foreach (TreeListColumn c in columns) Add(c); }
		public ColumnHeaderPainter Painter { get; set; } = new ColumnHeaderPainter();
		public ColumnsOptions Options { get; } = new ColumnsOptions();
		/// <summary>The columns shown, in order (every column; the stand-in hides none).</summary>
		public TreeListColumn[] VisibleColumns { get { return ToArray(); } }
	}

	public static class TreeList
	{
		/// <summary>How a cell's text is laid out.</summary>
		public class TextFormatting
		{
			public Padding Padding { get; set; } = new Padding(1, 0, 1, 0);
			public Color ForeColor { get; set; } = SystemColors.ControlText;
			public ContentAlignment TextAlignment { get; set; } = ContentAlignment.MiddleLeft;
			public TextFormatFlags GetFormattingFlags()
			{
				TextFormatFlags flags = TextFormatFlags.SingleLine;
				switch (TextAlignment)
				{
					case ContentAlignment.MiddleCenter: case ContentAlignment.TopCenter: case ContentAlignment.BottomCenter: flags |= TextFormatFlags.HorizontalCenter; break;
					case ContentAlignment.MiddleRight: case ContentAlignment.TopRight: case ContentAlignment.BottomRight: flags |= TextFormatFlags.Right; break;
				}
				switch (TextAlignment)
				{
					case ContentAlignment.MiddleLeft: case ContentAlignment.MiddleCenter: case ContentAlignment.MiddleRight: flags |= TextFormatFlags.VerticalCenter; break;
					case ContentAlignment.BottomLeft: case ContentAlignment.BottomCenter: case ContentAlignment.BottomRight: flags |= TextFormatFlags.Bottom; break;
				}
				return flags;
			}
		}
	}

	/// <summary>A node: one value per column, child nodes, and its place among its siblings.</summary>
	public class Node
	{
		object[] data_ = new object[0];
		NodeCollection nodes_;
		bool hasChildren_;
		public Node() { }
		public object this[int index]
		{
			get { return index < data_.Length ? data_[index] : null; }
			set { if (index >= data_.Length) Array.Resize(ref data_, index + 1); data_[index] = value; }
		}
		public NodeCollection Nodes { get { if (nodes_ == null) nodes_ = new NodeCollection(this); return nodes_; } }
		/// <summary>The text of the first column.</summary>
		public string Text { get { return this[0] as string; } set { this[0] = value; } }
		public NodeCollection Owner { get; internal set; }
		public Node Parent { get { return Owner != null ? Owner.OwnerNode : null; } }
		public int Index { get { return Owner != null ? Owner.IndexOf(this) : -1; } }
		public Node PrevSibling { get { int i = Index; return i > 0 ? Owner[i - 1] : null; } }
		public Node NextSibling { get { int i = Index; return i >= 0 && i < Owner.Count - 1 ? Owner[i + 1] : null; } }
		public bool HasChildren { get { return hasChildren_ || (nodes_ != null && nodes_.Count > 0); } set { hasChildren_ = value; } }
		public bool Expanded { get; set; }
		public int ImageId { get; set; } = -1;
		public object Tag { get; set; }
		public int Level { get { int level = 0; for (Node p = Parent; p != null; p = p.Parent) level++; return level; } }
		/// <summary>The node's place in the tree: its index under each ancestor from the root down, joined by ':'.</summary>
		public string GetId() { return Parent != null ? Parent.GetId() + ":" + Index : Index.ToString(); }
		public TreeListView OwnerView
		{
			get
			{
				Node root = this;
				while (root.Parent != null) root = root.Parent;
				return root.Owner != null ? root.Owner.OwnerView : null;
			}
		}
		/// <summary>Expands the node; the tree is asked first (OnNotifyBeforeExpand) so it can fill the children.</summary>
		public void Expand()
		{
			if (Expanded) return;
			TreeListView view = OwnerView;
			if (view != null) view.OnNotifyBeforeExpand(this, true);
			Expanded = true;
		}
		public void Collapse()
		{
			if (!Expanded) return;
			TreeListView view = OwnerView;
			if (view != null) view.OnNotifyBeforeExpand(this, false);
			Expanded = false;
		}
		/// <summary>Lets go of the node's children and takes it out of its collection, so nothing holds it any more.</summary>
		public void ClearNodeForDestruction()
		{
			if (nodes_ != null) nodes_.Clear();
			if (Owner != null) Owner.Remove(this);
			Tag = null;
		}
	}

	/// <summary>The children of a node, or the root nodes of a tree.</summary>
	public class NodeCollection : IEnumerable<Node>
	{
		readonly List<Node> list_ = new List<Node>();
		internal NodeCollection(Node owner) { OwnerNode = owner; }
		internal NodeCollection(TreeListView owner) { OwnerView = owner; }
		public Node OwnerNode { get; private set; }
		public TreeListView OwnerView { get; private set; }
		public int Count { get { return list_.Count; } }
		public Node this[int index] { get { return list_[index]; } }
		public Node FirstNode { get { return list_.Count > 0 ? list_[0] : null; } }
		public virtual void Add(Node node) { Detach(node); node.Owner = this; list_.Add(node); }
		public virtual void Insert(int index, Node node) { Detach(node); node.Owner = this; list_.Insert(index, node); }
		/// <summary>Inserts node after insertAfter, or first when insertAfter is not in the collection.</summary>
		public void InsertAfter(Node node, Node insertAfter) { Detach(node); Insert(list_.IndexOf(insertAfter) + 1, node); }
		public void EmptyCollection() { Clear(); }
		public virtual void Remove(Node node) { if (list_.Remove(node)) node.Owner = null; }
		public virtual void Clear() { foreach (Node n in list_) n.Owner = null; list_.Clear(); }
		public int IndexOf(Node node) { return list_.IndexOf(node); }
		public IEnumerator<Node> GetEnumerator() { return list_.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return list_.GetEnumerator(); }
		static void Detach(Node node) { if (node.Owner != null) node.Owner.Remove(node); }
	}

	/// <summary>The root nodes of a tree-list view.</summary>
	public class TreeListViewNodes : NodeCollection
	{
		internal TreeListViewNodes(TreeListView owner) : base(owner) { }
	}

	/// <summary>The selected nodes, in the order they were selected.</summary>
	public class NodesSelection : IEnumerable<Node>
	{
		readonly List<Node> list_ = new List<Node>();
		public int Count { get { return list_.Count; } }
		public Node this[int index] { get { return list_[index]; } }
		public void Add(object node) { Node n = node as Node; if (n != null && !list_.Contains(n)) list_.Add(n); }
		public void Remove(object node) { Node n = node as Node; if (n != null) list_.Remove(n); }
		public void Clear() { list_.Clear(); }
		public bool Contains(object node) { Node n = node as Node; return n != null && list_.Contains(n); }
		public IEnumerator<Node> GetEnumerator() { return list_.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return list_.GetEnumerator(); }
	}

	public class ViewOptions
	{
		public bool ShowPlusMinus { get; set; } = true;
		public bool ShowGridLines { get; set; } = true;
		public bool ShowHeader { get; set; } = true;
	}
	public class RowOptions
	{
		public bool ShowHeader { get; set; } = true;
		public int ItemHeight { get; set; } = 16;
	}
	public class ColumnsOptions
	{
		public int HeaderHeight { get; set; } = 18;
		public int LeftMargin { get; set; } = 5;
	}

	/// <summary>Draws a themed item background (selection, hot tracking).</summary>
	public class VisualStyleItemBackground
	{
		public enum Style { Normal, Active, Inactive }
		readonly Style style_;
		public VisualStyleItemBackground(Style style) { style_ = style; }
		public Color ActiveSelected { get; set; } = SystemColors.Highlight;
		public Color InactiveSelected { get; set; } = SystemColors.InactiveCaption;
		/// <summary>Fills the rectangle with the selection colour of the style.</summary>
		public void DrawBackground(Control owner, Graphics dc, Rectangle r)
		{
			using (var brush = new SolidBrush(style_ == Style.Inactive ? InactiveSelected : ActiveSelected)) dc.FillRectangle(brush, r);
		}
	}

	public class ColumnHeaderPainter
	{
		public ColumnHeaderPainter() { }
		public virtual void DrawHeaderFiller(Graphics dc, Rectangle r) { }
		public virtual void DrawHeader(Graphics dc, Rectangle cellRect, TreeListColumn column, TreeList.TextFormatting format, bool isHot)
		{
			TextRenderer.DrawText(dc, column.Caption, SystemFonts.DefaultFont, cellRect, format.ForeColor, format.GetFormattingFlags());
		}
	}

	public class RowPainter
	{
		public virtual void DrawHeader(Graphics dc, Rectangle r, bool isHot) { }
	}

	public class CellPainter
	{
		protected TreeListView m_owner;
		public CellPainter(TreeListView owner) { m_owner = owner; }
		public virtual void PaintCell(Graphics dc, Rectangle cellRect, Node node, TreeListColumn column, TreeList.TextFormatting format, object data)
		{
			if (data != null)
				TextRenderer.DrawText(dc, data.ToString(), m_owner.Font, cellRect, format.ForeColor, TextFormatFlags.EndEllipsis | format.GetFormattingFlags());
		}
		public virtual void DrawSelectionBackground(Graphics dc, Rectangle nodeRect, Node node)
		{
			if (m_owner.NodesSelection.Contains(node) || m_owner.FocusedNode == node)
				dc.FillRectangle(SystemBrushes.Highlight, nodeRect);
		}
		public virtual void PaintCellPlusMinus(Graphics dc, Rectangle glyphRect, Node node) { }
	}

	/// <summary>The tree-list control: columns, root nodes, focus and selection.</summary>
	public class TreeListView : Control
	{
		readonly TreeListViewNodes nodes_;
		readonly TreeListColumnCollection columns_ = new TreeListColumnCollection();
		readonly VScrollBar vScroll_ = new VScrollBar { Dock = DockStyle.Right, Visible = false };
		readonly HScrollBar hScroll_ = new HScrollBar { Dock = DockStyle.Bottom, Visible = false };
		readonly NodesSelection selection_ = new NodesSelection();
		Node focused_;
		int updateCount_;
		public TreeListView()
		{
			nodes_ = new TreeListViewNodes(this);
			Controls.Add(vScroll_);
			Controls.Add(hScroll_);
			CellPainter = new CellPainter(this);
			RowPainter = new RowPainter();
		}
		public TreeListViewNodes Nodes { get { return nodes_; } }
		protected VScrollBar VerticalScrollBar { get { return vScroll_; } }
		protected HScrollBar HorizontalScrollBar { get { return hScroll_; } }
		public TreeListColumnCollection Columns { get { return columns_; } }
		public NodesSelection NodesSelection { get { return selection_; } }
		public ViewOptions ViewOptions { get; } = new ViewOptions();
		public RowOptions RowOptions { get; } = new RowOptions();
		public ColumnsOptions ColumnsOptions { get { return columns_.Options; } }
		public CellPainter CellPainter { get; set; }
		public RowPainter RowPainter { get; set; }
		public ImageList Images { get; set; }
		public bool MultiSelect { get; set; } = true;
		/// <summary>The focused node; focusing a node makes it the only selected one.</summary>
		public Node FocusedNode
		{
			get { return focused_; }
			set
			{
				if (focused_ == value) return;
				focused_ = value;
				selection_.Clear();
				if (value != null) selection_.Add(value);
				OnAfterSelect(value);
				Invalidate();
			}
		}
		public virtual void OnNotifyBeforeExpand(Node node, bool expanding) { }
		protected virtual void OnAfterSelect(Node node) { }
		protected virtual void PaintImage(Graphics dc, Rectangle imageRect, Node node, Image image) { if (image != null) dc.DrawImage(image, imageRect); }
		/// <summary>The node under the mouse: without a row layout, none.</summary>
		public Node GetHitNode() { return null; }
		public Node CalcHitNode(Point mousePoint) { return null; }
		/// <summary>Width of the row header column: none when row headers are hidden.</summary>
		protected int RowHeaderWidth() { return RowOptions.ShowHeader ? RowHeaderColumnWidth : 0; }
		const int RowHeaderColumnWidth = 15;
		/// <summary>Horizontal indent of a node's content: one step per level below the roots.</summary>
		protected int GetIndentSize(Node node) { return node == null ? 0 : node.Level * IndentStep; }
		const int IndentStep = 16;
		/// <summary>The visible row under a point: rows of RowOptions.ItemHeight below the column headers, counted from the scroll position.</summary>
		protected int CalcHitRow(Point mousePoint)
		{
			int y = mousePoint.Y - (ViewOptions.ShowHeader ? Columns.Options.HeaderHeight : 0);
			if (y < 0 || RowOptions.ItemHeight <= 0) return -1;
			return y / RowOptions.ItemHeight + (vScroll_.Visible ? vScroll_.Value : 0);
		}
		public void EnsureVisible(Node node) { for (Node p = node != null ? node.Parent : null; p != null; p = p.Parent) p.Expand(); }
		public void RecalcLayout() { Invalidate(); }
		public void RecalcLayout(int visibleRowCount) { Invalidate(); }
		public void BeginUpdate() { updateCount_++; }
		public void EndUpdate() { if (updateCount_ > 0 && --updateCount_ == 0) Invalidate(); }
	}
}
