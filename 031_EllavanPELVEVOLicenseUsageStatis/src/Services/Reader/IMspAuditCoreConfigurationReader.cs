using Ellavan.Infrastructure;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.XmlConfigurator;
using ConfigServer = Ellavan.Infrastructure.ConfigurationClient;
namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Reader
{
    internal interface IMspAuditCoreConfigurationReader
    {
        /// <summary>
        /// The method returns the custom instance identifier from configuration file, which is related to MSP environment,
        /// LicenseUsageStatisticsSender executed from.
        /// </summary>
        /// <returns>Custom instance identifier.</returns>
        string ReadCustomInstanceIdentifier();
    }
}
