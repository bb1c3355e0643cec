using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.Common.Services.Threading
{
    /// <inheritdoc />
    /// <summary>
    /// This threads poolmanager is based on standard .Net threads, and does not use special one.
    /// One thing we can gain with this implementation in comparison with standard threadPool is thread reuse,
    /// so resourse overhead is lower;
    /// </summary>
    internal class SmartThreadPool : IThreadPool
    {
        /// <summary>
        /// One pool is kept per thread count for the whole process and is never removed.
        /// </summary>
        private static readonly List<SmartThreadPool> Pools = new List<SmartThreadPool>();
        private readonly SynchronizedQueue<WorkItem> _queue = new SynchronizedQueue<WorkItem>();
        private Thread[] _threads;
        private int _threadsCount;

        private SmartThreadPool(int threadsCount)
        {
            ThreadsCount = CalculateThreadsCount(threadsCount);
        }

        /// <summary>
        /// Zero or negative means one thread per processor; larger requests are capped at 64. For
        /// example, 0 on an 8-core machine gives 8 and 100 gives 64.
        /// </summary>
        private static int CalculateThreadsCount(int threadsCount)
        {
            if (threadsCount <= 0)
                threadsCount = Environment.ProcessorCount;
            else if (threadsCount > 64)
                threadsCount = 64;

            return threadsCount;
        }

        public int ThreadsCount
        {
            get => _threadsCount;
            private set => _threadsCount = value;
        }

        #region Queue user work item

        public void QueueUserWorkItem<T>(Action<T> action, T item)
        {
            QueueUserWorkItem(new WaitCallback(state => action(item)), item);
        }

        public void QueueUserWorkItem(Action action)
        {
            QueueUserWorkItem(state => action(), null);
        }

        private void QueueUserWorkItem(WaitCallback workItem, object state)
        {
            ValidateThreads();
            _queue.Enqueue(new WorkItem(workItem, state));
        }

        private void ValidateThreads()
        {
            // Threads start lazily on the first queued item; the check is repeated inside the lock
            // so two racing callers cannot both create the thread array.
            if (_threads != null)
                return;
            lock (_queue)
            {
                if (_threads == null)
                {
                    _threads = new Thread[ThreadsCount];
                    for (var i = 0; i < _threads.Length; i++)
                    {
                        // Background threads let the process exit even though the loops below
                        // never end.
                        _threads[i] = new Thread(ProcessingLoop)
                        {
                            IsBackground = true
                        };
                        _threads[i].Start();
                    }
                }
            }
        }

        /// <summary>
        /// Each thread takes items forever; an exception thrown by an item is caught here, so
        /// the thread keeps running.
        /// </summary>
        private void ProcessingLoop()
        {
            while (true)
            {
                var item = _queue.Dequeue();
                try { item.Invoke(); } catch (Exception) { }
            }
            // ReSharper disable once FunctionNeverReturns
        }
        #endregion

        public static SmartThreadPool CreateThreadPool()
        {
            return CreateThreadPool(Environment.ProcessorCount);
        }

        public static SmartThreadPool CreateThreadPool(int threadsCount)
        {
            // The lookup compares against the stored, already adjusted count, so a request for 0
            // or 100 does not match a pool created with the same argument and makes a new one. The
            // list is not locked, so concurrent creation can add duplicates.
            var existingPool = Pools.FirstOrDefault(pl => pl.ThreadsCount == threadsCount);

            if (existingPool != null)
                return existingPool;

            var pool = new SmartThreadPool(threadsCount);
            Pools.Add(pool);
            return pool;
        }
    }
}
