/*
 * Sends authenticated JSON HTTP requests. Each Begin method packs the URL, method, ContentType,
 * body and extra headers into a RequestInfo and starts an asynchronous operation. For a
 * RequestAsyncResult, that operation first gets an access token from the shared TokenCache, then
 * sends the request with a Bearer header under a RetryPolicy built with the configured error
 * handler. End and Abort accept either that result type or one run under TimeOutPolicy, and Get
 * turns BeginGet and End into a blocking call that honours a CancellationToken.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Threading;
using Common.Logging;
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.AzureApi
{
	public partial class CloudConnection : AsyncObjectBase<WebResponse>, ICloudConnection
	{
        /// <summary>
        /// Read by BeginRequest on every call, so a change applies to requests started after it.
        /// </summary>
        private string contentType = @"application/json; charset=utf-8";
        private TimeSpan timeout;
        /// <summary>
        /// Supplied by the caller rather than created here, and handed to every RequestAsyncResult
        /// of this connection.
        /// </summary>
        private TokenCache cache;
        private IErrorHandler errorHandler;
        private RequestOptions webRequestOptions;
        private string tenant;
        private string clientId;
        private string username;
        /// <summary>
        /// Used only when certificate is null, because a certificate takes precedence when getting
        /// a token.
        /// </summary>
        private SecureString password;
        private ICertificate certificate;

        public CloudConnection(CloudConnectionOptions cco, TokenCache tc)
        {
            SetTenant(cco.Tenant);
            SetClientId(cco.ClientAppId);
            username = cco.UserName;
            password = cco.Secret;
            certificate = cco.Certificate;
            timeout = cco.RequestTimeout;
            errorHandler = cco.ErrorHandler;
            webRequestOptions = cco.WebRequestOptions;
            cache = tc;
        }

        public string ContentType
        {
            get => contentType;
            set => contentType = value;
        }
        public string Tenant => tenant;

        private void SetTenant(string tenant)
        {
            this.tenant = tenant;
        }

        public string ClientId => clientId;

        private void SetClientId(string clientId)
        {
            this.clientId = clientId;
        }

        /// <summary>
        /// Blocks until the response arrives or ct is cancelled. WaitAny returns 0 when the token
        /// fires first, and the wait is skipped entirely when the request completed synchronously.
        /// </summary>
        public WebResponse Get(string url, IDictionary<string, string> addHeaders, CancellationToken ct)
        {
            WebResponse result = null;
            IAsyncResult ar = BeginGet(url, addHeaders, null, null);
            if (!ar.CompletedSynchronously)
            {
                if (WaitHandle.WaitAny(new[] { ct.WaitHandle, ar.AsyncWaitHandle }) == 0)
                {
                    // Abort(ar) stops both a direct request and one run under the timeout policy.
                    Abort(ar);
                }
            }

            try
            {	//wait for result response
                WebResponse response = End(ar);
                result = response;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // A failure that follows cancellation is rethrown as OperationCanceledException,
                // so an aborted request surfaces as cancellation; otherwise the original exception
                // propagates.
                ct.ThrowIfCancellationRequested();
                throw;
            }
            return result;
        }

        public IAsyncResult BeginGet(
            string url,
            IDictionary<string, string> addHeaders,
            AsyncCallback callback, object state)
        {
            // GET and DELETE send an empty array rather than a null body.
            return BeginRequest(url, @"GET", addHeaders, new byte[0], callback, state);
        }

        public IAsyncResult BeginDelete(
            string url,
            IDictionary<string, string> addHeaders,
            AsyncCallback callback, object state)
        {
            return BeginRequest(url, @"DELETE", addHeaders, new byte[0], callback, state);
        }

        public IAsyncResult BeginPost(
            string url,
            IDictionary<string, string> addHeaders,
            byte[] body,
            AsyncCallback callback,
            object state)
        {
            return BeginRequest(url, "POST", addHeaders, body, callback, state);
        }
        public IAsyncResult BeginPatch(
            string url,
            IDictionary<string, string> addHeaders,
            byte[] body,
            AsyncCallback callback,
            object state)
        {
            return BeginRequest(url, "PATCH", addHeaders, body, callback, state);
        }

        IAsyncResult BeginRequest(
            string url,
            string method,
            IDictionary<string, string> addHeaders,
            byte[] content,
            AsyncCallback callback,
            object state)
        {
            RequestInfo request = new RequestInfo(url, method, ContentType, content, addHeaders);

            return BeginRequest(request, callback, state);
        }

        public WebResponse End(IAsyncResult iar)
        {
            // Dispatches on the concrete result type; any other result is treated as one from
            // TimeOutPolicy.
            if (iar is RequestAsyncResult)
            {
                return AsyncResultBase<WebResponse>.End<RequestAsyncResult>(iar);
            }

            return TimeOutPolicy<WebResponse>.EndInvoke(iar);
        }

        public void Abort(IAsyncResult iar)
        {
            if (iar is RequestAsyncResult)
            {
                AsyncResultBase.Abort<RequestAsyncResult>(iar);
                return;
            }

            TimeOutPolicy<WebResponse>.Abort(iar);
        }

        /// <summary>
        /// Runs one request as steps written as an iterator: each yield return null hands control
        /// back while a step is pending, with OnAsyncEnd passed as that step's callback.
        /// </summary>
        private sealed class RequestAsyncResult : AsyncYieldResult<WebResponse>
        {
            private CloudConnection owner;
            private TokenCache cache;
            private RequestInfo request;
            private RequestOptions options;

            public RequestAsyncResult(CloudConnection owner, RequestInfo request, RequestOptions options, AsyncCallback callback, object state)
                : base(callback, state)
            {
                this.owner = owner;
                cache = owner.cache;
                this.request = request;
                this.options = options;
                Init();
            }

            protected override IEnumerable<object> CreateEnum()
            {
                string authority = GetAuthority(request.Url);

                var authentication_act_token_iar = new AsyncFunc<AuthResult>(
                    (a, o) =>
                    {
                        // A certificate, when present, is used instead of the username and
                        // password.
                        if (owner.certificate != null)
                        {
                            return cache.BeginGet(owner.Tenant, authority, owner.ClientId, owner.certificate, a, o);
                        }
                        return cache.BeginGet(owner.Tenant, authority, owner.ClientId, owner.username, owner.password.GetString(), a, o);
                    },
                    cache.EndGet,
                    cache.Abort);
                var iar = authentication_act_token_iar.BeginInvoke(OnAsyncEnd, null);
                // Yields only when WaitRequired reports that the token call must be awaited; the
                // web request below is guarded the same way.
                if (WaitRequired(authentication_act_token_iar.Abort, iar))
                {
                    yield return null;
                }
                string accessToken = authentication_act_token_iar.EndInvoke(iar).AccessToken;

                IDictionary<string, string> headers = request.Headers;
                // The Authorization header is added to the headers taken from the original
                // RequestInfo. A new RequestInfo then carries them with the same URL, method,
                // content type and body.
                headers.Add("Authorization", "Bearer " + accessToken);
                RequestInfo authorizedRequest = new RequestInfo(request.Url, request.Method, request.ContentType, request.Body, headers);

                var response_iar = new AsyncFunc<WebResponse>(
                    (a, o) => AsyncWebRequest.BeginRequest(authorizedRequest, options, a, o),
                    AsyncWebRequest.EndRequest,
                    AsyncWebRequest.Abort
                );

                // Every attempt under the retry policy sends the same authorized request, so all
                // retries reuse the one token.
                RetryPolicy<WebResponse> rp = new RetryPolicy<WebResponse>(
                    response_iar,
                    owner.errorHandler);

                iar = rp.BeginInvoke(OnAsyncEnd, null);

                if (WaitRequired(rp.Abort, iar))
                {
                    yield return null;
                }

                // Stores the response and signals completion before the final yield.
                Result = rp.EndInvoke(iar);
                OnComplete();
                yield return null;
            }

            private static string GetAuthority(string uri)
            {
                int pos = 0;
                var low = uri.ToLower();
                pos = low.IndexOf(@"://");
                pos = low.IndexOf(@"/", pos < 0 ? 1 : pos + 3);
                if (pos > 0)
                {
                    return uri.Substring(0, pos);
                }
                return uri;
            }
        }
    }
    
}
