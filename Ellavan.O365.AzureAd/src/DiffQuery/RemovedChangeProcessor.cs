/*
 * Builds the delete change for an object the diff query reports as removed. It fills the object's
 * path and Exchange identity, then sets the action to Delete before converting, so the single
 * returned change always carries ActionType.Delete.
 */
using System.Collections.Generic;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    internal class RemovedChangeProcessor
    {
        internal static IEnumerable<AzureAdChange> CompleteChange(DiffQueryCommonChange e, CommonChangesSnapshotProcessor s)
        {
            var pathPropertyName = PropertiesCorrelation.GetObjectPathPropertyName(e.AffectedObject.Type);
            var exchangeIdentityPropertyName = PropertiesCorrelation.GetExchangeIdentityPropertyName(e.AffectedObject.Type);

            e.AffectedObject.Path = GetOrDefault(e, s, pathPropertyName);
            e.AffectedObject.ExchangeIdentity = GetOrDefault(e, s, exchangeIdentityPropertyName);

            e.ActionType = ActionType.Delete;

            return new[] { DirectoryObjectConverter.ConvertToChange(e) };
        }

        /// <summary>
        /// Looks in three places in order: the change's own property, then the value the snapshot
        /// processor holds for this object id, then the object id as a string. The result is
        /// therefore never empty; e.g. a removed group with no path anywhere gets its GUID text as
        /// its path.
        /// </summary>
        private static string GetOrDefault(DiffQueryCommonChange e, CommonChangesSnapshotProcessor s, string propertyName)
        {
            e.Properties.TryGetValue(propertyName, out var val);

            if (string.IsNullOrEmpty(val))
            {
                if (!s.TryGetValue(e.AffectedObject.Id, propertyName, null, out val))
                {
                    val = e.AffectedObject.Id.ToString();
                }
            }

            return val;
        }
    }
}
