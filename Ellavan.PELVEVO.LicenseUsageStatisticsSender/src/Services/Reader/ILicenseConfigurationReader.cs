/*
 * Contract for reading the license usage configuration that is later turned into XML.
 */
using EllaVan.ChangeReporterConfigurator;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Reader
{
    internal interface ILicenseConfigurationReader
    {
        LicenseUsageConfiguration GetConfiguration();
    }
}
