/*
 * Wraps a single value whose reads and writes go through one private lock, with equality operators
 * and Equals comparing the wrapped values rather than the wrappers. The lock covers each get or
 * set alone, so a read followed by a write is not atomic.
 */
using System;

namespace quasanix.purifier_api.Utils
{
    /// <summary>
    /// Provides a very simple lock mechanism for any type
    /// using the 'lock' keyword on an object instance
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LockableValue<T>
    {
        private object lock_ = new Object();
        
        private T value_;
        public T Value
        {
            get { lock(lock_) { return value_; }}
            set
            {
                lock(lock_)
                {
                    // Assigns only when the new value differs, testing both null cases before
                    // calling Equals; an equal value leaves the field untouched.
                    if ((value_ == null && value != null) ||
                        (value_ != null && value == null) ||
                        (value_ != null && !value_.Equals(value)))
                    {
                        value_ = value;
                    }
                }
            }
        }

        public LockableValue(T val)
        {
            // Goes through the setter, so a null or default start value simply leaves value_ at
            // its default.
            this.Value = val;
        }

        public static bool operator ==(LockableValue<T> obj1, LockableValue<T> obj2)
        {
            return (obj1.Value.Equals(obj2.Value));
        }

        public static bool operator ==(LockableValue<T> obj1, T obj2)
        {
            return (obj1.Value.Equals(obj2));
        }

        public static bool operator ==(T obj1, LockableValue<T> obj2)
        {
            // Delegates to the wrapper-first overload, so both argument orders compare the same
            // way.
            return obj2 == obj1;
        }

        public static bool operator !=(T obj1, LockableValue<T> obj2)
        {
            // Delegates to the wrapper-first != overload, matching the == pair above.
            return obj2 != obj1;
        }

        public static bool operator !=(LockableValue<T> obj1, LockableValue<T> obj2)
        {
            return !(obj1.Value.Equals(obj2.Value));
        }

        public static bool operator !=(LockableValue<T> obj1, T obj2)
        {
            return !(obj1.Value.Equals(obj2));
        }

        public override bool Equals(object obj)
        {
            if (obj is LockableValue<T>)
            {
                return Value.Equals((obj as LockableValue<T>).Value);
            }

            // Arguments that are not wrappers fall back to reference equality, so a
            // LockableValue<int> holding 5 does not Equal a plain 5, although == with 5 is true.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The hash follows the current Value, so it changes whenever Value is set to a
            // different value.
            return Value.GetHashCode();
        }
    }
}
