/*
 * Keeps the most recent items in a fixed-size ring buffer guarded by a reader-writer lock, so Push
 * and Clear take exclusive access while LastItem and ReadDeck may read at the same time. position_
 * marks the next slot to write, which is also the oldest item once the buffer has wrapped.
 */
using System.Linq;
using System.Threading;

namespace quasanix.purifier_api.Utils
{
    public class ConcurrentDeck<T>
    {
        private readonly int size_;
        /// <summary>
        /// Not readonly because Clear swaps in a fresh array rather than zeroing the old one.
        /// </summary>
        private T[] buffer_;
        private int position_;
        private ReaderWriterLockSlim cacheLock = new ReaderWriterLockSlim();

        public ConcurrentDeck(int size)
        {
            size_ = size;
            buffer_ = new T[size];
        }

        public void Push(T item)
        {
            cacheLock.EnterWriteLock();
            try
            {
                // Overwrites the oldest entry once the buffer is full; a size of at least 1 is
                // needed for there to be a slot to write.
                buffer_[position_] = item;
                position_++;
                // Wraps to 0, so with size 3 the pushes A, B, C, D leave [D, B, C] with position_
                // at 1.
                if (position_ == size_)
                    position_ = 0;
            }
            finally
            {
                cacheLock.ExitWriteLock();
            }
            
        }

        /// <summary>
        /// Gets the last item added to the deck
        /// </summary>
        /// <returns></returns>
        public T LastItem()
        {
            cacheLock.EnterReadLock();
            try
            {
                // Before any Push this reads slot size_ - 1 and returns default(T).
                int index = position_;
                index--;
                if (index < 0)
                    index = size_ - 1;

                return buffer_[index];
            }
            finally
            {
                cacheLock.ExitReadLock();
            }
        }

        public T[] ReadDeck()
        {
            cacheLock.EnterReadLock();
            try
            {
                // Rotates the buffer so items come oldest first: [D, B, C] with position_ 1 gives
                // B, C, D; unfilled slots come first as default(T).
                return buffer_.Skip(position_).Concat(buffer_.Take(position_)).ToArray();
            }
            finally
            {
                cacheLock.ExitReadLock();
            }
        }

        public void Clear()
        {
            cacheLock.EnterWriteLock();
            try
            {
                position_ = 0;
                buffer_ = new T[size_];
            }
            finally
            {
                cacheLock.ExitWriteLock();
            }
        }
    }
}
