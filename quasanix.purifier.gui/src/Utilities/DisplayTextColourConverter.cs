using System;
using System.Globalization;
using System.Windows.Data;

namespace quasanix.purifier.gui.Utilities
{
    /// <summary>
    /// Display text of a colour edit: the edit shows what the colour is for (its label) rather
    /// than the colour's value.
    /// </summary>
    public class DisplayTextColourConverter : IValueConverter
    {
        private readonly string text_;

        public DisplayTextColourConverter(string text)
        {
            text_ = text;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return text_;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
