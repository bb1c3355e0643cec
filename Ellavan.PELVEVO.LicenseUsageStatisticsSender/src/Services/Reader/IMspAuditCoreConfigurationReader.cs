using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.XmlConfigurator;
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
