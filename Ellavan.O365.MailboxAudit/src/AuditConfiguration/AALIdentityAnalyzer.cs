/*
 * Picks the identity of the object an admin audit log event changed: an Identity cmdlet parameter,
 * matched without regard to case, wins over the event's recorded modified object.
 */
namespace Ellavan.O365.MailboxAudit.AuditConfiguration
{
    using System.Linq;
    using Ellavan.ADA.ExchangeServer.AdminAuditLog;

    internal class AALIdentityAnalyzer
    {
        public static string GetModifiedObject(AdminAuditLogEvent e)
        {
            var id = e.ObjectModified;
            var paramIdentityCmdlet = e.CmdletParameters.FirstOrDefault(s => string.Compare(s.Name, "Identity", true) == 0);
            if (paramIdentityCmdlet != null)
            {
                id = paramIdentityCmdlet.Value;
            }
            return id;
        }
    }
}
