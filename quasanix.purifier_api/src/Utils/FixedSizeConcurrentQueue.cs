/*
 * Bounds a ConcurrentQueue to MaxQueueLength by discarding the oldest items after each Enqueue,
 * and adds Remove and Clear that drain the queue under a private lock. These members hide rather
 * than override the base ones, so calls made through a ConcurrentQueue<T> reference skip the
 * trimming.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace quasanix.purifier_api.Utils
{
    public class FixedSizeConcurrentQueue<T> : ConcurrentQueue<T>
    {
        private readonly object lock_ = new object();

        public int MaxQueueLength { get; private set; }
        public FixedSizeConcurrentQueue(int queueLength)
        {
            this.MaxQueueLength = queueLength;
        }

        public new void Enqueue(T obj)
        {
            base.Enqueue(obj);
            lock(lock_)
            {
                // With MaxQueueLength 3 holding A, B, C, enqueuing D drops A; the add itself
                // happens before the lock is taken, so trimming follows it.
                while (Count > MaxQueueLength)
                {
                    T tempObject;
                    TryDequeue(out tempObject);
                }
            }
        }

        public bool Remove(T obj)
        {
            bool removed = false;
            lock (lock_)
            {
                List<T> items = new List<T>();
                // Drains everything, dropping every item equal to obj, then puts the survivors
                // back in their original order, capped at MaxQueueLength.
                while(Count > 0)
                {
                    T tempObj;
                    if(TryDequeue(out tempObj))
                    {
                        if(tempObj.Equals(obj))
                            removed = true;
                        else
                            items.Add(tempObj);
                    }
                }
                if(items.Count > 0)
                {
                    for (int i = 0; i < items.Count && i < MaxQueueLength; i++)
                    {
                        base.Enqueue(items[i]);
                    }
                }
            }
            return removed;
        }

        public new void Clear()
        {
            lock(lock_)
            {
                while (Count > 0)
                {
                    T tempObject;
                    TryDequeue(out tempObject);
                }
            }
        }
    }
}
