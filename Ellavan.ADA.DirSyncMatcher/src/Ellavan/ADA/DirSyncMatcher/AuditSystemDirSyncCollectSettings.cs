/*
 * Extends the common audited-system settings with two flags that say whether configuration and
 * schema are collected; both flags default to false.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.DirSyncMatcher
{
    public class AuditSystemDirSyncCollectSettings : AuditSystemCommonSettings
    {
        public AuditSystemDirSyncCollectSettings(System.Guid auditedSystemId)
            : base(auditedSystemId)
        {
        }

        private bool configuration;
        private bool schema;

        public bool CollectConfiguration
        {
            get { return configuration; }
            set { configuration = value; }
        }

        public bool CollectSchema
        {
            get { return schema; }
            set { schema = value; }
        }
    }
}
