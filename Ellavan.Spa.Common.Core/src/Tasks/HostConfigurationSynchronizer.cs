/*
 * Reconciles a locally stored set of host item configurations with the items present now, both
 * keyed by HostItemKey. Synchronize gets both sides from subclass hooks and then runs four passes
 * in a fixed order: upgrade previous items whose key changed, remove previous items with no
 * current counterpart, add current items with no previous counterpart, and validate items found on
 * both sides. Each pass hands the real work to an abstract Core method and records the keys that
 * succeed in its own set. Exceptions go to a handler that logs them, raises a health event and
 * adds the key to the shared failed set. Afterwards every touched key has its health log levels
 * reset, and the current managed object nodes are disposed.
 */
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Ellavan.Spa.Common.Core.Tasks
{
    /// <summary>
    /// Subclasses supply both item collections, the upgrade map and the per-item actions, while
    /// this base class owns the order of passes, cancellation checks, error capture and the result
    /// sets exposed through IHostConfigurationSynchronizer.
    /// </summary>
    public abstract class HostConfigurationSynchronizer<TKey, TItemConfiguration, TManagedObjectNode> : IHostConfigurationSynchronizer
        where TKey : HostItemKey
        where TItemConfiguration : HostItemConfiguration<TKey>
        where TManagedObjectNode : class, IManagedObjectNode
    {
        private readonly IConfigurationRootNode _rootNode;
        private readonly CancellationToken _cancellationToken;
        private readonly IConfigSynchronizerLogEventFactory _logEventFactory;
        /// <summary>
        /// Called with an item key to get the health provider that receives that item's error
        /// events, warning events and log-level updates; it is called again on every use rather
        /// than cached.
        /// </summary>
        private readonly Func<HostItemKey, IHealthDataProvider> _healthDataProviderFactory;

        /// <summary>
        /// The current side: items that exist now, each carrying a managed object node that
        /// Synchronize disposes once all passes finish.
        /// </summary>
        protected abstract IDictionary<HostItemKey, ManagedObjectParameters<TManagedObjectNode>> GetCurrentItems();
        /// <summary>
        /// The previous side as stored locally; UpgradeItems re-keys entries of this dictionary in
        /// place, so later passes see upgraded items under their current keys.
        /// </summary>
        protected abstract IDictionary<HostItemKey, TItemConfiguration> GetLocalItems();
        /// <summary>
        /// Maps previous keys to current keys for items that should be upgraded rather than removed
        /// and re-added; UpgradeItems looks up both keys with First, so each key must be present in
        /// its dictionary or First throws.
        /// </summary>
        protected abstract IDictionary<HostItemKey, HostItemKey> GetPreviousToCurrentItemUpgradeMap(IDictionary<HostItemKey, TItemConfiguration> previousItems, IDictionary<HostItemKey, ManagedObjectParameters<TManagedObjectNode>> currentItems);
        protected abstract bool UpgradeItemCore(KeyValuePair<HostItemKey, TItemConfiguration> configurationKvp, KeyValuePair<HostItemKey, ManagedObjectParameters<TManagedObjectNode>> parametersKvp);
        protected abstract bool RemoveItemCore(TItemConfiguration configuration);
        protected abstract bool AddItemCore(HostItemKey key, ManagedObjectParameters<TManagedObjectNode> parameters);
        protected abstract bool ValidateItemCore(TItemConfiguration item, ManagedObjectParameters<TManagedObjectNode> parameters);

        /// <summary>
        /// Replaced with a new set by each Synchronize call; the properties below hand out these
        /// references directly.
        /// </summary>
        private HashSet<HostItemKey> _upgradedItems = new HashSet<HostItemKey>();
        private HashSet<HostItemKey> _validatedItems = new HashSet<HostItemKey>();
        private HashSet<HostItemKey> _addedItems = new HashSet<HostItemKey>();
        private HashSet<HostItemKey> _removedItems = new HashSet<HostItemKey>();
        /// <summary>
        /// Unlike the other four sets, this one is never replaced in this class: the four error
        /// handlers add to it, so it collects failures from every pass and from repeated
        /// Synchronize calls on the same instance.
        /// </summary>
        private HashSet<HostItemKey> _failedItems = new HashSet<HostItemKey>();

        /// <summary>
        /// All three reference arguments are required; the token is stored and checked before each
        /// item in every pass.
        /// </summary>
        protected HostConfigurationSynchronizer(IConfigurationRootNode rootNode, IConfigSynchronizerLogEventFactory logEventFactory, Func<HostItemKey, IHealthDataProvider> healthDataProviderFactory, CancellationToken cancellationToken)
        {
            if (rootNode == null)
            {
                throw new ArgumentNullException("Argument rootNode cannot be null");
            }
            if (logEventFactory == null)
            {
                throw new ArgumentNullException("Argument logEventFactory cannot be null");
            }
            if (healthDataProviderFactory == null)
            {
                throw new ArgumentNullException("Argument healthDataProviderFactory cannot be null");
            }
            _rootNode = rootNode;
            _logEventFactory = logEventFactory;
            _healthDataProviderFactory = healthDataProviderFactory;
            _cancellationToken = cancellationToken;
        }

        #region IHostConfigurationSynchronizer Implementation

        private static readonly global::Common.Logging.ILog Log = global::Common.Logging.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds every value of LogEventLevel, so that when an item's health data is reset,
        /// reported events of all levels are cleared and all levels are set again.
        /// </summary>
        private static readonly HashSet<LogEventLevel> _handledLogLevels = EnumExtensions.GetValues<LogEventLevel>().ToHashSet();

        /// <summary>
        /// The whole synchronization process
        /// </summary>
        public void Synchronize()
        {
            Log.Debug("Starting configuration synchronization");

            // Taken before the try, so the finally block below runs only once there is a
            // collection to dispose; if GetCurrentItems throws, nothing is disposed here.
            var currentItems = GetCurrentItems();
            try
            {
                var previousItems = GetLocalItems();
                // The order matters. Example: previous {A, B}, current {A2, C}, map A→A2. Upgrade
                // re-keys A to A2 and yields {A2}; Remove then finds only B missing from current;
                // Add finds only C missing from previous; Validate runs on A2. Had the upgrade of
                // A failed, A would stay under its old key, be removed, and A2 would be added as
                // new.
                _upgradedItems = UpgradeItems(previousItems, currentItems);
                _removedItems = RemoveItems(previousItems, currentItems);
                _addedItems = AddItems(previousItems, currentItems);
                _validatedItems = ValidateItems(previousItems, currentItems);
                // Runs only when all four passes complete; an OperationCanceledException is
                // excluded from every catch, so it skips this step and leaves the result sets
                // partly updated.
                ResetHealthDataLogLevels();
            }
            finally
            {
                // Runs even when a pass throws, so the nodes handed out by GetCurrentItems are
                // released whatever the outcome.
                Utils.Dispose(currentItems.Values.Select(mo => mo.ManagedObjectNode));
            }
        }

        /// <summary>
        /// Collection of migratoted items identifiers.
        /// </summary>
        public HashSet<HostItemKey> UpgradedItems
        {
            get
            {
                return _upgradedItems;
            }
        }

        /// <summary>
        /// Collection of validated items identifiers.
        /// </summary>
        public HashSet<HostItemKey> ValidatedItems
        {
            get
            {
                return _validatedItems;
            }
        }

        /// <summary>
        /// Collection of added items identifiers.
        /// </summary>
        public HashSet<HostItemKey> AddedItems
        {
            get
            {
                return _addedItems;
            }
        }

        /// <summary>
        /// Collection of removed items identifiers.
        /// </summary>
        public HashSet<HostItemKey> RemovedItems
        {
            get
            {
                return _removedItems;
            }
        }

        /// <summary>
        /// Collection of failed items identifiers.
        /// </summary>
        public HashSet<HostItemKey> FailedItems
        {
            get
            {
                return _failedItems;
            }
        }

        public IEnumerable<HostItemKey> AllProcessedItems
        {
            get
            {
                // Merges all five sets into one sequence; a key can belong to several sets, for
                // instance to both UpgradedItems and ValidatedItems.
                return new[] { _upgradedItems, _validatedItems, _addedItems, _removedItems, _failedItems }.Union();
            }
        }

        #endregion

        #region Public members

        /// <summary>
        /// Exposed so subclasses can reach the configuration tree from their Core methods.
        /// </summary>
        protected IConfigurationRootNode RootNode
        {
            get
            {
                return _rootNode;
            }
        }

        protected CancellationToken CancellationToken
        {
            get
            {
                return _cancellationToken;
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Walks the subclass's upgrade map. For each pair it calls UpgradeItem, and when that
        /// returns true it moves the stored configuration from the previous key to the current key
        /// in previousItems and records the current key.
        /// </summary>
        private HashSet<HostItemKey> UpgradeItems(IDictionary<HostItemKey, TItemConfiguration> previousItems, IDictionary<HostItemKey, ManagedObjectParameters<TManagedObjectNode>> currentItems)
        {
            var upgradedItems = new HashSet<HostItemKey>();
            foreach (var prevValueToCurKeyKvp in GetPreviousToCurrentItemUpgradeMap(previousItems, currentItems))
            {
                CancellationToken.ThrowIfCancellationRequested();
                var configurationKey = prevValueToCurKeyKvp.Key;
                var parametersKey = prevValueToCurKeyKvp.Value;

                var configurationKvp = previousItems.First(kvp => kvp.Key.Equals(configurationKey));
                var parametersKvp = currentItems.First(kvp => kvp.Key.Equals(parametersKey));

                // upgrade might be successful
                if (!ActionHelper.ExecuteNoThrowFunction(() => UpgradeItem(configurationKvp, parametersKvp),
                    ex => UpgradeItemError(parametersKey, ex), exceptionTypesNotToCatch: new[] { typeof(OperationCanceledException) }))
                {
                    // A false result or a caught exception leaves the previous entry under its old
                    // key, so RemoveItems treats it as gone and AddItems adds the current item as
                    // new.
                    continue;
                }

                // upgrade configuration item key to the key in processed collection
                var configuration = previousItems[configurationKey];
                // Removing first lets the entry be re-added even when both keys are equal; the
                // moved entry now matches a current key, which keeps it out of RemoveItems and
                // AddItems and brings it into ValidateItems.
                previousItems.Remove(configurationKey);
                previousItems.Add(parametersKey, configuration);

                upgradedItems.Add(parametersKey);
            }
            return upgradedItems;
        }

        private HashSet<HostItemKey> RemoveItems(IDictionary<HostItemKey, TItemConfiguration> previousItems, IDictionary<HostItemKey, ManagedObjectParameters<TManagedObjectNode>> currentItems)
        {
            var removedItems = new HashSet<HostItemKey>();
            // Picks previous entries whose key has no current counterpart; an item counts as
            // removed only when RemoveItem returns true, and exceptions reach FailedItems through
            // RemoveItemError.
            foreach (var configuration in previousItems.Where(kvp => !currentItems.ContainsKey(kvp.Key)).Select(kvp => kvp.Value))
            {
                CancellationToken.ThrowIfCancellationRequested();

                if (ActionHelper.ExecuteNoThrowFunction(() => RemoveItem(configuration),
                    ex => RemoveItemError(configuration.Key, ex), exceptionTypesNotToCatch: new[] { typeof(OperationCanceledException) }))
                {
                    removedItems.Add(configuration.Key);
                }
            }

            return removedItems;
        }

        private HashSet<HostItemKey> AddItems(IDictionary<HostItemKey, TItemConfiguration> previousItems, IDictionary<HostItemKey, ManagedObjectParameters<TManagedObjectNode>> currentItems)
        {
            var addedItems = new HashSet<HostItemKey>();
            // The filtered current entries are copied into a new dictionary before the loop, so
            // AddItemCore calls run over a fixed snapshot rather than over a query evaluated
            // against the live dictionaries.
            foreach (var parametersKvp in currentItems.Where(kvp => !previousItems.ContainsKey(kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value))
            {
                CancellationToken.ThrowIfCancellationRequested();

                // add might be successful
                if (ActionHelper.ExecuteNoThrowFunction(() => AddItem(parametersKvp.Key, parametersKvp.Value),
                    ex => AddItemError(parametersKvp.Key, ex), exceptionTypesNotToCatch: new[] { typeof(OperationCanceledException) }))
                {
                    addedItems.Add(parametersKvp.Key);
                }
            }
            return addedItems;
        }

        private HashSet<HostItemKey> ValidateItems(IDictionary<HostItemKey, TItemConfiguration> previousItems, IDictionary<HostItemKey, ManagedObjectParameters<TManagedObjectNode>> currentItems)
        {
            var validatedItems = new HashSet<HostItemKey>();
            // Pairs each previous configuration whose dictionary key is in currentItems with the
            // current parameters found under the configuration's own Key; pairs where that lookup
            // gives null are dropped before any validation runs.
            foreach (var kvp in previousItems.Where(kvp => currentItems.ContainsKey(kvp.Key)).Select(kvp => new
            {
                Key = kvp.Value,
                Value = currentItems.TryGetValue(kvp.Value.Key, null)
            }).Where(kvp => kvp.Value != null))
            {
                CancellationToken.ThrowIfCancellationRequested();

                // validation might be successful
                if (ActionHelper.ExecuteNoThrowFunction(() => ValidateItem(kvp.Key, kvp.Value),
                    ex => ValidateItemError(kvp.Key.Key, ex), exceptionTypesNotToCatch: new[] { typeof(OperationCanceledException) }))
                {
                    // Recorded under the configuration's Key, the same key used for the lookup and
                    // for error reporting.
                    validatedItems.Add(kvp.Key.Key);
                }
            }
            return validatedItems;
        }

        private void ResetHealthDataLogLevels()
        {
            // Covers every key that succeeded or failed in any pass, including failures left in
            // FailedItems by earlier calls; Distinct makes sure each key's provider is reset only
            // once.
            foreach (var key in new[] { _upgradedItems, _removedItems, _addedItems, _validatedItems, _failedItems }.Union().Distinct())
            {
                ResetHealthDataLogLevels(key);
            }
        }

        /// <summary>
        /// Clears previously reported events for all handled levels, then sets all of those levels
        /// as reported levels on the item's provider.
        /// </summary>
        private void ResetHealthDataLogLevels(HostItemKey key)
        {
            var healthData = _healthDataProviderFactory(key);
            healthData.ClearReportedLogLevelEvents(_handledLogLevels);
            var unableToSeHealthDataLogLevels = healthData.SetReportedLogLevels(_handledLogLevels);
        }

        /// <summary>
        /// Wraps UpgradeItemCore with start and finish info messages; the finish message is written
        /// only when the core call returns rather than throws, and the result passes through
        /// unchanged.
        /// </summary>
        private bool UpgradeItem(KeyValuePair<HostItemKey, TItemConfiguration> configurationKvp, KeyValuePair<HostItemKey, ManagedObjectParameters<TManagedObjectNode>> parametersKvp)
        {
            Log.InfoFormat(CultureInfo.InvariantCulture, "Starting to upgrade local configuration item with value \"{0}\" in container \"{1}\".", configurationKvp.Key.ItemValue, configurationKvp.Key.ContainerId);
            var result = UpgradeItemCore(configurationKvp, parametersKvp);
            Log.InfoFormat(CultureInfo.InvariantCulture, "Finished upgrade of local configuration item with value \"{0}\" in container \"{1}\".", configurationKvp.Key.ItemValue, configurationKvp.Key.ContainerId);
            return result;
        }

        private bool RemoveItem(TItemConfiguration configuration)
        {
            Log.InfoFormat(CultureInfo.InvariantCulture, "Starting to remove local configuration item with value \"{0}\" in container \"{1}\".", configuration.Key.ItemValue, configuration.Key.ContainerId);
            var result = RemoveItemCore(configuration);
            Log.InfoFormat(CultureInfo.InvariantCulture, "Finished removal of local configuration item with value \"{0}\" in container \"{1}\".", configuration.Key.ItemValue, configuration.Key.ContainerId);
            return result;
        }

        private bool AddItem(HostItemKey key, ManagedObjectParameters<TManagedObjectNode> parameters)
        {
            Log.InfoFormat(CultureInfo.InvariantCulture, "Starting to add new configuration item with value \"{0}\" in container \"{1}\".", key.ItemValue, key.ContainerId);
            var result = AddItemCore(key, parameters);
            Log.InfoFormat(CultureInfo.InvariantCulture, "Finished addition of new configuration item with value \"{0}\" in container \"{1}\".", key.ItemValue, key.ContainerId);
            return result;
        }

        /// <summary>
        /// Uses the same wrapping as the other item methods, but logs at debug level.
        /// </summary>
        private bool ValidateItem(TItemConfiguration item, ManagedObjectParameters<TManagedObjectNode> parameters)
        {
            Log.DebugFormat(CultureInfo.InvariantCulture, "Starting to validate configuration item of the local configuration with value \"{0}\" in container \"{1}\".", item.Key.ItemValue, item.Key.ContainerId);
            var result = ValidateItemCore(item, parameters);
            Log.DebugFormat(CultureInfo.InvariantCulture, "Finished validation of configuration item of the local configuration with value \"{0}\" in container \"{1}\".", item.Key.ItemValue, item.Key.ContainerId);
            return result;
        }

        /// <summary>
        /// Exception handler for the add pass: it writes the exception to the class log, raises an
        /// add-error event carrying the exception message on the item's health provider, and marks
        /// the key as failed. The remove, validate and upgrade handlers below follow the same
        /// steps, each with its own event.
        /// </summary>
        private void AddItemError(HostItemKey key, Exception ex)
        {
            Log.Error(string.Format(CultureInfo.InvariantCulture, "Unable to add item {0} to container {1} in the local configuration", key.ContainerId, key.ItemValue), ex);
            LogUtils.LogEvent(_healthDataProviderFactory(key), _logEventFactory.GetAddItemError(key.ItemValue, ex.Message));
            _failedItems.Add(key);
        }

        private void RemoveItemError(HostItemKey key, Exception ex)
        {
            Log.Error(string.Format(CultureInfo.InvariantCulture, "Unable to remove item {0} to container {1} from the local configuration", key.ContainerId, key.ItemValue), ex);
            LogUtils.LogEvent(_healthDataProviderFactory(key), _logEventFactory.GetRemoveItemError(key.ItemValue, ex.Message));
            _failedItems.Add(key);
        }

        private void ValidateItemError(HostItemKey key, Exception ex)
        {
            Log.Error(string.Format(CultureInfo.InvariantCulture, "Unable to validate item {0} in container {1} of the local configuration", key.ContainerId, key.ItemValue), ex);
            LogUtils.LogEvent(_healthDataProviderFactory(key), _logEventFactory.GetValidateItemError(key.ItemValue, ex.Message));
            _failedItems.Add(key);
        }

        private void UpgradeItemError(HostItemKey key, Exception ex)
        {
            Log.Error(string.Format(CultureInfo.InvariantCulture, "Unable to upgrade item {0} in container {1} of the local configuration", key.ContainerId, key.ItemValue), ex);
            LogUtils.LogEvent(_healthDataProviderFactory(key), _logEventFactory.GetUpgradeItemError(key.ItemValue, ex.Message));
            _failedItems.Add(key);
        }

        /// <summary>
        /// Available to subclasses. For each current item whose parameters report a duplicate, it
        /// raises a duplicate-item warning event on that item's health provider and writes a
        /// warning to the class log; no item is removed or changed.
        /// </summary>
        protected void CheckDublicateItems(IDictionary<HostItemKey, ManagedObjectParameters<TManagedObjectNode>> currenItems)
        {
            foreach (var item in currenItems.Where(item => item.Value.HasDublicateItem))
            {
                LogUtils.LogEvent(_healthDataProviderFactory(item.Key), _logEventFactory.GetDuplicateItemWarning(item.Key.ItemValue));
                Log.Warn("Duplicated item \"" + item.Key.ItemValue + "\" from host \"" + item.Key.ContainerId + "\"");
            }
        }

        #endregion
    }
}
