/*
 * Adds a bearer token to web requests by obtaining an access token for a tenant, app and password
 * through TokenCache, with timing settings taken from the base provider.
 */
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.AzureApi.Resources;
using Ellavan.Common.AzureAd;
using Ellavan.Common.NationalClouds;
using System;
using System.Net;
using System.Security;
using AzureApi.Strings;

namespace Ellavan.Common.AzureApi
{
    public class PasswordAuthorizationProvider : BaseAuthorizationProvider, IAuthorizationProvider
    {
        private readonly SecureString password;
        private readonly string tenantId;
        private readonly string appId;
        private readonly ApiEndpointConfig apiEndpointConfig;

        public PasswordAuthorizationProvider(
            string tenantId,
            string appId,
            SecureString password,
            ApiEndpointConfig apiEndpointConfig = null)
        {
            this.tenantId = tenantId;
            this.appId = appId;
            this.password = password;
            // The endpoint config is passed through DefaultApiEndpointConfigFactory.Validate, so a
            // null argument is handled there rather than stored as given.
            this.apiEndpointConfig = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);
        }

        public PasswordAuthorizationProvider(
            string tenantId,
            string appId,
            SecureString password,
            TimeSpan timeout,
            TimeSpan? retryTimeout,
            int timeBeforeExpireInterval,
            ApiEndpointConfig apiEndpointConfig = null) :
                base(timeout, retryTimeout, timeBeforeExpireInterval)
        {
            this.tenantId = tenantId;
            this.appId = appId;
            this.password = password;
            this.apiEndpointConfig = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);
        }

        public void AddAuthorizationToWebRequest(WebRequest wr, string url)
        {
            // A national cloud template switches the authority to the config's Azure AD endpoint;
            // otherwise the fixed default authority is used.
            string authorityType = apiEndpointConfig.HasNationalCloudTemplate ? apiEndpointConfig.AzureADAuthenticationEndpoint : AppStrings.AuthorityType;
            // The token resource is derived from the target URL, so requests to different services
            // can receive different tokens.
            string resource = ExtractResource(url);
            var result = TokenCache.Instance().GetToken(
            tenantId,
            appId,
            password,
            _timeout,
            authorityType,
            _retryTimeout,
            resource,
            _timeBeforExpireInterval);

            // The header value is the bearer prefix followed by the access token.
            wr.Headers.Add(AppStrings.Authorization, AppStrings.BearerWithWhitespace + result.AccessToken);
        }
    }
}
