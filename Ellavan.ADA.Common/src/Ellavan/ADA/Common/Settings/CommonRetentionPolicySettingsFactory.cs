/*
 * Builds CommonRetentionPolicySettings for an archive by loading the retention settings stored in
 * the settings directory of that archive's common repository.
 */
using Ellavan.ADA.Common.Repository;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common.Settings
{
    public class CommonRetentionPolicySettingsFactory
    {
        public static CommonRetentionPolicySettings CreateSettings(AuditArchiveSettings auditArchive)
        {
            var retentionsSettingsReader = new RetentionSettingsStore(RepositoryFactory.CreateCommonRepository(auditArchive).SettingsDirectory);
            var retentionSettings = retentionsSettingsReader.Load();
            return new CommonRetentionPolicySettings(auditArchive, retentionSettings);
        }
    }
}
