// Written from its callers (ApplicationFactory, ConnectionFactory, ConnectionCreatorUtils): the
// IConnectionCreator that signs in on the cloud's endpoints.
using System.Security;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.NationalClouds;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    /// <summary>
    /// With a user name the connection signs in as that user through the client application; without
    /// one it signs in as the application with the secret. The token is renewed
    /// timeBeforeExpireInterval seconds before it expires.
    /// </summary>
    public class ConnectionCreator : IConnectionCreator
    {
        private readonly ApiEndpointConfig _apiEndpointConfig;
        private readonly CloudConnectionSettings _settings;
        private readonly int _timeBeforeExpireInterval;

        public ConnectionCreator(ApiEndpointConfig apiEndpointConfig, CloudConnectionSettings settings = null,
            int timeBeforeExpireInterval = CloudConnection.DefaultTimeBeforExpireInterval)
        {
            _apiEndpointConfig = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);
            _settings = settings ?? new CloudConnectionSettings();
            _timeBeforeExpireInterval = timeBeforeExpireInterval;
        }

        public IAuthenticatedClient CreateConnection(string tenant, string clientAppId, SecureString secret, string userName = null)
        {
            IAuthorizationProvider provider = string.IsNullOrEmpty(userName)
                ? (IAuthorizationProvider)new PasswordAuthorizationProvider(tenant, clientAppId, secret,
                    _settings.Timeout, _settings.RetryTimeout, _timeBeforeExpireInterval, _apiEndpointConfig)
                : new UserAuthorizationProvider(tenant, clientAppId, userName, secret,
                    _settings.Timeout, _settings.RetryTimeout, _timeBeforeExpireInterval, _apiEndpointConfig);
            return new CloudConnection(tenant, clientAppId, provider, _apiEndpointConfig, _settings);
        }
    }
}
