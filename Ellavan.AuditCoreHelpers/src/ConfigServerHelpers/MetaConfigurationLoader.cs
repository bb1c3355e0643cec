/*
 * Reads collector metadata from the MetaInformation Collectors node and one audited system's
 * reporting settings under it. Both nodes are retrieved on first use and cached in fields. The
 * batch size and copy retry values pass fixed fallback numbers to GetAttributeInt32, while
 * DatabaseCollectorCode passes none.
 */
using Ellavan.AuditCore;
using System;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class MetaConfigurationLoader
    {
        protected IConfigServer configServer;
        protected Guid auditedSystemGuid;

        protected IACNode reportingSettingNode;
        protected IACNode collectorsNode;

        #region constructors

        public MetaConfigurationLoader(IConfigServer configServer, Guid auditedSystemGuid)
        {
            this.configServer = configServer;
            this.auditedSystemGuid = auditedSystemGuid;
        }

        #endregion

        #region properties

        public int DatabaseCollectorCode => ReportingSettingNode.GetAttributeInt32(ConfigServerNames.DatabaseCollectorCode);

        /// <summary>
        /// Passes 0 as the fallback value, unlike DatabaseCollectorCode above, which passes no
        /// fallback.
        /// </summary>
        public int DatabaseVersion => ReportingSettingNode.GetAttributeInt32(ConfigServerNames.DatabaseVersion, 0);

        public int ActivityRecordUploadBatchSize =>
            CollectorsNode.GetAttributeInt32(ConfigServerNames.ActivityRecordsUploadBatchSize, 100);

        /// <summary>
        /// The fallbacks for these three are 3 retries, 500 milliseconds and a multiplier of 2.
        /// </summary>
        public int AuditCoreCopyRetryCount =>
            CollectorsNode.GetAttributeInt32(ConfigServerNames.AuditCoreCopyRetryCount, 3);

        public int AuditCoreCopyRetryDelayMilliseconds =>
            CollectorsNode.GetAttributeInt32(ConfigServerNames.AuditCoreCopyRetryDelayMilliseconds, 500);

        public int AuditCoreCopyRetryDelayMultiplier =>
            CollectorsNode.GetAttributeInt32(ConfigServerNames.AuditCoreCopyRetryDelayMultiplier, 2);

        public IACNode CollectorsNode
        {
            get
            {
                if (collectorsNode == null)
                {
                    collectorsNode = configServer.RetrieveByPath(ConfigServerNames.MetaInformationCollectorsPath);
                }

                return collectorsNode;
            }
        }

        public IACNode ReportingSettingNode
        {
            get
            {
                if (reportingSettingNode == null)
                {
                    // For an audited system guid g, the path is
                    // ManagedObjects\ChildByType('MetaInformation')\ChildByName('Collectors')\ChildByGuidId('g')\ReportingSettings,
                    // with g in hyphenated form.
                    reportingSettingNode = configServer.RetrieveByPath(
                        string.Format(ConfigServerNames.MetaInformationReportingSettingsPathFormat, auditedSystemGuid.ToString()));
                }

                return reportingSettingNode;
            }
        }

        #endregion
    }
}
