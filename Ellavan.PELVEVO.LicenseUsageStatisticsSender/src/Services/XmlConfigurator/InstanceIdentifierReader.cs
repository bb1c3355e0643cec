/*
 * Supplies the identifier for this instance. It prefers the installation identifier and falls back
 * to InstanceIdAccessor.CheckInstanceIdentifier when that identifier is null or empty.
 */
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.XmlConfigurator
{
    internal sealed class InstanceIdentifierReader : IInstanceIdentifierReader
    {
        private readonly IConfigurationAccessor _configurationAccessor;

        public InstanceIdentifierReader(IConfigurationAccessor configurationAccessor)
        {
            _configurationAccessor = configurationAccessor;
        }

        public string Read()
        {
            var installId = InstallIdentityConfigurationReader.ReadInstallIdentifier();

            if (string.IsNullOrEmpty(installId))
            {
                return InstanceIdAccessor.CheckInstanceIdentifier(
                    _configurationAccessor);
            }

            return installId;
        }
    }
}
