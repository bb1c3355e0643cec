namespace Ellavan.AuditCoreHelpers.DataCollectionStatus
{
    /// <summary>
    /// The numeric values are explicit, so they keep their meaning if members are reordered.
    /// </summary>
    public enum ManagedObjectsDataCollectionState
    {
        RunInProgress = 0,
        Completed = 1,
        Failed = 2,
        CompletedPartially = 3,

        // Added: the state 102's DataCollectionStatusHelper checks for a run skipped because the
        // account lacked access rights.
        SkippedDueToAccessRights = 4
    }
}
