/*
 * Keeps an editable list of mass deltas for a preferences dialog, sorted by delta value and bound
 * to the panel's controls, and moves that list to and from MassDeltaOptions objects and files.
 * Assigning Preferences stores a new options object built from the value, remembers the first
 * object assigned as the write-back source, and calls MsInitialise. MsInitialise wires the four
 * routed commands and fills MassDeltas from that source. The add, remove, save and load handlers
 * then edit the list or exchange it with a file, and ApplyChanges finally hands the list back to
 * the source as (value, name) pairs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api.distillerdata;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Controls;
using quasanix.purifier.gui.Help;
using System.Runtime.CompilerServices;
using PurifierApiExtensionMethods;
using quasanix.purifier.gui.Utilities;
using System.Linq;
using quasanix.msparser;


namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for MassDeltaPreferencesPanel.xaml
    /// This panel holds a set of mass delta options user can choose from.
    /// </summary>
    public partial class MassDeltaPreferencesPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the first assignment to Preferences, so later assignments never change which
        /// object ApplyChanges and a parameterless MsInitialise read and write.
        /// </summary>
        MassDeltaOptions sourcePreferences_;

        #region "Properties"

        /// <summary>
        /// Mass deltas data overview.
        /// </summary>
        public MassDeltaOptions Preferences
        {
            get { return preferences_; }
            set
            {
                // Reference comparison: assigning the same instance again does nothing, while any
                // other instance rebuilds preferences_ and reloads the list.
                if (preferences_ != value)
                {
                    // preferences_ is a separate object from value; the load command loads files
                    // into this object, not into the source.
                    preferences_ = new MassDeltaOptions(value);

                    if (sourcePreferences_ == null)
                    {
                        sourcePreferences_ = value;
                    }

                    // With null, MsInitialise fills the list from sourcePreferences_, not from the
                    // preferences_ object built on the line above.
                    MsInitialise(null);
                }
            }
        }
        MassDeltaOptions preferences_;

        /// <summary>
        /// Peptable label.
        /// </summary>
        public string DeltaHeader
        {
            get
            {
                return Purifier.IDS_PEPTABLE_DELTA;
            }
        }

        /// <summary>
        /// Name label.
        /// </summary>
        public string NameHeader
        {
            get
            {
                return Purifier.TXT_NAME;
            }
        }

        /// <summary>
        /// Add button label.
        /// </summary>
        public string AddHeader
        {
            get
            {
                return Purifier.IDS_ADD_BUTTON;
            }
        }

        /// <summary>
        /// Remove button label.
        /// </summary>
        public string RemoveHeader
        {
            get
            {
                // The leading underscore makes the next character the access key in a WPF label,
                // which matches the Alt+R binding for RemoveCommand.
                return "_" + Purifier.IDS_REMOVE_BUTTON;
            }
        }

        /// <summary>
        /// Load button label.
        /// </summary>
        public string LoadHeader
        {
            get
            {
                return Purifier.TXT_LOAD;
            }
        }

        /// <summary>
        /// Save button label.
        /// </summary>
        public string SaveHeader
        {
            get
            {
                return Purifier.TXT_SAVE;
            }
        }

        /// <summary>
        /// Display delta value hint.
        /// </summary>
        public string HintTxt
        {
            get
            {
                return Purifier.IDS_DISPLAY_DELTA_HINT;
            }
        }

        /// <summary>
        /// New mass delta value.
        /// </summary>
        public string DeltaValue
        {
            get
            {
                // Null is reported as empty so the blank checks and String.Format calls elsewhere
                // never receive null.
                return deltaValue_ == null ? String.Empty : deltaValue_;
            }
            set
            {
                // Only numeric or blank text is stored; other text is ignored and the previous
                // value stays. For example, "1.5" and "" are accepted, and "abc" is rejected.
                if (deltaValue_ != value && (value.IsNumeric() || value.IsNullOrWhiteSpace()))
                {
                    deltaValue_ = value;

                    raisePropertyChanged();
                    // The name field's enabled state and background are both derived from
                    // DeltaValue, so their bindings must be refreshed whenever it changes.
                    raisePropertyChanged(nameof(IsNameValueEnabled));
                    raisePropertyChanged(nameof(NameValueBackground));
                }
            }
        }
        string deltaValue_;

        /// <summary>
        /// Name of new mass delta.
        /// </summary>
        public string NameValue
        {
            get
            {
                return name_ == null ? String.Empty : name_;
            }
            set
            {
                if (name_ != value)
                {
                    name_ = value;

                    raisePropertyChanged();
                }
            }
        }
        string name_;

        /// <summary>
        /// Determines if name field is enabled.
        /// </summary>
        public bool IsNameValueEnabled
        {
            // A name can only be typed once a delta value has been entered.
            get { return !DeltaValue.IsNullOrWhiteSpace(); }
        }

        /// <summary>
        /// Name field background color, changes if name field is disabled.
        /// </summary>
        public Brush NameValueBackground
        {
            get
            {
                // Each read builds a new brush, grey while the name field is disabled and white
                // otherwise.
                if (!IsNameValueEnabled)
                    return new SolidColorBrush(Colors.LightGray);
                else
                    return new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Mass deltas.
        /// </summary>
        public ObservableCollection<Tuple<string, double, string>> MassDeltas
        {
            // Each tuple holds the name (Item1), the delta value (Item2) and the display text
            // (Item3), for example ("X", 15.995, "15.995 - X").
            get { return massDeltas_; }
            set
            {
                if (massDeltas_ != value)
                {
                    // Replacing the collection raises a change for MassDeltas, so bindings pick up
                    // the new instance.
                    massDeltas_ = value;
                    raisePropertyChanged();
                }
            }
        }
        ObservableCollection<Tuple<string, double, string>> massDeltas_;

        #endregion


        #region "Commands"

        /// <summary>
        /// Add button command.
        /// </summary>
        public static RoutedCommand AddCommand = new RoutedCommand();

        /// <summary>
        /// Remove button command.
        /// </summary>
        public static RoutedCommand RemoveCommand = new RoutedCommand();

        /// <summary>
        /// Save button command.
        /// </summary>
        public static RoutedCommand SaveCommand = new RoutedCommand();

        /// <summary>
        /// Load button command.
        /// </summary>
        public static RoutedCommand LoadCommand = new RoutedCommand();

        #endregion

        #region "Construction"

        /// <summary>
        /// Constructor.
        /// </summary>
        public MassDeltaPreferencesPanel()
        {
            // The collection must exist before InitializeComponent so that bindings evaluated
            // while the XAML loads find a non-null list.
            this.MassDeltas = new ObservableCollection<Tuple<string, double, string>>();

            this.InitializeComponent();

            // Registers the help topic that the load command later passes to its dialog helper.
            HelpProvider.SetHelpString(this, "Documents/Reference/Pref_Delta.htm");
        }

        /// <summary>
        /// Pass changes to the parent object.
        /// </summary>
        /// <param name="preferences">Container class for all the different types of preferences.</param>
        /// <remarks>If preferences are given - there is no need for this object to load sourcePreferences.</remarks>
        internal void ApplyChanges(DistillerData2 preferences = null)
        {
            // An explicitly supplied container takes precedence over the remembered source.
            MassDeltaOptions source = (preferences != null) ? preferences.MassDeltaPrefs : sourcePreferences_;

            // The array is sized to the list, and each entry is written in the list's sorted
            // order.
            Tuple<double, string>[] newDeltas = new Tuple<double, string>[this.MassDeltas.Count];
            int index = 0;
            foreach (var delta in this.MassDeltas)
            {
                // The options API takes (value, name), the reverse of the panel's tuple order, and
                // the display text is dropped.
                newDeltas[index] = new Tuple<double, string>(delta.Item2, delta.Item1);
                ++index;
            }

            source.SetMassDeltas(newDeltas);
        }

        /// <summary>
        /// Initialize preferences.
        /// </summary>
        /// <param name="preferences">Container class for all the different types of preferences.</param>
        /// <remarks>If preferences are given - there is no need for this object to load sourcePreferences.</remarks>
        internal void MsInitialise(DistillerData2 preferences = null)
        {
            #region Add

            // The CanExecute handler enables the Add button only while a delta value is present.
            this.CommandBindings.Add(new CommandBinding(AddCommand, this.addCommandBinding_Executed, this.canExecute_AddCommand));
            // Alt+A triggers Add from anywhere in the panel.
            this.InputBindings.Add(new KeyBinding(AddCommand, Key.A, ModifierKeys.Alt));
            this.addButton_.Command = AddCommand;

            #endregion
            #region Remove

            this.CommandBindings.Add(new CommandBinding(RemoveCommand, this.removeCommandBinding_Executed, this.canExecute_RemoveCommand));
            this.InputBindings.Add(new KeyBinding(RemoveCommand, Key.R, ModifierKeys.Alt));
            this.removeButton_.Command = RemoveCommand;

            #endregion
            #region Save

            this.CommandBindings.Add(new CommandBinding(SaveCommand, this.saveCommandBinding_Executed, this.canExecute_SaveCommand));
            // Save and Load get no keyboard shortcut, unlike Add and Remove.
            this.saveButton_.Command = SaveCommand;

            #endregion
            #region Load

            this.CommandBindings.Add(new CommandBinding(LoadCommand, this.loadCommandBinding_Executed, this.canExecute_LoadCommand));
            this.loadButton_.Command = LoadCommand;

            #endregion


            // Uses the same source selection as ApplyChanges, so a round trip without a container
            // reads and writes sourcePreferences_.
            MassDeltaOptions source = (preferences != null) ? preferences.MassDeltaPrefs : sourcePreferences_;

            this.MassDeltas.Clear();
            foreach (var delta in source.Deltas)
            {
                // The display text is the value followed by " - name" only when the name is not
                // blank. For example, 15.995 with "X" gives "15.995 - X", and with an empty name
                // gives "15.995".
                this.MassDeltas.Add(new Tuple<string, double, string>(delta.Item1, delta.Item2,
                                    String.Format("{0}{1}{2}", delta.Item2, !delta.Item1.IsNullOrWhiteSpace() ? " - " : "", delta.Item1)));
            }

            // OrderBy is stable, so entries with equal deltas keep their source order. The new
            // collection goes through the setter, which notifies the binding.
            this.MassDeltas = new ObservableCollection<Tuple<string, double, string>>(this.MassDeltas.OrderBy(i => i.Item2));

            if (PropertyChanged != null)
            {
                // An empty property name signals that all properties changed, so every header
                // label and field is re-read.
                PropertyChanged(this, new PropertyChangedEventArgs(String.Empty));
            }
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        private void raisePropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region Event processing

        private void addCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The name is trimmed, but the display text uses DeltaValue as typed. So "1.50" is
            // shown as "1.50" here, while the same entry loaded from a file shows "1.5".
            Tuple<string, double, string> newEntry = new Tuple<string, double, string>(NameValue.Trim(), DeltaValue.ToDouble(),
                                                                    String.Format("{0}{1}{2}", DeltaValue, !NameValue.Trim().IsNullOrWhiteSpace() ? " - " : "", NameValue.Trim()));
            this.MassDeltas.Add(newEntry);
            // Re-sorting into a new collection places the added entry at its position by delta
            // value.
            this.MassDeltas = new ObservableCollection<Tuple<string, double, string>>(this.MassDeltas.OrderBy(i => i.Item2));

            NameValue = String.Empty;
            // Clearing DeltaValue passes the setter's blank check, which disables the name field
            // and the Add command again.
            DeltaValue = String.Empty;
        }

        private void canExecute_AddCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Add is available only while a delta value has been entered, because the name alone
            // cannot form an entry.
            e.CanExecute = !this.DeltaValue.IsNullOrWhiteSpace();
        }

        private void removeCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The CanExecute handler ensures a selection exists before this removal runs.
            this.MassDeltas.Remove(this.massDeltasListBox_.SelectedItem as Tuple<string, double, string>);
            raisePropertyChanged(nameof(MassDeltas));
        }

        private void canExecute_RemoveCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Remove is enabled only while the list box has a selected item.
            e.CanExecute = (this.massDeltasListBox_.SelectedItem != null);
        }

        private void saveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog();
            // Offers *.rmd files first, with all files as the alternative.
            saveDialog.Filter = "Mascot Distiller Mass Deltas (*.rmd)|*.rmd|All files (*.*)|*.*";

            using (var winFormsHelper = new WinFormsHelpHelper(saveDialog, this))
                if ((saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) &&
                    !(saveDialog.FileName.IsNullOrWhiteSpace()))
                {
                    // The file is written from a new options object, so neither Preferences nor
                    // the source is changed by saving.
                    MassDeltaOptions options = new MassDeltaOptions();
                    // Clearing Deltas ensures the file holds exactly the list's entries, in sorted
                    // order.
                    options.Deltas.Clear();
                    foreach (var entry in MassDeltas)
                    {
                        options.AddMassDelta(entry.Item2, entry.Item1);
                    }

                    // A failed save is logged and reported only when the options object provides
                    // an error message.
                    if (!options.Save(saveDialog.FileName))
                    {
                        if (options.LastErrorMessage != null)
                        {
                            ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LEVEL_ERROR, ms_loggingmonitor.Source_e.SOURCE_UNKNOWN, (int)options.LastErrorMessage.Item1, options.LastErrorMessage.Item2);
                            GUIUtils.ReportError(options.LastErrorMessage.Item2, true);
                        }
                    }
                }
        }

        private void canExecute_SaveCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Saving is offered only when the list has at least one entry.
            e.CanExecute = (this.MassDeltas.Count > 0);
        }

        private void loadCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openDialog = new System.Windows.Forms.OpenFileDialog();
            openDialog.Filter = "Mascot Distiller Mass Deltas (*.rmd)|*.rmd|All files (*.*)|*.*";

            // Unlike the save dialog, this helper is given the panel's help string directly.
            using (var winFormsHelper = new WinFormsHelpHelper(openDialog, HelpProvider.GetHelpString(this)))
                if ((openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) &&
                    !(openDialog.FileName.IsNullOrWhiteSpace()))
                {
                    using (var waitCursor = new WaitCursor())
                    {
                        // The file is loaded into the working Preferences object; its deltas reach
                        // the source only when ApplyChanges later copies the list.
                        if (Preferences.Load(openDialog.FileName))
                        {
                            // The list is rebuilt from the loaded deltas only after a successful
                            // load, so on failure the current entries remain.
                            this.MassDeltas.Clear();
                            foreach (var entry in Preferences.Deltas)
                            {
                                this.MassDeltas.Add(new Tuple<string, double, string>(entry.Item1, entry.Item2,
                                                    String.Format("{0}{1}{2}", entry.Item2, !entry.Item1.IsNullOrWhiteSpace() ? " - " : "", entry.Item1)));
                            }

                            this.MassDeltas = new ObservableCollection<Tuple<string, double, string>>(this.MassDeltas.OrderBy(i => i.Item2));
                        }
                        else
                        {
                            // Pausing the wait cursor before the error is logged and reported lets
                            // the error dialog show a normal cursor.
                            waitCursor.PauseWait();

                            // Logs the error code and message from the failed load, then shows the
                            // message to the user.
                            ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LEVEL_ERROR, ms_loggingmonitor.Source_e.SOURCE_UNKNOWN, (int)Preferences.LastErrorMessage.Item1, Preferences.LastErrorMessage.Item2);
                            GUIUtils.ReportError(Preferences.LastErrorMessage.Item2, true);
                        }
                    }
                }
        }

        private void canExecute_LoadCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Load has no precondition, so it is always enabled.
            e.CanExecute = true;
        }

        #endregion
    }
}
