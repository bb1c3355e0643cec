/*
 * Binds FSConfiguration to the generic ProviderConfigurator and supplies the resource-held text
 * used as the default configuration.
 */
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib;

namespace EllaVan.FSChangeReporterProvider
{
    public class FSConfigurator : ProviderConfigurator<FSConfiguration>
    {
        #region ---------------------  Public methods  -----------------------

        public override string DefaultConfiguration =>  AppResources.ResourceString13();
        #endregion
    }
}
