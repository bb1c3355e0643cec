namespace Ellavan.Spa.Common.Sit.Deprecated.SnapshotSync
{
    /// <summary>
    /// Lost constants, written from their caller (SitConfigurationSync): the part of the snapshot
    /// synchronization mutex name that is the same for every audited system. The text is inferred.
    /// </summary>
    internal static class SitAdapterConstants
    {
        public const string SnapshotSyncMutex = "SnapshotSync";
    }
}
