/*
 * Treats a connection as authorized when it can list application objects; enumerating to the first
 * result lets any failure reach the caller as an exception.
 */
using System.Linq;
using Ellavan.Common.AzureApi;
using Ellavan.Common.MicrosoftGraph;

using MsGraphDataModel = Ellavan.Common.MicrosoftGraph.MsGraphDataModel;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public class ConnectionVerifier : IApplicationAuthorizationVerifier
    {
        public void Verify(IGraphApiConnection connection, string appId)
        {
            _ = new MsGraphObjectsApi<MsGraphDataModel.MsGraphApplication>().GetAll(connection).Any();
        }
    }
}
