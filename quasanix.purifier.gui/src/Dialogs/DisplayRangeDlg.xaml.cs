/*
 * Collects a from/to display range as two text values, with localized captions exposed as
 * properties for the XAML to bind. The RangeFrom and RangeTo setters also raise change notices for
 * IsOkEnabled, so the OK button turns on only when both values hold non-blank text. Pressing OK
 * checks that both trimmed values are numeric and only then sets DialogResult. The caller reads
 * RangeFrom and RangeTo after that.
 */
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using PurifierApiExtensionMethods;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for DisplayRangeDlg.xaml
    /// </summary>
    public partial class DisplayRangeDlg : Window, INotifyPropertyChanged
    {
        #region Function
        public DisplayRangeDlg()
        {
            // InitializeComponent must run first so the window exists before its help topic is
            // attached.
            InitializeComponent();

            HelpProvider.SetHelpString(this, "Documents/Reference/Menus/View_menu.htm");
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers pass the property name as a literal string, so a renamed property needs its
        /// string changed too.
        /// </summary>
        private void raisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
        #endregion

        #region Properties
        #region Localized properties

        /// <summary>
        /// Gets localized text for Header 
        /// </summary>
        public string Header
        {
            get
            {
                return Purifier.TXT_RANGE_HEADER;
            }
        }
        /// <summary>
        /// Gets localized text for RangeLabel
        /// </summary>
        public string RangeLabel
        {
            get
            {
                return Purifier.TXT_RANGE_LABEL;
            }
        }

        /// <summary>
        /// Gets localized text for OK Button
        /// </summary>
        public string OkLabel
        {
            get
            {
                return Purifier.TXT_OK;
            }
        }
        /// <summary>
        /// Gets localized text for Cancel Button
        /// </summary>
        public string CancelLabel
        {
            get
            {
                return Purifier.TXT_CANCEL;
            }
        }
        #endregion

        /// <summary>
        /// Starts as an empty string, so IsOkEnabled is false when the dialog opens.
        /// </summary>
        private string rangeFromVal_ = "";
        /// <summary>
        /// Gets/Sets the Range from value
        /// </summary>
        public string RangeFrom
        {
            get
            {
                return rangeFromVal_;
            }
            set
            {
                rangeFromVal_ = value;
                raisePropertyChanged("RangeFrom");
                // IsOkEnabled is computed from both values, so any change to either one must
                // notify it.
                raisePropertyChanged("IsOkEnabled");
            }
        }


        private string rangeToVal_ = "";

        /// <summary>
        /// Gets/Sets the Range to value
        /// </summary>
        public string RangeTo
        {
            get
            {
                return rangeToVal_;
            }
            set
            {
                rangeToVal_ = value;
                raisePropertyChanged("RangeTo");
                raisePropertyChanged("IsOkEnabled");
            }
        }
        /// <summary>
        /// Returns whether both range values have been entered
        /// </summary>
        public bool IsOkEnabled
        {
            get
            {
                // Example: RangeFrom "100" and RangeTo "  " give false, because whitespace counts
                // as blank.
                return !RangeFrom.IsNullOrWhiteSpace() && !RangeTo.IsNullOrWhiteSpace();
            }
            // The assigned value is ignored; setting this only re-raises the change notice, which
            // makes bindings read the getter again.
            set
            {
                raisePropertyChanged("IsOkEnabled");
            }
        }


        private string unitsLabelTxt_ = "";
        /// <summary>
        /// Gets / Sets the units label text
        /// </summary>
        public string UnitsLabel
        {
            get
            {
                return unitsLabelTxt_;
            }
            set
            {
                // The formatted text is stored, not the raw value, so the getter returns the value
                // already placed into the localized unit template.
                unitsLabelTxt_ = string.Format(quasanix.purifier.gui.resources.Purifier.TXT_RANGE_UNIT_LABEL, value);
                raisePropertyChanged("UnitsLabel");
            }
        }
        #endregion

        private void ok__Click(object sender, RoutedEventArgs e)
        {
            // Only these trimmed copies are tested; the bound properties keep the text as typed.
            string valStrFrom = RangeFrom.Trim();
            string valStrTo = RangeTo.Trim();

            if (!valStrFrom.IsNumeric() || !valStrTo.IsNumeric())
            {
                // On bad input a warning is shown and DialogResult stays unset, so the dialog
                // remains open for correction.
                GUIUtils.DisplayWarningMessage(ErrorMessagesGUI.ERR_INVALID_NUMERIC_VALUE, true);
                return;
            }

            // Setting DialogResult closes a modally shown dialog and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
