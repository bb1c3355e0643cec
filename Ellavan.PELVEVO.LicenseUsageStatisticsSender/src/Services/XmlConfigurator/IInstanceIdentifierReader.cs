/*
 * Contract for reading the identifier of the current instance.
 */
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors;
namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.XmlConfigurator
{
    internal interface IInstanceIdentifierReader
    {
        string Read();
    }
}
