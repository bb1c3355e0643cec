/*
 * Given a JSON node and a list supplied by the caller, tries link-change conversion and reports
 * the outcome as a bool.
 */
using System.Collections.Generic;
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.O365.AzureAd.DiffQuery.TransitionalDataConversion.NodeConverters
{
    internal interface INodeToLinkChangeConverter 
    {
        bool TryConvert(JsonNode node, List<DiffQueryLinkChange> newLinks);
    }
}
