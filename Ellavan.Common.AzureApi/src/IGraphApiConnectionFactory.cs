/*
 * Builds an IGraphApiConnection from an authenticated client and an API endpoint configuration.
 */
using Ellavan.Common.AzureAd;

namespace Ellavan.Common.AzureApi
{
    public interface IGraphApiConnectionFactory
    {
        IGraphApiConnection GetGraphApiConnection(IAuthenticatedClient cloudConnection, ApiEndpointConfig apiEndpointConfig);
    }
}
