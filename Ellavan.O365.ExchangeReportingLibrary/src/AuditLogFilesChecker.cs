/*
 * Reports whether any audit log files exist for an audit container and short-term archive path,
 * checking the mailbox audit repository first and the admin audit repository second.
 */
using System;
using System.Linq;
using Ellavan.O365.MailboxAudit;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;

internal static class AuditLogFilesChecker
{
    public static bool HasAuditLogFiles(Guid auditSystemContainerId, string shortTermArchivePath)
    {
        var mailboxAuditPathManager = new MailboxAuditRepositoryPathManager(
            auditSystemContainerId,
            shortTermArchivePath);

        var mailboxAuditRepositoryManager = new MailboxAuditLogRepositoryManager(
            mailboxAuditPathManager.GetBaseManagedObjectPath());

        var adminAuditRepositoryManager = new AdminAuditLogRepositoryManager(
            new AdminAuditLogRepositoryPathManager(
                    auditSystemContainerId,
                    shortTermArchivePath
                )
                .GetRepositoryPath()
        );

        // The admin audit repository is listed only when the mailbox repository has no files, so
        // any mailbox file returns true straight away.
        if (!mailboxAuditRepositoryManager.GetFiles().Any())
        {
            return adminAuditRepositoryManager.GetFiles().Any();
        }

        return true;
    }
}
