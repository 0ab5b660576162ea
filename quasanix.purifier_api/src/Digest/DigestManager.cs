/*
 * Holds an ordered list of DigestGlue objects, adding each one at most once through AddDigestGlue
 * and exposing them by position and by enumeration.
 */
using quasanix.purifier_api.distillerdata;
using System;
using System.Collections.Generic;

namespace quasanix.purifier_api.Digest
{
    /// <summary>
    /// Manages the DigestGlue elements
    /// </summary>
    public class DigestManager : System.Collections.Generic.IEnumerable<DigestGlue>
    {
        List<DigestGlue> digestGlues_;

        public int Count
        {
            get { return digestGlues_.Count; }
        }

        public DigestGlue this[int index]
        {
            get { return digestGlues_[index]; }
            // The setter replaces the slot directly, without the duplicate check that
            // AddDigestGlue applies.
            set { digestGlues_[index] = value; }
        }
        public DigestManager() 
        {
            digestGlues_ = new List<DigestGlue>();
        }

        public void AddDigestGlue(DigestGlue digest)
        {
            // DigestGlue does not override equality, so this check compares references, and two
            // glues with equal contents are both kept.
            if (!digestGlues_.Contains(digest)) { digestGlues_.Add(digest); }
        }

        public void Clear()
        {
            digestGlues_.Clear();
        }

        public IEnumerator<DigestGlue> GetEnumerator()
        {
            return digestGlues_.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return digestGlues_.GetEnumerator();
        }
    }
}
