/*
 * Account domain names built from one base domain joined to each zone. For example, "windows.net"
 * with zone "us" gives "windows.net.us".
 */
namespace Ellavan.O365.Spa.AzureApi.MicrosoftDomains
{
    public static class DomainName
    {
        /// <summary>
        /// Declared before the fields that read it, because static initializers run in text order.
        /// </summary>
        private static readonly string baseDomain = "windows.net";

        public static readonly string DefaultAccountDomain = $"{GetBaseDomain()}.{DomainZone.Default}";

        public static readonly string UsaAccountDomain = $"{GetBaseDomain()}.{DomainZone.USA}";

        public static readonly string GermanyAccountDomain = $"{GetBaseDomain()}.{DomainZone.Germany}";

        public static readonly string ChinaAccountDomain = $"{GetBaseDomain()}.{DomainZone.China}";

        private static string GetBaseDomain()
        {
            return baseDomain;
        }
    }
}
