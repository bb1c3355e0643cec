using System;
using Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    /// <summary>
    /// Reads the mailbox GUID, internal GUID and counter out of a mailbox audit record's Identity
    /// with the identity parser of Ellavan.NOMBA.
    /// </summary>
    public static class AuditDataParser
    {
        /// <summary>
        /// The mailbox id stands in for the mailbox GUID when the identity names none; an identity
        /// that does not parse throws.
        /// </summary>
        public static AuditEventExtendedInfo ParseAuditEventInfo(string identity, Guid mailboxId)
        {
            var parsed = new IdentityParser().Parse(identity, mailboxId);
            return new AuditEventExtendedInfo
            {
                MailboxGuid = parsed.MailboxGuid,
                internalGuid = parsed.internalGuid,
                Counter = parsed.Counter
            };
        }
    }
}
