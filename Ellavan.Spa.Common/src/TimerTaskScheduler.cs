// Written from its callers (122, 141, 172: TimerTaskScheduler.GetImmediateStartScheduler() gives
// an ITimerTaskScheduler): the product's timer scheduler, missing from the tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Each executed task waits StartTime (as set when Execute is called) on a timer, then runs on a
    /// pool thread. Tasks still waiting can be taken back with ExtractScheduledTasks.
    /// </summary>
    public sealed class TimerTaskScheduler : ITimerTaskScheduler
    {
        private readonly object sync = new object();
        private readonly Dictionary<Task, Timer> waiting = new Dictionary<Task, Timer>();
        private bool disposed;

        public static ITimerTaskScheduler GetImmediateStartScheduler()
        {
            return new TimerTaskScheduler { StartTime = TimeSpan.Zero };
        }

        public TimeSpan StartTime { get; set; }

        public bool IsEmpty
        {
            get { lock (sync) return waiting.Count == 0; }
        }

        public void Execute(Task task, bool waitForCompletion)
        {
            if (task == null) throw new ArgumentNullException(nameof(task));
            task.Schedule();
            lock (sync)
            {
                if (disposed) throw new ObjectDisposedException(nameof(TimerTaskScheduler));
                var timer = new Timer(Run, task, Timeout.Infinite, Timeout.Infinite);
                waiting.Add(task, timer);
                timer.Change(StartTime < TimeSpan.Zero ? TimeSpan.Zero : StartTime, Timeout.InfiniteTimeSpan);
            }
            if (waitForCompletion)
                task.CompletedHandle.WaitOne();
        }

        public ICollection<ResourceWrapper<Task>> ExtractScheduledTasks()
        {
            List<Task> tasks;
            lock (sync)
            {
                tasks = waiting.Keys.ToList();
                foreach (var timer in waiting.Values)
                    timer.Dispose();
                waiting.Clear();
            }
            return tasks.Select(task => new ResourceWrapper<Task>(task, true, t => t.TryCancel())).ToList();
        }

        public void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                foreach (var pair in waiting)
                {
                    pair.Value.Dispose();
                    pair.Key.TryCancel();
                }
                waiting.Clear();
            }
        }

        private void Run(object state)
        {
            var task = (Task)state;
            lock (sync)
            {
                if (!waiting.TryGetValue(task, out Timer timer))
                    return;
                waiting.Remove(task);
                timer.Dispose();
            }
            task.RunSynchronously();
        }
    }
}
