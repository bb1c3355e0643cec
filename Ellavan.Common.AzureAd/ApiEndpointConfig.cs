// Written from its callers: the endpoints of one (national) cloud, filled by
// Ellavan.Common.NationalClouds (AzureAdEndpointBuilder, DefaultEndpointConfigBuilder).
namespace Ellavan.Common.AzureAd
{
    /// <summary>
    /// The service endpoints and permissions of the cloud a tenant lives in.
    /// </summary>
    public class ApiEndpointConfig
    {
        public string AzureADAuthenticationEndpoint { get; set; }

        public string AzureADGraphEndpoint { get; set; }

        public string MicrosoftGraphEndpoint { get; set; }

        public string ManagementActivityAPIEndpoint { get; set; }

        public string ExchangeOnlinePowerShellEndpoint { get; set; }

        public string SharepointDomain { get; set; }

        public string ServiceEndpointsDomain { get; set; }

        /// <summary>
        /// True when the endpoints came from a custom template file rather than the built-in one.
        /// </summary>
        public bool HasCustomTemplate { get; set; }

        /// <summary>
        /// True when national cloud templates are in use for this instance.
        /// </summary>
        public bool HasNationalCloudTemplate { get; set; }

        public ApiEndpointPermissions Permissions { get; set; }
    }
}
