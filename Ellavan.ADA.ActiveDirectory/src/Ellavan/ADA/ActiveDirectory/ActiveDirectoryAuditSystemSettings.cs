using Ellavan.ADA.DirSyncMatcher;

namespace Ellavan.ADA.ActiveDirectory
{
    /// <summary>
    /// The Active Directory audited system's settings: the directory-synchronization collection settings
    /// (with the two collection flags ActiveDirectorySettingsProvider reads), keyed by the AD audited-system guid.
    /// </summary>
    public class ActiveDirectoryAuditSystemSettings : AuditSystemDirSyncCollectSettings
    {
        public ActiveDirectoryAuditSystemSettings() : base(ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid)
        {
        }
    }
}
