/*
 * Loads and saves MailboxAuditCollectionSettings through the base manager, converting EventDate to
 * UTC on both load and save.
 */
namespace Ellavan.O365.MailboxAudit
{
    internal class MailboxAuditCollectionSettingsManager : MailboxAuditSettingsManager<MailboxAuditCollectionSettings>
    {
        /// <summary>The settings file is named after the settings' XML root.</summary>
        public MailboxAuditCollectionSettingsManager(System.Guid managedObjectId, string shortTermArchivePath)
            : base(managedObjectId, shortTermArchivePath, "MailboxAuditDataCollectionSettings")
        {
        }

        public override void Load()
        {
            base.Load();
            // ToUniversalTime leaves a Utc value unchanged and treats Local or Unspecified values
            // as local time. The other dates keep the kind they were stored with.
            Settings.EventDate = Settings.EventDate.ToUniversalTime();
        }

        public override void Save()
        {
            Settings.EventDate = Settings.EventDate.ToUniversalTime();
            base.Save();
        }
    }
}
