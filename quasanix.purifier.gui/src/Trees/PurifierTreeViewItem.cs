using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace quasanix.purifier.gui.Trees
{
    /// <summary>
    /// Defines a class to simplify and rationalise the creation of tree views with hierarchical
    /// common elements that may or may not be defineable, such that the end user will want
    /// different buttons, combo boxes, check boxes, input boxes etc. in them. 
    /// </summary>
    public class PurifierTreeViewItem : TreeViewItem, IDynamicFields, INotifyPropertyChanged
    {
        #region dependency properties
        /// <summary>
        /// Defines the dependency property of the name of the heading for the treeview item.
        /// </summary>
        public static readonly DependencyProperty IsHeaderProperty =
            DependencyProperty.Register("IsHeading", typeof(bool), typeof(PurifierTreeViewItem));
        #endregion dependency properties

        #region members
        /// <summary>
        /// Each constructor creates at most one of the checkbox, combo box or text box. Value reads
        /// them in that order, and a later non-null one overrides an earlier one.
        /// </summary>
        CheckBox checkbox_ = null;
        ComboBox combobox_ = null;
        TextBox textbox_ = null;
        Grid grid_ = null;

        private IDynamicFields dynamicFields_ = null;
        private Type valueType_ = null;
        private string valuePath_ = null;
        private double? minValue_ = null;
        private double? maxValue_ = null;
        private object textboxValue_ = null;

        private object originalValue_ = null;
        private object comboboxValue_ = null;

        /// <summary>
        /// The width of the label column. The value column gets half of it as a minimum, so the
        /// default 300 gives 150.
        /// </summary>
        private int cellSize_ = 300;
        /// <summary>
        /// Both flags default to inclusive bounds. When false, the matching limit itself is
        /// rejected.
        /// </summary>
        private bool gteq_ = true;
        private bool lteq_ = true;

        /// <summary>
        /// Handlers that check whether a value entered for this item is valid.
        /// </summary>
        public IsItemValueValidHandler IsItemValueValidHandler;

        #endregion members

        #region Constructor class

        /// <summary>
        /// Plain item with no header content and no value. Value returns null and IsValueChanged
        /// returns false.
        /// </summary>
        public PurifierTreeViewItem()
        {
            initialise();
            this.IsHeading = false;
            this.IsDefinableValueNode = false;
        }

        public PurifierTreeViewItem(string text, bool heading)
        {
            initialise();
            this.IsHeading = heading;
            Header = text;
            this.IsDefinableValueNode = false;
        }

        /// <summary>
        /// Builds a read-only header row with one label per string, each in its own column
        /// cellWidth wide. For example, three strings at the default width make a row 900 wide. If
        /// no strings are given, the item has no header.
        /// </summary>
        public PurifierTreeViewItem(bool heading, bool isenabled, int? cellWidth, params string[] text)
        {
            initialise();
            if (cellWidth.HasValue)
            {
                cellSize_ = cellWidth.Value;
            }
            this.IsHeading = heading;
            if (text != null && text.Length > 0)
            {
                // A fresh grid is made only here. If text is empty, grid_ stays null, and
                // AdjustLeftGridWidth cannot be used on this item.
                grid_ = new Grid();
                grid_.RowDefinitions.Add(new RowDefinition());

                for (int i = 0; i < text.Length; ++i)
                {
                    grid_.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cellSize_) });

                    Label l = new Label { Content = text[i], FontWeight = FontWeights.Normal, Foreground = isenabled ? Brushes.Black : Brushes.DarkGray };
                    Grid.SetRow(l, 0);
                    Grid.SetColumn(l, i);
                    grid_.Children.Add(l);
                }
                Header = grid_;
            }
            this.IsDefinableValueNode = false;
        }

        /// <summary>
        /// Checkbox item. The original value must be set before anything can ask IsValueChanged.
        /// </summary>
        public PurifierTreeViewItem(bool ischecked, bool isenabled, string text)
        {
            originalValue_ = ischecked;
            initialise();
            this.IsHeading = false;

            defineGrid(2);

            checkbox_ = new CheckBox();
            checkbox_.IsEnabled = isenabled;
            checkbox_.IsChecked = ischecked;
            // Checked and Unchecked share one handler, so any toggle selects this row in the tree.
            checkbox_.Checked += Checkbox__Checked;
            checkbox_.Unchecked += Checkbox__Checked;

            defineLabel(text, isenabled);

            Grid.SetColumn(checkbox_, 1);
            Grid.SetRow(checkbox_, 0);
            grid_.Children.Add(checkbox_);

            Header = grid_;
            this.IsDefinableValueNode = isenabled;
        }

        /// <summary>
        /// Drop-down item. When valuePath is given, Value and IsValueChanged read that property
        /// from the selected object and from the original value instead of comparing the objects
        /// themselves.
        /// </summary>
        public PurifierTreeViewItem(System.Collections.IEnumerable options, object selectedValue, bool isenabled, string text, Type valueType = null, string displayMemberPath = null, string valuePath = null)
        {
            originalValue_ = selectedValue;
            initialise();
            this.IsHeading = false;
            combobox_ = new ComboBox();
            combobox_.IsEnabled = isenabled;
            combobox_.FontWeight = FontWeights.Normal;
            defineGrid(2);

            defineLabel(text, isenabled);
            combobox_.HorizontalAlignment = HorizontalAlignment.Stretch;

            if (!String.IsNullOrWhiteSpace(displayMemberPath))
            {
                combobox_.DisplayMemberPath = displayMemberPath;
            }

            combobox_.ItemsSource = options;
            // set the selected value
            SelectedComboBoxObject = selectedValue;
            combobox_.SetBinding(ComboBox.SelectedItemProperty, new Binding("SelectedComboBoxObject") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            Grid.SetColumn(combobox_, 1);
            Grid.SetRow(combobox_, 0);
            grid_.Children.Add(combobox_);

            Header = grid_;
            IsHeading = false;
            valueType_ = valueType;
            valuePath_ = valuePath;

            // add the event to the combobox so that when opened, if the details tab is active then
            // update the values to display.
            combobox_.GotFocus += Combobox__GotFocus;

            // An empty item style is set so the combo box items use default container styling.
            combobox_.ItemContainerStyle = new Style(typeof(ComboBoxItem));

            this.IsDefinableValueNode = isenabled;
        }

        /// <summary>
        /// Constructor for  PurifierTreeViewItem.  
        /// </summary>
        public PurifierTreeViewItem(object initialValue, bool isenabled, string text, Type valueType, double? minValue = null, double? maxValue = null, bool gteq = true, bool lteq = true, params ButtonOptions[] buttons)
        {
            originalValue_ = initialValue;
            initialise();
            gteq_ = gteq;
            lteq_ = lteq;
            valueType_ = valueType;
            // Range checking is attached only for numeric types. Other types accept any text
            // unless a caller adds its own handler.
            if ((valueType_ == typeof(double) || valueType_ == typeof(int)))
            {
                IsItemValueValidHandler += checkDoubleRangeValue;
            }
            this.IsHeading = false;
            minValue_ = minValue;
            maxValue_ = maxValue;
            if (isenabled)
            {
                int gridpos = 1;
                int widthToUse = cellSize_;

                if (buttons != null && buttons.Length > 0)
                {
                    defineGrid(2);
                    defineLabel(text, isenabled);

                    int buttoncount = 1;
                    for (int i = 0; i < buttons.Length; ++i)
                    {
                        if (buttons[i].Position == ButtonOptions.Position_e.Item)
                        {
                            buttoncount++;
                        }
                    }
                    // Space is shared between the text box and each button placed on the item. For
                    // example, 300 with two item buttons gives 300 / 3 = 100, so the box gets a
                    // minimum width of 50.
                    widthToUse = cellSize_ / buttoncount;
                }
                else
                {
                    defineGrid(2);
                    defineLabel(text, isenabled);
                }

                textbox_ = new TextBox();
                textbox_.IsEnabled = isenabled;
                textbox_.FontWeight = FontWeights.Normal;
                textbox_.BorderThickness = new Thickness(0);
                textbox_.HorizontalAlignment = HorizontalAlignment.Stretch;
                textbox_.MinWidth = widthToUse / 2d;
                // Set before the binding so the first validation runs on the initial value and the
                // box displays it once bound.
                TextBoxValue = initialValue;
                // LostFocus means the value is checked and stored only when the user leaves the
                // box, not on each keystroke.
                textbox_.SetBinding(TextBox.TextProperty, new Binding("TextBoxValue") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;

                sp.Children.Add(textbox_);

                Grid.SetColumn(sp, gridpos);
                Grid.SetRow(sp, 0);
                grid_.Children.Add(sp);

                // add the event to the textbox so that when opened, if the details tab is active then
                // update the values to display.
                textbox_.GotFocus += Textbox__GotFocus;

                // if there are buttons then add then to the righthand column
                if (buttons != null && buttons.Length > 0)
                {
                    foreach (var button in buttons)
                    {
                        if (button.Position == ButtonOptions.Position_e.Item)
                        {
                            sp.Children.Add(new Button { Content = button.Text, Margin = new Thickness(5, 0, 0, 0) });
                        }
                    }
                }
            }
            else
            {
                defineGrid(2);
                defineLabel(text, isenabled);

                // A disabled item keeps no text box, so IsDefinableValueNode is false and Value
                // returns null for it.
                Label valueLabel = new Label { Content = initialValue, FontWeight = FontWeights.Normal, Foreground = Brushes.DarkGray };
                Grid.SetColumn(valueLabel, 1);
                Grid.SetRow(valueLabel, 0);
                grid_.Children.Add(valueLabel);
            }

            Header = grid_;
            this.IsDefinableValueNode = isenabled;
        }
        #endregion

        #region IDynamicFields implementation

        /// <summary>
        /// Events to be informed when any dynamic property of this object has changed.
        /// </summary>
        public event DynamicPropertyChangedHandler DynamicPropertyChanged;

        #endregion IDynamicFields implementation

        #region INotifyPropertyChanged

        /// <summary>
        /// Event handler for passing back changed text values.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion INotifyPropertyChanged
        #region properties
        /// <summary>
        /// Setter/getter of the value of the input box for PurifierTreeViewItem's that have
        /// one of these.
        /// </summary>
        public object TextBoxValue
        {
            get { return textboxValue_; }
            set
            {
                if (value is string)
                {
                    // Surrounding spaces are removed before validation, so " 5 " is treated as
                    // "5".
                    value = (value as string).Trim();
                }
                if (textboxValue_ != value)
                {
                    // if the value has been checked and it is valid then delete the BlockOK dynamic field
                    bool valid = true;
                    if (this.IsItemValueValidHandler != null)
                    {
                        // The handler gets the new and the previous value. With several handlers
                        // attached, the result of the last one decides.
                        valid = this.IsItemValueValidHandler(this, value, textboxValue_);
                    }

                    if (valid)
                    {
                        // BlockOK is present only while the last entry was invalid. Its value is
                        // the time of failure in milliseconds.
                        DeleteDynamicField("BlockOK");
                    }
                    else
                    {
                        this.SetDynamicFieldValue("BlockOK", DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
                    }
                    if (valueType_ == typeof(int) || valueType_ == typeof(double))
                    {
                        double dummy;

                        // Numeric items accept anything double.TryParse accepts, then store an int
                        // or a double depending on the item type.
                        if (double.TryParse(value.ToString(), out dummy))
                        {
                            // Conversion to int truncates toward zero, so 3.9 becomes 3 and -3.9
                            // becomes -3.
                            int intval = ((int)dummy);
                            if (valid)
                            {
                                textboxValue_ = (valueType_ == typeof(int)) ? intval : dummy;
                            }
                            else
                            {
                                // On an invalid entry the stored value is kept and focus is
                                // returned to the box. The change notification then redisplays the
                                // stored value.
                                textbox_.Focus();
                            }
                            RaisePropertyChanged("TextBoxValue");
                        }
                        else
                        {
                            // back to the original
                            textbox_.Focus();
                            RaisePropertyChanged("TextBoxValue");
                        }
                    }
                    else if (valueType_ == value.GetType())
                    {
                        if (valid)
                        {
                            textboxValue_ = value;
                        }
                        else
                        {
                            textbox_.Focus();
                        }
                        RaisePropertyChanged("TextBoxValue");
                    }
                    else
                    {
                        if (valid)
                        {
                            // Values of any other type are kept as their string form.
                            textboxValue_ = value.ToString();
                        }
                        else
                        {
                            textbox_.Focus();
                        }
                        RaisePropertyChanged("TextBoxValue");
                    }
                }
            }
        }

        public bool IsHeading
        {
            get { return (bool)GetValue(IsHeaderProperty); }
            set { SetValue(IsHeaderProperty, value); }
        }

        /// <summary>
        /// Setter/getter determines if this node is of a nature that a value can be selected or defined.
        /// </summary>
        public bool IsDefinableValueNode { get; private set; }
        /// <summary>
        /// Setter/getter that obtains the value of the comboBox if that is applicable
        /// </summary>
        public object SelectedComboBoxObject
        {
            get { return comboboxValue_; }
            set
            {
                if (comboboxValue_ != value)
                {
                    comboboxValue_ = value;

                    RaisePropertyChanged("SelectedComboBoxObject");
                }
            }
        }
        /// <summary>
        /// Getter of the value of the tree node if it is a value object, such as a TextBox, CheckBox, ComboBox etc.
        /// If there is no relevant value then it returns null, otherwise the value should be defined.
        /// </summary>
        public object Value
        {
            get
            {
                object retVal = null;
                if (IsDefinableValueNode)
                {
                    try
                    {
                        if (checkbox_ != null)
                        {
                            retVal = checkbox_.IsChecked;
                        }

                        if (combobox_ != null)
                        {
                            retVal = combobox_.SelectedValue;
                            if (retVal != null && !valuePath_.IsNullOrWhiteSpace())
                            {
                                // Reads the property named by valuePath from the selected object
                                // through reflection.
                                retVal = retVal.GetType().GetProperty(valuePath_).GetValue(retVal);
                            }
                        }
                        if (textbox_ != null)
                        {
                            retVal = textboxValue_;
                        }
                        // Converts to the declared value type where the stored form differs. An
                        // enum becomes its field name, and a double becomes an int by truncation,
                        // so 2.7 becomes 2.
                        if (retVal != null && ValueType != null && retVal.GetType() != ValueType)
                        {
                            if (retVal is Enum && ValueType == typeof(string))
                            {
                                retVal = (retVal as Enum).GetFieldName();
                            }
                            else if (retVal.GetType() == typeof(double) && ValueType == typeof(int))
                            {
                                retVal = (int)(double)retVal;
                            }
                            else if (retVal.GetType() == typeof(double) && ValueType == typeof(string))
                            {
                                retVal = retVal.ToString();
                            }
                        }
                    }
                    catch (InvalidCastException)
                    { // suppress this assuming you have at least try all values while enum cleaning
                    }
                }
                return retVal;
            }

        }
        /// <summary>
        /// Getter that determines if the value for the item is valid.
        /// </summary>
        public bool IsValueValid
        {
            get
                {
                // True for items with no value or no handler. Otherwise the current value is run
                // through the handlers with no old value, which for numeric items can show a
                // warning again.
                return !(IsDefinableValueNode && IsItemValueValidHandler != null && !IsItemValueValidHandler(this, Value, null));
            }
        }
        /// <summary>
        /// Getter that determines if the value has changed - relevant for a node that 
        /// has a value e.g. ComboBox, TextBox or CheckBox.
        /// </summary>
        public bool IsValueChanged
        {
            get
            {
                if (IsDefinableValueNode)
                {
                    if(valuePath_ != null && combobox_ != null)
                    {
                        // Both sides are compared as strings, so null and an empty string count as
                        // equal, and 5 equals 5.0 only if they print the same.
                        return (string.Concat(originalValue_ == null ? null : originalValue_.GetType().GetProperty(valuePath_).GetValue(originalValue_)) != string.Concat(Value));
                    }
                    return (string.Concat(originalValue_) != string.Concat(Value));
                }
                return false;
            }
        }

        /// <summary>
        /// Getter that obtains the value type if the object has a value this will be a 
        /// non null value.
        /// </summary>
        public Type ValueType
        {
            get
            {
                return valueType_;
            }
        }
        #endregion properties
        #region methods
        internal void AdjustLeftGridWidth(int level, bool recursive = false)
        {
            // Each tree level indents its content by 19, so the label column is narrowed by that
            // much to keep value columns aligned. For example, level 2 gives 300 - 38 = 262.
            // Recursion passes level + 1 to each child item.
            grid_.ColumnDefinitions[0].Width = new GridLength(cellSize_ - 19 * level);
            if (recursive)
            {
                foreach (var item in Items)
                {
                    if (item is PurifierTreeViewItem)
                    {
                        (item as PurifierTreeViewItem).AdjustLeftGridWidth(level + 1, true);
                    }
                }
            }
        }
        /// <summary>
        /// Column 0 is the fixed-width label. Column 1 sizes to the control and is at least half
        /// the label width.
        /// </summary>
        private void defineGrid(int noColumns = 2)
        {
            grid_ = new Grid();
            grid_.RowDefinitions.Add(new RowDefinition());

            for (int i = 0; i < noColumns; ++i)
            {
                if (i == 0)
                {
                    // Each row consists of two columns.
                    grid_.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cellSize_) });
                }
                else
                {
                    // Each row consists of two columns.
                    grid_.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MinWidth = cellSize_ / 2 });
                }
            }
        }

        private void defineLabel(string text, bool isenabled)
        {
            Label l = new Label { Content = text, FontWeight = FontWeights.Normal, Foreground = isenabled ? Brushes.Black : Brushes.DarkGray };
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;

            sp.Children.Add(l);
            Grid.SetColumn(sp, 0);
            Grid.SetRow(sp, 0);
            grid_.Children.Add(sp);
        }

        /// <summary>
        /// Every constructor calls this first, so the dynamic field store exists before any control
        /// is built.
        /// </summary>
        private void initialise()
        {
            dynamicFields_ = DynamicFields.GetDynamicFieldsObject();
            dynamicFields_.DynamicPropertyChanged += DynamicFields__DynamicPropertyChanged;
        }
        /// <summary>
        /// Clears all dynamic fields, this does not affect known properties, however if any known
        /// properties depend on dynamic fields then the known property should throw an exception 
        /// after the dynamic field is removed.
        /// </summary>
        public void ClearDynamicFields()
        {
            dynamicFields_.ClearDynamicFields();
        }

        /// <summary>
        /// Creates or sets a value of a dynamic field.  If the field did not exist it is created
        /// with no attributes.
        /// </summary>
        /// <typeparam name="T">Type of the value.  This must be a type that is known by
        /// the object field expression evaluate (see Types defined in the object field
        /// expression evaluator).</typeparam>
        /// <param name="name">Name of the field</param>
        /// <param name="value">Value to set it to.</param>
        public void SetDynamicFieldValue<T>(string name, T value)
        {
            dynamicFields_.SetDynamicFieldValue(name, value);
        }

        /// <summary>
        /// Delete a dynamic field/property
        /// </summary>
        /// <param name="name">Name of the field</param>
        public Boolean? DeleteDynamicField(string name)
        {
            return dynamicFields_.DeleteDynamicField(name);
        }


        /// <summary>
        /// Obtains the value of the dynamic field/property in question and returns it, if test returns true
        /// then the underlying value has the same type as the templated type given.  If either the field does not
        /// exist, false is returned or the template type does not match that of the underlying type.
        /// </summary>
        /// <typeparam name="T">Type of the underlying value, e.g. typeof(int).</typeparam>
        /// <param name="name">Name of the field to check.</param>
        /// <returns>Returns true if the dynamic field has the given name and the type defined, and if so the
        /// value is stored in result, false if otherwise.</returns>
        public bool GetDynamicFieldValue<T>(string name, ref T result)
        {
            return dynamicFields_.GetDynamicFieldValue(name, ref result);
        }

        /// <summary>
        /// Obtains the value of the dynamic field/property in question and returns it if that value
        /// is compatible with the given type set.  If either the field does not
        /// exist or the type does not match then null is returned.
        /// </summary>
        /// <typeparam name="T">Type of the underlying value, e.g. typeof(int).</typeparam>
        /// <param name="name">Name of the field to check.</param>
        /// <returns>Returns the value of the dynamic field cast to the template type T.</returns>
        public T GetDynamicFieldValue<T>(string name)
        {
            return dynamicFields_.GetDynamicFieldValue<T>(name);
        }

        /// <summary>
        /// Checks to see if a dynamic field is present in this object.
        /// </summary>
        /// <param name="name">Name of the dynamic field/property</param>
        /// <returns>Returns true if a field of the given name is present, otherwise false</returns>
        public bool IsDynamicFieldPresent(string name)
        {
            return dynamicFields_.IsDynamicFieldPresent(name);
        }


        /// <summary>
        /// Obtains the type of the dynamic property with the given name.
        /// </summary>
        /// <param name="name">Name of the dynamic field</param>
        /// <param name="type">Type of that dynamic field property.</param>
        /// <returns>true if there is a dynamic property of the given name, false otherwise.</returns>
        public bool GetDynamicFieldType(string name, out Type type)
        {
            return dynamicFields_.GetDynamicFieldType(name, out type);
        }

        /// <summary>
        /// Obtains all of the names of the dynamic fields.
        /// </summary>
        /// <returns>Names of all dynamic properties.</returns>
        public IEnumerable<string> GetDynamicFieldNames()
        {
            return dynamicFields_.GetDynamicFieldNames();
        }

        private void DynamicFields__DynamicPropertyChanged(object sender, string property)
        {
            // Only changes from this item's own store are passed on, and they are re-raised with
            // this item as the sender.
            if (sender == dynamicFields_ && DynamicPropertyChanged != null)
            {
                DynamicPropertyChanged(this, property);
            }
        }

        private void Checkbox__Checked(object sender, RoutedEventArgs e)
        {
            // Interacting with the control selects the row, so views that follow the tree
            // selection show this item.
            this.IsSelected = true;
        }
        private void Combobox__GotFocus(object sender, RoutedEventArgs e)
        {
            this.IsSelected = true;
        }
        private void Textbox__GotFocus(object sender, RoutedEventArgs e)
        {
            this.IsSelected = true;
        }

        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion methods

        #region static methods

        /// <summary>
        /// Gives the limit as shown to the end user: whole for integer items, as is otherwise.
        /// </summary>
        private static object limitText(PurifierTreeViewItem item, double limit)
        {
            // For int items the limit is truncated for display, so a limit of 2.7 shows as 2.
            return (item.valueType_ == typeof(int)) ? (object)(int)limit : limit;
        }

        /// <summary>
        /// Validation for numeric items. Any other value type passes. A value that parses and is in
        /// range is also stored in textboxValue_ as an int or a double before true is returned.
        /// </summary>
        private static bool checkDoubleRangeValue(PurifierTreeViewItem item, object value, object oldValue = null)
        {
            if (item.valueType_ == typeof(int) || item.valueType_ == typeof(double))
            {
                double dummy;
                if (double.TryParse(string.Concat(value), out dummy))
                {
                    int dummyint = ((int)dummy);

                    bool valid = false;
                    if (item.minValue_ != null && item.maxValue_ != null)
                    {
                        // With both limits set, the value must satisfy the lower bound and then
                        // the upper bound. The bound flags choose >= or >, and <= or <.
                        if ((item.gteq_ && dummy >= item.minValue_) || dummy > item.minValue_)
                        {
                            if ((item.lteq_ && dummy <= item.maxValue_) || dummy < item.maxValue_)
                            {
                                valid = true;
                            }
                            else
                            {
                                // The warning shows the range. An inclusive limit is shown bare
                                // and an exclusive one carries ">" or "<". For example, an
                                // exclusive 0 and an inclusive 10 give ">0" and "10".
                                string lowerrng = item.gteq_ ? String.Format("{0}", limitText(item, item.minValue_.Value)) : String.Format(">{0}", limitText(item, item.minValue_.Value));
                                string upperrng = item.lteq_ ? String.Format("{0}", limitText(item, item.maxValue_.Value)) : String.Format("<{0}", limitText(item, item.maxValue_.Value));
                                PurifierGUISettings.PurifierApplication.DisplayWarningMessage(String.Format(ErrorMessagesGUI.ERR_INVALID_VALUE_RANGE, lowerrng, upperrng));
                            }
                        }
                        else
                        {
                            string lowerrng = item.gteq_ ? String.Format("{0}", limitText(item, item.minValue_.Value)) : String.Format(">{0}", limitText(item, item.minValue_.Value));
                            string upperrng = item.lteq_ ? String.Format("{0}", limitText(item, item.maxValue_.Value)) : String.Format("<{0}", limitText(item, item.maxValue_.Value));
                            PurifierGUISettings.PurifierApplication.DisplayWarningMessage(String.Format(ErrorMessagesGUI.ERR_INVALID_VALUE_RANGE, lowerrng, upperrng));
                        }
                    }
                    else if (item.minValue_ != null)
                    {
                        if (item.gteq_)
                        {
                            if (dummy >= item.minValue_)
                            {
                                valid = true;
                            }
                            else
                            {
                                // The warning shows the comparison the value had to meet with the
                                // limit, for example ">= 1".
                                PurifierGUISettings.PurifierApplication.DisplayWarningMessage(String.Format(ErrorMessagesGUI.ERR_VALUE_OUTSIDE_THRESHOLD, item.gteq_ ? ">=" : ">", limitText(item, item.minValue_.Value)));
                            }
                        }
                        else
                        {
                            if (dummy > item.minValue_)
                            {
                                valid = true;
                            }
                            else
                            {
                                PurifierGUISettings.PurifierApplication.DisplayWarningMessage(String.Format(ErrorMessagesGUI.ERR_VALUE_OUTSIDE_THRESHOLD, item.gteq_ ? ">=" : ">", limitText(item, item.minValue_.Value)));
                            }
                        }
                    }
                    else if (item.maxValue_ != null)
                    {
                        if (item.lteq_)
                        {
                            if (dummy <= item.maxValue_)
                            {
                                valid = true;
                            }
                            else
                            {
                                PurifierGUISettings.PurifierApplication.DisplayWarningMessage(String.Format(ErrorMessagesGUI.ERR_VALUE_OUTSIDE_THRESHOLD, item.lteq_ ? "<=" : "<", limitText(item, item.maxValue_.Value)));
                            }
                        }
                        else
                        {
                            if (dummy < item.maxValue_)
                            {
                                valid = true;
                            }
                            else
                            {
                                PurifierGUISettings.PurifierApplication.DisplayWarningMessage(String.Format(ErrorMessagesGUI.ERR_VALUE_OUTSIDE_THRESHOLD, item.lteq_ ? "<=" : "<", limitText(item, item.maxValue_.Value)));
                            }
                        }
                    }
                    else
                    {
                        // No limits are set, so any number is accepted.
                        valid = true;
                    }
                    if (valid)
                    {
                        item.textboxValue_ = (item.valueType_ == typeof(int)) ? dummyint : dummy;
                        return true;
                    }
                    return false;
                }
                // Text that does not parse as a number always fails, with its own warning.
                PurifierGUISettings.PurifierApplication.DisplayWarningMessage(ErrorMessagesGUI.ERR_INVALID_NUMERIC_VALUE);
                return false;
            }
            return true;
        }
        #endregion static methods
    }

    /// <summary>
    /// Describes an extra button shown beside an item's text box. Only the Item position exists.
    /// </summary>
    public class ButtonOptions
    {
        public enum Position_e
        {
            Item = 0
        };

        public string Text { get; private set; }

        public Position_e Position { get; private set; }

        public ButtonOptions(string buttonText, Position_e position)
        {
            Text = buttonText;
            Position = position;
        }
    }

}
