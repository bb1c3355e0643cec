/*
 * Gets SharePoint access tokens with a user name and password, and is accepted only in usual-user
 * CA mode. On the first request, Init connects with basic authentication, then builds a cloud
 * connection that uses a user-based authorization provider and waits until it can read application
 * objects. The factory keeps that connection for its tenant and client ids. Each later token
 * refresh sends the same credentials again for the site Url.
 */
using System;
using System.Security;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.MsGraphConnectionHelper;
using Ellavan.Common.MsGraphConnectionHelper.Connection;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.MicrosoftGraph.MsGraphDataModel;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Core.Application.MsGraph;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Collect.RequestFactory
{
    internal class GraphAPITokenRequestFactory : RequestFactory
    {
        private readonly ApiEndpointConfig endpointConfig;

        private IAuthenticatedClient graphClient;
        private GraphAPIAuthentificator graphAPIAuthentificator;

        public GraphAPITokenRequestFactory(string url, bool isTeams, ConnectInfo connectInfo, RequestConfiguration requestConfiguration, ApiEndpointConfig endpointConfig, CancellationToken cancellationToken)
            : base(url, isTeams, connectInfo, requestConfiguration, cancellationToken)
        {
            // Any other CA mode is rejected with ArgumentException when the object is built, so
            // misconfiguration shows up before any network call.
            if (connectInfo.CaMode != CaModes.CaUsualUser)
                throw new ArgumentException(
                    $"Current CA mode {connectInfo.CaMode} is not supported by {nameof(GraphAPITokenRequestFactory)}");
            this.endpointConfig = endpointConfig;
        }

        protected override void Init()
        {
            var userName = ConnectInfo.UserName;
            var password = ConnectInfo.Password;
            var metadata = BasicAuthSpoMetadataFactory.GetSpoSitMetaData(ConnectInfo.CloudAppName, ConnectInfo.CloudAppId);
            // This first connection only provides the tenant and client ids that the cloud
            // connection below needs; it is replaced at the end of Init.
            graphClient = BasicAuthConnectionFactory.Connect(userName, password, metadata, endpointConfig);
            var authorizationProvider = new UserAuthorizationProvider(graphClient.TenantId, graphClient.ClientId, userName, password, endpointConfig);
            var cloudConnection = new MsGraphCloudConnection(graphClient.TenantId, graphClient.ClientId, authorizationProvider, endpointConfig);
            // Blocks until the user-based connection can read application objects, so tokens are
            // not requested before access is granted.
            MsGraphConnectionTestUtils.WaitForAccess<MsGraphApplication>(ServiceHelper.GetGraphApiConnection(cloudConnection, endpointConfig), new MsGraphObjectsApi<MsGraphApplication>(), 900, 5, endpointConfig);
            graphClient = cloudConnection;

            graphAPIAuthentificator = new GraphAPIAuthentificator(graphClient.TenantId, endpointConfig.AzureADAuthenticationEndpoint);
        }

        protected override AuthInfo UpdateToken()
        {
            // Every refresh sends the stored user name and password again; nothing from the
            // previous token is reused.
            var result = graphAPIAuthentificator.GetToken(Url, graphClient.ClientId, ConnectInfo.UserName, ConnectInfo.Password);
            return new AuthInfo { Token = result.AccessToken, Expiration = result.ExpiresOn.DateTime };
        }
    }
}
