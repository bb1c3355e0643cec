/*
 * Wraps a Queue<T> so that enqueue, dequeue and the empty check each run under a lock on the inner
 * queue.
 */
using System.Collections.Generic;

namespace Ellavan.Common.Services.Threading
{
    public class LockableQueue<T>
    {
        private readonly Queue<T> m_queue = new Queue<T>();

        public LockableQueue()
        {
        }

        public void Queue(T page)
        {
            // Null items are dropped without error.
            if (page == null)
            {
                return;
            }

            lock (m_queue)
            {
                m_queue.Enqueue(page);
            }
        }

        public T Dequeue()
        {
            lock (m_queue)
            {
                // Dequeue on an empty queue throws InvalidOperationException. IsEmpty followed by
                // Dequeue takes the lock twice, so another thread can drain the queue between the
                // two calls.
                return m_queue.Dequeue();
            }
        }

        public bool IsEmpty()
        {
            lock (m_queue)
            {
                return 0 == m_queue.Count;
            }
        }
    }
}
