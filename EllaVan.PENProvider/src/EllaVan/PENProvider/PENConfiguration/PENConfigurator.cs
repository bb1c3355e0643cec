/*
 * Binds PENConfiguration to ProviderConfigurator and supplies its default configuration text from
 * DialogResources.GetDialogText08.
 */
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.PENProvider;

namespace EllaVan.PENProvider.PENConfiguration
{
    public class PENConfigurator : EllaVan.ChangeReporterProviderInterfaces.ProviderConfigurator<PENConfiguration>
    {
        public override string DefaultConfiguration
        {
            get { return DialogResources.GetDialogText08(); }
        }
    }
}
