/*
 * Modal dialog that collects text to find in the tree. SearchString holds the text and notifies
 * bindings on every set, and the find button closes the dialog with a true result, leaving the
 * text in SearchString for the code that opened it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Help;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for FindDlg.xaml
    /// </summary>
    public partial class FindDlg : Window, INotifyPropertyChanged
    {
        //The string we are searching on
        private string searchString_;

        #region Bindable Properties

        public string Header { get { return Purifier.IDS_FIND_IN_TREE; } }

        public string LabelText { get { return Purifier.TXT_TEXT_TO_FIND; } }

        public string FindButtonText { get { return Purifier.IDS_FIND; } }

        public string CancelButtonText { get { return Purifier.TXT_CANCEL; } }

        public string SearchString
        {
            get
            {
                return searchString_;
            }
            set
            {
                searchString_ = value;
                // Notifies even when the value is unchanged.
                raisePropertyChanged("SearchString");
            }
        }

        #endregion

        public FindDlg()
        {
            InitializeComponent();

            // The box opens empty; the user's text replaces it through
            // the two-way binding.
            SearchString = string.Empty;
            HelpProvider.SetHelpString(this, "Documents/Reference/Menus/Edit_menu.htm");
        }

        #region Property Changed Notification

        public event PropertyChangedEventHandler PropertyChanged;
        private void raisePropertyChanged(String p)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
        #endregion

        private void login_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
