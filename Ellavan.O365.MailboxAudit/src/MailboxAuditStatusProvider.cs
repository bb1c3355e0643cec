using System;
using Ellavan.O365.MailboxAudit.AuditConfiguration;

namespace Ellavan.O365.MailboxAudit
{
    /// <summary>
    /// A class that provides the mailbox audit health status.
    /// </summary>
    public class MailboxAuditStatusProvider
    {
        private AuditSettingsManager _settingsManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="MailboxAuditStatusProvider" /> class.
        /// </summary>
        /// <param name="managedObjectGuid">The managed object guid.</param>
        /// <param name="shortTermArchivePath">The short term archive path.</param>
        public MailboxAuditStatusProvider(Guid managedObjectGuid, string shortTermArchivePath)
        {
            this._settingsManager = new AuditSettingsManager(managedObjectGuid, shortTermArchivePath);
        }

        /// <summary>
        /// Reads the audit tuner status.
        /// </summary>
        public MailboxAuditHealthStatus ReadHealthStatus()
        {
            this._settingsManager.Load();
            return this._settingsManager.Settings.AuditTunerStatus;
        }
    }
}
