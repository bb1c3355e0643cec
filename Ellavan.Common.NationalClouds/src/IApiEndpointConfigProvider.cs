/// <summary>
/// Contract that supplies an ApiEndpointConfig from the Ellavan AzureAd namespace on request.
/// </summary>
internal interface IApiEndpointConfigProvider
{
    Ellavan.Common.AzureAd.ApiEndpointConfig GetApiEndpointConfig();
}
