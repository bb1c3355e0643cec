/*
 * Aggregates the shared settings sections. The constructor creates every section, so none starts
 * null, and CopyFrom swaps in sections from another instance.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class CommonSettings
    {
        public CommonSettings()
        {
            Meta = new MetaSettings();
            AuditArchive = new AuditArchiveSettings();
            EmailNotifications = new EmailNotificationsSettings();
            ProductLicenseState = new ProductLicenseState();
            UsageStatisticsSettings = new UsageStatisticsSettings();
        }
        public MetaSettings Meta { get; private set; }

        public AuditArchiveSettings AuditArchive { get; private set; }

        public EmailNotificationsSettings EmailNotifications { get; private set; }

        public ProductLicenseState ProductLicenseState { get; private set; }

        public UsageStatisticsSettings UsageStatisticsSettings { get; private set; }

        public void CopyFrom(CommonSettings settings)
        {
            // Sections are assigned by reference, not cloned. After the copy, both objects share
            // these Meta, AuditArchive and EmailNotifications instances, so an edit to one shows
            // in the other.
            Meta = settings.Meta;
            AuditArchive = settings.AuditArchive;
            EmailNotifications = settings.EmailNotifications;
        }
    }
}
