using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.AzureApi.GraphApi
{
    /// <summary>
    /// Azure AD Graph API connection
    /// </summary>
    public class GraphApiConnection : GraphApiConnectionBase
    {
        /// <summary>
        /// The default enum value, so it can be declared const.
        /// </summary>
        public const GraphApiVersion DefaultGraphApiVersion = default(GraphApiVersion);

        private GraphApiVersion m_graphApiVersion;

        /// <summary>
        /// Initializes Azure AD Graph API connection.
        /// </summary>
        /// <param name="cloudConnection">cloud connection to use for API calls.</param>
        /// <param name="gApiVersion">version of Graph API that will be used.</param>
        public GraphApiConnection(ICloudConnection cloudConnection, GraphApiVersion gApiVersion)
            : base(cloudConnection)
        {
            this.m_graphApiVersion = gApiVersion;
        }

        /// <summary>
        /// Initializes Azure AD Graph API connection on the default Graph API version.
        /// </summary>
        public GraphApiConnection(ICloudConnection cloudConnection)
            : this(cloudConnection, DefaultGraphApiVersion)
        {
        }

        /// <summary>
        /// Get version of Graph API used for REST web requests.
        /// </summary>
        public GraphApiVersion GraphApiVersion
        {
            get { return m_graphApiVersion; }
            set { m_graphApiVersion = value; }
        }

        /// <summary>Tenant configured for connection.</summary>
        public string Tenant
        {
            get { return this.CloudConnection.Tenant; }
        }

        #region Inherited methods        
        /// <summary>
        /// Performs REST request using GET method to given URI (redefined of base).
        /// </summary>
        /// <param name="uri">URI to be used to web request.</param>
        /// <param name="addHeaders">dictionary of additional headers to be specified in web requests.</param>
        /// <param name="ct">cancellation token</param>
        /// <returns>Web response from HTTP server.</returns>
        public override WebResponse GetByUri(string uri, IDictionary<string, string> addHeaders, CancellationToken ct)
        {
            return CloudConnection.Get(
                ComprehenceWholeAbsoluteUri(uri),
                addHeaders, ct
                );
        }

        /// <summary>
        /// Performs asynchronous REST request using GET method to given URI (redefined of base).
        /// </summary>
        /// <param name="uri">URI to be used to web request.</param>
        /// <param name="addHeaders">dictionary of additional headers to be specified in web requests.</param>
        /// <param name="cb">callback to be called when response will be got.</param>
        /// <param name="state">state to be set for IAsyncResult.AsyncState.</param>
        /// <returns>IAsyncResult object representing asynchronous web request to server.</returns>
        public override IAsyncResult BeginGetByUri(string uri, IDictionary<string, string> addHeaders, AsyncCallback cb, object state)
        {
            return CloudConnection.BeginGet(
                ComprehenceWholeAbsoluteUri(uri),
                addHeaders, cb, state
                );
        }

        public override IAsyncResult BeginPostByUri(string uri, IDictionary<string, string> addHeaders, byte[] body, AsyncCallback cb, object state)
        {
            return CloudConnection.BeginPost(
                ComprehenceWholeAbsoluteUri(uri),
                addHeaders, body, cb, state
                );
        }

        public override IAsyncResult BeginDeleteByUri(string uri, IDictionary<string, string> addHeaders, AsyncCallback cb, object state)
        {
            return CloudConnection.BeginDelete(
                ComprehenceWholeAbsoluteUri(uri),
                addHeaders, cb, state
                );
        }

        public override IAsyncResult BeginPatchByUri(string uri, IDictionary<string, string> addHeaders, byte[] body, AsyncCallback cb, object state)
        {
            return CloudConnection.BeginPatch(
                ComprehenceWholeAbsoluteUri(uri),
                addHeaders, body, cb, state
                );
        }
        #endregion // Inherited methods

        #region Private members

        /// <summary>
        /// Make request absolute uri comprehensive.
        /// </summary>
        /// <param name="uri">URI to comprehence</param>
        /// <returns>Provided URI in comprehenced form</returns>
        /// <exception cref="ArgumentException">Thrown if provided URI is invalid.</exception>
        private string ComprehenceWholeAbsoluteUri(string uri)
        {
            // Null or empty input is rejected before any request is sent.
            if (string.IsNullOrEmpty(uri))
            {
                throw new ArgumentException("URI is null or empty string.", "uri");
            }

            // A version is appended only when the URI has no version marker yet, so a URI passed
            // twice is not given two versions.
            if (!uri.Contains(QsAPIVersion))
            {
                uri = uri + QpAPIVersion + m_graphApiVersion.ToRequestString();
            }
            return uri;
        }

        /// <summary>
        /// Check if URI implies HTTP requests without tenant qualification.
        /// </summary>
        /// <param name="uri">URI to be verified.</param>
        /// <returns>True if provided URI doesn't include tenant name, otherwise false.</returns>
        /// <remarks>
        /// Certain URI are not included tenant qualification, for example HTTP requests
        /// regarding Subscription information or resource group management.
        /// </remarks>
        private static bool IsApiAbsoluteUri(string uri)
        {
            // The tenantless prefix and "subscriptions/" paths are used as given; every other path
            // is placed under the tenant.
            if (uri.StartsWith(QsTenantlessUriPrefix))
                return false;

            return !uri.StartsWith("subscriptions/");
        }

        /// <summary>
        /// Check if URI points to some request with parameters (known by presence of '?').
        /// </summary>
        /// <param name="uri">URI to be verified.</param>
        /// <returns>True if provided URI has parameters, otherwise false.</returns>
        private static bool IsUriWithParameters(string uri)
        {
            // An existing version marker or any "?" counts as having parameters, so CreateUrl then
            // adds no version of its own.
            return uri.Contains(QpAPIVersion) || uri.Contains("?");
        }

        /// <summary>
        /// Create absolute URL with REST resource path and query parameters.
        /// </summary>
        /// <param name="resourcePath">API call to be specified in URL.</param>
        /// <param name="queryParameters">Query parameters to be specified in URL.</param>
        /// <remarks>
        /// This method specify also tenant name (unless resourcePath is a tenant-less URI) to URL
        /// and API version that should be used for REST calls.
        /// 
        /// In case resourcePath already contains parameters, API version is not added to it.
        /// </remarks>
        protected override string CreateUrl(string resourcePath, string queryParameters)
        {
            // For example with tenant "contoso.com" and path "users", the path is formatted into
            // the tenant base address.
            string url = IsApiAbsoluteUri(resourcePath)
                ? string.Format(QpAPIBase, this.CloudConnection.Tenant, resourcePath)
                : resourcePath;

            // The check runs on resourcePath, not on url, because the tenant base address may
            // itself contain "?".
            if (!IsUriWithParameters(resourcePath))
            {
                // The first parameter starts with the "?" marker, and any later one is joined with
                // the separator.
                url += (!url.Contains(QsSomeParameter) ? QsSomeParameter : QpParameterSeparator);
                url += string.Format(QpAPIVersionFormat, m_graphApiVersion.ToRequestString());
            }
            // Add parameters in url query if there are parameters.
            if (!string.IsNullOrEmpty(queryParameters))
            {
                // Caller parameters are always joined with the separator, so they come after the
                // version or after parameters already in the path.
                url += QpParameterSeparator + queryParameters;
            }

            return url;

        } // CreateUrl()
        #endregion
    }
}
