/*
 * Gets SharePoint access tokens by signing with a certificate. On the first request, Init picks a
 * certificate, makes an initial Graph connection and waits until certificate-based access works.
 * It then keeps the resulting cloud connection, whose tenant and client ids every later
 * UpdateToken call uses along with the same certificate. The base class decides when Init and
 * UpdateToken run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.MsGraphConnectionHelper;
using Ellavan.Common.MsGraphConnectionHelper.Connection;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.MicrosoftGraph.MsGraphDataModel;
using Ellavan.O365.Spa.Core.Application.MsGraph;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Core.Common;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Collect.RequestFactory
{
    internal class GraphAPITokenCertRequestFactory : RequestFactory
    {
        private readonly ApiEndpointConfig endpointConfig;

        /// <summary>
        /// Replaced inside Init by the certificate-based cloud connection, so its ids come from
        /// that connection for later token calls.
        /// </summary>
        private IAuthenticatedClient graphClient;
        private GraphAPIAuthentificator graphAPIAuthentificator;
        /// <summary>
        /// The first certificate from GetCertificate; it is reused for every token request.
        /// </summary>
        private ICertificate certificate;

        private readonly string uri;

        public GraphAPITokenCertRequestFactory(string uri, string url, bool isTeams, ConnectInfo connectInfo, RequestConfiguration requestConfiguration, ApiEndpointConfig endpointConfig, CancellationToken cancellationToken)
            : base(url, isTeams, connectInfo, requestConfiguration, cancellationToken)
        {
            this.uri = uri;
            this.endpointConfig = endpointConfig;
        }
        protected override void Init()
        {
            var certificates = GetCertificate();
            // First throws InvalidOperationException if no certificate was found, so Init fails
            // before any connection is attempted.
            certificate = certificates.First();
            // In usual-user mode the initial connection is made with the user name and password.
            // Otherwise an application connection is made with the tenant name, app id and client
            // secret. Both variants receive the full certificate list in their metadata.
            if (ConnectInfo.CaMode == CaModes.CaUsualUser)
            {
                var metadata = BasicAuthSpoMetadataFactory.GetSpoSitCertMetaData(ConnectInfo.CertAppName, ConnectInfo.CertAppId, certificates, IsTeams, true);
                graphClient = ServiceHelper.CreateUserConnection(ConnectInfo.UserName, ConnectInfo.Password, metadata, endpointConfig);
            }
            else
            {
                var metadata = ModernAuthSpoMetadataFactory.GetSpoSitCertMetaData(certificates, IsTeams, true);
                graphClient = ServiceHelper.CreateAppConnection(ConnectInfo.CaTenantName, ConnectInfo.CaAppId, ConnectInfo.CaClientSecret, metadata, endpointConfig);
            }

            var authorizationProvider = new CertificateAuthorizationProvider(graphClient.TenantId, graphClient.ClientId, certificate, endpointConfig);
            var cloudConnection = new MsGraphCloudConnection(graphClient.TenantId, graphClient.ClientId, authorizationProvider, endpointConfig);
            // Blocks until the new certificate-based connection can read application objects. The
            // replacement of graphClient on the next line depends on this check passing.
            MsGraphConnectionTestUtils.WaitForAccess<MsGraphApplication>(ServiceHelper.GetGraphApiConnection(cloudConnection, endpointConfig), new MsGraphObjectsApi<MsGraphApplication>(), 900, 5, endpointConfig);
            graphClient = cloudConnection;

            graphAPIAuthentificator = new GraphAPIAuthentificator(graphClient.TenantId, endpointConfig.AzureADAuthenticationEndpoint);
        }

        protected override AuthInfo UpdateToken()
        {
            // Requests a token for the site Url, signed with the stored certificate.
            var result = graphAPIAuthentificator.GetToken(graphClient.TenantId, Url, graphClient.ClientId, certificate);
            return new AuthInfo { Token = result.AccessToken, Expiration = result.ExpiresOn.DateTime };
        }

        /// <summary>
        /// A custom certificate configured for this uri, loaded by store name and serial, takes
        /// precedence over a lookup through CertHelper. That lookup receives the CertExpired and
        /// CertExpiredGap settings as minutes.
        /// </summary>
        private List<ICertificate> GetCertificate()
        {
            var certificates = new List<ICertificate>();
            if (ConnectInfo.CustomCertificates.ContainsKey(uri))
            {
                var customCertificate = ConnectInfo.CustomCertificates[uri];
                certificates.Add(CertHelper.GetCustomCertificate(customCertificate.StoreName, customCertificate.Serial));
            }
            else
                certificates = CertHelper.GetSpoCertificate(uri, TimeSpan.FromMinutes(ConnectInfo.CertExpired), TimeSpan.FromMinutes(ConnectInfo.CertExpiredGap));
            return certificates;
        }
    }
}
