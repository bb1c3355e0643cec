using System.IO;

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    /// <summary>
    /// Writes admin audit log entries to one XML file that AdminAuditLoggingEventXmlReader reads.
    /// </summary>
    public class EventFileWriter : AuditLogEventXmlWriter<AdminAuditLogEvent>
    {
        public EventFileWriter(string fileName) : base(File.Create(fileName), true)
        {
        }
    }
}
