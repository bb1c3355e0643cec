// The provider's configuration (VMICRConfigurator.Configuration), missing from the tree and written from
// its callers (ChangeReporterProvider, ProviderWizardPage): on/off and report recipients (shared by every
// provider), and the VirtualCenter account and address the wizard page sets.
using System.Xml.Serialization;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.VMI3ChangeReporterProvider
{
    [XmlRoot("VMICRConfiguration", Namespace = null, IsNullable = false)]
    public class VMICRConfiguration : MailRecipientsProvider
    {
        public string VM_UserName { get; set; }

        /// <summary>The password, as AD_Utils.EncodeString keeps it.</summary>
        public string VM_UserPass { get; set; }

        /// <summary>The VirtualCenter server: the managed object's name.</summary>
        public string VM_URL { get; set; }
    }
}
