namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class MetaSettings
    {
        /// <summary>
        /// Fixed constant returned by MailboxAuditProductId; unlike ProductId it is not settable.
        /// </summary>
        private const int MAILBOX_AUDIT_PRODUCT_ID = 51;

        /// <summary>
        /// Gets or sets the version of a database that has been created.
        /// </summary>
        public int DatabaseVersion { get; set; }

        /// <summary>
        /// Gets or sets the product id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int ProductId { get; set; }

        /// <summary>
        /// Gets the mailbox audit product identifier.
        /// </summary>
        /// <value>
        /// The mailbox audit product identifier.
        /// </value>
        public int MailboxAuditProductId => MAILBOX_AUDIT_PRODUCT_ID;

        /// <summary>
        /// Maximum size of data being copied in one Upload request.
        /// </summary>
        public int ActivityRecordUploadBatchSize { get; set; }

        /// <summary>
        /// Number of attemps to copy data to database for internal product storages.
        /// </summary>
        public int AuditCoreCopyRetryCount { get; set; }

        /// <summary>
        /// Delay before the 1st attempt to copy data
        /// after each next failed attempt,
        /// it's multiplied by value of AuditCoreCopyRetryDelayMultiplier.
        /// </summary>
        public int AuditCoreCopyRetryDelayMilliseconds { get; set; }

        /// <summary>
        /// Used with AuditCoreCopyRetryDelayMilliseconds
        /// to get the time between the 1st and other next attempts to copy data as:
        /// AuditCoreCopyRetryDelayMilliseconds * AuditCoreCopyRetryDelayMultiplier ^ N
        /// where N is attempt number.
        /// </summary>
        public int AuditCoreCopyRetryDelayMultiplier { get; set; }
    }

}
