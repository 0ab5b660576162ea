// Stand-in for DevExpress.Xpf.Bars (menus, toolbars and their items). The elements derive from the
// WPF classes they stand for so that properties, bindings, commands and events work as in WPF; the
// toolbar layout and rendering of the real suite are not rebuilt.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Bars
{
	public enum GlyphSize { Default, Small, Large, Custom }
	public enum BarContainerType { None, Left, Top, Right, Bottom }

	public interface IBarItem { }
	public interface ILinksHolder
	{
		BarItemLinkCollection ItemLinks { get; }
		CommonBarItemCollection Items { get; }
	}

	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
	public class ItemClickEventArgs : RoutedEventArgs
	{
		public ItemClickEventArgs(BarItem item, BarItemLink link) { Item = item; Link = link; }
		public BarItem Item { get; private set; }
		public BarItemLink Link { get; private set; }
	}

	public class BarVisibileChangedEventArgs : EventArgs
	{
		public BarVisibileChangedEventArgs(bool visible) { Visible = visible; }
		public bool Visible { get; private set; }
	}

	/// <summary>The items a bar manager holds, by name.</summary>
	public class BarItemCollection : ObservableCollection<BarItem>
	{
		public BarItem this[string name] { get { foreach (var i in this) if (i.Name == name) return i; return null; } }
	}

	/// <summary>Links held by a menu, toolbar or sub-menu; adding an item adds a link to it.</summary>
	public class BarItemLinkCollection : ObservableCollection<BarItemLinkBase>
	{
		public BarItemLink Add(BarItem item)
		{
			BarItemLink link = item.CreateLink();
			Add(link);
			return link;
		}
	}

	/// <summary>Holds items, links and the nested collections of sub-menus.</summary>
	public class CommonBarItemCollection : ObservableCollection<IBarItem> { }

	public abstract class BarItemLinkBase : FrameworkContentElement, IBarItem { }

	public class BarItemLink : BarItemLinkBase
	{
		BarItem item_;
		public string BarItemName { get; set; }
		/// <summary>The item this link shows: the one it was made for, else the item of the manager named BarItemName.</summary>
		public BarItem Item { get { return item_; } set { item_ = value; if (value != null) BarItemName = value.Name; } }
	}
	public class BarButtonItemLink : BarItemLink { }
	public class BarCheckItemLink : BarButtonItemLink { }
	public class BarSubItemLink : BarItemLink { }

	[ContentProperty("Content")]
	public abstract class BarItem : FrameworkContentElement, IBarItem
	{
		public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(BarItem));
		public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register("Glyph", typeof(ImageSource), typeof(BarItem));
		public static readonly DependencyProperty LargeGlyphProperty = DependencyProperty.Register("LargeGlyph", typeof(ImageSource), typeof(BarItem));
		public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(BarItem), new PropertyMetadata(true));
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(BarItem));
		public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(BarItem));
		public static readonly DependencyProperty SuperTipProperty = DependencyProperty.Register("SuperTip", typeof(DevExpress.Xpf.Core.SuperTip), typeof(BarItem));

		public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
		public ImageSource Glyph { get { return (ImageSource)GetValue(GlyphProperty); } set { SetValue(GlyphProperty, value); } }
		public ImageSource LargeGlyph { get { return (ImageSource)GetValue(LargeGlyphProperty); } set { SetValue(LargeGlyphProperty, value); } }
		public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
		public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
		public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
		public DevExpress.Xpf.Core.SuperTip SuperTip { get { return (DevExpress.Xpf.Core.SuperTip)GetValue(SuperTipProperty); } set { SetValue(SuperTipProperty, value); } }

		/// <summary>
		/// Nothing in this stub raises ItemClick, so clicks neither run Command nor toggle a
		/// BarCheckItem's IsChecked; in DevExpress a click on an item's link raises ItemClick, runs
		/// the command and toggles a check item.
		/// </summary>
		public event ItemClickEventHandler ItemClick;

		internal protected virtual BarItemLink CreateLinkCore() { return new BarItemLink(); }
		public BarItemLink CreateLink() { BarItemLink link = CreateLinkCore(); link.Item = this; return link; }
	}

	public class BarButtonItem : BarItem
	{
		internal protected override BarItemLink CreateLinkCore() { return new BarButtonItemLink(); }
	}

	public class BarCheckItem : BarButtonItem
	{
		public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(BarCheckItem), new PropertyMetadata(false, (d, e) => ((BarCheckItem)d).OnIsCheckedChanged()));
		/// <summary>Raised whenever IsChecked changes.</summary>
		public event ItemClickEventHandler CheckedChanged;
		void OnIsCheckedChanged() { CheckedChanged?.Invoke(this, new ItemClickEventArgs(this, null)); }
		public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }
		/// <summary>A click toggles the check before the item's handlers and command run.</summary>
		internal protected override BarItemLink CreateLinkCore() { return new BarCheckItemLink(); }
	}

	[ContentProperty("ItemLinks")]
	public class BarSubItem : BarItem, ILinksHolder
	{
		readonly BarItemLinkCollection itemLinks_ = new BarItemLinkCollection();
		readonly CommonBarItemCollection items_ = new CommonBarItemCollection();
		public BarItemLinkCollection ItemLinks { get { return itemLinks_; } }
		public CommonBarItemCollection Items { get { return items_; } }
		/// <summary>
		/// Nothing in this stub raises Popup; in DevExpress it is raised when the sub-menu opens.
		/// </summary>
		public event EventHandler Popup;
		internal protected override BarItemLink CreateLinkCore() { return new BarSubItemLink(); }
	}

	public class BarItemSeparator : BarItem { }

	[ContentProperty("ItemLinks")]
	public class Bar : FrameworkContentElement
	{
		readonly BarItemLinkCollection itemLinks_ = new BarItemLinkCollection();
		public string Caption { get; set; }
		public BarDockInfo DockInfo { get; set; }
		public bool Visible { get; set; } = true;
		public BarItemLinkCollection ItemLinks { get { return itemLinks_; } }
		/// <summary>
		/// Setting Visible here shows or hides nothing and raises no VisibleChanged; in DevExpress
		/// it shows or hides the bar and raises the event.
		/// </summary>
		public event EventHandler<BarVisibileChangedEventArgs> VisibleChanged;
	}

	public class BarDockInfo : DependencyObject
	{
		public string ContainerName { get; set; }
		public BarContainerType ContainerType { get; set; }
		public BarContainerControl Container { get; set; }
		public int Row { get; set; }
		public int Column { get; set; }
	}

	/// <summary>The manager of a window's bars and items; hosts the window content as its child.</summary>
	public class BarManager : Decorator
	{
		readonly BarItemCollection items_ = new BarItemCollection();
		readonly ObservableCollection<Bar> bars_ = new ObservableCollection<Bar>();
		public BarItemCollection Items { get { return items_; } }
		public ObservableCollection<Bar> Bars { get { return bars_; } }
		public GlyphSize ToolbarGlyphSize { get; set; }
		public bool AllowCustomization { get; set; }
	}

	public class BarContainerControl : ContentControl
	{
		/// <summary>The bar manager the container sits in.</summary>
		public BarManager Manager { get { for (DependencyObject d = this; d != null; d = (d is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(d) : null) ?? LogicalTreeHelper.GetParent(d)) { BarManager m = d as BarManager; if (m != null) return m; } return null; } }
		public BarContainerType ContainerType { get; set; }
	}

	/// <summary>A window's main menu: the links of its top-level sub-menus.</summary>
	public class MainMenuControl : Control
	{
		readonly BarItemLinkCollection items_ = new BarItemLinkCollection();
		public BarItemLinkCollection Items { get { return items_; } }
	}

	/// <summary>A context menu of bar items.</summary>
	[ContentProperty("ItemLinks")]
	public class PopupMenu : Popup, ILinksHolder
	{
		readonly BarItemLinkCollection itemLinks_ = new BarItemLinkCollection();
		readonly CommonBarItemCollection items_ = new CommonBarItemCollection();
		public BarItemLinkCollection ItemLinks { get { return itemLinks_; } }
		public CommonBarItemCollection Items { get { return items_; } }
	}
}
