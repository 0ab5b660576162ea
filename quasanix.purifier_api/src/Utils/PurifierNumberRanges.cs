using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace quasanix.purifier_api.Utils
{
    /// <summary>
    /// A selection of whole numbers (protein hit numbers) between the bounds given at construction,
    /// held as sorted, merged ranges. An empty selection stands for every number between the
    /// bounds, so a new object selects all; appending ranges narrows it to what was appended.
    /// The text form is "1-5,7,9-12" (commas or semicolons between parts, a hyphen inside a range).
    /// </summary>
    public class PurifierNumberRanges
    {
        private readonly List<Tuple<int, int>> ranges_ = new List<Tuple<int, int>>();

        public PurifierNumberRanges(int min, int max)
        {
            Min = Math.Min(min, max);
            Max = Math.Max(min, max);
        }

        /// <summary>The lowest number that can be selected.</summary>
        public int Min { get; private set; }

        /// <summary>The highest number that can be selected.</summary>
        public int Max { get; private set; }

        /// <summary>True when every number between the bounds is selected.</summary>
        public bool IsAll
        {
            get
            {
                return ranges_.Count == 0 || (ranges_.Count == 1 && ranges_[0].Item1 <= Min && ranges_[0].Item2 >= Max);
            }
        }

        /// <summary>The selected ranges, sorted and merged; every number between the bounds when all are selected.</summary>
        public IList<Tuple<int, int>> Ranges
        {
            get
            {
                if (ranges_.Count == 0)
                    return new List<Tuple<int, int>> { new Tuple<int, int>(Min, Max) }.AsReadOnly();
                return ranges_.AsReadOnly();
            }
        }

        /// <summary>Adds the numbers start to end (in either order), limited to the bounds.</summary>
        public void AppendRange(int start, int end)
        {
            if (start > end)
            {
                int t = start;
                start = end;
                end = t;
            }
            start = Math.Max(start, Min);
            end = Math.Min(end, Max);
            if (start > end)
                return;

            ranges_.Add(new Tuple<int, int>(start, end));
            merge();
        }

        /// <summary>
        /// Replaces the selection by the ranges in the text; empty text selects all. Returns false,
        /// leaving the selection as it was, when the text does not parse or a number lies outside
        /// the bounds.
        /// </summary>
        public bool SetRange(string ranges)
        {
            List<Tuple<int, int>> parsed;
            if (!tryParse(ranges, out parsed))
                return false;
            ranges_.Clear();
            ranges_.AddRange(parsed);
            merge();
            return true;
        }

        /// <summary>
        /// Adds the ranges in the text to the selection. Returns false, adding nothing, when the
        /// text does not parse or a number lies outside the bounds.
        /// </summary>
        public bool AppendRange(string ranges)
        {
            List<Tuple<int, int>> parsed;
            if (!tryParse(ranges, out parsed))
                return false;
            ranges_.AddRange(parsed);
            merge();
            return true;
        }

        private bool tryParse(string ranges, out List<Tuple<int, int>> parsed)
        {
            parsed = new List<Tuple<int, int>>();
            if (string.IsNullOrWhiteSpace(ranges))
                return true;
            foreach (string part in ranges.Split(new[] { ',', ';' }))
            {
                string p = part.Trim();
                if (p.Length == 0)
                    continue;

                int start, end;
                int dash = p.IndexOf('-', 1);
                if (dash > 0)
                {
                    if (!int.TryParse(p.Substring(0, dash).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out start) ||
                        !int.TryParse(p.Substring(dash + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out end))
                        return false;
                }
                else
                {
                    if (!int.TryParse(p, NumberStyles.Integer, CultureInfo.InvariantCulture, out start))
                        return false;
                    end = start;
                }

                if (start > end || start < Min || end > Max)
                    return false;
                parsed.Add(new Tuple<int, int>(start, end));
            }
            return true;
        }

        /// <summary>True when the number is between the bounds and selected.</summary>
        public bool InRange(int number)
        {
            if (number < Min || number > Max)
                return false;
            return ranges_.Count == 0 || ranges_.Any(r => number >= r.Item1 && number <= r.Item2);
        }

        /// <summary>
        /// Limits the selection to the hits the search has (1 to its number of hits). Returns
        /// false when that removed some of the selection.
        /// </summary>
        public bool ValidateRange(Search search)
        {
            if (search == null || search.Summary == null)
                return false;
            int hits = search.Summary.getNumberOfHits();
            bool unchanged = Max <= hits && Min >= 1;
            var selected = Ranges.ToList();
            Min = Math.Max(Min, 1);
            Max = Math.Min(Max, Math.Max(hits, Min));
            ranges_.Clear();
            foreach (var r in selected)
            {
                int start = Math.Max(r.Item1, Min), end = Math.Min(r.Item2, Max);
                if (start <= end)
                    ranges_.Add(new Tuple<int, int>(start, end));
            }
            if (ranges_.Count == 0 && selected.Count > 0 && hits < 1)
                unchanged = false;
            merge();
            return unchanged;
        }

        /// <summary>Every selected number, in ascending order.</summary>
        public IEnumerable<int> GetNumbers()
        {
            foreach (var r in Ranges)
            {
                for (int i = r.Item1; i <= r.Item2; i++)
                    yield return i;
            }
        }

        /// <summary>The selected hit numbers as the quantitation library takes them.</summary>
        public quasanix.msquantlib.vectori ToQuantLib(Search search)
        {
            var numbers = new quasanix.msquantlib.vectori();
            foreach (int i in GetNumbers())
                numbers.Add(i);
            return numbers;
        }

        /// <summary>The text form, e.g. "1-5,7"; SetRange reads it back.</summary>
        public string ToRangeString()
        {
            return ToDelimitedString(",");
        }

        /// <summary>The ranges joined by the delimiter, a range written "start-end".</summary>
        public string ToDelimitedString(string delimiter)
        {
            var sb = new StringBuilder();
            foreach (var r in Ranges)
            {
                if (sb.Length > 0)
                    sb.Append(delimiter);
                sb.Append(r.Item1.ToString(CultureInfo.InvariantCulture));
                if (r.Item2 != r.Item1)
                    sb.Append('-').Append(r.Item2.ToString(CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>True when every number this selects is also selected by the other.</summary>
        public bool IsSameOrSubsetOf(PurifierNumberRanges other)
        {
            if (other == null)
                return false;
            var theirs = other.Ranges;
            return Ranges.All(mine => theirs.Any(r => r.Item1 <= mine.Item1 && r.Item2 >= mine.Item2));
        }

        public override bool Equals(object obj)
        {
            var other = obj as PurifierNumberRanges;
            if (other == null)
                return false;
            return Ranges.SequenceEqual(other.Ranges);
        }

        public override int GetHashCode()
        {
            return ToRangeString().GetHashCode();
        }

        public override string ToString()
        {
            return ToRangeString();
        }

        private void merge()
        {
            ranges_.Sort((a, b) => a.Item1 != b.Item1 ? a.Item1.CompareTo(b.Item1) : a.Item2.CompareTo(b.Item2));
            for (int i = ranges_.Count - 1; i > 0; i--)
            {
                var prev = ranges_[i - 1];
                var cur = ranges_[i];
                if (cur.Item1 <= prev.Item2 + 1)
                {
                    ranges_[i - 1] = new Tuple<int, int>(prev.Item1, Math.Max(prev.Item2, cur.Item2));
                    ranges_.RemoveAt(i);
                }
            }
        }
    }
}
