/*
 * Builds authenticated Microsoft Graph clients and Management Activity API tokens for an account,
 * choosing a user flow (name and password) or an application flow (app id and secret) from the
 * account type. Each connection path opens or verifies a connection, wraps the tenant and client
 * ids in an authorization provider, and returns an MsGraphCloudConnection. The user and
 * application builders run inside one shared static lock, so across threads only one of them runs
 * at a time. The certificate overload first runs one of those builders, then replaces its provider
 * with a certificate-based one. GetEndpointConfig loads the endpoint settings that every other
 * method takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureAd.Authentication;

using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.CloudAuthentification;

using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.MicrosoftGraph.MsGraphDataModel;

using Ellavan.Common.MsGraphConnectionHelper;
using Ellavan.Common.MsGraphConnectionHelper.Connection;

using Ellavan.O365.Spa.Core.Application.MsGraph;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

using Common.Logging;

namespace Ellavan.O365.Spa.Core.Services
{
    public static class ServiceHelper
    {
        /// <summary>
        /// For Application accounts, UserName is passed as the app id and Password as the client
        /// secret; any other account type throws ArgumentException.
        /// </summary>
        public static IAuthenticatedClient CreateConnection(
            Ellavan.Spa.Common.Account account,
            AppProperties appProperties,
            string tenantName,
            ApiEndpointConfig apiConfig)
        {
            switch (account.AccountType)
            {
                case Ellavan.Spa.Common.Account.Type.User:
                    return CreateUserConnection(account.UserName, account.Password.ToSecureString(), appProperties, apiConfig);
                case Ellavan.Spa.Common.Account.Type.Application:
                    return CreateAppConnection(tenantName, account.UserName, account.Password.ToSecureString(), apiConfig);
                default:
                    throw new ArgumentException(string.Format("Unknown account type {0}", account.AccountType));
            }
        }

        public static IAuthenticatedClient CreateUserConnection(
            string userName,
            System.Security.SecureString password,
            AppProperties appProperties,
            ApiEndpointConfig apiConfig)
        {
            // Metadata comes from the configured app name and id, and then the metadata overload
            // does the work.
            var metadata = BasicAuthSpoMetadataFactory.GetSpoAppMetaData(appProperties.AppName, appProperties.AppId);
            return CreateUserConnection(userName, password, metadata, apiConfig);
        }

        public static IAuthenticatedClient CreateUserConnection(
            string userName,
            System.Security.SecureString password,
            MsGraphApplicationMetadata metadata,
            ApiEndpointConfig apiConfig)
        {
            MsGraphCloudConnection conn;

            // The whole block, including the wait on access, holds the lock, so a concurrent call
            // to either the user or the application builder blocks until this one finishes.
            lock (asymmetricHackLock)
            {
                // This connection is used only for its TenantId and ClientId; it is not what the
                // method returns.
                var connection = BasicAuthConnectionFactory.Connect(
                    userName,
                    password,
                    metadata,
                    apiConfig,
                    null);


                // The returned connection authenticates through this provider with the user name
                // and password, not through the connection made above.
                var authorizationProvider = new Ellavan.Common.AzureApi.UserAuthorizationProvider(
                    connection.TenantId,
                    connection.ClientId,
                    userName,
                    password,
                    apiConfig);

                conn = new MsGraphCloudConnection(connection.TenantId, connection.ClientId, authorizationProvider, apiConfig);
                // A Graph connection is built from the new cloud connection only to pass to
                // WaitForAccess; if WaitForAccess throws, the exception leaves the method and no
                // connection is returned.
                MsGraphConnectionTestUtils.WaitForAccess(GetGraphApiConnection(conn, apiConfig),
                    new MsGraphObjectsApi<MsGraphApplication>(), 900, 5, apiConfig);
            }

            return conn;
        }

        public static GraphApiConnectionBase GetGraphApiConnection(MsGraphCloudConnection conn, ApiEndpointConfig apiConfig)
        {
            // A new factory is created on each call.
            var graphApiConnectionFactory = new MsGraphApiConnectionFactory();
            var graphApiConnection = graphApiConnectionFactory.GetGraphApiConnection(conn, apiConfig);

            return graphApiConnection;
        }

        public static IAuthenticatedClient CreateAppConnection(
            string tenantName,
            string appId,
            System.Security.SecureString clientSecret,
            ApiEndpointConfig apiConfig)
        {
            // Uses the default application metadata, then the metadata overload does the work.
            var metadata = ModernAuthSpoMetadataFactory.GetSpoAppMetaData();
            return CreateAppConnection(tenantName, appId, clientSecret, metadata, apiConfig);
        }

        public static IAuthenticatedClient CreateAppConnection(
            string tenantName,
            string appId,
            System.Security.SecureString clientSecret,
            MsGraphApplicationMetadata metadata,
            ApiEndpointConfig apiConfig)
        {
            MsGraphCloudConnection conn;

            lock (asymmetricHackLock)
            {
                // The provider is created before verification, but if VerifyConnection throws, no
                // connection is returned. Unlike the user path, this path does not wait for
                // access.
                var authorizationProvider = new PasswordAuthorizationProvider(tenantName, appId, clientSecret, apiConfig);

                ModernAuthConnectionFactory.VerifyConnection(
                    tenantName,
                    appId,
                    clientSecret,
                    metadata,
                    apiConfig);

                conn = new MsGraphCloudConnection(tenantName, appId, authorizationProvider, apiConfig);
            }

            return conn;
        }

        /// <summary>
        /// Signs in with the password or secret first, to learn the tenant and client ids, and then
        /// returns a connection whose provider uses a certificate instead.
        /// </summary>
        public static IAuthenticatedClient CreateConnection(
            Ellavan.Spa.Common.Account account,
            string tenantName,
            List<ICertificate> certificates,
            ApiEndpointConfig apiConfig,
            CertificateSettings certSettings,
            bool isTeams)
        {
            IAuthenticatedClient connection;
            // Every account type other than User, including unknown values, takes the application
            // branch; no exception is thrown here for unknown types.
            if (account.AccountType == Ellavan.Spa.Common.Account.Type.User)
            {
                var metadata = BasicAuthSpoMetadataFactory.GetSpoSitCertMetaData(certSettings.CertAppName, certSettings.CertAppId,
                    certificates, isTeams, isSit: false);
                connection = CreateUserConnection(account.UserName, account.Password.ToSecureString(), metadata, apiConfig);
            }
            else
            {
                var metadata = ModernAuthSpoMetadataFactory.GetSpoSitCertMetaData(certificates, isTeams, isSit: false);
                connection = CreateAppConnection(tenantName, account.UserName, account.Password.ToSecureString(), metadata, apiConfig);
            }

            // Only the first certificate is given to the provider; First() throws
            // InvalidOperationException if the list is empty when this line runs.
            var authorizationProvider = new Ellavan.Common.AzureApi.CertificateAuthorizationProvider(
                connection.TenantId,
                connection.ClientId,
                certificates.First(),
                apiConfig);

            // Replaces the password-based connection, which served only to supply TenantId and
            // ClientId.
            var conn = new MsGraphCloudConnection(
                connection.TenantId,
                connection.ClientId,
                authorizationProvider,
                apiConfig);
            // Unlike the waits inside the user and application builders, this wait runs outside
            // the shared lock.
            MsGraphConnectionTestUtils.WaitForAccess(GetGraphApiConnection(conn, apiConfig),
                new MsGraphObjectsApi<MsGraphApplication>(), 900, 5, apiConfig);


            return conn;
        }

        public static AuthResult GetManagementApiAccessToken(
            Ellavan.Spa.Common.Account account,
            string tenant,
            string clientId,
            AppProperties appProperties,
            ApiEndpointConfig apiConfig)
        {
            // The authenticator is bound to one tenant and to the Azure AD authentication endpoint
            // of the given configuration.
            var aadAuthentifiacator = new GraphAPIAuthentificator(
                tenant,
                apiConfig.AzureADAuthenticationEndpoint);

            // The token is requested for the Management Activity API endpoint, not for Graph.
            var resourceUri = apiConfig.ManagementActivityAPIEndpoint;
            
            AuthResult result;

            switch (account.AccountType)
            {
                case Ellavan.Spa.Common.Account.Type.User:
                    {
                        // The user flow sends the client id together with the user name and
                        // password.
                        result = aadAuthentifiacator.GetToken(resourceUri, clientId, account.UserName, account.Password);
                        break;
                    }
                case Ellavan.Spa.Common.Account.Type.Application:
                    {
                        // The application flow sends the client id with Password as the client
                        // secret.
                        result = aadAuthentifiacator.GetToken(resourceUri, clientId, account.Password);
                        break;
                    }
                default:
                    throw new ArgumentException(string.Format("Unknown account type {0}", account.AccountType));
            }

            return result;
        }

        public static ApiEndpointConfig GetEndpointConfig(Guid itemId)
        {
            // Settings are loaded from the product's local storage folder for the given item id.
            var resourcesFolder = ProductConfigurationHelper.GetLocalStoragePath(ProductInfo.Get());
            var apiEndpointConfig = Ellavan.Common.NationalClouds.ApiEndpointConfigFactory.Create(resourcesFolder, itemId);

            // Endpoint values are logged at Info level only when a custom template changed them;
            // default settings are returned without logging.
            if (apiEndpointConfig.HasCustomTemplate)
            {
                var message = new StringBuilder("Endpoint configuration was customized:");
                message.AppendLine();
                message.AppendLine("MicrosoftGraphEndpoint - " + apiEndpointConfig.MicrosoftGraphEndpoint);
                message.AppendLine("AzureADGraphEndpoint - " + apiEndpointConfig.AzureADGraphEndpoint);
                message.AppendLine("AzureADAuthenticationEndpoint - " + apiEndpointConfig.AzureADAuthenticationEndpoint);
                message.AppendLine("ManagementActivityAPIEndpoint - " + apiEndpointConfig.ManagementActivityAPIEndpoint);
                message.AppendLine("ExchangeOnlinePowerShellEndpoint - " + apiEndpointConfig.ExchangeOnlinePowerShellEndpoint);
                message.AppendLine("SharepointDomain - " + apiEndpointConfig.SharepointDomain);
                message.AppendLine("ServiceEndpointsDomain - " + apiEndpointConfig.ServiceEndpointsDomain);
                _logger.Info(message.ToString());
            }
            return apiEndpointConfig;
        }

        public static string GetTenantName(IAuthenticatedClient connection) => connection.TenantName;

        /// <summary>
        /// Shared by both the user and the application builders.
        /// </summary>
        static readonly object asymmetricHackLock = new object();
        static readonly ILog _logger = LogManager.GetCurrentClassLogger();
    }
}
