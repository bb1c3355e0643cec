/*
 * Builds authenticated Graph API connections for an Azure AD application in one of two ways: by
 * generating a fresh password credential for a permission application, or by getting one through
 * Exchange Online metadata. Both paths build an authorization provider from a tenant, an
 * application id and that password, then wrap it in a connection object. They then block in
 * WaitForAccess, with a 900-second ceiling and 5-second waits, before returning.
 * CreateGraphApiConnection chains CreateCloudConnection into the injected factory. Permission
 * graph settings, when given, tune timeouts and retries of the permission connection only.
 */
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureAd.Authentication.Common.Migration;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.GraphAPI.Models;
using Ellavan.Common.AzureApiHelper;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.MicrosoftGraph.MsGraphAuthorization.Interfaces;
using Ellavan.Common.MicrosoftGraph.MsGraphDataModel;
using Ellavan.Common.MsGraphConnectionHelper;
using Ellavan.Common.MsGraphConnectionHelper.Connection;
using Ellavan.Common.AzureAd.SecurityModel;
using Ellavan.Common.NationalClouds;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.Extensions.Service;
using Ellavan.O365.AzureAd.Resources;
using System;
using AzureADConnectionFactory = Ellavan.Common.AzureApiHelper.AzureADConnectionFactory;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using ApiEndpointConfig = Ellavan.Common.AzureAd.ApiEndpointConfig;

namespace Ellavan.O365.ExchangeOnline
{
    public class WebAppPermissionConnectionFactory
    {
        /// <summary>
        /// Holds the passwordAge constructor argument. It is passed with the key id to
        /// GenerateRandomCredentials each time a credential is created.
        /// </summary>
        private readonly TimeSpan secretKeyLength;
        private readonly IGraphApiConnectionFactory connectionFactory;
        /// <summary>
        /// May be null. CreateCloudConnectionSettings then falls back to settings with no
        /// properties assigned.
        /// </summary>
        private readonly PermissionGraphSettings permissionGraphSettings;

        public WebAppPermissionConnectionFactory(
            TimeSpan passwordAge,
            IGraphApiConnectionFactory graphApiConnectionFactory,
            PermissionGraphSettings permissionGraphSettings = null)
        {
            this.secretKeyLength = passwordAge;
            this.connectionFactory = graphApiConnectionFactory;
            this.permissionGraphSettings = permissionGraphSettings;
        }

        public IGraphApiConnection CreateGraphApiConnection(string userName, SecureString userPwd, Guid credentialKeyId, ApiEndpointConfig apiEndpointConfig, string cacheFile = null)
        {
            var cloudConnection = CreateCloudConnection(userName, userPwd, credentialKeyId, apiEndpointConfig, cacheFile);
            return connectionFactory.GetGraphApiConnection(cloudConnection, apiEndpointConfig);
        }

        public CloudConnection CreateCloudConnection(string userName, SecureString userPwd, Guid credentialKeyId,
            ApiEndpointConfig apiEndpointConfig, string cacheFile = null)
        {
            try
            {
                // A new random credential is generated on every call, keyed by credentialKeyId.
                // Its value is later turned into a SecureString for the authorization provider.
                var password = PasswordCredentialUtils.GenerateRandomCredentials(credentialKeyId, secretKeyLength);
                var passwordAuthManager = new Ellavan.Common.AzureApi.GraphApi.PasswordAuthorizationManager(password, true);
                var applicationSource =
                    new Ellavan.Common.AzureApiHelper.AadPermissionApplicationSource(
                        new List<IApplicationAuthorizationManager>
                        {
                            passwordAuthManager
                        });

                // Signs in with the user's name and password against the application source. The
                // returned configuration supplies the TenantId and ApplicationId used for the
                // provider and the connection.
                var configuration =
                    AzureADConnectionFactory.ApplicationFactory.CreateCloudConnection(
                        userName, userPwd, applicationSource, apiEndpointConfig);

                var authorizationProvider =
                    new PasswordAuthorizationProvider(configuration.TenantId, configuration.ApplicationId,
                        SecureStringServices.StringToSecureString(password.value), apiEndpointConfig);

                var connection = new CloudConnection(configuration.TenantId, configuration.ApplicationId,
                    authorizationProvider, apiEndpointConfig, CreateCloudConnectionSettings(this.permissionGraphSettings));

                // Blocks the caller until access succeeds or the 900-second ceiling passes,
                // waiting 5 seconds between checks; only then is the connection returned.
                AzureADConnectionFactory.ConnectionTestUtils.WaitForAccess(
                    connection, new GraphApiConnectionFactory(), maxTimeSeconds: 900, waitTimeSeconds: 5, apiEndpointConfig: apiEndpointConfig);

                return connection;
            }
            catch (AzureADConnectionFactory.AzureAdPowershellPrerequisitesException ex)
            {
                Trace.TraceError(ex.ToString());
                throw new Exception(Resources.Resources.PowershellPrerequisitesAreNotMet, ex);
            }
        }

        public IGraphApiConnection CreateMsGraphApiConnection(ScopeCommonSettings scopeSettings, ApiEndpointConfig apiEndpointConfig, string cacheFile = null)
        {

            // Filled in by the callback handed to the metadata factory. It must have been set by
            // the time CreateCloudConnectionMs returns, because its SecretText is read right
            // after.
            MsGraphPasswordCredential updatedPassword = null;

            var app = BasicAuthMetadataFactory.GetExchangeOnlineSitMetadata(password => updatedPassword = password);

            var connection = MsGraphConnectionFactory.CreateCloudConnectionMs(scopeSettings.AccountInfo, app, apiEndpointConfig, cacheFile);

            // The tenant is extracted from the account user name rather than taken from the
            // connection. The same extraction is repeated for the MsGraphCloudConnection below.
            var authorizationProvider =
                   new PasswordAuthorizationProvider(TenantUtils.ExctractTenantFromUserName(scopeSettings.AccountInfo.UserName), connection.ClientId, SecureStringServices.StringToSecureString(updatedPassword.SecretText), apiEndpointConfig);

            var configuration = new MsGraphCloudConnection(
                TenantUtils.ExctractTenantFromUserName(scopeSettings.AccountInfo.UserName),
                connection.ClientId,
                authorizationProvider,
                apiEndpointConfig,
                null);

            // The as cast yields null if the factory returns a connection of some other type, and
            // that null is what gets polled and returned.
            var graphApiConnection = connectionFactory.GetGraphApiConnection(configuration, apiEndpointConfig) as Ellavan.Common.AzureApi.Common.GraphApiConnectionBase;
            // Access is checked by reading organization objects, using the same 900-second ceiling
            // and 5-second wait as CreateCloudConnection.
            MsGraphConnectionTestUtils.WaitForAccess(
                graphApiConnection,
                new MsGraphObjectsApi<Ellavan.Common.AzureApi.Common.IOrganization>(),
                maxTimeSeconds: 900,
                waitTimeSeconds: 5,
                apiEndpointConfig: apiEndpointConfig);

            return graphApiConnection;
        }

        /// <summary>
        /// With null settings, both constructor arguments are null and no properties are set.
        /// Otherwise the timeout, retry timeout, retry count, request recreation and keep-alive
        /// values are copied across.
        /// </summary>
        private static CloudConnectionSettings CreateCloudConnectionSettings(PermissionGraphSettings graphSettings)
        {
            if (graphSettings == null)
            {
                return new CloudConnectionSettings(null, null);
            }
            else
            {
                return new CloudConnectionSettings(null, null)
                {
                    Timeout = graphSettings.Timeout,
                    RetryTimeout = graphSettings.RetryTimeout,
                    RetryCount = graphSettings.RetryCount,
                    RecreateRequestOnRetry = graphSettings.RecreateRequestOnRetry,
                    RequestKeepAlive = graphSettings.RequestKeepAlive,
                };
            }
        }
    }
}
