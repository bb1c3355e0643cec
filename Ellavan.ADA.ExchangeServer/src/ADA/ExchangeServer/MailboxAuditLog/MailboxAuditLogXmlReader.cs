using System.IO;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    /// <summary>
    /// Reads the mailbox audit events of one data file; the stream stays owned by the caller.
    /// </summary>
    public class MailboxAuditLogXmlReader : AuditLogEventXmlReader<MailboxAuditLogEvent>
    {
        public MailboxAuditLogXmlReader(Stream stream) : base(stream, false)
        {
        }
    }
}
