/*
 * A PurifierRange pairs a start and end value with an RGB colour. PurifierRanges keeps an ordered
 * list of them that callers read and change by zero-based index or by enumeration. The property
 * setters are protected internal, so code outside the assembly changes a range only through
 * SetRange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using quasanix.purifier_api.Utils;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Describes a coloured range
    /// </summary>
    public class PurifierRange
    {
        public double Start { get; protected internal set; }
        public double End { get; protected internal set; }
        public RGB Colour { get; protected internal set; }

        public PurifierRange(double start, double end, RGB colour)
        {
            this.Start = start;
            this.End = end;
            this.Colour = colour;
        }

        // Most obvious: a colour for regions, the other for peptide ranges
        public static RGB SelectedRegionBackground = new RGB(255, 200, 255);
        /// <summary>
        /// Both colours are static and not readonly, so assigning either one changes the value
        /// every later reader sees.
        /// </summary>
        public static RGB IdentifiedPeptideBackground = new RGB(200, 200, 200);

    }

    public class PurifierRanges : IEnumerable<PurifierRange>
    {
        private List<PurifierRange> ranges_;

        public int Count
        {
            get
            {
                return this.ranges_.Count;
            }
        }

        public PurifierRanges()
        {
            this.ranges_ = new List<PurifierRange>();
        }

        public void AddRange(double start, double end, RGB rgb)
        {
            this.ranges_.Add(new PurifierRange(start, end, rgb));
        }

        public void Clear()
        {
            this.ranges_.Clear();
        }

        /// <summary>
        /// The index is zero-based; when it is out of range, range stays null and the method
        /// returns false.
        /// </summary>
        public bool GetRange(int index, out PurifierRange range)
        {
            range = null;
            if (index >= 0 && index < ranges_.Count)
            {
                range = ranges_[index];
            }
            return range != null;
        }

        /// <summary>
        /// Updates the stored object in place, so a PurifierRange obtained earlier from GetRange or
        /// enumeration shows the new values; an out-of-range index changes nothing and returns
        /// false.
        /// </summary>
        public bool SetRange(int index, double start, double end, RGB colour)
        {
            if (index >= 0 && index < ranges_.Count)
            {
                ranges_[index].Colour = colour;
                ranges_[index].End = end;
                ranges_[index].Start = start;
                return true;
            }
            return false;
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<PurifierRange> GetEnumerator()
        {
            // Count is read again on every step, so ranges added during enumeration are also
            // yielded.
            for (int i = 0; i < ranges_.Count; i++)
            {
                yield return this.ranges_[i];
            }
        }
    }
}
