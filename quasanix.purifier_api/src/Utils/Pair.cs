using System;
using System.Collections.Generic;

namespace quasanix.purifier_api.Utils
{
    /// <summary>
    /// A mutable pair of values; unlike Tuple the items can be changed after construction.
    /// </summary>
    public class Pair<T1, T2>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }

        public Pair(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", Item1, Item2);
        }
    }

    /// <summary>
    /// A value pair usable as a dictionary key: equal when both items are equal.
    /// </summary>
    [Serializable]
    public struct StructPair<T1, T2> : IEquatable<StructPair<T1, T2>>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }

        public StructPair(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public bool Equals(StructPair<T1, T2> other)
        {
            return EqualityComparer<T1>.Default.Equals(Item1, other.Item1) && EqualityComparer<T2>.Default.Equals(Item2, other.Item2);
        }

        public override bool Equals(object obj)
        {
            return obj is StructPair<T1, T2> && Equals((StructPair<T1, T2>)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (EqualityComparer<T1>.Default.GetHashCode(Item1) * 397) ^ EqualityComparer<T2>.Default.GetHashCode(Item2);
            }
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", Item1, Item2);
        }
    }
}
