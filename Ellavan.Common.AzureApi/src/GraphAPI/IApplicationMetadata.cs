/*
 * Extends the application creation source with an application type and authorization managers.
 */
using System.Collections.Generic;

namespace Ellavan.Common.AzureApi.GraphApi
{
    public interface IApplicationMetadata : IAzureApplicationCreationSource
    {
        ApplicationType GetApplicationType();
        IEnumerable<IApplicationAuthorizationManager> GetAuthorizationManagers();
    }
}
