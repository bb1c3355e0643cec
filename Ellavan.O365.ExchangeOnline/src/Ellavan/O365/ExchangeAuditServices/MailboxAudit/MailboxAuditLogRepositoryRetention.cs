/*
 * Deletes mailbox audit log files whose end time plus the retention period falls before one UTC
 * moment taken at the start.
 */
namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit
{
    using Ellavan.ADA.ExchangeServer;
    using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
    using Ellavan.Common.Services.IO;
    using System;

    public class MailboxAuditLogRepositoryRetention
    {
        public static void PerformRepositoryRetention(string path, TimeSpan retention)
        {
            MailboxAuditLogRepositoryManager manager = new MailboxAuditLogRepositoryManager(path);
            DateTime utcNow = DateTime.UtcNow;
            foreach (AuditLogEventFile file in manager.GetFiles())
            {
                // For example, with 7 days of retention, a file that ended 10 days ago gives a
                // time 3 days ago, which is earlier than now, so it is deleted.
                if ((file.EndTime + retention) < utcNow)
                {
                    FileHelper.DeleteFileSafe(file.FileName);
                }
            }
            // A second listing from GetFilesImpl(true) is checked against the same cutoff.
            foreach (AuditLogEventFile file2 in manager.GetFilesImpl(true))
            {
                if ((file2.EndTime + retention) < utcNow)
                {
                    FileHelper.DeleteFileSafe(file2.FileName);
                }
            }
        }
    }
}
