/*
 * Groups the meta, archive, e-mail notification and license-state settings, and creates each of
 * them in the constructor.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class CommonSettings
    {
        public CommonSettings()
        {
            this.Meta = new MetaSettings();
            this.AuditArchive = new AuditArchiveSettings();
            this.EmailNotifications = new EmailNotificationsSettings();
            this.ProductLicenseState = new ProductLicenseState();
        }

        public MetaSettings Meta
        {
            get; private set;
        }

        public AuditArchiveSettings AuditArchive
        {
            get; private set;
        }
        
        public EmailNotificationsSettings EmailNotifications
        {
            get; private set;
        }

        public ProductLicenseState ProductLicenseState
        {
            get;
            private set;
        }

        /// <summary>
        /// Assigns the source's objects by reference, so afterwards both instances share the same
        /// Meta, AuditArchive and EmailNotifications objects. ProductLicenseState is not assigned
        /// and keeps this instance's own object.
        /// </summary>
        public void CopyFrom(CommonSettings settings)
        {
            this.Meta    = settings.Meta;
            this.AuditArchive = settings.AuditArchive;
            this.EmailNotifications = settings.EmailNotifications;
        }
    }
}
