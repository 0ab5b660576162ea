/*
 * Turns report-script input definitions into WPF wizard controls and checks the values users enter
 * in them. ToWizardPage wraps a page of inputs in a ReportInputsPagePanel, and ToUIElement builds
 * one labelled control per parameter, chosen by its Type. The controls are bound to the
 * parameter's Value, SelectedOption and Help, or update them from event handlers, so the parameter
 * object always holds the user's current input. ValidateParameterValue then reads those values
 * back by type and, on failure, asks the owning panel to select the parameter's control.
 * Autocomplete parameters on one page share the panel's PageAutoCompleteOptions collection, so
 * options added through one combo box show up in the others.
 */
namespace quasanix.purifier.gui.Lib
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;
    using System.Windows.Data;
    using quasanix.purifier.gui.resources;
    using System.Collections.ObjectModel;
    using quasanix.purifier_api.Results;
    using DevExpress.Xpf.Controls;
    using DevExpress.Xpf.Editors;
    using quasanix.purifier.gui.Dialogs;
    using Microsoft.Win32;
    using PurifierApiExtensionMethods;
    

    /// <summary>
    /// Extension methods that link the script result types to the WPF and DevExpress controls shown
    /// in the report-inputs wizard.
    /// </summary>
    public static class ReportScriptGUIExtensionMethods
    {
        /// <summary>
        /// A null page still yields a WizardPage, but one with no content or title, so callers
        /// always get a page to add.
        /// </summary>
        public static WizardPage ToWizardPage(this ReportInputsPage page)
        {
            WizardPage wp = new WizardPage();
            if (page != null)
            {
                wp.Content = new ReportInputsPagePanel(page);
                wp.Title = page.Title;
            }

            return wp;
        }

        /// <summary>
        /// Returns a labelled container whose controls write back into the parameter, or null when
        /// the parameter is null or its Type has no branch here. The pane argument is used only by
        /// the autocomplete branch, where it provides the option list shared across the page.
        /// </summary>
        public static UIElement ToUIElement(this ReportInputParameter parameter, ReportInputsPagePanel pane)
        {
            if (parameter != null)
            {
                if (parameter.Type == ReportInputParameter.ParameterTypes_e.FilenameParameter)
                {
                    // File names can only be set through the browse dialog, so the text box is
                    // disabled. ShowOnDisabled lets its tooltip, which holds the chosen path,
                    // still appear.
                    StackPanel panel = parameter.createParameterStackPanelAndLabel();
                    TextBox tb = new TextBox() { Name = parameter.Name, Width = 200, IsEnabled = false, Margin = new Thickness(5, 5, 5, 5) };
                    tb.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = parameter });
                    ToolTipService.SetShowOnDisabled(tb, true);
                    panel.Children.Add(tb);

                    // tb.Height is never set, so this copies WPF's default of NaN and both
                    // controls size themselves automatically.
                    Button browseButton = new Button() { Content = Purifier.IDS_BROWSE, Margin = new Thickness(5, 5, 5, 0), Height = tb.Height };
                    if (!parameter.Help.IsNullOrWhiteSpace())
                    {
                        browseButton.SetBinding(Button.ToolTipProperty, new Binding("Help") { Source = parameter });
                    }
                    browseButton.Click += (object s, RoutedEventArgs a) =>
                    {
                        OpenFileDialog dlg = new OpenFileDialog();
                        // With CheckFileExists off, the user can type a name that does not exist
                        // yet, for example a new output file.
                        dlg.CheckFileExists = false;
                        dlg.Filter = parameter.FileTypeFilter;
                        // The busy lock is held only while the modal dialog is open. Value and the
                        // tooltip change only when ShowDialog returns true, so cancelling leaves
                        // the previous path in place.
                        using (new gui.Utilities.ApplicationBusyLock())
                        {
                            var r = dlg.ShowDialog();
                            if (r.HasValue && r.Value == true)
                            {
                                parameter.Value = dlg.FileName;
                                tb.ToolTip = dlg.FileName;
                            }
                        }
                    };
                    panel.Children.Add(browseButton);
                    return panel;
                }
                else if (parameter.Type == ReportInputParameter.ParameterTypes_e.NumberParameter || parameter.Type == ReportInputParameter.ParameterTypes_e.IntegerParameter || parameter.Type == ReportInputParameter.ParameterTypes_e.StringParameter)
                {
                    StackPanel panel = parameter.createParameterStackPanelAndLabel();
                    TextBox tb = new TextBox() { Name = parameter.Name, Width = 200, Margin = new Thickness(5, 5, 5, 5) };
                    tb.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = parameter });
                    if (!parameter.Help.IsNullOrWhiteSpace())
                    {
                        // Button.ToolTipProperty is the ToolTip property inherited from
                        // FrameworkElement, so it applies to the text box as well.
                        tb.SetBinding(Button.ToolTipProperty, new Binding("Help") { Source = parameter });
                    }
                    panel.Children.Add(tb);
                    return panel;
                }
                else if (parameter.Type == ReportInputParameter.ParameterTypes_e.ListParameter)
                {
                    StackPanel panel = parameter.createParameterStackPanelAndLabel();
                    // The parameter itself is the items source, because it enumerates its options.
                    // Each option is shown through its DisplayString, and the selected item is
                    // bound to SelectedOption.
                    ComboBox cb = new ComboBox() { Name = parameter.Name, ItemsSource = parameter, DisplayMemberPath = "DisplayString", Margin = new Thickness(5, 5, 5, 0) };
                    cb.SetBinding(ComboBox.SelectedItemProperty, new Binding("SelectedOption") { Source = parameter });
                    if (!parameter.Help.IsNullOrWhiteSpace())
                    {
                        cb.SetBinding(Button.ToolTipProperty, new Binding("Help") { Source = parameter });
                    }
                    panel.Children.Add(cb);
                    return panel;
                }
                else if (parameter.Type == ReportInputParameter.ParameterTypes_e.RadioSelectParameter)
                {
                    // Radio options sit in a 500-wide wrap panel with the label first, and the
                    // whole group is wrapped in a GroupBox. The GroupBox is returned, not the
                    // inner panel.
                    WrapPanel panel = parameter.createParameterWrapPanelAndLabel(500);
                    GroupBox gb = new GroupBox();
                    gb.Content = panel;
                    foreach (var option in parameter)
                    {
                        // Every button gets the parameter's name as GroupName, so checking one
                        // unchecks the rest. Each button keeps its option as DataContext so the
                        // Checked handler can recover it.
                        RadioButton rb = new RadioButton()
                        {
                            Margin = new Thickness(5, 5, 5, 5),
                            VerticalContentAlignment = VerticalAlignment.Center,
                            Name = parameter.Name,
                            GroupName = parameter.Name,
                            Content = option.DisplayString,
                            IsChecked = option.IsSelected,
                            DataContext = option,
                        };
                        // Only Checked is handled, because unchecking a sibling always comes with
                        // checking another button in the same group, and that sets SelectedOption.
                        rb.Checked += (object s, RoutedEventArgs a) =>
                        {
                            parameter.SelectedOption = (s as RadioButton).DataContext as ReportParameterOption;
                        };

                        panel.Children.Add(rb);
                        if (!parameter.Help.IsNullOrWhiteSpace())
                        {
                            rb.SetBinding(RadioButton.ToolTipProperty, new Binding("Help") { Source = parameter });
                        }
                    }
                    return gb;
                }
                else if (parameter.Type == ReportInputParameter.ParameterTypes_e.MultiSelectParameter)
                {
                    StackPanel panel = parameter.createParameterStackPanelAndLabel();
                    var ms = new MultiselectPanel(parameter) { Name = parameter.Name };

                    // Each time SelectedItems changes, every option's IsSelected is rebuilt from
                    // scratch. With options A, B and C and a new selection of {B}, all three are
                    // cleared first, then B alone is set to true. Items that are not
                    // ReportParameterOption are skipped.
                    ms.PropertyChanged += (object s, PropertyChangedEventArgs a) =>
                    {
                        if (a.PropertyName == "SelectedItems")
                        {
                            foreach (var o in parameter)
                            {
                                o.IsSelected = false;
                            }
                            foreach (var o in ms.SelectedItems)
                            {
                                if (o is ReportParameterOption)
                                {
                                    (o as ReportParameterOption).IsSelected = true;
                                }
                            }
                        }
                    };

                    if (!parameter.Help.IsNullOrWhiteSpace())
                    {
                        ms.SetBinding(MultiselectPanel.ToolTipProperty, new Binding("Help") { Source = parameter });
                    }
                    panel.Children.Add(ms);
                    return panel;
                }
                else if (parameter.Type == ReportInputParameter.ParameterTypes_e.AutoCompleteStringParameter)
                {
                    StackPanel panel = parameter.createParameterStackPanelAndLabel();
                    // The parameter's options are merged into the list the page shares. An option
                    // is added only if no entry already has both the same Value and the same
                    // DisplayString, so two parameters offering the same choice do not list it
                    // twice.
                    foreach (var option in parameter)
                    {
                        if (pane.PageAutoCompleteOptions
                            .Where(o => o.Value == option.Value)
                            .Where(o => o.DisplayString == option.DisplayString).Count() == 0)
                        {
                            pane.PageAutoCompleteOptions.Add(option);
                        }
                    }
                    // Each autocomplete box on the page binds to the same PageAutoCompleteOptions
                    // collection, so all of them offer the same suggestions. The initial selection
                    // comes from the parameter's SelectedOption.
                    ComboBoxEdit cbe = new ComboBoxEdit()
                    {
                        AutoComplete = true,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        MinWidth = 150,
                        MaxWidth = 150,
                        Margin = new Thickness(5, 5, 5, 5),
                        MaskAutoComplete = AutoCompleteType.None,
                        ItemsSource = pane.PageAutoCompleteOptions,
                        DisplayMember = "DisplayString",
                        SelectedItem = parameter.SelectedOption,
                        ValidateOnTextInput = false,
                    };
                    // Runs when the typed text matches no item. A new option is built whose
                    // display string and value are both the typed text, such as "North" giving
                    // "North"/"North". It is added to the parameter and to the shared collection,
                    // then selected both in the model and in the box. The cast assumes ItemsSource
                    // is still the ObservableCollection assigned above.
                    cbe.ProcessNewValue += (DependencyObject s, ProcessNewValueEventArgs a) =>
                        {
                            var o = new ReportParameterOption()
                                {
                                    DisplayString = a.DisplayText,
                                    Value = a.DisplayText,
                                    IsSelected = true
                                };
                            parameter.AddOption(o);
                            (cbe.ItemsSource as ObservableCollection<ReportParameterOption>).Add(o);
                            parameter.SelectedOption = o;
                            cbe.SelectedItem = o;
                        };

                    // Selecting an existing item only updates SelectedOption. New text reaches the
                    // model through the ProcessNewValue handler above.
                    cbe.SelectedIndexChanged += (object s, RoutedEventArgs a) =>
                    {
                        parameter.SelectedOption = cbe.SelectedItem as ReportParameterOption;
                    };

                    if (!parameter.Help.IsNullOrWhiteSpace())
                    {
                        cbe.SetBinding(ComboBoxEdit.ToolTipProperty, new Binding("Help") { Source = parameter });
                    }
                    panel.Children.Add(cbe);
                    return panel;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a horizontal row with the parameter's label first, and the input control is
        /// appended after it. A null parameter gives an empty row with no label.
        /// </summary>
        private static StackPanel createParameterStackPanelAndLabel(this ReportInputParameter parameter)
        {
            StackPanel panel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            if (parameter != null)
            {
                Label l = new Label() { Content = parameter.Label, Margin = new Thickness(5, 5, 5, 5) };
                panel.Children.Add(l);
            }

            return panel;
        }

        /// <summary>
        /// Same as the row helper, but uses a fixed-width wrap panel so long lists of options flow
        /// onto more lines.
        /// </summary>
        private static WrapPanel createParameterWrapPanelAndLabel(this ReportInputParameter parameter, int width)
        {
            WrapPanel panel = new WrapPanel() { Width = width };

            if (parameter != null)
            {
                Label l = new Label() { Content = parameter.Label, Margin = new Thickness(5, 5, 5, 5) };
                panel.Children.Add(l);
            }

            return panel;
        }

        /// <summary>
        /// The checks for each type run one after another, and every failure overwrites message.
        /// When several checks fail, ok is false and message describes the last one. The panel is
        /// asked to select the parameter's control only when the result is false.
        /// </summary>
        public static bool ValidateParameterValue(this ReportInputParameter parameter, ReportInputsPagePanel panel, out string message)
        {
            message = string.Empty;
            bool ok = true;
            if (parameter.Type == ReportInputParameter.ParameterTypes_e.FilenameParameter)
            {
                if (parameter.IsRequired && parameter.Value.IsNullOrWhiteSpace())
                {
                    ok = false;
                    message = string.Format(ErrorMessagesGUI.IDS_SELECT_VALID_FILE, parameter.Label);
                }
            }
            else if (parameter.Type == ReportInputParameter.ParameterTypes_e.NumberParameter)
            {
                if (parameter.IsRequired && parameter.Value.IsNullOrWhiteSpace())
                {
                    ok = false;
                    message = string.Format(ErrorMessagesGUI.IDS_ENTER_VALID_NUMBER, parameter.Label);
                }
                // This numeric check runs even when the parameter is not required, so the value
                // must always pass IsNumeric.
                if (!parameter.Value.IsNumeric())
                {
                    ok = false;
                    message = string.Format(ErrorMessagesGUI.IDS_ENTER_VALID_NUMBER, parameter.Label);
                }
                // For example, with MinValue 0 the value "-3" parses to -3, which is below 0, so
                // the below-minimum message is reported with the minimum filled in.
                if (parameter.MinValue.HasValue)
                {
                    if (parameter.Value.ToDouble() < parameter.MinValue.Value)
                    {
                        ok = false;
                        message = string.Format(ErrorMessagesGUI.IDS_VALUE_BELOW_MIN, parameter.Label, parameter.MinValue);
                    }
                }
                if (parameter.MaxValue.HasValue)
                {
                    if (parameter.Value.ToDouble() > parameter.MaxValue.Value)
                    {
                        ok = false;
                        message = string.Format(ErrorMessagesGUI.IDS_VALUE_ABOVE_MAX, parameter.Label, parameter.MaxValue);
                    }
                }
            }
            else if (parameter.Type == ReportInputParameter.ParameterTypes_e.IntegerParameter)
            {
                if (parameter.IsRequired && parameter.Value.IsNullOrWhiteSpace())
                {
                    ok = false;
                    message = string.Format(ErrorMessagesGUI.IDS_ENTER_VALID_INTEGER, parameter.Label);
                }
                // For integers, the range checks run before the numeric and whole-number checks.
                // This means an integer-format failure replaces any range message set here.
                if (parameter.MinValue.HasValue)
                {
                    if (parameter.Value.ToInt() < parameter.MinValue.Value)
                    {
                        ok = false;
                        message = string.Format(ErrorMessagesGUI.IDS_VALUE_BELOW_MIN, parameter.Label, parameter.MinValue);
                    }
                }
                if (parameter.MaxValue.HasValue)
                {
                    if (parameter.Value.ToInt() > parameter.MaxValue.Value)
                    {
                        ok = false;
                        message = string.Format(ErrorMessagesGUI.IDS_VALUE_ABOVE_MAX, parameter.Label, parameter.MaxValue);
                    }
                }   
                if (!parameter.Value.IsNumeric())
                {
                    ok = false;
                    message = string.Format(ErrorMessagesGUI.IDS_ENTER_VALID_INTEGER, parameter.Label);
                }
                else
                {
                    // A whole number equals its own floor, but "2.5" gives Math.Floor(2.5) = 2,
                    // which is not 2.5, so it is rejected as not an integer.
                    double d = parameter.Value.ToDouble();
                    if (Math.Floor(d) != d)
                    {
                        ok = false;
                        message = string.Format(ErrorMessagesGUI.IDS_ENTER_VALID_INTEGER, parameter.Label);
                    }
                }
            }
            else if (parameter.Type == ReportInputParameter.ParameterTypes_e.MultiSelectParameter)
            {
                // At least one option must be selected whether or not IsRequired is set, so an
                // empty selection always fails.
                if (parameter.Where(o => o.IsSelected).Count() == 0)
                {
                    ok = false;
                    message = string.Format(ErrorMessagesGUI.IDS_SELECT_VALID_OPTION, parameter.Label);
                }
            }
            else if (parameter.Type == ReportInputParameter.ParameterTypes_e.ListParameter)
            {
                if (parameter.IsRequired && parameter.SelectedOption == null)
                {
                    ok = false;
                    message = string.Format(ErrorMessagesGUI.IDS_SELECT_VALID_OPTION, parameter.Label);
                }
            }
            else if (parameter.Type == ReportInputParameter.ParameterTypes_e.StringParameter)
            {
                if (parameter.IsRequired && parameter.Value.IsNullOrWhiteSpace())
                {
                    ok = false;
                    message = string.Format(ErrorMessagesGUI.IDS_ENTER_VALUE, parameter.Label);
                }
            }
            else if (parameter.Type == ReportInputParameter.ParameterTypes_e.RadioSelectParameter)
            {
                // Radio selections are checked through Value rather than SelectedOption, with the
                // same required-and-blank rule used for strings.
                if (parameter.IsRequired && parameter.Value.IsNullOrWhiteSpace())
                {
                    ok = false;
                    message = string.Format(ErrorMessagesGUI.IDS_ENTER_VALUE, parameter.Label);
                }
            }
            else if (parameter.Type == ReportInputParameter.ParameterTypes_e.AutoCompleteStringParameter)
            {
                if (parameter.IsRequired && parameter.Value.IsNullOrWhiteSpace())
                {
                    ok = false;
                    message = string.Format(ErrorMessagesGUI.IDS_ENTER_VALUE, parameter.Label);
                }
            }
            else
            {
                ok = false;
                message = "Unknown parameter type " + parameter.Type;
            }

            // Selecting the parameter's control is the only side effect on the UI, and it happens
            // only after a failed check.
            if (!ok)
            {
                panel.SelectUIElementForParameter(parameter);
            }

            return ok;
        }
    }
}
