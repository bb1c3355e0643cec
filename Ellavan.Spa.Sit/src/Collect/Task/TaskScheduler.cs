/*
 * Runs Action delegates on a bounded set of background threads. ScheduleTask starts a new thread
 * while fewer than maxThreadCount are counted, and otherwise queues the task. StartTaskProcessing
 * runs one task and then keeps taking queued tasks until the queue is empty, disposal has begun or
 * cancellation is requested. The queue and shouldFinish are guarded by locker, while the thread
 * counter is read and changed through Interlocked. FinishExternalScheduling marks that no more
 * tasks will arrive, and Dispose polls until the counter reaches zero before closing the finish
 * event.
 */
namespace Ellavan.Spa.Sit.Collect.Task
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using global::Common.Logging;
    using Ellavan.Spa.Common;

    using CancellationToken = System.Threading.CancellationToken;

    internal partial class TaskScheduler : ITaskScheduler, IDisposable
    {
        private readonly int maxThreadCount;
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly object locker;
        private readonly ManualResetEvent finishEvent;
        private CancellationToken cancellationToken;
        /// <summary>
        /// Count of threads started by StartNewProcessingThread and not yet counted down. It is
        /// incremented under locker and read atomically everywhere.
        /// </summary>
        private int currentThreadCount;
        /// <summary>
        /// Set by Wait and checked before each extra task is taken. Once it is set, running threads
        /// finish their current task and leave any remaining queued tasks unrun.
        /// </summary>
        private bool isDisposing;

        /// <summary>
        /// Until FinishExternalScheduling sets this, finishEvent is never signalled, even when the
        /// scheduler is idle.
        /// </summary>
        private bool shouldFinish;

        public TaskScheduler(int maxThreadCount, CancellationToken cancellationToken)
            : this()
        {
            this.maxThreadCount = maxThreadCount;
            this.cancellationToken = cancellationToken;
        }

        private TaskScheduler()
        {
            this.isDisposing = false;
            this.locker = new object();
            this.finishEvent = new ManualResetEvent(false);
            this.shouldFinish = false;
        }

        private static ILog logger = LogManager.GetCurrentClassLogger();
        public WaitHandle FinishHandle
        {
            get
            {
                return finishEvent;
            }
        }

        public int ThreadCount
        {
            get
            {
                // A CompareExchange whose compare and exchange values are equal never changes the
                // field, so this is an atomic read of the counter.
                return Interlocked.CompareExchange(ref currentThreadCount, maxThreadCount, maxThreadCount);
            }
        }

        public void ScheduleTask(Action task)
        {
            this.ScheduleTaskImpl(task);
        }

        public void FinishExternalScheduling()
        {
            lock (locker)
            {
                this.shouldFinish = true;
                this.PotentiallySetFinishEvent(); // Call to set the event in case we are done
            }
        }

        public void Dispose()
        {
            // The counter must drain to zero before the event handle is closed.
            this.Wait();
            this.finishEvent.Close();
        }

        private void Wait()
        {
            this.isDisposing = true;
            // Polls every 100 ms. There is no timeout, so this blocks for as long as any counted
            // thread remains.
            while (Interlocked.CompareExchange(ref currentThreadCount, 0, 0) > 0)
            {
                Thread.Sleep(100);
            }
        }

        private void ScheduleTaskImpl(Action task)
        {
            lock (this.locker)
            {
                this.ScheduleTaskInternal(task);
            }
        }

        private bool PopTask(out Action task)
        {
            lock (this.locker)
            {
                return this.PopTaskInternal(out task);
            }
        }

        private void ScheduleTaskInternal(Action task)
        {
            // The check and the increment in StartNewProcessingThread both happen under locker, so
            // two callers cannot take the last slot. For example, with maxThreadCount 4 and 4
            // counted threads the task is queued, but with 3 a fourth thread starts.
            if (Interlocked.CompareExchange(ref currentThreadCount, maxThreadCount, maxThreadCount) >= maxThreadCount)
            {
                this.queue.Enqueue(task);
                return;
            }

            this.StartNewProcessingThread(task);
        }

        private void StartNewProcessingThread(Action task)
        {
            // Incremented before the thread exists so that the next scheduling call already sees
            // the slot taken. If creating or starting the thread throws, the catch restores the
            // count and does not rethrow.
            Interlocked.Increment(ref currentThreadCount);
            try
            {
                var newThread = new Thread(() => this.ProcessTasks(task))
                {
                    IsBackground = true,
                    Name = Interlocked.CompareExchange(ref currentThreadCount, maxThreadCount, maxThreadCount).ToString()
                };

                newThread.Start();
            }
            catch
            {
                Interlocked.Decrement(ref currentThreadCount);
            }
        }

        /// <summary>
        /// Each extra task is taken with its own short lock, so scheduling can continue while tasks
        /// run outside the lock.
        /// </summary>
        private void StartTaskProcessing(Action task)
        {
            task();
            while (!this.isDisposing && !this.cancellationToken.IsCancellationRequested && this.PopTask(out task))
            {
                task();
            }
        }

        private bool PopTaskInternal(out Action task)
        {
            // An empty queue yields false and a null task, which ends the loop in
            // StartTaskProcessing.
            if (this.queue.Count <= 0)
            {
                task = null;
                return false;
            }

            task = this.queue.Dequeue();
            return true;
        }

        /// <summary>
        /// Sets the manual-reset event only when finishing was requested, the queue is empty and
        /// the counter is zero. Once set, the event stays set. The lock is re-entrant, so calling
        /// this from inside FinishExternalScheduling's lock is allowed.
        /// </summary>
        private void PotentiallySetFinishEvent()
        {
            lock (this.locker)
            {
                if (!this.shouldFinish)
                {
                    return;
                }

                if (this.queue.Count <= 0 && Interlocked.CompareExchange(ref this.currentThreadCount, 0, 0) == 0)
                {
                    this.finishEvent.Set();
                }
            }
        }
    }
}
