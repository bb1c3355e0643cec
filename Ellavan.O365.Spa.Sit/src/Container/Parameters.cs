/*
 * Holds the services a task manager needs, handed in through one constructor and exposed unchanged
 * through getters, plus a lock-guarded cache of configuration nodes. UpdateCacheNodes builds a
 * fresh configuration root node, looks up the managed object's node in it by name, and swaps both
 * into the cache. CreateManagedObjectNode then hands out shallow copies of that node, and
 * CreateConfigurationRootNode hands out the one thread-safe wrapper built over the cached root.
 * UpdateCacheNodes must run before CreateManagedObjectNode, and DisposeCacheNodes releases the
 * cache at the end.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using IManagedObjectNode = Ellavan.O365.Spa.Core.Configurations.Nodes.IManagedObjectNode;
using ManagedObjectNode2 = Ellavan.O365.Spa.Core.Configurations.Nodes.ManagedObjectNode2;
using Ellavan.O365.Spa.DataClassification;
using Ellavan.O365.Spa.Sit.Collect.Manager;
using Ellavan.O365.Spa.Sit.Status;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Ellavan.Spa.Common.Sit.Deprecated;
using Ellavan.Spa.Common.Sit.RiskAssessmentService;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.Task.Container;

namespace Ellavan.O365.Spa.Sit.Container
{
	/// <summary>
	/// Implements both task-manager parameter interfaces with a single object, so the same
	/// statuses, license managers, providers and storages are seen through either interface.
	/// </summary>
	internal class Parameters : BackgroundTaskManager.ISpoParameters, ContainerTaskManager.IParameters
	{
		/// <summary>
		/// Cached node for the managed object; null until the first UpdateCacheNodes. Volatile
		/// because UpdateCacheNodes replaces it under the lock while DisposeCacheNodes reads it
		/// without one.
		/// </summary>
		private volatile IACNode managedObjectNode;
		private readonly ILockPolicy parametersLockPolicy;
		/// <summary>
		/// Holds the current configuration root node as its target; UpdateCacheNodes retargets it,
		/// and the thread-safe wrapper below was built over it.
		/// </summary>
		private volatile ConfigurationRootNodeContainerWrapper configurationRootNodeContainer;
		/// <summary>
		/// The single object CreateConfigurationRootNode returns to every caller.
		/// </summary>
		private volatile ConfigurationRootNodeThreadSafeWrapper configurationRootNodeThreadSafeWrapper;
		private readonly RaServiceProxyController riskAssessmentServiceProxyController;
		private readonly IRefreshableProvider<bool> isRiskAssessmentEnabledProvider;
		private readonly IProductInfo productInfo;
		private readonly ISpoCommonStatus spoCommonStatus;
		private readonly ICommonStatus aicCommonStatus;
		private readonly ILicenseManager aicLicenseManager;
		private readonly ILicenseManager licenseManager;
		private readonly IDatabaseFacade databaseFacade;
		private readonly CollectionDataStorage collectionSitDataStorage;
		private readonly CollectionDataStorage collectionAicDataStorage;
		private readonly IProvider<CommonConfiguration> commonConfigurationProvider;
		private readonly IProvider<ContainerConfiguration> containerConfigurationProvider;
		private readonly IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containersRefreshableProvider;
		private readonly IProvider<IContainerSessions> remoteSessionsProvider;
		private readonly ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer;
		/// <summary>
		/// Copied once from ProductInfo.isForTeams in the constructor, not read from the injected
		/// productInfo.
		/// </summary>
		private readonly bool isForTeams;
		/// <summary>
		/// Exposed as AicSessionSnapshotsSynchronizer despite the field name.
		/// </summary>
		private readonly AicSessionSnapshotsSynchronizer sitSessionSnapshotsSynchronizer;
		private readonly IProvider<IContainerSessionsExtended> sitLocalSessionsProvider;
		private readonly IProvider<IContainerSessionsExtended> aicLocalSessionsProvider;
		private readonly ILockPolicy clearCachesLockPolicy;
		private readonly ILockPolicy clearSessionLockPolicy;
		private readonly ImpersonationCache impersonationCache;
		private readonly IConfigurationProvider configurationProvider;
		private readonly IContainerCollectManager containerCollectManager;
		private readonly IProvider<StateInTimeUIManagerFacade> stateInTimeUIManagerFacadeProvider;
		private readonly IRefreshableProvider<ICollectorSessions> remoteCollectorSessionsProvider;
		private readonly IPersistentKeyedCollection<Guid, CollectionData> collectionDataPersistentDictionary;
		private readonly InterprocessBulkDataManager<BulkInitContext> bulkManager;
		private readonly IRefreshableProvider<ICollectorSessionsExtended> localCollectorSessionsProvider;
		private readonly IProvider<IEnumerable<HostItemKey>> configuredItemsProvider;
		private readonly IContextCreationPolicy<IManagedObjectConfiguration, HostItemKey> managedObjectConfigurationCreationPolicy;
		private readonly IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager;
		private readonly SitDcReceiverManager dcReceiverManager;
		private readonly ICreationPolicy<IConfigurationRootNode> internalConfigurationRootNodeFactory;
		private readonly IManagedObject managedObject;
		private readonly IRootNode rootNode;

		/// <summary>
		/// Several parameters share a type (licenseManager and aicLicenseManager, the two
		/// CollectionDataStorage values, the two IContainerSessionsExtended providers, the three
		/// ILockPolicy values), so swapping them at a call site compiles without error; match them
		/// by name. Here licenseManager comes before aicLicenseManager, while the fields list them
		/// the other way round.
		/// </summary>
		public Parameters(IProductInfo productInfo, ISpoCommonStatus spoCommonStatus, ICommonStatus aicCommonStatus, ILicenseManager licenseManager, ILicenseManager aicLicenseManager, IDatabaseFacade databaseFacade, CollectionDataStorage collectionSitDataStorage, CollectionDataStorage collectionAicDataStorage, IProvider<CommonConfiguration> commonConfigurationProvider, IProvider<ContainerConfiguration> containerConfigurationProvider, IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containersRefreshableProvider, IProvider<IContainerSessions> remoteSessionsProvider, ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer, AicSessionSnapshotsSynchronizer sitSessionSnapshotsSynchronizer, IProvider<IContainerSessionsExtended> sitLocalSessionsProvider, IProvider<IContainerSessionsExtended> aicLocalSessionsProvider, ILockPolicy clearCachesLockPolicy, ILockPolicy clearSessionLockPolicy, ImpersonationCache impersonationCache, IConfigurationProvider configurationProvider, IContainerCollectManager containerCollectManager, IProvider<StateInTimeUIManagerFacade> stateInTimeUIManagerFacadeProvider, IRefreshableProvider<ICollectorSessions> remoteCollectorSessionsProvider, IPersistentKeyedCollection<Guid, CollectionData> collectionDataPersistentDictionary, InterprocessBulkDataManager<BulkInitContext> bulkManager, IRefreshableProvider<ICollectorSessionsExtended> localCollectorSessionsProvider, RaServiceProxyController riskAssessmentServiceProxyController, IContextCreationPolicy<IManagedObjectConfiguration, HostItemKey> managedObjectConfigurationCreationPolicy, IProvider<IEnumerable<HostItemKey>> configuredItemsProvider, IRefreshableProvider<bool> isRiskAssessmentEnabledProvider, IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager, SitDcReceiverManager dcReceiverManager, ILockPolicy parametersLockPolicy, ICreationPolicy<IConfigurationRootNode> internalConfigurationRootNodeFactory, IManagedObject managedObject, IRootNode rootNode)
		{
			this.productInfo = productInfo;
			this.spoCommonStatus = spoCommonStatus;
			this.aicCommonStatus = aicCommonStatus;
			this.aicLicenseManager = aicLicenseManager;
			this.licenseManager = licenseManager;
			this.databaseFacade = databaseFacade;
			this.collectionSitDataStorage = collectionSitDataStorage;
			this.collectionAicDataStorage = collectionAicDataStorage;
			this.commonConfigurationProvider = commonConfigurationProvider;
			this.containerConfigurationProvider = containerConfigurationProvider;
			this.containersRefreshableProvider = containersRefreshableProvider;
			this.remoteSessionsProvider = remoteSessionsProvider;
			this.zeroSessionSnapshotsSynchronizer = zeroSessionSnapshotsSynchronizer;
			this.sitSessionSnapshotsSynchronizer = sitSessionSnapshotsSynchronizer;
			this.sitLocalSessionsProvider = sitLocalSessionsProvider;
			this.aicLocalSessionsProvider = aicLocalSessionsProvider;
			this.clearCachesLockPolicy = clearCachesLockPolicy;
			this.clearSessionLockPolicy = clearSessionLockPolicy;
			this.impersonationCache = impersonationCache;
			this.configurationProvider = configurationProvider;
			this.containerCollectManager = containerCollectManager;
			this.stateInTimeUIManagerFacadeProvider = stateInTimeUIManagerFacadeProvider;
			this.collectionDataPersistentDictionary = collectionDataPersistentDictionary;
			this.bulkManager = bulkManager;
			this.riskAssessmentServiceProxyController = riskAssessmentServiceProxyController;
			this.remoteCollectorSessionsProvider = remoteCollectorSessionsProvider;
			this.localCollectorSessionsProvider = localCollectorSessionsProvider;
			this.managedObjectConfigurationCreationPolicy = managedObjectConfigurationCreationPolicy;
			this.configuredItemsProvider = configuredItemsProvider;
			this.isRiskAssessmentEnabledProvider = isRiskAssessmentEnabledProvider;
			this.hostConfigurationManager = hostConfigurationManager;
			isForTeams = Ellavan.O365.Spa.Core.ProductInfo.isForTeams;
			this.dcReceiverManager = dcReceiverManager;
			this.parametersLockPolicy = parametersLockPolicy;
			this.internalConfigurationRootNodeFactory = internalConfigurationRootNodeFactory;
			this.managedObject = managedObject;
			this.rootNode = rootNode;
			// The container is created without a root node, so the wrapper built next has nothing
			// to forward to until UpdateCacheNodes calls SetTarget.
			configurationRootNodeContainer = new ConfigurationRootNodeContainerWrapper(false);
			// The wrapper is given the same parametersLockPolicy that UpdateCacheNodes and
			// CreateManagedObjectNode hold.
			configurationRootNodeThreadSafeWrapper = new ConfigurationRootNodeThreadSafeWrapper(configurationRootNodeContainer, parametersLockPolicy, false);
		}

		/// <inheritdoc />
		public IManagedObjectNode CreateManagedObjectNode()
		{
			// Requires UpdateCacheNodes to have run: while the field is null, ShallowCopy throws
			// NullReferenceException.
			using (new AutoLock(parametersLockPolicy))
			{
				// Copying under the lock keeps UpdateCacheNodes from disposing and replacing the
				// node mid-copy; each caller gets its own wrapper around its own shallow copy.
				return new ManagedObjectNode2(managedObjectNode.ShallowCopy(), true);
			}
		}

		/// <inheritdoc />
		public void UpdateCacheNodes()
		{
			using (new AutoLock(parametersLockPolicy))
			{
				// The new root node is owned by this wrapper until Detach below, so if a step
				// before that throws, the wrapper's Dispose releases it and the cached root is
				// left as it was.
				using (ResourceWrapper<IConfigurationRootNode> customResourceWrapper = WrappersHelper.CreateResourceWrapper(InternalConfigurationRootNodeFactory.Create()))
				{
					// Looks up the managed object's node in the freshly built root by
					// ManagedObject.Name; this inner wrapper likewise owns that node until Detach.
					using (ResourceWrapper<IACNode> resourceWrapper = WrappersHelper.CreateResourceWrapper(customResourceWrapper.Get().GetManagedObjectNode(ManagedObject.Name), true))
					{
						((IDisposable)managedObjectNode)?.Dispose();
						// The old node is disposed first. The new one is then detached, so its
						// wrapper will not dispose it on exit, and stored in the field.
						managedObjectNode = resourceWrapper.Detach();
						// Retargets before detaching the root wrapper, so callers of
						// CreateConfigurationRootNode reach the new root through the same wrapper
						// instance.
						configurationRootNodeContainer.SetTarget(customResourceWrapper.Get());
						// Detach hands ownership to the container. Without it, the using block
						// would dispose the very root the container now targets.
						customResourceWrapper.Detach();
					}
				}
			}
		}

		/// <inheritdoc />
		public IConfigurationRootNode CreateConfigurationRootNode()
		{
			// Returns the same shared wrapper each time rather than a new node. The object is
			// shared across callers, and DisposeCacheNodes is what disposes it.
			return configurationRootNodeThreadSafeWrapper;
		}

		/// <inheritdoc />
		public void DisposeCacheNodes()
		{
			((IDisposable)managedObjectNode)?.Dispose();
			// Disposes the node, the container and the wrapper without taking parametersLockPolicy
			// and without clearing the fields; call it only once no UpdateCacheNodes or
			// CreateManagedObjectNode can still run.
			configurationRootNodeContainer?.Dispose();
			configurationRootNodeThreadSafeWrapper?.Dispose();
		}

		public RaServiceProxyController RiskAssessmentServiceProxyController
		{
			get { return riskAssessmentServiceProxyController; }
		}

		public IRefreshableProvider<bool> IsRiskAssessmentEnabledProvider
		{
			get { return isRiskAssessmentEnabledProvider; }
		}

		public IProductInfo ProductInfo
		{
			get { return productInfo; }
		}

		/// <inheritdoc />
		public ISpoCommonStatus SpoCommonStatus
		{
			get { return spoCommonStatus; }
		}

		/// <inheritdoc />
		ICommonStatus ContainerTaskManager.IParameters.CommonStatus
		{
			// Callers of the container interface get the SPO status object as their ICommonStatus;
			// AicCommonStatus is a separate instance.
			get { return SpoCommonStatus; }
		}

		/// <inheritdoc />
		public ICommonStatus AicCommonStatus
		{
			get { return aicCommonStatus; }
		}

		/// <inheritdoc />
		public ILicenseManager AicLicenseManager
		{
			get { return aicLicenseManager; }
		}

		/// <inheritdoc />
		public ILicenseManager LicenseManager
		{
			get { return licenseManager; }
		}

		/// <inheritdoc />
		public IDatabaseFacade DatabaseFacade
		{
			get { return databaseFacade; }
		}

		/// <inheritdoc />
		public CollectionDataStorage CollectionDataStorage
		{
			// Returns the SIT storage; the AIC storage is exposed separately as
			// CollectionAicDataStorage.
			get { return collectionSitDataStorage; }
		}

		/// <inheritdoc />
		public CollectionDataStorage CollectionAicDataStorage
		{
			get { return collectionAicDataStorage; }
		}

		/// <inheritdoc />
		public IProvider<CommonConfiguration> CommonConfigurationProvider
		{
			get { return commonConfigurationProvider; }
		}

		/// <inheritdoc />
		public IProvider<ContainerConfiguration> ContainerConfigurationProvider
		{
			get { return containerConfigurationProvider; }
		}

		/// <inheritdoc />
		public IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> ContainersRefreshableProvider
		{
			get { return containersRefreshableProvider; }
		}

		/// <inheritdoc />
		public IProvider<IContainerSessions> RemoteSessionsProvider
		{
			get { return remoteSessionsProvider; }
		}

		/// <inheritdoc />
		public ZeroSessionSnapshotsSynchronizer ZeroSessionSnapshotsSynchronizer
		{
			get { return zeroSessionSnapshotsSynchronizer; }
		}

		/// <inheritdoc />
		public bool IsForTeams
		{
			// Fixed at construction; later changes to ProductInfo.isForTeams are not reflected.
			get { return isForTeams; }
		}

		/// <inheritdoc />
		public AicSessionSnapshotsSynchronizer AicSessionSnapshotsSynchronizer
		{
			// Backed by the field named sitSessionSnapshotsSynchronizer, which the constructor
			// fills from its parameter of the same name.
			get { return sitSessionSnapshotsSynchronizer; }
		}

		/// <inheritdoc />
		public IProvider<IContainerSessionsExtended> SitLocalSessionsProvider
		{
			get { return sitLocalSessionsProvider; }
		}

		/// <inheritdoc />
		public IProvider<IContainerSessionsExtended> AicLocalSessionsProvider
		{
			get { return aicLocalSessionsProvider; }
		}

		public ILockPolicy ClearCachesLockPolicy
		{
			get { return clearCachesLockPolicy; }
		}

		public ILockPolicy ClearSessionLockPolicy
		{
			get { return clearSessionLockPolicy; }
		}

		public ImpersonationCache ImpersonationCache
		{
			get { return impersonationCache; }
		}

		public IConfigurationProvider ConfigurationProvider
		{
			get { return configurationProvider; }
		}

		public IContainerCollectManager ContainerCollectManager
		{
			get { return containerCollectManager; }
		}

		public IProvider<StateInTimeUIManagerFacade> StateInTimeUIManagerFacadeProvider
		{
			get { return stateInTimeUIManagerFacadeProvider; }
		}

		public IRefreshableProvider<ICollectorSessions> RemoteCollectorSessionsProvider
		{
			get { return remoteCollectorSessionsProvider; }
		}

		public IPersistentKeyedCollection<Guid, CollectionData> CollectionDataPersistentDictionary
		{
			get { return collectionDataPersistentDictionary; }
		}

		public InterprocessBulkDataManager<BulkInitContext> BulkManager
		{
			get { return bulkManager; }
		}

		public IRefreshableProvider<ICollectorSessionsExtended> LocalCollectorSessionsProvider
		{
			get { return localCollectorSessionsProvider; }
		}

		public IProvider<IEnumerable<HostItemKey>> ConfiguredItemsProvider
		{
			get { return configuredItemsProvider; }
		}

		public IContextCreationPolicy<IManagedObjectConfiguration, HostItemKey> ManagedObjectConfigurationCreationPolicy
		{
			get { return managedObjectConfigurationCreationPolicy; }
		}

		public IHostConfigurationManager<HostItemKey, InstanceConfiguration> HostConfigurationManager
		{
			get { return hostConfigurationManager; }
		}

		public SitDcReceiverManager DcReceiverManager
		{
			get { return dcReceiverManager; }
		}

		/// <summary>
		/// UpdateCacheNodes calls Create on this at every refresh, so each refresh builds a
		/// brand-new root node.
		/// </summary>
		public ICreationPolicy<IConfigurationRootNode> InternalConfigurationRootNodeFactory
		{
			get { return internalConfigurationRootNodeFactory; }
		}

		/// <summary>
		/// Its Name selects which node UpdateCacheNodes looks up and caches.
		/// </summary>
		public IManagedObject ManagedObject
		{
			get { return managedObject; }
		}

		/// <summary>
		/// Separate from the cached configuration root node; UpdateCacheNodes never touches it.
		/// </summary>
		public IRootNode RootNode
		{
			get { return rootNode; }
		}
	}
}
