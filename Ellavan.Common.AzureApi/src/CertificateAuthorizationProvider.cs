/*
 * Adds a bearer token to outgoing web requests, using Azure AD certificate authentication. The
 * auth endpoint is resolved once in the constructor. Each AddAuthorizationToWebRequest call then
 * builds a new GraphAPIAuthentificator and requests a token for the resource taken from the URL.
 * The base class is used for the resource lookup and, through the second constructor, for timeout
 * and expiry settings.
 */
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.NationalClouds;
using System;
using System.Net;

namespace Ellavan.Common.AzureApi
{
    public class CertificateAuthorizationProvider : BaseAuthorizationProvider, IAuthorizationProvider
    {
        private readonly string _tenantId;
        private readonly string _appId;
        private readonly ICertificate _certificate;
        /// <summary>
        /// Resolved once at construction from the validated endpoint configuration;
        /// GetAuthEndpointBase handles a null config as well.
        /// </summary>
        private readonly string _authEndpointBase;

        public
            CertificateAuthorizationProvider(string tenantId, string appId, ICertificate certificate,
                ApiEndpointConfig apiEndpointConfig = null)
        {
            _tenantId = tenantId;
            _appId = appId;
            _certificate = certificate;
            _authEndpointBase = GetAuthEndpointBase(apiEndpointConfig);
        }


        /// <summary>
        /// Passes the timeouts and expiry interval to the base class; the first constructor leaves
        /// the base defaults in place.
        /// </summary>
        public
            CertificateAuthorizationProvider(string tenantId, string appId, ICertificate certificate,
                TimeSpan timeout, TimeSpan? retryTimeout, int timeBeforExpireInterval,
                ApiEndpointConfig apiEndpointConfig = null) : base(timeout, retryTimeout, timeBeforExpireInterval)
        {
            _tenantId = tenantId;
            _appId = appId;
            _certificate = certificate;
            _authEndpointBase = GetAuthEndpointBase(apiEndpointConfig);
        }
        
        private string GetAuthEndpointBase(ApiEndpointConfig apiEndpointConfig)
            => DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig).AzureADAuthenticationEndpoint;

        /// <summary>
        /// Keeps no token between calls, so every request triggers a fresh token request.
        /// </summary>
        public void AddAuthorizationToWebRequest(WebRequest wr, string url)
        {
            var resource = ExtractResource(url);

            GraphAPIAuthentificator authentificator =
            new GraphAPIAuthentificator(_tenantId, _authEndpointBase);
            // _tenantId serves twice here: it is checked and formatted into the token URL, and it
            // also goes into the client assertion.
            var authResult = authentificator.GetToken(_tenantId, resource, _appId, _certificate);
            wr.Headers.Add("Authorization", "Bearer " + authResult.AccessToken);
        }

       
    }

    
}
