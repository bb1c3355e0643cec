using System.Collections.Generic;
using System.Threading;

namespace Ellavan.Common.Powershell
{
    /// <summary>
    ///     The <see cref="BlockingQueue" /> class represents thread-safe implementation of the Enqueue/Dequeue & Blocking
    ///     operations
    /// </summary>
    /// <remarks>
    ///     The producer-consumer pattern has following properties:
    ///     1) Any number of producer and consumer threads can invoke the Enqueue() and Dequeue() methods safely
    ///     2) When the queue is full (that is, the queue holds the specified capacity of items), the Enqueue() method
    ///     blocks until space becomes available in the queue.
    ///     3) When the queue is empty, the Dequeue() method blocks until data is available or adding is completed.
    /// </remarks>
    /// <typeparam name="T">Type of queue item</typeparam>
    internal sealed class BlockingQueue<T>
    {
        #region Fields

        /// <summary>
        /// One lock guards the queue, both waits and every pulse, so producers and consumers always
        /// wake each other under the same monitor.
        /// </summary>
        private readonly object m_Locker = new object();
        private readonly Queue<T> m_Queue = new Queue<T>();
        private readonly int m_Capacity;
        /// <summary>
        /// Volatile lets Count be read outside the lock; all changes to it still happen inside the
        /// lock.
        /// </summary>
        private volatile int m_Count;
        private volatile bool m_Completed;

        #endregion

        public BlockingQueue(int capacity)
        {
            m_Capacity = capacity;
        }

        public int Capacity => m_Capacity;

        public int Count => m_Count;

        #region Public Methods

        /// <summary>
        ///     Marks queue adding as completed.
        ///     Enqueue throws exception when called after completion.
        /// </summary>
        public void CompleteAdding()
        {
            // The flag is set before the pulse, so a woken consumer sees completion and does not
            // wait again.
            m_Completed = true;

            lock (m_Locker)
            {
                Monitor.PulseAll(m_Locker);
            }
        }

        /// <summary>
        ///     Adds item to the queue
        /// </summary>
        public void Enqueue(T data)
        {
            // To prevent deadlocks we throw exception
            if (m_Completed)
            {
                throw new System.InvalidOperationException();
            }

            lock (m_Locker)
            {
                // The condition is rechecked in a loop because PulseAll wakes every waiter, and
                // another producer may fill the freed slot first.
                while (Count == Capacity)
                {
                    Monitor.Wait(m_Locker);
                }

                m_Queue.Enqueue(data);
                Interlocked.Increment(ref m_Count);
                // PulseAll is used because producers and consumers wait on the same monitor, and
                // Pulse might wake a thread of the wrong kind.
                Monitor.PulseAll(m_Locker);
            }
        }

        /// <summary>
        ///     Gets item from the queue
        /// </summary>
        public T Dequeue()
        {
            // After completion with an empty queue this returns default(T), which cannot be told
            // apart from a stored default value.
            return TryDequeue(out T result) ? result : default(T);
        }

        /// <summary>
        ///     Tries to get item from the queue
        /// </summary>
        /// <returns>False if queue is empty and adding is completed</returns>
        public bool TryDequeue(out T result)
        {
            result = default(T);
            var isSuccess = false;

            lock (m_Locker)
            {
                while (Count == 0 && !m_Completed) // wait both if queue is empty and adding journal is active
                {
                    Monitor.Wait(m_Locker);
                }

                // After the wait ends, the queue is either non-empty or completed, so an empty
                // queue here means completed and the method returns false.
                if (Count > 0 || !m_Completed) // return false if queue is empty and adding journal is completed
                {
                    result = m_Queue.Dequeue();
                    Interlocked.Decrement(ref m_Count);
                    isSuccess = true;
                }

                // Pulsing even on failure wakes producers blocked on a full queue and any other
                // consumers waiting for completion.
                Monitor.PulseAll(m_Locker);
            }

            return isSuccess;
        }

        #endregion
    }
}
