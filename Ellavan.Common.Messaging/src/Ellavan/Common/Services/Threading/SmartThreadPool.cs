/*
 * Runs queued actions on a fixed set of background worker threads that all pull from one shared
 * blocking queue. Pools are shared: CreateThreadPool hands out one instance per pair of thread
 * count and apartment state, kept in a static list. Workers are started by Install on the first
 * queued item, so a pool that never gets work creates no threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.Common.Services.Threading
{
	public class SmartThreadPool : IThreadPool
	{
        /// <summary>
        /// Shared by all workers; Install also locks on it while creating them.
        /// </summary>
        private readonly SynchronizedQueue<WorkItem> _queue = new SynchronizedQueue<WorkItem>();
        /// <summary>
        /// Null until the first item is queued, then filled once by Install.
        /// </summary>
        private Thread[] _workers;
        private int _threadsCount;
        private ApartmentState _apartmentState;

		/// <summary>
		/// Process-wide cache of created pools, guarded by locking the list itself in
		/// CreateThreadPool.
		/// </summary>
		private static readonly List<SmartThreadPool> _threadPools = new List<SmartThreadPool>();

        /// <summary>
        /// Private, so pools come only from CreateThreadPool; the count is clamped again here
        /// although the caller already clamped it.
        /// </summary>
        private SmartThreadPool(int threadsCount, ApartmentState apartmentState = ApartmentState.MTA)
		{
            SetThreadsCount(CorrectThreadsCount(threadsCount));
            SetApartmentState(apartmentState);
		}

        /// <summary>
        /// Zero or negative means one thread per processor, and the count is capped at 64; e.g. -1
        /// on an 8-core machine gives 8, 100 gives 64, 10 stays 10.
        /// </summary>
        private static int CorrectThreadsCount(int threadsCount)
        {
            if (threadsCount <= 0)
            {
                threadsCount = Environment.ProcessorCount;
            }
            else if (threadsCount > 64)
            {
                threadsCount = 64;
            }

            return threadsCount;
        }

        public int ThreadsCount
        {
            get
            {
                return _threadsCount;
            }
        }

        private void SetThreadsCount(int value)
        {
            _threadsCount = value;
        }

        public ApartmentState ApartmentState
        {
            get
            {
                return _apartmentState;
            }
        }

        private void SetApartmentState(ApartmentState value)
        {
            _apartmentState = value;
        }

        public void QueueUserWorkItem<T>(Action<T> action, T arg)
        {
            // The lambda calls action with the captured arg; the state passed alongside is never
            // read by it.
            QueueUserWorkItem(new WaitCallback(o =>
            {
                action(arg);
            }), arg);
        }

		public void QueueUserWorkItem(Action action)
		{
            QueueUserWorkItem(new WaitCallback(o =>
            {
                action();
            }), null);
		}

		private void QueueUserWorkItem(WaitCallback callback, object state)
        {
            // Called on every enqueue, but once workers exist it costs only a null check.
            Install();
            _queue.Enqueue(new WorkItem(callback, state));
        }

        private void Install()
        {
            // The outer test skips the lock once workers exist; the inner test keeps two racing
            // first callers from both creating workers.
            if (_workers == null)
            {
                lock (_queue)
                {
                    if (_workers == null)
                    {
                        // Sized once from ThreadsCount; workers are never added or stopped
                        // afterwards.
                        _workers = new Thread[ThreadsCount];
                        for (int i = 0; i < _workers.Length; i++)
                        {
                            // Each worker blocks in Dequeue forever. An exception thrown by a work
                            // item is caught here so the thread keeps serving the queue.
                            _workers[i] = new Thread(() =>
                            {
                                while (true)
                                {
                                    var item = _queue.Dequeue();
                                    try
                                    {
                                        item.Execute();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            })
                            {
                                // Background threads do not keep the process alive, so items still
                                // queued at exit may never run.
                                IsBackground = true
                            };
                            // Must be set before Start, since a started thread refuses a new
                            // apartment state.
                            _workers[i].SetApartmentState(ApartmentState);
                            _workers[i].Start();
                        }
                    }
                }
            }
        }

        private void Work()
        {
            while (true)
            {
                _queue.Dequeue().Execute();
            }
        }

		public static SmartThreadPool CreateThreadPool()
		{
			return CreateThreadPool(Environment.ProcessorCount, ApartmentState.MTA);
		}

		public static SmartThreadPool CreateThreadPool(int threadsCount, ApartmentState apartmentState = ApartmentState.MTA)
		{
			// Clamped before the lookup so that, e.g., 0 and the processor count reach the same
			// cached pool.
			threadsCount = CorrectThreadsCount(threadsCount);
			lock (_threadPools)
			{
				var threadPool = _threadPools.FirstOrDefault(x => x.ThreadsCount == threadsCount && x.ApartmentState == apartmentState);
				if (threadPool == null)
				{
					threadPool = new SmartThreadPool(threadsCount, apartmentState);
					_threadPools.Add(threadPool);
				}

				return threadPool;
			}
		}
	}
}
