using Ellavan.Auditing.Services;
using System;

namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit
{
    /// <summary>
    /// Missing from the tree; written from its callers: ExchangeWorker asks it for the point each
    /// mailbox's collection resumes from (114's MailboxAuditEventBookmarkProvider implements it).
    /// </summary>
    public interface IMailboxEventBookmarkProvider
    {
        EventBookmark ProvideBookmark(Guid mailboxId);
    }
}
