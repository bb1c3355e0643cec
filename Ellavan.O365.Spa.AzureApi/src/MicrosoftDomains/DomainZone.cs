/*
 * Zone suffixes that DomainName joins to the base domain and DomainNameCalculator matches against
 * tenant endings.
 */
namespace Ellavan.O365.Spa.AzureApi.MicrosoftDomains
{
    public static class DomainZone
    {
        public static readonly string Default = "com";
        public static readonly string USA = "us";
        public static readonly string Germany = "de";
        public static readonly string China = "cn";
    }
}
