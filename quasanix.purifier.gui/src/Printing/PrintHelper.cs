using System;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using quasanix.msparser;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using PurifierApiExtensionMethods;
using System.ComponentModel;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace quasanix.purifier.gui.Printing {
  /// <summary>
  /// Contains methods for preparing a report Grid or Tree subsets of it as XPS documents, and 
  /// displaying these documents in a print preview window, as well as for the generation of the PrintTicket for these prints.
  /// </summary>
  internal class PrintHelper {
    /// <summary>
    /// A single dialog shared by every method, so the printer, ticket and range a user picks carry
    /// over to later calls. Each method resets orientation and range mode before use.
    /// </summary>
    private static PrintDialog dlg_;

    /// <summary>
    /// Displays a print preview dialog for peaklists, findings, etc...
    /// </summary>
    /// <param name="grid">the datagrid from the view</param> 
    /// <param name="gridFooter">An optional footer that can be attached</param> 
    /// <param name="title">The titel of the report</param> 
    /// <param name="applicationWindow">Holds a reference to the applixation window</param> 
    public static void PrintPreview(System.Windows.Controls.DataGrid grid, FrameworkElement gridFooter, string title, IPurifierGUIApplication applicationWindow) {
      // Created lazily on first use; this must run on the UI thread because PrintDialog is a WPF
      // dialog.
      if (dlg_ == null) {
        dlg_ = new PrintDialog();
      }

      // Setting these can throw, for example when the selected print queue cannot supply a ticket;
      // the exception is swallowed so the preview still opens with the previous settings.
      try {
        dlg_.PrintTicket.PageOrientation = PageOrientation.Portrait;
        dlg_.PageRangeSelection = PageRangeSelection.AllPages;
        dlg_.UserPageRangeEnabled = true;
      } catch {
        //Do not know why this happens...
      }

      // The temporary file is tied to the active project manager and is disposed when the preview
      // closes. The XPS document must not be used after this block ends.
      using (TemporaryFile temporaryFile = new TemporaryFile(applicationWindow.ActiveProjectManager, ".xps")) {
        string temporaryFilePath = temporaryFile.FilePath;
        // Any stale file at the path is removed so that XpsDocument creates a fresh package
        // instead of opening old content.
        if (File.Exists(temporaryFilePath)) {
          File.Delete(temporaryFilePath);
        }

        using (WaitCursor cursor = new WaitCursor()) {
          try {
            // The writing document must be disposed before the same path is reopened for reading;
            // otherwise the package is incomplete or still locked.
            using (XpsDocument printDocument = new XpsDocument(temporaryFilePath, FileAccess.ReadWrite)) {

              XpsDocumentWriter printWriter = XpsDocument.CreateXpsDocumentWriter(printDocument);

              string docCaption = title;
              //Paginator which takes all the pages and scales it to fit the size of the paper in the printer.
              Size pageSize = new Size(dlg_.PrintableAreaWidth, dlg_.PrintableAreaHeight);
              // The page size comes from the dialog's printable area, so the preview layout
              // matches the printer that is currently selected. The trailing false differs from
              // the Print path, which passes true.
              DataGridDocumentPaginator paginator = new DataGridDocumentPaginator(grid, gridFooter, docCaption, pageSize, new Thickness(30, 20, 30, 20), false);
              // Gives the grid the paginator it will print through; this must happen before Write
              // triggers pagination.
              grid.SetupPrintTable(paginator);
              printWriter.Write(paginator);
            }

            using (XpsDocument fixedPrintDocument = new XpsDocument(temporaryFilePath, FileAccess.Read)) {

              FixedDocumentSequence s = fixedPrintDocument.GetFixedDocumentSequence();
              // Uses the project file name without its extension as the preview label.
              PrintPreviewDlg printPreview = new PrintPreviewDlg(grid, gridFooter, System.IO.Path.GetFileNameWithoutExtension(applicationWindow.ActiveProjectDocument.ProjectManager.Filename), title);

              // The viewer is looked up by its XAML name, and if no element with that name exists,
              // no preview appears and no error is reported.
              if (printPreview.FindName("dv1") is DocumentViewer printDocumentViewer) {
                //Stop showing wait cursor during preview...
                cursor.PauseWait();
                // The sequence is read from the open package, so the dialog must be modal and
                // close before fixedPrintDocument is disposed.
                printDocumentViewer.Document = s;

                //Set the owner of the print preview to the main application window
                printPreview.Owner = applicationWindow.ApplicationMainWindow;
                printPreview.BusyShowDialog();
              }
            }
          } catch (Exception exp) {
            // Failures during writing or preview are reported to the user rather than rethrown, so
            // callers cannot tell whether the preview was shown.
            applicationWindow.ReportException(exp, ms_loggingmonitor.Source_e.Peaklist);
          }
        }
      }
    }

    /// <summary>
    /// Displays a print preview dialog for peaklists, findings, etc...
    /// </summary>
    /// <param name="table">the tabl ethat contains the datagrids that need to be printed</param> 
    /// <param name="applicationWindow">Holds a reference to the applixation window</param> 
    public static void PrintPreview(PeakListTable table, IPurifierGUIApplication applicationWindow) {
      if (dlg_ == null) {
        dlg_ = new PrintDialog();
      }

      try {
        dlg_.PrintTicket.PageOrientation = PageOrientation.Portrait;
        dlg_.PageRangeSelection = PageRangeSelection.AllPages;
        dlg_.UserPageRangeEnabled = true;
      } catch {
        //Do not know why this happens...
      }

      using (TemporaryFile temporaryFile = new TemporaryFile(applicationWindow.ActiveProjectManager, ".xps")) {
        string temporaryFilePath = temporaryFile.FilePath;
        if (File.Exists(temporaryFilePath)) {
          File.Delete(temporaryFilePath);
        }

        using (WaitCursor cursor = new WaitCursor()) {
          try {
            using (XpsDocument printDocument = new XpsDocument(temporaryFilePath, FileAccess.ReadWrite)) {

              XpsDocumentWriter printWriter = XpsDocument.CreateXpsDocumentWriter(printDocument);

              string docCaption = table.PeakListTitle;
              //Paginator which takes all the pages and scales it to fit the size of the paper in the printer.
              Size pageSize = new Size(dlg_.PrintableAreaWidth, dlg_.PrintableAreaHeight);
              // Same flow as the DataGrid preview, except that it has no footer and the trailing
              // flag is true.
              DataGridDocumentPaginator paginator = new DataGridDocumentPaginator(table.DataGrid, docCaption, pageSize, new Thickness(30, 20, 30, 20), true);
              table.DataGrid.SetupPrintTable(paginator);
              printWriter.Write(paginator);
            }

            using (XpsDocument fixedPrintDocument = new XpsDocument(temporaryFilePath, FileAccess.Read)) {

              FixedDocumentSequence s = fixedPrintDocument.GetFixedDocumentSequence();
              PrintPreviewDlg printPreview = new PrintPreviewDlg(table, System.IO.Path.GetFileNameWithoutExtension(applicationWindow.ActiveProjectDocument.ProjectManager.Filename));

              if (printPreview.FindName("dv1") is DocumentViewer printDocumentViewer) {
                //Stop showing wait cursor during preview...
                cursor.PauseWait();
                printDocumentViewer.Document = s;

                //Set the owner of the print preview to the main application window
                printPreview.Owner = applicationWindow.ApplicationMainWindow;
                printPreview.BusyShowDialog();
              }
            }
          } catch (Exception exp) {
            applicationWindow.ReportException(exp, ms_loggingmonitor.Source_e.Peaklist);
          }
        }
      }
    }

    /// <summary>
    /// Displays a print preview dialog for live scans, etc...
    /// </summary>
    /// <param name="scanView">the scanview of the experiments</param> 
    /// <param name="applicationWindow">Holds a reference to the applixation window</param> 
    public static void PrintPreview(ScanViewAxWrapper scanView, IPurifierGUIApplication applicationWindow) {
      if (dlg_ == null) {
        dlg_ = new PrintDialog();
      }

      try {
        dlg_.PrintTicket.PageOrientation = PageOrientation.Landscape;
        dlg_.PageRangeSelection = PageRangeSelection.AllPages;
        // Page ranges are turned off for scan views because PrintVisual in Print cannot honour
        // them.
        dlg_.UserPageRangeEnabled = false;
      } catch {
        //Do not know why this happens...
      }

      using (TemporaryFile temporaryFile = new TemporaryFile(applicationWindow.ActiveProjectManager, ".xps")) {
        string temporaryFilePath = temporaryFile.FilePath;
        if (File.Exists(temporaryFilePath)) {
          File.Delete(temporaryFilePath);
        }

        using (WaitCursor cursor = new WaitCursor()) {
          try {
            using (XpsDocument printDocument = new XpsDocument(temporaryFilePath, FileAccess.ReadWrite)) {

              XpsDocumentWriter printWriter = XpsDocument.CreateXpsDocumentWriter(printDocument);
              //Paginator which takes all the pages and scales it to fit the size of the paper in the printer.
              printWriter.Write(scanView.GetPrintable(dlg_, true));
            }

            using (XpsDocument fixedPrintDocument = new XpsDocument(temporaryFilePath, FileAccess.Read)) {

              FixedDocumentSequence s = fixedPrintDocument.GetFixedDocumentSequence();
              PrintPreviewDlg printPreview = new PrintPreviewDlg(scanView);

              if (printPreview.FindName("dv1") is DocumentViewer printDocumentViewer) {
                //Stop showing wait cursor during preview...
                cursor.PauseWait();
                printDocumentViewer.Document = s;

                //Set the owner of the print preview to the main application window
                printPreview.Owner = applicationWindow.ApplicationMainWindow;
                printPreview.BusyShowDialog();
              }
            }
          } catch (Exception exp) {
            applicationWindow.ReportException(exp, ms_loggingmonitor.Source_e.Peaklist);
          }
        }
      }
    }

    /// <summary>
    /// Displays a print preview dialog in a landscape page
    /// </summary>
    /// <param name="element">the element to print</param> 
    /// <param name="applicationWindow">Holds a reference to the applixation window</param> 
    /// <param name="title">title of the element</param>
    public static void PrintPreview(FrameworkElement element, IPurifierGUIApplication applicationWindow, string title) {
      if (dlg_ == null) {
        dlg_ = new PrintDialog();
      }

      try {
        dlg_.PrintTicket.PageOrientation = PageOrientation.Landscape;
        dlg_.PageRangeSelection = PageRangeSelection.AllPages;
        dlg_.UserPageRangeEnabled = false;
      } catch {
        //Do not know why this happens...
      }

      using (TemporaryFile temporaryFile = new TemporaryFile(applicationWindow.ActiveProjectManager, ".xps")) {
        string temporaryFilePath = temporaryFile.FilePath;
        if (File.Exists(temporaryFilePath)) {
          File.Delete(temporaryFilePath);
        }

        using (WaitCursor cursor = new WaitCursor()) {
          try {
            using (XpsDocument printDocument = new XpsDocument(temporaryFilePath, FileAccess.ReadWrite)) {

              XpsDocumentWriter printWriter = XpsDocument.CreateXpsDocumentWriter(printDocument);
              //Paginator which takes all the pages and scales it to fit the size of the paper in the printer.
              printWriter.Write(element.GetPrintable(dlg_, true));
            }

            using (XpsDocument fixedPrintDocument = new XpsDocument(temporaryFilePath, FileAccess.Read)) {

              FixedDocumentSequence s = fixedPrintDocument.GetFixedDocumentSequence();
              // "Description" is passed as a fixed literal, not taken from the title or the
              // element.
              PrintPreviewDlg printPreview = new PrintPreviewDlg(element, "Description", title);

              if (printPreview.FindName("dv1") is DocumentViewer printDocumentViewer) {
                //Stop showing wait cursor during preview...
                cursor.PauseWait();
                printDocumentViewer.Document = s;

                //Set the owner of the print preview to the main application window
                printPreview.Owner = applicationWindow.ApplicationMainWindow;
                printPreview.BusyShowDialog();
              }
            }
          } catch (Exception exp) {
            applicationWindow.ReportException(exp, ms_loggingmonitor.Source_e.Peaklist);
          }
        }
      }
    }

    /// <summary>
    /// Prints the current scan view
    /// </summary>
    /// <param name="scanView">the scanview of the experiments</param> 
    /// <returns>indicates if the user clicked ok</returns>
    public static bool Print(ScanViewAxWrapper scanView) {
      if (dlg_ == null) {
        dlg_ = new PrintDialog();
      }

      try {
        dlg_.PrintTicket.PageOrientation = PageOrientation.Landscape;
        dlg_.PageRangeSelection = PageRangeSelection.AllPages;
        dlg_.UserPageRangeEnabled = false;
      } catch {
        //Do not know why this happens...
      }

      // The busy lock spans the dialog and the whole print job, so the application cannot start
      // other work while printing.
      using (new ApplicationBusyLock()) {
        if (dlg_.ShowDialog() == true) {
          using (WaitAndTaskTimer printTimer = new WaitAndTaskTimer("Printing ScanView", ms_loggingmonitor.getDefaultMonitor())) { 
            //you cannot specify the page range...
            dlg_.PrintVisual(scanView.GetPrintable(dlg_), scanView.GetPrintDescription());
          }
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Prints the current table, no page range supported!
    /// </summary>
    /// <param name="table">the table that needs to be printed</param> 
    /// <param name="description">the description of the printed table</param> 
    /// <returns>indicates if the user clicked ok</returns>
    public static bool Print(PeakListTable table, string description = "") {
      if (dlg_ == null) {
        dlg_ = new PrintDialog();
      }

      try {
        dlg_.PrintTicket.PageOrientation = PageOrientation.Portrait;
        dlg_.PageRangeSelection = PageRangeSelection.AllPages;
        dlg_.UserPageRangeEnabled = true;
      } catch {
        //Do not know why this happens...
      }
    
      using (new ApplicationBusyLock()) {    
        if (dlg_.ShowDialog() == true) {
          string docCaption = table.PeakListTitle;

          Size pageSize = new Size(dlg_.PrintableAreaWidth, dlg_.PrintableAreaHeight);
          DocumentPaginator paginator = new DataGridDocumentPaginator(table.DataGrid, docCaption, pageSize, new Thickness(30, 20, 30, 20), true);
          // The as-cast cannot yield null here, because the variable was just assigned a
          // DataGridDocumentPaginator.
          table.DataGrid.SetupPrintTable(paginator as DataGridDocumentPaginator);

          string descriptionForPrint = description;
          // If no description is given, the job name falls back first to the source file name and
          // then to the caption.
          if (descriptionForPrint.IsNullOrWhiteSpace()) {
            if (table.PeakListTreeNode != null && table.PeakListTreeNode.GetSource() != null) {
              descriptionForPrint = Path.GetFileNameWithoutExtension(table.PeakListTreeNode.GetSource().MdroDataSource.Path);
            } else {
              descriptionForPrint = docCaption;
            }
          }

          using (WaitAndTaskTimer printTimer = new WaitAndTaskTimer("Printing PeakListTable", ms_loggingmonitor.getDefaultMonitor())) { 
            // The page range is applied only when the user chose one; PageFrom and PageTo are
            // 1-based and the constructor clamps and orders them.
            if (dlg_.PageRangeSelection != PageRangeSelection.AllPages) {
              // The progress text shows the printer's share name, or its queue name when the
              // printer is not shared.
              paginator = new PageRangePaginator(paginator, dlg_.PageRange.PageFrom, dlg_.PageRange.PageTo, dlg_.PrintQueue.ShareName.IsNullOrWhiteSpace() ? dlg_.PrintQueue.Name : dlg_.PrintQueue.ShareName);
            } else {
              // Even for all pages the paginator is wrapped, so that per-page progress is still
              // reported; paginator.PageCount is read from the source before the wrap.
              paginator = new PageRangePaginator(paginator, 1, paginator.PageCount, dlg_.PrintQueue.ShareName.IsNullOrWhiteSpace() ? dlg_.PrintQueue.Name : dlg_.PrintQueue.ShareName);
            }

            // PrintDocument pulls pages through GetPage, which drives the progress item that
            // PageRangePaginator creates and removes.
            dlg_.PrintDocument(paginator, descriptionForPrint);
          }
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Prints a datagrid that is selected...
    /// </summary>
    /// <param name="grid">the datagrid that needs to be printed</param> 
    /// <param name="gridFooter">the optional footer description</param> 
    /// <param name="title">the title or file description of the grid</param> 
    /// <param name="description">the description of the printed table</param>  
    /// <returns>indicates if the user clicked ok</returns>
    public static bool Print(System.Windows.Controls.DataGrid grid, FrameworkElement gridFooter, string title, string description = "") {
      if (dlg_ == null) {
        dlg_ = new PrintDialog();
      }

      try {
        dlg_.PrintTicket.PageOrientation = PageOrientation.Portrait;
        dlg_.PageRangeSelection = PageRangeSelection.AllPages;
        dlg_.UserPageRangeEnabled = true;
      } catch {
        //Do not know why this happens...
      }

      using (new ApplicationBusyLock()) {
        if (dlg_.ShowDialog() == true) {
          string docCaption = title;

          Size pageSize = new Size(dlg_.PrintableAreaWidth, dlg_.PrintableAreaHeight);
          DocumentPaginator paginator = new DataGridDocumentPaginator(grid, gridFooter, docCaption, pageSize, new Thickness(30, 20, 30, 20), true);

          grid.SetupPrintTable(paginator as DataGridDocumentPaginator);

          using (WaitAndTaskTimer printTimer = new WaitAndTaskTimer("Printing DataGrid", ms_loggingmonitor.getDefaultMonitor())) { 
            if (dlg_.PageRangeSelection != PageRangeSelection.AllPages) {
              paginator = new PageRangePaginator(paginator, dlg_.PageRange.PageFrom, dlg_.PageRange.PageTo, dlg_.PrintQueue.ShareName.IsNullOrWhiteSpace() ? dlg_.PrintQueue.Name : dlg_.PrintQueue.ShareName);
            } else {
              paginator = new PageRangePaginator(paginator, 1, paginator.PageCount, dlg_.PrintQueue.ShareName.IsNullOrWhiteSpace() ? dlg_.PrintQueue.Name : dlg_.PrintQueue.ShareName);
            }

            // Unlike the table overload, the job name here is always the caption; the description
            // parameter has no effect.
            dlg_.PrintDocument(paginator, docCaption);
          }
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Get the printer settings
    /// </summary>
    /// <param name="printer">the printer</param> 
    /// <returns>a copy of the print ticket of the printer</returns>
    private static PrintTicket getPrinterSettings(PrintQueue printer) {
      try {
        PrintDialog dlg = new PrintDialog();

        string selectedPrinterName = printer.FullName;
        string currentPrinterName = dlg.PrintQueue.FullName;

        PrintTicket ticket;
        //no we change the default printer to the selected one, get the ticket, and change it back..
        if (currentPrinterName != selectedPrinterName) {
          NativeMethods.SetDefaultPrinter(selectedPrinterName);

          dlg = new PrintDialog();

          ticket = dlg.PrintTicket;

          // If an exception is thrown between the two SetDefaultPrinter calls, the default is not
          // switched back.
          NativeMethods.SetDefaultPrinter(currentPrinterName);

        } else {
          ticket = dlg.PrintTicket;
        }

        // A clone is returned so that callers can edit it without changing the dialog's ticket.
        return ticket.Clone();
      } catch (Exception a) {
        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Peaklist, a.HResult, a.Message);
      }

      // This is reached only after an exception, and falls back to the queue's current job ticket.
      return printer.CurrentJobSettings.CurrentPrintTicket.Clone();
    }
  }
}
