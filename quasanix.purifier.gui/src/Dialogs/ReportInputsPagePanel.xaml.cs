/*
 * Shows one report input page as a vertical list of controls and checks what the user entered. The
 * constructor stores the page, then builds a help text block (when the page has help text) and one
 * element per input, each made by the input's ToUIElement with this panel passed in. IsValid first
 * runs each input's own check and then every handler attached to Validation. Parameters are later
 * matched to controls by comparing the parameter's Name with the control's Name.
 */
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.Results;
using PurifierApiExtensionMethods;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace quasanix.purifier.gui.Dialogs
{
	/// <summary>
	/// Interaction logic for ReportInputsPagePanel.xaml
	/// </summary>
	public partial class ReportInputsPagePanel : UserControl
	{
		public ReportInputsPagePanel(ReportInputsPage page)
		{
			Page = page;
			InitializeComponent();
			// Page must be set and InitializeComponent must have created stackPanel_ before this
			// runs, because msInitialise reads both.
			msInitialise();
		}

		public ReportInputsPage Page
		{
			get;
			private set;
		}

		internal ObservableCollection<ReportParameterOption> PageAutoCompleteOptions
		{
			get;
			private set;
		} = new ObservableCollection<ReportParameterOption>();

		public bool IsValid
		{
			get
			{
				bool valid = true;
				// Stops at the first input that fails, shows only that input's warning, and skips
				// the Validation handlers.
				foreach (var input in Page)
				{
					string warningMessage;
					valid &= input.ValidateParameterValue(this, out warningMessage);
					if (!valid)
					{
						GUIUtils.DisplayWarningMessage(warningMessage, true);
						break;
					}
				}

				if (valid && Validation != null)
				{
					// Every handler runs even after one returns false, because &= evaluates its
					// right side each time.
					foreach (var handler in Validation.GetInvocationList())
						valid &= ((ValidatePageEntryHandler)handler).Invoke(Page);
				}

				return valid;
			}
		}

		public delegate bool ValidatePageEntryHandler(ReportInputsPage page);

		public ValidatePageEntryHandler Validation;



		private void msInitialise()
		{
			if (!Page.HelpText.IsNullOrWhiteSpace())
			{
				stackPanel_.Children.Add(new TextBlock()
				{
					Margin = new Thickness(5f, 5f, 5f, 10f),
					Text = Page.HelpText,
					TextWrapping = TextWrapping.WrapWithOverflow
				});
			}

			foreach (var item in Page)
				stackPanel_.Children.Add(item.ToUIElement(this));
		}


		internal void RefreshPanel()
		{
			// Clearing first keeps the rebuild from adding a second help block and a second set of
			// input controls.
			stackPanel_.Children.Clear();
			msInitialise();
		}

		internal void SelectUIElementForParameter(ReportInputParameter parameter)
		{
			if (parameter != null)
			{
				// Searches the whole visual tree, so when several controls share the name, only
				// the first one found is used.
				var control = this.GetAllVisualChildren<Control>()
					.Where(e => e.Name == parameter.Name)
					.FirstOrDefault();
				
				if (control != null)
					control.Focus();
			}
		}

		internal UIElement GetUIElementForParameter(ReportInputParameter parameter)
		{
			if (parameter != null)
			{
				var control = this.GetAllVisualChildren<Control>()
					.Where(e => e.Name == parameter.Name)
					.FirstOrDefault();
				if (control != null)
					return control;
			}

			return null;
		}
	}
}
