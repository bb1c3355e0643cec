/*
 * Tracks scheduled tasks in a reference-counted collection built on the given threading model,
 * while a timer scheduler does the actual timing. ScheduleTask hands both to TaskUtils to register
 * and schedule the task. RemoveScheduledTasks pulls the pending tasks out of the scheduler and
 * drops the same tasks from the collection. The wait methods also go through TaskUtils over that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Common.Logging;
using Ellavan.Spa.Common.Collections;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Tasks
{
    public sealed class ScheduledTaskManager : IScheduledTaskManager
    {
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        private readonly ITimerTaskScheduler _scheduler;
        private readonly ReferenceCountWrapperCollection<Task> _scheduledTasks;

        public ScheduledTaskManager(ITimerTaskScheduler scheduler, IThreadingModel threadingModel)
        {
            _scheduler = scheduler;
            _scheduledTasks = new ReferenceCountWrapperCollection<Task>(threadingModel);
        }

        public TimeSpan StartTime
        {
            get { return _scheduler.StartTime; }
            set { _scheduler.StartTime = value; }
        }

        public ReferenceCountWrapper<Task> ScheduleTask(Task task)
        {
            return TaskUtils.ScheduleTask(task, _scheduledTasks, _scheduler);
        }

        public ICollection<ReferenceCountWrapper<Task>> GetTasks()
        {
            // ToList returns a fresh list, so callers can enumerate it while the collection
            // changes.
            return _scheduledTasks.GetItems().ToList();
        }

        public void RemoveScheduledTasks()
        {
            // The using block disposes the wrapper around the extracted tasks once their matching
            // entries are removed.
            using (var scheduledTasks = WrappersHelper.Create(_scheduler.ExtractScheduledTasks()))
            {
                // The underlying tasks go into a hash set so each collection entry is matched with
                // a constant-time lookup.
                var tasksToRemove = scheduledTasks.Get().Select(rw => rw.Get()).ToHashSet();
                _scheduledTasks.RemoveWhere(tasksToRemove.Contains);
            }
        }

        public void RemoveCompletedTasks()
        {
            _scheduledTasks.RemoveWhere(t => t.IsCompleted);
        }

        public bool WaitAllTasks(TimeSpan timeout, CancellationToken token)
        {
            return TaskUtils.WaitAllTasks(_scheduledTasks, timeout, token, Logger);
        }

        public bool WaitAllRunningTasks(TimeSpan timeout, CancellationToken token)
        {
            return TaskUtils.WaitAllRunningTasks(_scheduledTasks, timeout, token, Logger);
        }

        public bool IsEmpty
        {
            get { return _scheduler.IsEmpty; }
        }

        public bool WaitAllTasks(TimeSpan timeout)
        {
            // This overload passes the manager itself as the only item to TaskUtils and takes no
            // cancellation token.
            return TaskUtils.WaitAllTasks(timeout, Logger, new IScheduledTaskManager[] { this });
        }

        public void Dispose()
        {
            _scheduledTasks.Clear();
        }
    }
}
