// Stand-in for DevExpress.Xpf.Editors (combo box, list box, spin and colour editors) and
// DevExpress.Xpf.Controls (wizard). Each derives from the WPF control it stands for, so its value,
// items and events behave as WPF's do.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Editors
{
	public enum AutoCompleteType { Default, None, Text, Value }

	public class ProcessNewValueEventArgs : RoutedEventArgs
	{
		public ProcessNewValueEventArgs(string displayText) { DisplayText = displayText; }
		public string DisplayText { get; private set; }
	}
	public delegate void ProcessNewValueEventHandler(DependencyObject sender, ProcessNewValueEventArgs e);

	/// <summary>A combo box whose EditValue is its selected item, or the text typed into it.</summary>
	public class ComboBoxEdit : ComboBox
	{
		public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(ComboBoxEdit), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public object EditValue { get { return GetValue(EditValueProperty); } set { SetValue(EditValueProperty, value); } }
		public bool AutoComplete { get; set; }
		public AutoCompleteType MaskAutoComplete { get; set; }
		public bool ValidateOnTextInput { get; set; }
		public string DisplayMember { get { return DisplayMemberPath; } set { DisplayMemberPath = value; } }
		public event RoutedEventHandler SelectedIndexChanged;
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			EditValue = SelectedItem;
			SelectedIndexChanged?.Invoke(this, new RoutedEventArgs());
		}
		public event ProcessNewValueEventHandler ProcessNewValue;
	}

	/// <summary>A list box whose EditValue is its selected item.</summary>
	public class ListBoxEdit : ListBox
	{
		public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(ListBoxEdit), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public object EditValue { get { return GetValue(EditValueProperty); } set { SetValue(EditValueProperty, value); } }
		public string DisplayMember { get { return DisplayMemberPath; } set { DisplayMemberPath = value; } }
		public event RoutedEventHandler SelectedIndexChanged;
		public void UnSelectAll() { UnselectAll(); }
		/// <summary>The selected items, kept in step with the list box's selection.</summary>
		public new ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			foreach (object item in e.RemovedItems) SelectedItems.Remove(item);
			foreach (object item in e.AddedItems) SelectedItems.Add(item);
			EditValue = SelectedItem;
			SelectedIndexChanged?.Invoke(this, new RoutedEventArgs());
		}
	}

	/// <summary>A numeric editor: EditValue is kept within MinValue..MaxValue, whole when IsFloatValue is false.</summary>
	public class SpinEdit : TextBox
	{
		public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(SpinEdit), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public object EditValue { get { return GetValue(EditValueProperty); } set { SetValue(EditValueProperty, value); } }
		public decimal Value
		{
			get { return EditValue == null ? 0m : Convert.ToDecimal(EditValue, System.Globalization.CultureInfo.InvariantCulture); }
			set
			{
				decimal v = value;
				if (MinValue.HasValue && v < MinValue.Value) v = MinValue.Value;
				if (MaxValue.HasValue && v > MaxValue.Value) v = MaxValue.Value;
				if (!IsFloatValue) v = Math.Round(v);
				EditValue = v;
			}
		}
		public decimal? MinValue { get; set; }
		public decimal? MaxValue { get; set; }
		public bool IsFloatValue { get; set; } = true;
	}

	/// <summary>A colour editor holding a Color.</summary>
	public class PopupColorEdit : Control
	{
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(PopupColorEdit), new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
		public object EditValue { get { return Color; } set { if (value is Color) Color = (Color)value; } }
		public System.Windows.Data.IValueConverter DisplayTextConverter { get; set; }
	}
}

namespace DevExpress.Xpf.Editors.Validation
{
	/// <summary>Stand-in placeholder: the desktop program only names this namespace in a using.</summary>
	public enum ValidationErrorType { None }
}
namespace DevExpress.Xpf.Editors.ColorPickerInternal
{
	/// <summary>Stand-in placeholder: the desktop program only names this namespace in a using.</summary>
	public static class ColorPickerHelper { }
}

namespace DevExpress.Xpf.Controls
{
	/// <summary>A page of a wizard.</summary>
	public class WizardPage : ContentControl
	{
		public object Header { get; set; }
		public object Title { get { return Header; } set { Header = value; } }
		public bool ShowBack { get; set; } = true;
		public bool ShowNext { get; set; } = true;
		public bool ShowFinish { get; set; }
		public bool ShowCancel { get; set; } = true;
	}
	public class WelcomeWizardPage : WizardPage { }
	public class CompletionWizardPage : WizardPage { }

	public class WizardCancelEventArgs : System.ComponentModel.CancelEventArgs { }
	public delegate void WizardCancelEventHandler(object sender, WizardCancelEventArgs e);

	/// <summary>Shows its pages one at a time: the selected one.</summary>
	public class Wizard : Selector
	{
		public event WizardCancelEventHandler Next;
		public event WizardCancelEventHandler Back;
		public event WizardCancelEventHandler Finish;
		public event WizardCancelEventHandler Cancel;
		/// <summary>The content of the selected page.</summary>
		public object SelectedItemContent { get { ContentControl page = SelectedItem as ContentControl; return page != null ? page.Content : SelectedItem; } }
	}
}

namespace DevExpress.Xpf.Controls.Helpers
{
	/// <summary>Stand-in placeholder: the desktop program only names this namespace in a using.</summary>
	public static class WizardHelper { }
}
