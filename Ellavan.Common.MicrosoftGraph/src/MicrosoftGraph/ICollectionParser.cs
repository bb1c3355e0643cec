/*
 * Declares how one JSON node is turned into a sequence of typed items.
 */
using System.Collections.Generic;
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.Common.MicrosoftGraph
{
    public interface ICollectionParser<T>
    {
        IEnumerable<T> Parse(JsonNode jsonNode);
    }
}
