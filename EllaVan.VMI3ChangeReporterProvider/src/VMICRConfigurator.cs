/*
 * Binds the generic provider configurator to VMICRConfiguration and takes its default
 * configuration text from the provider's resources.
 */
using EllaVanLib;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.VMI3ChangeReporterProvider
{
   public class VMICRConfigurator : ProviderConfigurator<VMICRConfiguration>
   {
       public VMICRConfigurator()
       {
           
       }
       public override string DefaultConfiguration
       {
           get { return Resources.ProviderResource.ProviderDefaultConfiguration; }
       }

    }
}
