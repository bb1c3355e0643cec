using System.Collections.Generic;
using System.Net;
using Ellavan.Common.AzureApi.Common.Services;
namespace Ellavan.Common.AzureApi.DiffQuery
{
    /// <summary>
    /// Delta query paginator for directory objects, parsing each page by string search.
    /// </summary>
    public sealed class DiffQueryPaginator : DiffQueryPaginatorBase
    {
        public DiffQueryPaginator(IGraphApiConnection graphApiConnection) : base(graphApiConnection)
        {
        }

        // Added from its caller (049 GraphObjectsApiFactory): the legacy diff query runs on Azure
        // AD Graph.
        public DiffQueryPaginator(IAuthenticatedClient authenticatedClient, Ellavan.Common.AzureAd.ApiEndpointConfig apiEndpointConfig)
            : this(new GraphApi.GraphApiConnection(authenticatedClient, apiEndpointConfig))
        {
        }

        protected override WebResponse GetDiffQueryResponse(string deltaLink, Dictionary<string, string> addHeaders = null)
        {
            string value = DiffQueryResourceSet.directoryObjects.ToString();
            // The stored link is a query string without a leading "?"; the connection joins it to
            // the url with "&".
            string text = deltaLink;
            return graphApiConnection.Get(value, text, addHeaders);
        }

        protected override Dictionary<string, string> GetDiffQueryHeaders(string deltaLink)
        {
            // The header value depends on whether a delta link exists.
            return new Dictionary<string, string>
            {
                {
                    "Prefer",
                    string.IsNullOrEmpty(deltaLink) ? BoolExtensions.TrueJsonLiteralName : "return=representation"
                }
            };
        }

        protected override DiffQueryPage ParseResponse(string response)
        {
            DiffQueryPage diffQueryPage = new DiffQueryPage();
            // A page is the last one once the reply carries a delta link instead of a next link.
            diffQueryPage.LastPage = response.Contains("@odata.deltaLink");
            diffQueryPage.DeltaLink = GetUrlFromResponse(response, DiffQueryResourceSet.directoryObjects);
            diffQueryPage.DiffQueryValue = GetContent(response);
            return diffQueryPage;
        }

        private string GetUrlFromResponse(string json, DiffQueryResourceSet resource)
        {
            // The query string, token parameter included, is read from the text after
            // "directoryObjects/delta?" up to the next double quote; next and delta links both carry it.
            string text = resource.ToString() + "/delta?";
            // If the marker is absent IndexOf gives -1, so the start becomes the marker length
            // minus one and the slice takes unrelated text.
            int start = json.IndexOf(text, System.StringComparison.OrdinalIgnoreCase) + text.Length;
            int end = json.IndexOf("\"", start, System.StringComparison.OrdinalIgnoreCase);
            return json.Substring(start, end - start);
        }

        private string GetContent(string json)
        {
            // Same slicing as the converter: skip "value" plus 3 characters and keep through the
            // last "]".
            int start = json.IndexOf("value", System.StringComparison.OrdinalIgnoreCase) + 8;
            int end = json.LastIndexOf("]", System.StringComparison.OrdinalIgnoreCase) + 1;
            return json.Substring(start, end - start);
        }
    }
}
