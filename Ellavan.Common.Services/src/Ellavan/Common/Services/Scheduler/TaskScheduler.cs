/*
 * Polls the queued tasks once a second on a timer and starts each task whose triggers report it
 * due, running it on a pool thread. Each tick holds the queue lock for the whole pass, so ticks
 * never overlap and QueueTask waits while one runs. A static set of started tasks, shared by every
 * scheduler instance, keeps a task from starting again until its earlier run has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.Common.Services.Scheduler
{
    public class TaskScheduler : ITaskScheduler, IDisposable
    {
        public const int DueTime = 0;
        public const int Period = 1000;

        private readonly List<IScheduledTask> queuedTasks = new List<IScheduledTask>();
        private readonly object queue = new object();
        private static readonly HashSet<IScheduledTask> startedTasks = new HashSet<IScheduledTask>();
        private Timer timer;

        public TaskScheduler()
        {
            // A due time of 0 makes the first tick fire immediately, then every 1000 ms.
            timer = new Timer(TimerCallback, null, DueTime, Period);
        }

        public void QueueTask(IScheduledTask task)
        {
            lock (queue)
            {
                // Duplicates are found by the task's Equals, so queueing the same task twice has
                // no effect; nothing removes a queued task.
                if (!queuedTasks.Contains(task))
                {
                    queuedTasks.Add(task);
                }
            }
        }

        protected void TimerCallback(object state)
        {
            lock (queue)
            {
                foreach (var task in queuedTasks)
                {
                    TryRunTask(task);
                }
            }
        }

        protected static void TryRunTask(IScheduledTask task)
        {
            // Prevents overlapping runs while a task runs or stops; runs already handed to the pool
            // are tracked here until they complete, so a late status change cannot allow a second start.
            lock (startedTasks)
            {
                if (startedTasks.Contains(task))
                {
                    return;
                }
            }

            if (task.TaskStatus == TaskStatus.Running ||
                task.TaskStatus == TaskStatus.Stopping)
            {
                return;
            }

            // Any stops at the first trigger that reports the task due; a task with no triggers is
            // never run.
            if (task.Triggers.Any(trigger => trigger.RunRequired(task)))
            {
                RunTaskAsync(task);
            }
        }

        protected static void RunTaskAsync(IScheduledTask task)
        {
            var action = new Action(task.Run);
            lock (startedTasks)
            {
                startedTasks.Add(task);
            }
            // EndInvoke in the callback completes the async call; exceptions from Run are rethrown
            // there, on the pool thread, and traced.
            action.BeginInvoke(ar =>
            {
                try
                {
                    action.EndInvoke(ar);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
                finally
                {
                    lock (startedTasks)
                    {
                        startedTasks.Remove(task);
                    }
                }
            }, null);
        }

        public void Dispose()
        {
            if (timer != null)
            {
                timer.Dispose();
                // Stops further ticks; runs already started go on, and the queued list is kept.
                timer = null;
            }
        }
    }
}
