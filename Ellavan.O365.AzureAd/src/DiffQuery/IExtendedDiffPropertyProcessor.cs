using System.Collections.Generic;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    /// <summary>
    /// Changes extended with DiffQuery-specific properties by the MSGraph
    /// are mapped to AzureAdChanges, Those properties should be further processed. 
    /// </summary>
    internal interface IExtendedDiffPropertyProcessor
    {
        /// <summary>
        /// Takes the source node together with the changes already mapped from it, so it can add
        /// the diff-specific properties to those changes.
        /// </summary>
        void HandleExtendedProperties(JsonNode node, IEnumerable<AzureAdChange> changes);
    }
}
