/*
 * Slash-separated node paths locating license info, license usage and product license state
 * settings.
 */
namespace Ellavan.Common.AuditCore.ConfigurationServer
{
    public static class Constants
    {
        public static readonly string LicensesNodePath = "LicenseInfo"; public static readonly string LicenseUsagePath = "LicenseInfo/General/LicenseUsage"; public static readonly string ProductLicenseState = "Settings/ProductLicenseState";
    }
}
