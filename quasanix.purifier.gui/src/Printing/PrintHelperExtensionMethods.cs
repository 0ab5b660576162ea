/*
 * Formats printed DataGrid cells and builds printable page visuals. SetupPrintTable attaches
 * FormatPrintCell and FormatPrintColumnHeading to a DataGridDocumentPaginator and gives every cell
 * a thin black border. The two handlers thicken the outer edges to frame the table, and style cell
 * text according to the object bound to that row. Both GetPrintable overloads do the same steps:
 * scale an element to the printer's imageable area, capture it as an image, and restore its
 * layout. They return a three-row grid with a header line (date on the right), a second text line
 * and the image. GetPrintDescription and GetHeaderRawFile derive file names from a scan view's
 * project or its current source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Printing;
using System.Windows.Data;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.Tables;
using System.ComponentModel;
using DevExpress.Xpf.Editors;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Printing
{
    static class PrintHelperExtensionMethods
    {
        #region Create Header/Footers
        /// <summary>
        /// Called by the paginator for each body cell. rowIndex and columnIndex are positions on
        /// the printed page, while dataGridRowIndex and dataGridColumnIndex index the grid itself.
        /// A negative dataGridColumnIndex means only the border step runs.
        /// </summary>
        internal static void FormatPrintCell(this DataGrid table, DataGridDocumentPaginator sender,
            int rowIndex, int columnIndex, int dataGridRowIndex, int dataGridColumnIndex, UIElement cellContents)
        {
            //border
            if (cellContents is Border)
            {
                // Only cells on the outside of the page get extra width. The base border from
                // SetupPrintTable is 0.5, so an outer edge ends at 2.0. For example, the cell at
                // column 0 in the row equal to RowsPerPage gets Left and Bottom of 2.0 and keeps
                // 0.5 on its Right.
                if (columnIndex == 0 || columnIndex == sender.ColumnCount - 1 || rowIndex == sender.RowsPerPage)
                {
                    Border cont = cellContents as Border;
                    // Thickness is a struct, so the edits below change a copy and only take effect
                    // when it is assigned back to the border.
                    Thickness bThick = cont.BorderThickness;

                    if (columnIndex == 0)
                    {
                        bThick.Left += 1.5;
                    }

                    if (columnIndex == sender.ColumnCount - 1)
                    {
                        bThick.Right += 1.5;
                    }

                    if (rowIndex == sender.RowsPerPage)
                    {
                        bThick.Bottom += 1.5;
                    }

                    cont.BorderThickness = bThick;
                }
            }

            if (dataGridColumnIndex > -1)
            {
                TextBlock textBlock = null;
                if (cellContents is TextBlock)
                {
                    textBlock = cellContents as TextBlock;
                }
                else if (cellContents is Border && (cellContents as Border).Child is TextBlock)
                {
                    textBlock = ((cellContents as Border).Child as TextBlock);
                }

                if (textBlock != null)
                {
                    // The row is found by walking the grid's default collection view, so
                    // dataGridRowIndex counts items in view order (after any sort or filter), not
                    // in raw source order. If the index is past the last item, p and f stay null
                    // and no text styling is applied.
                    ICollectionView cv = CollectionViewSource.GetDefaultView(table.ItemsSource);
                    int count = 0;

                    Peak p = null;
                    FragmentRow f = null;
                    foreach (object o in cv)
                    {
                        if (count == dataGridRowIndex)
                        {
                            if (o is Peak)
                            {
                                p = o as Peak;
                                break;
                            }
                            else if (o is FragmentRow)
                            {
                                f = o as FragmentRow;
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                        count++;
                    }

                    try
                    {
                        // Ignored peaks are struck through. The frozen check is needed because
                        // adding to a frozen decoration collection throws.
                        if (p != null && p.ignore && !textBlock.TextDecorations.IsFrozen)
                        {
                            textBlock.TextDecorations.Add(TextDecorations.Strikethrough);
                        }
                        else if (f != null)
                        {
                            textBlock.TextAlignment = TextAlignment.Center;

                            if (table.Columns[dataGridColumnIndex] is DataGridTextColumn &&
                                (table.Columns[dataGridColumnIndex] as DataGridTextColumn).Binding != null &&
                                (table.Columns[dataGridColumnIndex] as DataGridTextColumn).Binding is Binding &&
                                ((table.Columns[dataGridColumnIndex] as DataGridTextColumn).Binding as Binding).Path != null)
                            {
                                // Fragment columns bound to an indexer path such as "[3,1]" have
                                // their brackets removed and are split on the comma. That gives
                                // IsCellRed(3, 1), and a true result paints the text red. If the
                                // cell is not red and the first index is negative, as in "[-1,0]",
                                // the cell gets a light gray background instead. A path without a
                                // comma fails on pathparts[1] and lands in the catch below.
                                string path = ((table.Columns[dataGridColumnIndex] as DataGridTextColumn).Binding as Binding).Path.Path;
                                if (!path.IsNullOrWhiteSpace() && path.StartsWith("[") && path.EndsWith("]"))
                                {
                                    path = path.Replace("[", "").Replace("]", "");
                                    string[] pathparts = path.Split(new char[] { ',' });
                                    if (f.IsCellRed(pathparts[0].ToInt(), pathparts[1].ToInt()))
                                    {
                                        textBlock.Foreground = Brushes.Red;
                                    }
                                    else if (pathparts[0].ToInt() < 0)
                                    {
                                        textBlock.Background = Brushes.LightGray;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception while styling is logged, and the cell prints with whatever
                        // styling was already applied.
                        ms_loggingmonitor.getDefaultMonitor().LogException(ex, ms_loggingmonitor.Source_e.SRC_GUI, true);
                    }
                }
            }
        }

        /// <summary>
        /// Called by the paginator for each column header. Every header cell gets 1.5 added to its
        /// Top, and the first and last columns also get 1.5 on their outer side, so together with
        /// the body cells the table is framed on all four sides.
        /// </summary>
        internal static void FormatPrintColumnHeading(this DataGrid table, DataGridDocumentPaginator sender,
            int columnIndex, int dataGridColumnIndex, UIElement cellContents)
        {
            //border
            if (cellContents is Border)
            {
                {
                    Border cont = cellContents as Border;
                    Thickness bThick = cont.BorderThickness;

                    bThick.Top += 1.5;

                    if (columnIndex == 0)
                    {
                        bThick.Left += 1.5;
                    }

                    if (columnIndex == sender.ColumnCount - 1)
                    {
                        bThick.Right += 1.5;
                    }


                    cont.BorderThickness = bThick;
                }
            }

            //TEXT
            TextBlock textBlock = null;
            if (cellContents is TextBlock)
            {
                textBlock = cellContents as TextBlock;
            }
            else if (cellContents is Border && (cellContents as Border).Child is TextBlock)
            {
                textBlock = ((cellContents as Border).Child as TextBlock);
            }
            if (textBlock != null)
            {
                textBlock.VerticalAlignment = VerticalAlignment.Center;
            }
        }

        /// <summary>
        /// Uses the project manager's file name when a project document exists, and otherwise falls
        /// back to the raw file of the current spectrum or source. The result is stripped to the
        /// bare name, so a path ending in run1.raw gives run1. If no name is found, an empty string
        /// is returned.
        /// </summary>
        internal static string GetPrintDescription(this ScanViewAxWrapper scanViewWrapper)
        {
            string filename = scanViewWrapper.ProjectDocument != null ? scanViewWrapper.ProjectDocument.ProjectManager.Filename : string.Empty;
            if (filename.IsNullOrWhiteSpace())
            {
                filename = scanViewWrapper.GetHeaderRawFile();
            }

            if (!filename.IsNullOrWhiteSpace())
            {
                filename = Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(filename);
            }

            return filename;
        }

        /// <summary>
        /// Appending "" turns a null caption into an empty string, and any exception while reading
        /// the caption also yields an empty string.
        /// </summary>
        private static string getHeaderTitle(this ScanViewAxWrapper scanViewWrapper)
        {
            try
            {
                return (scanViewWrapper.LayoutPanel.Caption + "");
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the full source path for a scan viewer or a TIC view. Any other view type, a
        /// missing spectrum or source, or any exception gives an empty string.
        /// </summary>
        public static string GetHeaderRawFile(this ScanViewAxWrapper scanViewWrapper)
        {
            try
            {
                if (scanViewWrapper is ScanViewerPane)
                {
                    ScanViewerPane scanViewer = scanViewWrapper as ScanViewerPane;
                    if (scanViewer.CurrentSpectrum != null)
                    {
                        return scanViewer.CurrentSpectrum.GetSource().Path;
                    }
                }
                else if (scanViewWrapper is PurifierTICView)
                {
                    PurifierTICView ticView = scanViewWrapper as PurifierTICView;
                    if (ticView.CurrentSource != null)
                    {
                        return ticView.CurrentSource.Path;
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        #endregion

        /// <summary>
        /// The handlers are attached with +=, so calling this twice on the same paginator runs each
        /// handler twice per cell and adds 3.0 to each outer edge instead of 1.5.
        /// </summary>
        public static void SetupPrintTable(this DataGrid table, DataGridDocumentPaginator paginator)
        {
            paginator.FormatCell += new FormatCell(table.FormatPrintCell);
            paginator.FormatColumnHeader += new FormatColumnHeader(table.FormatPrintColumnHeading);

            Style style = new Style(typeof(System.Windows.Controls.Border));
            style.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(0.5)));
            style.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.Black));

            paginator.CellBorderStyle = style;
        }

        /// <summary>
        /// Page sizes are in device-independent units (1/96 inch). Example: a 720x960 imageable
        /// area becomes 7200x9600 after the tenfold scale. An element of 800x600 then gets scale
        /// factors 9 and (9600-50)/600, about 15.92. Width and height are scaled separately, so the
        /// element's aspect ratio is not kept.
        /// </summary>
        public static Visual GetPrintable(this FrameworkElement element, PrintDialog prtDlg, bool forPreview = false)
        {
            PrintCapabilities capabilities = prtDlg.PrintQueue.GetPrintCapabilities(prtDlg.PrintTicket);
            double pageWidth = capabilities.PageImageableArea.ExtentWidth;
            double pageHeight = capabilities.PageImageableArea.ExtentHeight;

            FrameworkElement mainWindow = element;

            Transform originalTransform = mainWindow.LayoutTransform;

            Size orgSize = new Size(mainWindow.ActualWidth, mainWindow.ActualHeight);

            double leftMargin = 0;
            double topMargin = 0;

            double rightMargin = 0;
            double bottomMargin = 0;

            // The tenfold scale lays the element out ten times larger than the page. The capture
            // below reduces it back to page size.
            double scaledPageWidth = (pageWidth - (leftMargin + rightMargin)) * 10;
            double scaledPageHeight = (pageHeight - (topMargin + bottomMargin)) * 10;

            //parts of the spectrum are getting cut off due to scaling
            double elementScaleW = scaledPageWidth / orgSize.Width;
            // Fifty units are held back from the height, in the tenfold space, before computing
            // the vertical scale.
            double elementScaleH = (scaledPageHeight-50) / orgSize.Height;

            mainWindow.LayoutTransform = new ScaleTransform(elementScaleW, elementScaleH);
            Size sizeWithTran = new Size(orgSize.Width * elementScaleW, orgSize.Height * elementScaleH);
            // Layout is forced here so the render below sees the element at its transformed size.
            mainWindow.Measure(sizeWithTran);
            mainWindow.Arrange(new Rect(new Point(0, 0), sizeWithTran));
            mainWindow.RequestRefresh();
            sizeWithTran = new Size(scaledPageWidth, scaledPageHeight);

            #region HEADERS/FOOTERS
            // The owner and data blocks are left empty, but they are still placed so the grid has
            // the same three-row layout as the scan view overload.
            TextBlock owner = new TextBlock();
            owner.Text = "";
            TextBlock task = new TextBlock();

            //headers
            DateTime now = DateTime.Now;
            // The date format gives the abbreviated day name, month name, day and four-digit year,
            // using the current culture.
            task.Text = String.Format("{0:ddd, MMM d, yyyy}", now);
            task.TextAlignment = TextAlignment.Right;

            TextBlock data = new TextBlock();
            data.Text = "";

            Grid g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition());
            g.ColumnDefinitions.Add(new ColumnDefinition());
            // The three auto-height rows hold the header line, the second text line and the image.
            // The image's RowSpan of rows - 2 is 1.
            int rows = 3;
            for (int j = 0; j < rows; j++)
            {
                g.RowDefinitions.Add(
                    new RowDefinition()
                    {
                        Height = GridLength.Auto
                    });
            }

            Grid.SetRow(owner, 0);
            Grid.SetColumn(owner, 0);
            Grid.SetRow(task, 0);
            Grid.SetColumn(task, 1);
            Grid.SetRow(data, 1);
            Grid.SetColumn(data, 0);
            Grid.SetColumnSpan(data, 2);

            // The 10x element is captured at 32 dpi, which is the unscaled page at 320 dpi, into a
            // bitmap that covers the whole scaled page, and then resampled down to the page size.
            RenderTargetBitmap bitmaptemp = new RenderTargetBitmap(
                (int)(scaledPageWidth * 32 / 96),
                (int)(scaledPageHeight * 32 / 96),
                32,
                32,
                PixelFormats.Pbgra32);
            bitmaptemp.Render(element);
            Image img = new Image();
            img.Source = bitmaptemp;
            // Divides by ten to get back to page units, with a one-unit margin. For example,
            // 7200x9600 gives a 720x960 image.
            img.Source = createResizedImage(img.Source, (int)(scaledPageWidth / 10), (int)(scaledPageHeight / 10), 1);

            //set back to normal view
            mainWindow.LayoutTransform = new ScaleTransform(1 / elementScaleW, 1 / elementScaleH);
            mainWindow.Measure(orgSize);
            mainWindow.Arrange(new Rect(new Point(0, 0), orgSize));
            mainWindow.RequestRefresh();
            mainWindow.LayoutTransform = originalTransform;

            Grid.SetRow(img, 2);
            Grid.SetRowSpan(img, rows - 2);
            Grid.SetColumn(img, 0);
            Grid.SetColumnSpan(img, 2);

            g.Children.Add(owner);
            g.Children.Add(task);
            g.Children.Add(data);
            g.Children.Add(img);

            // The Max limits keep the grid inside the page. It is measured against the page first,
            // then measured again at its own desired size so Arrange uses exactly that size.
            g.MaxHeight = sizeWithTran.Height;
            g.MaxWidth = sizeWithTran.Width;
            g.Measure(sizeWithTran);

            Size size = g.DesiredSize;
            g.Measure(size);

            // For printing, the grid is offset to the imageable area's origin so it lands on the
            // printable part of the sheet. For preview it starts at 0,0.
            Point FooterPoint = !forPreview ? new Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight) : new Point(0, 0);
            g.Arrange(new Rect(FooterPoint, size));

            return g;
            #endregion
        }


        /// <summary>
        /// Draws source into a bitmap of width x height units at 320 dpi with high-quality scaling,
        /// leaving a margin-unit border on every side. For example, 100x50 with margin 1 gives a 98x48
        /// image rect.
        /// </summary>
        private static BitmapFrame createResizedImage(ImageSource source, int width, int height, int margin)
        {
            var rect = new Rect(margin, margin, width - margin * 2, height - margin * 2);

            var group = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);
            group.Children.Add(new ImageDrawing(source, rect));

            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
                drawingContext.DrawDrawing(group);

            // Integer arithmetic sets the pixel size. A width of 720 gives 720*320/96 = 2400
            // pixels, which at 320 dpi is still 720 units wide.
            var resizedImage = new RenderTargetBitmap(
                width * 320 / 96, height * 320 / 96, // Resized dimensions, in pixels at 320 dpi
                320, 320,
                PixelFormats.Default);  // Default pixel format
            resizedImage.Render(drawingVisual);

            return BitmapFrame.Create(resizedImage);
        }

        /// <summary>
        /// Uses the same steps as the element overload, but on the scan view's host and without the
        /// tenfold scale. Example: a 720x960 area and a 600x400 host give scale factors 1.2 and
        /// (960-50)/400 = 2.275. The header shows the panel caption, and the second line shows the
        /// full raw file path, not stripped.
        /// </summary>
        public static Visual GetPrintable(this ScanViewAxWrapper scanViewWrapper, PrintDialog prtDlg, bool forPreview = false)
        {
            PrintCapabilities capabilities = prtDlg.PrintQueue.GetPrintCapabilities(prtDlg.PrintTicket);
            double pageWidth = capabilities.PageImageableArea.ExtentWidth;
            double pageHeight = capabilities.PageImageableArea.ExtentHeight;

            FrameworkElement mainWindow = scanViewWrapper.WFHHost;

            Transform originalTransform = mainWindow.LayoutTransform;

            Size width = new Size(mainWindow.ActualWidth, mainWindow.ActualHeight);

            double leftMargin = 0;
            double topMargin = 0;

            double rightMargin = 0;
            double bottomMargin = 0;

            double scaledPageWidth = (pageWidth - (leftMargin + rightMargin));
            double scaledPageHeight = (pageHeight - (topMargin + bottomMargin));

            //parts of the spectrum are getting cut off due to scaling
            double elementScaleW = scaledPageWidth / width.Width;
            double elementScaleH = (scaledPageHeight-50) / width.Height;

            mainWindow.LayoutTransform = new ScaleTransform(elementScaleW, elementScaleH);
            Size sizeWithTran = new Size(width.Width * elementScaleW, width.Height * elementScaleH); ;
            mainWindow.Measure(sizeWithTran);
            mainWindow.Arrange(new Rect(new Point(0, 0), sizeWithTran));

            scanViewWrapper.WFHHost.RequestRefresh();
            sizeWithTran = new Size(scaledPageWidth, scaledPageHeight);

            #region HEADERS/FOOTERS
            TextBlock task = new TextBlock();

            //headers
            task.Text = getHeaderTitle(scanViewWrapper);

            DateTime now = DateTime.Now;
            TextBlock time = new TextBlock();
            time.Text = String.Format("{0:ddd, MMM d, yyyy}", now);
            time.TextAlignment = TextAlignment.Right;

            TextBlock header = new TextBlock();
            header.Text = GetHeaderRawFile(scanViewWrapper);

            Grid g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition());
            g.ColumnDefinitions.Add(new ColumnDefinition());
            int rows = 3;
            for (int j = 0; j < rows; j++)
            {
                g.RowDefinitions.Add(
                    new RowDefinition()
                    {
                        Height = GridLength.Auto
                    });
            }

            Grid.SetRow(task, 0);
            Grid.SetColumn(task, 0);
            Grid.SetRow(time, 0);
            Grid.SetColumn(time, 1);
            Grid.SetRow(header, 1);
            Grid.SetColumn(header, 0);
            Grid.SetColumnSpan(header, 2);

            // The screenshot is taken while the scaled transform is still applied, before the host
            // is restored below.
            Image img = scanViewWrapper.WFHHost.ItemScreenShot();

            //set back to normal view
            mainWindow.LayoutTransform = new ScaleTransform(1 / elementScaleW, 1 / elementScaleH);
            mainWindow.Measure(width);
            mainWindow.Arrange(new Rect(new Point(0, 0), width));

            mainWindow.RequestRefresh();
            mainWindow.LayoutTransform = originalTransform;

            Grid.SetRow(img, 2);
            Grid.SetRowSpan(img, rows - 2);
            Grid.SetColumn(img, 0);
            Grid.SetColumnSpan(img, 2);

            g.Children.Add(task);
            g.Children.Add(time);
            g.Children.Add(header);
            g.Children.Add(img);

            g.MaxHeight = sizeWithTran.Height;
            g.MaxWidth = sizeWithTran.Width;
            g.Measure(sizeWithTran);

            Size size = g.DesiredSize;
            g.Measure(size);

            // As in the element overload, the grid is placed at the imageable origin when printing
            // and at 0,0 for preview.
            Point headerPoint = !forPreview ? new Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight) : new Point(0, 0);
            g.Arrange(new Rect(headerPoint, size));
            return g;
            #endregion
        }

    }
}
