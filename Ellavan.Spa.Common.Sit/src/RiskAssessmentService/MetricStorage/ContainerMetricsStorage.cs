using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;

namespace Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage
{
    internal partial class ContainerMetricsStorage
    {
        /// <summary>
        /// Backing store; its in-memory content is reloaded by Load, which every locked operation
        /// calls before reading or changing it.
        /// </summary>
        private readonly IPersistentKeyedCollection<Guid, ContainerMetrics> _containerMetricsCollection;
        /// <summary>
        /// Guards every Load, change and Save of the collection; each public method holds it for
        /// its whole body.
        /// </summary>
        private readonly ILockPolicy _lockPolicy;
        /// <summary>
        /// When set, GetItemsToUpload returns only the entry stored under this key; when null,
        /// every pending entry is returned.
        /// </summary>
        private readonly Guid? _containerId;

        private static readonly ILog _log = LogManager.GetCurrentClassLogger();

        public ContainerMetricsStorage(IPersistentKeyedCollection<Guid, ContainerMetrics> containerMetricsCollection,
                                       ILockPolicy lockPolicy,
                                       Guid? containerId = null)
        {
            _containerMetricsCollection = containerMetricsCollection;
            _lockPolicy = lockPolicy;
            _containerId = containerId;
        }

        public IList<ContainerMetrics> GetContainerMetricsToUpload()
        {
            IList<ContainerMetrics> result;

            // The Load inside GetItemsToUpload happens under the lock, so a concurrent Save from
            // another method cannot interleave with the read.
            using (new AutoLock(_lockPolicy))
            {
                result = GetItemsToUpload();
            }

            return result;
        }

        public void UpdateItemsMetrics(Guid containerId,
                                       IDictionary<SnapshotKey, ISnapshotHolder> todoItems,
                                       ICollection<string> existingItemIds,
                                       IContextCreationPolicy<
                                               IDictionary<SnapshotKey, RiskResultSet>,
                                               IDictionary<SnapshotKey, ISnapshotHolder>> createNewContext)
        {
            using (new AutoLock(_lockPolicy))
            {
                // Reload first, so the update starts from the persisted state rather than from an
                // earlier in-memory copy.
                _containerMetricsCollection.Load();

                ContainerMetrics metricsForContainer;
                // A missing entry yields a fresh ContainerMetrics for containerId, so
                // metricsForContainer is never null below; isMetricsExists records whether it
                // still has to be added.
                bool isMetricsExists = TryGetMetricsForContainer(_containerMetricsCollection,
                                                                 containerId,
                                                                 out metricsForContainer);

                bool modified = UpdateRiskAssessmentTime(metricsForContainer, todoItems, existingItemIds, createNewContext);

                // A new entry is added to the in-memory collection even when nothing was modified,
                // but it reaches storage only through the Save below.
                if (!isMetricsExists)
                    _containerMetricsCollection.Add(containerId, metricsForContainer);

                if (modified)
                {
                    // Cleanup runs before Save so that the persisted collection keeps no
                    // placeholder entries and each kept entry carries its ContainerId.
                    RemoveEmptyMetricsData(_containerMetricsCollection);
                    _log.Info($"Metrics updated for container{Environment.NewLine}" +
                              $"{ReflectionLogger.GetObjectPublicPropertiesDescription(metricsForContainer, typeof(ContainerMetrics))}");
                    _containerMetricsCollection.Save();
                }
            }
        }

        /// <summary>
        /// Runs in two passes. The first collects the keys of entries that have both a MinValue
        /// CollectionTime and an empty ContainerId, and fills an empty ContainerId from the key on
        /// any other entry. The second removes the collected keys, so the collection is not altered
        /// during its own enumeration. For example, key A with a set time and an empty ContainerId
        /// gets ContainerId A, while the same entry with a MinValue time is removed.
        /// </summary>
        private void RemoveEmptyMetricsData(IPersistentKeyedCollection<Guid, ContainerMetrics> containerMetricsCollection)
        {
            var emptyContainerKeys = new List<Guid>();
            foreach (var keyValue in containerMetricsCollection)
            {
                if (keyValue.Value.CollectionTime == DateTime.MinValue &&
                    keyValue.Value.ContainerId == Guid.Empty)
                {
                    emptyContainerKeys.Add(keyValue.Key);
                    continue;
                }
                if (keyValue.Value.ContainerId == Guid.Empty)
                {
                    keyValue.Value.ContainerId = keyValue.Key;
                }
            }
            foreach (var containerKey in emptyContainerKeys)
            {
                containerMetricsCollection.Remove(containerKey);
            }
        }

        public void MarkAsUploaded(ContainerMetrics containerMetrics)
        {
            using (new AutoLock(_lockPolicy))
            {
                MarkContainerAsUploaded(containerMetrics);
            }
        }

        private bool UpdateRiskAssessmentTime(
                ContainerMetrics containerMetrics,
                IDictionary<SnapshotKey, ISnapshotHolder> todoItems,
                ICollection<string> existingItems,
                IContextCreationPolicy<
                        IDictionary<SnapshotKey, RiskResultSet>,
                        IDictionary<SnapshotKey, ISnapshotHolder>
                    > createNewContext)
        {
            IList<SnapshotKey> todoItemKeys = todoItems.Keys.ToList();

            IList<SnapshotKey> todoOnly = GetItemsToBeUnderPocessAssessment(containerMetrics, todoItemKeys);

            IDictionary<SnapshotKey, RiskResultSet> updateResults = CreateSmallContext(todoItems, todoOnly, createNewContext);

            return RemoveDeletedItems(containerMetrics, updateResults, existingItems);
        }

        /// <summary>
        /// Unlike GetMetricsForContainer, this reports whether the entry existed, so the caller
        /// knows it must Add a newly created one.
        /// </summary>
        private bool TryGetMetricsForContainer(IPersistentKeyedCollection<Guid, ContainerMetrics> metricCollection,
                                               Guid containerId,
                                               out ContainerMetrics metricsForContainer)
        {
            var result = metricCollection.TryGetValue(containerId, out metricsForContainer);
            if (!result)
                metricsForContainer = new ContainerMetrics(containerId);
            return result;
        }

        /// <summary>
        /// Does the same lookup-or-create as TryGetMetricsForContainer without reporting which case
        /// happened; a created object is not stored in the collection.
        /// </summary>
        private ContainerMetrics GetMetricsForContainer(IPersistentKeyedCollection<Guid, ContainerMetrics> metricCollection,
                                                        Guid containerId)
        {
            ContainerMetrics metrics;
            if (!metricCollection.TryGetValue(containerId, out metrics))
                metrics = new ContainerMetrics(containerId);
            return metrics;
        }

        private IList<SnapshotKey> GetItemsToBeUnderPocessAssessment(ContainerMetrics containerMetrics,
                                                                     IList<SnapshotKey> todoItems)
        {
            var todoOnly = new List<SnapshotKey>();
            IDictionary<SnapshotKey, RiskResultSet> itemsMetrics = GetItemsMetricsForContainer(containerMetrics);

            foreach (SnapshotKey todoItem in todoItems)
            {
                if (!itemsMetrics.ContainsKey(todoItem))
                    todoOnly.Add(todoItem);
            }

            return todoOnly;
        }

        /// <summary>
        /// Copies the holders for smallListOfKeys out of target and passes that sub-dictionary to
        /// the policy. Each key must exist in target or the indexer throws, and a repeated key
        /// makes Add throw. An empty list still calls Create, with an empty dictionary.
        /// </summary>
        private static IDictionary<SnapshotKey, RiskResultSet> CreateSmallContext(
                                                    IDictionary<SnapshotKey, ISnapshotHolder> target,
                                                    IList<SnapshotKey> smallListOfKeys,
                                                    IContextCreationPolicy<
                                                            IDictionary<SnapshotKey, RiskResultSet>,
                                                            IDictionary<SnapshotKey, ISnapshotHolder>
                                                        > createNewContext)
        {
            IDictionary<SnapshotKey, ISnapshotHolder> newContext = new Dictionary<SnapshotKey, ISnapshotHolder>();

            foreach (var id in smallListOfKeys)
                newContext.Add(id, target[id]);

            return createNewContext.Create(newContext);
        }

        /// <summary>
        /// Returns true if at least one key was removed. GetDeletedKeys hands back a finished
        /// HashSet, so target is not changed while its Keys are being enumerated.
        /// </summary>
        private bool IsMarkedItemDeleted(IDictionary<SnapshotKey, RiskResultSet> target,
                                         ICollection<string> existingItems)
        {
            bool modified = false;

            foreach (var entryId in GetDeletedKeys(target.Keys, existingItems))
            {
                target.Remove(entryId);
                modified = true;
            }
            return modified;
        }

        private ICollection<SnapshotKey> GetDeletedKeys(
                                        ICollection<SnapshotKey> keys,
                                        ICollection<string> existingItems)
        {
            var deleted = new HashSet<SnapshotKey>();
            foreach (var key in keys)
            {
                // A key counts as deleted when its ItemId is absent from existingItems. For
                // example, keys with ItemIds a and b checked against {a} yield only the b key; an
                // empty existingItems marks every key deleted.
                if (existingItems.Contains(key.ItemId)) continue;
                deleted.Add(key);
            }
            return deleted;
        }

        private static void AddUpdatedAVResults(
                        IDictionary<SnapshotKey, RiskResultSet> itemsMetrics,
                        IList<SnapshotKey> todoItems,
                        IDictionary<SnapshotKey, RiskResultSet> item_result_todo)
        {
            RemoveDeletedItemsAvResults(todoItems, item_result_todo);
            CopyNewEntries(itemsMetrics, item_result_todo);
        }

        private static void CopyNewEntries(IDictionary<SnapshotKey, RiskResultSet> itemsMetrics, IDictionary<SnapshotKey, RiskResultSet> item_result_todo)
        {
            foreach (var add in itemsMetrics)
            {
                item_result_todo.Add(add.Key, add.Value);
            }
        }

        private static void RemoveDeletedItemsAvResults(IList<SnapshotKey> todoItems, IDictionary<SnapshotKey, RiskResultSet> item_result_todo)
        {
            foreach (var removed in todoItems)
            {
                item_result_todo.Remove(removed);
            }
        }

        /// <summary>
        /// Maps each key in itemsMetrics to the stored container key with the same ItemId, even
        /// when the two SnapshotKeys differ. For example, an incoming key for item x returns the
        /// key under which the container stores item x.
        /// </summary>
        private static IList<SnapshotKey> GetDeletedTodoItems(
                IDictionary<SnapshotKey, RiskResultSet> itemsMetrics, ContainerMetrics containerMetrics)
        {
            IList<SnapshotKey> result = new List<SnapshotKey>();

            // ToDictionary throws if two stored keys share an ItemId, and it also throws on a null
            // ItemMetrics, which GetItemsMetricsForContainer instead treats as empty.
            var logOnlyTodoIds = containerMetrics.ItemMetrics.ToDictionary(
                                          item => item.Key.ItemId, item => item.Key);

            foreach (var add in itemsMetrics.Keys)
            {
                SnapshotKey value;
                if (logOnlyTodoIds.TryGetValue(add.ItemId, out value))
                    result.Add(value);
            }

            return result;
        }

        private void SetEmptyUploadState(ContainerMetrics container)
        {
            // Clearing the flag makes GetItemsToUpload return this entry again.
            container.IsUploaded = false;
        }

        /// <summary>
        /// Marks the stored entry only if its CollectionTime still equals the one in the uploaded
        /// copy. Metrics collected again after the copy was read therefore stay pending. Save runs
        /// whether or not anything matched.
        /// </summary>
        private void MarkContainerAsUploaded(ContainerMetrics containerMetrics)
        {
            _containerMetricsCollection.Load();

            ContainerMetrics otherContainer;

            if (_containerMetricsCollection.TryGetValue(containerMetrics.ContainerId,
                                                        out otherContainer))
            {
                if (otherContainer.CollectionTime.Equals(containerMetrics.CollectionTime))
                    otherContainer.IsUploaded = true;
            }

            _containerMetricsCollection.Save();
        }

        private IList<ContainerMetrics> GetItemsToUpload()
        {
            _containerMetricsCollection.Load();

            // With a configured id, CheckNotEmptyGuid restricts the result to the entry stored
            // under that key. For example, pending keys A and B with _containerId B return only
            // B's metrics.
            if (_containerId != null)
            {
                return _containerMetricsCollection
                                     .Where(x => !x.Value.IsUploaded)
                                     .Where(x => CheckNotEmptyGuid(new SerializableKeyValuePair<Guid, ContainerMetrics>(x.Key, x.Value)))
                                     .Select(x => x.Value).ToList();
            }

            // Without a configured id, every entry not yet uploaded is returned, in the
            // collection's enumeration order.
            return _containerMetricsCollection
                                 .Where(x => !x.Value.IsUploaded)
                                 .Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Returns a new dictionary, so callers can add or remove keys without touching
        /// container.ItemMetrics; a null ItemMetrics yields an empty dictionary.
        /// </summary>
        private IDictionary<SnapshotKey, RiskResultSet> GetItemsMetricsForContainer(ContainerMetrics container)
        {
            return container.ItemMetrics?.ToDictionary(
                x => x.Key,
                x => x.Value
                ) ?? new Dictionary<SnapshotKey, RiskResultSet>();
        }

        /// <summary>
        /// Wraps each pair as a SerializableKeyValuePair in the dictionary's enumeration order; an
        /// empty dictionary gives an empty list.
        /// </summary>
        private static List<SerializableKeyValuePair<TKey, TValue>> FromDictionaryToList<TKey, TValue>(
                                                IDictionary<TKey, TValue> dictionary)
        {
            return dictionary
                .Select(x => new SerializableKeyValuePair<TKey, TValue>(x.Key, x.Value))
                .ToList();
        }

        /// <summary>
        /// Returns true only when the pair's key equals the configured _containerId, and false
        /// whenever none is configured.
        /// </summary>
        private bool CheckNotEmptyGuid(SerializableKeyValuePair<Guid, ContainerMetrics> outer)
        {
            var outerKey = outer.Key;
            if (_containerId == null)
                return false;
            bool isEqual = outerKey == _containerId;
            return isEqual;
        }
    }
}
