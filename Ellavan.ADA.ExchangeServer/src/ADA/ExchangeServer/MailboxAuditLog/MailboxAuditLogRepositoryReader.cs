namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    /// <summary>
    /// Class provides transparent access to repository of event log record collections.
    /// </summary>
    public class MailboxAuditLogRepositoryReader
    {
        /// <summary>
        /// Constructs class instance
        /// </summary>
        /// <param name="repository">Path to repository of event log record collections.</param>
        public MailboxAuditLogRepositoryReader(string repository)
        {
            this.manager = new MailboxAuditLogRepositoryManager(repository);
        }

        /// <summary>
        /// Reads next event
        /// </summary>
        /// <returns>event log record object or null if no events in selected period</returns>
        public MailboxAuditLogEvent ReadEvent()
        {
            // The enumerator is created lazily on the first read and takes the files in the
            // newest-first order that GetFiles returns.
            if (this.enumerator == null)
            {
                this.enumerator = new MailboxAuditLogEnumerator(manager.GetFiles());
            }
            // The result of MoveNext is ignored, so the end of the data is signalled only by what
            // Current returns.
            this.enumerator.MoveNext();
            return this.enumerator.Current;
        }

        /// <summary>
        /// Releases all resources
        /// </summary>
        public void Dispose()
        {
            // After Dispose, the next ReadEvent starts over with a fresh file list.
            if (this.enumerator != null)
            {
                this.enumerator.Dispose();
                this.enumerator = null;
            }
        }

        private readonly MailboxAuditLogRepositoryManager manager;
        private MailboxAuditLogEnumerator enumerator = null;
    }
}
