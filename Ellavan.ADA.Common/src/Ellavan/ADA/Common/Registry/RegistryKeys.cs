/*
 * Keys for registry-stored settings, from collection scheduling and timeouts to GPO backup and
 * import mode. Members take implicit values from 0, so inserting one mid-list shifts every later
 * number, while appending keeps existing numbers stable.
 */
namespace Ellavan.ADA.Common.Registry
{
    public enum RegistryKeys
    {
        IgnoreSchemaChanges,
        SessionImportDays,
        ShortEmailSubjects,
        HoursBetweenCollections,
        ErrorAlertingEnabled,
        SqlOperationTimeout,
        NonTrustModeEnabled,
        LogCollectorVersion,
        CollectLogsCurrentDomain,
        CollectLogsRootDomain,
        CollectLogsTimeout,
        CollectLogsAsynchronously,
        CollectLogsMaxThreads,
        EnableExchangeAuditingLogCollection,
        TraceEvents,
        SaveADMetadata,
        GPOBackup,
        GPOBackupDays,
        SnCompareAlgorithmVersion,
        ADDumperImportMode,
        // Read by the group policy event collection (017).
        GroupPolicyLogTimeSpan,
        GroupPolicyLogCurrentDomain,
        GroupPolicyLogRootDomain
    }
}
