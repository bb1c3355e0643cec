namespace Ellavan.Common.Powershell.Exchange
{
    /// <summary>
    /// Microsoft's public Exchange Online endpoint, used when no national-cloud endpoint is given.
    /// </summary>
    internal static class Constants
    {
        public const string ExchangeOnlineEndpoint = "https://outlook.office365.com";

        public const string ExchangeOnlinePowerShellPath = "/powershell-liveid/";

        public const string Uri = ExchangeOnlineEndpoint + ExchangeOnlinePowerShellPath;

        public const string EntraId_Audience = ExchangeOnlineEndpoint;
    }
}
