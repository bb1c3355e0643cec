namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration
{
    // !!! IMPORTANT !!!
    // THIS CLASS IS CACHED INTO DATABASE !
    // IF ANY VALUES WILL BE REMOVED OR CHANGED --- THIS WILL CAUSE APPLICATION ERRORS
    public enum StateInTimeState
    {
        // !!! IMPORTANT !!!
        // THIS CLASS IS CACHED INTO DATABASE !
        // IF ANY VALUES WILL BE REMOVED OR CHANGED --- THIS WILL CAUSE APPLICATION ERRORS

        RunInProgress,
        /// <summary>
        /// Numeric values follow declaration order from RunInProgress 0 to Stopped 5; inserting a
        /// value in between shifts stored values.
        /// </summary>
        StopInProgress,
        Completed,
        Failed,
        PartialCompleted,
        Stopped
    }
}
