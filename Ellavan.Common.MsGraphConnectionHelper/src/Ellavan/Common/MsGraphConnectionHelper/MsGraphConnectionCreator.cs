// Written from its caller (MsGraphWellKnownConnectionCreator): the Microsoft Graph counterpart of
// 038's ConnectionCreator, making MsGraphCloudConnection clients on the cloud's endpoints.
using System.Security;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.NationalClouds;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    /// <summary>
    /// With a user name the client signs in as that user through the client application; without
    /// one it signs in as the application with the secret.
    /// </summary>
    public class MsGraphConnectionCreator : IConnectionCreator
    {
        private readonly ApiEndpointConfig _apiEndpointConfig;
        private readonly CloudConnectionSettings _settings;

        public MsGraphConnectionCreator(ApiEndpointConfig apiEndpointConfig, CloudConnectionSettings settings = null)
        {
            _apiEndpointConfig = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);
            _settings = settings ?? new CloudConnectionSettings();
        }

        public IAuthenticatedClient CreateConnection(string tenant, string clientAppId, SecureString secret, string userName = null)
        {
            IAuthorizationProvider provider = string.IsNullOrEmpty(userName)
                ? (IAuthorizationProvider)new PasswordAuthorizationProvider(tenant, clientAppId, secret, _apiEndpointConfig)
                : new UserAuthorizationProvider(tenant, clientAppId, userName, secret, _apiEndpointConfig);
            return new MsGraphCloudConnection(tenant, clientAppId, provider, _apiEndpointConfig, _settings);
        }
    }
}
