/*
 * Creates a repository reader over a managed object's folder. The folder is created first, so the
 * reader starts on a directory that exists.
 */
using System;
using System.IO;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;

namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit
{
    public static class MailboxAuditLogRepositoryReaderFactory
    {
        public static MailboxAuditLogRepositoryReader CreateAuditLogReader(Guid managedObjectId, string shortTermArchivePath)
        {

            var moPath = new MailboxAuditLogRepositoryPathManager(managedObjectId, shortTermArchivePath).GetBaseManagedObjectPath();
            if (!Directory.Exists(moPath))
            {
                // CreateDirectory also builds any missing parent folders, such as MailboxEvents.
                Directory.CreateDirectory(moPath);
            }
            return new MailboxAuditLogRepositoryReader(moPath);
        }
    }
}
