/*
 * Builds default Nomba Online settings: one variant covers four mailbox types and carries an
 * exclusion entry, the other covers user mailboxes only.
 */
using System.Collections.ObjectModel;
using Ellavan.O365.CloudServices.DataCollectionSettings;

namespace Ellavan.O365.ExchangeOnline.Settings
{
    public class NombaOnlineSettingsFactory
    {
        public static NombaOnlineSettings CreateDefaultNombaOnlineMailboxSettings()
        {
            var settings = new NombaOnlineSettings();
            settings.SupportedMailboxTypes = new Collection<string> { "UserMailbox", "SharedMailbox", "RoomMailbox", "GroupMailbox" };
            settings.ExcludedMailboxOperations = new Collection<ExcludedMailboxOperation>();
            // A single entry holds three folder-permission operations joined by semicolons, marked
            // Except.
            settings.ExcludedMailboxOperations.Add(new ExcludedMailboxOperation { AuditLogDataCollectionType = AuditLogDataCollectionType.Except, Operation = "AddFolderPermissions;RemoveFolderPermissions;ModifyFolderPermissions" });

            return settings;
        }

        public static NombaOnlineSettings CreateDefaultUserMailboxNombaOnlineMailboxSettings()
        {
            // ExcludedMailboxOperations is not set here, so it keeps the empty collection created
            // by the constructor.
            return new NombaOnlineSettings() { SupportedMailboxTypes = new Collection<string> { "UserMailbox" } };
        }
    }
}
