// Stand-in for this assembly's resource strings (trace texts and the name of the cancel command),
// whose resource is not in the tree: nothing is decoded; each string is its key's name (the rule of
// the string-decoder stand-ins). Written from its caller, StateInTimeManager2.
namespace Ellavan.ADA.StorageAudit.Resources
{
    internal static class Resources
    {
        internal const string AlreadyRunningSynchronizeDatabaseFmt = "AlreadyRunningSynchronizeDatabaseFmt";
        internal const string AuditSystemStateInTimeComponentExecError = "AuditSystemStateInTimeComponentExecError";
        internal const string CommandForSynchStateInTimeNotFmt = "CommandForSynchStateInTimeNotFmt";
        internal const string StateInTimeAfterProcessingMemoryConsumptionAfterGCFmt = "StateInTimeAfterProcessingMemoryConsumptionAfterGCFmt";
        internal const string StateInTimeAfterProcessingMemoryConsumptionFmt = "StateInTimeAfterProcessingMemoryConsumptionFmt";
        internal const string StateInTimeConfigurationSyncStateConfigurationFmt = "StateInTimeConfigurationSyncStateConfigurationFmt";
        internal const string StateInTimeDeleteSessionMessage = "StateInTimeDeleteSessionMessage";
        internal const string StateInTimeExecutioErrorFmt = "StateInTimeExecutioErrorFmt";
        internal const string StateInTimeSessionsCompareWithConfigurationFmt = "StateInTimeSessionsCompareWithConfigurationFmt";
        internal const string StateInTimeSessionsInConfigurationFmt = "StateInTimeSessionsInConfigurationFmt";
        internal const string StateInTimeSessionsInStorageFmt = "StateInTimeSessionsInStorageFmt";
        internal const string StateInTimeSnapshotForDeleteFmt = "StateInTimeSnapshotForDeleteFmt";
        internal const string StateInTimeSnapshotForUploadFmt = "StateInTimeSnapshotForUploadFmt";
        internal const string StateInTimeStateSynchronizationError = "StateInTimeStateSynchronizationError";
        internal const string StateInTimeSynchronizationCancelCommandName = "StateInTimeSynchronizationCancelCommandName";
        internal const string StateInTimeSynchronizationCancelInfoMessage = "StateInTimeSynchronizationCancelInfoMessage";
        internal const string StateInTimeSynchronizationCommandInfoFmt = "StateInTimeSynchronizationCommandInfoFmt";
        internal const string StateInTimeSynchronizationRemoveSnapshotMessage = "StateInTimeSynchronizationRemoveSnapshotMessage";
        internal const string StateInTimeSynchronizationRestoreSnapshotMessage = "StateInTimeSynchronizationRestoreSnapshotMessage";
        internal const string StateInTimeUploadSessionMessage = "StateInTimeUploadSessionMessage";
        internal const string SynchronizitionErrorFmt = "SynchronizitionErrorFmt";
    }
}
