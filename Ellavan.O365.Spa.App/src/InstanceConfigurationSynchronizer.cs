/*
 * Keeps the running instance hosts of one container in line with the configuration tree.
 * GetCurrentItems reads the wanted items from the root node, and GetLocalItems reads the stored
 * instance configurations for the same container. The Core overrides then add, validate or remove
 * one item at a time. The host dictionary, account cache, node cache and data-classification
 * registrations are all keyed by HostItemKey, and each Core method keeps these in step for its
 * key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.Common.AzureApi;
using Ellavan.Common.DataPathResolver;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Instance;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.DataClassification;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using IManagedObjectNode = Ellavan.O365.Spa.Core.Configurations.Nodes.IManagedObjectNode;

internal sealed class InstanceConfigurationSynchronizer : HostConfigurationSynchronizer<HostItemKey, InstanceConfiguration, IManagedObjectNode>
{
	/// <summary>
	/// Only some dependencies are null-checked here; nodeCache, lockPolicy, dataPathResolver,
	/// classifier, healthDataFilter and eventLogWriterCreationPolicy are stored as given and only
	/// fail later, when used.
	/// </summary>
	public InstanceConfigurationSynchronizer(
		IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager,
		ConfigurationManager configurationManager,
		IAccountCache accountCache,
		INodeCache nodeCache,
		ILockPolicy lockPolicy,
		ConcurrentDictionary<HostItemKey, IInstanceHost> hostDictionary,
		IConfigurationRootNode rootNode,
		string containerId,
		IConfigSynchronizerLogEventFactory logEventFactory,
		IDataPathResolver dataPathResolver,
		IUserAgentProcessor<string> productUpdateCheckProcessor,
		ICreationPolicy<IAuditRecordClassifier> classifier,
		DcReceiverManager dcReceiverManager,
		Func<HostItemKey, IHealthDataProvider> healthDataItemProvider,
		Func<IHealthDataProvider, bool> healthDataFilter,
		ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy,
		CancellationToken cancellationToken)
		: base(rootNode, logEventFactory, healthDataItemProvider, cancellationToken)
	{
		_hostConfigurationManager = Throw.IfNullElseReturn(hostConfigurationManager, nameof (hostConfigurationManager));
		_nodeCache = nodeCache;
		_lockPolicy = lockPolicy;
		_configurationManager = Throw.IfNullElseReturn(configurationManager, nameof (configurationManager));
		_dataPathResolver = dataPathResolver;
		_productUpdateCheckProcessor = Throw.IfNullElseReturn(productUpdateCheckProcessor, nameof (productUpdateCheckProcessor));
		_classifier = classifier;
		_dcReceiverManager = Throw.IfNullElseReturn(dcReceiverManager, nameof (dcReceiverManager));
		_healthDataFilter = healthDataFilter;
		_accountCache = Throw.IfNullElseReturn(accountCache, nameof (accountCache));
		_hostDictionary = Throw.IfNullElseReturn(hostDictionary, nameof (hostDictionary));
		_containerId = Throw.IfNullElseReturn(containerId, nameof (containerId));
		_eventLogWriterCreationPolicy = eventLogWriterCreationPolicy;
	}

	/// <summary>
	/// Items come from RootNode filtered by _containerId, and the duplicate check runs before the
	/// dictionary is handed back.
	/// </summary>
	protected override IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> GetCurrentItems()
	{
		IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> managedObjectParameters = 
			HostConfigurationHelper.GetManagedObjectParameters(RootNode, _containerId);
		CheckDublicateItems(managedObjectParameters);

		return managedObjectParameters;
	}

	/// <summary>
	/// Keeps only stored configurations whose key belongs to this container, keyed by their Key;
	/// ToDictionary throws if two stored items share a key.
	/// </summary>
	protected override IDictionary<HostItemKey, InstanceConfiguration> GetLocalItems()
	{
		return
			_hostConfigurationManager.GetItems()
				.Where(ContainerId)
				.ToDictionary(x => x.Key);
	}

	/// <summary>
	/// An empty map means no stored item is ever treated as an earlier form of a current item.
	/// </summary>
	protected override IDictionary<HostItemKey, HostItemKey> GetPreviousToCurrentItemUpgradeMap(
		IDictionary<HostItemKey, InstanceConfiguration> localItems,
		IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> currentItems)
	{
		return new Dictionary<HostItemKey, HostItemKey>();
	}

	/// <summary>
	/// Upgrading is not supported, so this always reports false.
	/// </summary>
	protected override bool UpgradeItemCore(
		KeyValuePair<HostItemKey, InstanceConfiguration> oldItem,
		KeyValuePair<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> newItem)
	{
		return false;
	}

	/// <summary>
	/// Fails before any side effect if a host already exists for the key. Key.ItemId must parse as
	/// a Guid, or Guid.Parse throws FormatException.
	/// </summary>
	protected override bool AddItemCore(HostItemKey key, ManagedObjectParameters<IManagedObjectNode> parameters)
	{
		if (parameters == null)
			throw new ArgumentNullException(nameof (parameters));
		if (_hostDictionary.ContainsKey(key))
			throw new InvalidOperationException(
				string.Format(CultureInfo.InvariantCulture, StringLookup.cw(-1875305671), key.ItemValue));
		AppProperties managedObjectNodeProps = GetManagedObjectNodeProps(parameters.ManagedObjectNode);
		ApiEndpointConfig endpointConfig = ServiceHelper.GetEndpointConfig(Guid.Parse(key.ItemId));
		IAuthenticatedClient connection = ServiceHelper.CreateConnection(parameters.Account, managedObjectNodeProps, key.ItemValue, endpointConfig);

		// When the service returns no tenant name (null or empty), the connection's Tenant value
		// is stored instead.
		string tenantName = ServiceHelper.GetTenantName(connection);
		InstanceConfiguration instanceConfiguration = new InstanceConfiguration(key)
		{
			FolderName = Guid.NewGuid().ToString(StringLookup.cw(-1875305536)),
			Configured = false,
			TenantName = !string.IsNullOrEmpty(tenantName) ? tenantName : connection.Tenant,
			TenantId = connection.TenantId,
			DisplayName = key.ItemValue
		};
		// The configuration is saved with Configured = false before any host exists. It is
		// switched to true only after UpdateCaches returns, so a failure while building or opening
		// the host leaves the stored item unconfigured.
		if (!_hostConfigurationManager.TryAddItem(key, instanceConfiguration))
		{
			throw new InvalidOperationException(
				string.Format(CultureInfo.InvariantCulture, StringLookup.cw(-1875305480), key.ItemValue));
		}
		UpdateCaches(parameters, instanceConfiguration, true);
		instanceConfiguration.Configured = true;
		_hostConfigurationManager.TryUpdateItem(key, instanceConfiguration);
		return true;
	}

	/// <summary>
	/// Returns an empty AppProperties when the collector node has no app-properties child;
	/// otherwise it copies AppName and AppId. Both nodes are disposed on exit.
	/// </summary>
	private AppProperties GetManagedObjectNodeProps(IManagedObjectNode node)
	{
		AppProperties appProperties = new AppProperties();
		using (IACNode collectorNode = node.GetSpaOnlineCollectorNode(true))
		{
			using (IACNode appPropertiesNode = collectorNode.CheckChildByName(AuditedSystems.SpaOnlineCollectorNode.SPOAppProperties.Name))
			{
				if (appPropertiesNode != null)
				{
					appProperties.AppName = appPropertiesNode.GetAttributeString(AuditedSystems.SpaOnlineCollectorNode.SPOAppProperties.AppName);
					appProperties.AppId = appPropertiesNode.GetAttributeString(AuditedSystems.SpaOnlineCollectorNode.SPOAppProperties.AppId);
				}
			}
		}
		return appProperties;
	}

	/// <summary>
	/// Account and node are cached first because the node creation policy built below reads the
	/// node back from _nodeCache by key. The isNew flag picks between creating a host for a fresh
	/// configuration and one for an existing configuration.
	/// </summary>
	private void UpdateCaches(
		ManagedObjectParameters<IManagedObjectNode> parameters,
		InstanceConfiguration instanceConfiguration,
		bool isNew)
	{
		_accountCache.AddAccount(instanceConfiguration.Key, parameters.Account);
		_nodeCache.SetNode(instanceConfiguration.Key, parameters.ManagedObjectNode.GetNode());
		InstanceHostFactory instanceHostCreator =
			new InstanceHostFactory(_configurationManager, parameters.ManagedObjectNode, new MultithreadedModel<MonitorResourceLock>(), _productUpdateCheckProcessor, _classifier, _dcReceiverManager, _dcReceiverManager, _healthDataFilter, _eventLogWriterCreationPolicy);
		ICreationPolicy<IManagedObjectNode> nodeCreationPolicy = CreateNodeCreationPolicy(_nodeCache, instanceConfiguration.Key);
		IInstanceHost hostToAdd =  isNew ? instanceHostCreator.CreateHostWithNewConfiguration(instanceConfiguration, _hostConfigurationManager, _lockPolicy, nodeCreationPolicy) : instanceHostCreator.CreateHostWithExistingConfiguration(instanceConfiguration, _hostConfigurationManager, _lockPolicy, nodeCreationPolicy);
		
		try
		{
			// The update delegate throws, so a key already present makes AddOrUpdate fail. The new
			// host is then disposed and the exception rethrown, while the cache entries made above
			// remain. Open runs only after the host is registered.
			_hostDictionary.AddOrUpdate(instanceConfiguration.Key, hostToAdd, (key, host) => throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, StringLookup.cw(-1875305671), instanceConfiguration.Key.ItemValue)));
		}
		catch
		{
			hostToAdd.Dispose();
			throw;
		}
		hostToAdd.Open();
	}

	/// <summary>
	/// Marks the item configured, refreshes its display name and saves it. It then either reuses
	/// the registered host for the key or, if none is registered, builds one from the existing
	/// configuration. The data-classification source is re-added in both cases, and the method
	/// always returns true.
	/// </summary>
	protected override bool ValidateItemCore(InstanceConfiguration item, ManagedObjectParameters<IManagedObjectNode> parameters)
	{
		bool isExist = false;
		item.Configured = true;
		item.DisplayName = parameters.DisplayName;
		_hostConfigurationManager.TryUpdateItem(item.Key, item);
		// This is a full scan over the shared dictionary. isExist records whether any entry
		// matched the key.
		foreach (KeyValuePair<HostItemKey, IInstanceHost> host in _hostDictionary)
		{
			if (host.Key.Equals(item.Key))
			{
				isExist = true;
				// Under the host's lock, a closed host is reopened with a warning, and the cached
				// node is replaced with the current one.
				using (new AutoLock(host.Value))
				{
					if (!host.Value.IsOpened())
					{
						_log.WarnFormat(CultureInfo.InvariantCulture, StringLookup.cw(-1875306473), item.Key.ItemValue);
						host.Value.Open();
					}
					_nodeCache.SetNode(item.Key, parameters.ManagedObjectNode.GetNode());
				}
			}
		}
		if (!isExist)
		{
			_log.InfoFormat(CultureInfo.InvariantCulture, StringLookup.cw(-1875306460), item.Key.ItemValue);
			UpdateCaches(parameters, item, false);
		}
		UpdateDataClassification(item);
		return true;
	}

	/// <summary>
	/// The host is closed first so that it stops before its stored configuration, health data,
	/// cache entries and data-classification source and omits are removed.
	/// </summary>
	protected override bool RemoveItemCore(InstanceConfiguration item)
	{
		CloseHost(item.Key);
		InstanceUninstallHelper instanceUninstallHelper = new InstanceUninstallHelper(item.Key.ContainerId, item, _configurationManager, _dataPathResolver);
		instanceUninstallHelper.DeleteManagedObjectConfiguration();
		instanceUninstallHelper.RemoveHealthData();
		_hostConfigurationManager.TryRemoveItem(item.Key);
		_nodeCache.RemoveNode(item.Key);
		_accountCache.RemoveAccount(item.Key);
		_dcReceiverManager.RemoveSource(item.Key);
		_dcReceiverManager.RemoveOmits(item.Key);
		return true;
	}

	/// <summary>
	/// Does nothing if no host is registered for the key. Removing it before closing means the
	/// dictionary no longer lists a host that is shutting down.
	/// </summary>
	private void CloseHost(HostItemKey itemKey)
	{
		IInstanceHost instanceHost;
		if (!_hostDictionary.TryRemove(itemKey, out instanceHost))
			return;
		try
		{
			_log.InfoFormat(CultureInfo.InvariantCulture, StringLookup.cw(-1875305283), itemKey.ItemValue, itemKey.ContainerId);
			// Dispose sits in finally, so the host is disposed even when Close throws or times
			// out.
			instanceHost.Close(ServiceConfiguration.DefaultStopTimeout);
		}
		finally
		{
			instanceHost.Dispose();
		}
	}

	/// <summary>
	/// The source is registered under the stored tenant name together with the item key.
	/// </summary>
	private void UpdateDataClassification(InstanceConfiguration instanceConfiguration)
	{
		_dcReceiverManager.AddSource(instanceConfiguration.TenantName, instanceConfiguration.Key);
	}

	/// <summary>
	/// The lambda reads the node from the cache only when invoked, so a later SetNode for the same
	/// key is what the next invocation sees.
	/// </summary>
	private static ICreationPolicy<IManagedObjectNode> CreateNodeCreationPolicy(INodeCache nodeCache, HostItemKey key)
	{
		return new CreationPolicyAdapter<IManagedObjectNode>(() => GetManagedObjectNode(nodeCache, key));
	}

	private static IManagedObjectNode GetManagedObjectNode(INodeCache nodeCache, HostItemKey key)
	{
		return new ManagedObjectNode2(NodeCacheHelper.GetNode(nodeCache, key), true);
	}

	/// <summary>
	/// Predicate for GetLocalItems; it uses ordinal string equality on the container id.
	/// </summary>
	private bool ContainerId(InstanceConfiguration configuration)
	{
		return configuration.Key.ContainerId == _containerId;
	}

	private readonly IHostConfigurationManager<HostItemKey, InstanceConfiguration> _hostConfigurationManager;
	private readonly ConfigurationManager _configurationManager;
	private readonly IDataPathResolver _dataPathResolver;
	private readonly IAccountCache _accountCache;
	private readonly INodeCache _nodeCache;
	private readonly ILockPolicy _lockPolicy;
	private readonly IUserAgentProcessor<string> _productUpdateCheckProcessor;
	private readonly ICreationPolicy<IAuditRecordClassifier> _classifier;
	private readonly Func<IHealthDataProvider, bool> _healthDataFilter;
	/// <summary>
	/// This dictionary is supplied from outside and may be shared; this class keeps at most one
	/// host per key in it.
	/// </summary>
	private readonly ConcurrentDictionary<HostItemKey, IInstanceHost> _hostDictionary;
	private readonly DcReceiverManager _dcReceiverManager;
	/// <summary>
	/// Static logger shared by every instance of this class.
	/// </summary>
	private static readonly ILog _log = LogManager.GetCurrentClassLogger();
	private readonly ICreationPolicy<IEventLogWriter> _eventLogWriterCreationPolicy;
	private readonly string _containerId;
}
