/*
 * Hands out the SharePoint management data and configuration services, each inside a
 * CustomResourceWrapper, plus a Teams search service. It also serves as the creation policy for
 * both wrapped service types.
 */
using Ellavan.Common.AzureApi;
using Ellavan.O365.SharePoint.Interfaces;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core.Teams;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Core.Services
{
    public interface ISharePointServiceProvider : ICreationPolicy<CustomResourceWrapper<IManagementDataService>>, ICreationPolicy<CustomResourceWrapper<IConfigurationService>>
    {
        CustomResourceWrapper<IManagementDataService> GetDataService();
        CustomResourceWrapper<IConfigurationService> GetConfigurationService();
        ITeamsSearchService GetTeamsSearchService();
    }
}
