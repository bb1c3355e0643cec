/*
 * Wraps an ITask together with the run state that the scheduler and triggers read: status, last
 * start and completion times in UTC, and a trigger list. Run marks the task Running, stamps
 * LastRunTime, runs the inner task on the calling thread and records success or failure. Stop
 * marks the task Stopping and asks the inner task to stop without waiting for it.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Services.Scheduler
{
    [Serializable]
    public class ScheduledTask : IScheduledTask
    {
        private readonly ITask internalTask;
        /// <summary>
        /// Volatile because the scheduler's timer thread reads the status while Run or Stop writes
        /// it on another thread.
        /// </summary>
        private volatile TaskStatus taskStatus;

        public ScheduledTask(Guid id, string taskName, string description, ITask internalTask)
        {
            TaskStatus = TaskStatus.Created;
            LastRunTime = DateTime.MinValue;
            LastCompletedTime = DateTime.MinValue;
            // With an empty trigger list, the scheduler never finds the task due.
            Triggers = new List<ITaskTrigger>();

            Id = id;
            TaskName = taskName;
            Description = description;
            this.internalTask = internalTask;
        }

        public TaskStatus TaskStatus
        {
            get { return taskStatus; }
            protected set { taskStatus = value; }
        }

        public DateTime LastRunTime { get; protected set; }

        public DateTime LastCompletedTime { get; protected set; }

        public IEnumerable<ITaskTrigger> Triggers { get; protected set; }

        public Guid Id { get; protected set; }

        public string TaskName { get; set; }

        public string Description { get; set; }

        public void Run()
        {
            TaskStatus = TaskStatus.Running;

            LastRunTime = DateTime.Now.ToUniversalTime();
            System.Diagnostics.Trace.TraceInformation(
                "Task {0}({1}) has started", TaskName ?? string.Empty, Id.ToString());
            System.Diagnostics.Trace.TraceInformation(
                "Task 'LastRunTime' property set to {0} (UTC)", LastRunTime);

            var isCompletedSuccess = false;

            if (internalTask != null)
            {
                try
                {
                    // On an exception LastCompletedTime keeps its previous value, so only
                    // LastRunTime moves for a failed run.
                    isCompletedSuccess = internalTask.Run();
                }
                catch
                {
                    TaskStatus = TaskStatus.FailCompleted;
                    throw;
                }
            }
            else
            {
                System.Diagnostics.Trace.TraceInformation("Task doesn't have internal task to execute, so it completed successfully without any execution");
            }

            LastCompletedTime = DateTime.Now.ToUniversalTime();
            // An exception from internalTask.Run sets the status to FailCompleted before it
            // propagates.
            TaskStatus = isCompletedSuccess ?
                TaskStatus.SuccessCompleted :
                TaskStatus.FailCompleted;
            System.Diagnostics.Trace.TraceInformation(
                "Task {0}({1}) had finished", TaskName ?? string.Empty, Id.ToString());
            System.Diagnostics.Trace.TraceInformation(
                "Task 'isCompletedSuccess' property set to {0}", isCompletedSuccess);
            System.Diagnostics.Trace.TraceInformation(
                "Task 'LastCompletedTime' property set to {0} (UTC)", LastCompletedTime);
        }

        public void Stop()
        {
            // TaskScheduler skips tasks in Stopping, and only Run changes this status, so the
            // scheduler does not start a stopped task again.
            TaskStatus = TaskStatus.Stopping;
            if (internalTask == null)
            {
                return;
            }
            var action = new Action(internalTask.Stop);
            // The inner Stop runs on a pool thread, and EndInvoke as the callback completes the
            // asynchronous call, so Stop returns at once.
            action.BeginInvoke(action.EndInvoke, null);
        }
    }
}
