// Written from its callers (120 ServiceHelper, 114 MailboxPermissionsWorkflowManager): the
// IGraphApiConnectionFactory that opens Microsoft Graph connections (038's GraphApiConnectionFactory
// opens Azure AD Graph ones).
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.MicrosoftGraph
{
    /// <summary>Each call makes a new MsGraphApiConnection for the client, on the cloud's endpoints and the version given to the constructor.</summary>
    public class MsGraphApiConnectionFactory : IGraphApiConnectionFactory
    {
        private readonly GraphApiVersion _version;

        public MsGraphApiConnectionFactory(GraphApiVersion version = GraphApiVersion.MsGraphV1)
        {
            _version = version;
        }

        public MsGraphApiConnection GetGraphApiConnection(IAuthenticatedClient cloudConnection, ApiEndpointConfig apiEndpointConfig)
        {
            return new MsGraphApiConnection(cloudConnection, apiEndpointConfig, _version);
        }

        IGraphApiConnection IGraphApiConnectionFactory.GetGraphApiConnection(IAuthenticatedClient cloudConnection, ApiEndpointConfig apiEndpointConfig)
        {
            return GetGraphApiConnection(cloudConnection, apiEndpointConfig);
        }
    }
}
