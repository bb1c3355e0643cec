/*
 * Completes a change for an added directory object and converts it into a single AzureAdChange.
 * The property names for the object path and the Exchange identity are chosen by object type. Each
 * value is taken from the change's own properties first, then from a query for the object's
 * properties, and finally from the object's id. The change is marked as Added before it is
 * converted.
 */
using System;
using System.Collections.Generic;

using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    internal class AddedChangeProcessor
    {
        internal static IEnumerable<AzureAdChange> CompleteChange(DiffQueryCommonChange sourceChange,
                                                                  CommonChangesSnapshotProcessor snapshotProcessor,
                                                                  AzureAdQueryHelper query)
        {
            var pathPropertyName = PropertiesCorrelation.GetObjectPathPropertyName(sourceChange.AffectedObject.Type);
            var eidPropertyName = PropertiesCorrelation.GetExchangeIdentityPropertyName(
                                                                                        sourceChange.AffectedObject.Type);

            // When neither source has a value, the path and the Exchange identity both end up as
            // the same GUID string.
            sourceChange.AffectedObject.Path = GetProperty(sourceChange, pathPropertyName, query);
            sourceChange.AffectedObject.ExchangeIdentity = GetProperty(sourceChange,
                                                                       eidPropertyName,
                                                                       query);

            sourceChange.ActionType = ActionType.Added;

            return new[] { DirectoryObjectConverter.ConvertToChange(sourceChange) };
        }

        private static string GetProperty(
                                                       DiffQueryCommonChange sourceChange,
                                                       string propertyName,
                                                       AzureAdQueryHelper query)
        {
            sourceChange.Properties.TryGetValue(propertyName, out string value);

            if (string.IsNullOrEmpty(value))
            {
                // The null-conditional skips the lookup when the query returns no dictionary;
                // value then stays empty and falls through to the id.
                query.GetObjectProperties(sourceChange.AffectedObject.Id, sourceChange.AffectedObject.Type)
                     ?.TryGetValue(propertyName, out value);

                if (string.IsNullOrEmpty(value))
                {
                    value = sourceChange.AffectedObject.Id.ToString();
                }
            }

            return value;
        }
    }
}
