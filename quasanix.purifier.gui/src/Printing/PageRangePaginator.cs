using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using quasanix.msparser;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.progress;

namespace quasanix.purifier.gui.Printing {
  /// <summary>A document paginator that only outputs a subset of the fixed document based on a range of pages</summary>
  /// <remarks>Used to support documentViewer.Print's default behavior with respect to page ranges</remarks>
  public class PageRangePaginator : DocumentPaginator {
    /// <summary>
    /// The first page to print in the range
    /// </summary>
    private int firstPageIndex_;

    /// <summary>
    /// The last page to print in the range
    /// </summary>
    private int lastPageIndex_;

    /// <summary>
    /// The source paginator used to when we are realizing the pages of the document
    /// </summary>
    private DocumentPaginator paginator_;

    /// <summary>
    /// Contains the Progress ID for the paginator
    /// </summary>
    private long progressId_;

    /// <summary>
    /// Temporary holding area for the printers name
    /// </summary>
    private string printerName_;

    /// <summary>Initializes a new instance of the paginator</summary>
    /// <param name="source">The source paginator</param>
    /// <param name="startPage">The first page in the page range</param>
    /// <param name="lastPage">The last page in the page range</param>
    /// <param name="printerName">The name of the printer being used</param> 
    public PageRangePaginator(DocumentPaginator source, int startPage, int lastPage, string printerName) {
      // Stores the source paginator; every page request is forwarded to it with an index offset by
      // firstPageIndex_.
      paginator_ = source;
      // The dialog's page numbers are 1-based, but DocumentPaginator indices are 0-based, so page
      // 1 becomes index 0.
      firstPageIndex_ = startPage - 1;
      lastPageIndex_ = lastPage - 1;
      printerName_ = printerName;

      // If the start lies past the end of a known page count, the whole document is printed from
      // the first page instead.
      if (source.IsPageCountValid && firstPageIndex_ >= source.PageCount) {
        firstPageIndex_ = 0;
      }

      // An end past the document is clamped to the last page, e.g. range 3..99 on a 10-page source
      // gives indices 2..9.
      if (source.IsPageCountValid && lastPageIndex_ >= source.PageCount) {
        lastPageIndex_ = source.PageCount - 1;
      }

      // A start of 0 or below (a 1-based value of 0 or less) is pinned to the first page.
      if (firstPageIndex_ < 0) {
        firstPageIndex_ = 0;
      }

      if (lastPageIndex_ < 0) {
        lastPageIndex_ = 0;
      }

      // A reversed range is swapped rather than rejected, so 5..2 prints pages 2..5 and PageCount
      // is never zero or negative.
      if (firstPageIndex_ > lastPageIndex_) {
        int n = lastPageIndex_;
        lastPageIndex_ = firstPageIndex_;
        firstPageIndex_ = n;
      }
    }

    /// <inheritdoc />
    public override DocumentPage GetPage(int pageNumber) {
      if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.Information, ms_loggingmonitor.Source_e.Main)) {
        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.Information, ms_loggingmonitor.Source_e.Peaklist, (int)ErrorCodes_e.PrintingPage, string.Format("Printing page {0}", pageNumber));
      }

      // pageNumber is relative to this range; with firstPageIndex_ 4, page 0 here is page 4 of the
      // source.
      int pageIndex = pageNumber + firstPageIndex_;
      // The progress item is created only when page 0 is requested, so progress reporting assumes
      // pages are fetched in order starting at zero.
      if (pageNumber == 0) {
        progressId_ = PurifierProgressPump.GetDefaultProgressPump().AddProgressItem(1, "Printing", true, false, true);
      }

      // Percent per page, e.g. 4 pages gives 25.0, so pages 0..3 report 0, 25, 50 and 75; 100 is
      // never reported by this update.
      double progress = (100.0 / PageCount);
      short prog = ( short )((pageNumber * progress));
      PurifierProgressPump.GetDefaultProgressPump().UpdateProgress(progressId_, 1, prog, prog, false, string.Format(Purifier.IDS_SENDING_PRINT_PAGE, pageNumber + 1, PageCount, printerName_ ), ProgressStatus.InProgress);
      // The finally block runs even if the source throws, so the progress item for the last page
      // is still completed and removed.
      try {
        return paginator_.GetPage(pageIndex);
      } finally {
        // Completion is tied to the last page being requested, not to the job finishing; if that
        // page is never requested the item stays open.
        if (pageNumber == PageCount - 1) {
          if (PurifierProgressPump.GetDefaultProgressPump().CompleteTask(progressId_)) {
            PurifierProgressPump.GetDefaultProgressPump().RemoveProgressItem(progressId_);
          }
        }
      }
    }

    /// <summary>Gets a value indicating whether execution of the paginator is completed</summary>
    /// <returns>This paginator returns true always as we can return a valid number of pages (that only shows a subset of the whole document)</returns>
    public override bool IsPageCountValid {
      // Always true because the range is fixed in the constructor and does not depend on the
      // source finishing its layout.
      get { return true; }
    }

    /// <summary>Gets a count of the number of pages currently formatted</summary>
    /// <returns>The count of the number of pages that have been formatted</returns>
    public override int PageCount {
      // Inclusive range, so indices 2..5 give 4 pages; the constructor ordering keeps this at
      // least 1.
      get { return lastPageIndex_ - firstPageIndex_ + 1; }
    }

    /// <summary>Gets or sets the suggested page size</summary>
    /// <returns>The suggested page size</returns>
    public override Size PageSize {
      get {
        return paginator_.PageSize;
      }

      // Writes through to the source paginator, so the size change also affects the wrapped
      // document.
      set {
        paginator_.PageSize = value;
      }
    }

    /// <summary>Gets the document content to be paginated</summary>
    /// <returns>The content to be paginated</returns>
    public override IDocumentPaginatorSource Source {
      get { return paginator_.Source; }
    }
  }
}
