/*
 * Installs, updates, verifies and finds Azure applications from metadata; it takes the concrete
 * GraphApiConnection rather than the IGraphApiConnection interface.
 */
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.GraphAPI.Models;

namespace Ellavan.Common.AzureApi.GraphApi
{
    public interface IApplicationInstaller
    {
        Application InstallAndUpdate(GraphApiConnection connection, IApplicationMetadata addData);
        void VerifyAndUpdate(GraphApiConnection gConn, Application app, IApplicationMetadata crtSource);
        Application SearchAppByUri(GraphApiConnection connection, IApplicationMetadata appData);
    }
}
