using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using wpfcolor = System.Windows.Media.Color;

namespace quasanix.purifier.gui.Utilities
{
    #region Converters
    /// <summary>
    /// Convert windows colorref to a wpf color
    /// </summary>
    /// <remarks>If binding a colorref that should not have an alpha value, (ie -255), use a SignedIntToColorRefConverter first
    /// </remarks>
    public class ColorRefToWpfColorConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorRefToWpfColorConverter"/> class.
        /// </summary>
        public ColorRefToWpfColorConverter()
        {
        }

        #region IValueConverter Members

        /// <summary>
        /// Converts a color reference to a WPF color.
        /// </summary>
        /// <param name="value">The value supplied via view/view model.</param>
        /// <param name="targetType">Target Type</param>
        /// <param name="parameter">Parameter value.</param>
        /// <param name="culture">The environment setting for localization and NLS.</param>
        /// <returns>WPF Color</returns>
        public object Convert(object value, Type targetType,
                      object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a boxed int. Any other type, or null, throws an InvalidCastException.
            return colorRefToColor((int)value);
        }

        /// <summary>
        /// Converts a WPF color to a colorref.
        /// </summary>
        /// <param name="value">The value supplied via view/view model.</param>
        /// <param name="targetType">Target Type</param>
        /// <param name="parameter">Parameter value.</param>
        /// <param name="culture">The environment setting for localization and NLS.</param>
        /// <returns>Color Reference</returns>
        public object ConvertBack(object value, Type targetType,
                      object parameter, System.Globalization.CultureInfo culture)
        {
            return colorToColorRef((wpfcolor)value);
        }
        #endregion

        #region Converters
        private int colorToColorRef(wpfcolor color)
        {
            // ToWin32 keeps only R, G and B in 0x00BBGGRR order, so the alpha channel is lost. For
            // example, red (255,0,0) becomes 0x0000FF.
            return ColorTranslator.ToWin32(
                Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        private wpfcolor colorRefToColor(int iCol)
        {
            // FromWin32 reads the bytes as 0x00BBGGRR. Alpha comes out as 255 for plain values, so
            // the result is opaque.
            var color = ColorTranslator.FromWin32(iCol);
            return wpfcolor.FromArgb(color.A, color.R, color.G, color.B);
        }
        #endregion

        /// <summary>
        /// Lets XAML use the converter directly as a markup extension, with no static resource.
        /// Each use creates a new instance.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    #endregion // Converters
}
