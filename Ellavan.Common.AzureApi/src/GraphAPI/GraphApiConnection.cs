/*
 * Prepares request URLs for a tenant's directory Graph endpoint, on top of GraphApiConnectionBase.
 * The constructor validates the endpoint configuration and keeps its AzureADGraphEndpoint. From
 * that value it builds a format template with slots for the tenant and the resource path.
 * CreateUrl fills the template for relative paths and passes other paths through unchanged. It
 * then adds an api-version query part unless the path already carries a version marker. GetByUri
 * appends the version to URIs that lack the GraphApi marker before handing them to the base class.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureAd;
using Ellavan.Common.Exchange;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.Common.AzureApi.GraphApi
{
    /// <summary>
    /// The <code>GraphApiConnection</code> class implements connection to Azure Graph API
    /// </summary>
    public sealed class GraphApiConnection : GraphApiConnectionBase
    {
        /// <summary>
        /// Format template built in the constructor: CreateUrl puts the tenant in {0} and the
        /// resource path in {1}.
        /// </summary>
        private string _azureAdGraphEndpoint;
        /// <summary>
        /// Read on every URL build, so setting GraphApiVersion after construction changes the
        /// version used in later requests.
        /// </summary>
        private Common.GraphApiVersion _gApiVersion;
        private readonly string _officeApiEndpoint;
        
        public GraphApiConnection(
            IAuthenticatedClient authenticatedClient,
            ApiEndpointConfig apiEndpointConfig = null,
            Common.GraphApiVersion gApiVersion = DefaultGraphApiVersion) : base(authenticatedClient)
        {
            GraphApiVersion = gApiVersion;
            var validEndpointConfig = NationalClouds.DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);
            // This line must run before the next one, which reads the endpoint back through
            // AzureADGraphEndpoint to build the template.
            _officeApiEndpoint = validEndpointConfig.AzureADGraphEndpoint;
            AzureAdGraphEndpoint = AzureADGraphEndpoint + "/{0}/{1}"; //tenant/resource path
        }

        public const Common.GraphApiVersion DefaultGraphApiVersion = Common.GraphApiVersion.AzureAdGraphV16;

        /// <summary>
        /// Gets the format string for Azure Graph API URL
        /// </summary>
        private string AzureAdGraphEndpoint
        {
            get { return _azureAdGraphEndpoint; }
            set { _azureAdGraphEndpoint = value; }
        }

        public override Common.GraphApiVersion GraphApiVersion
        {
            get
            {
                return _gApiVersion;
            }
            set
            {
                _gApiVersion = value;
            }
        }

        public string AzureADGraphEndpoint
        {
            get { return _officeApiEndpoint; }
        }

        public string Tenant
        {
            get { return CloudConnection.Tenant; }
        }

        public override WebResponse GetByUri(string uri, Dictionary<string, string> addHeaders = null)
        {
            // Null or empty URIs are rejected before any version handling.
            if (string.IsNullOrEmpty(uri))
            {
                throw new ArgumentException(QMsGraphApiConnection.CannotCreateReportRequest, nameof(uri));
            }

            if (!uri.Contains(StringConstants.GraphApi))
            {
                uri = uri + StringConstants.QueryElipsePostfix + MsGraphApiVersionUtils.ToRequestString(this.GraphApiVersion);
            }

            return base.GetByUri(uri, addHeaders);
        }

        protected override string CreateUrl(string resourcePath, string queryParameters)
        {
            // Example: the relative path "users" with tenant "t1" and version string V becomes
            // "<endpoint>/t1/users", then the QuestionMark separator and "api-version=V".
            var url = IsRelativePath(resourcePath)
                ? string.Format(AzureAdGraphEndpoint, CloudConnection.Tenant, resourcePath)
                : resourcePath;

            // The test looks at the original resourcePath, not at url, so an absolute path that
            // already holds a version marker gets no second one.
            if (!ResourcePathHasAnApiVersion(resourcePath))
            {
                // Chooses the separator by whether url already contains the QuestionMark constant,
                // so an existing query string is extended rather than restarted.
                url += !url.Contains(StringConstants.QuestionMark) ?  StringConstants.QuestionMark : StringConstants.Ampersand;
                url += string.Format("api-version={0}", MsGraphApiVersionUtils.ToRequestString(GraphApiVersion));
            }

            // Extra parameters are always joined with the Ampersand separator, after the
            // api-version part when one was added.
            if (!string.IsNullOrEmpty(queryParameters))
            {
                url += StringConstants.Ampersand + queryParameters;
            }
            return url;
        }

        private static bool ResourcePathHasAnApiVersion(string resourcePath)
        {
            return resourcePath.Contains(StringConstants.QueryElipsePostfix)
                || resourcePath.Contains(StringConstants.ApiVersion);
        }
    }
}
