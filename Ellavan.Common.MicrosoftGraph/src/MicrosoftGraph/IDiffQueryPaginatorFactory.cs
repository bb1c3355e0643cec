/*
 * Declares a factory for diff query paginators, built from an authenticated client, a Graph
 * endpoint configuration and diff query settings.
 */
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.DiffQuery;
using Ellavan.Common.AzureAd;

namespace Ellavan.Common.MicrosoftGraph
{
    public interface IDiffQueryPaginatorFactory
    {
        IDiffQueryPaginator CreateDiffQueryPaginator(
            IAuthenticatedClient authenticatedClient,
            ApiEndpointConfig msGraphApiEndpointReader,
            DiffQuerySettings settings);
    }
}
