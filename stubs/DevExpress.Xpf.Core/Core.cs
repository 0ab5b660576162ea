// Stand-in for DevExpress.Xpf.Core (dialog window, theme helper, super tips, buttons, border) and
// DevExpress.Xpf.Utils (dependency property registration). WPF classes underneath; the suite's
// themes and rendering are not rebuilt.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DevExpress.Xpf.Core
{
	public enum DialogButtons { Ok, OkCancel, YesNo, YesNoCancel }

	/// <summary>A window with a button row; ShowDialog returns which button closed it.</summary>
	public class DXDialog : Window
	{
		public DXDialog() { }
		public DXDialog(string title) { Title = title; }
		public DXDialog(string title, DialogButtons buttons) : this(title) { Buttons = buttons; }
		public DXDialog(string title, DialogButtons buttons, bool setButtonHandlers) : this(title, buttons) { }
		public DialogButtons Buttons { get; set; }
		public Button OkButton { get; } = new Button { Content = "OK", IsDefault = true };
		public Button CancelButton { get; } = new Button { Content = "Cancel", IsCancel = true };
	}

	/// <summary>The application-wide theme name.</summary>
	public static class ApplicationThemeHelper
	{
		public static string ApplicationThemeName { get; set; }
		public static void UpdateApplicationThemeName() { }
	}

	public class SuperTipItemBase : FrameworkContentElement { }
	public class SuperTipItem : SuperTipItemBase
	{
		public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(SuperTipItem));
		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(SuperTipItem));
		public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
		public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
		public System.Windows.Media.ImageSource Glyph { get; set; }
	}
	/// <summary>A rich tool tip made of items.</summary>
	[ContentProperty("Items")]
	public class SuperTip : DependencyObject
	{
		readonly ObservableCollection<SuperTipItemBase> items_ = new ObservableCollection<SuperTipItemBase>();
		public SuperTip() { }
		public SuperTip(SuperTipItemBase item) { items_.Add(item); }
		public ObservableCollection<SuperTipItemBase> Items { get { return items_; } }
	}

	public class DXBorder : Border { }

	/// <summary>A button that drops down its PopupContent.</summary>
	public class DropDownButton : Button
	{
		public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register("PopupContent", typeof(object), typeof(DropDownButton));
		public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(DropDownButton));
		public object PopupContent { get { return GetValue(PopupContentProperty); } set { SetValue(PopupContentProperty, value); } }
		public bool IsPopupOpen { get { return (bool)GetValue(IsPopupOpenProperty); } set { SetValue(IsPopupOpenProperty, value); } }
	}
	/// <summary>A button whose arrow part drops down its PopupContent.</summary>
	public class SplitButton : DropDownButton { }
}

namespace DevExpress.Xpf.Core.ConditionalFormatting
{
	/// <summary>The cell look a format condition applies.</summary>
	public class Format : Freezable
	{
		public System.Windows.Media.Brush Background { get; set; }
		public System.Windows.Media.Brush Foreground { get; set; }
		public FontWeight? FontWeight { get; set; }
		public FontStyle? FontStyle { get; set; }
		protected override Freezable CreateInstanceCore() { return new Format(); }
	}
}

namespace DevExpress.Xpf.Core.ServerMode
{
	/// <summary>Stand-in placeholder: the desktop program only names this namespace in a using.</summary>
	public class LinqServerModeDataSource { }
}
namespace DevExpress.Xpf.Core.Native
{
	/// <summary>Stand-in placeholder: the desktop program only names this namespace in a using.</summary>
	public static class LayoutHelper { }
}
namespace DevExpress.Xpf.WindowsUI
{
	/// <summary>Stand-in placeholder: the desktop program only names this namespace in a using.</summary>
	public static class WinUIMessageBox { }
}
namespace DevExpress.Xpf.LayoutControl
{
	/// <summary>Stand-in placeholder: the desktop program only names this namespace in a using.</summary>
	public class LayoutControl : StackPanel { }
}

namespace DevExpress.Xpf.Utils
{
	/// <summary>Registers dependency properties the way WPF does.</summary>
	public static class DependencyPropertyManager
	{
		public static DependencyProperty Register(string name, Type propertyType, Type ownerType) { return DependencyProperty.Register(name, propertyType, ownerType); }
		public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata metadata) { return DependencyProperty.Register(name, propertyType, ownerType, metadata); }
		public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, ValidateValueCallback validate) { return DependencyProperty.Register(name, propertyType, ownerType, metadata, validate); }
		public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata metadata) { return DependencyProperty.RegisterAttached(name, propertyType, ownerType, metadata); }
		public static DependencyPropertyKey RegisterReadOnly(string name, Type propertyType, Type ownerType, PropertyMetadata metadata) { return DependencyProperty.RegisterReadOnly(name, propertyType, ownerType, metadata); }
	}
}
