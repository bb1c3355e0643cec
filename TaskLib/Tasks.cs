// Part of TaskLib, missing from the tree and written from its callers (175 UAVR server): a task,
// its result, and the base classes of one-shot and deferred (re-scheduled) tasks.
using System;
using UAVR.Common;
using UAVR.Tasks.Common.DeferedProcessing;

namespace TaskLib
{
    /// <summary>What a run of a task came to. The names that callers use for the same outcome share a value.</summary>
    public enum TaskExecutionStatusEnum
    {
        SUCCESSFUL = 0,
        Complete = SUCCESSFUL,
        Completed = SUCCESSFUL,
        Done = SUCCESSFUL,
        FAILED = 1,
        Failed = FAILED,
        /// <summary>Not done yet: to be run again later.</summary>
        DELAYED = 2,
        /// <summary>Done for now; stays active for later runs.</summary>
        Running = 3,
        /// <summary>Not run, its time has not come.</summary>
        SKIPPED = 4
    }

    public enum TaskType
    {
        UavrServer,
        Configuration,
        WindowsComputerRefreshingTask,
        INSTALLATION,
        DataUploadTask,
        RetentionTask,
        MailReportTask,
        StorageUpdate,
        SessionReplication,
        Report
    }

    public interface ITask
    {
        TaskExecutionStatusEnum Execute();
    }

    /// <summary>Runs tasks on its workers.</summary>
    public interface ITaskProcessor
    {
        /// <summary>A deferred task (IDeferredTask) goes to the deferred queue; any other runs once, as soon as a worker is free.</summary>
        void EnqueueTask(ITask task);
    }

    /// <summary>Runs deferred tasks each time they are ready, until they are removed.</summary>
    public interface IDeferredTaskProcessor : ITaskProcessor
    {
        void EnqueueDeferredTask(IDeferredTask task);

        void RemoveDeferredTask(IDeferredTask task);
    }

    /// <summary>A named task of a type.</summary>
    public abstract class BaseTask : ITask
    {
        protected BaseTask(string taskId, TaskType taskType)
        {
            TaskID = taskId;
            TaskType = taskType;
        }

        public string TaskID { get; }

        public TaskType TaskType { get; }

        public abstract TaskExecutionStatusEnum Execute();

        public override string ToString() => $"{GetType().Name} - TaskID:[{TaskID}], TaskType:[{TaskType}]";
    }

    /// <summary>
    /// A deferred task: ready at its next run time. A run performs it while Enabled (else it only
    /// waits the enabled-check interval); the task sets its next run with ReSchedule, and without
    /// that it is ready again at once.
    /// </summary>
    public abstract class BaseDeferedTask : BaseTask, IDeferredTask
    {
        readonly ILogger logger;
        readonly TimeSpan enabledCheckInterval;
        DateTime nextRun = DateTime.Now;

        protected BaseDeferedTask(ILogger logger, string taskId, TaskType taskType, TimeSpan enabledCheckInterval)
            : base(taskId, taskType)
        {
            this.logger = logger;
            this.enabledCheckInterval = enabledCheckInterval;
        }

        public abstract bool Enabled { get; }

        public virtual bool IsReady => DateTime.Now >= nextRun;

        public DateTime NextRun => nextRun;

        public void ReSchedule(TimeSpan delay)
        {
            nextRun = DateTime.Now + delay;
        }

        /// <summary>True when the run went well.</summary>
        protected abstract bool Perform();

        public override TaskExecutionStatusEnum Execute()
        {
            if (!Enabled)
            {
                ReSchedule(enabledCheckInterval);
                return TaskExecutionStatusEnum.DELAYED;
            }

            logger.Debug("Performing {0}", this);
            return Perform() ? TaskExecutionStatusEnum.SUCCESSFUL : TaskExecutionStatusEnum.FAILED;
        }
    }
}

namespace UAVR.Tasks.Common.DeferedProcessing
{
    /// <summary>A task that a deferred processor runs again each time it is ready.</summary>
    public interface IDeferredTask : TaskLib.ITask
    {
        bool IsReady { get; }
    }
}
