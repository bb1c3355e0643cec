namespace Ellavan.O365.ExchangeOnline.StateInTime.Synchronization
{
    /// <summary>
    /// Represents the possible states of state-in-time processing.
    /// </summary>
    public enum StateInTimeState
    {
        /// <summary>
        /// Processing has started and has not yet finished.
        /// </summary>
        RunInProgress,
        /// <summary>
        /// A stop was requested and is still being carried out.
        /// </summary>
        StopInProgress,
        Completed,
        Failed,
        PartialCompleted,
        Stopped
    }
}
