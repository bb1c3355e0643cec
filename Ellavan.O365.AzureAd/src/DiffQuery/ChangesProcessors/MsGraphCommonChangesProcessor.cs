/*
 * Processes Microsoft Graph diff changes. For an object already in the snapshot, a modified change
 * is trimmed to the properties whose values really differ, and the snapshot is updated before the
 * change is completed. Each resulting detail then gets its previous value attached. Added changes
 * follow the base path. Modified and added results both pass through MsGraphPostProcessing before
 * they are returned. The snapshot storage and query helper are shared with
 * CommonChangesProcessorBase.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAd.Utils;
using Ellavan.O365.AzureAdAuditDataModel;

#endregion

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors
{
    internal class MsGraphCommonChangesProcessor : CommonChangesProcessorBase
    {
        readonly MsGraphPostProcessing _postProcessor = new MsGraphPostProcessing();
        public MsGraphCommonChangesProcessor(AzureAdQueryHelper queryHelper, RealTimeStorage snapshotStorage) : base(queryHelper, snapshotStorage)
        {
        }

        protected override IEnumerable<AzureAdChange> ProcessModifiedChanges(DiffQueryCommonChange change)
        {
            // Maps a property name to its (old, new) values. It stays empty when the object is not
            // in the snapshot, so every detail then gets a null previous value.
            var originalValues = new Dictionary<string, TuplePair<string, string>>();
            if (snapshotStorage.Contains(change.AffectedObject.Id))
            {
                IObjectPropertiesContext affectedObjectProperties = snapshotStorage.GetObjectProperties(change.AffectedObject.Id);
                Dictionary<string, string> propsUpdate = new Dictionary<string, string>();
                // Get original values
                foreach (KeyValuePair<string, string> p in change.Properties)
                {
                    affectedObjectProperties.TryGetPropertyValue(p.Key, out string originalValue);
                    // Example: a stored displayName of "A" with an incoming "B" is kept as ("A",
                    // "B"). A stored null with an incoming "" counts as equal, so that property is
                    // dropped.
                    if (!IsEmptyEquals(originalValue, p))
                    {
                        originalValues[p.Key] = new TuplePair<string, string>(originalValue, p.Value);
                        // Update only changed properties
                        propsUpdate[p.Key] = p.Value;
                        affectedObjectProperties.UpdatePropertyValue(p.Key, p.Value);
                    }
                }

                // The dictionary is rewritten in place, so CompleteChange sees only the properties
                // that actually changed.
                change.Properties.Clear();
                foreach (var kvp in propsUpdate)
                {
                    change.Properties[kvp.Key] = kvp.Value;
                }

                // The snapshot is saved before CompleteChange runs, unlike the base class, which
                // updates it after a completed change.
                snapshotStorage.Update(affectedObjectProperties);
            }
            
            AzureAdChange modifiedChange = ModifiedChangeProcessor.CompleteChange(change, snapshotProcessor, queryHelper);

            if (modifiedChange == null)
            {
                return Enumerable.Empty<AzureAdChange>();
            }

            foreach (var changeDetail in modifiedChange.ChangeDetails)
            {
                // Looks up by property name; a detail whose PropertyName was not kept above
                // gets a null previous value.
                var oldValue = originalValues.TryGetValue(changeDetail.PropertyName, out var originalPair) ? originalPair.Item1 : null;
                changeDetail.PreviousValues.Add(new AzureAdValue
                {
                    ObjectGuid = Guid.Empty,
                    Value = oldValue
                });
            }

            var result = new List<AzureAdChange>() { modifiedChange };
            _postProcessor.Process(result);

            return result;
        }

        protected override IEnumerable<AzureAdChange> ProcessAddedChanges(DiffQueryCommonChange change)
        {
            var result = base.ProcessAddedChanges(change).ToList();

            _postProcessor.Process(result);
            return result;
        }

        private static bool IsEmptyEquals(string originalValue, KeyValuePair<string, string> property)
        {
            return IsEmptyEquals(originalValue, property.Value);
        }

        /// <summary>
        /// Null and empty strings count as the same value. Otherwise the comparison is ordinal,
        /// case-sensitive string equality.
        /// </summary>
        private static bool IsEmptyEquals(string originalValue, string newValue)
        {
            if (string.IsNullOrEmpty(originalValue) && string.IsNullOrEmpty(newValue))
                return true;

            return originalValue != null ? originalValue.Equals(newValue) : newValue.Equals(originalValue);
        }
    }
}
