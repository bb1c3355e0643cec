/*
 * Checks an Application over a Graph connection and answers with a bool.
 */
using Ellavan.Common.AzureApi.GraphAPI.Models;

namespace Ellavan.Common.AzureApi.GraphApi
{
    public interface IApplicationAuthorizationManager
    {
        bool Verify(IGraphApiConnection connection, Application app);
    }
}
