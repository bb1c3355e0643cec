/*
 * Deletes admin audit event files whose end time plus the retention period lies before the current
 * UTC time. For example, with 30 days of retention, a file that ended 31 days ago gives a cutoff
 * one day in the past and is deleted, while a file that ended 29 days ago is kept.
 */
using Ellavan.ADA.ExchangeServer;
using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.Common.Services.IO;
using System;
using System.Diagnostics;

namespace Ellavan.O365.ExchangeAuditServices.AdminAuditLog
{
    public class AdminAuditLogRepositoryRetention
    {
        public static void PerformRepositoryRetention(string path, TimeSpan retention)
        {
            DateTime currentTime = default;
            Trace.TraceInformation("AdminAuditLogRepositoryRetention.PerformRepositoryRetention()");
            AdminAuditLogRepositoryManager repositoryManagerInstance = new AdminAuditLogRepositoryManager(path);
            // Captured once, so every file is compared against the same instant.
            DateTime now = DateTime.UtcNow;
            currentTime = now;
            foreach (AuditLogEventFile file in repositoryManagerInstance.GetFiles())
            {
                // A file is deleted only when its cutoff is strictly earlier than now; a cutoff
                // exactly equal to now keeps the file.
                if (file.EndTime + retention < currentTime)
                {
                    Trace.TraceInformation("AdminAuditLogRepositoryRetention.PerformRepositoryRetention() - deleting {0}", file.FileName);
                    FileHelper.DeleteFileSafe(file.FileName);
                }
            }
        }
    }
}
