/*
 * Declares a disposable Teams lookup. Update supplies the connection, certificate, endpoint and
 * configuration, and GetTeamInfo finds a team by site URL at a given time.
 */
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.GroupMembers;
using System;

namespace Ellavan.O365.Spa.Core.Teams
{
    public interface ITeamsSearchService : IDisposable
    {
        void Update(IAuthenticatedClient connection, ICertificate certificate, ApiEndpointConfig apiConfig, IManagedObjectConfiguration configuration);


        /// <summary>
        /// Refresh follows the Begin/End asynchronous pattern: EndRefresh takes the IAsyncResult
        /// that BeginRefresh returned.
        /// </summary>
        IAsyncResult BeginRefresh();
        void EndRefresh(IAsyncResult asyncResult);
        TeamInfo GetTeamInfo(string siteUrl, DateTime time);
        void LogTeamsInfos();
    }
}
