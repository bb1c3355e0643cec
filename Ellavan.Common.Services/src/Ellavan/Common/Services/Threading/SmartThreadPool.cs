/*
 * Runs queued actions on a fixed set of background worker threads that share one blocking queue.
 * Pools are shared: CreateThreadPool looks up a static list by clamped thread count and apartment
 * state, and returns a matching pool before it makes a new one. No worker exists until the first
 * item is queued. From then on each worker loops forever taking tasks from the queue, so a pool
 * never shrinks or stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.Common.Services.Threading {
    public class SmartThreadPool : IThreadPool {
        /// <summary>
        /// Guarded by its own lock in CreateThreadPool. Pools are only ever added, so each one
        /// lives for the rest of the process.
        /// </summary>
        private static readonly List<SmartThreadPool> _instances = new List<SmartThreadPool>();

        private readonly SynchronizedQueue<ThreadPoolTask> _queue = new SynchronizedQueue<ThreadPoolTask>();
        private Thread[] _threads;

        private SmartThreadPool(int threadsCount, ApartmentState apartmentState = ApartmentState.MTA) {
            ThreadsCount = GetDefaultThreadsCount(threadsCount);
            ApartmentState = apartmentState;
        }

        /// <summary>
        /// Clamps the requested count: zero or negative becomes the processor count, and anything
        /// above 64 becomes 64. For example, 100 gives 64, so CreateThreadPool(100) and
        /// CreateThreadPool(64) return the same pool.
        /// </summary>
        private static int GetDefaultThreadsCount(int value) {
            if (value <= 0) {
                value = Environment.ProcessorCount;
            } else if (value > 64) {
                value = 64;
            }

            return value;
        }

        public int ThreadsCount { get; }
        public ApartmentState ApartmentState { get; }

        public void QueueUserWorkItem<T>(Action<T> action, T arg) {
            // The callback ignores its state parameter and calls action with the captured arg.
            EnqueueWaitCallback((_ => action(arg)), arg);
        }

        public void QueueUserWorkItem(Action action) {
            EnqueueWaitCallback(_ => action(), null);
        }

        private void EnqueueWaitCallback(WaitCallback callback, object arg) {
            StartThreads();
            _queue.Enqueue(new ThreadPoolTask(callback, arg));
        }

        private void StartThreads() {
            // The unlocked check lets later enqueues skip the lock. The second check inside the
            // lock stops two racing first callers from creating two sets of threads.
            if (_threads == null) {
                // synchronize the start to create all threads only once
                var queue = _queue;
                var lockTaken = false;
                try {
                    Monitor.Enter(queue, ref lockTaken);
                    if (_threads == null) {
                        _threads = new Thread[ThreadsCount];
                        for (var i = 0; i < _threads.Length; ++i) {
                            _threads[i] = new Thread(ThreadRun) {
                                IsBackground = true
                            };
                            // Apartment state has to be set before Start; setting it afterwards
                            // throws.
                            _threads[i].SetApartmentState(ApartmentState);
                            _threads[i].Start();
                        }
                    }
                } finally {
                    if (lockTaken) Monitor.Exit(queue);
                }
            }
        }

        /// <summary>
        /// Workers block in Dequeue and run forever. An exception from a task is caught here,
        /// so the thread keeps running.
        /// </summary>
        private void ThreadRun() {
            while (true) {
                var task = _queue.Dequeue();
                try { task.Execute(); } catch (Exception) { }
            }
        }

        public static SmartThreadPool CreateThreadPool() {
            return CreateThreadPool(Environment.ProcessorCount);
        }

        public static SmartThreadPool CreateThreadPool(int threadsCount,
            ApartmentState apartmentState = ApartmentState.MTA) {
            lock (_instances) {
                var pool = _instances.FirstOrDefault(
                    _ => _.ThreadsCount == GetDefaultThreadsCount(threadsCount) && _.ApartmentState == apartmentState);
                if (pool == null) {
                    pool = new SmartThreadPool(threadsCount, apartmentState);
                    _instances.Add(pool);
                }

                return pool;
            }
        }
    }
}
