/*
 * WPF dialog that collects extra parameters for the file whose name it shows in its header:
 * whether the data is MS/MS with a precursor m/z and charge, the polarity, and whether the data is
 * profile data. The charge combo box lists "1+" to "6+", and the polarity radio buttons relabel
 * that list in place. OK validates the precursor m/z when MS/MS is checked. Both OK and Cancel
 * copy the controls into nullable fields through saveAdditionalParameters, and the interface
 * getters read those fields, so the getters reflect user input only after the dialog closes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace quasanix.purifier.gui
{
    public partial class AmbiguousDataDlg : Window, INotifyPropertyChanged,
        purifier_api.IAdditionalDataSourceParameters
    {
        /// <summary>
        /// These stay null until saveAdditionalParameters copies the controls into them; the public
        /// getters turn null into false or 0.
        /// </summary>
        private bool? isMSMS_ = null;
        private double? precursorMZ_ = null;
        private int? precursorCharge_ = null;
        private bool? isPositive_ = null;
        private bool? isProfile_ = null;

        private ObservableCollection<String> chargeStates_ = null;
        /// <summary>
        /// Created on first access with "1+" through "6+", so position c always holds charge c + 1,
        /// which saveAdditionalParameters relies on.
        /// </summary>
        public ObservableCollection<String> ChargeStates
        {
            get
            {
                if (chargeStates_ == null)
                {
                    chargeStates_ = new ObservableCollection<string>
                    {
                        "1+",
                        "2+",
                        "3+",
                        "4+",
                        "5+",
                        "6+",
                    };
                }
                return chargeStates_;
            }
        }

        public string HeaderLabelText
        {
            get;
            private set;
        }

        public AmbiguousDataDlg(string filename)
        {
            this.InitializeComponent();

            this.percursorCharge_.DataContext = ChargeStates;
            // Index 1 selects "2+", so a charge of 2 is the default.
            this.percursorCharge_.SelectedIndex = 1;

            Help.HelpProvider.SetHelpString(this, "Documents/Overview/Projects.htm");

            HeaderLabelText = filename;

            headerLabel_.DataContext = this;
            Title = resources.Purifier.IDS_AMBIGUOUS_DATA;
        }

        /// <summary>
        /// The labels are rewritten in place rather than swapped as a list. The selected index is
        /// saved first and written back afterwards, so the same charge number stays selected when
        /// the sign changes.
        /// </summary>
        private void positive__Checked(object sender, RoutedEventArgs e)
        {
            int precursorChargeIndex = percursorCharge_.SelectedIndex;
            for (int c = 0; c < ChargeStates.Count; ++c)
            {
                ChargeStates[c] = String.Format("{0}+", c + 1);
            }
            percursorCharge_.SelectedIndex = precursorChargeIndex;
        }

        /// <summary>
        /// Same as positive__Checked but with a trailing minus, so index 1 then reads "2-".
        /// </summary>
        private void negative__Checked(object sender, RoutedEventArgs e)
        {
            int precursorChargeIndex = percursorCharge_.SelectedIndex;
            for (int c = 0; c < ChargeStates.Count; ++c)
            {
                ChargeStates[c] = String.Format("{0}-", c + 1);
            }
            percursorCharge_.SelectedIndex = precursorChargeIndex;
        }

        private void ok__Click(object sender, RoutedEventArgs e)
        {
            // The m/z is checked only in MS/MS mode. Characters other than digits, '.', ',' and
            // '-' are stripped first, so " 512.3 Th" parses as 512.3. Unparsable values or values
            // not above zero report an error naming the field and leave the dialog open.
            if (msms_.IsChecked == true)
            {
                double precursorMoverZ;
                if (!double.TryParse(
                    Regex.Replace(precursorMoverZ_.Text.Trim(), "[^0-9.,-]", ""),
                    out precursorMoverZ) || precursorMoverZ <= 0.0)
                {
                    Utilities.GUIUtils.ReportError(
                        String.Format(resources.Purifier.ERR_MSG_INVALID_PARAMETER,
                            precursorMZLabel_.Content.ToString().ToLower()), true);
                    return;
                }
            }

            saveAdditionalParameters();

            this.DialogResult = true;
        }

        private void cancel__Click(object sender, RoutedEventArgs e)
        {
            // Cancel still records the control values, so the getters reflect the dialog state
            // whichever button closes it.
            saveAdditionalParameters();
            this.DialogResult = false;
        }

        private void saveAdditionalParameters()
        {
            isMSMS_ = msms_.IsChecked;
 
            double precursorMoverZ;
            // A failed parse keeps any earlier m/z. With none, it falls back to 0.0, so
            // precursorMZ_ is never null after this method.
            if (IsMSMS() && double.TryParse(
                Regex.Replace(precursorMoverZ_.Text.Trim(), "[^0-9.,-]", ""), 
                out precursorMoverZ))
            {
                precursorMZ_ = precursorMoverZ;
            }

            if (!precursorMZ_.HasValue)
            {
                precursorMZ_ = 0.0;
            }

            // Index plus one gives the magnitude; for example, index 2 gives 3, stored as -3 when
            // positive_ is not checked. With no selection, index -1 gives 0.
            int precursorCharge = 
                percursorCharge_.SelectedIndex + 1;

            isPositive_ = positive_.IsChecked;

            precursorCharge_ = IsPositive() ?
                    precursorCharge : -precursorCharge;

            isProfile_ = profile_.IsChecked;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void raisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        /// <summary>
        /// A null (never saved) state and an unchecked state both count as false; IsPositive and
        /// IsProfile follow the same rule.
        /// </summary>
        public bool IsMSMS()
        {
            if (isMSMS_ != true)
            {
                return false;
            }
            return true;
        }

        public double GetPrecursorMoverZ()
        {
            if (precursorMZ_.HasValue)
            {
                return precursorMZ_.Value;
            }
            return 0.0;
        }

        public int GetPrecursorCharge()
        {
            if (precursorCharge_.HasValue)
            {
                return precursorCharge_.Value;
            }
            return 0;
        }

        public bool IsPositive()
        {
            if (isPositive_ != true)
            {
                return false;
            }
            return true;
        }

        public bool IsProfile()
        {
            if (isProfile_ != true)
            {
                return false;
            }
            return true;
        }
    }
}
