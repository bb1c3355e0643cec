/*
 * Builds an authenticated Azure AD client from a user name and password, working out which tenant
 * and application id the user should sign in with. The public overloads turn a plain password into
 * a SecureString and choose a connection creator, then pass everything to one private method that
 * runs under a process-wide lock. That method first tries a tenant and app pair from an in-memory
 * cache. Otherwise it reads a file cache, gets a well-known connection from a well-known creator
 * or a PowerShell-provisioned service principal, checks that required service principals exist,
 * verifies the native application and updates both caches. Some failures are rethrown with
 * localized messages, and a denied auth request triggers an admin consent request before
 * rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Security;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphAPI.Models;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.GraphApi.Helpers;
using Ellavan.Common.AzureApi.Resources;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureAd.Authentication;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    /// <summary>
    /// Marked obsolete, so callers get a compiler warning; the behaviour is unchanged.
    /// </summary>
    [Obsolete]
    public class ConnectionFactory
    {
        /// <summary>
        /// Maps a Graph auth error code to a localized message; only codes listed here are
        /// translated, and any other GraphAPIAuthException is rethrown unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> LocalizedExceptionTexts =
            new Dictionary<string, string> {
                { "AADSTS70002", Resource.IntegratedAuthNotSupported },
                };

        /// <summary>
        /// Static lock object, so every call in the process, for any user, runs the cache lookup
        /// and provisioning one at a time.
        /// </summary>
        private static readonly object sync = new object();
        /// <summary>
        /// One shared factory, used for every Graph connection this class builds and passed on to
        /// the well-known creator, the access waits and the consent helper.
        /// </summary>
        private static readonly IGraphApiConnectionFactory connectionFactory = new GraphApiConnectionFactory(); 
        
        public static IAuthenticatedClient CreateCloudConnection(
            string userName, 
            string userPwd,
            bool useAuthCache,
            IAzureApplicationCreationSource source,
            ApiEndpointConfig apiEndpointConfig,
            string cacheFile = null, 
            bool native = true,
            bool memoryCache = false)
        {
            // This overload alone uses the GUI connection creator, built from the useAuthCache
            // flag; the other overloads use a plain ConnectionCreator.
            IConnectionCreator cloudConnectoionCreator = ConnectionCreatorUtils.GetGUIConnectionCreator(useAuthCache, apiEndpointConfig);
            return CreateCloudConnection(userName, SecureStringServices.StringToSecureString(userPwd), source, cloudConnectoionCreator, apiEndpointConfig, cacheFile, native, memoryCache);
        }

        public static IAuthenticatedClient CreateCloudConnection(
			string userName,
			string userPwd,
			IAzureApplicationCreationSource source,
            ApiEndpointConfig apiEndpointConfig,
			string cacheFile = null,
			bool native = true,
			bool memoryCache = false)
		{
			return CreateCloudConnection(userName, SecureStringServices.StringToSecureString(userPwd), source, apiEndpointConfig, cacheFile, native, memoryCache);
		}

		public static IAuthenticatedClient CreateCloudConnection(string userName, SecureString userPwd, IAzureApplicationCreationSource source, ApiEndpointConfig apiEndpointConfig, string cacheFile = null, bool native = true, bool memoryCache = false)
        {
			// Builds a ConnectionCreator with no second argument and the literal 60, then hands
			// off to the private overload.
			return CreateCloudConnection(userName, userPwd, source, new ConnectionCreator(apiEndpointConfig, null, 60), apiEndpointConfig, cacheFile, native, memoryCache);
		}

		private static IAuthenticatedClient CreateCloudConnection(
			string userName,
			SecureString userPwd,
			IAzureApplicationCreationSource source,
			IConnectionCreator connectionCreator,
			ApiEndpointConfig apiEndpointConfig,
			string cacheFile = null,
            bool native = true,
			bool memoryCache = false)
        {
            Application app;
			string tenantId = null;
			string appId = null;

            try
            {
			    // Holding the lock across the network calls keeps cache reads and writes
			    // consistent, but any waits inside block all other callers until this call
			    // finishes.
			    lock (sync)
			    {
                    bool cacheValid = false;

                    if (memoryCache)
                    {
                        // A cache hit is trusted only if a test connection with the cached tenant
                        // and app succeeds; otherwise the code falls through to full resolution.
                        if (TenantInfoMemoryCache.TryGetInfoFromCache(userName, source, out tenantId, out appId))
                        {
                            var con = connectionCreator.CreateConnection(tenantId, appId, userPwd, userName);
                            cacheValid = ConnectionTestUtils.TestConnection(
                                connectionFactory.GetGraphApiConnection(con, apiEndpointConfig),
                                false
                            );
                        }
                        
                    }
              
                    if (cacheValid)
			        {
				        Trace.TraceInformation($"{nameof(ConnectionFactory)}::{nameof(CreateCloudConnection)} : Using cache token : appId: " + appId);
			        }
			        else
			        {
				        Trace.TraceInformation($"{nameof(ConnectionFactory)}::{nameof(CreateCloudConnection)} : No valid token cached.");
				
                        #region read cacheFile			
				        string nativeAppId = null;
				        app = null;
                        bool usePowershellOnly = false;
					

					    // The file cache may supply a native app id, a tenant id and a flag that
					    // forces the PowerShell route; if no record is read, all three keep their
					    // defaults.
					    if (FileCacheUtils.TryReadFileCache(cacheFile, userName, source, ref nativeAppId, ref tenantId, ref usePowershellOnly))
				        {
					        Trace.TraceInformation($"{nameof(ConnectionFactory)}::{nameof(CreateCloudConnection)} : Trying to use native app from file cache.");

					        try
					        {
                                var con = connectionCreator.CreateConnection(tenantId, nativeAppId, userPwd, userName);
                                app = ApplicationHelper.GetByAppId(
                                    connectionFactory.GetGraphApiConnection(con, apiEndpointConfig),
                                    nativeAppId);
					        }
					        catch (WebException wex)
					        {
						        Trace.TraceInformation($"{nameof(ConnectionFactory)}::{nameof(CreateCloudConnection)} : Unable to connect specified app : " + ConnectionFactoryErrorHelper.GetWebExceptionText(wex));

                                nativeAppId = null;
                                tenantId = null;
                                app = null;
                            }
					        catch (Exception ex)
					        {
                                nativeAppId = null;
                                tenantId = null;
                                app = null;
                                Trace.TraceInformation($"{nameof(ConnectionFactory)}::{nameof(CreateCloudConnection)} : Unable to connect specified app : " + ex.ToString());
					        }                      
                        }
                        #endregion
                        

					    #region Try to get well known connection (daemon or powershell in powershell mode)
					    var wellKnownConnectionCreator = new WellKnownConnectionCreator(connectionFactory, apiEndpointConfig, connectionCreator);

				        Trace.TraceInformation($"{nameof(ConnectionFactory)}::{nameof(CreateCloudConnection)} : Dirty hack #1 : Checking well known connection (service principal or powershell)");

				        IAuthenticatedClient wellKnownCon = null;
                        bool syncAppFlags = false;

                        // The PowerShell route is taken when the file cache requested it or when
                        // the well-known creator returns no connection; syncAppFlags is always
                        // false here.
                        if (usePowershellOnly == true ||!wellKnownConnectionCreator.TryGetWellKnownConnection(userName, userPwd, syncAppFlags, out wellKnownCon))
				        {
                            // Passing true means GetPowerShellConnection throws instead of
                            // returning null when no service principal is available.
                            wellKnownCon = GetPowerShellConnection(userName, userPwd, true, connectionCreator, apiEndpointConfig);

					        if (wellKnownCon == null)
					        {
						        Trace.TraceError($"{nameof(ConnectionFactory)}::{nameof(CreateCloudConnection)} : Daemon connection is not available");
						        throw new Exception(AzureAPIResources.AzureUnexpectedError);
					        }
				        }
					    #endregion

				        // Throws unless the required service principals can be read through the
				        // well-known connection.
				        CheckWellKnownConnectionAvailability(connectionFactory.GetGraphApiConnection(wellKnownCon, apiEndpointConfig));
                          

				        // Only when neither cache gave a tenant is the tenant of the well-known
				        // connection used.
				        if (string.IsNullOrEmpty(tenantId))
					        tenantId = wellKnownCon.TenantId;

				        Trace.TraceInformation($"{nameof(ConnectionFactory)}::{nameof(CreateCloudConnection)} : Verifying integrated connector app...");
				        // Verification runs as the well-known identity over Azure AD Graph 1.6; it
				        // receives the app id read from the file cache, or null when none was
				        // found or it was cleared.
				        app = AzureADApplicationInstaller.VerifyNativeApplicationForMO(new GraphApiConnection(wellKnownCon, apiEndpointConfig, Ellavan.Common.AzureApi.Common.GraphApiVersion.AzureAdGraphV16),
						        app?.appId, source);

				        if (app != null)
				        {
					        var con = connectionCreator.CreateConnection(tenantId, app.appId, userPwd, userName);
					        // Blocks until the user credentials can reach the verified app, so the
					        // test below does not fail early.
					        ConnectionTestUtils.WaitForAccess(con, connectionFactory, 900, 5, apiEndpointConfig);
                        }

				        appId = app?.appId;

                        if(memoryCache)
                            TenantInfoMemoryCache.PutInfoToCache(userName, source, tenantId, appId);

					    // The file cache is written even when appId is null.
					    FileCacheUtils.UpdateFileCacheRecord(cacheFile, userName, tenantId, appId, source);
				    }

			        // With no app id the lock is released and the method falls through to the
			        // generic error at the end.
			        if (!string.IsNullOrEmpty(appId))
			        {
				        var cloudApi = connectionCreator.CreateConnection(tenantId, appId, userPwd, userName);
				        // Called with true, unlike the memory-cache check, before the connection
				        // is returned to the caller.
				        ConnectionTestUtils.TestConnection(connectionFactory.GetGraphApiConnection(cloudApi, apiEndpointConfig), true);

                        return cloudApi;
                    }
			    }
            }
            catch (GraphAPIAuthException gaex)
            {
                // A known error code is swapped for its localized text; the new exception does not
                // keep the original as its inner exception.
                if (!string.IsNullOrEmpty(gaex.ErrorCode) && LocalizedExceptionTexts.ContainsKey(gaex.ErrorCode))
                    throw new Exception(LocalizedExceptionTexts[gaex.ErrorCode]);
                throw;
            }
            catch (WebException wex)
            {
                // When the request was denied for authorization, an admin consent request is made
                // with the same user credentials before the original exception is rethrown.
                if (ConnectionFactoryErrorHelper.CheckIfAuthRequestDenied(wex))
                    ConsentHelper.RequestAdminConsent(connectionFactory, connectionCreator, userName, userPwd, apiEndpointConfig);
                throw;
            }
            catch (TimeoutException)
            {
                // Replaces the timeout with a new one that carries a localized message.
                throw new TimeoutException(AzureAPIResources.TeimoutError);
            }

            Trace.TraceError($"{nameof(ConnectionFactory)}::{nameof(CreateCloudConnection)} : Daemon connection is not available");
            throw new Exception(AzureAPIResources.AzureUnexpectedError);
		}

        private static IAuthenticatedClient GetPowerShellConnection(
            string userName,
            SecureString userPwd,
            bool throwException,
            IConnectionCreator connectionCreator,
            ApiEndpointConfig apiEndpointConfig)
        {
            // Asks the PowerShell helper for a service principal, passing throwException through.
            var prereqs = PowershellAzureAdHelper.GetServicePrincipalInPowershell(userName, userPwd, throwException);

            if (!string.IsNullOrEmpty(prereqs?.serviceAppId))
            {
                Trace.TraceInformation("ConnectionFactory.CreateCloudConnection() : Powershell helper returned service principal with app id = " + prereqs.serviceAppId);
                // The service principal password is derived from an SPN built from the tenant id
                // that PowerShell returned; new Guid throws if that id is not a GUID.
                var spPass = ServicePrincipalSecurityHelper.CreateServicePrincipalPassword(ServicePrincipalSecurityHelper.CreateServiceSpn(new Guid(prereqs.tenantId)));
                // The tenant is taken from the user name, not from the PowerShell result, and no
                // user name is passed because the connection signs in as the service principal.
                var wellKnownCon = connectionCreator.CreateConnection(
                    TenantUtils.ExctractTenantFromUserName(userName),
                    prereqs.serviceAppId,
                    SecureStringServices.StringToSecureString(spPass),
                    null
                );
                Trace.TraceInformation("ConnectionFactory.CreateCloudConnection() : Try to access to service app permissions...");
                // Blocks until the service principal's permissions can be used through the shared
                // factory.
                ConnectionTestUtils.WaitForAccess(wellKnownCon, connectionFactory, 900, 5, apiEndpointConfig);

                Trace.TraceInformation("ConnectionFactory.CreateCloudConnection() : Service app permissions are available.");
                return wellKnownCon;
            }

            Trace.TraceInformation("ConnectionFactory.CreateCloudConnection() : App permissions are no ready or Powershell helper cannot create connection...");
            if (throwException)
            {
                Trace.TraceError($"ConnectionFactory.CreateCloudConnection() : Cannot get connection...");
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up two well-known service principals by app id; any lookup error is swallowed and
        /// handled like a missing principal.
        /// </summary>
        private static void CheckWellKnownConnectionAvailability(IGraphApiConnection con)
        {
			Ellavan.Common.AzureApi.GraphApi.Models.ServicePrincipal servicePrincipalApp = null;

			try
            {
                var daemonServicePrincipal = ServicePrincipalHelper.GetByAppId(con, GraphApiConstants.ManagementAPIid);
                servicePrincipalApp = daemonServicePrincipal;
            }
            catch (Exception) {}

            // Failing to find the management API principal produces its own specific error
            // message.
            if(servicePrincipalApp == null)
                throw new Exception(AzureApiHelperRes.ErrorNoManagementApi);


            try
            {
                var daemonServicePrincipal = ServicePrincipalHelper.GetByAppId(con, GraphApiConstants.AzureADid);
                servicePrincipalApp = daemonServicePrincipal;
            }
            catch (Exception) {}

            if (servicePrincipalApp == null)
            {
                Trace.TraceError($"{nameof(ConnectionFactory)}::{nameof(CheckWellKnownConnectionAvailability)} : " +
                    "Well known servie principals are not found. Daemon's app register probably does not have permission to create them.");
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }
        }
    }
}
