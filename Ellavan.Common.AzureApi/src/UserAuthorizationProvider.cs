/*
 * Authorizes outgoing web requests with a bearer token obtained from a user's name and password.
 * For each request it picks the sign-in authority and derives the resource from the request URL.
 * It then asks the shared TokenCache for a token, using the stored credentials and the base-class
 * timing values, and adds that token as an Authorization header.
 */
using System;
using System.Net;
using System.Security;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.NationalClouds;

namespace Ellavan.Common.AzureApi
{
    /// <summary>
    /// Class is ued get authorization logic for API calls by user credentials
    /// </summary>
    public class UserAuthorizationProvider : BaseAuthorizationProvider, IAuthorizationProvider
    {
        private readonly string _username;
        private readonly SecureString _password;
        private readonly string _tenantId;
        private readonly string _appId;
        private readonly ApiEndpointConfig _apiEndpointConfig;

        /// <summary>
        /// Relies on the base class's parameterless constructor for timing settings, while the
        /// overload below passes them explicitly. In both cases the endpoint config goes through
        /// DefaultApiEndpointConfigFactory.Validate before it is stored.
        /// </summary>
        public UserAuthorizationProvider(string tenantId, string appId, string username, SecureString password,
            ApiEndpointConfig apiEndpointConfig = null)
        {
            _tenantId = tenantId;
            _appId = appId;
            _username = username;
            _password = password;
            _apiEndpointConfig = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);
        }

        public UserAuthorizationProvider(string tenantId, string appId, string username, SecureString password,
            TimeSpan timeout, TimeSpan? retryTimeout, int timeBeforeExpireInterval, ApiEndpointConfig apiEndpointConfig = null)
            : base(timeout, retryTimeout, timeBeforeExpireInterval)
        {
            _tenantId = tenantId;
            _appId = appId;
            _username = username;
            _password = password;
            _apiEndpointConfig = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);
        }
        
        /// <inheritdoc />
        /// <exception cref="WebException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="ProtocolViolationException"></exception>
        /// <exception cref="ApplicationException"></exception>
        public void AddAuthorizationToWebRequest(WebRequest wr, string url)
        {
	        // A national-cloud template in the config switches to that cloud's Azure AD endpoint;
	        // otherwise the default Azure AD endpoint constant is used.
	        var authority = _apiEndpointConfig.HasNationalCloudTemplate ? _apiEndpointConfig.AzureADAuthenticationEndpoint : Consts.AzureAdAuthenticationEndpoint;
            var resource = BaseAuthorizationProvider.ExtractResource(url);
            // Authority and resource are computed on each call, so requests to different URLs can
            // get tokens for different resources from the same provider.
            var authenticationResult = TokenCache.Instance().GetToken(_tenantId, _appId,
	            _username, _password, _timeout, authority, _retryTimeout, resource, _timeBeforExpireInterval);
            wr.Headers.Add("Authorization", "Bearer " + authenticationResult.AccessToken);
        }
        
    }
	

}
