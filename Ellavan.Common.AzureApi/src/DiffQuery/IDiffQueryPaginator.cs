/*
 * Takes a delta link and returns one DiffQueryPage of results.
 */
namespace Ellavan.Common.AzureApi.DiffQuery
{
    public interface IDiffQueryPaginator
    {
        DiffQueryPage PerformDiffQuery(string deltaLink);
    }
}
