/*
 * Splits a horizontal strip bitmap into separate WPF bitmaps and hands them out by index or by
 * enumeration. The constructor first lets a WinForms ImageList cut the strip at its default 16 by
 * 16 size. It falls back to cutting 24 pixel squares when asked to or when that fails. The
 * GetWpfImage methods wrap one entry in a new Image control, optionally with a colour made
 * transparent or dimmed as disabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace quasanix.purifier.gui.Utilities
{
    public class WpfImageStrip : System.Collections.Generic.IEnumerable<BitmapSource>
    {
        private List<BitmapSource> images_;

        /// <summary>
        /// Icons that more than one strip holds, by name.
        /// </summary>
        public enum enum_t
        {
            print = 7,
            save_16 = 3,
            save_24 = 3
        }

        public int Count
        {
            get
            {
                if (images_ == null)
                {
                    return 0;
                }
                return images_.Count;
            }
        }

        /// <summary>
        /// Out-of-range indexes give null instead of throwing.
        /// </summary>
        public BitmapSource this[int index]
        {
            get
            {
                if (index >= 0 && index < Count)
                {
                    return images_[index];
                }
                return null;
            }
        }
        
        public WpfImageStrip(System.Drawing.Bitmap sourceStrip, bool is24=false)
        {
            images_=new List<BitmapSource>();

            var ilist = new System.Windows.Forms.ImageList();
            // ImageList.AddStrip throws when the strip's height is not the list's 16 pixel image
            // height or its width is not a multiple of 16. For example, a 240 by 24 strip fails
            // there and init24 cuts it into ten 24 pixel images.
            try
            {
                if (is24)
                {
                    init24(sourceStrip);
                }
                else
                {
                    ilist.Images.AddStrip(sourceStrip);
                    foreach (var img in ilist.Images)
                    {
                        images_.Add(((System.Drawing.Image)img).ToBitmapSource());
                    }
                }
            }
            catch (Exception)
            {
                init24(sourceStrip);
            }
        }


        private void init24(System.Drawing.Bitmap sourceStrip)
        {
            BitmapSource source = sourceStrip.ToBitmapSource();
            // Integer division drops any remainder: a 100 pixel wide strip yields four images, and
            // its last four columns are ignored. Each crop is taken from the top row.
            for (int i = 0; i < (source.PixelWidth / 24); i++)
            {
	            CroppedBitmap cb = new CroppedBitmap(source,new Int32Rect(i * 24, 0, 24, 24));
                images_.Add(cb.ToBitmapImage());
            }
        }
        public void Add(BitmapSource image)
        {
            images_.Add(image);
        }

        public Image GetWpfImage(int index)
        {
            Image img=new Image();
            // An out-of-range index gives an empty Image, not null.
            if (index >= 0 && index < Count)
            {
                img.Source = this[index]; 
            }
            return img;
        }

        public Image GetWpfImage(int index,System.Drawing.Color bgMask)
        {
            Image img = new Image();
            if (index >= 0 && index < Count)
            {
                //clone it so don't mess up orig
                System.Drawing.Bitmap bmImg=this[index].BitmapFromSource();
                bmImg.MakeTransparent(bgMask);
                img.Source = bmImg.ToBitmapSource(); ;
            }
            return img;
        }

        /// <summary>
        /// The image serves as its own opacity mask, so transparent pixels stay clear, and it is
        /// then shown at a quarter opacity.
        /// </summary>
        public Image GetDisabledWpfImage(int index,System.Drawing.Color bgMask)
        {
            Image img = GetWpfImage(index, bgMask);
            img.OpacityMask = new ImageBrush(img.Source);
            img.Opacity = 0.25;
            return img;
        }

        #region IEnumerable<BitmapSource> Members

        public IEnumerator<BitmapSource> GetEnumerator()
        {
 	        return images_.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return images_.GetEnumerator();
        }

        #endregion
    }
}
