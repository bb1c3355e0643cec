/*
 * Builds the folder layout for mailbox audit data: the short-term archive root, a MailboxEvents
 * folder under it, and one folder per managed object named by its Guid. The methods only combine
 * strings and create nothing on disk.
 */
using System;
using System.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit
{
    public class MailboxAuditLogRepositoryPathManager
    {
        private readonly Guid _managedObjectId;
        private readonly string _shortTermArchivePath;
        public const string ModuleName = "MailboxEvents";

        public MailboxAuditLogRepositoryPathManager(Guid managedObjectId, string shortTermArchivePath)
        {
            _managedObjectId = managedObjectId;
            _shortTermArchivePath = shortTermArchivePath;
        }

        public string GetAuditSystemPath()
        {
            return _shortTermArchivePath;
        }

        public string GetModulePath()
        {
            return Path.Combine(GetAuditSystemPath(),
                ModuleName
            );
        }

        /// <summary>
        /// For example, root R and a managed object Guid G give R\MailboxEvents\G, with G in D
        /// format.
        /// </summary>
        public string GetBaseManagedObjectPath()
        {
            return Path.Combine(
                GetModulePath(),
                _managedObjectId.ToString("D")
            );
        }
    }
}
