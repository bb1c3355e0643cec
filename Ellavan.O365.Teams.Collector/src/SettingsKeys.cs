namespace Ellavan.O365.Teams.Collector
{
    /// <summary>
    /// Names the collectors share with the snapshot readers.
    /// </summary>
    public static class SettingsKeys
    {
        /// <summary>
        /// Session folder names under each item's AzureAD and SPO folders: the same format the SIT
        /// sessions storage (Ellavan.O365.Teams.Snapshots) reads them with.
        /// </summary>
        public const string SnapshotStateInTimeDataFormat = "yyyy-MM-dd-HH-mm-ss";
    }
}
