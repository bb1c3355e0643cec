// Written from its callers (GraphObjectsApiFactory, MsGraphDiffQueryPaginator; 050, 101, 102): the
// Microsoft Graph counterpart of GraphApiConnection (Azure AD Graph).
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.NationalClouds;

namespace Ellavan.Common.MicrosoftGraph
{
    /// <summary>
    /// Relative paths are sent to the cloud's Microsoft Graph endpoint under the version segment
    /// ("v1.0" or "beta"), unless the path already starts with one; absolute addresses pass as they
    /// are.
    /// </summary>
    public class MsGraphApiConnection : GraphApiConnectionBase
    {
        private readonly string _msGraphEndpoint;

        public MsGraphApiConnection(
            IAuthenticatedClient authenticatedClient,
            ApiEndpointConfig apiEndpointConfig = null,
            GraphApiVersion gApiVersion = GraphApiVersion.MsGraphV1) : base(authenticatedClient)
        {
            GraphApiVersion = gApiVersion;
            _msGraphEndpoint = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig).MicrosoftGraphEndpoint;
        }

        public override GraphApiVersion GraphApiVersion { get; set; }

        protected override string CreateUrl(string resourcePath, string queryParameters)
        {
            var url = resourcePath;
            if (IsRelativePath(resourcePath))
            {
                var path = resourcePath.TrimStart('/');
                var version = GraphApiVersion.ToRequestString();
                if (!path.StartsWith(version + "/") && !path.StartsWith("v1.0/") && !path.StartsWith("beta/"))
                    path = version + "/" + path;
                url = _msGraphEndpoint.TrimEnd('/') + "/" + path;
            }

            if (!string.IsNullOrEmpty(queryParameters))
            {
                var query = queryParameters.TrimStart('?');
                url += (url.Contains("?") ? "&" : "?") + query;
            }
            return url;
        }
    }
}
