/*
 * Declares a mapping from one JSON node to another JSON node.
 */
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.Common.MicrosoftGraph
{
    public interface IJsonNodeExtractor
    {
        JsonNode Extract(JsonNode jsonNode);
    }
}
