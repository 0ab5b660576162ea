// Stand-in for quasanix.msparser's error API: ms_errors (the error list every parser object keeps and
// reports through isValid/getLastError/getLastErrorString) and ms_errs (a free-standing error list).
using System.Collections.Generic;

namespace quasanix.msparser
{
    /// <summary>One error entry: number, text and severity.</summary>
    internal sealed class ErrorEntry
    {
        public int Number;
        public string Text;
        public ms_log.msg_sev Severity;
    }

    public partial class ms_errs : System.IDisposable
    {
        /// <summary>Number of the error recorded when a server cannot be reached.</summary>
        internal const int ERR_MSP_HTTP_CONNECT_FAILED = 100;

        /// <summary>Number of the error recorded when a calculation cannot be made.</summary>
        internal const int ERR_MSP_CANNOT_CALCULATE = 101;

        private readonly List<ErrorEntry> errors_ = new List<ErrorEntry>();

        public ms_errs()
        {
        }

        /// <summary>Adds an error to the list (used by the parser objects that own this list).</summary>
        internal void addError(int number, string text, ms_log.msg_sev severity = ms_log.msg_sev.msg_error)
        {
            if (combineRepeats_ && errors_.Count > 0)
            {
                var last = errors_[errors_.Count - 1];
                if (last.Number == number && last.Text == text)
                {
                    return;
                }
            }
            errors_.Add(new ErrorEntry { Number = number, Text = text, Severity = severity });
        }

        private bool combineRepeats_;

        public bool isValid()
        {
            foreach (var e in errors_)
            {
                if (e.Severity == ms_log.msg_sev.msg_error)
                {
                    return false;
                }
            }
            return true;
        }

        public int getNumberOfErrors()
        {
            return errors_.Count;
        }

        public int getLastError()
        {
            return errors_.Count == 0 ? 0 : errors_[errors_.Count - 1].Number;
        }

        public string getLastErrorString()
        {
            return errors_.Count == 0 ? "" : errors_[errors_.Count - 1].Text;
        }

        /// <summary>num counts from 0; -1 reads the last entry.</summary>
        private ErrorEntry entry(int num)
        {
            if (num < 0)
            {
                num = errors_.Count - 1;
            }
            return num >= 0 && num < errors_.Count ? errors_[num] : null;
        }

        public int getErrorNumber(int num = -1)
        {
            var e = entry(num);
            return e == null ? 0 : e.Number;
        }

        public string getErrorString(int num = -1)
        {
            var e = entry(num);
            return e == null ? "" : e.Text;
        }

        public ms_log.msg_sev getErrorSeverity(int num = -1)
        {
            var e = entry(num);
            return e == null ? ms_log.msg_sev.msg_none : e.Severity;
        }

        public void clearAllErrors()
        {
            errors_.Clear();
        }

        public bool isCombineRepeats()
        {
            return combineRepeats_;
        }

        public void setCombineRepeats(bool flag)
        {
            combineRepeats_ = flag;
        }

        public void Dispose()
        {
        }
    }

    public partial class ms_log
    {
        /// <summary>Severity of an entry in an error list.</summary>
        public enum msg_sev
        {
            msg_none = 0,
            msg_error = 1,
            msg_warning = 2,
            msg_info = 4,
        }
    }

    /// <summary>
    /// Base of the parser objects: holds their error list and the values set on them.
    /// </summary>
    public partial class ms_errors : System.IDisposable
    {
        private readonly ms_errs errs_ = new ms_errs();
        private ValueBag bag_;

        public ms_errors()
        {
        }

        internal ValueBag Bag
        {
            get { return bag_ ?? (bag_ = new ValueBag()); }
        }

        private static readonly Dictionary<System.Type, ValueBag> staticBags_ = new Dictionary<System.Type, ValueBag>();

        internal static ValueBag StaticBag(System.Type t)
        {
            lock (staticBags_)
            {
                ValueBag b;
                if (!staticBags_.TryGetValue(t, out b))
                {
                    staticBags_[t] = b = new ValueBag();
                }
                return b;
            }
        }

        public virtual void Dispose()
        {
        }

        public ms_errs getErrorHandler()
        {
            return errs_;
        }

        public bool isValid()
        {
            return errs_.isValid();
        }

        public int getLastError()
        {
            return errs_.getLastError();
        }

        public string getLastErrorString()
        {
            return errs_.getLastErrorString();
        }

        public void clearAllErrors()
        {
            errs_.clearAllErrors();
        }

        public int getNumberOfErrors()
        {
            return errs_.getNumberOfErrors();
        }

        public int getErrorNumber(int num = -1)
        {
            return errs_.getErrorNumber(num);
        }

        public string getErrorString(int num = -1)
        {
            return errs_.getErrorString(num);
        }

        /// <summary>Records an error on this object.</summary>
        internal void addError(int number, string text)
        {
            errs_.addError(number, text);
        }

        /// <summary>Records that a file could not be read (this stand-in reads no files) and returns false.</summary>
        internal bool CannotRead(string what)
        {
            addError(ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE, "Cannot read '" + (what ?? "") + "': this build has no parser for it");
            return false;
        }

        /// <summary>Records that a file could not be written (this stand-in writes no parser files) and returns false.</summary>
        internal bool CannotWrite(string what)
        {
            addError(ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE, "Cannot write '" + (what ?? "") + "': this build has no parser for it");
            return false;
        }

        /// <summary>
        /// Reads project XML (text, or a file when isFile); records the failure and returns null when
        /// it is not well formed. No schema check is made.
        /// </summary>
        internal System.Xml.XmlDocument ReadXml(string textOrFile, bool isFile)
        {
            try
            {
                var doc = new System.Xml.XmlDocument();
                if (isFile)
                {
                    doc.Load(textOrFile);
                }
                else
                {
                    doc.LoadXml(textOrFile ?? "");
                }
                return doc;
            }
            catch (System.Exception e)
            {
                addError(ms_errs.ERR_MSP_FAILED_TO_OPEN_FILE, (isFile ? "Cannot read '" + textOrFile + "': " : "Cannot read XML: ") + e.Message);
                return null;
            }
        }

        /// <summary>The first child element with this local name, or null.</summary>
        internal static System.Xml.XmlElement XmlChild(System.Xml.XmlElement parent, string localName)
        {
            foreach (System.Xml.XmlNode n in parent.ChildNodes)
            {
                if (n is System.Xml.XmlElement && n.LocalName == localName)
                {
                    return (System.Xml.XmlElement)n;
                }
            }
            return null;
        }

        /// <summary>A whole number as the files write it; 0 when there is none.</summary>
        internal static int XmlInt(string text)
        {
            int v;
            return int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        /// <summary>A number as the files write it (invariant, else this machine's culture); 0 when there is none.</summary>
        internal static double XmlDouble(string text)
        {
            double v;
            return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v)
                || double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out v) ? v : 0;
        }

        /// <summary>Decodes the %XX (UTF-8) escapes the files use in paths.</summary>
        internal static string XmlUnescape(string text)
        {
            return System.Uri.UnescapeDataString(text ?? "");
        }

        /// <summary>Reads a string stream to its end.</summary>
        internal static string ReadAll(ms_input_string_stream stream)
        {
            var sb = new System.Text.StringBuilder();
            if (stream == null)
            {
                return "";
            }
            stream.beginRead();
            string chunk;
            while (!string.IsNullOrEmpty(chunk = stream.read(1024)))
            {
                sb.Append(chunk);
            }
            stream.endRead();
            return sb.ToString();
        }

        /// <summary>Records that the server could not be reached (this stand-in talks to no server) and returns false.</summary>
        internal bool CannotConnect(string what)
        {
            addError(ms_errs.ERR_MSP_HTTP_CONNECT_FAILED, "Cannot connect to '" + (what ?? "") + "': this build has no search-server client");
            return false;
        }
    }

    /// <summary>The values set on an object and the collections added to it, by name.</summary>
    internal sealed class ValueBag
    {
        private readonly Dictionary<string, object> values_ = new Dictionary<string, object>();
        private readonly Dictionary<string, List<object>> lists_ = new Dictionary<string, List<object>>();

        private static string Key(string name, object[] idx, int count)
        {
            var k = name;
            for (int i = 0; i < count; i++)
            {
                k += "#" + System.Convert.ToString(idx[i], System.Globalization.CultureInfo.InvariantCulture);
            }
            return k;
        }

        /// <summary>Set(name, [index...,] value)</summary>
        public void Set(string name, params object[] idxAndValue)
        {
            lock (this)
            {
                values_[Key(name, idxAndValue, idxAndValue.Length - 1)] = idxAndValue[idxAndValue.Length - 1];
            }
        }

        public T Get<T>(string name, params object[] idx)
        {
            lock (this)
            {
                object v;
                if (!values_.TryGetValue(Key(name, idx, idx.Length), out v))
                {
                    List<object> l;
                    if (idx.Length == 1 && idx[0] is int && lists_.TryGetValue(name, out l) && (int)idx[0] >= 0 && (int)idx[0] < l.Count)
                    {
                        v = l[(int)idx[0]];
                    }
                    else
                    {
                        return default(T);
                    }
                }
                return Convert<T>(v);
            }
        }

        public T GetOrNew<T>(string name) where T : new()
        {
            lock (this)
            {
                object v;
                if (!values_.TryGetValue(name, out v) || !(v is T))
                {
                    values_[name] = v = new T();
                }
                return (T)v;
            }
        }

        private static T Convert<T>(object v)
        {
            if (v == null)
            {
                return default(T);
            }
            if (v is T)
            {
                return (T)v;
            }
            var t = System.Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (t.IsEnum)
                {
                    return (T)System.Enum.ToObject(t, v);
                }
                if (v is System.IConvertible && typeof(System.IConvertible).IsAssignableFrom(t))
                {
                    return (T)System.Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (System.Exception)
            {
            }
            return default(T);
        }

        public bool Has(string name, params object[] idx)
        {
            lock (this)
            {
                return values_.ContainsKey(Key(name, idx, idx.Length));
            }
        }

        /// <summary>Takes a copy of every value and collection of another object.</summary>
        public void CopyFrom(ValueBag other)
        {
            if (other == null || other == this)
            {
                return;
            }
            lock (other)
            {
                lock (this)
                {
                    foreach (var kv in other.values_)
                    {
                        values_[kv.Key] = kv.Value;
                    }
                    foreach (var kv in other.lists_)
                    {
                        lists_[kv.Key] = new List<object>(kv.Value);
                    }
                }
            }
        }

        public void Add(string name, object value)
        {
            lock (this)
            {
                List<object> l;
                if (!lists_.TryGetValue(name, out l))
                {
                    lists_[name] = l = new List<object>();
                }
                l.Add(value);
            }
        }

        /// <summary>The first item of a collection that matches, or the default.</summary>
        public T Find<T>(string name, System.Predicate<T> match)
        {
            foreach (var v in List(name))
            {
                if (v is T && match((T)v))
                {
                    return (T)v;
                }
            }
            return default(T);
        }

        public int Count(string name)
        {
            lock (this)
            {
                List<object> l;
                return lists_.TryGetValue(name, out l) ? l.Count : 0;
            }
        }

        public IList<object> List(string name)
        {
            lock (this)
            {
                List<object> l;
                return lists_.TryGetValue(name, out l) ? l.ToArray() : new object[0];
            }
        }

        public void Clear(string name)
        {
            lock (this)
            {
                lists_.Remove(name);
                var prefix = name + "#";
                foreach (var k in new List<string>(values_.Keys))
                {
                    if (k == name || k.StartsWith(prefix))
                    {
                        values_.Remove(k);
                    }
                }
            }
        }

        public bool Remove(string name, object idxOrValue)
        {
            lock (this)
            {
                List<object> l;
                if (!lists_.TryGetValue(name, out l))
                {
                    return false;
                }
                if (idxOrValue is int)
                {
                    int i = (int)idxOrValue;
                    if (i < 0 || i >= l.Count)
                    {
                        return false;
                    }
                    l.RemoveAt(i);
                    return true;
                }
                return l.Remove(idxOrValue);
            }
        }
    }
}
