// Stand-in for DevExpress.Xpf.Grid (data grid, table view, tree list and their columns, hit
// information and events). The controls derive from WPF's Control/FrameworkContentElement and hold
// the rows they are given; the suite's row rendering and virtualisation are not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.Utils;

namespace DevExpress.Xpf.Grid
{
	public enum TableViewHitTest { None, ColumnFilterButton }

	/// <summary>A column's description: field, header, sorting and the grid it belongs to.</summary>
	public abstract class ColumnBase : FrameworkContentElement
	{
		public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(ColumnBase));
		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ColumnBase));
		public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(ColumnBase), new PropertyMetadata(true));
		public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridColumnWidth), typeof(ColumnBase), new PropertyMetadata(new GridColumnWidth(double.NaN)));
		public string FieldName { get { return (string)GetValue(FieldNameProperty); } set { SetValue(FieldNameProperty, value); } }
		public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
		public bool Visible { get { return (bool)GetValue(VisibleProperty); } set { SetValue(VisibleProperty, value); } }
		public GridColumnWidth Width { get { return (GridColumnWidth)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
		public bool ReadOnly { get; set; }
		public DefaultBoolean AllowSorting { get; set; } = DefaultBoolean.Default;
		public DefaultBoolean AllowMoving { get; set; } = DefaultBoolean.Default;
		public static readonly DependencyProperty ShowInColumnChooserProperty = DependencyProperty.Register("ShowInColumnChooser", typeof(bool), typeof(ColumnBase), new PropertyMetadata(true));
		public bool ShowInColumnChooser { get { return (bool)GetValue(ShowInColumnChooserProperty); } set { SetValue(ShowInColumnChooserProperty, value); } }
		public bool IsSorted { get { return SortOrder != ColumnSortOrder.None; } }
		public ColumnSortOrder SortOrder { get; set; }
		public ColumnSortMode SortMode { get; set; }
		public UnboundColumnType UnboundType { get; set; }
		public Style CellStyle { get; set; }
		public object EditSettings { get; set; }
		public System.Windows.Data.BindingBase Binding { get; set; }
		public double MinWidth { get; set; }
		/// <summary>
		/// Gives back the Width setting, NaN unless one was set, where DevExpress reports the width
		/// the column was laid out at.
		/// </summary>
		public double ActualWidth { get { return Width.Value; } }
		public DataControlBase OwnerControl { get; internal set; }
	}

	/// <summary>A column's width in pixels; a plain number converts to it.</summary>
	public struct GridColumnWidth
	{
		public GridColumnWidth(double value) { Value = value; }
		public double Value { get; }
		public static implicit operator GridColumnWidth(double value) { return new GridColumnWidth(value); }
		public override string ToString() { return Value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
	}
	public class GridColumn : ColumnBase
	{
		public GridColumn() { }
	}
	public class TreeListColumn : ColumnBase { }

	/// <summary>The columns of a grid; adding a column attaches it to the grid.</summary>
	public class GridColumnCollection : ObservableCollection<GridColumn>
	{
		readonly DataControlBase owner_;
		public GridColumnCollection(DataControlBase owner) { owner_ = owner; }
		protected override void InsertItem(int index, GridColumn item) { base.InsertItem(index, item); if (item != null) item.OwnerControl = owner_; }
		public GridColumn this[string fieldName] { get { foreach (var c in this) if (c.FieldName == fieldName) return c; return null; } }
	}
	public class TreeListColumnCollection : ObservableCollection<TreeListColumn> { }

	public class FormatCondition : DependencyObject
	{
		public string FieldName { get; set; }
		public string Expression { get; set; }
		public object Value1 { get; set; }
		public object Value2 { get; set; }
		public DevExpress.Xpf.Core.ConditionalFormatting.Format Format { get; set; }
	}
	public class FormatConditionCollection : ObservableCollection<FormatCondition> { }

	public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
	public class CustomColumnDisplayTextEventArgs : EventArgs
	{
		public CustomColumnDisplayTextEventArgs(ColumnBase column, int rowHandle, object value, string displayText)
		{
			Column = column; RowHandle = rowHandle; Value = value; DisplayText = displayText;
		}
		public ColumnBase Column { get; private set; }
		public int RowHandle { get; private set; }
		public object Value { get; private set; }
		public object Row { get; set; }
		public string DisplayText { get; set; }
	}

	public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);
	public class SelectedItemChangedEventArgs : RoutedEventArgs
	{
		public SelectedItemChangedEventArgs(object oldItem, object newItem) { OldItem = oldItem; NewItem = newItem; }
		public object OldItem { get; private set; }
		public object NewItem { get; private set; }
	}

	public class GridColumnDataEventArgs : EventArgs
	{
		public GridColumnDataEventArgs(GridColumn column, int listSourceRowIndex, object value, bool isGetData)
		{
			Column = column; ListSourceRowIndex = listSourceRowIndex; Value = value; IsGetData = isGetData;
		}
		public GridColumn Column { get; private set; }
		public int ListSourceRowIndex { get; private set; }
		public GridControl Source { get; set; }
		public object Value { get; set; }
		public bool IsGetData { get; private set; }
	}
	public delegate void GridColumnDataEventHandler(object sender, GridColumnDataEventArgs e);

	public class CustomColumnSortEventArgs : EventArgs
	{
		public CustomColumnSortEventArgs(GridColumn column, object value1, object value2, ColumnSortOrder sortOrder)
		{
			Column = column; Value1 = value1; Value2 = value2; SortOrder = sortOrder;
		}
		public GridColumn Column { get; private set; }
		public object Value1 { get; private set; }
		public object Value2 { get; private set; }
		public ColumnSortOrder SortOrder { get; private set; }
		public int Result { get; set; }
		public bool Handled { get; set; }
	}
	public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

	/// <summary>Base of the grid and tree list: rows, columns, selection and view.</summary>
	public abstract class DataControlBase : Control
	{
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(DataControlBase));
		public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(DataControlBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DataControlBase)d).OnSelectedItemChanged(e)));
		public const int InvalidRowHandle = int.MinValue;

		public object ItemsSource { get { return GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
		public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
		public bool AutoGenerateColumns { get; set; }
		/// <summary>
		/// Counts every item of the items source, whereas DevExpress counts only the rows shown
		/// after filtering and grouping; FilterString is not applied here.
		/// </summary>
		public int VisibleRowCount { get { return Rows.Count; } }

		public event SelectedItemChangedEventHandler SelectedItemChanged;
		void OnSelectedItemChanged(DependencyPropertyChangedEventArgs e) { SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(e.OldValue, e.NewValue)); }

		/// <summary>The rows of the items source, in order; a row handle is the index into it.</summary>
		protected IList Rows
		{
			get
			{
				IList list = ItemsSource as IList;
				if (list != null) return list;
				var rows = new List<object>();
				IEnumerable e = ItemsSource as IEnumerable;
				if (e != null) foreach (object o in e) rows.Add(o);
				return rows;
			}
		}
		public object GetRow(int rowHandle) { IList rows = Rows; return rowHandle >= 0 && rowHandle < rows.Count ? rows[rowHandle] : null; }
		/// <summary>
		/// Returns at most one handle, the source index of SelectedItem, whereas DevExpress returns
		/// the handle of every selected row when multiple selection is on.
		/// </summary>
		public int[] GetSelectedRowHandles()
		{
			int index = Rows.IndexOf(SelectedItem);
			return index < 0 ? new int[0] : new[] { index };
		}
		public void UnselectAll() { SelectedItem = null; }
		public object GetCellValue(int rowHandle, string fieldName)
		{
			object row = GetRow(rowHandle);
			if (row == null || fieldName == null) return null;
			PropertyDescriptor p = TypeDescriptor.GetProperties(row)[fieldName];
			return p != null ? p.GetValue(row) : null;
		}
	}

	[ContentProperty("Columns")]
	public class GridControl : DataControlBase
	{
		readonly GridColumnCollection columns_;
		DataViewBase view_;
		public GridControl() { columns_ = new GridColumnCollection(this); View = new TableView(); }
		public GridColumnCollection Columns { get { return columns_; } }
		public DataViewBase View { get { return view_; } set { view_ = value; if (value != null) value.DataControl = this; } }
		public DetailDescriptorBase DetailDescriptor { get; set; }
		public string FilterString { get; set; }
		/// <summary>The detail grid shown for a master row: none until the row is expanded in a view.</summary>
		public DataControlBase GetDetail(int rowHandle) { return null; }
		public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
		public event GridColumnDataEventHandler CustomUnboundColumnData;
		public event CustomColumnSortEventHandler CustomColumnSort;
		/// <summary>
		/// Expands nothing here: it returns true for any in-range handle, and IsMasterRowExpanded
		/// stays false, unlike DevExpress, which opens the row's detail grid.
		/// </summary>
		public bool ExpandMasterRow(int rowHandle) { return GetRow(rowHandle) != null; }
		public bool IsMasterRowExpanded(int rowHandle) { return false; }
	}

	[ContentProperty("Columns")]
	public class TreeListControl : DataControlBase
	{
		readonly TreeListColumnCollection columns_ = new TreeListColumnCollection();
		DataViewBase view_;
		public TreeListColumnCollection Columns { get { return columns_; } }
		public DataViewBase View { get { return view_; } set { view_ = value; if (value != null) value.DataControl = this; } }
	}

	public abstract class DetailDescriptorBase : FrameworkContentElement { }
	/// <summary>Shows a nested grid as the detail of a master row.</summary>
	[ContentProperty("DataControl")]
	public class DataControlDetailDescriptor : DetailDescriptorBase
	{
		public DataControlBase DataControl { get; set; }
		/// <summary>The binding, against the master row, that gives the detail grid its rows.</summary>
		public System.Windows.Data.BindingBase ItemsSourceBinding { get; set; }
	}

	/// <summary>The layout of a grid's rows: selection, focus, column headers.</summary>
	public abstract class DataViewBase : Control
	{
		public static readonly DependencyProperty FocusedRowHandleProperty = DependencyProperty.Register("FocusedRowHandle", typeof(int), typeof(DataViewBase));
		public DataControlBase DataControl { get; internal set; }
		public int FocusedRowHandle { get { return (int)GetValue(FocusedRowHandleProperty); } set { SetValue(FocusedRowHandleProperty, value); } }
		public bool ShowColumnHeaders { get; set; } = true;
		public bool ShowIndicator { get; set; } = true;
		public bool AllowSorting { get; set; } = true;
		public IList<ColumnBase> VisibleColumns
		{
			get
			{
				var result = new List<ColumnBase>();
				GridControl grid = DataControl as GridControl;
				if (grid != null) foreach (var c in grid.Columns) if (c.Visible) result.Add(c);
				TreeListControl tree = DataControl as TreeListControl;
				if (tree != null) foreach (var c in tree.Columns) if (c.Visible) result.Add(c);
				return result;
			}
		}
		public void BestFitColumns() { }
		public void ScrollIntoView(int rowHandle) { }
		public void ScrollIntoView(object row) { }
	}

	public class TableViewHitInfo
	{
		public TableViewHitInfo(TableViewHitTest hitTest, int rowHandle, ColumnBase column) { HitTest = hitTest; RowHandle = rowHandle; Column = column; }
		public TableViewHitTest HitTest { get; private set; }
		public int RowHandle { get; private set; }
		public ColumnBase Column { get; private set; }
	}

	public class TableView : DataViewBase
	{
		public FormatConditionCollection FormatConditions { get; } = new FormatConditionCollection();
		/// <summary>The visible grid columns, in order.</summary>
		public new IList<GridColumn> VisibleColumns
		{
			get
			{
				var result = new List<GridColumn>();
				foreach (ColumnBase c in base.VisibleColumns) { GridColumn g = c as GridColumn; if (g != null) result.Add(g); }
				return result;
			}
		}
		/// <summary>What lies under a point: without a row layout, nothing but the data area.</summary>
		public TableViewHitInfo CalcHitInfo(DependencyObject d) { return new TableViewHitInfo(TableViewHitTest.None, DataControlBase.InvalidRowHandle, null); }
		/// <summary>
		/// Like the overload above, this reports nothing under any point (no hit, invalid row, no
		/// column), unlike DevExpress, which finds the row and column there.
		/// </summary>
		public TableViewHitInfo CalcHitInfo(Point p) { return new TableViewHitInfo(TableViewHitTest.None, DataControlBase.InvalidRowHandle, null); }
		public void AddFormatCondition(FormatCondition condition) { FormatConditions.Add(condition); }
		public void ClearFormatConditionsFromAllColumns() { FormatConditions.Clear(); }
	}

	public class TreeListView : DataViewBase
	{
		public string KeyFieldName { get; set; }
		public string ParentFieldName { get; set; }
		public string CheckBoxFieldName { get; set; }
		public bool AutoExpandAllNodes { get; set; }
		public bool ShowCheckboxes { get; set; }
	}

	public abstract class CellEditorBase : Control
	{
		public static readonly DependencyProperty IsFocusedCellProperty = DependencyProperty.Register("IsFocusedCell", typeof(bool), typeof(CellEditorBase));
		public bool IsFocusedCell { get { return (bool)GetValue(IsFocusedCellProperty); } set { SetValue(IsFocusedCellProperty, value); } }
	}
	public abstract class LightweightCellEditorBase : CellEditorBase { }
	public class LightweightCellEditor : LightweightCellEditorBase { }
}

namespace DevExpress.Xpf.Grid.TreeList.Internal
{
	/// <summary>Stand-in placeholder: the desktop program only names this namespace in a using.</summary>
	public class TreeListNodeIterator { }
}
