namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    using System;

    /// <summary>
    /// Enum containing different mailbox folder types
    /// </summary>
    [Flags]
    public enum MailboxItemType
    {
        Folder = 1,
        MailboxItem = 2,
        /// <summary>
        /// Combined flag with value 3: the item is both a folder and a mailbox item.
        /// </summary>
        MailboxItemFolder = Folder | MailboxItem
    }
}
