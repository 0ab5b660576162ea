/*
 * Dialog window that asks which part of a search to quantitate, passing the choice to an embedded
 * QuantHitRangePanel. OK only closes the dialog once the panel gives back a range that parses;
 * otherwise it shows an error and the dialog stays open. The caller then reads the choice through
 * GetSelectedRange.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.Utils;
using quasanix.purifier.gui.resources;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for QuantitateDlg.xaml
    /// </summary>
    public partial class QuantitateDlg : Window, INotifyPropertyChanged
    {
        private quasanix.purifier_api.Search search_ = null;

        public QuantitateDlg(quasanix.purifier_api.Search search)
        {
            // Set before InitializeComponent so bindings to Search and CurrentRangeText see the
            // search when the XAML loads.
            this.Search = search;
            InitializeComponent();
            // Done after InitializeComponent because quantRangePanel_ is created there; this sets
            // the panel's starting mode and database list.
            quantRangePanel_.Search = this.Search;
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region View Constructor Properties

        public quasanix.purifier_api.Search Search
        {
            get { return search_; }
            set
            {
                if (this.search_ != value)
                {
                    this.search_ = value;
                    RaisePropertyChanged("Search");
                }
            }
        }

        public string CurrentRangeText
        {
            get
            {
                // Shows the range text when the last quantitation covered only part of the hits,
                // otherwise the "all" text.
                if (this.search_.QuantitationResults != null && (this.search_.QuantitationResults.QuantifiedRange != null) && !this.search_.QuantitationResults.QuantifiedRange.IsAll)
                {
                    return String.Format(quasanix.purifier.gui.resources.Purifier.IDH_CURRENT_RANGE, this.search_.QuantitationResults.QuantifiedRange.ToRangeString());
                }
                else
                {
                    return String.Format(quasanix.purifier.gui.resources.Purifier.IDH_CURRENT_RANGE, quasanix.purifier.gui.resources.Purifier.IDS_ALL);
                }
            }
        }

        #endregion


        #region Resource Properties

        public string OK { get { return quasanix.purifier.gui.resources.Purifier.TXT_OK; } }
        public string Cancel { get { return quasanix.purifier.gui.resources.Purifier.TXT_CANCEL; } }

        public string QuantitateHeader { get { return Purifier.IDH_QUANTITATE; } }

        #endregion


        #region Public Methods

        /// <summary>
        /// Forwards to the panel, which returns false for range text that does not parse.
        /// </summary>
        public bool GetSelectedRange(out PurifierNumberRanges ranges)
        {

            return quantRangePanel_.GetSelectedRange(out ranges);
        }

        #endregion


        #region Private Methods
        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region UI Event Handlers

        private void ok__Click(object sender, RoutedEventArgs e)
        {
            PurifierNumberRanges ranges = null;
            if (GetSelectedRange(out ranges))
            {
                // True marks an accepted choice; the caller should still call GetSelectedRange to
                // get the ranges.
                DialogResult = true;
            }
            else
            {
                // Keeping DialogResult null makes window_Closing cancel any close, so the user can
                // correct the range.
                DialogResult = null;
                GUIUtils.DisplayMessage(ErrorMessagesGUI.ERR_INVALID_RANGE, true);
            }
        }

        private void window_Closing(object sender, CancelEventArgs e)
        {
            // A null DialogResult means no choice was confirmed, so the close is cancelled.
            if (DialogResult == null)
            {
                e.Cancel = true;
            }
        }

        #endregion
    }
}
