// Written from its callers (CloudConnection, 126 SubscriptionMsoReader): the access tokens of one
// set of token request options, fetched asynchronously from the Azure AD token endpoint and kept
// until MinGapBeforeExpiration before they expire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization.Json;
using Common.Logging;
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.SitLib.AsyncUtil;

namespace Ellavan.O365.Spa.AzureApi
{
    public class TokenCache : AsyncObjectBase<AuthResult>
    {
        private readonly TokenRequestOptions options;
        private readonly ILog logger;
        private readonly Dictionary<string, AuthResult> tokens = new Dictionary<string, AuthResult>();

        public TokenCache(TokenRequestOptions options, ILog logger)
        {
            this.options = options;
            this.logger = logger;
        }

        /// <summary>
        /// Token for the resource (authority) signed in with a certificate assertion.
        /// </summary>
        public IAsyncResult BeginGet(string tenant, string resource, string clientId, ICertificate certificate, AsyncCallback callback, object state)
        {
            string key = Key(tenant, resource, clientId, "cert:" + certificate.Thumbprint);
            return Begin(tenant, key, helper => helper.CreateAuthRequestBody(resource, clientId, certificate), callback, state);
        }

        /// <summary>
        /// Token for the resource signed in with a user name and password, or with a client secret
        /// when the user name is empty.
        /// </summary>
        public IAsyncResult BeginGet(string tenant, string resource, string clientId, string username, string password, AsyncCallback callback, object state)
        {
            string key = Key(tenant, resource, clientId, "user:" + (username ?? string.Empty).ToLowerInvariant() + "|" + (password ?? string.Empty).GetHashCode());
            return Begin(tenant, key, helper => helper.CreateAuthRequestBody(resource, clientId, password, username), callback, state);
        }

        public AuthResult EndGet(IAsyncResult iar)
        {
            if (iar is CachedResult)
                return End<CachedResult>(iar);
            if (iar is FetchResult)
                return End<FetchResult>(iar);
            return TimeOutPolicy<AuthResult>.EndInvoke(iar);
        }

        public void Abort(IAsyncResult iar)
        {
            if (iar is CachedResult)
                return;
            if (iar is FetchResult)
                Abort<FetchResult>(iar);
            else
                TimeOutPolicy<AuthResult>.Abort(iar);
        }

        private static string Key(string tenant, string resource, string clientId, string credential)
        {
            return (tenant ?? string.Empty).ToLowerInvariant() + "|" + (resource ?? string.Empty).ToLowerInvariant() + "|"
                + (clientId ?? string.Empty).ToLowerInvariant() + "|" + credential;
        }

        /// <summary>
        /// The token endpoint: AuthEndpoint with the tenant put in its "{0}", or the tenant added as
        /// a path segment, followed by "/oauth2/token".
        /// </summary>
        internal string GetTokenUrl(string tenant)
        {
            string endpoint = options.AuthEndpoint ?? string.Empty;
            string authority = endpoint.Contains("{0}") ? string.Format(endpoint, tenant) : endpoint.TrimEnd('/') + "/" + tenant;
            return authority.TrimEnd('/') + "/oauth2/token";
        }

        private IAsyncResult Begin(string tenant, string key, Func<GraphAPIAuthHelper, byte[]> body, AsyncCallback callback, object state)
        {
            lock (tokens)
            {
                if (tokens.TryGetValue(key, out AuthResult cached)
                    && DateTimeOffset.UtcNow + options.MinGapBeforeExpiration < cached.ExpiresOn)
                {
                    return new CachedResult(cached, callback, state);
                }
            }

            string url = GetTokenUrl(tenant);
            byte[] content = body(new GraphAPIAuthHelper(tenant, url));
            if (options.RequestTimeout <= TimeSpan.Zero)
                return new FetchResult(this, key, url, content, callback, state);
            var func = new AsyncFunc<AuthResult>(
                (cb, st) => new FetchResult(this, key, url, content, cb, st),
                AsyncResultBase<AuthResult>.End<FetchResult>,
                AsyncResultBase.Abort<FetchResult>);
            return new TimeOutPolicy<AuthResult>(func, options.RequestTimeout).BeginInvoke(callback, state);
        }

        private void Store(string key, AuthResult token)
        {
            lock (tokens)
                tokens[key] = token;
        }

        private sealed class CachedResult : AsyncResultBase<AuthResult>
        {
            public CachedResult(AuthResult token, AsyncCallback callback, object state) : base(callback, state)
            {
                Result = token;
                OnComplete(true);
            }

            public override void Abort()
            {
            }
        }

        /// <summary>
        /// Posts the token request (with the options' retries) and reads the reply; an error reply
        /// of the endpoint becomes a GraphAPIAuthException.
        /// </summary>
        private sealed class FetchResult : AsyncYieldResult<AuthResult>
        {
            private readonly TokenCache owner;
            private readonly string key;
            private readonly RequestInfo request;

            public FetchResult(TokenCache owner, string key, string url, byte[] content, AsyncCallback callback, object state)
                : base(callback, state)
            {
                this.owner = owner;
                this.key = key;
                request = new RequestInfo(url, "POST", "application/x-www-form-urlencoded", content, null);
                Init();
            }

            protected override IEnumerable<object> CreateEnum()
            {
                RequestOptions webOptions = owner.options.WebRequestOptions ?? new RequestOptions();
                var send = new AsyncFunc<WebResponse>(
                    (a, o) => AsyncWebRequest.BeginRequest(request, webOptions, a, o),
                    AsyncWebRequest.EndRequest,
                    AsyncWebRequest.Abort);
                var retry = new RetryPolicy<WebResponse>(send, owner.options.ErrorHandler);
                IAsyncResult iar = retry.BeginInvoke(OnAsyncEnd, null);
                if (WaitRequired(retry.Abort, iar))
                    yield return null;

                WebResponse response;
                try
                {
                    response = retry.EndInvoke(iar);
                }
                catch (Exception ex) when (AsyncResultException.UnwrapAsyncException(ex) is WebException web && web.Response != null)
                {
                    owner.logger?.Error("Token request to " + request.Url + " failed: " + web.Message);
                    // The endpoint's error reply tells why; the error handler has read it already,
                    // so it is read again only where the stream can be rewound.
                    Stream body = web.Response.GetResponseStream();
                    if (body == null || !body.CanSeek)
                        ExceptionDispatchInfo.Capture(web).Throw();
                    body.Position = 0;
                    response = web.Response;
                }

                AuthResponse reply;
                using (response)
                using (var stream = response.GetResponseStream())
                {
                    reply = (AuthResponse)new DataContractJsonSerializer(typeof(AuthResponse)).ReadObject(stream);
                }
                AuthResult token = GraphAPIAuthHelper.ParseAuthResponse(reply);
                owner.Store(key, token);
                Result = token;
                OnComplete();
            }
        }
    }
}
