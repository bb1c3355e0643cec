/*
 * A Teams search service that does nothing: BeginRefresh and GetTeamInfo return null and every
 * other member is empty, so callers must cope with a null async result and null team info.
 */
using System;

using Common.Logging;

using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.GroupMembers;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Core.Teams
{
	public class EmptySearchService : ITeamsSearchService, IDisposable
	{
		public IAsyncResult BeginRefresh()
		{
			return null;
		}

		/// <summary>
		/// Accepts any argument, including the null that BeginRefresh returns.
		/// </summary>
		public void EndRefresh(IAsyncResult asyncResult)
		{
		}

		public TeamInfo GetTeamInfo(string siteUrl, DateTime time)
		{
			return null;
		}

		public void Update(IAuthenticatedClient connection, ICertificate certificate, ApiEndpointConfig apiConfig, IManagedObjectConfiguration configuration)
		{
		}

		public void Dispose()
		{
		}

		public void LogTeamsInfos()
		{
		}
	}
}
