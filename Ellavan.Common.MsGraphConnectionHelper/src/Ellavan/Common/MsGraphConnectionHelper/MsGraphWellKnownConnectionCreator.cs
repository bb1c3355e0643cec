using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.MicrosoftGraph;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;

using AzureADConnectionFactory = Ellavan.Common.AzureApiHelper.AzureADConnectionFactory;

namespace Ellavan.Common.MsGraphConnectionHelper
{
	/// <summary>
	/// Tries each built-in client identity in turn until one both authenticates and passes
	/// verification for the given user.
	/// </summary>
	public class MsGraphWellKnownConnectionCreator
	{
		private readonly IConnectionCreator creator;
		private readonly IGraphApiConnectionFactory graphConnectionFactory;
		private readonly AzureAd.ApiEndpointConfig apiEndpointConfig;

		public MsGraphWellKnownConnectionCreator(IGraphApiConnectionFactory graphConnectionFactory, AzureAd.ApiEndpointConfig apiEndpointConfig, IConnectionCreator creator = null)
		{
			this.graphConnectionFactory = graphConnectionFactory;
			// When no creator is supplied, a MsGraphConnectionCreator is built from the same
			// endpoint config used for Graph calls.
			this.creator = creator ?? new MsGraphConnectionCreator(apiEndpointConfig);
			this.apiEndpointConfig = apiEndpointConfig;
		}

		/// <summary>
		/// Returns false only when every client identity failed with a non-critical error; role and
		/// critical failures are rethrown instead.
		/// </summary>
		public bool TryGetWellKnownConnection(string userName, SecureString userPwd, bool checkAdminRole, out IAuthenticatedClient cloudConnection)
		{
			cloudConnection = null;
			foreach (var clientId in AzureADConnectionFactory.WellKnownConnectionUtils.InternalClientIDs)
			{
				Trace.TraceInformation($"GetWellKnownConnectionCreaterMgmtAPIClientId-{clientId}");
				try
				{
					// The tenant is taken from the user name, so it is the same for every client
					// identity tried.
					string tenant = TenantUtils.ExctractTenantFromUserName(userName);
					var authenticatedClient = this.creator.CreateConnection(tenant, clientId, userPwd, userName);
					var graphApiConnection = this.graphConnectionFactory.GetGraphApiConnection(authenticatedClient, this.apiEndpointConfig);
					if (checkAdminRole)
					{
						// Admin mode checks the role through a MsGraphApiConnection built here
						// rather than the factory connection.
						VerifyApiRoleAdministrator(new MsGraphApiConnection(authenticatedClient, this.apiEndpointConfig), userName);
					}
					else
					{
						var verifier = new ConnectionVerifier();
						verifier.Verify(graphApiConnection, clientId);
					}

					Trace.TraceInformation($"GetWellKnownConnectionCreaterSuccessed connetion api from ClientId[{clientId}], username [{userName}");
					cloudConnection = authenticatedClient;

					return true;
				}
				catch (Exception e)
				{
					// Role failures stop the search, because trying another client identity would
					// not change the user's roles.
					if (e is AzureADConnectionFactory.UserNotGlobalAdminException)
					{
						throw;
					}
					else if (e is AzureADConnectionFactory.UserCanNotCreateAppsException)
					{
						throw;
					}
					var authEx = e as AzureAd.Authentication.GraphAPIAuthException;
					// Critical errors end the search at once; any other failure moves on to the
					// next client identity.
					if (AzureADConnectionFactory.ConnectionFactoryErrorHelper.IsCriticalException(e))
					{
						if (authEx != null)
						{
							Trace.TraceInformation("GetWellKnownConnectionCreater Fail get connetion api from ClientId[" + clientId + "], errorId[" + authEx.ErrorCode);
							Trace.TraceInformation("GetWellKnownConnectionCreater errorId[" + authEx.ErrorCode);
							Trace.TraceInformation("GetWellKnownConnectionCreater Message[" + authEx.Message);
						}
						throw;
					}

					Trace.TraceInformation("GetWellKnownConnectionCreater Fail get connetion api from ClientId[" + clientId);
					Trace.TraceInformation("GetWellKnownConnection continue search.");
					continue;
				}
			}

			return false;
		}

		/// <summary>
		/// Succeeds if the user holds every role matched by any one of the candidate names;
		/// otherwise throws UserCanNotCreateAppsException.
		/// </summary>
		private static void VerifyApiRoleAdministrator(MsGraphApiConnection graphConnection, string userName)
		{
			var checkedNames = new List<string>
			{
				"Global Administrators",
				"Global Administrator (company administrator)",
				"Global Administrator"
			};
			var userRoles = MsGraphRoleManager.GetUserRoles(graphConnection, userName);
			var roles = MsGraphRoleManager.GetAllRoles(graphConnection);
			foreach (var name in checkedNames)
			{
				// Names are split on commas, so one entry may list several display names; matching
				// ignores case.
				var identifiedRoles = roles.Where(r => name.Split(',').Contains(r.displayName, StringComparer.OrdinalIgnoreCase)).ToList();
				if (MsGraphRoleManager.CheckAllRoles(userRoles, identifiedRoles)) return;
			}

			Trace.TraceInformation("GetWellKnownConnectionCreaterUser is not a global administrator >>> throw UserNotGlobalAdminException");
			throw new AzureADConnectionFactory.UserCanNotCreateAppsException(userName);
		}
	}
}
