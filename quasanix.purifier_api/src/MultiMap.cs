using System;
using System.Collections.Generic;
using System.Linq;

namespace quasanix.purifier_api
{

    /// <summary>
    /// A map-like datatype that allows for multiple assignment
    /// of values for a given key.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="V"></typeparam>
    public class MultiMap<T, V>
    {

        private Dictionary<T, List<V>> data_;

        /// <summary>
        /// Gets the data associated with a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The value of the key.</returns>
        /// <exception cref="KeyNotFoundException">
        /// If <code>key</code> is not present in multimap.
        /// </exception>
        public List<V> this[T key]
        {
            get
            {
                // Throws KeyNotFoundException for a missing key; the setter replaces the whole
                // list, and it may store null.
                return data_[key];
            }
            set
            {
                data_[key] = value;
            }
        }

        /// <summary>
        /// Gets all the keys in this instance.
        /// </summary>
        public Dictionary<T, List<V>>.KeyCollection Keys
        {
            get
            {
                return data_.Keys;
            }
        }

        /// <summary>
        /// The accumulation of all the information contains
        /// in this instance.
        /// </summary>
        public Dictionary<T, List<V>>.ValueCollection Values
        {
            get
            {
                return data_.Values;
            }
        }

        /// <summary>
        /// Gets the count of the keys in this instance.
        /// </summary>
        public int Count
        {
            get
            {
                return data_.Count;
            }
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="MultiMap{T, V}" /> class.
        /// </summary>
        public MultiMap()
        {
            data_ = new Dictionary<T, List<V>>();
        }

        /// <summary>
        /// Removes all keys and all values contained in this instance.
        /// </summary>
        public void Clear()
        {
            data_.Clear();
        }

        /// <summary>
        /// Gets the number of entries for the specified key.
        /// </summary>
        /// <param name="key">The the key associated with the list of entries.</param>
        /// <returns>The number of entries for a specified key.</returns>
        public int GetNumberOfEntries(T key)
        {
            List<V> values;
            // A key stored with a null list counts as 0 entries.
            if (TryGetValue(key, out values) && values != null)
            {
                return values.Count;
            }
            return 0;
        }

        /// <summary>
        /// Tries to get the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value associated with the key.</param>
        /// <returns><code>true</code> if the key was found.</returns>
        public bool TryGetValue(T key, out List<V> value)
        {
            return data_.TryGetValue(key, out value);
        }

        /// <summary>
        /// Tries to get the value of the specified key and specified index
        /// of the list of values associated with the key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        /// <returns><code>true</code> if a value was found.</returns>
        public bool TryGetValue(T key, int index, out V value)
        {
            value = default(V);

            List<V> values;
            // A negative or out-of-range index returns false with the default value instead of
            // throwing.
            if (index >= 0 && TryGetValue(key, out values) && values != null && index < values.Count)
            {
                value = values[index];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a value and key pair to this instance.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add(T key, V value)
        {
            // The list is created on the first Add for a key.
            if (!data_.ContainsKey(key))
            {
                data_[key] = new List<V>();
            }
            data_[key].Add(value);
        }

        /// <summary>
        /// Adds a set of values for the key into this instance.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="values">The values.</param>
        public void AddRange(T key, IEnumerable<V> values)
        {
            // A null sequence is ignored; an empty one adds no key.
            if (values != null)
            {
                foreach(V value in values)
                {
                    Add(key, value);
                }
            }
        }

        /// <summary>
        /// Removes the key and its associated value
        /// from this instance.
        /// </summary>
        /// <param name="key">The key to remove.</param>
        /// <returns><code>true</code> if the succeeded;
        /// <code>false</code> otherwise.</returns>
        public bool Remove(T key)
        {
            return data_.Remove(key);
        }

        /// <summary>
        /// Returns true if this instance contains the specified key,
        /// and false if not.
        /// </summary>
        /// <param name="key">The key to look for in this instance.</param>
        /// <returns><code>true</code> if this instance contains the key;
        /// <code>false</code> if not.</returns>
        public bool ContainsKey(T key)
        {
            return data_.ContainsKey(key);
        }

        /// <summary>
        /// For a specified value, gets the list of keys that contain
        /// the value.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>The list of keys that contain the specified value.</returns>
        public HashSet<T> GetKeysForValue(V value)
        {
            HashSet<T> hs = new HashSet<T>();
            hs.UnionWith(from pair in data_
                           where pair.Value.Contains(value)
                           select pair.Key);
            return hs;
        }

        /// <summary>
        /// Removes the value from the keys value list;
        /// the key is kept even if its list becomes empty.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns><code>true</code> if the value was removed.</returns>
        public bool RemoveValue(T key, V value)
        {
            List<V> values;
            // Removing the last value keeps the key with an empty list, so Count does not change.
            if (TryGetValue(key, out values) && values.Remove(value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Trims the excess allocation off the internal lists.
        /// </summary>
        public void TrimExcess()
        {
            foreach (List<V> vec in data_.Values)
            {
                vec.TrimExcess();
            }
        }
    }
}
