/*
 * Lifecycle states of a run; RunInProgress is zero, so a default value reads as a run in progress.
 */
using Ellavan.O365.AzureAd.Snapshot;


namespace Ellavan.O365.AzureAd.StateInTime
{
    internal enum StateInTimeState
    {
        RunInProgress,
        StopInProgress,
        Completed,
        Failed,
        PartialCompleted,
        Stopped,
    }
}
