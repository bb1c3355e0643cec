using System;

namespace Ellavan.Auditing.Workflow
{
    /// <summary>
    /// Serializable so the status can be stored and restored with collection results.
    /// </summary>
    [Serializable]
    public enum WorkflowComponentStatus
    {
        /// <summary>
        /// Member order fixes the underlying values, so reordering changes any persisted numbers.
        /// </summary>
        RunInProgress,
        Completed,
        Failed,
        CompletedPartially,

        /// <summary>
        /// 102's name for a run that failed because the collecting service could not be reached
        /// (it then logs a record of its own). An alias, not a new value: a failed run, which
        /// the status converters and stored numbers know.
        /// </summary>
        ServiceConnectionFailed = Failed,
        // The names Ellavan.ADA.Workflow (026) gives the same states.
        Success = Completed,
        Succsessfull = Completed,
        Warning = CompletedPartially,
        Error = Failed,
        Fail = Failed,

        /// <summary>
        /// 101's AzureActivityCommandHandler: a container run ended by its timeout. A new value.
        /// </summary>
        Interrupted = 4,
        // The group policy workflow (017) marks a run that must stop.
        Critical = Failed,
        // 113's names for a run that completed, and one that completed only in part.
        Ok = Completed,
        Finished = Completed,
        Incompleted = CompletedPartially,
        // 021's SitServiceUpdater marks a scope item run that ended with an error.
        Stopped = Failed,
        // 013's DirSyncCollector marks a scope item run that failed.
        Failure = Failed
    }
}
