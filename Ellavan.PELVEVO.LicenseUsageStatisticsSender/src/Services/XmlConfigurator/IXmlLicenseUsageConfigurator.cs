/*
 * Contract for serializing a license usage configuration into an XML string.
 */
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models.Xml;
namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.XmlConfigurator
{
    internal interface IXmlLicenseUsageConfigurator
    {
        string ConvertTo(LicenseUsageConfiguration configuration);
    }
}
