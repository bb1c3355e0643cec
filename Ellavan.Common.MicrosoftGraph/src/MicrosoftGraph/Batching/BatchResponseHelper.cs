/*
 * Thin helpers that look up the body node, or the body error node, of one batch response item,
 * reporting success through the Try pattern of TryGetJsonNode.
 */
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.Common.MicrosoftGraph.Batching
{
    public static class BatchResponseHelper
    {
        public static bool TryExtractBody(JsonNode jsonNode, out JsonNode result)
        {
            return jsonNode.TryGetJsonNode(JsonPropertyNames.Body, out result);
        }


        public static bool TryExtractBodyError(JsonNode jsonNode, out JsonNode result)
        {
            return jsonNode.TryGetJsonNode(JsonPropertyNames.BodyError, out result);
        }
    }
}
