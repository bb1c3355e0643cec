namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    /// <summary>
    /// Stores the default values for configuration initialization. All configuration values should be
    /// initialized (with these values) before the first load from DB.
    /// </summary>
    public class ConfigurationDefaultValues
    {
        /// <summary>
        /// Retention periods; the units are not stated here.
        /// </summary>
        public const int AuditArchiveRetentionPeriodForAuditedData = 24;
        public const int AuditArchiveRetentionPeriodForSessions = 60;
        public const int MetaDatabaseVersion = 0;
        public const int MetaActivityRecordsUploadBatchSize = 100;
        public const int MetaAuditCoreCopyRetryCount = 3;
        /// <summary>
        /// Copy retries start at this delay and grow by MetaAuditCoreCopyRetryDelayMultiplier, e.g.
        /// 500, 1000, 2000 ms for three retries if each delay is multiplied in turn.
        /// </summary>
        public const int MetaAuditCoreCopyRetryDelayMilliseconds = 500;
        public const int MetaAuditCoreCopyRetryDelayMultiplier = 2;

        /// <summary>
        /// Boolean feature defaults; anything off by default must be switched on explicitly in
        /// configuration.
        /// </summary>
        public const bool AuditSystemAgents = true;
        public const bool AuditSystemLogon = true;
        public const bool ScomIntegration = false;
        public const bool AuditSystemMembership = true;
        public const bool AutoAudit = false;
        public const bool AuditSystemEnabled = false;
        public const bool AttachDetailsAsCSV = false;
        public const bool CompressAttachments = false;
        public const bool MailRecipientEnable = false;
    }
}
