using Ellavan.Common.AzureApi.JSON;


namespace Ellavan.O365.AzureAd.DiffQuery.TransitionalDataConversion.NodeConverters
{
    /// <summary>
    /// Provides basic type-specific processing before the rest of parser takes over.<br/>
    /// For most of the changes the type specific processing includes DiffQueryMatchingRule<br/>
    /// </summary>
    public interface INodeToCommonChangeConverter
    {
        /// <summary>
        /// Returns false when the node cannot be converted. In that case the change output should
        /// not be used.
        /// </summary>
        bool TryConvert(JsonNode node, out DiffQueryCommonChange change);
    }
}
