/*
 * Blocking first-in, first-out queue. Every operation locks one private object, Enqueue pulses all
 * waiters, and Dequeue waits without limit until an item exists.
 */
using System.Collections.Generic;

namespace Ellavan.Common.Services.Threading
{
    /// <summary>
    /// Represents a thread-safe first-in, first-out collection of objects.
    /// </summary>
    internal sealed class SynchronizedQueue<T>
    {
        private readonly object _syncObject;
        private readonly Queue<T> _queue;

        public SynchronizedQueue()

        {
            _syncObject = new object();
            _queue = new Queue<T>();
        }

        /// <param name="item">Th item to add.</param>
        public void Enqueue(T item)
        {
            lock (_syncObject)
            {
                _queue.Enqueue(item);
                System.Threading.Monitor.PulseAll(_syncObject);
            }
        }

        /// <returns>T item.</returns>
        public T Dequeue()
        {
            lock (_syncObject)
            {
                // A loop rather than an if, because PulseAll wakes every waiting consumer and one
                // may take the item before another reacquires the lock.
                while (_queue.Count == 0)
                {
                    System.Threading.Monitor.Wait(_syncObject);
                }
                return _queue.Dequeue();
            }
        }
    }
}
