/*
 * Gives callers one queue interface over whichever store the chosen constructor supplied: a Queue,
 * a ConcurrentQueue or a plain collection. Every member checks the fields in the order queue_,
 * concurrentQueue_, collection_ and uses the first that is set. Dequeue builds on TryDequeue,
 * which for a plain collection goes through removeFirst. For a synchronised collection, every
 * access takes the same lock_.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace quasanix.purifier_api.Utils
{
    /// <summary>
    /// One queue interface over a Queue, a ConcurrentQueue, or a plain collection. A plain
    /// collection is filled by Enqueue (appended at the end) and, when synchronised, every access
    /// takes a lock so that several threads can add to it.
    /// </summary>
    public class QueueWrapper<T>
    {
        /// <summary>
        /// Each constructor sets exactly one of these three fields, and the other two stay null for
        /// the life of the wrapper.
        /// </summary>
        private readonly Queue<T> queue_;
        private readonly ConcurrentQueue<T> concurrentQueue_;
        private readonly ICollection<T> collection_;
        /// <summary>
        /// Only read once queue_ and concurrentQueue_ are known to be null; it stays false for the
        /// two queue constructors.
        /// </summary>
        private readonly bool synchronised_;
        private readonly object lock_ = new object();

        public QueueWrapper(Queue<T> queue)
        {
            if (queue == null) throw new ArgumentNullException("queue");
            queue_ = queue;
        }

        public QueueWrapper(ConcurrentQueue<T> queue)
        {
            if (queue == null) throw new ArgumentNullException("queue");
            concurrentQueue_ = queue;
        }

        public QueueWrapper(ICollection<T> collection, bool synchronised)
        {
            if (collection == null) throw new ArgumentNullException("collection");
            collection_ = collection;
            synchronised_ = synchronised;
        }

        /// <summary>True when the wrapped queue can be used from several threads.</summary>
        public bool IsConcurrentQueue
        {
            // A Queue, or a collection created with synchronised false, reports false.
            get { return concurrentQueue_ != null || (collection_ != null && synchronised_); }
        }

        public int Count
        {
            get
            {
                if (queue_ != null) return queue_.Count;
                if (concurrentQueue_ != null) return concurrentQueue_.Count;
                if (synchronised_)
                {
                    // Count is read under the same lock as Add and Remove, so it never runs during
                    // another thread's change.
                    lock (lock_) { return collection_.Count; }
                }
                return collection_.Count;
            }
        }

        public void Enqueue(T item)
        {
            if (queue_ != null) queue_.Enqueue(item);
            else if (concurrentQueue_ != null) concurrentQueue_.Enqueue(item);
            else if (synchronised_)
            {
                lock (lock_) { collection_.Add(item); }
            }
            else collection_.Add(item);
        }

        /// <summary>Removes every item.</summary>
        public void Clear()
        {
            if (queue_ != null) queue_.Clear();
            else if (concurrentQueue_ != null)
            {
                T item;
                // Empties the queue by taking items until TryDequeue fails, so items other threads
                // add during the loop can be removed too.
                while (concurrentQueue_.TryDequeue(out item)) { }
            }
            else if (synchronised_)
            {
                lock (lock_) { collection_.Clear(); }
            }
            else collection_.Clear();
        }

        /// <summary>
        /// Removes and returns the item at the front; throws InvalidOperationException when the
        /// queue is empty, as Queue does.
        /// </summary>
        public T Dequeue()
        {
            T item;
            // The empty check lives in TryDequeue, so an empty Queue, ConcurrentQueue or
            // collection all fail the same way here.
            if (!TryDequeue(out item))
                throw new InvalidOperationException("Queue empty.");
            return item;
        }

        public bool TryDequeue(out T item)
        {
            if (queue_ != null)
            {
                // Checking Count first keeps Queue.Dequeue from throwing on an empty queue.
                if (queue_.Count == 0)
                {
                    item = default(T);
                    return false;
                }
                item = queue_.Dequeue();
                return true;
            }
            if (concurrentQueue_ != null)
                return concurrentQueue_.TryDequeue(out item);
            if (synchronised_)
            {
                // One lock spans reading the first item and removing it, so two threads cannot
                // both take the same item.
                lock (lock_) { return removeFirst(out item); }
            }
            return removeFirst(out item);
        }

        private bool removeFirst(out T item)
        {
            if (collection_.Count == 0)
            {
                item = default(T);
                return false;
            }
            // The first item in enumeration order; for a list this is index 0.
            item = collection_.First();
            var list = collection_ as IList<T>;
            if (list != null)
                list.RemoveAt(0);
            else
                collection_.Remove(item);
            return true;
        }
    }
}
