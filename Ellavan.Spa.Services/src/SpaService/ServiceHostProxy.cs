/*
 * Wraps an SpaInstanceHost behind IServiceHost. It builds the objects needed for one configured
 * host item and reports open and close failures to the product event log or to health data. The
 * constructor only stores its inputs. The first Open runs Init, which fills part of the shared
 * InternalData, wires the background task manager, the SIT instance manager and the event
 * processor factory, and creates the inner host. The rest of InternalData (health provider,
 * license manager, event writers, cache) is built on first demand by GetInternalData, which the
 * background task manager and the inner host reach through creation-policy adapters.
 * RefreshConfiguration lets the background task manager push a new display name and managed object
 * names into the live objects, and Dispose tears down the inner host and then InternalData.
 */
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Core;
using ProductConfigurationHelper = Ellavan.Spa.Core.ProductConfigurationHelper;
using ConfigurationHelper = Ellavan.Spa.Core.Common.Configurations.ConfigurationHelper;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.AuditArchive;
using Ellavan.Spa.Core.Common;
using Ellavan.Spa.Core.Common.Configurations;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.License;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.SpaService.BackgroundTaskManager;
using Ellavan.Spa.Services.SpaService.Tasks;
using Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager;
using Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager;
using Ellavan.Spa.Sit;
using Ellavan.Spa.Sit.CollectUsageStatistics;
using Ellavan.Spa.Sit.StatusStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using Event = Ellavan.SharePoint.Audit.Services.Interfaces.Event;
using SharePointRole = EllaVan.SharePoint.Audit.Services.Interfaces.SharePointRole;

namespace Ellavan.Spa.Services.SpaService
{
	/// <summary>
	/// Proxy for one host item. It owns the inner host in _serviceHost and all per-item objects in
	/// internalData, so callers see only Open, Close and Dispose.
	/// </summary>
	internal sealed class ServiceHostProxy : IServiceHost, IDisposable
	{
		#region Data members

		private static readonly ILog log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Mutable holder of the item's display name. It starts from the configuration, is replaced
		/// by UpdateDisplayName, and is read through the closure built by
		/// GetItemValueFuncByManagedObjectDisplayName, so later renames reach every reader.
		/// </summary>
		private readonly WrapperTemplate<string> displayName;

		private readonly SpaServiceConfiguration configuration;
		/// <summary>
		/// Source of fresh per-key configuration. UpdateDisplayName looks the key up here, and it
		/// is also stored in InternalData for consumers of IInitializationData.
		/// </summary>
		private readonly HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager;

		/// <summary>
		/// Period handed to EventWriterThrottlingByTimeDecorator when the collect-status storage is
		/// created, so status events written through it are throttled by this interval.
		/// </summary>
		private readonly TimeSpan collectStatusLogPeriod;

		/// <summary>
		/// Passed only to the background task manager created in Init.
		/// </summary>
		private readonly CancellationToken cancellationToken;

		/// <summary>
		/// Inner host created at the end of Init. It stays null until the first successful
		/// Initialize, which is why Close and Dispose use null-conditional calls.
		/// </summary>
		private IServiceHost _serviceHost;

		/// <summary>
		/// Shared bag of per-item objects. Init fills part of it and UpdateConfiguration fills the
		/// remaining empty slots, so a slot that is already set is never rebuilt there.
		/// </summary>
		private volatile InternalData internalData;

		/// <summary>
		/// Set only after Init returns. If Init throws, it stays false and the next Open runs Init
		/// again.
		/// </summary>
		private volatile bool isInitialized;
		/// <summary>
		/// Guard for the double-checked initialization in GetInternalData. It is volatile so a
		/// thread that skips the lock still sees the value written inside it.
		/// </summary>
		private volatile bool isInternalDataInitialized;
		/// <summary>
		/// Lock that serializes UpdateConfiguration runs started from GetInternalData.
		/// </summary>
		private readonly ILockPolicy isInternalDataInitializedInnerLock;

		#endregion

		#region Constructor

		/// <summary>
		/// Only stores its arguments and prepares empty state; nothing touches configuration
		/// storage until Initialize or GetInternalData runs. Null configuration or manager is
		/// rejected, while the period and token are taken as given.
		/// </summary>
		public ServiceHostProxy(SpaServiceConfiguration configuration, HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager, TimeSpan collectStatusLogPeriod, CancellationToken cancellationToken)
		{
			if (configuration == null)
			{
				throw new ArgumentNullException(nameof(configuration));
			}

			if (hostConfigurationManager == null)
			{
				throw new ArgumentNullException(nameof(hostConfigurationManager));
			}

			this.configuration = configuration;
			this.hostConfigurationManager = hostConfigurationManager;
			this.collectStatusLogPeriod = collectStatusLogPeriod;
			this.cancellationToken = cancellationToken;

			// The InternalData instance is created once here and kept for the proxy's lifetime;
			// later steps fill its slots rather than replacing the object.
			internalData = new InternalData();

			isInitialized = false;
			isInternalDataInitialized = false;

			isInternalDataInitializedInnerLock = new MonitorResourceLock();

			displayName = new WrapperTemplate<string>(configuration.DisplayName);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Runs Init at most once per successful call. The flag is checked before Init and set
		/// after it, so a failure leaves the proxy uninitialized and retryable.
		/// </summary>
		public void Initialize()
		{
			if (!isInitialized)
			{
				Init();

				isInitialized = true;
			}
		}

		/// <summary>
		/// Lazily builds the inner host and opens it. Any failure is reported through OnException
		/// and then rethrown, so the caller still sees the original exception.
		/// </summary>
		public void Open()
		{
			try
			{
				Initialize();

				_serviceHost.Open();
			}
			catch (Exception e)
			{
				OnException(e);

				throw;
			}
		}

		/// <summary>
		/// Forwards the close to the inner host; it does nothing if Open never got far enough to
		/// create one.
		/// </summary>
		public void Close(TimeSpan timeout)
		{
			try
			{
				_serviceHost?.Close(timeout);
			}
			catch (TimeoutException e)
			{
				// A timeout is logged as a warning, reported through OnTimeoutException, and
				// swallowed, so Close returns normally. Every other exception is reported and
				// rethrown.
				log.Warn(Resource.CompareExportedGroupMembersProxy_GenericException_Warning_Flip_);

				OnTimeoutException(e);
			}
			catch (Exception e)
			{
				OnException(e);

				throw;
			}
		}

		/// <summary>
		/// The inner host is disposed before InternalData because it was built from objects
		/// InternalData still owns, such as the background task manager and the event log adapter.
		/// </summary>
		public void Dispose()
		{
			(_serviceHost as IDisposable)?.Dispose();

			internalData.Dispose();
		}

		/// <summary>
		/// Builds the parts the inner host needs at construction and then the host itself. Health
		/// provider, event writers, cache and license manager are not created here; they appear
		/// when GetInternalData first runs UpdateConfiguration.
		/// </summary>
		private void Init()
		{
			string containerId = GetContainerId();

			// The node gets the factory method itself rather than a config server instance, so it
			// can obtain the server when it needs one.
			internalData.ManagedObjectNode = new ManagedObjectNode(GetConfigServerInstance, containerId, new MonitorResourceLock());
			internalData.ManagedObject = GetManagedObject(internalData.ManagedObjectNode);

			// Stored configuration used by the event processor factory, the configuration proxy
			// and the status storage exclusions.
			internalData.ManagedObjectConfiguration = GetManagedObjectConfiguration(internalData.ManagedObjectNode, configuration);

			internalData.ItemKey = configuration.Key;
			internalData.HostConfigurationManager = hostConfigurationManager;

			internalData.RootNode = new RootNode(GetConfigServerInstance());

			internalData.ConsoleConfiguration = GetConsoleConfiguration(internalData.RootNode, configuration);

			internalData.EventLog = LogHelper.GetProductEventLog();
			// The adapter carries two extra strings: the managed object's display name and the
			// key's item value. UpdateManagedObjectNames later rewrites exactly these two slots.
			internalData.EventLogAdapter = new EventLogAdapter(internalData.EventLog, new MonitorResourceLock(), new[] { internalData.ManagedObject.DisplayName, configuration.Key.ItemValue })
				;
			// GetInternalData is handed over as the source of initialization data, so the
			// manager's first request triggers UpdateConfiguration. RefreshConfiguration is the
			// callback it uses to pull name changes.
			internalData.BackgroundTaskManager = new BackgroundTaskManager.BackgroundTaskManager(new CreationPolicyAdapter<IInitializationData>(GetInternalData), RefreshConfiguration, internalData.EventLogAdapter, cancellationToken);

			// Status events pass through a time-throttling decorator around the event log adapter,
			// using collectStatusLogPeriod, and the managed object's excluded event IDs feed the
			// collect-log event factory.
			internalData.SatusStorage = GetCollectStatus(internalData.ConsoleConfiguration.SitCollectStatusFilename, new EventWriterThrottlingByTimeDecorator(internalData.EventLogAdapter, collectStatusLogPeriod), internalData.ManagedObjectConfiguration.ExcludedEventLogIds);
			internalData.StatusLivePeriodHolder = GetCollectStatusActualPeriodHolder(internalData.ConsoleConfiguration.SitCollectStatusFilename);
			internalData.StatusLevelProvider = GetCollectStatusLevelProvider(internalData.ConsoleConfiguration.SitCollectStatusFilename);

			// GetAuditEventWriter is passed as a delegate, so the audit writer, and with it the
			// lazy InternalData setup, is only built when the factory first asks for it.
			var eventProcessorFactory = new EventProcessorFactory(internalData.ManagedObjectConfiguration, GetAuditEventWriter);

			var configurationProxy = new ConfigurationProxy(internalData.ManagedObjectConfiguration, internalData.EventLogAdapter);

			var sitStatusProvider = Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager.SitInstanceManagerStatusProviderFactory.GetSitStatusProvider(internalData.ConsoleConfiguration.HealthDataPath);

			// Despite its name, this variable is the background task manager. Its
			// WaitForInitializationTaskExecution and DeployAgentIfNeeded members are passed to the
			// SIT instance manager below.
			var staticManagedObjectConfiguration = internalData.BackgroundTaskManager;
			// A second configuration instance, obtained by a separate call and not stored in
			// InternalData. It is shared only by the SIT instance manager and the statistics
			// collector policy.
			var managedObjectConfiguration = GetManagedObjectConfiguration(internalData.ManagedObjectNode, configuration);
			var sitInstanceManager = new SitInstanceManager(internalData.ConsoleConfiguration, managedObjectConfiguration, GetStateInTimeService(), internalData.SatusStorage
				, internalData.StatusLivePeriodHolder, internalData.StatusLevelProvider, sitStatusProvider
				, staticManagedObjectConfiguration.WaitForInitializationTaskExecution
				, staticManagedObjectConfiguration.DeployAgentIfNeeded);

			var statisticsCollectorCreationPolicy = GetStatisticsCollectorCreationPolicy(managedObjectConfiguration);

			// Health provider and console configuration are passed as adapters over instance
			// methods that go through GetInternalData, so the host resolves them lazily. The host
			// name is the configured service name.
			_serviceHost = new SpaInstanceHost(configurationProxy, eventProcessorFactory, internalData.BackgroundTaskManager
				, new CreationPolicyAdapter<IHealthDataProvider>(GetHealthProvider)
				, new CreationPolicyAdapter<IConsoleConfiguration>(GetConsoleConfiguration)
				, internalData.EventLogAdapter, GetHostName(), sitInstanceManager, statisticsCollectorCreationPolicy);
		}

		/// <summary>
		/// Returns a policy that, given a managed object configuration, asks the SharePoint service
		/// provider built from it for the state-in-time service, wrapped in CustomResourceWrapper.
		/// </summary>
		private IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, IManagedObjectConfiguration> GetStateInTimeService()
		{
			return ContextCreationPolicyFactory.Create<CustomResourceWrapper<IStateInTimeService>, IManagedObjectConfiguration>(
				x => ServiceHelper.GetSharePointServiceProvider(x).GetStateInTimeService());
		}

		/// <summary>
		/// Returns a policy that creates a StatisticsCollector for a collector ID, always bound to
		/// the configuration captured here.
		/// </summary>
		private IContextCreationPolicy<IStatisticsCollector, Guid> GetStatisticsCollectorCreationPolicy(IManagedObjectConfiguration configuration)
		{
			return ContextCreationPolicyFactory.Create<IStatisticsCollector, Guid>(
				collectorId => new StatisticsCollector(configuration, collectorId));
		}

		/// <summary>
		/// Fills every empty InternalData slot in dependency order: nodes, managed object,
		/// configurations, event log, health, archive, writers, cache and status objects. Slots
		/// already set by Init are kept. ServiceName, the adapter's extra strings and the health
		/// exclude filter are reassigned on every run. A run that throws part way keeps what it
		/// built, and a retry continues from the first empty slot.
		/// </summary>
		private void UpdateConfiguration()
		{
			if (internalData.RootNode == null)
			{
				internalData.RootNode = new RootNode(GetConfigServerInstance());
			}

			if (internalData.LicenseManager == null)
			{
				// The license manager is built from the product's collector ID and the root node,
				// so it must follow the root node step above.
				internalData.LicenseManager = new LicenseManager(ProductInfo.Get()
					.CollectorId, internalData.RootNode);
			}

			string containerId = GetContainerId();

			if (internalData.ManagedObjectNode == null)
			{
				internalData.ManagedObjectNode = new ManagedObjectNode(GetConfigServerInstance, containerId, new MonitorResourceLock());
			}

			if (internalData.ManagedObject == null)
			{
				internalData.ManagedObject = GetManagedObject(internalData.ManagedObjectNode);
			}

			// Stores a closure over the display name wrapper rather than a string, so readers
			// always get the current name after UpdateDisplayName.
			if (internalData.GetItemValueFunc == null)
			{
				internalData.GetItemValueFunc = GetItemValueFuncByManagedObjectDisplayName(displayName);
			}

			if (internalData.ManagedObjectConfiguration == null)
			{
				internalData.ManagedObjectConfiguration = GetManagedObjectConfiguration(internalData.ManagedObjectNode, configuration);
			}

			if (internalData.HostConfigurationManager == null)
			{
				internalData.HostConfigurationManager = hostConfigurationManager;
			}

			internalData.ServiceName = configuration.ServiceName;
			if (internalData.EventLog == null)
			{
				internalData.EventLog = LogHelper.GetProductEventLog();
			}

			// A new adapter gets the managed object display name and key item value. An existing
			// one from Init has the same two strings reassigned, which keeps its identity for the
			// objects already holding it.
			if (internalData.EventLogAdapter == null)
			{
				internalData.EventLogAdapter = new EventLogAdapter(internalData.EventLog, new MonitorResourceLock(), new[] { internalData.ManagedObject.DisplayName, configuration.Key.ItemValue });
			}
			else
			{
				internalData.EventLogAdapter.ExtendedString = new List<string> { internalData.ManagedObject.DisplayName, configuration.Key.ItemValue };
			}

			if (internalData.ConsoleConfiguration == null)
			{
				internalData.ConsoleConfiguration = GetConsoleConfiguration(internalData.RootNode, configuration);
			}

			if (internalData.HealthProvider == null)
			{
				// The health provider writes its own diagnostics through the event log adapter, so
				// it must come after the adapter step.
				internalData.HealthProvider = GetHealthProvider(internalData.ConsoleConfiguration, internalData.EventLogAdapter);
			}

			// The exclude filter is rebuilt on every run from the current managed object
			// configuration, even when the provider already existed.
			internalData.HealthProvider.ExcludeFilter = GetEventsFilter(internalData.ManagedObjectConfiguration);

			if (internalData.AuditArchiveDataFactory == null)
			{
				internalData.AuditArchiveDataFactory = GetAuditArchiveDataFactory(internalData.ConsoleConfiguration.AuditArchiveDataPath);
			}

			// The paths are passed as delegates rather than strings. Each one reads
			// ConsoleConfiguration through Utils.ExecuteWithLock when a writer invokes it, so it
			// is not read at this point.
			Func<string> getTempDataPath = GetTempDataPathWithLock;
			Func<string> getAuditArchiveDataPath = () => Utils.ExecuteWithLock(internalData.ConsoleConfiguration, GetAuditArchiveDataPath);

			if (internalData.AuditEventWriter == null)
			{
				// Each of the three writers is built in the same way: a temp-path writer and an
				// archive-path writer behind one composite, with the archive writer also
				// registered on the archive data factory. That is why the archive data factory
				// must exist first.
				internalData.AuditEventWriter = GetAuditEventWriter(getTempDataPath, getAuditArchiveDataPath, internalData.AuditArchiveDataFactory);
			}

			if (internalData.SecurityEventWriter == null)
			{
				internalData.SecurityEventWriter = GetSecurityEventWriter(getTempDataPath, getAuditArchiveDataPath, internalData.AuditArchiveDataFactory);
			}

			if (internalData.ViewEventWriter == null)
			{
				internalData.ViewEventWriter = GetViewEventWriter(getTempDataPath, getAuditArchiveDataPath, internalData.AuditArchiveDataFactory);
			}

			if (internalData.CacheDataManager == null)
			{
				// The cache file path comes from the console configuration and the save period
				// from the managed object's common configuration.
				internalData.CacheDataManager = new CacheDataManager(internalData.ConsoleConfiguration.ProviderStoreCacheDataPath, internalData.ManagedObjectConfiguration.CommonConfiguration.SaveCachePeriod, false);
				// force to load cache data to the cache of cache data manager if does not exist
				InitializeCacheDataManager(internalData.CacheDataManager, internalData.HealthProvider);
			}

			if (internalData.SatusStorage == null)
			{
				internalData.SatusStorage = GetCollectStatus(internalData.ConsoleConfiguration.SitCollectStatusFilename, new EventWriterThrottlingByTimeDecorator(internalData.EventLogAdapter, collectStatusLogPeriod), internalData.ManagedObjectConfiguration.ExcludedEventLogIds);
			}

			if (internalData.StatusLivePeriodHolder == null)
			{
				internalData.StatusLivePeriodHolder = GetCollectStatusActualPeriodHolder(internalData.ConsoleConfiguration.SitCollectStatusFilename);
			}

			if (internalData.StatusLevelProvider == null)
			{
				internalData.StatusLevelProvider = GetCollectStatusLevelProvider(internalData.ConsoleConfiguration.SitCollectStatusFilename);
			}
		}

		/// <summary>
		/// Callback for the background task manager. The display name is refreshed first because
		/// UpdateManagedObjectNames writes it into the adapter's second slot.
		/// </summary>
		private void RefreshConfiguration()
		{
			UpdateDisplayName();
			UpdateManagedObjectNames();
		}

		/// <summary>
		/// Reloads the managed object from the stored node and copies its names into the existing
		/// ManagedObject, so holders of that instance see the change. A new list is then assigned
		/// to the adapter's extra strings, for example [old object name, item value] becomes [new
		/// object name, current display name]. It relies on Init having set the node and the
		/// adapter, and on the list having at least two entries.
		/// </summary>
		private void UpdateManagedObjectNames()
		{
			var managedObject = GetManagedObject(internalData.ManagedObjectNode);
			internalData.ManagedObject.Name = managedObject.Name;
			internalData.ManagedObject.DisplayName = managedObject.DisplayName;

			var extendedString = internalData.EventLogAdapter.ExtendedString.ToList();
			extendedString[0] = managedObject.DisplayName;
			extendedString[1] = displayName.Get();
			internalData.EventLogAdapter.ExtendedString = extendedString;
		}

		/// <summary>
		/// A missing item or a null display name leaves the current name unchanged.
		/// </summary>
		private void UpdateDisplayName()
		{
			string newDisplayName = hostConfigurationManager.TryGetItemByKey(configuration.Key)?.DisplayName;
			if (newDisplayName != null)
			{
				displayName.Set(newDisplayName);
			}
		}

		/// <summary>
		/// Loads the cached groups and roles collections, keyed by site, into the cache data
		/// manager, with the given writer receiving any load events.
		/// </summary>
		private static void InitializeCacheDataManager(ICacheDataManager cacheDataManager, IDataSetWriter<LogEventInfo> logEventWriter)
		{
			var groupsDataSet = cacheDataManager.GetGroups();
			var groupsCollectionName = cacheDataManager.GetGroupsCollectionName();
			groupsDataSet.TryLoadCollection<SerializableKeyValuePair<SiteKey, ICollection<SharePointGroup>>>(groupsCollectionName, logEventWriter);

			var rolesDataSet = cacheDataManager.GetRoles();
			var rolesCollectionName = cacheDataManager.GetRolesCollectionName();
			rolesDataSet.TryLoadCollection<SerializableKeyValuePair<SiteKey, ICollection<SharePointRole>>>(rolesCollectionName, logEventWriter);
		}

		/// <summary>
		/// Forces the lazy InternalData setup and turns any failure into false after logging it,
		/// instead of letting it propagate.
		/// </summary>
		private bool WaitForInitializationTaskExecution()
		{
			try
			{
				GetInternalData();

				return true;
			}
			catch (Exception e)
			{
				log.Error(Resource.ServiceHostProxy_WaitForInitializationTaskExecution_Exception_On_Initialization, e);

				return false;
			}
		}

		private string GetContainerId()
		{
			return configuration.Key.ContainerId;
		}

		/// <summary>
		/// The cast assumes the helper returns a concrete ManagedObject; any other type throws
		/// InvalidCastException.
		/// </summary>
		private static ManagedObject GetManagedObject(IManagedObjectNode managedObjectNode)
		{
			var configurationHelper = new ConfigurationHelper();
			return (ManagedObject)configurationHelper.GetManagedObject(managedObjectNode);
		}

		/// <summary>
		/// Each call creates a new configuration manager over the managed objects configuration
		/// file, so every call returns a separately built configuration.
		/// </summary>
		private static IManagedObjectConfiguration GetManagedObjectConfiguration(IManagedObjectNode managedObjectNode, SpaServiceConfiguration keyConfiguration)
		{
			var globalConfigurationManager = new ConfigurationManager(GetConfigurationFilePath());
			return globalConfigurationManager.GetItemConfiguration(managedObjectNode, keyConfiguration, new MonitorResourceLock(), true);
		}

		private static Func<string> GetItemValueFuncByManagedObjectDisplayName(WrapperTemplate<string> wrapper)
		{
			return () => wrapper.Get();
		}

		/// <summary>
		/// SupportedAgents is overwritten only when the agent versions file loaded; on a null
		/// result the provider keeps its own value.
		/// </summary>
		private static IConsoleConfiguration GetConsoleConfiguration(IRootNode rootNode, SpaServiceConfiguration configuration)
		{
			var config = new ProxyConsoleConfigurationProvider(rootNode, configuration, ProductConfigurationHelper.GetProductInstallationPath());
			var supportedAgents = AgentManagerHelper.TryLoadSupportedAgentVersions(config.SupportedAgentsFileName);
			if (supportedAgents != null)
			{
				config.SupportedAgents = supportedAgents;
			}
			return config;
		}

		/// <summary>
		/// Used by EventProcessorFactory. The first call runs the lazy InternalData setup if it has
		/// not run yet.
		/// </summary>
		private IDataSetWriter<Event> GetAuditEventWriter() => GetInternalData().AuditEventWriter;

		private static IConfigServer GetConfigServerInstance()
		{
			return ConfigServerFactory.GetInstance();
		}

		private IHealthDataProvider GetHealthProvider() => GetInternalData().HealthProvider;

		private IConsoleConfiguration GetConsoleConfiguration() => GetInternalData().ConsoleConfiguration;

		/// <summary>
		/// Double-checked lock: the cheap volatile test skips the lock once setup has succeeded,
		/// and the second test inside the lock stops a thread that waited from running
		/// UpdateConfiguration again. If UpdateConfiguration throws, the flag stays false, the
		/// exception reaches the caller, and the next call retries.
		/// </summary>
		private InternalData GetInternalData()
		{
			if (!isInternalDataInitialized)
			{
				using (var autoLock = new AutoLock(isInternalDataInitializedInnerLock))
				{
					if (!isInternalDataInitialized)
					{
						UpdateConfiguration();

						isInternalDataInitialized = true;
					}
				}
			}

			return internalData;
		}

		/// <summary>
		/// Prefers the health provider, which exists only after UpdateConfiguration. When that
		/// provider or ServiceName is missing, it falls back to a generic error on the event log
		/// adapter, and if no adapter exists either, the error is dropped.
		/// </summary>
		private void OnException(Exception exception)
		{
			if ((internalData.HealthProvider != null) && (internalData.ServiceName != null))
			{
				internalData.HealthProvider.LogEvent(EventsHelper
					.GetServiceFailedError(internalData.ServiceName, exception.Message));
			}
			else
			{
				var log = internalData.EventLogAdapter;
				if (log == null)
				{
					return;
				}

				log.LogEvent(EventsHelper
					.GetUnexpectedError(exception.Message));
			}
		}

		/// <summary>
		/// Timeout failures always go to the event log adapter. They are reported as a service
		/// failure when the service name is known and as an unexpected error otherwise.
		/// </summary>
		private void OnTimeoutException(TimeoutException exception)
		{
			if (internalData.ServiceName != null)
			{
				var log = internalData.EventLogAdapter;
				if (log == null)
				{
					return;
				}

				log.LogEvent(EventsHelper
					.GetServiceFailedError(internalData.ServiceName, exception.Message));
			}
			else
			{
				var log = internalData.EventLogAdapter;
				if (log == null)
				{
					return;
				}

				log.LogEvent(EventsHelper
					.GetUnexpectedError(exception.Message));
			}
		}

		/// <summary>
		/// The health data path is read through Utils.ExecuteWithLock on the console configuration,
		/// and the provider is created with a multithreaded model over a monitor lock.
		/// </summary>
		private static IHealthDataProvider GetHealthProvider(IConsoleConfiguration consoleConfiguration, IDataSetWriter<LogEventInfo> logEventWriter)
		{
			var healthDataPath = Utils.ExecuteWithLock(consoleConfiguration, () => consoleConfiguration.HealthDataPath);

			return HealthDataProviderFactory.GetDefault(healthDataPath, new MultithreadedModel<MonitorResourceLock>(), logEventWriter);
		}

		/// <summary>
		/// Combines a fixed set of not-reported event IDs with the excluded event log IDs from the
		/// managed object configuration.
		/// </summary>
		private static ExcludeEventsFilter GetEventsFilter(IManagedObjectConfiguration managedObjectConfiguration)
		{
			var excludeEventsFilter = new ExcludeEventsFilter
			{
				NotReportedEvents = { 1121, 2013, 2012 }
			};
			excludeEventsFilter.ExcludeEvents.Assign(managedObjectConfiguration.ExcludedEventLogIds);
			return excludeEventsFilter;
		}

		/// <summary>
		/// Subscribes OnLoadReadLogDataError before reading the archive report and log data, so a
		/// corrupted record hit during these reads goes to that handler.
		/// </summary>
		private AuditArchiveDataFactory GetAuditArchiveDataFactory(string auditArchiveDataPath)
		{
			var auditDataManager = new AuditDataManager(auditArchiveDataPath);
			auditDataManager.ReadLogDataErrorHandler += OnLoadReadLogDataError;
			return new AuditArchiveDataFactory(auditDataManager.GetAuditArchiveReport(auditArchiveDataPath, true),
				auditDataManager.GetAuditArchiveLogData(auditArchiveDataPath, true));
		}

		/// <summary>
		/// Logs the corrupted record to the class log and, if it exists, the event log adapter. It
		/// then throws FormatException from inside the handler, which propagates to the code that
		/// raised the event.
		/// </summary>
		private void OnLoadReadLogDataError(object sender, EventArgs args)
		{
			log.Error("Failed to load a corrupted record.");

			var eventLogAdapter = internalData.EventLogAdapter;
			if (eventLogAdapter != null)
			{
				eventLogAdapter.LogEvent(EventsHelper
					.GetLoadRecordError("Failed to load a corrupted record."));
			}

			throw new FormatException("Failed to load a corrupted record.");
		}

		/// <summary>
		/// Builds the temp-path writer, wraps it in a composite, adds an archive-path writer to
		/// that composite, and records the archive writer on the archive data factory. Detach is
		/// called on each wrapper once its object has been handed on: on the temp writer after the
		/// composite holds it, and on the composite as the return value. The using block and the
		/// finally then dispose the wrappers.
		/// </summary>
		private static IFileDataSetWriter<Event> GetAuditEventWriter(Func<string> getTempDataPath, Func<string> getAuditArchiveDataPath, AuditArchiveDataFactory auditArchiveDataFactory)
		{
			using (var auditEventWriter = WrappersHelper.CreateResourceWrapper(new AuditEventWriterFactory(getTempDataPath).Create()))
			{
				var compositeWriterWrapper = WrappersHelper.CreateResourceWrapper(new CompositeFileDataSetWriter<Event>(auditEventWriter.Get(), new MonitorResourceLock()));
				try
				{
					auditEventWriter.Detach();
					var newAuditEventWriter = new AuditEventWriterFactory(getAuditArchiveDataPath).Create();

					Utils.ExecuteExceptionSafeOperation(newAuditEventWriter, compositeWriterWrapper.Get().Add);
					auditArchiveDataFactory.CurrentAuditEventWriter = newAuditEventWriter;
					return compositeWriterWrapper.Detach();
				}
				finally
				{
					compositeWriterWrapper?.Dispose();
				}
			}
		}

		/// <summary>
		/// Same construction as GetAuditEventWriter, for security events; the archive writer is
		/// recorded as the factory's current security writer.
		/// </summary>
		private static IFileDataSetWriter<SecurityEvent> GetSecurityEventWriter(Func<string> getTempDataPath, Func<string> getAuditArchiveDataPath, AuditArchiveDataFactory auditArchiveDataFactory)
		{
			using (var securityEventWriter = WrappersHelper.CreateResourceWrapper(new SecurityEventWriterFactory(getTempDataPath).Create()))
			{
				var compositeWriterWrapper = WrappersHelper.CreateResourceWrapper(new CompositeFileDataSetWriter<SecurityEvent>(securityEventWriter.Get(), new MonitorResourceLock()));
				try
				{
					securityEventWriter.Detach();
					var newSecurityEventWriter = new SecurityEventWriterFactory(getAuditArchiveDataPath).Create();

					Utils.ExecuteExceptionSafeOperation(newSecurityEventWriter, compositeWriterWrapper.Get().Add);
					auditArchiveDataFactory.CurrentSecurityEventWriter = newSecurityEventWriter;
					return compositeWriterWrapper.Detach();
				}
				finally
				{
					compositeWriterWrapper?.Dispose();
				}
			}
		}

		/// <summary>
		/// Same construction as GetAuditEventWriter, for view events; the archive writer is
		/// recorded as the factory's current view writer.
		/// </summary>
		private static IFileDataSetWriter<ViewEvent> GetViewEventWriter(Func<string> getTempDataPath, Func<string> getAuditArchiveDataPath, AuditArchiveDataFactory auditArchiveDataFactory)
		{
			using (var viewEventWriter = WrappersHelper.CreateResourceWrapper(new ViewEventWriterFactory(getTempDataPath).Create()))
			{
				var compositeWriterWrapper = WrappersHelper.CreateResourceWrapper(new CompositeFileDataSetWriter<ViewEvent>(viewEventWriter.Get(), new MonitorResourceLock()));
				try
				{
					viewEventWriter.Detach();
					var newViewEventWriter = new ViewEventWriterFactory(getAuditArchiveDataPath).Create();

					Utils.ExecuteExceptionSafeOperation(newViewEventWriter, compositeWriterWrapper.Get().Add);
					auditArchiveDataFactory.CurrentViewEventWriter = newViewEventWriter;
					return compositeWriterWrapper.Detach();
				}
				finally
				{
					compositeWriterWrapper?.Dispose();
				}
			}
		}

		/// <summary>
		/// The inner host is named after the configured service name.
		/// </summary>
		private string GetHostName()
		{
			return configuration.ServiceName;
		}

		private static string GetConfigurationFilePath()
		{
			return ProductConfigurationHelper.GetManagedObjectsConfigurationPath();
		}

		/// <summary>
		/// Status storage is backed by the given file. Log events go through the given writer, and
		/// excluded event IDs are passed to the collect-log event factory.
		/// </summary>
		private static ICollectStatus GetCollectStatus(string collectStatusFilename, IDataSetWriter<LogEventInfo> logEventWriter, IEnumerable<int> excludedEventLogIds)
		{
			return Factory.GetCollectStatus(collectStatusFilename, logEventWriter, GetCollectLogEventFactory(excludedEventLogIds));
		}

		private static IHolder<TimeSpan> GetCollectStatusActualPeriodHolder(string collectStatusFilename)
		{
			return Factory.GetCollectStatusActualPeriodHolder(collectStatusFilename);
		}

		private static IProvider<LogEventLevel> GetCollectStatusLevelProvider(string collectStatusFilename)
		{
			return Factory.GetCollectStatusLevelProvider(collectStatusFilename);
		}

		private static IStateInTimeCollectLogEventFactory GetCollectLogEventFactory(IEnumerable<int> excludedEventLogIds)
		{
			return new StateInTimeCollectLogEventFactory(excludedEventLogIds);
		}

		/// <summary>
		/// Reads the temp path through Utils.ExecuteWithLock on the current console configuration.
		/// It is invoked by the writers, so it reads whatever configuration InternalData holds at
		/// that time.
		/// </summary>
		private string GetTempDataPathWithLock()
		{
			return Utils.ExecuteWithLock(internalData.ConsoleConfiguration, GetTempDataPath);
		}

		private string GetTempDataPath()
		{
			return internalData.ConsoleConfiguration.TempDataPath;
		}

		private string GetAuditArchiveDataPath()
		{
			return internalData.ConsoleConfiguration.AuditArchiveDataPath;
		}

		#endregion

		#region Nested class

		/// <summary>
		/// Holds the per-item objects. Setters that go through UpdateReferencedObject dispose the
		/// previous value before storing the new one, while the others just store.
		/// </summary>
		private sealed class InternalData : IInitializationData, IDisposable
		{
			#region IInitializationData Members

			private string serviceName;
			private IManagedObjectConfiguration managedObjectConfiguration;
			private IConsoleConfiguration consoleConfiguration;
			private ManagedObject managedObject;
			private Func<string> getItemValueFunc;
			private ILicenseManager licenseManager;
			private AuditArchiveDataFactory auditArchiveDataFactory;
			private HostItemKey itemKey;
			private HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager;
			/// <summary>
			/// Spelling kept as is, because the SatusStorage property is used by Init and
			/// UpdateConfiguration.
			/// </summary>
			private ICollectStatus satusStorage;
			private IHolder<TimeSpan> statusLivePeriodHolder;
			private IProvider<LogEventLevel> statusLevelProvider;
			private IRootNode rootNode;
			private IManagedObjectNode managedObjectNode;
			private IEventLogWriter eventLog;
			private EventLogAdapter eventLogAdapter;
			private IHealthDataProvider healthProvider;
			private IFileDataSetWriter<Event> auditEventWriter;
			private IFileDataSetWriter<SecurityEvent> securityEventWriter;
			private IFileDataSetWriter<ViewEvent> viewEventWriter;
			private CacheDataManager cacheDataManager;
			private IBackgroundTaskManager backgroundTaskManager;

			public string ServiceName
			{
				get => serviceName;
				set => serviceName = value;
			}

			public IRootNode RootNode
			{
				get => rootNode;
				// Replacing the root node disposes the old one. Setting the same instance again
				// would dispose it and still keep it, so assign only a new object or null.
				set => UpdateReferencedObject(ref rootNode, value);
			}

			public IManagedObjectConfiguration ManagedObjectConfiguration
			{
				get => managedObjectConfiguration;
				set => managedObjectConfiguration = value;
			}

			public IConsoleConfiguration ConsoleConfiguration
			{
				get => consoleConfiguration;
				set => consoleConfiguration = value;
			}

			public ManagedObject ManagedObject
			{
				get => managedObject;
				set => managedObject = value;
			}

			public Func<string> GetItemValueFunc
			{
				get => getItemValueFunc;
				set => getItemValueFunc = value;
			}

			public ILicenseManager LicenseManager
			{
				get => licenseManager;
				set => licenseManager = value;
			}

			public IManagedObjectNode ManagedObjectNode
			{
				get => managedObjectNode;
				set => UpdateReferencedObject(ref managedObjectNode, value);
			}

			public IEventLogWriter EventLog
			{
				get => eventLog;
				set => UpdateReferencedObject(ref eventLog, value);
			}

			public EventLogAdapter EventLogAdapter
			{
				get => eventLogAdapter;
				set => UpdateReferencedObject(ref eventLogAdapter, value);
			}

			public IHealthDataProvider HealthProvider
			{
				get => healthProvider;
				set => UpdateReferencedObject(ref healthProvider, value);
			}

			public IFileDataSetWriter<Event> AuditEventWriter
			{
				get => auditEventWriter;
				set => UpdateReferencedObject(ref auditEventWriter, value);
			}

			public IFileDataSetWriter<SecurityEvent> SecurityEventWriter
			{
				get => securityEventWriter;
				set => UpdateReferencedObject(ref securityEventWriter, value);
			}

			public IFileDataSetWriter<ViewEvent> ViewEventWriter
			{
				get => viewEventWriter;
				set => UpdateReferencedObject(ref viewEventWriter, value);
			}

			public AuditArchiveDataFactory AuditArchiveDataFactory
			{
				get => auditArchiveDataFactory;
				set => auditArchiveDataFactory = value;
			}

			public CacheDataManager CacheDataManager
			{
				get => cacheDataManager;
				set => UpdateReferencedObject(ref cacheDataManager, value);
			}

			public IBackgroundTaskManager BackgroundTaskManager
			{
				get => backgroundTaskManager;
				set => UpdateReferencedObject(ref backgroundTaskManager, value);
			}

			public HostItemKey ItemKey
			{
				get => itemKey;
				set => itemKey = value;
			}

			public HostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager
			{
				get => hostConfigurationManager;
				set => hostConfigurationManager = value;
			}

			public ICollectStatus SatusStorage
			{
				get => satusStorage;
				set => satusStorage = value;
			}

			public IHolder<TimeSpan> StatusLivePeriodHolder
			{
				get => statusLivePeriodHolder;
				set => statusLivePeriodHolder = value;
			}

			public IProvider<LogEventLevel> StatusLevelProvider
			{
				get => statusLevelProvider;
				set => statusLevelProvider = value;
			}

			#endregion

			#region IDisposable Members

			/// <summary>
			/// Clears the disposing slots, starting with the background task manager, then the
			/// cache, writers, health provider, event log objects, and the nodes last. Plain slots
			/// are only set to null. ServiceName, GetItemValueFunc and the status objects are left
			/// as they are.
			/// </summary>
			public void Dispose()
			{
				UpdateReferencedObject<IBackgroundTaskManager>(ref backgroundTaskManager, null);
				UpdateReferencedObject<CacheDataManager>(ref cacheDataManager, null);
				UpdateReferencedObject<IFileDataSetWriter<SecurityEvent>>(ref securityEventWriter, null);
				UpdateReferencedObject<IFileDataSetWriter<Event>>(ref auditEventWriter, null);
				UpdateReferencedObject<IFileDataSetWriter<ViewEvent>>(ref viewEventWriter, null);
				AuditArchiveDataFactory = null;
				UpdateReferencedObject<IHealthDataProvider>(ref healthProvider, null);
				UpdateReferencedObject<EventLogAdapter>(ref eventLogAdapter, null);
				UpdateReferencedObject<IEventLogWriter>(ref eventLog, null);
				ConsoleConfiguration = null;
				ManagedObjectConfiguration = null;
				ManagedObject = null;
				LicenseManager = null;
				UpdateReferencedObject<IManagedObjectNode>(ref managedObjectNode, null);
				UpdateReferencedObject<IRootNode>(ref rootNode, null);
				ItemKey = null;
				HostConfigurationManager = null;
			}

			/// <summary>
			/// Disposes whatever the slot held, which does nothing when it is null, and then stores
			/// the new value. Dispose passes null here to empty a slot.
			/// </summary>
			private static void UpdateReferencedObject<T>(ref T referencedObject, T value) where T : class, IDisposable
			{
				Dispose(referencedObject);

				referencedObject = value;
			}

			/// <summary>
			/// The cast through IDisposable makes the call null-safe: a null object is skipped.
			/// </summary>
			private static void Dispose<T>(T obj) where T : class, IDisposable
			{
				var disposable = obj as IDisposable;
				disposable?.Dispose();
			}

			#endregion
		}

		#endregion
	}
}
