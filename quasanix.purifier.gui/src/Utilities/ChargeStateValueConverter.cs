/*
 * Converts charge states between integers and display strings, where the sign follows the number
 * and "---" means no charge state. Convert turns a string into an int or null, and ConvertBack
 * turns an int into such a string. Each method passes values of the other kind to its counterpart,
 * so both directions accept either form.
 */
namespace quasanix.purifier.gui.Utilities
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using PurifierApiExtensionMethods;

    public class ChargeStateValueConverter : IValueConverter
    {
        /// <summary>
        /// Convert maps this text back to null, and ConvertBack returns it for null or for any
        /// value that is neither an int nor a string.
        /// </summary>
        public const string NoChargeState = "---";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value is string)
                {
                    string s = (string)value;

                    if (s.IsNullOrWhiteSpace() || s.Equals(NoChargeState))
                    {
                        return null;
                    }
                    else if (s.ToInt() != 0)
                    {
                        return s.ToInt();
                    }
                    else
                    {
                        // Reached only when ToInt gives zero, so a trailing sign is looked for
                        // only then. Text with neither sign leaves plus null and ends at the final
                        // null.
                        bool? plus = null;
                        if (s[s.Length - 1] == '+')
                        {
                            plus = true;
                        }
                        else if (s[s.Length - 1] == '-')
                        {
                            plus = false;
                        }

                        // A trailing '+' or '-' is parsed, so "2+" gives 2 and "3-" gives -3; "0" and
                        // other text give null.
                        if (plus.HasValue)
                        {
                            int n = s.Substring(0, s.Length - 1).ToInt();
                            return plus.Value ? n : -n;
                        }
                    }
                }
                else if (value is int || value is int?)
                {
                    // An int given to Convert comes back from ConvertBack as its display string,
                    // so 5 gives "5+" rather than an int.
                    return ConvertBack(value, targetType, parameter, culture);
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int?)
            {
                int? i = (int?)value;

                // Sign comes from the number: -3 gives "3-", 0 gives "0+".
                return i.HasValue
                            ? string.Format("{0}{1}", Math.Abs(i.Value), i < 0 ? "-" : "+")
                            : NoChargeState;
            }
            else if (value is int)
            {
                return string.Format("{0}{1}", value, (int)value < 0 ? "-" : "+");
            }
            else if (value is string)
            {
                // A string given to ConvertBack is parsed by Convert, so the result is an int or
                // null. Each call passes on only the type the other handles directly, so the two
                // cannot loop.
                return Convert(value, targetType, parameter, culture);
            }

            return NoChargeState;
        }

    }
}
