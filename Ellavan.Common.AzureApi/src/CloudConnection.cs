/*
 * Sends authenticated HTTP requests and exposes tenant details read through the Graph API. Get,
 * Post, Patch and Delete all end in CreateAndWriteReq, which uses a RequestProcessingManager set
 * up with the retry settings. CreateRequest builds each request, adding keep-alive, the timeout,
 * authorization from the IAuthorizationProvider, any extra headers, the content type and the
 * method. Stream and string bodies are first turned into byte arrays. TenantName and TenantId
 * share one lazily loaded organization, fetched through a GraphApiConnection that sends its
 * requests through this same object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.GraphApi.Helpers;
using Ellavan.Common.AzureApi.Helpers;
using Ellavan.Common.AzureAd.Authentication;
using ApiEndpointConfig = Ellavan.Common.AzureAd.ApiEndpointConfig;
using DefaultApiEndpointConfigFactory = Ellavan.Common.NationalClouds.DefaultApiEndpointConfigFactory;

namespace Ellavan.Common.AzureApi
{
    public class CloudConnection : IAuthenticatedClient
    {
        /// <summary>
        /// Seconds before expiry at which TokenCache treats a cached token as due for refresh;
        /// TokenCache uses it as a default argument.
        /// </summary>
        public const int DefaultTimeBeforExpireInterval = 60;
        public static readonly TimeSpan DefaultTimeout = CloudConnectionSettings.DefaultTimeout;
        private IAuthorizationProvider _provider;
        private string _tenant;
        private IOrganization _organization;
        private ApiEndpointConfig _apiEndpointConfig;
        private string _clientAppId;
        private string _contentType = "application/json";
        /// <summary>
        /// Never null after construction, because the constructor substitutes default settings when
        /// none are given.
        /// </summary>
        private readonly CloudConnectionSettings _settings;

        public CloudConnection(string tenant, string clientAppId, IAuthorizationProvider provider, ApiEndpointConfig apiEndpointConfig = null, CloudConnectionSettings settings = null)
        {
            SetTenant(tenant);
            SetClientAppId(clientAppId);
            _provider = provider;
            _apiEndpointConfig = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);
            _settings = settings ?? new CloudConnectionSettings();
        }

        public string Tenant { get { return _tenant; } }

        private void SetTenant(string tenant)
        {
            _tenant = tenant;
        }

        private IOrganization GetOrganization()
        {
            if (_organization == null)
            {

                // The query runs through this connection, so it uses the same provider, settings
                // and retries as every other request.
                var organizations = GraphObjectsHelper.GetAll<IOrganization>(new GraphApiConnection(this, this._apiEndpointConfig, Common.GraphApiVersion.AzureAdGraphV16), Organization.GraphUrlEntity);
                // SingleOrDefault throws when the query returns more than one organization; when
                // it returns none, the field stays null and the next call queries again.
                _organization = organizations.SingleOrDefault();
            }
            return _organization;
        }

        public string TenantName
        {
            get
            {
                return GetOrganization().GetOrganizationDetails();
            }
        }

        public string TenantId
        {
            get
            {
                return GetOrganization().ObjectId;
            }
        }

        public string ClientId { get { return _clientAppId; } }

        private void SetClientAppId(string clientAppId)
        {
            _clientAppId = clientAppId;
        }

        /// <summary>
        /// ConnectionContentType. Default value is "application/json".
        /// </summary>
        public string ContentType { get { return _contentType; } set { _contentType = value; } }

        private void AddHeaders(WebRequest req, Dictionary<string, string> headers)
        {
            if (headers == null)
                return;

            foreach (string header in headers.Keys)
            {
                // WebHeaderCollection.Add appends a value to a header that is already present
                // instead of replacing it.
                req.Headers.Add(header, headers[header]);
            }
        }

        public WebResponse Patch(string url, Stream strm, Dictionary<string, string> addHeaders = null)
        {
            // Stream.CopyTo reads until the stream ends, starting from its current position.
            var body = new MemoryStream();
            // Buffering into a byte array lets the request factory in CreateAndWriteReq write the
            // same bytes each time it is invoked.
            strm.CopyTo(body);
            return Patch(url, body.ToArray(), addHeaders);
        }

        public WebResponse Patch(string url, string body, Dictionary<string, string> addHeaders = null)
        {
            // GetBytes emits UTF-8 without a byte order mark, and ContentType declares no charset
            // by default.
            return Patch(url, System.Text.Encoding.UTF8.GetBytes(body), addHeaders);
        }

        public WebResponse Patch(string url, byte[] body, Dictionary<string, string> addHeaders = null)
        {
            // WebRequestMethods.Http has no constant for PATCH or DELETE, so those verbs are
            // written as literals.
            return CreateAndWriteReq(url, "PATCH", body, addHeaders);
        }

        public WebResponse Post(string url, Stream strm, Dictionary<string, string> addHeaders = null)
        {
            var body = new MemoryStream();
            strm.CopyTo(body);

            return Post(url, body.ToArray(), addHeaders);
        }

        public WebResponse Post(string url, string body, Dictionary<string, string> addHeaders = null)
        {
            return Post(url, System.Text.Encoding.UTF8.GetBytes(body), addHeaders);
        }

        public WebResponse Post(string url, byte[] body, Dictionary<string, string> addHeaders = null)
        {
            return CreateAndWriteReq(url, WebRequestMethods.Http.Post, body, addHeaders);
        }

        public WebResponse Get(string url, Dictionary<string, string> addHeaders = null)
        {
            // A null body makes CreateAndWriteReq skip writing a request stream.
            return CreateAndWriteReq(url, WebRequestMethods.Http.Get, null, addHeaders);
        }

        public WebResponse Delete(string url, Dictionary<string, string> addHeaders = null)
        {
            return CreateAndWriteReq(url, "DELETE", null, addHeaders);
        }

        private WebRequest CreateRequest(string url, string method, byte[] body, Dictionary<string, string> addHeaders)
        {
            var request = WebRequest.Create(url);

            var httpRequest = request as HttpWebRequest;
            // WebRequest.Create can return a non-HTTP request for other URI schemes, and such a
            // request has no KeepAlive.
            if (httpRequest != null)
                httpRequest.KeepAlive = _settings.RequestKeepAlive;

            request.Timeout = _settings.TimeoutMilliseconds;

            SetAuthorization(request, url);

            if (addHeaders != null)
                AddHeaders(request, addHeaders);

            request.ContentType = ContentType;
            request.Method = method;

            // Method is set before the stream is opened. CreateAndWriteReq always passes null here
            // and writes the body itself.
            if (body != null)
            {
                using (var contentStream = request.GetRequestStream())
                    contentStream.Write(body, 0, body.Length);
            }

            return request;
        }

        private WebResponse CreateAndWriteReq(string url, string method, byte[] body, Dictionary<string, string> addHeaders)
        {
            WebResponse retVal = null;
            try
            {

                System.Diagnostics.Trace.TraceInformation("Sending request: " + method + " " + url);
                // A new manager is made for each call, using RetryCount and RetryTimeout from the
                // settings.
                var requestProcessingManager = new RequestProcessingManager(this._settings.RetryCount, this._settings.RetryTimeout);
                // The factory never writes a body, so the branches below decide how and how often
                // the body is written.
                Func<WebRequest> createRequestFunc = () => CreateRequest(url, method, null, addHeaders);

                if (body == null)
                {
                    // With RecreateRequestOnRetry, the manager receives the factory instead of a
                    // built request, so it can create another request for a later attempt.
                    if (_settings.RecreateRequestOnRetry)
                        retVal = requestProcessingManager.GetResponse(createRequestFunc, this._settings.TimeoutMilliseconds);
                    else
                    {
                        var request = createRequestFunc();
                        // request.Timeout equals _settings.TimeoutMilliseconds, as set in
                        // CreateRequest.
                        retVal = requestProcessingManager.GetResponse(request, request.Timeout);
                    }
                }
                else
                {
                    if (!_settings.RecreateRequestOnRetry)
                    {
                        // One request is built and its body is written once; the using block
                        // closes the stream before the response is requested.
                        var request = createRequestFunc();
                        using (var requestStream = requestProcessingManager.GetRequestStream(request, request.Timeout))
                            requestStream.Write(body, 0, body.Length);

                        retVal = requestProcessingManager.GetResponse(request, request.Timeout);
                    }
                    else
                    {
                        // Each invocation builds a request through the manager, writes the whole
                        // body and then disposes the stream result, so every request handed to
                        // GetResponse already carries the complete body.
                        Func<WebRequest> createRequestWithWritingBodyFunc = () =>
                        {
                            using (var requestStreamResult = requestProcessingManager.GetRequestStream(createRequestFunc, this._settings.TimeoutMilliseconds))
                            {
                                var request = requestStreamResult.CreatedRequest;
                                requestStreamResult.Stream.Write(body, 0, body.Length);
                                return request;
                            }
                        };
                        retVal = requestProcessingManager.GetResponse(createRequestWithWritingBodyFunc, this._settings.TimeoutMilliseconds);
                    }
                }
            }
            catch (WebException ex)
            {   //response status code 4xx can be thorw on forbidden, badrequest and etc
                // Only WebException is traced here; throw; rethrows it with its stack trace
                // intact, and other exception types pass through without being traced.
                WebHelper.TraceWebException("Error in request: " + method + " " + url, ex);
                throw;
            }
            return retVal;
        }

        private AsyncWebResponce CreateAndWriteReqAsync(string url, string method, byte[] body, Dictionary<string, string> addHeaders)
        {
            // Unlike CreateRequest, this applies no keep-alive or timeout settings and no retries;
            // it writes the body synchronously and then wraps the request in AsyncWebResponce.
            var request = System.Net.WebRequest.Create(url);

            SetAuthorization(request, url);

            if (addHeaders != null)
                AddHeaders(request, addHeaders);

            request.ContentType = ContentType;
            request.Method = method;

            System.Diagnostics.Trace.TraceInformation("Sending request: " + method + " " + url);
            if (body != null)
            {
                using (var reqStream = request.GetRequestStream())
                    reqStream.Write(body, 0, body.Length);
            }

            AsyncWebResponce asyncWebResponce = new AsyncWebResponce(request);
            return asyncWebResponce;
        }

        private void SetAuthorization(WebRequest req, string url)
        {
            // The provider receives the target URL together with the request it must authorize.
            _provider.AddAuthorizationToWebRequest(req, url);
        }
    }
}
