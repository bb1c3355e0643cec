/*
 * Builds an ApiEndpointConfig from one entry of the national cloud registry. It loads every
 * registered cloud, picks the one keyed by a resource string, and copies that cloud's seven
 * endpoint and domain values into a new config. It also sets one permission value from a second
 * resource string.
 */
using Ellavan.Common.AzureAd;
using Ellavan.Common.NationalClouds;

internal sealed class DefaultEndpointConfigBuilder : IApiEndpointConfigProvider
{
    public ApiEndpointConfig GetApiEndpointConfig()
    {
        NationalCloudEndpoint selectedCloud;
        var AzureAd = new ApiEndpointConfig { Permissions = new ApiEndpointPermissions() };
        var nationalClouds = new NationalCloudRegistry();
        // The registry dictionary ignores case. A key that is absent makes the indexer throw
        // KeyNotFoundException, and all six clouds are deserialized even though only this one is
        // used.
        var globalCloud = nationalClouds.GetNationalClouds()[ResourceStrings.GetString(-1027377131)];
        selectedCloud = globalCloud;
        AzureAd.Permissions.ExchangeOnlineStateInTimeMailReadPermission = ResourceStrings.GetString(-1027377141);
        AzureAd.AzureADAuthenticationEndpoint = selectedCloud.AzureADAuthenticationEndpoint;
        AzureAd.AzureADGraphEndpoint = selectedCloud.AzureADGraphEndpoint;
        AzureAd.MicrosoftGraphEndpoint = selectedCloud.MicrosoftGraphEndpoint;
        AzureAd.ManagementActivityAPIEndpoint = selectedCloud.ManagementActivityAPIEndpoint;
        AzureAd.ExchangeOnlinePowerShellEndpoint = selectedCloud.ExchangeOnlinePowerShellEndpoint;
        AzureAd.SharepointDomain = selectedCloud.SharepointDomain;
        AzureAd.ServiceEndpointsDomain = selectedCloud.ServiceEndpointsDomain;
        return AzureAd;
    }
}
