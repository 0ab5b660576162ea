/*
 * Binding converter that ignores its input and returns true only when the active project
 * document's quantitation table format is Indented, and false otherwise.
 */
using System;
using System.Windows.Data;

using quasanix.purifier.gui.settings;

using quasanix.purifier.gui.Lib;

namespace quasanix.purifier.gui
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class IndentedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (PurifierGUISettings.PurifierApplication.ActiveProjectDocument.QuantitationTableFormat
                                   == GUIProjectDocument.QuantitationTableType_e.Indented)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The binding is one-way: the reverse conversion returns null for any input.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
