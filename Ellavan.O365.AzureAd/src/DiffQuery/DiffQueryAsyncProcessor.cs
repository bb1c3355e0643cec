using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.Common.AzureApi.DiffQuery;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    /// <summary>
    /// This class emulates multitreading in the Diff query collector. 
    /// It is needed to reduce the gap time between Diff queries.
    /// <para>An instance of <see cref="DiffQueryAsyncProcessor"/> creates one separate thread for every <see cref="DiffQueryAsyncProcessor"/>.</para>
    /// <para>Typical using of <see cref="DiffQueryAsyncProcessor"/>:</para>
    /// <code>
    ///     DiffQueryAsyncProcessor processor = new DiffQueryAsyncProcessor(diffQueriesQueue, page => {...});
    ///     processor.Start();
    ///     while(...){
    ///         processor.EnqueueItem(item);
    ///     }
    ///     processor.Shutdown();
    /// </code>
    /// </summary>
    class DiffQueryAsyncProcessor
    {
        /// <summary>
        /// Consumer of a queue shared with the producer; items are handled one at a time on a
        /// single background thread.
        /// </summary>
        private readonly LockableQueue<DiffQueryPage> dataQueue;
        private readonly Action<DiffQueryPage> action;

        private Action processAction;
        private IAsyncResult processAsyncResult;
        private readonly object shutdownLocker = new object();
        /// <summary>
        /// Starts as true, so Start treats the processor as not yet running.
        /// </summary>
        private bool shutdown = true;

        /// <summary>
        /// ctor.
        /// </summary>
        /// <param name="diffQueriesQueue">The queue from where items are taking for processing.</param>
        /// <param name="processAction">An action which will be performed for every dequeued item.</param>
        public DiffQueryAsyncProcessor(LockableQueue<DiffQueryPage> diffQueriesQueue, Action<DiffQueryPage> processAction)
        {
            if (diffQueriesQueue == null)
                throw new ArgumentNullException("The queue for processing is null.");
            if (processAction == null)
                throw new ArgumentNullException("The action for processing the dequeued item is null.");

            this.dataQueue = diffQueriesQueue;
            this.action = processAction;
        }

        private void SetShutdown(bool value)
        {
            lock (shutdownLocker)
            {
                this.shutdown = value;
            }
        }

        private bool GetShutdown()
        {
            lock (shutdownLocker)
            {
                return shutdown;
            }
        }

        /// <summary>
        /// Start the processing thread.
        /// </summary>
        public void Start()
        {
            if (!GetShutdown())
            {
                Trace.TraceWarning("Async processing: The AsyncProcessor is already started, so it won't be started again.");
                return;
            }
            SetShutdown(false);

            processAction = Process;
            // BeginInvoke runs Process on a thread-pool thread; EndInvoke in Shutdown waits for it
            // and rethrows its exception.
            processAsyncResult = processAction.BeginInvoke(null, null);
        }

        /// <summary>
        /// Stop the processing thread (not immediate, it will process the items that had already been put into the queue).
        /// </summary>
        public void Shutdown()
        {
            if (GetShutdown())
            {
                Trace.TraceWarning("Async processing: The AsyncProcessor is already stopped, so it won't be stopped again.");
                return;
            }
            // The flag is set before waiting, so the loop drains the remaining items and then
            // ends.
            SetShutdown(true);

            if (processAction != null)
            {
                if (processAsyncResult != null)
                {
                    processAction.EndInvoke(processAsyncResult);
                }
            }
        }

        /// <summary>
        /// Quits only when shutdown is requested and the queue is empty, so queued items are never
        /// abandoned on a normal stop.
        /// </summary>
        private void Process()
        {
            try
            {
                while (true)
                {
                    if (GetShutdown() && dataQueue.IsEmpty())
                        return;

                    // Polls every 100 ms instead of blocking, so a shutdown request is noticed
                    // within one pause.
                    while (dataQueue.IsEmpty() && !GetShutdown())
                        Thread.Sleep(100);

                    if (GetShutdown() && dataQueue.IsEmpty())
                        return;

                    var queuedItem = dataQueue.Dequeue();
                    if (queuedItem == null)
                        Trace.TraceWarning("DiffQueryAsyncProcessor warning: The dequeued item is null.");
                    else
                        action(queuedItem);

                    if (GetShutdown() && dataQueue.IsEmpty())
                        return;
                }
            }
            catch (Exception exc)
            {
                Trace.TraceError("DiffQueryAsyncProcessor error: " + exc.ToString());
                // Rethrown, so the error reaches the caller through EndInvoke in Shutdown.
                throw;
            }
        }
    }
}
