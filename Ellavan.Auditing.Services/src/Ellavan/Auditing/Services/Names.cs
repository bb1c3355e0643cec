namespace Ellavan.Auditing.Services
{
    // Names this assembly uses and the tree lost; written from their callers. The original values
    // are not known: these keep each name distinct and readable.

    public static class Constants
    {
        /// <summary> Part of the lock name of MessageThrottlingNotificationStore. </summary>
        public const string EventLogsInternalDirectory = "EventLogsInternal";
    }

    public static class GlobalMutexNames
    {
        /// <summary> Guards the repository map file of DefaultRepositoryMapper across processes. </summary>
        public const string RepositoryMap = "Ellavan.Auditing.Services.RepositoryMap";
    }

    public static class ShortTermArchiveNames
    {
        public const string SnapshotsRootDirName = "Snapshots";

        public const string CurrentSnapshotDirName = "Current";
    }

    public static class SharedFileNames
    {
        /// <summary> The file named in TracingSettingsXmlFileStorage's documentation. </summary>
        public const string TracingSettings = "TracingSettings.cfg";
    }
}
