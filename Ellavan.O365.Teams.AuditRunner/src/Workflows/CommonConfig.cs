using Ellavan.O365.Teams.Common;

namespace Ellavan.O365.Teams.AuditRunner.Workflows
{
    /// <summary>
    /// Folders under a plan's working folder. Snapshots are kept per item under Working (the
    /// folder the SIT sessions storage reads), the changes collectors' data under Data.
    /// </summary>
    public static class CommonConfig
    {
        public const string BaseSnapshotsDirName = "Working";
        public const string BaseDataDirName = "Data";
        public const string AzureADDataDirName = Constants.AzureADFolder;
        public const string SPODataDirName = Constants.SPOFolder;
    }
}
