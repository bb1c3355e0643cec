/*
 * Reads numeric tuning values from two meta-information nodes: reporting settings for one audited
 * system, whose path is formatted with that system's GUID, and a shared collectors node. Each node
 * is retrieved on first use and cached in its own field, and every property reads its attribute
 * from the cached node on each call.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class MetaConfigurationLoader
    {

        protected IConfigServer configServer;
        protected Guid auditedSystemGuid;
        protected IACNode reportingSettingNode;
        protected IACNode collectorsNode;

        public MetaConfigurationLoader(IConfigServer configServer, Guid auditedSystemGuid)
        {
            this.configServer = configServer;
            this.auditedSystemGuid = auditedSystemGuid;
        }

        /// <summary>
        /// Unlike DatabaseVersion, which falls back to 0, this read gives no fallback value.
        /// </summary>
        public int DatabaseCollectorCode { get { return ReportingSettingNode.GetAttributeInt32(ConfigServerNames.DatabaseCollectorCode); } }
        public int DatabaseVersion { get { return ReportingSettingNode.GetAttributeInt32(ConfigServerNames.DatabaseVersion, 0); } }
        /// <summary>
        /// The collector values fall back to 100 records per batch, 3 copy retries, a 500 ms delay
        /// and a multiplier of 2 when the attribute is absent.
        /// </summary>
        public int ActivityRecordUploadBatchSize { get { return CollectorsNode.GetAttributeInt32(ConfigServerNames.ActivityRecordsUploadBatchSize, 100); } }
        public int AuditCoreCopyRetryCount { get { return CollectorsNode.GetAttributeInt32(ConfigServerNames.AuditCoreCopyRetryCount, 3); } }
        public int AuditCoreCopyRetryDelayMilliseconds { get { return CollectorsNode.GetAttributeInt32(ConfigServerNames.AuditCoreCopyRetryDelayMilliseconds, 500); } }
        public int AuditCoreCopyRetryDelayMultiplier { get { return CollectorsNode.GetAttributeInt32(ConfigServerNames.AuditCoreCopyRetryDelayMultiplier, 2); } }

        public IACNode CollectorsNode
        {
            get
            {
                if (collectorsNode == null)
                    collectorsNode = configServer.RetrieveByPath(ConfigServerNames.MetaInformationCollectorsPath);
                return collectorsNode;
            }
        }
        public IACNode ReportingSettingNode
        {
            get
            {
                // The audited system GUID fills the single placeholder of the reporting settings
                // path format.
                if (reportingSettingNode == null)
                    reportingSettingNode = configServer.RetrieveByPath(String.Format(ConfigServerNames.MetaInformationReportingSettingsPathFormat, auditedSystemGuid.ToString()));
                return reportingSettingNode;
            }
        }
    }

}
