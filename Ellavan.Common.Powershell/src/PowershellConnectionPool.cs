/*
 * Runs actions on a fixed set of background threads, each owning one PowerShell connection that it
 * creates and opens itself. Callers enqueue Action<IPowershellConnection> items into one shared
 * blocking queue, and whichever worker dequeues an item runs it with its own connection. Threads
 * start lazily on the first QueueUserWorkItem, and each enqueue first waits until some worker has
 * signalled that it is ready. Dispose raises the stop flag, completes the queue and joins every
 * started thread; after that, queueing throws ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Ellavan.Common.Powershell
{
   
    public class PowershellConnectionPool : IPowershellConnectionPool, IDisposable
    {
        /// <summary>
        /// Shared by all workers, and also the lock object for starting the threads lazily.
        /// </summary>
        private readonly BlockingQueue<Action<IPowershellConnection>> _queue;

        private Thread[] _threadPool;
        private ManualResetEvent[] _manualResetEvents;
        private Func<IPowershellConnection> _powershellConnectionFunc;

        /// <summary>
        /// Volatile so that each worker's loop check sees the flag set by Dispose on another
        /// thread.
        /// </summary>
        private volatile bool _isBeingDisposed;

        private readonly int _connectionsCount;

        public int ConnectionsCount
        {
            get { return _connectionsCount; }
        }

        private PowershellConnectionPool(Func<IPowershellConnection> creator, int connectionsCount)
        {
            this._powershellConnectionFunc = creator;
            this._connectionsCount = connectionsCount;
            this._queue = new BlockingQueue<Action<IPowershellConnection>>(ConnectionsCount);
        }
        public void QueueUserWorkItem(Action<IPowershellConnection> action)
        {
            CheckDisposed();

            QueueUserWorkItemCore(action);
        }
        private void EnsureAllThreadsAreActive()
        {
            // Waits for any one worker event, not all of them, polling in 10 ms steps; it throws
            // only when every thread has died, since then no event can ever be set.
            while (WaitHandle.WaitAny(_manualResetEvents, 10) == WaitHandle.WaitTimeout)
            {
                if (_threadPool.Count(t => t.IsAlive) == 0)
                    throw new PowershellConnectionNotAvailableException(
                        "Unable to create any connection');");
                Thread.Sleep(10);
            }
        }

        private void QueueUserWorkItemCore(Action<IPowershellConnection> action)
        {
            EnsureThreadPoolIsInitialized();

            EnsureAllThreadsAreActive();

            _queue.Enqueue(action);
        }

        private void EnsureThreadPoolIsInitialized()
        {
            if (_threadPool != null) return;

            // Double-checked start: the outer check skips the lock once the threads exist, and the
            // inner one stops two racing callers from starting two sets of threads.
            lock (_queue)
            {
                if (_threadPool != null) return;

                var threadPool = new Thread[ConnectionsCount];
                _manualResetEvents = new ManualResetEvent[ConnectionsCount];

                for (int i = 0; i < threadPool.Length; i++)
                {
                    // Copy of the loop index for the closure; capturing i itself would let a
                    // thread read it after the loop has ended, for example index 4 of a 4-element
                    // array, and fail.
                    var i1 = i;
                    _manualResetEvents[i] = new ManualResetEvent(false);
                    threadPool[i] = new Thread(() => WokerThread(_manualResetEvents[i1]))
                    {
                        IsBackground = true,
                    };
                    threadPool[i].Start();
                }

                // Published only after all threads are built and started, so the unlocked check
                // above never sees a partly filled array.
                Volatile.Write(ref _threadPool, threadPool);
            }
        }

        private void WokerThread(ManualResetEvent @event)
        {
            IPowershellConnection connection = null;
            try
            {
                connection = _powershellConnectionFunc();
                try
                {
                    connection.Open();
                }
                catch (Exception e)
                {
                    // A failed open is only logged; the worker still signals that it is ready and
                    // runs queued work with that connection.
                    Trace.TraceWarning("Unable to open connection {0}", new object[] { e });
                }
                @event.Set();

                while (!_isBeingDisposed)
                {
                    var work = _queue.Dequeue();
                    try
                    {
                        work?.Invoke(connection);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("WokerThread work item failed {0}", new object[] { e });
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Fatal WokerThread error occured {0}", new object[] { e});
            }
            finally
            {
                // Reset so that this worker no longer counts as ready once it has stopped.
                @event.Reset();
                try
                {
                    connection?.Dispose();
                }
                catch (Exception e)
                {
                    Trace.TraceError("WokerThread failed to dispose connection {0}", new object[] { e});
                }
            }
        }

        public static PowershellConnectionPool Create(Func<IPowershellConnection> creator, int connectionsCount)
        {
            return new PowershellConnectionPool(creator, connectionsCount);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (!Disposed)
            {
                _isBeingDisposed = true;
                _queue.CompleteAdding();

                if (_threadPool != null)
                    foreach (var t in _threadPool)
                    {
                        t.Join();
                    }
            }
            // Set even on repeated calls, while the block above runs only the first time.
            Disposed = true;
        }

        private void CheckDisposed()
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        public bool Disposed { get; private set; }
    }
}
