/*
 * Contracts for a task scheduler. A scheduled task carries a status, last run and completion
 * times, and triggers that decide whether it should run. A scheduler accepts queued tasks, and a
 * storage loads, saves and deletes tasks by their Guid Id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ellavan.Common.Services.Scheduler
{
    public interface ITask
    {
        bool Run();
        void Stop();
    }

    /// <summary>
    /// Created is 0, so an unset status reads as Created.
    /// </summary>
    public enum TaskStatus
    {
        Created,
        Running,
        SuccessCompleted,
        Stopping,
        FailCompleted
    }

    public interface IScheduledTask
    {
        TaskStatus TaskStatus { get; }
        DateTime LastRunTime { get; }
        DateTime LastCompletedTime { get; }
        IEnumerable<ITaskTrigger> Triggers { get; }

        void Run();
        void Stop();

        Guid Id { get; }
        string TaskName { get; set; }
        string Description { get; set; }
    }

    public interface ITaskScheduler : IDisposable
    {
        void QueueTask(IScheduledTask task);
    }
		
    /// <summary>
    /// Receives the task itself, so a trigger can decide from the task's status and its run or
    /// completion times.
    /// </summary>
    public interface ITaskTrigger
    {
        bool RunRequired(IScheduledTask scheduledTask);
    }

    public interface ITaskSaver
    {
        void Save(IScheduledTask task);
    }

    public interface ITaskStorage<T> where T : IScheduledTask
    {
        T Load(Guid taskId);
        IEnumerable<T> LoadAll();
        void Save(T task);
        void Delete(Guid taskId);
        void ClearAll();
    }
}
