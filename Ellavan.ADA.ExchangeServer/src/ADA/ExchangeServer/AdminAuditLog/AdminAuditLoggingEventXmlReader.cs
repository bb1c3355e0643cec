using System.IO;

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    /// <summary>
    /// Reads the admin audit log entries of one file written by EventFileWriter.
    /// </summary>
    public class AdminAuditLoggingEventXmlReader : AuditLogEventXmlReader<AdminAuditLogEvent>
    {
        public AdminAuditLoggingEventXmlReader(string fileName) : base(File.OpenRead(fileName), true)
        {
        }
    }
}
