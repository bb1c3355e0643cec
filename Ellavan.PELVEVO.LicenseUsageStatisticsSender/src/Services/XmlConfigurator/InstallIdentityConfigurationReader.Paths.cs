using Ellavan.PELVEVO.Helper;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.XmlConfigurator
{
    /// <summary>
    /// The other half of the reader: where the installation identity stands (032 ConfigStorePaths).
    /// </summary>
    internal static partial class InstallIdentityConfigurationReader
    {
        private const string InstallIdentifierKeyPath = ConfigStorePaths.InstallIdentityRootNodePath;
        private const string InstallIdintifierKeyName = ConfigStorePaths.InstallIdAttribute;
    }
}
