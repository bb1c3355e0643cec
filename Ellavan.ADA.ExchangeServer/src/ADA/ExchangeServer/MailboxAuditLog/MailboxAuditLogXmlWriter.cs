using System.IO;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    /// <summary>
    /// Writes mailbox audit events to one XML data file that MailboxAuditLogXmlReader reads
    /// (missing from the tree; written from 110's MailboxAuditLogWorker, like EventFileWriter).
    /// </summary>
    public class MailboxAuditLogXmlWriter : AuditLogEventXmlWriter<MailboxAuditLogEvent>
    {
        public MailboxAuditLogXmlWriter(string fileName) : base(File.Create(fileName), true)
        {
        }
    }
}
