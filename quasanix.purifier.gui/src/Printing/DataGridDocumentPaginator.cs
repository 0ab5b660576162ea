/*
 * Builds each printed page of a DataGrid on demand. The constructor takes a fixed snapshot of the
 * visible columns and the data rows. RowsPerPage and PageCount are recomputed from the current
 * PageSize on every read, so setting PageSize repaginates the same snapshot. GetPage lays out a
 * WPF panel for one page and raises FormatColumnHeader and FormatCell for each cell so the caller
 * can restyle it. It then forces layout, because the panel is never shown in a window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace quasanix.purifier.gui.Printing
{
    /// <summary>
    /// Called for each printed cell; rowIndex counts the rows of the page from 1 (row 0 is the
    /// column headings).
    /// </summary>
    public delegate void FormatCell(DataGridDocumentPaginator sender, int rowIndex, int columnIndex,
        int dataGridRowIndex, int dataGridColumnIndex, UIElement cellContents);

    /// <summary>
    /// Called for each printed column heading.
    /// </summary>
    public delegate void FormatColumnHeader(DataGridDocumentPaginator sender, int columnIndex,
        int dataGridColumnIndex, UIElement cellContents);

    /// <summary>
    /// Prints the rows of a DataGrid as a table spread over pages: a caption, the column headings
    /// and as many rows as fit on each page, an optional footer element (as drawn on screen) below
    /// the table on the last page, and the page number at the foot of each page when asked for.
    /// </summary>
    public class DataGridDocumentPaginator : DocumentPaginator
    {
        /// <summary>
        /// One height in device-independent units serves the heading row, every data row and the
        /// page-number line, and the rows-per-page arithmetic relies on it.
        /// </summary>
        private const double RowHeight = 20;
        private const double CaptionHeight = 30;

        private readonly DataGrid grid_;
        private readonly FrameworkElement footer_;
        private readonly string caption_;
        private readonly Thickness margin_;
        private readonly bool showPageNumbers_;
        /// <summary>
        /// Filled once in the constructor, so rows or columns changed afterwards are not printed.
        /// </summary>
        private readonly List<DataGridColumn> columns_;
        private readonly List<object> rows_;
        private Size pageSize_;

        public event FormatCell FormatCell;
        public event FormatColumnHeader FormatColumnHeader;

        /// <summary>
        /// Style given to the border of each printed cell.
        /// </summary>
        public Style CellBorderStyle { get; set; }

        public DataGridDocumentPaginator(DataGrid grid, string caption, Size pageSize, Thickness margin, bool showPageNumbers)
            : this(grid, null, caption, pageSize, margin, showPageNumbers)
        {
        }

        public DataGridDocumentPaginator(DataGrid grid, FrameworkElement footer, string caption, Size pageSize, Thickness margin, bool showPageNumbers)
        {
            grid_ = grid;
            footer_ = footer;
            caption_ = caption;
            margin_ = margin;
            showPageNumbers_ = showPageNumbers;
            pageSize_ = pageSize;
            // Hidden columns are dropped, and the order follows DisplayIndex so columns the user
            // has dragged print where they are shown.
            columns_ = grid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList();
            // Drops the placeholder an editable grid adds for a new row, so no blank row is
            // printed.
            rows_ = grid.Items.Cast<object>().Where(i => i != CollectionView.NewItemPlaceholder).ToList();
        }

        /// <summary>
        /// Number of printed columns.
        /// </summary>
        public int ColumnCount { get { return columns_.Count; } }

        /// <summary>
        /// Number of table rows printed on one page.
        /// </summary>
        public int RowsPerPage
        {
            get
            {
                // Example: a page 1056 high with 48 margins and page numbers gives 1056 − 96 − 30
                // − 20 − 20 = 890, which is 44 rows.
                double height = pageSize_.Height - margin_.Top - margin_.Bottom - CaptionHeight - RowHeight - (showPageNumbers_ ? RowHeight : 0);
                // At least one row is kept, so the division in PageCount never divides by zero.
                return Math.Max(1, (int)(height / RowHeight));
            }
        }

        public override bool IsPageCountValid { get { return true; } }

        public override int PageCount
        {
            // Example: 100 rows at 44 per page gives 3 pages. An empty grid still gives one page,
            // with headings only.
            get { return Math.Max(1, (int)Math.Ceiling((double)rows_.Count / RowsPerPage)); }
        }

        public override Size PageSize
        {
            get { return pageSize_; }
            set { pageSize_ = value; }
        }

        public override IDocumentPaginatorSource Source { get { return null; } }

        public override DocumentPage GetPage(int pageNumber)
        {
            var page = new StackPanel { Margin = margin_, Width = pageSize_.Width - margin_.Left - margin_.Right };
            page.Children.Add(new TextBlock { Text = caption_, FontWeight = FontWeights.Bold, Height = CaptionHeight });

            var table = new Grid();
            // Columns share the width equally, and Max guards against a grid with no visible
            // columns.
            double width = page.Width / Math.Max(1, ColumnCount);
            for (int c = 0; c < ColumnCount; c++)
            {
                table.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
            }

            int first = pageNumber * RowsPerPage;
            // Example: page 2 with 44 rows per page and 100 rows gives first = 88 and count = 12.
            // A page past the end gives 0.
            int count = Math.Max(0, Math.Min(RowsPerPage, rows_.Count - first));
            // Uses <= so there is one extra row definition, row 0, for the headings.
            for (int r = 0; r <= count; r++)
            {
                table.RowDefinitions.Add(new RowDefinition { Height = new GridLength(RowHeight) });
            }

            for (int c = 0; c < ColumnCount; c++)
            {
                var header = makeCell(columns_[c].Header == null ? string.Empty : columns_[c].Header.ToString(), 0, c);
                // IndexOf reports the column's position among all grid columns, hidden ones
                // included, unlike c.
                FormatColumnHeader?.Invoke(this, c, grid_.Columns.IndexOf(columns_[c]), header);
            }

            for (int r = 1; r <= count; r++)
            {
                // r starts at 1 because of the heading row, hence the −1.
                int index = first + r - 1;
                object item = rows_[index];
                for (int c = 0; c < ColumnCount; c++)
                {
                    // Prints the value that copying the cell to the clipboard would give, not the
                    // column's visual template.
                    object value = columns_[c].OnCopyingCellClipboardContent(item);
                    var cell = makeCell(value == null ? string.Empty : value.ToString(), r, c);
                    FormatCell?.Invoke(this, r, c, index, grid_.Columns.IndexOf(columns_[c]), cell);
                }
            }

            // Each cell is wrapped in a Border with CellBorderStyle, which is null unless the
            // caller sets it, and is placed straight into the grid.
            UIElement makeCell(string text, int row, int column)
            {
                var border = new Border { Style = CellBorderStyle, Child = new TextBlock { Text = text, Margin = new Thickness(2, 0, 2, 0), TextTrimming = TextTrimming.CharacterEllipsis } };
                Grid.SetRow(border, row);
                Grid.SetColumn(border, column);
                table.Children.Add(border);
                return border;
            }

            page.Children.Add(table);
            // The footer is added only on the last page, and only once it has been laid out on
            // screen. A VisualBrush paints its current look, so a footer with zero size is
            // skipped.
            if (footer_ != null && pageNumber == PageCount - 1 && footer_.ActualWidth > 0 && footer_.ActualHeight > 0)
            {
                page.Children.Add(new System.Windows.Shapes.Rectangle
                {
                    Width = footer_.ActualWidth,
                    Height = footer_.ActualHeight,
                    Fill = new VisualBrush(footer_),
                    HorizontalAlignment = HorizontalAlignment.Left
                });
            }
            if (showPageNumbers_)
            {
                page.Children.Add(new TextBlock { Text = string.Format("{0} / {1}", pageNumber + 1, PageCount), HorizontalAlignment = HorizontalAlignment.Center, Height = RowHeight });
            }

            // Layout is forced by hand because the panel is not in a visual tree. Without it the
            // page would have no measured content.
            page.Measure(pageSize_);
            page.Arrange(new Rect(new Point(margin_.Left, margin_.Top), page.DesiredSize));
            page.UpdateLayout();
            return new DocumentPage(page, pageSize_, new Rect(pageSize_), new Rect(pageSize_));
        }
    }
}
