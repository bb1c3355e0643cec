namespace Ellavan.Common.SitLib.Management.Configuration
{
    /// <summary>
    /// RunInProgress is zero, so an uninitialised value reads as a run in progress.
    /// </summary>
    public enum StateInTimeState
    {
        RunInProgress = 0,
        StopInProgress,

        Completed,
        Failed,
        PartialCompleted,

        Stopped,

        /// <summary>Read by StateInTimeJob for a state not stored yet; never written.</summary>
        Scheduled
    }
}
