/*
 * Contract that returns a boolean filter verdict for one mailbox audit log event.
 */
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;

namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit.EventWriter
{
    public interface IMailboxAuditEventFilter
    {
        bool Filter(MailboxAuditLogEvent evt);
    }
}
