/*
 * Shows a print preview for one of several sources (a scan view wrapper, a data grid with an
 * optional footer, a framework element or a peak list table) and prints it when the Print command
 * runs. Each constructor stores its source in one object-typed field, and the print handler picks
 * a PrintHelper.Print overload by the source's runtime type. A successful print sets DialogResult
 * to true, which closes the window; this requires the dialog to have been opened with ShowDialog.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Input;

using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Printing;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.resources;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
#endregion

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Print Preview Dialog Box Class
    /// </summary>
    public partial class PrintPreviewDlg : Window
    {
        #region Private Fields

        /// <summary>
        /// Holds whichever source the constructor received, or null after the parameterless
        /// constructor; the print handler tests its runtime type.
        /// </summary>
        private object previewSource_;

        /// <summary>
        /// Set only by the grid constructor and passed to the grid print overload; null for every
        /// other source.
        /// </summary>
        private FrameworkElement gridFooterElement_;

        /// <summary>
        /// Not set by the parameterless or scan-view constructors, so it stays null for those
        /// sources.
        /// </summary>
        private string printDescription_;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// PrintPreviewDlg class constructor
        /// </summary>
        public PrintPreviewDlg ()
        {
            InitializeComponent ();
            HelpProvider.SetHelpString (this, "Documents/CSH/afx_hidw_preview_bar.htm");
        }


        public PrintPreviewDlg (ScanViewAxWrapper scanView)
        {
            InitializeComponent ();

            // Title for this source comes from the wrapper's own print description, not from a
            // caller-supplied string.
            previewSource_ = scanView;

            Title = String.Format (Purifier.TXT_PRINT_PREVIEW, scanView.GetPrintDescription ());

            HelpProvider.SetHelpString (this, "Documents/CSH/afx_hidw_preview_bar.htm");
        }

        public PrintPreviewDlg (DataGrid grid, FrameworkElement gridFooterElement, string printDescription, string title)
        {
            InitializeComponent ();

            previewSource_ = grid;
            gridFooterElement_ = gridFooterElement;
            
            // This title is also passed to the grid print overload as the printed heading.
            Title = title;
            printDescription_ = printDescription;

            HelpProvider.SetHelpString (this, "Documents/CSH/afx_hidw_preview_bar.htm");
        }

        public PrintPreviewDlg (FrameworkElement document, string printDescription, string title)
        {
            InitializeComponent ();

            previewSource_ = document;

            Title = title;
            printDescription_ = printDescription;

            HelpProvider.SetHelpString (this, "Documents/CSH/afx_hidw_preview_bar.htm");
        }

        public PrintPreviewDlg (PeakListTable table, string printDescription)
        {
            InitializeComponent ();

            previewSource_ = table;

            Title = String.Format (Purifier.TXT_PRINT_PREVIEW, table.PeakListTitle);      
            printDescription_ = printDescription;

            HelpProvider.SetHelpString (this, "Documents/CSH/afx_hidw_preview_bar.htm");
        }

        #endregion Constructors

        #region Event Handlers

        private void canExecutePrint (object sender, CanExecuteRoutedEventArgs e)
        {
            // Print is always enabled, whatever the source; marking it handled stops the query
            // from routing further.
            e.CanExecute = true;
            e.Handled = true;
        }

        private void printCommandBinding_Executed (object sender, ExecutedRoutedEventArgs e)
        {
            if (previewSource_ is ScanViewAxWrapper)
            {
                // Stays open if printing fails or is cancelled, so the user can retry or close it.
                if (PrintHelper.Print (previewSource_ as ScanViewAxWrapper))
                {
                    DialogResult = true;
                }
            }
            else if (previewSource_ is PeakListTable)
            {
                if (PrintHelper.Print (previewSource_ as PeakListTable, printDescription_))
                {
                    DialogResult = true;
                }
            }
            else if (previewSource_ is DataGrid)
            {
                if (PrintHelper.Print (previewSource_ as DataGrid, gridFooterElement_, Title, printDescription_))
                {
                    DialogResult = true;
                }
            }
            else
            {
                // Covers a plain framework element and a null source: the dialog closes with
                // DialogResult true without calling PrintHelper.
                DialogResult = true;
            }

            e.Handled = true;
        }

        private void window_Loaded (object sender, RoutedEventArgs e)
        {
        }

        private void dv1_Loaded (object sender, RoutedEventArgs e)
        {
            // Runs from the element's Loaded event, once that element exists.
            dv1.FitToMaxPagesAcross (1);
        }

        #endregion Event Handlers
    }
}
