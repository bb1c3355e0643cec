/*
 * Opens a Microsoft Graph connection for an app that authenticates with a client secret and checks
 * it against application metadata before returning it. Connect builds a password authorization
 * provider and creates the connection under a process-wide lock. It then runs VerifyConnection,
 * which looks up the application, calls each authorization verifier and afterwards each
 * requirement verifier; any exception from these aborts the call. The public VerifyConnection
 * overload runs the same path and discards the connection.
 */
using System;
using System.Linq;
using System.Net;
using System.Security;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;

using MsGraphDataModel = Ellavan.Common.MicrosoftGraph.MsGraphDataModel;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public class ModernAuthConnectionFactory
    {
        public static IGraphApiConnection Connect(string tenant, string appId, SecureString appSecret, MsGraphApplicationMetadata metadata, ApiEndpointConfig apiEndpointConfig = null, CloudConnectionSettings connectionSettings = null)
        {
            var authProvider = new PasswordAuthorizationProvider(tenant, appId, appSecret, apiEndpointConfig);
            var resultConnection = Connect(tenant, appId, authProvider, apiEndpointConfig, connectionSettings);
            var connection = resultConnection;
            VerifyConnection(connection, appId, metadata);
            return resultConnection;
        }

        public static void VerifyConnection(string tenant, string appId, SecureString appSecret, MsGraphApplicationMetadata metadata, ApiEndpointConfig apiEndpointConfig = null, CloudConnectionSettings connectionSettings = null)
        {
            Connect(tenant, appId, appSecret, metadata, apiEndpointConfig, connectionSettings);
        }

        private static void VerifyConnection(MsGraphApiConnection connection, string appId, MsGraphApplicationMetadata metadata)
        {
            // The lookup result is discarded; the call only has to succeed before the verifiers
            // run.
            GetApplication(appId, connection);
            foreach (var authorizationVerifier in metadata.AuthorizationVerifiers)
            {
                authorizationVerifier.Verify(connection, appId);
            }
            // Requirement verifiers, such as the redirect URI and certificate checks, can write to
            // the registration; they run only after every authorization verifier has returned.
            foreach (var requirementVerifier in metadata.RequirementVerifiers)
            {
                requirementVerifier.Verify(connection, appId);
            }
        }

        public static MsGraphDataModel.MsGraphApplication GetApplication(string appId, MsGraphApiConnection connection)
        {
            // Lists every application and matches appId ignoring case; returns null when none
            // matches.
            return new MsGraphObjectsApi<MsGraphDataModel.MsGraphApplication>().GetAll(connection).FirstOrDefault(a => a.appId.Equals(appId, StringComparison.OrdinalIgnoreCase));
        }

        private static readonly object LockObject = new object();

        private static MsGraphApiConnection Connect(string tenant, string appId, IAuthorizationProvider authProvider, ApiEndpointConfig apiEndpointConfig, CloudConnectionSettings connectionSettings)
        {
            try
            {
                // The static lock allows only one thread at a time to build a connection, across
                // all callers.
                lock (LockObject)
                {
                    return CreateConnection(tenant, appId, authProvider, apiEndpointConfig, connectionSettings);
                }
            }
            catch (WebException)
            {
                throw;
            }
            catch (TimeoutException)
            {
                // A timeout is rethrown with the catalog's network error message in place of the
                // original one; a WebException passes through unchanged.
                throw new TimeoutException(MessageCatalog.TimeoutNetworkError());
            }
        }

        private static MsGraphApiConnection CreateConnection(string tenant, string appId, IAuthorizationProvider authProvider, ApiEndpointConfig apiEndpointConfig, CloudConnectionSettings connectionSettings)
        {
            return new MsGraphApiConnection(new MsGraphCloudConnection(tenant, appId, authProvider, apiEndpointConfig, connectionSettings), apiEndpointConfig);
        }
    }
}
