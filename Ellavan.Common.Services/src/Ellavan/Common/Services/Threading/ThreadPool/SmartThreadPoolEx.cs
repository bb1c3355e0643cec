/*
 * Runs queued actions on a fixed set of background threads that all take work from one shared
 * queue. The first call that queues work starts the threads under a double-checked lock on the
 * queue, so only one set is created, and only then enqueues the task. Each worker loops until the
 * stopped flag is set: it dequeues a task, counts itself busy, runs the task with any exception
 * swallowed, then uncounts itself. The shared busy count drives ReadyEvent, which is reset while
 * every thread is busy and set again after each task. Stop sets the flag, queues one empty task
 * per thread so each loop gets an item and rechecks the flag, then joins the threads.
 */
using System;
using System.Threading;

namespace Ellavan.Common.Services.Threading.ThreadPool
{
    /// <summary>
    /// Class for threadpooling.
    /// </summary>
    public class SmartThreadPoolEx : IThreadPoolEx
    {
        public int ThreadsCount => threadsCount;


        private volatile bool stopped;

        private volatile int busyAmount;

        private Thread[] _threads;

        /// <summary>
        /// Set once in the constructor; the worker array is created with exactly this length and
        /// Busy compares against it.
        /// </summary>
        private int threadsCount;

        private readonly SynchronizedQueue<ThreadPoolTask> _queue = new SynchronizedQueue<ThreadPoolTask>();

        private ManualResetEvent _ready = new ManualResetEvent(true);



        private SmartThreadPoolEx(int _threadsCount)
        {
            SetThreadsCount(FixThreadCount(_threadsCount));
        }

        /// <summary>
        /// Clamps the requested size: zero or negative falls back to Environment.ProcessorCount (8
        /// on an eight-core machine), above 64 becomes 64, and anything from 1 to 64 is kept as
        /// given.
        /// </summary>
        private static int FixThreadCount(int _threadsCount)
        {
            if (_threadsCount <= 0)
            {
                _threadsCount = Environment.ProcessorCount;
            }
            else if (_threadsCount > 64)
            {
                _threadsCount = 64;
            }

            return _threadsCount;
        }

        private void SetThreadsCount(int _threadsCount)
        {
            threadsCount = _threadsCount;
        }

        /// <summary>
        /// Function used to queue the specified action for processing.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="arg"></param>
        public void QueueUserWorkItem<T>(Action<T> action, T arg)
        {
            // Queuing after Stop throws here.
            if (stopped) throw new Exception();
            // The argument travels as object and the wrapper casts it back to T, so a value-type
            // argument is boxed on the way.
            CheckThreadsInBackground(o => action((T) o), arg);
        }

        /// <summary>
        /// Function used to queue the specified action for processing.
        /// </summary>
        /// <param name="action"></param>
        public void QueueUserWorkItem(Action action)
        {
            CheckThreadsInBackground(obj => action(), null);
        }


        /// <summary>
        /// Function to process operations in the queue.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="arg"></param>
        private void CheckThreadsInBackground(WaitCallback action, object arg)
        {
            CheckThreadArray();
            _queue.Enqueue(new ThreadPoolTask(action, arg));
        }

        private void CheckThreadArray()
        {
            if (_threads == null)
            {
                lock (_queue)
                {
                    if (_threads == null)
                    {
                        _threads = new Thread[ThreadsCount];
                        for (int index = 0; index < _threads.Length; index++)
                        {
                            _threads[index] = new Thread(CallbackMethod);
                            // Background threads do not keep the process alive once its foreground
                            // threads end.
                            _threads[index].IsBackground = true;
                            _threads[index].Start();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Callback method.
        /// </summary>
        private void CallbackMethod()
        {
            while (!stopped)
            {
                var op = _queue.Dequeue();
                Interlocked.Increment(ref busyAmount);
                // With 4 threads, the fourth concurrent task raises busyAmount to 4, Busy becomes
                // true and ReadyEvent is reset until some task finishes.
                if (Busy)
                {
                    string message = "Setting to not _ready. Busy: ";
                    System.Diagnostics.Trace.TraceInformation(message);
                    _ready.Reset();
                }
                // An exception from a task is caught so the worker keeps running and the count
                // stays right.
                try { op.Execute(); } catch (Exception) { }
                Interlocked.Decrement(ref busyAmount);
                // Set after every finished task, even if other threads are still busy, because
                // this thread is now free.
                _ready.Set();

                System.Diagnostics.Trace.TraceInformation("Set to _ready. Not Busy");
            }
        }


        public bool Busy => ThreadsCount <= busyAmount;


        public void Stop()
        {
            stopped = true;
            if (_threads != null)
            {
                lock (_queue)
                {
                    for (int index = 0; index < _threads.Length; index++)
                    {
                        _queue.Enqueue(new ThreadPoolTask(s => { }, null));
                    }

                    for (int index = 0; index < _threads.Length; index++)
                    {
                        _threads[index]?.Join();
                    }

                    _threads = null;
                }
            }
        }

        public static SmartThreadPoolEx CreateThreadPool(int ThreadCount)
        {
            return new SmartThreadPoolEx(ThreadCount);
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Starts signaled, so a waiter returns at once before any work has been queued.
        /// </summary>
        public WaitHandle ReadyEvent => _ready;
    }
}
