/*
 * Compile-time default values for agent configuration: archive retention periods, database version
 * and upload batch size, copy retry settings, audit and integration switches, and attachment and
 * mail recipient flags.
 */
namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class ConfigurationDefaultValues
    {
		#region agents
		public const int AuditArchiveRetentionPeriodForAuditedData = 24;
        public const int AuditArchiveRetentionPeriodForSessions = 60;

        public const int MetaDatabaseVersion = 0;
        public const int MetaActivityRecordsUploadBatchSize = 100;
		/// <summary>
		/// Copy retries are described by three values: a retry count, a starting delay in
		/// milliseconds, and a multiplier applied to that delay.
		/// </summary>
		public const int MetaAuditCoreCopyRetryCount = 3;
		public const int MetaAuditCoreCopyRetryDelayMilliseconds = 500;
		public const int MetaAuditCoreCopyRetryDelayMultiplier = 2;

		public const bool AuditSystemAgents = true;
        public const bool AuditSystemLogon = true;
        public const bool ScomIntegration = false;
        public const bool AuditSystemMembership = true;
        public const bool AutoAudit = false;
        public const bool AuditSystemEnabled = false;

        public const bool AttachDetailsAsCSV = false;
        public const bool CompressAttachments = false;

        public const bool MailRecipientEnable = false;
		#endregion
	}
}
