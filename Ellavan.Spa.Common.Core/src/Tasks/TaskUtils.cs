/*
 * Helpers for tracking and waiting on reference-counted Task wrappers. ScheduleTask registers a
 * wrapper in a shared collection before handing the task to a scheduler. The collection-based
 * waits take a snapshot of referenced tasks and loop until each completes or one round times out.
 * They prune completed entries from the collection and release each reference obtained exactly
 * once. The list-based overloads make a single wait over the whole set with one timeout.
 */
namespace Ellavan.Spa.Common.Core.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Common.Logging;
    using System.Globalization;

    using Ellavan.Spa.Common.Collections;

    public static class TaskUtils
    {
        #region Public Methods
        public static ReferenceCountWrapper<Task> ScheduleTask(Task source, ReferenceCountWrapperCollection<Task> tasks, ITaskScheduler taskScheduler)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            
            if (tasks == null)
            {
                throw new ArgumentNullException(nameof(tasks));
            }

            if (taskScheduler == null)
            {
                throw new ArgumentNullException(nameof(taskScheduler));
            }

            // Because the resource wrapper is scoped by using, it is disposed if building the
            // counted wrapper or Add throws before Detach hands the task to the scheduler.
            using (var task = source.CreateResourceWrapper())
            {
                var result = new ReferenceCountWrapper<Task>(task.Get(), tasks.ThreadingModel);
                // Added before Execute, so the task is already in the collection when it can start
                // running.
                tasks.Add(result);
                taskScheduler.Execute(task.Detach(), false);
                return result;
            }
        }

        public static bool WaitAllTasks(ReferenceCountWrapperCollection<Task> tasks, TimeSpan timeout, CancellationToken token, ILog logger)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException(nameof(tasks));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            // Snapshot of tasks not yet completed. A reference obtained here is released inside
            // CoreWaitAllTasks when its task completes, or by the finally block if the task is
            // still pending.
            var refTasks = tasks.GetItems(task => !task.IsCompleted).ToHashSet();
            try
            {
                return CoreWaitAllTasks(tasks, refTasks, timeout, token, logger);
            }
            finally
            {
                refTasks.ForEach(task => task.Release());
            }
        }

        public static bool WaitAllRunningTasks(ReferenceCountWrapperCollection<Task> tasks, TimeSpan timeout, CancellationToken token, ILog logger)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException(nameof(tasks));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            // Only tasks whose status is Running are waited on; tasks that have not started are
            // left out.
            var refTasks = tasks.GetItems(task => task.Status == Ellavan.Spa.Common.TaskStatus.Running).ToHashSet();
            try
            {
                return CoreWaitAllTasks(tasks, refTasks, timeout, token, logger);
            }
            finally
            {
                refTasks.ForEach(refTask => refTask.Release());
            }
        }

        private static bool CoreWaitAllTasks(ReferenceCountWrapperCollection<Task> source, HashSet<ReferenceCountWrapper<Task>> refTasks, TimeSpan timeout, CancellationToken token, ILog logger)
        {
            // The timeout applies to each round, not to the whole wait. With a 1-second timeout
            // and tasks finishing 0.9, 1.8 and 2.7 seconds in, every round succeeds and the call
            // returns true after about 2.7 seconds.
            while (refTasks.Any())
            {
                var tasks = refTasks.Select(task => task.Get()).ToHashSet();
                logger.TraceFormat(CultureInfo.InvariantCulture, "Wait all tasks: timeout={0}, taskCount={1}.", timeout, tasks.Count);
                // False means no task finished within this round's timeout. References still in
                // refTasks are then released by the caller's finally block.
                if (!Task.WaitAny(tasks.ToArray(), timeout, token))
                {
                    return false;
                }

                // Only completed entries from this round's snapshot are removed from the shared
                // collection, so tasks added by others meanwhile stay.
                source.RemoveWhere(item => item.IsCompleted && tasks.Contains(item));
                var completedRefTasks = refTasks.Where(refTask => refTask.Get().IsCompleted).ToList();
                logger.TraceFormat(CultureInfo.InvariantCulture, "Wait all tasks: {0} task(s) were completed.", completedRefTasks.Count);
                // Completed references leave the set before they are released, so the caller's
                // finally block never releases them a second time.
                refTasks.RemoveWhere(refTask => refTask.Get().IsCompleted);
                completedRefTasks.ForEach(refTask => refTask.Release());
            }

            return true;
        }

        public static bool WaitAllTasks(TimeSpan timeout, ILog logger, params IScheduledTaskManager[] taskManagers)
        {
            if (taskManagers == null)
            {
                throw new ArgumentNullException(nameof(taskManagers));
            }

            var refTasks = new List<ReferenceCountWrapper<Task>>();
            try
            {
                // If any GetTasks call throws, the finally block still releases the references
                // gathered so far.
                foreach (var taskManager in taskManagers)
                {
                    refTasks.AddRange(taskManager.GetTasks());                    
                }

                return WaitAllTasks(timeout, logger, refTasks);
            }
            finally
            {
                refTasks.ReleaseAll();
            }
        }

        public static bool WaitAllTasks(TimeSpan timeout, ILog logger, ICollection<ReferenceCountWrapper<Task>> tasks)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (tasks == null)
            {
                throw new ArgumentNullException(nameof(tasks));
            }

            logger.TraceFormat(CultureInfo.InvariantCulture, "Wait all tasks: timeout={0}, taskCount={1}.", timeout, tasks.Count);
            // An empty collection returns true without waiting, after logging a count of zero.
            if (!tasks.Any())
            {
                return true;
            }

            // Unlike the collection-based waits, one timeout covers all tasks together, and
            // nothing is pruned or released here; releasing the references is left to the caller.
            var result = Task.WaitAll(tasks.Select(task => task.Get()).ToArray(), timeout);
            logger.TraceFormat(CultureInfo.InvariantCulture, result ? "Wait all tasks: timeout={0}, all tasks were completed." : "Wait all tasks: timeout={0}, some tasks were not completed.", timeout);
            return result;
        }

        public static bool WaitAllTasks(TimeSpan timeout, ILog logger, ICollection<ReferenceCountWrapper<Task>> tasks, CancellationToken cancellationToken)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (tasks == null)
            {
                throw new ArgumentNullException(nameof(tasks));
            }

            logger.TraceFormat(CultureInfo.InvariantCulture, "Wait all tasks: timeout={0}, taskCount={1}.", timeout, tasks.Count);
            if (!tasks.Any())
            {
                return true;
            }

            // Same as the overload above, except that the token is passed to WaitAll.
            var result = Task.WaitAll(tasks.Select(task => task.Get()).ToArray(), timeout, cancellationToken);
            logger.TraceFormat(CultureInfo.InvariantCulture, result ? "Wait all tasks: timeout={0}, all tasks were completed." : "Wait all tasks: timeout={0}, some tasks were not completed.", timeout);
            return result;
        }
        #endregion
    }
}
