/*
 * Extension helpers for a WPF user interface that hosts WinForms controls. They refresh controls
 * from any thread, walk tree view items and the visual tree, and find DataGrid rows and cells that
 * may be virtualized. Other helpers convert between GDI+ bitmaps, WPF bitmap sources and JPEG
 * bytes. Colours convert between WPF, GDI+ and Win32 COLORREF forms, and screenshots of hosted
 * controls can be taken or copied to the clipboard. Modal dialogs are shown while an
 * ApplicationBusyLock is held.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Threading;
using System.IO;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api;
using quasanix.purifier.gui.Help;
using ScanViewAx;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Layout.Core;
using PurifierApiExtensionMethods;
using quasanix.purifier.gui.Utilities;
using System.Windows.Media.Effects;
using System.Threading;

namespace quasanix.purifier.gui.Utilities
{
    public static class GUIExtensionMethods
    {
		/// <summary>
		/// On the UI thread the refresh is immediate. From any other thread it is queued on the
		/// application dispatcher at Render priority, and this method returns without waiting.
		/// Exceptions from queuing or from the later refresh are swallowed, and a null control is
		/// ignored in both cases.
		/// </summary>
		public static void RequestRefresh(this System.Windows.Forms.Control control)
		{
			if (GUIUtils.IsUIThread)
			{
				if (control != null)
				{
					control.Refresh();
				}
			}
			else
			{
				try
				{
					PurifierGUISettings.PurifierApplication.GetDispatcher()
						.BeginInvoke(
							new Action(
								delegate
								{
									try
									{
										if (control != null)
										{
											control.Refresh();
										}
									}
									catch (Exception)
									{
										//who cares?
									}
								}),
							DispatcherPriority.Render);
				}
				catch (Exception)
				{
					//who cares?
				}
			}
		}

        /// <summary>
        /// Trees that are not WinForms controls, and null trees, are ignored without error.
        /// </summary>
        internal static void RequestRefresh(this IPurifierWinFormsTree tree)
        {
            if (tree != null && tree is System.Windows.Forms.Control)
            {
                RequestRefresh(tree as System.Windows.Forms.Control);
            }
        }
        /// <summary>
        /// Returns a depth-first enumerator for a treeviewitem's items
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public static IEnumerable<TreeViewItem> AsDepthFirst(this System.Windows.Controls.TreeView tree)
        {
            // Entries in Items that are not TreeViewItem instances are skipped together with
            // anything below them.
            foreach (object item in tree.Items)
            {
                if (item is TreeViewItem)
                    foreach (TreeViewItem subitem in (item as TreeViewItem).AsDepthFirst())
                        yield return subitem;
            }
        }
        /// <summary>
        /// Returns a depth-first enumerator for a treeviewitem's items
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public static IEnumerable<TreeViewItem> AsDepthFirst(this TreeViewItem head)
        {
            // Pre-order: each item is yielded before its children, so a head A with children B
            // (containing C) and D gives A, B, C, D.
            yield return head;
            if (head.HasItems)
            {
                foreach (object item in head.Items)
                {
                    if (item is TreeViewItem)
                        foreach (TreeViewItem subitem in (item as TreeViewItem).AsDepthFirst())
                            yield return subitem;
                }
            }
        }

        public static string ConvertContentsToString(this System.Windows.Controls.RichTextBox rtb)
        {
            if (rtb != null)
            {
                // The range spans the whole document, and Text returns plain text only, so all
                // formatting is dropped.
                TextRange textRange = new TextRange(
                rtb.Document.ContentStart,
                rtb.Document.ContentEnd);

                return textRange.Text;
            }
            return String.Empty;
        }

        public static System.Drawing.Color ToSystemDrawingColor(this System.Windows.Media.Color col)
        {
            // Each channel, alpha included, is copied unchanged.
            return System.Drawing.Color.FromArgb(col.A, col.R, col.G, col.B);
        }

        /// <summary>
        /// Sets the standard copy-icon of the menu-item
        /// </summary>
        /// <param name="item"></param>
        public static void SetCopyIcon(this System.Windows.Controls.MenuItem item)
        {
            item.Icon = item.FindPurifierApplication().Standard16Images.GetWpfImage(5, System.Drawing.Color.Magenta);
        }

        /// <summary>
        /// Returns the selected row
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static DataGridRow GetSelectedRow(this System.Windows.Controls.DataGrid grid)
        {
            // ContainerFromItem returns null when nothing is selected or when the selected row's
            // container has not been generated; unlike GetRow, this method does not scroll to
            // force the container into existence.
            return (DataGridRow)grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem);
        }
        /// <summary>
        /// Returns the selected row
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static DataGridRow GetRow(this System.Windows.Controls.DataGrid grid, int index)
        {
            // A null container usually means the row is virtualized. The layout is updated and the
            // item is scrolled into view so the generator creates it, and then a single retry is
            // made. The row can still be null, and an index outside Items throws at the Items
            // lookup.
            DataGridRow row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                // May be virtualized, bring into view and try again.
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[index]);
                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }
        /// <summary>
        /// Returns the Selected DataGridCell
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static System.Windows.Controls.DataGridCell GetCell(this System.Windows.Controls.DataGrid grid, DataGridRow row, int column)
        {
            if (row != null)
            {
                // The cells presenter is found by a depth-first search of the row's visual tree.
                // It can be absent when the row's template has not been applied yet, which is why
                // the grid scrolls to that row and column before searching again.
                System.Windows.Controls.Primitives.DataGridCellsPresenter presenter = GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(row);

                if (presenter == null)
                {
                    // If the cells presenter is still missing after scrolling, presenter is null
                    // and no cell is returned.
                    grid.ScrollIntoView(row, grid.Columns[column]);
                    presenter = GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(row);
                }

                if (presenter == null)
                    return null;
                // The column index is used both for grid.Columns and for the presenter's
                // containers, so it counts columns in display order within the presenter.
                return (System.Windows.Controls.DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
            }
            return null;
        }
        public static System.Windows.Controls.DataGridCell GetCell(this System.Windows.Controls.DataGrid grid, int row, int column)
        {
            // A null row container from GetRow leads GetCell to return null.
            DataGridRow rowContainer = grid.GetRow(row);

            //write the value to the Cell
            return grid.GetCell(rowContainer, column);
        }

		/// <summary> Sets the Rtf of the rich text box </summary>
		public static void SetRtf(this System.Windows.Controls.RichTextBox rtb, string document)
		{
			// A null, empty or whitespace document, or a null box, leaves the current content
			// unchanged.
			if (!document.IsNullOrWhiteSpace() && rtb != null)
			{
				using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(document)))
				{
					stream.Position = 0;
					// Selecting everything first makes Selection.Load replace the entire document
					// instead of inserting at the caret.
					rtb.SelectAll();
					rtb.Selection.Load(stream, System.Windows.DataFormats.Rtf);
				}
			}
		}

        public static BitmapImage ToBitmapImage(this BitmapSource bitmapSource)
        {
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            MemoryStream memoryStream = new MemoryStream();
            BitmapImage bImg = new BitmapImage();

            // The source is round-tripped through BMP encoding into a BitmapImage.
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(memoryStream);
            memoryStream.Position = 0;

            bImg.BeginInit();
            // The BitmapImage receives its own copy of the bytes, so closing memoryStream below
            // does not affect it. Freezing makes the result read-only and usable from other
            // threads.
            bImg.StreamSource = new MemoryStream(memoryStream.ToArray());
            bImg.EndInit();

            memoryStream.Close();
            bImg.Freeze();

            return bImg;
        }

        public static BitmapSource ToBitmapSource(this System.Drawing.Image source)
        {
            // Copying into a new Bitmap lets any Image subclass go through GetHbitmap. The
            // temporary copy is disposed once the BitmapSource has been created.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(source);
            BitmapSource rv = ToBitmapSource(bitmap);
            bitmap.Dispose();
            return rv;
        }

        public static BitmapSource ToBitmapSource(this System.Drawing.Bitmap source)
        {
            BitmapSource bitSrc = null;

            // GetHbitmap creates a GDI object that the Bitmap does not own. The finally block
            // deletes it whether or not conversion succeeds, and a Win32Exception during
            // conversion returns null.
            var hBitmap = source.GetHbitmap();
            try
            {
                bitSrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Win32Exception)
            {
                bitSrc = null;
            }
            finally
            {
                NativeMethods.DeleteObject(hBitmap);
            }

            return bitSrc;
        }

        public static Bitmap BitmapFromSource(this BitmapSource bitmapsource)
        {
			using (System.IO.MemoryStream outStream = new System.IO.MemoryStream())
			{
				BitmapEncoder enc = new BmpBitmapEncoder();
				enc.Frames.Add(BitmapFrame.Create(bitmapsource));
				enc.Save(outStream);
				// The bitmap is read from the stream inside the using block and copied, so the
				// result does not depend on the stream once it is disposed.
				using (Bitmap streamed = new Bitmap(outStream))
				{
					// The caller owns the returned Bitmap and is responsible for disposing it.
					return new Bitmap(streamed);
				}
			}
		}

        public static System.Windows.Controls.Image ReplaceColour(this BitmapSource source, System.Drawing.Color clrFrom
            , System.Drawing.Color clrTo)
        {
            //We have to do it the hard way!

            //Convert the BitmapSource to a Bitmap
            var bitmap = BitmapFromSource(source);

            // Matching is exact on all four channels. For example, with clrFrom as opaque magenta
            // (A 255, R 255, G 0, B 255), a half-transparent magenta pixel is left alone. GetPixel
            // and SetPixel are called once per pixel, so the cost grows with width times height.
            for (int i = 0; i < bitmap.Width; i++)
            {
                for (int j = 0; j < bitmap.Height; j++)
                {
                    var pixel = bitmap.GetPixel(i, j);
                    if (pixel.A == clrFrom.A && pixel.R == clrFrom.R && pixel.G == clrFrom.G && pixel.B == clrFrom.B )
                    {
                        bitmap.SetPixel(i, j, clrTo);
                    }
                }
            }

            return new System.Windows.Controls.Image() { Source = ToBitmapSource(bitmap) };
        }

		public static bool IsUIThread(this Thread thread)
		{
			// Each link of the chain is checked for null, so the result is false when no WPF
			// Application exists, instead of throwing.
			return System.Windows.Application.Current != null &&
				System.Windows.Application.Current.Dispatcher != null &&
				System.Windows.Application.Current.Dispatcher.Thread != null &&
				thread == System.Windows.Application.Current.Dispatcher.Thread;
		}

        public static bool IsDispatcherProcessingDisabled(this System.Windows.UIElement element)
        {
            // Reads the dispatcher's private _disableProcessingCount by reflection, where a
            // positive count means dispatcher processing is disabled. It checks the calling
            // thread's CurrentDispatcher, not the element's.
            return (int)typeof(Dispatcher).GetField("_disableProcessingCount", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Dispatcher.CurrentDispatcher) > 0;
        }

        public static void ProcessUITasks(this System.Windows.UIElement element)
        {
            // A nested frame is pushed, and a Background-priority callback ends it. Everything
            // already queued at higher priority, such as input, layout and rendering, therefore
            // runs before this method returns.
            DispatcherFrame frame = new DispatcherFrame();

            Dispatcher.CurrentDispatcher.BeginInvoke(
           DispatcherPriority.Background,
           new DispatcherOperationCallback(delegate(object parameter)
           {
               frame.Continue = false;
               return null;
           }), null);

            Dispatcher.PushFrame(frame);
        }

        public static void RequestRefresh(this System.Windows.UIElement element)
        {
            try
            {
                // Skipped while dispatcher processing is disabled, because the synchronous Invoke
                // below pushes a nested frame, which WPF does not allow then.
                if (element != null && !element.IsDispatcherProcessingDisabled())
                {
                    element.InvalidateVisual();

                    // Refresh the UI at Render priority
                    Action action = new Action(delegate () { });
                    // The empty action does nothing itself, but a synchronous Invoke at Render
                    // priority returns only after the work queued at Render priority or above has
                    // run. That includes the render requested by InvalidateVisual.
                    element.Dispatcher.Invoke(action, DispatcherPriority.Render);
                }
            }
            catch (Exception)
            {
                //who cares?
            }
        }
        public static BitmapSource GetScreenInt(this System.Windows.Forms.Integration.WindowsFormsHost wfh)
        {
            var control = wfh.Child;

            // A missing child or an empty client area gives null instead of a zero-sized bitmap.
            if (control != null && control.ClientRectangle.Width > 0 && control.ClientRectangle.Height > 0)
            {
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(control.ClientRectangle.Width, control.ClientRectangle.Height);
                System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp);
                // PrintWindow asks the child window to draw itself into the bitmap's device
                // context, so the capture does not depend on what is on screen above the control.
                NativeMethods.PrintWindow(control.Handle, gfx.GetHdc(), 0);
                gfx.ReleaseHdc();
                gfx.Flush();
                // The HBITMAP from GetHbitmap is deleted after conversion, as in ToBitmapSource.
                IntPtr hBitmap = bmp.GetHbitmap();
                BitmapSource src;
                try
                {
                    src = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    NativeMethods.DeleteObject(hBitmap);
                }
                // Freezing makes the source read-only and usable on other threads, which allows
                // the GDI+ bitmap to be disposed straight after.
                src.Freeze();
                bmp.Dispose();
                bmp = null;
                return src;
            }
            return null;
        }

        /// <summary>
        /// Returns a System.Windows.Controls.Image cointaining a screenshot of the work-area.
        /// </summary>
        /// <param name="wfh"></param>
        /// <returns></returns>
        public static System.Windows.Controls.Image ItemScreenShot(this System.Windows.Forms.Integration.WindowsFormsHost wfh)
        {
            //the algorithm works both with the job managers and with the results manager.

            var tmp = new System.Windows.Controls.Image();
            // The image always takes the host's Width and Height, even when they are NaN for an
            // auto-sized host.
            tmp.Height = wfh.Height;
            tmp.Width = wfh.Width;

            if (!double.IsNaN(wfh.Width))
            {
                // Because the whole file is being opened in memory, duplicate images occur when we call GetScreenInt, however using this method we get a copy of the image with less
                // problematic results.
                Bitmap bmp = new Bitmap((int)wfh.Width, (int)wfh.Height);
                Rectangle rec = new Rectangle(0, 0, (int)wfh.Width, (int)wfh.Height);
                wfh.Child.DrawToBitmap(bmp, rec);
                tmp.Source = bmp.ToBitmapSource();
            }
            else
            {
                tmp.Source = GetScreenInt(wfh);
            }
            return tmp;
        }

        public static byte[] GetJpgImage(this FrameworkElement source, double scale, int quality)
        {
            // RenderSize is the size from the last layout, so an element that has not been laid
            // out yet has zero size here. A scale of 0.5 on a 400 × 300 element gives a 200 × 150
            // target.
            double actualHeight = source.RenderSize.Height;
            double actualWidth = source.RenderSize.Width;

            double renderHeight = actualHeight * scale;
            double renderWidth = actualWidth * scale;

            // At 96 DPI one target pixel equals one device-independent unit, so the scale factor
            // alone decides the output size.
            RenderTargetBitmap renderTarget = new RenderTargetBitmap((int)(renderWidth), (int)(renderHeight), 96, 96, PixelFormats.Pbgra32);
            VisualBrush sourceBrush = new VisualBrush(source);

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // The scale transform shrinks or enlarges the full-size rectangle painted with the
                // element's VisualBrush so that it fills the scaled target exactly.
                drawingContext.PushTransform(new ScaleTransform(scale, scale));
                drawingContext.DrawRectangle(sourceBrush, null,
                    new System.Windows.Rect(new System.Windows.Point(0, 0),
                    new System.Windows.Point(actualWidth, actualHeight)));
            }
            renderTarget.Render(drawingVisual);

            var jpgEncoder = new JpegBitmapEncoder();
            // JpegBitmapEncoder accepts quality levels from 1 to 100 and throws for values outside
            // that range.
            jpgEncoder.QualityLevel = quality;
            jpgEncoder.Frames.Add(BitmapFrame.Create(renderTarget));

            Byte[] _imageArray;

            using (MemoryStream outputStream = new MemoryStream())
            {
                jpgEncoder.Save(outputStream);
                _imageArray = outputStream.ToArray();
            }

            return _imageArray;
        }

        public static ImageSource ByteToImage(this byte[] imageData)
        {
            BitmapImage biImg = new BitmapImage();
            // The stream is not disposed, because the BitmapImage keeps it as its StreamSource.
            MemoryStream ms = new MemoryStream(imageData);
            biImg.BeginInit();
            biImg.StreamSource = ms;
            biImg.EndInit();            
            return biImg;
        }

        public static System.Windows.Controls.Image ItemScreenShot(this FrameworkElement element)
        {
            // Captures the element at its laid-out size, then encodes it as JPEG at the highest
            // quality and decodes it back.
            return new System.Windows.Controls.Image() { Source = GetJpgImage(element,1d,100).ByteToImage() };
        }

        public static void DoEvents(this System.Windows.UIElement element)
        {
            var frame = new DispatcherFrame();
            // The same nested-frame technique as ProcessUITasks, here passing the frame as the
            // callback argument.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action<object>(arg => ((DispatcherFrame)arg).Continue = false), frame);
            Dispatcher.PushFrame(frame);
        }

        public static uint toRGB(this System.Drawing.Color colour)
        {
            // Packs red into the low byte, green into the next and blue into the third, the Win32
            // COLORREF layout, and drops alpha. R 0x12, G 0x34 and B 0x56 give 0x00563412.
            return (uint)colour.R | (uint)colour.G << 8 | (uint)colour.B << 16;
        }

        public static System.Windows.Media.Color ToMediaColour(this System.Drawing.Color colour)
        {
            // Alpha is carried over, unlike toRGB.
            return System.Windows.Media.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }

        /// <summary>
        /// Copies the Window form's Image to the clipboard
        /// </summary>
        /// <param name="formWrapper"></param>
        public static bool CopyToClipboard(this Microsoft.DwayneNeed.Interop.AirspaceDecorator guiItem)
        {
            // Only a decorator that wraps a WindowsFormsHost is handled. The result is true only
            // when an image was produced and placed on the clipboard.
            if (guiItem != null && guiItem.Content != null && guiItem.Content is WindowsFormsHost)
            {
                // A host with no child or zero size gives a null image, so nothing is copied.
                BitmapSource image = GetScreenInt(guiItem.Content as WindowsFormsHost);
                if (image == null)
                    return false;
                System.Windows.Clipboard.SetImage(image);
                return true;
            }
            return false;
        }

        public static bool TryGetScanViewAxControl(this BaseLayoutItem item, out ScanViewAxControl control)
        {
            control = null;
            // Matches only the exact nesting of DocumentPanel, then AirspaceDecorator, then
            // WindowsFormsHost, then a ScanViewAxControl child. Any other layout leaves control
            // null and returns false.
            if (item is DocumentPanel && (item as DocumentPanel).Content is Microsoft.DwayneNeed.Interop.AirspaceDecorator &&
                 ((item as DocumentPanel).Content as Microsoft.DwayneNeed.Interop.AirspaceDecorator).Content is System.Windows.Forms.Integration.WindowsFormsHost &&
                 (((item as DocumentPanel).Content as Microsoft.DwayneNeed.Interop.AirspaceDecorator).Content as System.Windows.Forms.Integration.WindowsFormsHost).Child is ScanViewAxControl)
            {
                control = (((item as DocumentPanel).Content as Microsoft.DwayneNeed.Interop.AirspaceDecorator).Content as System.Windows.Forms.Integration.WindowsFormsHost).Child as ScanViewAxControl;
            }

            return control != null;
        }

        /// <summary>
        /// Reads the attached property from wherever in the tree
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string FindHelp(this DependencyObject obj)
        {
            // Climbs from obj until an element has a non-blank help string, and returns that
            // string. The visual parent is tried first. The logical Parent of a FrameworkElement
            // is used only when there is no visual parent. Reaching the top without a match
            // returns an empty string.
            if (quasanix.purifier.gui.Help.HelpProvider.GetHelpString(obj).IsNullOrWhiteSpace())
            {
                //not specified, keep looking up the hierarchy
                DependencyObject objParent = null;

                if (obj is Visual || obj is System.Windows.Media.Media3D.Visual3D)
                    objParent = VisualTreeHelper.GetParent(obj);

                if (objParent == null && obj is FrameworkElement)
                    objParent = (obj as FrameworkElement).Parent;

                if (objParent == null)
                    return String.Empty;

                if (quasanix.purifier.gui.Help.HelpProvider.GetHelpString(objParent).IsNullOrWhiteSpace())
                {
                    return FindHelp(objParent);
                }
                return quasanix.purifier.gui.Help.HelpProvider.GetHelpString(objParent);
            }
            else
            {
                return quasanix.purifier.gui.Help.HelpProvider.GetHelpString(obj);
            }
        }

        /// <summary>
        /// Returns the first PurifierGUIApplicatton up the parent-hierarcy.
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public static IPurifierGUIApplication FindPurifierApplication(this DependencyObject child)
        {
            // Returns the application stored in PurifierGUISettings, whatever the position of
            // child in the tree.
            return PurifierGUISettings.PurifierApplication;
        }

        /// <summary>
        /// Returns the first PurifierGUIApplicatton up the parent-hierarcy.
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public static PurifierMainWindow FindParentWindow(this DependencyObject child)
        {
            // The lookup order is: the global application if it is a PurifierMainWindow; otherwise
            // the nearest visual ancestor of that type; otherwise the application's MainWindow if
            // it has that type; otherwise null.
            if (PurifierGUISettings.PurifierApplication is PurifierMainWindow)
                return PurifierGUISettings.PurifierApplication as PurifierMainWindow;

            PurifierMainWindow parent = FindParent<PurifierMainWindow>(child);

            if (parent == null && 
                System.Windows.Application.Current.MainWindow != null && 
                System.Windows.Application.Current.MainWindow is PurifierMainWindow)
                return System.Windows.Application.Current.MainWindow as PurifierMainWindow;

            return parent;
        }

        /// <summary>
        /// Finds a parent of a given item on the visual tree.
        /// </summary>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="child">A direct or indirect child of the queried item.</param>
        /// <returns>The first parent item that matches the submitted type parameter. 
        /// If not matching item can be found, a null reference is being returned.</returns>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            // Only visual parents are followed and child itself is never tested, so the nearest
            // ancestor of type T is returned, or null at the root.
            if (parent != null)
            {
                return parent;
            }
            else
            {
                //use recursion to proceed with next level
                return FindParent<T>(parentObject);
            }
        }

        /// <summary>
        /// Depth-first: a child's whole subtree is searched before its next sibling, and the first
        /// match wins. A null parent returns null.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            if (parent != null)
            {
                int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < numVisuals; i++)
                {
                    Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                    child = v as T;
                    if (child == null)
                    {
                        child = GetVisualChild<T>(v);
                    }
                    if (child != null)
                    {
                        break;
                    }
                }
            }

            return child;
        }

        public static T FindVisualChild<T>(this DependencyObject obj) where T : DependencyObject
        {
            // Same depth-first order as GetVisualChild, but for any DependencyObject and as an
            // extension method. Unlike GetVisualChild, obj must not be null.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                    return (T)child;
                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }

        public static IEnumerable<T> GetAllVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            // Lazy pre-order traversal: each match is yielded before its own descendants, parent
            // itself is excluded, and a null parent yields nothing.
            if (parent != null)
            {
                // Count the visual children
                int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

                for (int i = 0; i < numVisuals; i++)
                {
                    // Get the child item
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                    // If the child object is compatible, return it
                    if (child != null && child is T)
                        yield return child as T;

                    // Call recursively this method for check all children if they are compatible
                    if (child != null)
                        foreach (var childOfChild in child.GetAllVisualChildren<T>())
                            yield return childOfChild;
                }
            }
        }

		public static int ToColorRef(this System.Windows.Media.Color colour)
		{
			// Goes through ColorRefToWpfColorConverter's ConvertBack, so this is the inverse of
			// ToWpfColor, which uses the same converter's Convert.
			ColorRefToWpfColorConverter converter = new ColorRefToWpfColorConverter();
			return (int)converter.ConvertBack(colour, null, null, null);
		}
		public static System.Windows.Media.Color ToWpfColor(this int colorref)
		{
			return (System.Windows.Media.Color)new ColorRefToWpfColorConverter().Convert(colorref, null, null, null);
		}
		public static System.Drawing.Color ToWinFormsColor(this int colorref)
		{
			// ColorTranslator.FromWin32 reads red from the low byte and returns an opaque colour.
			return System.Drawing.ColorTranslator.FromWin32(colorref);
		}
		public static int ToColorRef(this quasanix.purifier_api.Utils.RGB rgb)
		{
			// The RGB value becomes an opaque Color, and ToWin32 packs it in the same byte order
			// as toRGB, returned as a signed int.
			return System.Drawing.ColorTranslator.ToWin32(System.Drawing.Color.FromArgb(rgb.R, rgb.G, rgb.B));
		}

        public static bool EnableArrangementMenuItems(this DocumentGroup mdiGroup)
        {
            // True only in MDI style when at least one item is both not closed and visible. An
            // empty or null item list gives false.
            if (mdiGroup.MDIStyle == MDIStyle.MDI && mdiGroup.Items != null && mdiGroup.Items.Count > 0)
            {
                foreach (var item in mdiGroup.Items)
                {
                    if (!item.IsClosed && item.IsVisible)
                        return true;
                }
            }                
            return false;
        }

        public static bool IsHiddenOrClosed(this DocumentPanel panel)
        {
            // A null panel counts as hidden, so callers need no separate null check.
            return
                panel == null
                || panel.Visibility == Visibility.Hidden
                || panel.Visibility == Visibility.Collapsed
                || panel.IsClosed;
        }

        /// <summary>
        /// Checks if a given window is open
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        public static bool IsOpen(this Window window)
        {
            //check if the window is open
            bool isOpen = System.Windows.Application.Current.Windows.Cast<Window>().Any(x => x == window);
            // Only windows listed in Application.Current.Windows reach the visibility check.
            if (isOpen)
            {
                //check for visibility, (hidden equals closed)
                isOpen = window.IsVisible;
            }
            return isOpen;
        }

        /// <summary>
        /// Determines if the window is on top of everything (z-order).
        /// </summary>
        /// <param name="window"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static bool IsWindowVisible(this Window window)
        {
            WindowInteropHelper _window = new WindowInteropHelper(window);
            // Only the window's centre is tested. With Left 100, Width 400, Top 50 and Height 200
            // the point is (300, 150), so a window whose centre is uncovered counts as on top even
            // when its edges are hidden.
            var middleX = (int)(window.Left + window.Width / 2);
            var middleY = (int)(window.Top + window.Height / 2);
            System.Windows.Point screenMiddlePointOfYourWindow = new System.Windows.Point(middleX, middleY);
            var pointedWindowHandle = NativeMethods.WindowFromPoint(screenMiddlePointOfYourWindow);
            return _window.Handle == pointedWindowHandle;
        }

        /// <summary>
        /// Used to show a window that shouldn't update the application busy state, like a progress window
        /// </summary>
        /// <param name="window"></param>
        public static bool? BusyShowDialog(this Window window)
        {
            // A null window returns null without showing anything.
            if(window == null)
            {
                return null;
            }
            // The busy lock is held for as long as the modal dialog is open, and it is disposed
            // when the dialog closes, even if ShowDialog throws.
            using (new ApplicationBusyLock())
            {
                return window.ShowDialog();
            }
        }

        /// <summary>
        /// Used to show a window that shouldn't update the application busy state, like a progress window
        /// </summary>
		public static System.Windows.Forms.DialogResult BusyShowDialog(this System.Windows.Forms.CommonDialog window, System.Windows.Forms.IWin32Window parent = null)
        {
            using (new ApplicationBusyLock())
            {
				// The dialog is owned by parent when one is given, and otherwise uses the default
				// owner.
				return parent != null ? window.ShowDialog(parent) : window.ShowDialog();
            }
        }

        public static System.Windows.Forms.IWin32Window ToWin32Window(this Window wpfWindow)
        {
            // WindowInteropHelper gives a zero handle until the WPF window's native window has
            // been created, so the wrapper only has a real owner after that point.
            return new FileDialogExtenders.FileDialogControlBase.WindowWrapper(new WindowInteropHelper(wpfWindow).Handle);
        }
    }
}
