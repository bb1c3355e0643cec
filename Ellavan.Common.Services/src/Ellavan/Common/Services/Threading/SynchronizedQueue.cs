using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.Common.Services.Threading {
    /// <summary>
    /// Provides an implementation of a thread-safe Queue with simple blocking on demand only.
    /// </summary>
    /// <typeparam name="T">Any serializable or reference object.</typeparam>
    public sealed class SynchronizedQueue<T> {
        private readonly object _locker = new object();
        private readonly Queue<T> _queue = new Queue<T>();

        /// <summary>
        /// Adds an item to the queue.
        /// </summary>
        /// <param name="item"></param>
        public void Enqueue(T item) {
            Monitor.Enter(_locker);
            _queue.Enqueue(item);
            // PulseAll wakes every waiting consumer; those that find the queue empty again go back
            // to waiting.
            Monitor.PulseAll(_locker);
            Monitor.Exit(_locker);
        }

        /// <summary>
        /// Removes an item from the queue. The method blocks execution when no item to remove.
        /// </summary>
        /// <returns>T</returns>
        public T Dequeue() {
            Monitor.Enter(_locker);
            // This is a loop rather than an if, because a woken thread can find the item already
            // taken by another consumer.
            while (_queue.Count == 0) {
                Monitor.Wait(_locker);
            }

            var item = _queue.Dequeue();
            Monitor.Exit(_locker);
            return item;
        }

        /// <summary>
        /// Tries to remove an item from the queue for a given period of milliseconds otherwise returns false if no item to dequeue.
        /// </summary>
        /// <param name="milliseconds">Number of milliseconds to wait for an item to be dequeued.</param>
        /// <param name="item">The out parameter to store a result.</param>
        /// <returns>bool</returns>
        public bool TryDequeue(int milliseconds, out T item) {
            item = default(T);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Time spent waiting for the lock counts against the same budget as waiting for an
            // item.
            if (!Monitor.TryEnter(_locker, TimeSpan.FromMilliseconds(milliseconds))) {
                return false;
            }

            stopwatch.Stop();
            bool result = false;

            while (_queue.Count == 0) {
                // This subtracts the time elapsed since the last measurement. For example, 100 ms
                // total with 30 ms spent on the lock leaves 70 ms for the first Monitor.Wait.
                milliseconds -= ((int)stopwatch.ElapsedMilliseconds);

                if (milliseconds <= 0) {
                    break;
                }

                stopwatch.Reset();
                stopwatch.Start();

                Monitor.Wait(_locker, milliseconds);

                stopwatch.Stop();
            }

            // An item may still arrive when the time is up, so the queue is checked once more
            // before returning false.
            if (_queue.Count > 0) {
                item = _queue.Dequeue();
                result = true;
            }

            Monitor.Exit(_locker);

            return result;
        }
    }
}
