/*
 * Mailbox GUID, internal GUID and counter; all start empty or zero.
 */
using System;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    public class AuditEventExtendedInfo
    {
        public Guid MailboxGuid = Guid.Empty;
        public Guid internalGuid = Guid.Empty;
        public long Counter = 0L;
    }
}
