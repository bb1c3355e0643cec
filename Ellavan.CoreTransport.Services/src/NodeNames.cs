namespace Ellavan.CoreTransport.Services
{
    /// <summary>
    /// Names of the service configuration nodes and attributes that CommonServiceConfigurationProvider
    /// reads (EllavanAuditConnector\CommonServiceConfiguration\Settings). Written from that caller;
    /// the original is not in the tree.
    /// </summary>
    internal static class NodeNames
    {
        public const string CommonServiceConfiguration = "CommonServiceConfiguration";

        public const string Settings = "Settings";

        public const string Enabled = "Enabled";

        public const string ExpirationTime = "ExpirationTime";
    }
}
