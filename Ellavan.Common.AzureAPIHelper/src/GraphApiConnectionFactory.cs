// Written from its callers (ApplicationFactory, ConnectionFactory; 111): the IGraphApiConnectionFactory
// that opens Azure AD Graph connections.
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.GraphApi;
using GraphApiVersion = Ellavan.Common.AzureApi.Common.GraphApiVersion;

namespace Ellavan.Common.AzureApiHelper
{
    /// <summary>
    /// Each call makes a new GraphApiConnection for the client, on the cloud's endpoints and the
    /// version given to the constructor.
    /// </summary>
    public class GraphApiConnectionFactory : IGraphApiConnectionFactory
    {
        private readonly GraphApiVersion _version;

        public GraphApiConnectionFactory(GraphApiVersion version = GraphApiConnection.DefaultGraphApiVersion)
        {
            _version = version;
        }

        public IGraphApiConnection GetGraphApiConnection(IAuthenticatedClient cloudConnection, ApiEndpointConfig apiEndpointConfig)
        {
            return new GraphApiConnection(cloudConnection, apiEndpointConfig, _version);
        }
    }
}
