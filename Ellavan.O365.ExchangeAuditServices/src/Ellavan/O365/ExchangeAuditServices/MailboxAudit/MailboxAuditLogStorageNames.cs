namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit
{
    /// <summary>
    /// Missing from the tree; written from its callers: the names under which MailboxAuditLogWorker
    /// keeps each mailbox's last collected event in the stat files. 114's
    /// MailboxAuditEventBookmarkProvider reads them back under these names as the mailbox's bookmark.
    /// </summary>
    public static class MailboxAuditLogStorageNames
    {
        public const string DataSection = "ExchangeOnlineMailboxEventCollection";

        /// <summary>The last collected event's identity.</summary>
        public const string UserLogin = "EventIdentity";

        /// <summary>The last collected event's time.</summary>
        public const string LastAccessed = "EventDate";
    }
}
