// Missing from the tree; written from its caller (BackgroundTaskManager.SynchronizeTask and the
// handlers that read its result sets) and modelled on its SharePoint Online twin (170
// InstanceConfigurationSynchronizer): brings the host configuration file and the items' configuration
// folders in line with the scope items of the Spa collector in the configuration store, and keeps
// the accounts cache in step. Items whose account changed since the last pass are reported in
// ChangedAccountItems (their containers are collected again with changed parameters).
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Core.Configurations;

namespace Ellavan.Spa.Services.SpaServiceHost.Tasks
{
    internal sealed class HostConfigurationSynchronizer : HostConfigurationSynchronizer<HostItemKey, SpaServiceConfiguration, IManagedObjectNode>
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        private readonly IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> _hostConfigurationManager;
        private readonly ConfigurationManager _configurationManager;
        private readonly IAccountCache _accountCache;
        private readonly HashSet<HostItemKey> _changedAccountItems = new HashSet<HostItemKey>();

        /// <summary>
        /// dataPathResolver and the set of containers whose default collection was triggered are
        /// taken as the caller hands them; nothing of this class's known work reads them.
        /// </summary>
        public HostConfigurationSynchronizer(
            IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
            ConfigurationManager configurationManager,
            IAccountCache accountCache,
            IConfigurationRootNode rootNode,
            IConfigSynchronizerLogEventFactory logEventFactory,
            Func<HostItemKey, IHealthDataProvider> healthDataItemProvider,
            IDataPathResolver dataPathResolver,
            ConcurrentSet<string> containerIdsWithTriggeredDefaultDataCollectionTask,
            CancellationToken cancellationToken)
            : base(rootNode, logEventFactory, healthDataItemProvider, cancellationToken)
        {
            _hostConfigurationManager = hostConfigurationManager ?? throw new ArgumentNullException(nameof(hostConfigurationManager));
            _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            _accountCache = accountCache ?? throw new ArgumentNullException(nameof(accountCache));
        }

        /// <summary>Validated items whose account differs from the one cached at the last pass.</summary>
        public HashSet<HostItemKey> ChangedAccountItems => _changedAccountItems;

        protected override IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> GetCurrentItems()
        {
            var items = Configurations.HostConfigurationHelper.GetManagedObjectParameters(RootNode);
            CheckDublicateItems(items);
            return items;
        }

        protected override IDictionary<HostItemKey, SpaServiceConfiguration> GetLocalItems()
        {
            return _hostConfigurationManager.GetItems().ToDictionary(x => x.Key);
        }

        protected override IDictionary<HostItemKey, HostItemKey> GetPreviousToCurrentItemUpgradeMap(
            IDictionary<HostItemKey, SpaServiceConfiguration> previousItems,
            IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> currentItems)
        {
            // No item is treated as a renamed one: differences are adds and removals.
            return new Dictionary<HostItemKey, HostItemKey>();
        }

        protected override bool UpgradeItemCore(
            KeyValuePair<HostItemKey, SpaServiceConfiguration> configurationKvp,
            KeyValuePair<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> parametersKvp)
        {
            return false;
        }

        protected override bool AddItemCore(HostItemKey key, ManagedObjectParameters<IManagedObjectNode> parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            var configuration = new SpaServiceConfiguration(key)
            {
                FolderName = Guid.NewGuid().ToString("N"),
                DisplayName = parameters.DisplayName
            };
            _configurationManager.CreateItemConfiguration(parameters.ManagedObjectNode, configuration, new NoLockPolicy());
            if (!_hostConfigurationManager.TryAddItem(key, configuration))
                throw new InvalidOperationException(string.Format("Item '{0}' is already configured.", key.ItemValue));
            _accountCache.SetAccount(key.ContainerId, key.ItemValue, parameters.Account);
            return true;
        }

        protected override bool ValidateItemCore(SpaServiceConfiguration item, ManagedObjectParameters<IManagedObjectNode> parameters)
        {
            var cached = _accountCache.TryGetAccount(item.Key.ContainerId, item.Key.ItemValue);
            if (cached != null && !SameAccount(cached, parameters.Account))
                _changedAccountItems.Add(item.Key);
            _accountCache.SetAccount(item.Key.ContainerId, item.Key.ItemValue, parameters.Account);
            item.DisplayName = parameters.DisplayName;
            _hostConfigurationManager.TryUpdateItem(item.Key, item);
            return true;
        }

        protected override bool RemoveItemCore(SpaServiceConfiguration item)
        {
            Log.InfoFormat("Removing item '{0}' of container '{1}'.", item.Key.ItemValue, item.Key.ContainerId);
            _configurationManager.DeleteManagedObjectConfiguration(item.Key.ContainerId, item);
            _hostConfigurationManager.TryRemoveItem(item.Key);
            _accountCache.RemoveAccount(item.Key.ContainerId, item.Key.ItemValue);
            return true;
        }

        private static bool SameAccount(Account a, Account b)
        {
            if (b == null)
                return false;
            return a.AccountType == b.AccountType && a.UserName == b.UserName && a.Password == b.Password;
        }
    }
}
