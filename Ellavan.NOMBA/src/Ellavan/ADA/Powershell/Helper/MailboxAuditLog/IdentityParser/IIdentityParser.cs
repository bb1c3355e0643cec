/*
 * Contract for turning an identity string and mailbox GUID into extended audit-event details.
 */
using System;

namespace Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser
{
    public interface IIdentityParser
    {
        AuditEventExtendedInfo Parse(string sIdentity, Guid gdMbx);
    }
}
