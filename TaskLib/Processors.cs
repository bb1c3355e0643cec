// Part of TaskLib, missing from the tree and written from its caller (175 MainService): the worker
// pools that run the server's tasks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TaskLib;
using UAVR.Common;
using UAVR.Tasks.Common.DeferedProcessing;

namespace UAVR.Tasks.Common
{
    /// <summary>
    /// Runs queued tasks on a fixed number of worker threads, in the order they were queued. A
    /// task's exception is logged and does not stop the worker.
    /// </summary>
    public class InstantTaskProcessor : ITaskProcessor
    {
        protected readonly ILogger Logger;
        readonly int workersCount;
        readonly Queue<ITask> queue = new Queue<ITask>();
        readonly List<Thread> workers = new List<Thread>();
        volatile bool stopping;

        public InstantTaskProcessor(ILogger logger, int workersCount)
        {
            Logger = logger;
            this.workersCount = Math.Max(1, workersCount);
        }

        public void Start()
        {
            stopping = false;
            for (int i = 0; i < workersCount; i++)
            {
                var worker = new Thread(Work) { IsBackground = true, Name = GetType().Name + " #" + i };
                workers.Add(worker);
                worker.Start();
            }
        }

        public virtual void EnqueueTask(ITask task)
        {
            lock (queue)
            {
                queue.Enqueue(task);
                Monitor.Pulse(queue);
            }
        }

        /// <summary>
        /// Stops taking tasks; with wait, gives the running ones correctStopTimeout to finish, then
        /// interrupts the workers still busy and waits interruptTimeout more.
        /// </summary>
        public virtual void Stop(bool wait, TimeSpan correctStopTimeout, TimeSpan interruptTimeout)
        {
            lock (queue)
            {
                stopping = true;
                queue.Clear();
                Monitor.PulseAll(queue);
            }

            if (!wait)
                return;

            foreach (var worker in workers)
                if (!worker.Join(correctStopTimeout))
                {
                    worker.Interrupt();
                    worker.Join(interruptTimeout);
                }
            workers.Clear();
        }

        protected bool Stopping => stopping;

        void Work()
        {
            try
            {
                while (true)
                {
                    ITask task;
                    lock (queue)
                    {
                        while (queue.Count == 0 && !stopping)
                            Monitor.Wait(queue);
                        if (stopping)
                            return;
                        task = queue.Dequeue();
                    }

                    Run(task);
                }
            }
            catch (ThreadInterruptedException)
            {
            }
        }

        /// <summary>Runs the task; an exception counts as FAILED.</summary>
        protected virtual TaskExecutionStatusEnum Run(ITask task)
        {
            try
            {
                var result = task.Execute();
                Logger.Debug("Task {0} finished: {1}", task, result);
                return result;
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Task {0} failed", task), e);
                return TaskExecutionStatusEnum.FAILED;
            }
        }
    }

    /// <summary>
    /// Runs one-shot tasks like InstantTaskProcessor (one that ends DELAYED is queued again after the
    /// re-defer period) and keeps deferred tasks: every ready-check interval each ready deferred task
    /// is queued to run; after its run it waits for its next readiness. A deferred task that ends
    /// DELAYED and is still ready waits the re-defer period.
    /// </summary>
    public class CompositeProcessor : InstantTaskProcessor, IDeferredTaskProcessor
    {
        readonly TimeSpan readyCheckInterval;
        readonly TimeSpan reDeferPeriod;
        readonly Dictionary<IDeferredTask, DateTime> deferred = new Dictionary<IDeferredTask, DateTime>();
        readonly HashSet<IDeferredTask> running = new HashSet<IDeferredTask>();
        readonly HashSet<Timer> delayed = new HashSet<Timer>();
        Timer timer;

        public CompositeProcessor(ILogger logger, int workersCount, TimeSpan readyCheckInterval, TimeSpan reDeferPeriod)
            : base(logger, workersCount)
        {
            this.readyCheckInterval = readyCheckInterval;
            this.reDeferPeriod = reDeferPeriod;
        }

        public new void Start()
        {
            base.Start();
            timer = new Timer(_ => CheckDeferred(), null, TimeSpan.Zero, readyCheckInterval);
        }

        public override void EnqueueTask(ITask task)
        {
            if (task is IDeferredTask deferredTask)
                EnqueueDeferredTask(deferredTask);
            else
                base.EnqueueTask(task);
        }

        public void EnqueueDeferredTask(IDeferredTask task)
        {
            lock (deferred)
                deferred[task] = DateTime.MinValue;
            CheckDeferred();
        }

        public void RemoveDeferredTask(IDeferredTask task)
        {
            lock (deferred)
                deferred.Remove(task);
        }

        public override void Stop(bool wait, TimeSpan correctStopTimeout, TimeSpan interruptTimeout)
        {
            timer?.Dispose();
            lock (delayed)
            {
                foreach (var again in delayed)
                    again.Dispose();
                delayed.Clear();
            }
            base.Stop(wait, correctStopTimeout, interruptTimeout);
        }

        void CheckDeferred()
        {
            if (Stopping)
                return;

            List<IDeferredTask> ready;
            lock (deferred)
            {
                var now = DateTime.Now;
                ready = deferred.Where(x => x.Value <= now && !running.Contains(x.Key) && x.Key.IsReady).Select(x => x.Key).ToList();
                foreach (var task in ready)
                    running.Add(task);
            }

            foreach (var task in ready)
                base.EnqueueTask(task);
        }

        protected override TaskExecutionStatusEnum Run(ITask task)
        {
            if (!(task is IDeferredTask deferredTask))
            {
                var status = base.Run(task);
                if (status == TaskExecutionStatusEnum.DELAYED && !Stopping)
                    lock (delayed)
                    {
                        Timer again = null;
                        again = new Timer(_ =>
                        {
                            lock (delayed)
                                delayed.Remove(again);
                            again.Dispose();
                            if (!Stopping)
                                base.EnqueueTask(task);
                        });
                        delayed.Add(again);
                        again.Change(reDeferPeriod, Timeout.InfiniteTimeSpan);
                    }
                return status;
            }

            TaskExecutionStatusEnum result = TaskExecutionStatusEnum.FAILED;
            try
            {
                result = task.Execute();
                Logger.Debug("Deferred task {0} finished: {1}", task, result);
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Deferred task {0} failed", task), e);
            }
            finally
            {
                lock (deferred)
                {
                    running.Remove(deferredTask);
                    if (deferred.ContainsKey(deferredTask))
                        deferred[deferredTask] = result == TaskExecutionStatusEnum.DELAYED && deferredTask.IsReady
                            ? DateTime.Now + reDeferPeriod
                            : DateTime.MinValue;
                }
            }
            return result;
        }
    }

    /// <summary>A deferred task that runs a task once every interval, the first time at once.</summary>
    public class GenericDeferredTask : IDeferredTask
    {
        readonly ILogger logger;
        readonly ITask task;
        readonly TimeSpan interval;
        DateTime nextRun = DateTime.Now;

        public GenericDeferredTask(ILogger logger, ITask task, TimeSpan interval)
        {
            this.logger = logger;
            this.task = task;
            this.interval = interval;
        }

        public bool IsReady => DateTime.Now >= nextRun;

        public TaskExecutionStatusEnum Execute()
        {
            nextRun = DateTime.Now + interval;
            logger.Debug("Running {0}; next run at {1}", task, nextRun);
            return task.Execute();
        }

        public override string ToString() => task.ToString();
    }
}
