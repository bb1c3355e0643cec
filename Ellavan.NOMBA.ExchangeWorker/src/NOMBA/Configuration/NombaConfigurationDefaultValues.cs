/*
 * Compile-time defaults for configuration switches: automatic auditing is on, and enabling, owner
 * notifications, selected-owner filtering, CSV summaries and compression are all off.
 */
namespace NOMBA.Configuration
{
    class NombaConfigurationDefaultValues
    {
        public const bool NombaEnable = false;
        public const bool NombaAutoAudit = true;
        public const bool MailboxOwnersNotificationEnabled = false;
        public const bool NotifyOnlySelectedMailboxOwners = false;
        public const bool NonOwnerSummaryAsCsv = false;
        public const bool CompressCsv = false;
    }
}
