// Part of EllaVan.ChangeReporterSnapIn, missing from the tree and written from its caller (164 VMware
// VI3 provider's wizard page, which reads it from its wizard form's WizardSharedData property): what
// the console's new-managed-object wizard shares with the providers' pages.
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.ChangeReporterSnapIn
{
    public class WizardSharedData
    {
        /// <summary>The managed object the wizard creates.</summary>
        public ManagedObject ManagedObject { get; set; }
    }
}
