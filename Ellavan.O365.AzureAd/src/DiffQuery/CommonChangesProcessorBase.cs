/*
 * Routes each diff query change to added, modified or removed handling, depending on whether the
 * affected object is already known, and keeps the snapshot storage in step. An object is known
 * when its id is in addedObjectsCache or in the snapshot, and the check itself records unknown ids
 * in the cache. Derived classes override the protected Process methods and reuse the static
 * snapshot helpers.
 */
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    abstract class CommonChangesProcessorBase : ICommonChangesProcessor
    {
        protected readonly RealTimeStorage snapshotStorage;
        protected readonly AzureAdQueryHelper queryHelper;
        protected readonly CommonChangesSnapshotProcessor snapshotProcessor;

        /// <summary>
        /// Object processing cache
        /// <para>If snapshot isn't based on database the cache should contains processed objects to save base state before processing of created objects to avoid unnecessary adding properies.</para>
        /// <para>If snapshot is based on a database the cache will save a time for reading the object from the database.</para>
        /// </summary>
        protected readonly HashSet<Guid> addedObjectsCache = new HashSet<Guid>();

        protected CommonChangesProcessorBase(AzureAdQueryHelper queryHelper, RealTimeStorage snapshotStorage)
        {
            this.queryHelper = queryHelper;
            this.snapshotStorage = snapshotStorage;
            snapshotProcessor = new CommonChangesSnapshotProcessor(snapshotStorage);
        }

        protected virtual IEnumerable<AzureAdChange> ProcessModifiedChanges(DiffQueryCommonChange change)
        {
            AzureAdChange modifiedChange = ModifiedChangeProcessor.CompleteChange(change, snapshotProcessor, queryHelper);
            if (modifiedChange == null)
                return Enumerable.Empty<AzureAdChange>();

            // The snapshot is updated only after a completed change is produced. A null result
            // leaves the stored properties untouched.
            UpdatePropertiesInSnapshot(change, snapshotStorage);
            return new[] { modifiedChange };
        }

        protected virtual IEnumerable<AzureAdChange> ProcessRemovedChanges(DiffQueryCommonChange change)
        {
            return RemovedChangeProcessor.CompleteChange(change, snapshotProcessor);
        }

        protected virtual IEnumerable<AzureAdChange> ProcessAddedChanges(DiffQueryCommonChange change)
        {
            IEnumerable<AzureAdChange> ret = AddedChangeProcessor.CompleteChange(change, snapshotProcessor, queryHelper);

            // The change is completed before the object is added, so CompleteChange sees the
            // snapshot as it was before the object existed there.
            AddObjectToSnapshot(change, snapshotStorage);
            return ret;
        }

        public IEnumerable<AzureAdChange> Process(DiffQueryCommonChange change)
        {
            IEnumerable<AzureAdChange> complatedChanges = new List<AzureAdChange>();

            // Example: an object absent from the snapshot is seen as new on its first change and
            // handled as added. A second change for the same id in this instance hits the cache
            // and is handled as modified or removed. A deletion for an unknown object matches
            // neither branch and returns an empty list.
            if (PresentInSnapshotOrCache(addedObjectsCache, change, snapshotProcessor))
            {
                complatedChanges = change.IsDeletedProperty.PresentInChange ? ProcessRemovedChanges(change) : ProcessModifiedChanges(change);
            }
            else if (!change.IsDeletedProperty.PresentInChange) // new object
            {
                complatedChanges = ProcessAddedChanges(change);
            }

            return complatedChanges;
        }

        protected static bool PresentInSnapshotOrCache(HashSet<Guid> addedObjectsCache, DiffQueryCommonChange change, CommonChangesSnapshotProcessor snapshotProcessor)
        {
            // As a side effect, an id found in neither the cache nor the snapshot is added to the
            // cache while false is returned, so only the first sighting counts as new.
            bool ret = addedObjectsCache.Contains(change.AffectedObject.Id);
            if (!ret)
            {
                if (snapshotProcessor.IsInSnapshot(change.AffectedObject.Id))
                {
                    ret = true;
                }
                else
                {
                    addedObjectsCache.Add(change.AffectedObject.Id);
                }
            }

            return ret;
        }

        protected static void AddObjectToSnapshot(DiffQueryCommonChange change, IObjectPropertiesStorage propertiesStorage)
        {
            IObjectPropertiesContext props = propertiesStorage.Create(change.AffectedObject.Id);

            // The type, path and exchange identity are written first under type-specific names,
            // followed by every change property, so a change property with the same name
            // overwrites them.
            props.UpdatePropertyValue(AzureAdObjectPropertiesHelper.ObjectTypePropertyName, change.AffectedObject.Type);
            string objectPathPropertyName = PropertiesCorrelation.GetObjectPathPropertyName(change.AffectedObject.Type);
            props.UpdatePropertyValue(objectPathPropertyName, change.AffectedObject.Path);
            objectPathPropertyName = PropertiesCorrelation.GetExchangeIdentityPropertyName(change.AffectedObject.Type);
            props.UpdatePropertyValue(objectPathPropertyName, change.AffectedObject.ExchangeIdentity);

            foreach (var pair in change.Properties)
            {
                props.UpdatePropertyValue(pair.Key, pair.Value);
            }

            propertiesStorage.Update(props);
        }

        protected static void UpdatePropertiesInSnapshot(DiffQueryCommonChange change, IObjectPropertiesStorage propertiesStorage)
        {
            // Does nothing when the object is not in storage. No new entry is created here.
            if (propertiesStorage.Contains(change.AffectedObject.Id))
            {
                IObjectPropertiesContext props = propertiesStorage.GetObjectProperties(change.AffectedObject.Id);

                foreach (var pair in change.Properties)
                {
                    props.UpdatePropertyValue(pair.Key, pair.Value);
                }
                propertiesStorage.Update(props);
            }
        }
    }
}
