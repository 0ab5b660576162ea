// Stand-in for DevExpress.Xpf.Docking, DevExpress.Xpf.Docking.Base and DevExpress.Xpf.Layout.Core
// (the docking layout: panels, groups, MDI documents and their events). The items derive from
// WPF's ContentControl/Control; the real suite's docking, floating and MDI rendering is not rebuilt.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Layout.Core;

namespace DevExpress.Xpf.Layout.Core
{
	public enum DockType { None, Left, Top, Right, Bottom, Fill }
	public enum TabHeaderLayoutType { Trim, Scroll, MultiLine, Stretch }
}

namespace DevExpress.Xpf.Docking.Base
{
	public class ItemEventArgs : RoutedEventArgs
	{
		public ItemEventArgs(BaseLayoutItem item) { Item = item; }
		public BaseLayoutItem Item { get; private set; }
	}
	public class ItemCancelEventArgs : ItemEventArgs
	{
		public ItemCancelEventArgs(BaseLayoutItem item) : base(item) { }
		public bool Cancel { get; set; }
	}
	public class DockItemActivatedEventArgs : ItemEventArgs
	{
		public DockItemActivatedEventArgs(BaseLayoutItem item, BaseLayoutItem oldItem) : base(item) { OldItem = oldItem; }
		public BaseLayoutItem OldItem { get; private set; }
	}
	public class MDIItemActivatedEventArgs : ItemEventArgs
	{
		public MDIItemActivatedEventArgs(BaseLayoutItem item, BaseLayoutItem oldItem) : base(item) { OldItem = oldItem; }
		public BaseLayoutItem OldItem { get; private set; }
	}
	public class DockItemDockingEventArgs : ItemCancelEventArgs
	{
		public DockItemDockingEventArgs(BaseLayoutItem item, BaseLayoutItem dockTarget, DockType dockType) : base(item) { DockTarget = dockTarget; DockType = dockType; }
		public BaseLayoutItem DockTarget { get; private set; }
		public DockType DockType { get; private set; }
	}
	public class DockItemDraggingEventArgs : ItemCancelEventArgs
	{
		public DockItemDraggingEventArgs(BaseLayoutItem item, Point point) : base(item) { Point = point; }
		public Point Point { get; private set; }
	}
	public class ItemIsVisibleChangedEventArgs : ItemEventArgs
	{
		public ItemIsVisibleChangedEventArgs(BaseLayoutItem item, bool isVisible) : base(item) { Value = isVisible; }
		public bool Value { get; private set; }
	}
	public delegate void MDIItemActivatedEventHandler(object sender, MDIItemActivatedEventArgs ea);
	public delegate void ItemIsVisibleChangedEventHandler(object sender, ItemIsVisibleChangedEventArgs e);
}

namespace DevExpress.Xpf.Docking.VisualElements
{
	/// <summary>Stand-in placeholder: the desktop program only names this namespace in a using.</summary>
	public class DocumentPaneItem : ContentControl { }
}

namespace DevExpress.Xpf.Docking
{
	public enum MDIState { Normal, Minimized, Maximized }
	public enum MDIStyle { Default, MDI }

	public interface IActiveItemOwner
	{
		BaseLayoutItem ActiveItem { get; set; }
	}

	/// <summary>A dockable element: panel, group or document.</summary>
	public abstract class BaseLayoutItem : ContentControl
	{
		public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(object), typeof(BaseLayoutItem));
		public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(BaseLayoutItem));
		public object Caption { get { return GetValue(CaptionProperty); } set { SetValue(CaptionProperty, value); } }
		public bool IsActive { get { return (bool)GetValue(IsActiveProperty); } set { SetValue(IsActiveProperty, value); } }
		public static readonly DependencyProperty ClosedProperty = DependencyProperty.Register("Closed", typeof(bool), typeof(BaseLayoutItem), new PropertyMetadata(false, (d, e) => ((BaseLayoutItem)d).OnClosedChanged((bool)e.NewValue)));
		static readonly DependencyPropertyKey IsClosedPropertyKey = DependencyProperty.RegisterReadOnly("IsClosed", typeof(bool), typeof(BaseLayoutItem), new PropertyMetadata(false));
		public static readonly DependencyProperty IsClosedProperty = IsClosedPropertyKey.DependencyProperty;
		/// <summary>Closing an item hides it; setting Closed back to false shows it again.</summary>
		public bool Closed { get { return (bool)GetValue(ClosedProperty); } set { SetValue(ClosedProperty, value); } }
		public bool IsClosed { get { return (bool)GetValue(IsClosedProperty); } }
		void OnClosedChanged(bool closed) { SetValue(IsClosedPropertyKey, closed); Visibility = closed ? Visibility.Collapsed : Visibility.Visible; }
		public DockLayoutManager GetDockLayoutManager() { return LayoutItemsHelper.GetDockLayoutManager(this); }
		public bool IsHidden { get; set; }
		public LayoutGroup Parent { get; internal set; }
		public GridLength ItemWidth { get; set; } = new GridLength(1, GridUnitType.Star);
		public GridLength ItemHeight { get; set; } = new GridLength(1, GridUnitType.Star);
	}

	public class LayoutPanel : BaseLayoutItem { }

	public class DocumentPanel : LayoutPanel
	{
		public static readonly DependencyProperty MDIStateProperty = DependencyProperty.Register("MDIState", typeof(MDIState), typeof(DocumentPanel));
		public static readonly DependencyProperty MDISizeProperty = DependencyProperty.Register("MDISize", typeof(Size), typeof(DocumentPanel));
		public static readonly DependencyProperty MDILocationProperty = DependencyProperty.Register("MDILocation", typeof(Point), typeof(DocumentPanel));
		public MDIState MDIState { get { return (MDIState)GetValue(MDIStateProperty); } set { SetValue(MDIStateProperty, value); } }
		public Size MDISize { get { return (Size)GetValue(MDISizeProperty); } set { SetValue(MDISizeProperty, value); } }
		public Point MDILocation { get { return (Point)GetValue(MDILocationProperty); } set { SetValue(MDILocationProperty, value); } }
		public bool IsMaximized { get { return MDIState == MDIState.Maximized; } }
	}

	/// <summary>The children of a group; adding an item makes the group its parent.</summary>
	public class BaseLayoutItemCollection : ObservableCollection<BaseLayoutItem>
	{
		readonly LayoutGroup owner_;
		public BaseLayoutItemCollection(LayoutGroup owner) { owner_ = owner; }
		protected override void InsertItem(int index, BaseLayoutItem item) { base.InsertItem(index, item); if (item != null) item.Parent = owner_; }
		protected override void RemoveItem(int index) { BaseLayoutItem item = this[index]; base.RemoveItem(index); if (item != null && item.Parent == owner_) item.Parent = null; }
		public BaseLayoutItem this[string name] { get { foreach (var i in this) if (i.Name == name) return i; return null; } }
	}

	[ContentProperty("Items")]
	public class LayoutGroup : BaseLayoutItem
	{
		readonly BaseLayoutItemCollection items_;
		public LayoutGroup() { items_ = new BaseLayoutItemCollection(this); }
		public BaseLayoutItemCollection Items { get { return items_; } }
		public Orientation Orientation { get; set; } = Orientation.Horizontal;
		public TabHeaderLayoutType TabHeaderLayoutType { get; set; }
		public void Add(BaseLayoutItem item) { items_.Add(item); }
		public bool Remove(BaseLayoutItem item) { return items_.Remove(item); }
	}

	public class TabbedGroup : LayoutGroup { }

	public class DocumentGroup : TabbedGroup
	{
		public MDIStyle MDIStyle { get; set; }
	}

	public class AutoHideGroup : LayoutGroup
	{
		public Dock DockType { get; set; }
	}

	public class FloatGroup : LayoutGroup
	{
	}

	/// <summary>Docks, hides, closes and activates the items of a layout manager.</summary>
	public class DockController : IActiveItemOwner
	{
		readonly DockLayoutManager manager_;
		internal DockController(DockLayoutManager manager) { manager_ = manager; }
		public BaseLayoutItem ActiveItem { get { return manager_.ActiveDockItem; } set { manager_.ActiveDockItem = value; } }
		public bool Dock(BaseLayoutItem item) { if (item == null) return false; item.Closed = false; item.IsHidden = false; item.Visibility = Visibility.Visible; return true; }
		/// <summary>
		/// The type argument is ignored: the item only joins the target group, or the target's
		/// parent group, and is shown; DevExpress docks it at the given side of the target.
		/// </summary>
		public bool Dock(BaseLayoutItem item, BaseLayoutItem target, DockType type)
		{
			if (item == null) return false;
			LayoutGroup group = target as LayoutGroup ?? (target != null ? target.Parent : null);
			if (group != null && item.Parent != group) { if (item.Parent != null) item.Parent.Items.Remove(item); group.Items.Add(item); }
			return Dock(item);
		}
		/// <summary>Moves the item into a new floating group of the manager.</summary>
		public FloatGroup Float(BaseLayoutItem item)
		{
			if (item == null) return null;
			if (item.Parent != null) item.Parent.Items.Remove(item);
			// The new group gets no floating window, position or size here; in DevExpress the
			// floated item appears in its own floating window.
			FloatGroup group = new FloatGroup();
			group.Items.Add(item);
			manager_.FloatGroups.Add(group);
			return group;
		}
		/// <summary>
		/// Hiding here only sets IsHidden and collapses the item; DevExpress moves it into an
		/// auto-hide group at an edge of the layout.
		/// </summary>
		public bool Hide(BaseLayoutItem item) { if (item == null) return false; item.IsHidden = true; item.Visibility = Visibility.Collapsed; return true; }
		/// <summary>
		/// Closing here only sets Closed and collapses the item, and closedPanels_ stays empty;
		/// DevExpress lists closed panels in the manager's ClosedPanels collection.
		/// </summary>
		public bool Close(BaseLayoutItem item) { if (item == null) return false; item.Closed = true; item.Visibility = Visibility.Collapsed; return true; }
		public bool Restore(BaseLayoutItem item) { return Dock(item); }
		public void Activate(BaseLayoutItem item) { ActiveItem = item; }
		/// <summary>
		/// The focus argument is ignored; this overload only sets the active item, like the one
		/// above.
		/// </summary>
		public void Activate(BaseLayoutItem item, bool focus) { ActiveItem = item; }
	}

	/// <summary>Arranges and activates the MDI documents of a layout manager.</summary>
	public class MDIController : IActiveItemOwner
	{
		readonly DockLayoutManager manager_;
		internal MDIController(DockLayoutManager manager) { manager_ = manager; }
		public BaseLayoutItem ActiveItem { get { return manager_.ActiveMDIItem; } set { manager_.ActiveMDIItem = value; } }
		/// <summary>
		/// Cascade, TileHorizontal, TileVertical and ArrangeIcons move nothing in this stub: each
		/// only reports whether the item is non-null, whereas DevExpress arranges the MDI
		/// documents.
		/// </summary>
		public bool Cascade(BaseLayoutItem item) { return item != null; }
		public bool TileHorizontal(BaseLayoutItem item) { return item != null; }
		public bool TileVertical(BaseLayoutItem item) { return item != null; }
		public bool ArrangeIcons(BaseLayoutItem item) { return item != null; }
		public bool Restore(BaseLayoutItem item) { DocumentPanel panel = item as DocumentPanel; if (panel == null) return false; panel.MDIState = MDIState.Normal; return true; }
	}

	/// <summary>The docking root of a window: its layout tree, auto-hide and floating groups and the active items.</summary>
	public class DockLayoutManager : Control
	{
		public static readonly DependencyProperty ActiveDockItemProperty = DependencyProperty.Register("ActiveDockItem", typeof(BaseLayoutItem), typeof(DockLayoutManager), new PropertyMetadata(null));
		public static readonly DependencyProperty ActiveMDIItemProperty = DependencyProperty.Register("ActiveMDIItem", typeof(BaseLayoutItem), typeof(DockLayoutManager), new PropertyMetadata(null, (d, e) => ((DockLayoutManager)d).OnActiveMDIItemChanged(e)));
		public static readonly DependencyProperty DockLayoutManagerProperty = DependencyProperty.RegisterAttached("DockLayoutManager", typeof(DockLayoutManager), typeof(DockLayoutManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		readonly ObservableCollection<AutoHideGroup> autoHideGroups_ = new ObservableCollection<AutoHideGroup>();
		readonly ObservableCollection<FloatGroup> floatGroups_ = new ObservableCollection<FloatGroup>();
		readonly ObservableCollection<BaseLayoutItem> closedPanels_ = new ObservableCollection<BaseLayoutItem>();
		LayoutGroup layoutRoot_;

		public DockLayoutManager()
		{
			DockController = new DockController(this);
			MDIController = new MDIController(this);
			SetValue(DockLayoutManagerProperty, this);
		}
		public DockController DockController { get; private set; }
		public MDIController MDIController { get; private set; }
		public LayoutGroup LayoutRoot { get { return layoutRoot_; } set { layoutRoot_ = value; if (value != null) value.SetValue(DockLayoutManagerProperty, this); } }
		public ObservableCollection<AutoHideGroup> AutoHideGroups { get { return autoHideGroups_; } }
		public ObservableCollection<FloatGroup> FloatGroups { get { return floatGroups_; } }
		public BaseLayoutItem ActiveDockItem { get { return (BaseLayoutItem)GetValue(ActiveDockItemProperty); } set { SetValue(ActiveDockItemProperty, value); } }
		public BaseLayoutItem ActiveMDIItem { get { return (BaseLayoutItem)GetValue(ActiveMDIItemProperty); } set { SetValue(ActiveMDIItemProperty, value); } }
		public bool ShowInvisibleItems { get; set; }

		public event MDIItemActivatedEventHandler MDIItemActivated;
		/// <summary>
		/// Nothing in this stub raises ItemIsVisibleChanged; DevExpress raises it when a layout
		/// item is shown or hidden.
		/// </summary>
		public event ItemIsVisibleChangedEventHandler ItemIsVisibleChanged;

		void OnActiveMDIItemChanged(DependencyPropertyChangedEventArgs e)
		{
			MDIItemActivated?.Invoke(this, new MDIItemActivatedEventArgs((BaseLayoutItem)e.NewValue, (BaseLayoutItem)e.OldValue));
		}
		public void BringToFront(BaseLayoutItem item) { ActiveDockItem = item; }
		/// <summary>Makes the item the active one: the active MDI document for a document panel, else the active dock item.</summary>
		public void Activate(BaseLayoutItem item) { if (item is DocumentPanel) ActiveMDIItem = item; else ActiveDockItem = item; }
		public static DockLayoutManager GetDockLayoutManager(DependencyObject d) { return (DockLayoutManager)d.GetValue(DockLayoutManagerProperty); }
	}

	public static class LayoutItemsHelper
	{
		/// <summary>The layout manager an element belongs to: the inherited attached value, else the first manager among its parents.</summary>
		public static DockLayoutManager GetDockLayoutManager(DependencyObject element)
		{
			for (DependencyObject d = element; d != null; d = Parent(d))
			{
				DockLayoutManager manager = d as DockLayoutManager ?? DockLayoutManager.GetDockLayoutManager(d);
				if (manager != null) return manager;
			}
			return null;
		}
		/// <summary>The element that shows a layout item: the item itself.</summary>
		public static UIElement GetUIElement(BaseLayoutItem item) { return item; }
		static DependencyObject Parent(DependencyObject d)
		{
			BaseLayoutItem item = d as BaseLayoutItem;
			if (item != null && item.Parent != null) return item.Parent;
			FrameworkElement fe = d as FrameworkElement;
			if (fe != null && fe.Parent != null) return fe.Parent;
			if (d is System.Windows.Media.Visual) return System.Windows.Media.VisualTreeHelper.GetParent(d);
			return null;
		}
	}
}
