/*
 * Loads and saves the mailbox audit settings for one managed object under the MailboxPermissions
 * name. Each call runs through SynchronizationHelper with a key built from the guid.
 */
namespace Ellavan.O365.MailboxAudit.AuditConfiguration
{
    using System;
    using Ellavan.Common.Services.Threading;

    internal class AuditSettingsManager
    {
        private MailboxAuditSettingsManager<MailboxAuditSettings> _settingsManager;
        private Guid _guid;

        public AuditSettingsManager(Guid guid, string shortTermArchivePath)
        {
            _settingsManager = new MailboxAuditSettingsManager<MailboxAuditSettings>(guid, shortTermArchivePath, "MailboxPermissions");
            _guid = guid;
        }

        public MailboxAuditSettings Settings => _settingsManager.Settings;

        public void Load()
        {
            // Load and Save share one Settings_{guid} wait-handle name, so they synchronize with
            // each other for the same guid. Other guids get separate names.
            SynchronizationHelper.SynchronousRun(_settingsManager.Load, CreateSyncKey(_guid, "Settings"), false);
        }

        public void Save()
        {
            SynchronizationHelper.SynchronousRun(_settingsManager.Save, CreateSyncKey(_guid, "Settings"), false);
        }

        private static string CreateSyncKey(Guid guid, string context)
        {
            return SynchronizationHelper.CreateGlobalWaitHandleName($@"{context}_{guid}");
        }
    }
}
