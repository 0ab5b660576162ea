// Stand-in for quasanix.msparser's wrapped std::vector types (VectorString, vectori, vectord):
// plain lists of strings, ints and doubles.
using System.Collections.Generic;

namespace quasanix.msparser
{
    public partial class VectorString : List<string>, System.IDisposable
    {
        public VectorString()
        {
        }

        public VectorString(IEnumerable<string> items) : base(items)
        {
        }

        public void Dispose()
        {
        }
    }

    public partial class vectori : List<int>, System.IDisposable
    {
        public vectori()
        {
        }

        public vectori(IEnumerable<int> items) : base(items)
        {
        }

        /// <summary>Cuts the list to count items or fills it up to count with value.</summary>
        public void Resize(int count, int value)
        {
            if (count < Count)
            {
                RemoveRange(count, Count - count);
            }
            while (Count < count)
            {
                Add(value);
            }
        }

        public void Dispose()
        {
        }
    }

    public partial class vectord : List<double>, System.IDisposable
    {
        public vectord()
        {
        }

        public vectord(IEnumerable<double> items) : base(items)
        {
        }

        public void Dispose()
        {
        }
    }
}
