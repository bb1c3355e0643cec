namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    /// <summary>
    /// Represents AuditCore Database.
    /// </summary>
    public class MetaSettings
    {
        /// <summary>
        /// Database version.
        /// </summary>
        public int DatabaseVersion { get; set; }

        /// <summary>
        /// Gets Product ID.
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// Gets Mailbox auditing product ID.
        /// </summary>
        public int MailboxAuditProductId
        {
            // Fixed value with no setter, so it is not filled from stored settings and callers
            // always see 51 regardless of ProductId.
            get
            {
                return 51;
            }
        }

        /// <summary>
        /// Gets or sets Activity record upload batch size.
        /// </summary>
        public int ActivityRecordUploadBatchSize { get; set; }

        /// <summary>
        /// Gets or sets retry count for copying ActivityRecords from storage in Node scope.
        /// </summary>
        public int AuditCoreCopyRetryCount { get; set; }

        /// <summary>
        /// Gets or sets delay between retries in milliseconds for copying ActivityRecords from storage in Node scope.
        /// </summary>
        public int AuditCoreCopyRetryDelayMilliseconds { get; set; }

        /// <summary>
        /// Gets or sets delay multiplier between copying retries.
        /// </summary>
        public int AuditCoreCopyRetryDelayMultiplier { get; set; }
    }
}
