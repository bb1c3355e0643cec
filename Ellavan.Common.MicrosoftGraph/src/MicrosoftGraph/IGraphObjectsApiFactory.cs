/*
 * Declares two factory steps: building a Graph API connection from a client, an endpoint
 * configuration and an API version, then building a typed objects API over such a connection.
 */
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureAd;

namespace Ellavan.Common.MicrosoftGraph
{
    public interface IGraphObjectsApiFactory
    {
        IGraphObjectsApi<T> CreateGraphObjectsApi<T>(IGraphApiConnection connection) where T : IGraphObject;
        
        IGraphApiConnection CreateGraphApiConnection(
            IAuthenticatedClient authenticatedClient,
            ApiEndpointConfig msGraphApiEndpointReader,
            GraphApiVersion version);
    }
}
