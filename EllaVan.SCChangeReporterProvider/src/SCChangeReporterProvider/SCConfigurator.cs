/*
 * Binds the generic provider configurator to SCConfiguration and takes its default configuration
 * from a provider string resource.
 */
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.SCChangeReporterProvider
{
    public class SCConfigurator : ProviderConfigurator<SCConfiguration>
    {
        public override string DefaultConfiguration
        {
            get { return ProviderStrings.GetText09(); }
        }
    }
}
