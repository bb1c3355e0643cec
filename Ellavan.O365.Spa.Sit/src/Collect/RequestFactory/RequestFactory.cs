/*
 * Base class for factories that build authenticated POST requests to a site's process-query
 * endpoint. The first CreateRequest call runs the subclass's Init. Every call obtains a bearer
 * token through UpdateAccessToken, which caches the token returned by the subclass's UpdateToken
 * and renews it when it is within one minute of expiry.
 */
using System;
using System.Net;
using Ellavan.O365.Spa.Core.Common;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Collect.RequestFactory
{
    internal abstract class RequestFactory : IRequestFactory
    {
        private readonly object sync = new object();

        private AuthInfo authInfo;
        /// <summary>
        /// A safety margin: a token is renewed once it is within this span of its expiration.
        /// </summary>
        private readonly TimeSpan expireDate = TimeSpan.FromMinutes(1);

        private bool isInited = false;

        protected readonly string Url;
        protected readonly bool IsTeams;
        protected readonly ConnectInfo ConnectInfo;
        protected readonly RequestConfiguration RequestConfiguration;
        protected readonly CancellationToken CancellationToken;

        public RequestFactory(string url, bool isTeams, ConnectInfo connectInfo, RequestConfiguration requestConfiguration, CancellationToken cancellationToken)
        {
            Url = url;
            IsTeams = isTeams;
            ConnectInfo = connectInfo;
            RequestConfiguration = requestConfiguration;
            CancellationToken = cancellationToken;
        }

        /// <summary>
        /// Builds a request that sends queryRequest as its body, sets the bearer token, the user
        /// agent from ConnectInfo and RequestTimeout as its timeout, and accepts gzip or deflate
        /// responses.
        /// </summary>
        public WebRequest CreateRequest(string queryRequest)
        {
            if (!this.isInited)
            {
                this.Init();
                this.isInited = true;
            }
            var accessToken = UpdateAccessToken();
            var webRequest = (HttpWebRequest)WebRequest.Create(RequestHelper.GetProcessQueryUrl(Url));
            webRequest.Method = "POST";
            webRequest.UserAgent = ConnectInfo.Application;
            webRequest.Timeout = RequestConfiguration.RequestTimeout;
            webRequest.Pipelined = false;
            webRequest.ContentType = "application/json; odata=verbose";
            webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            webRequest.Headers.Add("Authorization", "Bearer " + accessToken);
            webRequest.Headers.Add("Accept", "application/json;odata=verbose");

            RequestHelper.WriteRequestBody(webRequest, queryRequest);
            return webRequest;
        }

        private string UpdateAccessToken()
        {
            // Double-checked locking: the unlocked check avoids taking the lock while the token is
            // fresh, and the check inside the lock keeps concurrent callers from fetching a token
            // twice. Example: with Expiration at 10:00 UTC, calls from 09:59 UTC onward renew it.
            if (authInfo == null || authInfo.Expiration - expireDate <= DateTime.UtcNow)
                lock (sync)
                    if (authInfo == null || authInfo.Expiration - expireDate <= DateTime.UtcNow)
                    {
                        // Cancellation is checked only when a new token is actually needed.
                        CancellationToken.ThrowIfCancellationRequested();

                        authInfo = this.UpdateToken();
                    }
            return authInfo.Token;
        }

        /// <summary>
        /// Must return the token and its expiration; the expiration is compared against
        /// DateTime.UtcNow.
        /// </summary>
        protected abstract AuthInfo UpdateToken();

        protected virtual void Init()
        {
        }

        protected class AuthInfo
        {
            private string value;
            private DateTime expiration;

            public string Token { get => value; set => this.value = value; }
            public DateTime Expiration { get => expiration; set => expiration = value; }
        }
    }
}
