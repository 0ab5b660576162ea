/*
 * Keeps DigestEntry objects grouped by their MoverZ value in a multi-valued map. A SortedSet of
 * the distinct MoverZ keys gives the ascending order. Enumeration walks the sorted keys and yields
 * every entry stored under each one. A separate cursor is set by GetFirst and advanced by GetNext.
 * It is made of index_ into the sorted keys and subIndex_ into the entries under that key, and
 * Clear and Reset also change it. DigestGlue pairs a DigestList with a peak and line colour,
 * either copied from a DigestT or set to fixed defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quasanix.purifier_api.distillerdata;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Digest
{
    public class DigestGlue
    {
        /// <summary>
        /// The setter is internal, so code outside this assembly can read the list but not replace
        /// it. The parameterless constructor leaves it null.
        /// </summary>
        public DigestList DigestList { get; internal set; }
        public int PeakColour { get; set; }
        public int LineColour { get; set; }

        public DigestGlue()
        {
            LineColour = 8355711;
            PeakColour = 255;
        }

        public DigestGlue(DigestT digest, DigestList digestList)
        {
            PeakColour = digest.PeakColour;
            LineColour = digest.LineColour;
            DigestList = digestList;
        }
    }

    public class DigestList : IEnumerable<DigestEntry>
    {
        /// <summary>
        /// Both collections are created lazily on the first Add and stay null until then, which is
        /// why every member checks them for null first.
        /// </summary>
        private MultiMap<double, DigestEntry> digests_;
        private SortedSet<double> sortedKeys_;
        private int index_;
        private int subIndex_;
        
        public int Count
        {
            get 
            {
                if (null == digests_) { return 0; }
                return digests_.Values.Count;
            }
        }

        public DigestList()
        {
            index_ = 0;
            subIndex_ = 0;
        }

        /// <summary>
        /// Add a new digest entry to the DigestList
        /// </summary>
        /// <param name="digestEntry">the DigestEntry to add</param>
        /// <returns>always false</returns>
        public bool Add(DigestEntry digestEntry)
        {
            if (null == digests_)
            {
                digests_ = new MultiMap<double, DigestEntry>();
            }
            if(null == sortedKeys_)
            {
                sortedKeys_ = new SortedSet<double>();
            }
            // A null entry is ignored, but the collections above have still been created.
            if (null != digestEntry)
            {
                digests_.Add(digestEntry.MoverZ, digestEntry);
                // The key set holds each MoverZ once even when several entries share it; those
                // entries all live in the map under that key.
                if (!sortedKeys_.Contains(digestEntry.MoverZ))
                {
                    sortedKeys_.Add(digestEntry.MoverZ);
                }
            }
            return false;
        }
       
        public void Clear()
        {
            if (null != digests_) { digests_.Clear(); }
            if (null != sortedKeys_) { sortedKeys_.Clear(); }
            index_ = 0;
            subIndex_ = 0;
        }

        public DigestEntry GetFirst(double mz)
        {
            if (null == sortedKeys_ || sortedKeys_.Count == 0) { return null; }
            subIndex_ = 0;
            // The key position comes from FindLowerBound, and only a result inside the key set's
            // range is used; anything else returns null.
            index_ = sortedKeys_.FindLowerBound(mz); ;
            if (index_ > -1 && index_ < sortedKeys_.Count)
            {
                double key = sortedKeys_.ElementAt(index_);
                DigestEntry val = null;
                if (digests_.TryGetValue(key, subIndex_, out val)) { return val; }
            }
            return null;
        }

        public DigestEntry GetNext()
        {
            if (null == sortedKeys_ || sortedKeys_.Count == 0) { return null; }
            DigestEntry val = null;
            if (index_ > -1 && index_ < sortedKeys_.Count)
            {
                // Trace with keys 100 (two entries) and 200 (one entry) after GetFirst(100). The
                // first call moves subIndex_ to 1 and returns the second entry at 100. The next
                // finds 2 <= 2, wraps to index 1 with subIndex_ 0 and returns the entry at 200.
                // The one after that passes the last key and returns null.
                ++subIndex_;
                double key = sortedKeys_.ElementAt(index_);
                if (digests_.GetNumberOfEntries(key) <= subIndex_)
                {
                    subIndex_ = 0;
                    ++index_;
                    if (index_ >= sortedKeys_.Count) { return null; }
                    key = sortedKeys_.ElementAt(index_);
                }
                if (index_ < sortedKeys_.Count)
                {
                    digests_.TryGetValue(key, subIndex_, out val);
                }
            }
            return val;
        }

        public void Reset()
        {
            index_ = 0;
            subIndex_ = 0;
        }

        /// <summary>
        /// Enumerates the dictionary values sorted by increasing key (MoverZ) values
        /// </summary>
        /// <returns>next DigestEntry in ascending MoverZ order</returns>
        public IEnumerable<DigestEntry> ToEnumerable()
        {
            if (null != sortedKeys_)
            {
                if (sortedKeys_.Count == 0) { yield break; }
                foreach (double key in sortedKeys_)
                {
                    // Entries that share a key come out in the order of the list the map keeps for
                    // that key.
                    List<DigestEntry> values = digests_[key];
                    if(null != values && values.Count > 0)
                    {
                        foreach (DigestEntry entry in values)
                        {
                            yield return entry;
                        }
                    }
                }
            }
        }

        #region IEnumerable<DigestEntry> Members
        public IEnumerator<DigestEntry> GetEnumerator()
        {
            return ToEnumerable().GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
