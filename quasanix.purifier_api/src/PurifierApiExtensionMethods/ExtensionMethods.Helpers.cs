using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.resources;

namespace PurifierApiExtensionMethods
{
    /// <summary>
    /// General helpers: reading numbers and flags from text (invariant culture, a default when
    /// the text does not parse), case-insensitive comparison, escaping of text written into the
    /// project files, CSV splitting, hashing, and list helpers.
    /// </summary>
    public static class ExtensionMethods
    {
        #region strings

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static int ToInt(this string value, int defaultValue = 0)
        {
            int result;
            if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;
            double d;
            if (value != null && double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d >= int.MinValue && d <= int.MaxValue && d == Math.Floor(d))
                return (int)d;
            return defaultValue;
        }

        public static long ToLong(this string value, long defaultValue = 0)
        {
            long result;
            if (value != null && long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;
            return defaultValue;
        }

        public static double ToDouble(this string value, double defaultValue = 0.0)
        {
            double? result = value.ToNullableDouble() ?? value.FromBase64();
            return result ?? defaultValue;
        }

        /// <summary>The number in the exact form ToBase64 writes, or null when the text is not in that form.</summary>
        private static double? FromBase64(this string value)
        {
            double result;
            if (value != null && value.Trim().Length == 12 && value.Trim().EndsWith("=") && MSUtils.ConvertBase64ToDouble(value.Trim(), out result))
                return result;
            return null;
        }

        /// <summary>The number in the text, or null when there is none.</summary>
        public static double? ToNullableDouble(this string value)
        {
            double result;
            if (value != null && double.TryParse(value.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
                return result;
            return null;
        }

        /// <summary>"true", "yes", "on" or a non-zero number are true; anything else is false.</summary>
        public static bool ToBool(this string value)
        {
            if (value.IsNullOrWhiteSpace())
                return false;
            string v = value.Trim();
            if (v.EqualsIgnoreCase("true") || v.EqualsIgnoreCase("yes") || v.EqualsIgnoreCase("on") || v.EqualsIgnoreCase("y") || v.EqualsIgnoreCase("t"))
                return true;
            double d;
            return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d != 0;
        }

        /// <summary>True when the whole text is a number.</summary>
        public static bool IsNumeric(this string value)
        {
            return value.ToNullableDouble().HasValue;
        }

        /// <summary>
        /// True when the text is a number, plainly written or in the exact round-trip form that
        /// ToBase64 writes.
        /// </summary>
        public static bool IsNumericOrBase64(this string value)
        {
            return value.IsNumeric() || value.FromBase64().HasValue;
        }

        /// <summary>The text cut to at most the given number of characters.</summary>
        public static string Truncate(this string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength)
                return value;
            return value.Substring(0, Math.Max(0, maxLength));
        }

        /// <summary>
        /// The text made safe for an RTF document: backslash and braces escaped, and every
        /// character outside ASCII written as an RTF unicode escape (\uN? with N a signed 16-bit
        /// number).
        /// </summary>
        public static string GetRtfUnicodeEscapedString(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return value ?? string.Empty;
            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '{' || c == '}')
                    sb.Append('\\').Append(c);
                else if (c > 127)
                    sb.Append("\\u").Append(((short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>"1" for true, "0" for false, as the project files store flags.</summary>
        public static string ToOneOrZero(this bool value)
        {
            return value ? "1" : "0";
        }

        public static string Left(this string value, int length)
        {
            if (value == null)
                return null;
            return length >= value.Length ? value : value.Substring(0, Math.Max(0, length));
        }

        public static string Reverse(this string value)
        {
            if (value == null)
                return null;
            char[] chars = value.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        /// <summary>
        /// The text between the first occurrence of start and the following occurrence of end;
        /// the text itself when either is missing.
        /// </summary>
        public static string Extract(this string value, string start, string end)
        {
            if (value == null)
                return null;
            int s = value.IndexOf(start, StringComparison.Ordinal);
            if (s < 0)
                return value;
            s += start.Length;
            int e = value.IndexOf(end, s, StringComparison.Ordinal);
            return e < 0 ? value : value.Substring(s, e - s);
        }

        /// <summary>
        /// The text between the last occurrence of start and the following occurrence of end (or the
        /// end of the text when end does not follow).
        /// </summary>
        public static string ExtractFromEnd(this string value, string start, string end)
        {
            if (value == null)
                return null;
            int s = value.LastIndexOf(start, StringComparison.Ordinal);
            s = s < 0 ? 0 : s + start.Length;
            int e = value.IndexOf(end, s, StringComparison.Ordinal);
            return e < 0 ? value.Substring(s) : value.Substring(s, e - s);
        }

        /// <summary>
        /// The text of the resource of this name (a task name or an application string) with the
        /// substitutions placed in it; the name itself when there is no such resource.
        /// </summary>
        public static string ToResourceMessage(this string key, params object[] substitutions)
        {
            if (key == null)
                return null;
            string format = null;
            try
            {
                format = TaskNames.ResourceManager.GetString(key, TaskNames.Culture);
                if (string.IsNullOrEmpty(format))
                    format = PurifierRes.ResourceManager.GetString(key, PurifierRes.Culture);
            }
            catch (System.Resources.MissingManifestResourceException)
            {
            }
            if (string.IsNullOrEmpty(format))
                format = key;
            if (substitutions == null || substitutions.Length == 0)
                return format;
            try
            {
                return string.Format(CultureInfo.CurrentCulture, format, substitutions);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", substitutions);
            }
        }

        /// <summary>
        /// Escapes text for a value in the project files: '%' and the characters that separate
        /// values there (comma, quotes, angle brackets, ampersand, equals, semicolon, control
        /// characters and non-ASCII) become %XX, UTF-8 encoded.
        /// </summary>
        public static string RoverURLEscape(this string value)
        {
            if (value == null)
                return null;
            var sb = new StringBuilder(value.Length);
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                char c = (char)b;
                if (b < 0x20 || b >= 0x7F || c == '%' || c == ',' || c == '"' || c == '\'' || c == '<' || c == '>' || c == '&' || c == '=' || c == ';')
                    sb.AppendFormat(CultureInfo.InvariantCulture, "%{0:X2}", b);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>Reverses <see cref="RoverURLEscape"/>.</summary>
        public static string RoverURLUnescape(this string value)
        {
            return URLUnescape(value);
        }

        /// <summary>Decodes %XX sequences (UTF-8); '+' is kept as it is.</summary>
        public static string URLUnescape(this string value)
        {
            if (value == null)
                return null;
            if (value.IndexOf('%') < 0)
                return value;
            var bytes = new List<byte>(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                int hi, lo;
                if (value[i] == '%' && i + 2 < value.Length &&
                    (hi = hexValue(value[i + 1])) >= 0 && (lo = hexValue(value[i + 2])) >= 0)
                {
                    bytes.Add((byte)(hi * 16 + lo));
                    i += 2;
                }
                else
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(value[i].ToString()));
                }
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private static int hexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }

        /// <summary>
        /// Splits one line of comma separated values. A value may be quoted with double quotes, in
        /// which a doubled quote stands for one quote; values are not trimmed.
        /// </summary>
        public static string[] SplitCSV(this string line)
        {
            var values = new List<string>();
            if (line == null)
                return values.ToArray();
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < line.Length && line[i + 1] == '"')
                        {
                            current.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    values.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            values.Add(current.ToString());
            return values.ToArray();
        }

        /// <summary>A hash of the text, written as a number, that is the same in every run and process.</summary>
        public static string StringHashCode(this string value)
        {
            if (value == null)
                return "0";
            unchecked
            {
                int hash = 17;
                foreach (char c in value)
                    hash = hash * 31 + c;
                return hash.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The SHA-1 hash of the text (UTF-8) as hexadecimal byte pairs joined by '-'.</summary>
        public static string Hash(this string value)
        {
            using (var sha = SHA1.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)));
            }
        }

        /// <summary>The MD5 checksum of the text (UTF-8) as lower-case hexadecimal.</summary>
        public static string MD5Checksum(this string value)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty))).Replace("-", "").ToLowerInvariant();
            }
        }

        public static string CompressString(this string value)
        {
            return StringCompressor.CompressString(value);
        }

        public static string DecompressString(this string value)
        {
            return StringCompressor.DecompressString(value);
        }

        public static void CreateDirectory(this string path)
        {
            FileUtils.CreateDirectory(path);
        }

        public static bool HaveWriteAccessToFolder(this string path)
        {
            return FileUtils.HaveWriteAccessToFolder(path);
        }

        public static void SetPermissionsOnFilesInDirectory(this string path)
        {
            FileUtils.SetPermissionsOnFilesInDirectory(path);
        }

        #endregion

        #region numbers

        /// <summary>
        /// The number as the Base64 of its little-endian bytes, which reads back to exactly the same
        /// value (the files store numbers this way, and read them back with ToDouble or
        /// MSUtils.ConvertBase64ToDouble).
        /// </summary>
        public static string ToBase64(this double value)
        {
            return MSUtils.EncodeAsBase64(value);
        }

        /// <summary>True when the two numbers are the same when rounded to the given decimals.</summary>
        public static bool IsEqual(this double value, double other, int decimals)
        {
            return Math.Round(value, decimals) == Math.Round(other, decimals);
        }

        /// <summary>done as a percentage of total (0 when total is 0), limited to 0 to 100.</summary>
        public static double ExpressAsPercentage(double done, double total)
        {
            if (total == 0)
                return 0;
            return Math.Max(0, Math.Min(100, 100.0 * done / total));
        }

        /// <summary>
        /// The modification number a character of a peptide's variable-modification string stands
        /// for: '0' to '9' give 0 to 9, 'A' to 'W' give 10 to 32; any other character gives null.
        /// </summary>
        public static int? ToModIndex(this char value)
        {
            if (value >= '0' && value <= '9')
                return value - '0';
            if (value >= 'A' && value <= 'W')
                return value - 'A' + 10;
            return null;
        }

        /// <summary>
        /// True when the version is at least major.minor.build.revision; a part given as -1 is not
        /// compared (nor are the parts after it).
        /// </summary>
        public static bool IsNewerThanOrTheSame(this Version version, int major, int minor, int build = -1, int revision = -1)
        {
            if (version == null)
                return false;
            int[] mine = { version.Major, version.Minor, version.Build, version.Revision };
            int[] theirs = { major, minor, build, revision };
            for (int i = 0; i < 4; i++)
            {
                if (theirs[i] < 0)
                    return true;
                int m = Math.Max(mine[i], 0);
                if (m != theirs[i])
                    return m > theirs[i];
            }
            return true;
        }

        #endregion

        #region collections

        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
                return;
            foreach (T item in items)
                collection.Add(item);
        }

        /// <summary>The items joined by the delimiter.</summary>
        public static string ToDelimitedString<T>(this IEnumerable<T> items, string delimiter)
        {
            if (items == null)
                return string.Empty;
            return string.Join(delimiter, items.Select(i => i == null ? string.Empty : Convert.ToString(i, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The largest peak at the mass, charge and tolerance, judged by area (see
        /// MdroExtensionMethods.GetLargest).
        /// </summary>
        public static mdroapi.IPeak GetLargest(this mdroapi.IPeakCollection peaks, double mz, int charge, double tolerance)
        {
            return MdroExtensionMethods.GetLargest(peaks, mz, charge, tolerance, false);
        }

        /// <summary>True when the sequence is null or has no items.</summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>The keys whose value equals the given value, in the dictionary's order.</summary>
        public static List<TKey> GetKeysForValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TValue value)
        {
            if (dictionary == null)
                return null;
            var comparer = EqualityComparer<TValue>.Default;
            return dictionary.Where(kv => comparer.Equals(kv.Value, value)).Select(kv => kv.Key).ToList();
        }

        /// <summary>
        /// Moves the item at one index to another; false, with the list unchanged, when either
        /// index is outside the list.
        /// </summary>
        public static bool Move<T>(this List<T> list, int fromIndex, int toIndex)
        {
            if (list == null || fromIndex < 0 || fromIndex >= list.Count || toIndex < 0 || toIndex >= list.Count)
                return false;
            T item = list[fromIndex];
            list.RemoveAt(fromIndex);
            list.Insert(toIndex, item);
            return true;
        }

        /// <summary>Shortens the list to count items, or lengthens it with the fill value.</summary>
        public static void Resize<T>(this List<T> list, int count, T fill)
        {
            if (count < list.Count)
                list.RemoveRange(count, list.Count - count);
            else if (count > list.Count)
                list.AddRange(Enumerable.Repeat(fill, count - list.Count));
        }

        /// <summary>Removes and returns the item at the index; the default value when the index is outside the list.</summary>
        public static T PopAt<T>(this List<T> list, int index)
        {
            if (list == null || index < 0 || index >= list.Count)
                return default(T);
            T item = list[index];
            list.RemoveAt(index);
            return item;
        }

        public static T PopBack<T>(this List<T> list)
        {
            return list == null ? default(T) : list.PopAt(list.Count - 1);
        }

        public static T PopFront<T>(this List<T> list)
        {
            return list.PopAt(0);
        }

        /// <summary>
        /// The position of the first item not less than the value in a sorted sequence; the
        /// sequence's count when every item is less.
        /// </summary>
        public static int FindLowerBound<T>(this IEnumerable<T> sorted, T value) where T : IComparable<T>
        {
            var list = sorted as IList<T> ?? sorted.ToList();
            int lo = 0, hi = list.Count;
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                if (list[mid].CompareTo(value) < 0)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }

        #endregion

        #region objects

        /// <summary>One line for the log: type, message, HResult and the inner exceptions, then the stack trace.</summary>
        public static string ToLogString(this Exception exception, string stackTrace = null)
        {
            if (exception == null)
                return null;
            var sb = new StringBuilder();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (sb.Length > 0)
                    sb.Append(" ---> ");
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1} (0x{2:X8})", e.GetType().FullName, e.Message, e.HResult);
            }
            string trace = exception.StackTrace ?? stackTrace;
            if (!string.IsNullOrEmpty(trace))
                sb.Append(Environment.NewLine).Append(trace);
            return sb.ToString();
        }

        /// <summary>Writes the document to the file, indented, UTF-8.</summary>
        public static void SaveXmlFile(this XmlDocument document, string filename)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter writer = XmlWriter.Create(filename, settings))
            {
                document.Save(writer);
            }
        }

        public static bool HasProperty(this object value, string propertyName)
        {
            return value != null && value.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance) != null;
        }

        public static object GetPropertyValue(this object value, string propertyName)
        {
            if (value == null)
                return null;
            PropertyInfo property = value.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            return property == null ? null : property.GetValue(value, null);
        }

        #endregion
    }
}
