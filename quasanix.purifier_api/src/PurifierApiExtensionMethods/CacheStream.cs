/*
 * Stores values as a list of strings that typed getters read back one at a time, in the order they
 * were added, and writes the whole list to a ms_tinycdb file under a key as one comma-separated
 * string of quoted items. Values come in through add or addBytes, and every getter moves one
 * shared cursor, so reads must follow the order of the writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using PurifierApiExtensionMethods;

namespace PurifierApiExtensionMethods
{
    internal class CacheStream
    {
        private static string format = "\"{0}\"";
        private List<string> buffer_;
        /// <summary>
        /// Index of the last item read; -1 means nothing has been read yet.
        /// </summary>
        private int position_;

        internal CacheStream()
        {
            buffer_ = new List<string>();
            // Starting at -1 means each getter's pre-increment lands on index 0 for the first
            // read.
            position_ = -1;
        }

        internal void clear()
        {
            buffer_.Clear();
            position_ = -1;
        }

        internal void add(object value)
        {
            // string.Concat turns a null value into an empty string instead of failing.
            buffer_.Add(string.Concat(value));
        }

        internal int getInt32()
        {
            position_++;
            // Reading past the end still moves the cursor, so isOverExhausted stays true and every
            // later read gives its default (0, false or empty).
            if (!isOverExhausted())
                return ExtensionMethods.ToInt(buffer_[position_]);
            return 0;
        }

        internal uint getUnsigned32()
        {
            position_++;
            if (!isOverExhausted())
                return (uint)ExtensionMethods.ToInt(buffer_[position_]);
            return 0;
        }

        internal long getInt64()
        {
            position_++;
            if (!isOverExhausted())
                return ExtensionMethods.ToLong(buffer_[position_]);
            return 0;
        }

        internal ulong getUnsigned64()
        {
            position_++;
            if (!isOverExhausted())
                return (ulong)ExtensionMethods.ToLong(buffer_[position_]);
            return 0;
        }

        internal bool getBool()
        {
            position_++;
            return !isOverExhausted() && ExtensionMethods.ToBool(buffer_[position_]);
        }

        internal double getDouble()
        {
            position_++;
            if (!isOverExhausted())
                return ExtensionMethods.ToDouble(buffer_[position_]);
            return 0;
        }

        internal string getString()
        {
            position_++;
            if (!isOverExhausted())
                return buffer_[position_];
            return string.Empty;
        }

        internal void addBytes(string bytes, long size)
        {
            // Items parsed from the CSV text are appended after any items already held.
            buffer_.AddRange(bytes.SplitCSV());
        }

        internal bool isOverExhausted()
        {
            return position_ >= buffer_.Count;
        }

        internal string getBuffer()
        {
            // For items a and b this gives "a","b".
            return string.Join(",", buffer_.Select(s => string.Format(format, s)));
        }

        internal long getBytesAvailable()
        {
            if (!isOverExhausted())
            {
                // Counts items not yet read: with five items and nothing read it
                // gives 5 - 0 = 5.
                var pos = position_ + 1;
                if (pos < buffer_.Count)
                    return buffer_.Count - pos;
            }

            return 0;
        }

        internal bool save(ms_tinycdb cdbFile, string streamName)
        {
            return cdbFile.saveValueForKey(streamName, getBuffer());
        }
    }
}
