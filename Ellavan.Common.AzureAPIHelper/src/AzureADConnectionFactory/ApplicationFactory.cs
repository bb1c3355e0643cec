/*
 * Connects to, or installs, an Azure AD application registration in a tenant through Azure AD
 * Graph 1.6, in two ways. Connect signs in as an existing app with its secret, checks what the app
 * needs, and runs authorization managers on it. CreateCloudConnection signs in as a user, then
 * finds, verifies or installs the app. Each public entry goes through a locking wrapper that runs
 * all work under one static lock and rewrites Graph auth errors and timeouts into resource
 * messages. The user path checks an in-memory cache, then a per-user file cache, then a search by
 * unique URI before it installs, and it writes the tenant and app ids it resolves back to the
 * caches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Security;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.GraphApi.Helpers;
using Ellavan.Common.AzureApi.GraphApi.Models;
using Ellavan.Common.AzureApi.GraphAPI.Models;
using Ellavan.Common.AzureApi.Resources;
using Ellavan.Common.NationalClouds;
using System.Linq;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    /// <summary>
    /// A static class whose only shared state is the static fields below; the lock makes callers in
    /// one process run their connection work one at a time.
    /// </summary>
    [Obsolete]
    public class ApplicationFactory
    {
        /// <summary>
        /// Maps Graph auth error codes to messages. A GraphAPIAuthException whose code is listed
        /// here is rethrown as a plain Exception with the mapped text; any other code propagates
        /// unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> _errorMaps = new Dictionary<string, string>
        {
            { AzureADErrorCodes.UserNotSupported, Resource.IntegratedAuthNotSupported }
        };
        /// <summary>
        /// One lock shared by both the app-secret path and the user path, so a Connect call and a
        /// CreateCloudConnection call cannot overlap.
        /// </summary>
        private static readonly object _operationsSyncRoot = new object();

        /// <summary>
        /// Shared factory pinned to Azure AD Graph 1.6; the user path uses it to turn authenticated
        /// clients into Graph connections and to probe for errors.
        /// </summary>
        private static readonly IGraphApiConnectionFactory _factory =
            new GraphApiConnectionFactory(Ellavan.Common.AzureApi.Common.GraphApiVersion.AzureAdGraphV16);

        /// <summary>
        /// Installer chosen by the metadata's GetApplicationType. A type with no entry here makes
        /// CreateConnection throw the unexpected-error message before any search or install.
        /// </summary>
        private static readonly Dictionary<ApplicationType, IApplicationInstaller> _installers = new Dictionary<ApplicationType, IApplicationInstaller>
        {
            {ApplicationType.Native, new NativeApplicationInstaller()},
            {ApplicationType.Web,new WebApplicationInstaller()}
        };
        /// <summary>
        /// Chosen when the argument's static type is IApplicationMetadata; this path checks the
        /// required application permissions directly.
        /// </summary>
        public static TennantApplication Connect(string tenant, string appId, SecureString appSecret, IApplicationMetadata metadata, ApiEndpointConfig apiEndpointConfig = null)
        {
            return ConnectWithLocking(tenant, appId, appSecret, metadata, apiEndpointConfig);
        }

        /// <summary>
        /// ApplicationMetadata implements IApplicationMetadata, so C# overload resolution prefers
        /// this overload for any argument typed as ApplicationMetadata or a subclass, and such
        /// callers get the requirement-verifier path instead of the permission check.
        /// </summary>
        public static TennantApplication Connect(string tenant, string appId, SecureString appSecret, ApplicationMetadata metadata, ApiEndpointConfig apiEndpointConfig = null)
        {
            return ConnectWithLocking(tenant, appId, appSecret, metadata, apiEndpointConfig);
        }

        private static TennantApplication ConnectWithLocking(string tenant, string appId, SecureString appSecret, IApplicationMetadata metadata, ApiEndpointConfig apiEndpointConfig)
        {
            try
            {
                // The lock is held for the whole network round trip, so one slow tenant makes
                // every other caller wait.
                lock (_operationsSyncRoot)
                {
                    return ConnectInternal(tenant, appId, appSecret, metadata, apiEndpointConfig);
                }
            }
            catch (WebException)
            {
                // Web errors pass through untouched here, while the user path first probes them
                // for denied authorization.
                throw;
            }
            catch (GraphAPIAuthException ex)
            {
                if (!string.IsNullOrEmpty(ex.ErrorCode) && _errorMaps.ContainsKey(ex.ErrorCode))
                {
                    throw new Exception(_errorMaps[ex.ErrorCode]);
                }
                throw;
            }
            catch (TimeoutException)
            {
                // Only the message is replaced; the original timeout is not kept as an inner
                // exception.
                throw new TimeoutException(AzureAPIResources.TeimoutError);
            }
        }

        /// <summary>
        /// Same locking and error mapping as the interface overload, but it calls the
        /// ApplicationMetadata version of ConnectInternal.
        /// </summary>
        private static TennantApplication ConnectWithLocking(string tenant, string appId, SecureString appSecret, ApplicationMetadata metadata, ApiEndpointConfig apiEndpointConfig)
        {
            try
            {
                lock (_operationsSyncRoot)
                {
                    return ConnectInternal(tenant, appId, appSecret, metadata, apiEndpointConfig);
                }
            }
            catch (WebException)
            {
                throw;
            }
            catch (GraphAPIAuthException ex)
            {
                if (!string.IsNullOrEmpty(ex.ErrorCode) && _errorMaps.ContainsKey(ex.ErrorCode))
                {
                    throw new Exception(_errorMaps[ex.ErrorCode]);
                }
                throw;
            }
            catch (TimeoutException)
            {
                throw new TimeoutException(AzureAPIResources.TeimoutError);
            }
        }

        /// <summary>
        /// Signs in as the app with its own secret. If the app lacks a required permission it
        /// throws AzureApplicationException. Otherwise every authorization manager is applied and
        /// the app is saved once at the end.
        /// </summary>
        private static TennantApplication ConnectInternal(string tenant, string appId, SecureString appSecret, IApplicationMetadata metadata, ApiEndpointConfig apiEndpointConfig)
        {
            // Runs before any connection is built, so the auth provider, cloud connection and
            // Graph connection all share the config that Validate returns.
            apiEndpointConfig = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);

            CloudConnectionSettings settings = new CloudConnectionSettings(TimeSpan.FromSeconds(60));
            var cloudConnection = new CloudConnection(tenant, appId, new PasswordAuthorizationProvider(tenant, appId, appSecret, apiEndpointConfig), apiEndpointConfig, settings);

            GraphApiConnection connection = new GraphApiConnection(cloudConnection, apiEndpointConfig, Ellavan.Common.AzureApi.Common.GraphApiVersion.AzureAdGraphV16);
            ApplicationWrapper application = new ApplicationWrapper(connection, appId);

            // GetRequiredApplicationPermissions is called again below to build the message, so the
            // metadata must return the same list on both calls.
            if (!application.CheckApplicationPermissions(metadata.GetRequiredApplicationPermissions()))
            {
                string errorMessage = string.Empty;
                try
                {
                    List<string> err = new List<string>();
                    // Each pair becomes the service principal name for its key, a colon, then its
                    // value; the entries are then joined with ", " into the message.
                    foreach (KeyValuePair<string, string> item in metadata.GetRequiredApplicationPermissions())
                    {
                        err.Add($"{ServicePrincipalHelper.GetServicePrincipalName(item.Key)}:{item.Value}");
                    }
                    errorMessage = string.Format(Resource.AzureInsufficientPermissionsError, appId, string.Join(", ", err));
                }
                catch
                {
                    // If any step of building the detailed list throws, the error falls back to a
                    // generic message that names only the app id.
                    throw new AzureApplicationException(string.Format(Resource.AzureInsufficientPermissionsCommonError, appId));
                }
                // Thrown outside the try, so the detailed error is not swallowed by the fallback
                // catch above.
                throw new AzureApplicationException(errorMessage);
            }

            foreach (var manager in metadata.GetAuthorizationManagers())
            {
                // Authorize may change the wrapper and set Updated; Update runs once after all
                // managers, so several changes cost a single write.
                application.Authorize(manager);
            }
            if (application.Updated)
            {
                application.Update();
            }

            return new TennantApplication(connection.Tenant, application.Application);
        }

        /// <summary>
        /// Same flow as the interface version, but each requirement verifier gets the raw cloud
        /// connection and the app id. Its result is not inspected, so a verifier can stop the
        /// connect only by throwing. This happens before any authorization change, so a failed
        /// requirement leaves the app untouched.
        /// </summary>
        private static TennantApplication ConnectInternal(string tenant, string appId, SecureString appSecret, ApplicationMetadata metadata, ApiEndpointConfig apiEndpointConfig)
        {
            apiEndpointConfig = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);

            var cloudConnection = new CloudConnection(tenant, appId, new PasswordAuthorizationProvider(tenant, appId, appSecret, apiEndpointConfig), apiEndpointConfig, new CloudConnectionSettings(TimeSpan.FromSeconds(60)));

            GraphApiConnection connection = new GraphApiConnection(cloudConnection, apiEndpointConfig, Ellavan.Common.AzureApi.Common.GraphApiVersion.AzureAdGraphV16);
            ApplicationWrapper application = new ApplicationWrapper(connection, appId);

            foreach (var reqVerifier in metadata.GetRequirementManagers())
            {
                reqVerifier.Verify(cloudConnection, appId);
            }

            foreach (var manager in metadata.GetAuthorizationManagers())
            {
                application.Authorize(manager);
            }
            if (application.Updated)
            {
                application.Update();
            }

            return new TennantApplication(connection.Tenant, application.Application);
        }

        /// <summary>
        /// User-credential entry. The endpoint config is validated once and wrapped in a
        /// ConnectionCreator, so the connect attempts and the error probing all use the same
        /// config. cacheFile and memoryCache choose which caches are read and written.
        /// </summary>
        public static TennantApplication CreateCloudConnection(string userName, SecureString userPwd, IApplicationMetadata source, ApiEndpointConfig apiEndpointConfig = null, string cacheFile = null, bool memoryCache=false)
        {
            apiEndpointConfig = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);

            return CreateConnectionWithLocking(userName, userPwd, source, new ConnectionCreator(apiEndpointConfig), apiEndpointConfig, cacheFile, memoryCache);
        }

        private static TennantApplication CreateConnectionWithLocking(string userName, SecureString userPassword, IApplicationMetadata source, IConnectionCreator connectionCreator, ApiEndpointConfig apiEndpointConfig, string cacheFile, bool memoryCache)
        {
            try
            {
                lock (_operationsSyncRoot)
                {
                    return CreateConnection(userName, userPassword, source, connectionCreator, apiEndpointConfig, cacheFile, memoryCache);
                }
            }
            catch (WebException ex)
            {
                // Only web errors recognised as denied authorization get the extra check, which
                // signs in again with the same creator and credentials. If that helper returns
                // without throwing, the original WebException is rethrown.
                if (ConnectionFactoryErrorHelper.CheckIfAuthRequestDenied(ex))
                {
                    ConnectionFactoryErrorHelper.CheckForInsufficientAuthorizationAndRethrow(_factory, connectionCreator, userName, userPassword, apiEndpointConfig);
                }
                throw;
            }
            catch (GraphAPIAuthException ex)
            {
                if (!string.IsNullOrEmpty(ex.ErrorCode) && _errorMaps.ContainsKey(ex.ErrorCode))
                {
                    throw new Exception(_errorMaps[ex.ErrorCode]);
                }
                throw;
            }
            catch (TimeoutException)
            {
                throw new TimeoutException(AzureAPIResources.TeimoutError);
            }
        }
        /// <summary>
        /// Resolves the tenant and app for a user in stages: the memory cache, then a lookup by the
        /// app id from the file cache, then a search by unique URI. It then verifies a found app or
        /// installs a new one, and records the result in the caches.
        /// </summary>
        private static TennantApplication CreateConnection(string userName, SecureString userPassword, IApplicationMetadata source, IConnectionCreator connectionCreator, ApiEndpointConfig apiEndpointConfig, string cacheFile, bool memoryCache)
        {
            //Get record from cache
            if (memoryCache)
            {
                // A memory hit returns at once with the two ids, skipping every Graph call and all
                // verification.
                if (TenantInfoMemoryCache.TryGetInfoFromCache(userName, source, out string tenantIdFromMemCache, out string appIdFromMemCache))
                {
                    return new TennantApplication(tenantIdFromMemCache, appIdFromMemCache);
                }
            }

            //Get information from endpoint
            Trace.TraceInformation("Get information from endpoint");

            string tenantId = null;
            string appId = null;
            Application application = null;
            // force comes from the file cache. When it is set, CreateGraphApiConnection skips the
            // well-known connection and goes straight to the service-principal credentials.
            bool force = false;
            // Fills appId, tenantId and force through ref. Whether the URI search runs later
            // depends only on application, not on appId.
            if (FileCacheUtils.TryReadFileCache(cacheFile, userName, source, ref appId, ref tenantId, ref force))
            {
                Trace.TraceInformation("File cache found - try search by saved data");
                //Try to search using record values
                try
                {
                    // Connects with the cached tenant and app id plus the user's password, so a
                    // valid file record avoids the broader search.
                    IAuthenticatedClient wellKnownConnection = connectionCreator.CreateConnection(tenantId, appId, userPassword, userName);

                    application = ApplicationHelper.GetByAppId(_factory.GetGraphApiConnection(wellKnownConnection, apiEndpointConfig), appId);
                }
                catch (WebException ex)
                {
                    Trace.TraceInformation("WebException on get app by known appid: " + ConnectionFactoryErrorHelper.GetWebExceptionText(ex));
                    // Clearing tenantId lets CreateGraphApiConnection take the tenant from the new
                    // connection instead of a cached value that just failed.
                    tenantId = null;//Doesn't need anymore as it will be changed.
                    application = null;
                }
                catch (Exception ex)
                {
                    tenantId = null;//Doesn't need anymore as it will be changed.
                    application = null;
                    Trace.TraceInformation("Exception on get app by known appid: " + ex.ToString());
                }
            }

            // Example: a Native type gets NativeApplicationInstaller, and a Web type, the base
            // metadata default, gets WebApplicationInstaller.
            if (!_installers.TryGetValue(source.GetApplicationType(), out var installer))
            {
                Trace.TraceError("installer not found");
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }


            if (application == null)
            {
                Trace.TraceInformation(
                    $"No install details from file cache, use standard procedures to search well known connection and search application with search uri {source.GetUniqueUri()}");


                //Try to search application for known URI
                try
                {
                    // This connection is used only for the search; if tenantId is still empty it
                    // is filled here by ref.
                    GraphApiConnection graphApiConnection = CreateGraphApiConnection(userName, userPassword, connectionCreator, force, apiEndpointConfig, false, ref tenantId);

                    application = installer.SearchAppByUri(graphApiConnection, source);
                }
                catch (WebException ex)
                {
                    application = null;
                    Trace.TraceInformation("WebException on search for known uniqieUri: " + ConnectionFactoryErrorHelper.GetWebExceptionText(ex));
                }
                catch (Exception ex)
                {
                    // Critical exceptions escape; any other failure falls through to installation,
                    // as if no app had been found.
                    if (ConnectionFactoryErrorHelper.IsCriticalException(ex))
                    {
                        throw;
                    }
                    application = null;
                    Trace.TraceInformation("Exception on search for known unique Uri: " + ex.ToString());
                }
            }

            Trace.TraceInformation($"Create graph api connection and connect");

            // A second connection is built for verify or install even when the search connection
            // succeeded. Failures here are not caught in this method and reach the locking
            // wrapper.
            GraphApiConnection connection = CreateGraphApiConnection(userName, userPassword, connectionCreator, force, apiEndpointConfig, false, ref tenantId);

            if (application != null)
            {
                // An app found by either cache or by search is verified and brought up to date;
                // only when nothing was found is a new one installed.
                installer.VerifyAndUpdate(connection, application, source);
            }
            else
            {
                //Install and update if application not found
                application = installer.InstallAndUpdate(connection, source);
            }

            // Null-conditional, so an installer that returns null leaves appId null and leads to
            // the unexpected-error throw below.
            appId = application?.appId;

            if (memoryCache)
            {
                // Caches are written with the ids resolved in this call, replacing any older
                // values for this user and metadata.
                TenantInfoMemoryCache.PutInfoToCache(userName, source, tenantId, appId);
            }

            FileCacheUtils.UpdateFileCacheRecord(cacheFile, userName, tenantId, appId, source);


            if (!string.IsNullOrEmpty(appId))
            {
                return new TennantApplication(tenantId, application);
            }
            Trace.TraceError($"No appid - unexpected");
            throw new Exception(AzureAPIResources.AzureUnexpectedError);
        }

        /// <summary>
        /// Uses the well-known connection unless force is set or that connection cannot be
        /// obtained, then falls back to the service-principal credentials. Every connection is
        /// checked for the management API and Graph service principals before it is returned. Both
        /// callers pass false for UIonFailed.
        /// </summary>
        private static GraphApiConnection CreateGraphApiConnection(string userName, SecureString userPassword, IConnectionCreator connectionCreator,
            bool force, ApiEndpointConfig apiEndpointConfig, bool UIonFailed, ref string tenantId)
        {
            WellKnownConnectionCreator wellKnownConnectionCreator = new WellKnownConnectionCreator(_factory, apiEndpointConfig, connectionCreator);

            IAuthenticatedClient wellKnownConnection = null;
            if (force ||
                !wellKnownConnectionCreator.TryGetWellKnownConnection(userName, userPassword, UIonFailed,
                        out wellKnownConnection))
            {
                // With isCommonConnection set to true the helper throws instead of returning null,
                // so the null check below is a second guard.
                wellKnownConnection = TryCreateConnectionWithUserCreds(userName, userPassword, true, connectionCreator, apiEndpointConfig);
                if (wellKnownConnection == null)
                {
                    Trace.TraceError($"Failed to create well known credentials - unexpected");
                    throw new Exception(AzureAPIResources.AzureUnexpectedError);
                }
            }



            //Validates graph connection to represent some actions if required
            IGraphApiConnection connection = _factory.GetGraphApiConnection(wellKnownConnection, apiEndpointConfig);
            VerifyGraphApiConnection(connection);

            // Fills tenantId only when the caller has none, so a tenant read from the file cache
            // wins over the connection's own tenant.
            if (string.IsNullOrEmpty(tenantId))
            {
                tenantId = wellKnownConnection.TenantId;
            }

            // The cast assumes the factory returns a GraphApiConnection; any other implementation
            // throws InvalidCastException here.
            return (GraphApiConnection) connection;
        }

        /// <summary>
        /// Looks up a service principal record for the user through the PowerShell helper. If the
        /// record has a service app id, it derives that app's password from the tenant GUID, signs
        /// in as the app in the tenant taken from the user name, and waits until access works.
        /// </summary>
        private static IAuthenticatedClient TryCreateConnectionWithUserCreds(string userName, SecureString userPassword, bool isCommonConnection, IConnectionCreator connectionCreator, ApiEndpointConfig apiEndpointConfig)
        {
            AzureAuxiliaryCacheRecord cacheRecord = PowershellAzureAdHelper.GetServicePrincipalInPowershell(userName, userPassword, isCommonConnection);

            if (!string.IsNullOrEmpty(cacheRecord?.serviceAppId))
            {
                //Use service client
                Trace.TraceInformation($"Got service client app{cacheRecord.serviceAppId}");

                // new Guid throws FormatException if the record's tenantId is not a valid GUID.
                string password =
                    ServicePrincipalSecurityHelper.CreateServicePrincipalPassword(
                        ServicePrincipalSecurityHelper.CreateServiceSpn(new Guid(cacheRecord.tenantId)));

                IAuthenticatedClient client = connectionCreator.CreateConnection(
                    TenantUtils.ExctractTenantFromUserName(userName),
                    cacheRecord.serviceAppId, SecureStringServices.StringToSecureString(password));


                Trace.TraceInformation("Waiting for token aqcuiring...");

                // Blocks until the new client gets access, with the limits passed as 900 and 5.
                // This runs inside the global lock, so other callers wait as well.
                ConnectionTestUtils.WaitForAccess(client, _factory, 900, 5, apiEndpointConfig);


                Trace.TraceInformation("Wellknown token aquired");

                return client;
            }

            Trace.TraceInformation("Service client not found");

            // The only caller passes true, so a missing service client ends in the
            // unexpected-error exception rather than a null return.
            if (isCommonConnection)
            {
                Trace.TraceError($"Failed to get common clinet - unexpected");
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }

            return null;
        }

        /// <summary>
        /// Both the management API and the Azure AD Graph service principals must be visible
        /// through the connection. Lookup errors are swallowed and treated as not found, so any
        /// failure becomes one of the two exceptions below.
        /// </summary>
        private static void VerifyGraphApiConnection(IGraphApiConnection graphApiConnection)
        {
            ServicePrincipal managementServicePrincipal = null;
            try
            {
                managementServicePrincipal = ServicePrincipalHelper.GetByAppId(graphApiConnection, GraphApiConstants.ManagementAPIid);
            }
            catch (Exception)
            {
            }
            if ((managementServicePrincipal == null))
            {
                // A missing management API gets its own resource message, while a missing Graph
                // principal is reported as an unexpected error.
                throw new Exception(AzureApiHelperRes.ErrorNoManagementApi);
            }

            ServicePrincipal graphServicePrincipal = null;
            try
            {
                graphServicePrincipal = ServicePrincipalHelper.GetByAppId(graphApiConnection, GraphApiConstants.AzureADid);
            }
            catch (Exception)
            {
            }
            if ((graphServicePrincipal == null))
            {
                Trace.TraceError($"Graph API serivce principal not found - unexpected");
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }
        }
    }
}
