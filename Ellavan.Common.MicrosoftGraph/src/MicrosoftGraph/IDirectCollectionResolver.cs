/*
 * Declares how the JSON node for an object id is fetched; TreeCollector treats a null node as an
 * empty collection.
 */
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.Common.MicrosoftGraph
{
    public interface IDirectCollectionResolver
    {
        JsonNode Resolve(string id);
    }
}
