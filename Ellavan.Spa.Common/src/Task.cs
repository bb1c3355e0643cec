// Written from its callers (141 Tasks): the product's task and task schedulers of
// Ellavan.Spa.Common, missing from the tree. A Task runs its action once, when a scheduler
// executes it; waiting takes the product's cancellation token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.Common.Sit.Cancellation;

namespace Ellavan.Spa.Common
{
    public enum TaskStatus
    {
        Created,
        WaitingToRun,
        Running,
        RanToCompletion,
        Canceled,
        Faulted
    }

    public class Task
    {
        private readonly Action action;
        private readonly ICancellationToken cancellationToken;
        private readonly ManualResetEvent completed = new ManualResetEvent(false);
        private int status = (int)TaskStatus.Created;

        public Task(Action action)
            : this(action, null)
        {
        }

        public Task(Action action, ICancellationToken cancellationToken)
        {
            this.action = action ?? throw new ArgumentNullException(nameof(action));
            this.cancellationToken = cancellationToken;
        }

        public TaskStatus Status => (TaskStatus)Volatile.Read(ref status);

        public bool IsCompleted => Status >= TaskStatus.RanToCompletion;

        public Exception Exception { get; private set; }

        /// <summary>Marks the task as handed to a scheduler.</summary>
        public void Schedule()
        {
            Interlocked.CompareExchange(ref status, (int)TaskStatus.WaitingToRun, (int)TaskStatus.Created);
        }

        /// <summary>
        /// Runs the action on the calling thread, once. A token cancelled before the start, or an
        /// OperationCanceledException, ends the task as Canceled; any other exception as Faulted.
        /// </summary>
        public void RunSynchronously()
        {
            if (Interlocked.Exchange(ref status, (int)TaskStatus.Running) >= (int)TaskStatus.Running)
                throw new InvalidOperationException("The task has already been started.");
            var result = TaskStatus.RanToCompletion;
            try
            {
                if (cancellationToken != null && cancellationToken.IsCancellationRequested)
                    result = TaskStatus.Canceled;
                else
                    action();
            }
            catch (OperationCanceledException ex)
            {
                Exception = ex;
                result = TaskStatus.Canceled;
            }
            catch (Exception ex)
            {
                Exception = ex;
                result = TaskStatus.Faulted;
            }
            finally
            {
                Volatile.Write(ref status, (int)result);
                completed.Set();
            }
        }

        /// <summary>Cancels a task that has not started yet.</summary>
        public bool TryCancel()
        {
            if (Interlocked.CompareExchange(ref status, (int)TaskStatus.Canceled, (int)TaskStatus.WaitingToRun) != (int)TaskStatus.WaitingToRun
                && Interlocked.CompareExchange(ref status, (int)TaskStatus.Canceled, (int)TaskStatus.Created) != (int)TaskStatus.Created)
                return false;
            completed.Set();
            return true;
        }

        public WaitHandle CompletedHandle => completed;

        /// <summary>True when one of the tasks completed within the timeout.</summary>
        public static bool WaitAny(Task[] tasks, TimeSpan timeout, ICancellationToken cancellationToken)
        {
            if (tasks == null) throw new ArgumentNullException(nameof(tasks));
            if (tasks.Length == 0 || tasks.Any(t => t.IsCompleted))
                return true;
            var handles = tasks.Select(t => t.CompletedHandle).ToList();
            if (cancellationToken != null)
                handles.Add(cancellationToken.WaitHandle);
            var index = WaitHandle.WaitAny(handles.ToArray(), timeout);
            if (index == WaitHandle.WaitTimeout)
                return false;
            if (index == tasks.Length)
                cancellationToken.ThrowIfCancellationRequested();
            return true;
        }

        /// <summary>
        /// Waits for the task or one of the handles (170's data collection service): 0 when the task
        /// completed first, else 1 + the index of the signalled handle.
        /// </summary>
        public static uint WaitAny(Task task, WaitHandle[] waitHandles)
        {
            if (task == null) throw new ArgumentNullException(nameof(task));
            var handles = new[] { task.CompletedHandle }.Concat(waitHandles ?? new WaitHandle[0]).ToArray();
            return task.IsCompleted ? 0u : (uint)WaitHandle.WaitAny(handles);
        }

        public static bool WaitAll(Task[] tasks, TimeSpan timeout)
        {
            return WaitAll(tasks, timeout, null);
        }

        /// <summary>True when every task completed within the timeout.</summary>
        public static bool WaitAll(Task[] tasks, TimeSpan timeout, ICancellationToken cancellationToken)
        {
            if (tasks == null) throw new ArgumentNullException(nameof(tasks));
            var deadline = DateTime.UtcNow + timeout;
            foreach (var task in tasks)
            {
                var left = deadline - DateTime.UtcNow;
                if (left < TimeSpan.Zero) left = TimeSpan.Zero;
                if (!WaitAny(new[] { task }, timeout == Timeout.InfiniteTimeSpan ? timeout : left, cancellationToken))
                    return false;
            }
            return true;
        }
    }

    public interface ITaskScheduler
    {
        /// <summary>Runs the task; with waitForCompletion the call returns once it has run.</summary>
        void Execute(Task task, bool waitForCompletion);
    }

    /// <summary>Runs each task after StartTime; the tasks not yet started can be taken back.</summary>
    public interface ITimerTaskScheduler : ITaskScheduler, IDisposable
    {
        TimeSpan StartTime { get; set; }

        /// <summary>Takes back the tasks that have not started; disposing a wrapper cancels its task.</summary>
        ICollection<ResourceWrapper<Task>> ExtractScheduledTasks();

        /// <summary>True when no task waits to start.</summary>
        bool IsEmpty { get; }
    }
}
