/*
 * Deletes repository files whose end time plus the retention span lies before the current UTC
 * time. It applies the same test to two listings from the repository manager: GetFiles and
 * GetFilesImpl(true).
 */
using System;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit
{
    public class MailboxAuditLogRepositoryRetention
    {
        public static void PerformRepositoryRetention(string path, TimeSpan retention)
        {
            var logRepositoryManager = new MailboxAuditLogRepositoryManager(path);
            var currTime = DateTime.UtcNow;

            foreach (var file in logRepositoryManager.GetFiles())
            {
                // For example, a file ending at noon with a 24-hour retention is deleted only once
                // the clock passes noon on the next day.
                if (file.EndTime + retention < currTime)
                {
                    FileHelper.DeleteFileSafe(file.FileName);
                }
            }

            foreach (var file in logRepositoryManager.GetFilesImpl(true))
            {
                if (file.EndTime + retention < currTime)
                {
                    FileHelper.DeleteFileSafe(file.FileName);
                }
            }
        }
    }
}
