/*
 * Builds, starts, stops and tears down the background service for one instance, named by
 * instanceName. The constructor checks its dependencies and creates two empty holders,
 * HostServices and InitializationData. Open logs product info, then InitializeOnce builds the
 * event writers, a ConfigurationSyncHost and a BackgroundTaskManagerProxy, wraps both in a
 * BackgroundServiceHost, and Open opens it. The two task managers receive the rest of their
 * dependencies lazily, through callbacks: InitializeHostSetupDataIfRequired fills the HostServices
 * slots, and GetInitializationData fills InitializationData, partly from GetHostSetupData. Each
 * lazy path uses double-checked locking on a volatile flag, and Dispose releases the inner host
 * first and then everything HostServices owns.
 */
using System;
using System.IO;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.App.Configurations;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.License;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.O365.Spa.DataClassification;
using Ellavan.O365.Spa.Sit.Config.External;
using Ellavan.O365.Spa.Sit.Container;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextFactory;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.HostHealth;
using Ellavan.Spa.Common.Core.ItemHealth;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.StorageAccessors;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Config.External;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.UserAgent.Cache;
using Ellavan.Spa.Common.UserAgent.Handler;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using Ellavan.Spa.Common.UserAgent.Parser;
using Ellavan.Spa.Core.Logging;
using Ellavan.Common.DataPathResolver;
using IManagedObjectNode = Ellavan.O365.Spa.Core.Configurations.Nodes.IManagedObjectNode;

internal sealed partial class ServiceHost : IServiceHost, IDisposable
{
	/// <summary>
	/// Holds the shared host objects that ConfigurationSyncHost reads through IApplicationServices.
	/// It is filled partly by CreateHostService and partly by InitializeHostSetupData or
	/// CreateHostSetupData. Slots set through SetHostResource are owned here and disposed on
	/// replacement or in Dispose. The other slots are only overwritten.
	/// </summary>
	private sealed class HostServices : IDisposable, IApplicationServices
	{
		/// <summary>
		/// Returned both as the host lock policy and through IApplicationServices.GetLockPolicy. It
		/// is also the lock handed to the configuration nodes holder.
		/// </summary>
		private ILockPolicy updateConfigurationNodesLockPolicy;

		private ICreationPolicy<IConfigurationRootNode> configurationRootNodeDefaultFactory;

		private ICreationPolicy<IAuditArchiveRootNode> auditArchiveRootNodeDefaultFactory;

		private ManagedObject managedObject;

		private ILicenseManager licenseManager;

		/// <summary>
		/// Filled with an AicLicenseManager and read back through GetBackupLicenseManager.
		/// </summary>
		private ILicenseManager aicLicenseManager;

		private Func<IConfigServer> configServerProvider;

		private Func<IConfigSubscriptionsMgr> configSubscriptionsMgrFactory;

		private IDataPathResolver dataPathResolver;

		private IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> managedObjectConfigurationCreationPolicy;

		private IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager;

		private IStatusProvider statusProvider;

		private IUserAgentProcessor<string> userAgentProcessor;

		private DcReceiverManager dcReceiverManager;

		/// <summary>
		/// Read back through GetSecondaryLockPolicy. It is the configuration cache lock that the
		/// managed-object configuration policy captures, and InitializationData reuses it as
		/// ManagedObjectConfigurationLockPolicy.
		/// </summary>
		private ILockPolicy configNodeHolderLock;

		private IRootNode rootNode;

		private IManagedObjectNode managedObjectNode;

		private IEventLogWriter eventLogWriter;

		private EventWriterHostDecorator eventLogWritersDecorator;

		private IHealthDataProvider healthDataProvider;

		private IDisposableContextFactory<IHealthDataProvider, HostItemKey> healthDataContextFactory;

		/// <summary>
		/// Nothing in this class ever sets this field; Dispose only releases it through
		/// SetHostResource, and that does nothing while it is null.
		/// </summary>
		private IFileDataSetWriter<AuditRecord> spoAuditCache;

		private IBackgroundTaskManager<RunRecord, LogLevelFilterResult> collectorTaskManager;

		private IContainerBackgroundTaskManager pullMessageTaskManager;

		private IConfigurationNodesHolder configHolder;

		public ILockPolicy GetHostLockPolicy()
		{
			return updateConfigurationNodesLockPolicy;
		}

		public void SetHostLockPolicy(ILockPolicy value)
		{
			updateConfigurationNodesLockPolicy = value;
		}

		public ICreationPolicy<IConfigurationRootNode> GetConfigurationRootPolicy()
		{
			return configurationRootNodeDefaultFactory;
		}

		public void SetRootNodeFactory(ICreationPolicy<IConfigurationRootNode> value)
		{
			configurationRootNodeDefaultFactory = value;
		}

		public ICreationPolicy<IAuditArchiveRootNode> GetAuditArchivePolicy()
		{
			return auditArchiveRootNodeDefaultFactory;
		}

		public void SetArchiveRootNodeFactory(ICreationPolicy<IAuditArchiveRootNode> value)
		{
			auditArchiveRootNodeDefaultFactory = value;
		}

		public IRootNode GetRootNode2()
		{
			return rootNode;
		}

		/// <summary>
		/// SetHostResource disposes the previous root node before storing the new one.
		/// InitializationData.RootNode may point at the same instance, so it becomes disposed as
		/// well.
		/// </summary>
		public void SetRootNode(IRootNode value)
		{
			SetHostResource(ref rootNode, value);
		}

		public ManagedObject GetManagedObject()
		{
			return managedObject;
		}

		public void SetManagedObject(ManagedObject value)
		{
			managedObject = value;
		}

		public ILicenseManager GetLicenseManager()
		{
			return licenseManager;
		}

		public void SetLicenseManager(ILicenseManager value)
		{
			licenseManager = value;
		}

		public ILicenseManager GetBackupLicenseManager()
		{
			return aicLicenseManager;
		}

		public void SetAicLicenseManager(ILicenseManager value)
		{
			aicLicenseManager = value;
		}

		public IManagedObjectNode ManagedObjectNode()
		{
			return managedObjectNode;
		}

		public void SetManagedObjectNode(IManagedObjectNode value)
		{
			SetHostResource(ref managedObjectNode, value);
		}

		public IEventLogWriter EventLogWriter()
		{
			return eventLogWriter;
		}

		public void SetEventLogWriter(IEventLogWriter value)
		{
			SetHostResource(ref eventLogWriter, value);
		}

		public EventWriterHostDecorator HostEventWriter()
		{
			return eventLogWritersDecorator;
		}

		public void SetHostEventWriter(EventWriterHostDecorator value)
		{
			SetHostResource(ref eventLogWritersDecorator, value);
		}

		public IHealthDataProvider GetHealthDataProvider()
		{
			return healthDataProvider;
		}

		public void SetHealthDataProvider(IHealthDataProvider value)
		{
			SetHostResource(ref healthDataProvider, value);
		}

		public IDisposableContextFactory<IHealthDataProvider, HostItemKey> GetHealthContextFactory()
		{
			return healthDataContextFactory;
		}

		public void SetHealthContextFactory(IDisposableContextFactory<IHealthDataProvider, HostItemKey> value)
		{
			SetHostResource(ref healthDataContextFactory, value);
		}

		public IBackgroundTaskManager<RunRecord, LogLevelFilterResult> BackgroundTaskManager()
		{
			return collectorTaskManager;
		}

		public void SetBackgroundTaskManager(IBackgroundTaskManager<RunRecord, LogLevelFilterResult> value)
		{
			SetHostResource(ref collectorTaskManager, value);
		}

		public IContainerBackgroundTaskManager ContainerTaskManager()
		{
			return pullMessageTaskManager;
		}

		public void SetContainerTaskManager(IContainerBackgroundTaskManager value)
		{
			SetHostResource(ref pullMessageTaskManager, value);
		}

		public Func<IConfigServer> GetConfigServerFactory()
		{
			return configServerProvider;
		}

		public void SetConfigServerProvider(Func<IConfigServer> value)
		{
			configServerProvider = value;
		}

		public Func<IConfigSubscriptionsMgr> GetSubscriptionsManagerFactory()
		{
			return configSubscriptionsMgrFactory;
		}

		public void SetSubscriptionsManagerProvider(Func<IConfigSubscriptionsMgr> value)
		{
			configSubscriptionsMgrFactory = value;
		}

		public IDataPathResolver GetDataPathResolver()
		{
			return dataPathResolver;
		}

		public void SetDataPathResolver(IDataPathResolver value)
		{
			dataPathResolver = value;
		}

		public IConfigurationNodesHolder GetNodesHolder()
		{
			return configHolder;
		}

		public void SetNodesHolder(IConfigurationNodesHolder value)
		{
			SetHostResource(ref configHolder, value);
		}

		public IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> GetContextCreationPolicy()
		{
			return managedObjectConfigurationCreationPolicy;
		}

		public void SetManagedObjectConfigPolicy(IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> value)
		{
			managedObjectConfigurationCreationPolicy = value;
		}

		public IHostConfigurationManager<HostItemKey, InstanceConfiguration> GetHostConfigurationManager()
		{
			return hostConfigurationManager;
		}

		public void SetHostConfigurationManager(IHostConfigurationManager<HostItemKey, InstanceConfiguration> value)
		{
			hostConfigurationManager = value;
		}

		public IStatusProvider GetStatusProvider()
		{
			return statusProvider;
		}

		public void SetStatusProvider(IStatusProvider value)
		{
			statusProvider = value;
		}

		public IUserAgentProcessor<string> GetUserAgentProcessor()
		{
			return userAgentProcessor;
		}

		public void SetUserAgentProcessor(IUserAgentProcessor<string> value)
		{
			userAgentProcessor = value;
		}

		public DcReceiverManager GetDcReceiverManager()
		{
			return dcReceiverManager;
		}

		public void SetDcReceiverManager(DcReceiverManager value)
		{
			dcReceiverManager = value;
		}

		public ILockPolicy GetSecondaryLockPolicy()
		{
			return configNodeHolderLock;
		}

		public void SetNodesLockPolicy(ILockPolicy value)
		{
			configNodeHolderLock = value;
		}

		// IApplicationServices names the host lock policy and the nodes holder so.
		ILockPolicy IApplicationServices.GetLockPolicy() => GetHostLockPolicy();

		IConfigurationNodesHolder IApplicationServices.GetConfigurationNodesHolder() => GetNodesHolder();

		/// <summary>
		/// Releases the task managers first and the node holder last. Owned slots are disposed;
		/// plain slots such as the license managers and providers are only set to null. The dispose
		/// order follows the order of these calls.
		/// </summary>
		public void Dispose()
		{
			SetHostResource(ref collectorTaskManager, null);
			SetHostResource(ref pullMessageTaskManager, null);
			SetHostResource(ref spoAuditCache, null);
			SetHostResource(ref healthDataProvider, null);
			SetHostResource(ref healthDataContextFactory, null);
			SetHostResource(ref eventLogWritersDecorator, null);
			SetHostResource(ref eventLogWriter, null);
			SetManagedObject(null);
			SetLicenseManager(null);
			SetAicLicenseManager(null);
			SetHostResource(ref managedObjectNode, null);
			SetHostResource(ref rootNode, null);
			SetSubscriptionsManagerProvider(null);
			SetConfigServerProvider(null);
			SetHostConfigurationManager(null);
			SetDataPathResolver(null);
			SetHostResource(ref configHolder, null);
		}

		/// <summary>
		/// Disposes whatever the slot held before storing value. Passing the instance the slot
		/// already holds therefore disposes that instance and then stores it again. Passing null
		/// just releases the slot.
		/// </summary>
		private static void SetHostResource<T>(ref T field, T value) where T : class, IDisposable
		{
			Delete(field);
			field = value;
		}

		/// <summary>
		/// The null-conditional call makes a null slot a no-op, so Dispose can run on slots that
		/// were never filled.
		/// </summary>
		private static void Delete<T>(T disposablePropertyValue) where T : class, IDisposable
		{
			IDisposable disposable = disposablePropertyValue;
			disposable?.Dispose();
		}
	}

	/// <summary>
	/// A plain value bag that BackgroundTaskManagerProxy gets through its creation callback. It is
	/// filled once by InitializeInitializationData, and every member starts as null or zero until
	/// then. It owns nothing and is never disposed here.
	/// </summary>
	private sealed class InitializationData : IInitializationData
	{
		private IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager;

		public IHostConfigurationManager<HostItemKey, InstanceConfiguration> HostConfigurationManager => hostConfigurationManager;

		public void SetHostConfigurationManager(IHostConfigurationManager<HostItemKey, InstanceConfiguration> value)
		{
			hostConfigurationManager = value;
		}

		/// <summary>
		/// Set from configuration on every InitializeInitializationData run. It is not guarded by a
		/// null check like the other members.
		/// </summary>
		private TimeSpan throttlingPeriod;

		public TimeSpan ThrottlingPeriod => throttlingPeriod;

		public void SetThrottlingPeriod(TimeSpan value)
		{
			throttlingPeriod = value;
		}

		private ILicenseManager licenseManager;

		public ILicenseManager LicenseManager => licenseManager;

		public void SetLicenseManager(ILicenseManager value)
		{
			licenseManager = value;
		}

		private ILicenseManager aicLicenseManager;

		public ILicenseManager AicLicenseManager => aicLicenseManager;

		public void SetAicLicenseManager(ILicenseManager value)
		{
			aicLicenseManager = value;
		}

		private IStatusProvider statusProvider;

		public IStatusProvider StatusProvider => statusProvider;

		public void SetStatusProvider(IStatusProvider value)
		{
			statusProvider = value;
		}

		private IConfigurationNodesHolder configHolder;

		public IConfigurationNodesHolder ConfigurationNodesHolder => configHolder;

		public void SetConfigurationNodesHolder(IConfigurationNodesHolder value)
		{
			configHolder = value;
		}

		private IDataSetWriter<LogEventInfo> logWriter;

		public IDataSetWriter<LogEventInfo> LogWriter => logWriter;

		public void SetLogWriter(IDataSetWriter<LogEventInfo> value)
		{
			logWriter = value;
		}

		private ISpoStateInTimeLogEventFactory stateInTimeLogEventFactory;

		public ISpoStateInTimeLogEventFactory StateInTimeLogEventFactory => stateInTimeLogEventFactory;

		public void SetStateInTimeLogEventFactory(ISpoStateInTimeLogEventFactory value)
		{
			stateInTimeLogEventFactory = value;
		}

		private IStateInTimeLogEventFactory aicLogEventFactory;

		public IStateInTimeLogEventFactory AicLogEventFactory => aicLogEventFactory;

		public void SetAicLogEventFactory(IStateInTimeLogEventFactory value)
		{
			aicLogEventFactory = value;
		}

		private ILockPolicy managedObjectConfigurationLockPolicy;

		public ILockPolicy ManagedObjectConfigurationLockPolicy => managedObjectConfigurationLockPolicy;

		public void SetManagedObjectConfigurationLockPolicy(ILockPolicy value)
		{
			managedObjectConfigurationLockPolicy = value;
		}

		private IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> managedObjectConfigurationCreationPolicy;

		public IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> ManagedObjectConfigurationCreationPolicy => managedObjectConfigurationCreationPolicy;

		public void SetManagedObjectConfigurationCreationPolicy(IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> value)
		{
			managedObjectConfigurationCreationPolicy = value;
		}

		private SitDcReceiverManager dcReceiverManager;

		/// <summary>
		/// This is the SIT receiver manager type, separate from the DcReceiverManager that
		/// HostServices holds.
		/// </summary>
		public SitDcReceiverManager DcReceiverManager
		{
			get
			{
				return dcReceiverManager;
			}
			set
			{
				dcReceiverManager = value;
			}
		}

		private ILockPolicy updateConfigurationNodesLockPolicy;

		public ILockPolicy UpdateConfigurationNodesLockPolicy
		{
			get
			{
				return updateConfigurationNodesLockPolicy;
			}
			set
			{
				updateConfigurationNodesLockPolicy = value;
			}
		}

		private ICreationPolicy<IConfigurationRootNode> configurationRootNodeFactory;

		public ICreationPolicy<IConfigurationRootNode> ConfigurationRootNodeFactory
		{
			get
			{
				return configurationRootNodeFactory;
			}
			set
			{
				configurationRootNodeFactory = value;
			}
		}

		private ManagedObject managedObject;

		public ManagedObject ManagedObject
		{
			get
			{
				return managedObject;
			}
			set
			{
				managedObject = value;
			}
		}

		private IRootNode rootNode;

		public IRootNode RootNode
		{
			get
			{
				return rootNode;
			}
			set
			{
				rootNode = value;
			}
		}
	}

	/// <summary>
	/// Given to configuration loading when no managed-object node exists. It implements both node
	/// interfaces. Only ManagedObjectName, which is empty, and the no-op Dispose work; every node
	/// getter throws NotSupportedException.
	/// </summary>
	private sealed class NullManagedObjectNode : IManagedObjectNode, Ellavan.Spa.Common.Core.Configurations.Nodes.IManagedObjectNode, IDisposable
	{
		public string ManagedObjectName => "";

		/// <summary>
		/// Empty so that the using block in GetManagedObjectConfiguration can dispose this object
		/// like a real node.
		/// </summary>
		public void Dispose()
		{
		}

		public CredentialsType GetCredentialsType()
		{
			throw new NotSupportedException();
		}

		public IACNode GetAccountInfoNode()
		{
			throw new NotSupportedException();
		}

		public IACNode GetAppAccountInfoNode()
		{
			throw new NotSupportedException();
		}

		public IACNode GetEmailsNode()
		{
			throw new NotSupportedException();
		}

		public IACNode GetNode()
		{
			throw new NotSupportedException();
		}

		public IACNode GetReportingSettingsNode()
		{
			throw new NotSupportedException();
		}

		public IACNode GetRootNode()
		{
			throw new NotSupportedException();
		}

		public IACNode GetSpaOnlineCollectorNode(bool throwExceptionIfSubNodeNotExists)
		{
			throw new NotSupportedException();
		}

		public IACNode GetSummaryNotificationNode()
		{
			throw new NotSupportedException();
		}
	}

	private static readonly ILog log = LogManager.GetCurrentClassLogger();

	private readonly string instanceName;

	private readonly IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager;

	private readonly ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy;

	private readonly ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicyForItemLevelEvents;

	private readonly IHostLogEventFactory logEventFactory;

	private readonly ConfigSectionHandler configurationParameters;

	private readonly CancellationToken cancellationToken;

	/// <summary>
	/// Stays null until CreateHostService runs, which is why Close and Dispose use the
	/// null-conditional call.
	/// </summary>
	private IServiceHost hostService;

	/// <summary>
	/// The volatile fields are read outside the locks by the double-checked paths below. A flag is
	/// written only after its fill method returns, so other threads never see it set before the
	/// data is filled.
	/// </summary>
	private volatile HostServices hostSetupData;

	private volatile InitializationData initializationData;

	private volatile bool isInitialized;

	private volatile bool isHostSetupDataInitialized;

	/// <summary>
	/// Separate from isHostSetupDataInitialized. CreateHostSetupData fills only the subset that
	/// InitializationData needs, so the full fill can still run later.
	/// </summary>
	private volatile bool isHostSetupDataCreated;

	private volatile bool isInitializationDataCreated;

	/// <summary>
	/// Shared by InitializeHostSetupDataIfRequired and GetHostSetupData, so the full fill and the
	/// subset fill never run at the same time on hostSetupData.
	/// </summary>
	private readonly ILockPolicy lockHostSetupData;

	private readonly ILockPolicy lockInitData;

	/// <summary>
	/// instanceName is not checked here, but CreateHostService and the setup paths pass it to new
	/// Guid, so it must be a GUID string or a FormatException follows.
	/// eventLogWriterCreationPolicyForItemLevelEvents is not checked either; it is first used when
	/// GetDebugLogWriter calls Create on it.
	/// </summary>
	public ServiceHost(string instanceName, IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager, ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy, ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicyForItemLevelEvents, IHostLogEventFactory logEventFactory, ConfigSectionHandler configurationParameters, CancellationToken cancellationToken)
	{
		if (hostConfigurationManager == null)
		{
			throw new ArgumentNullException("hostConfigurationManager");
		}
		if (logEventFactory == null)
		{
			throw new ArgumentNullException("logEventFactory");
		}
		if (eventLogWriterCreationPolicy == null)
		{
			throw new ArgumentNullException("eventLogWriterCreationPolicy");
		}
		if (configurationParameters == null)
		{
			throw new ArgumentNullException("configurationParameters");
		}
		this.instanceName = instanceName;
		this.hostConfigurationManager = hostConfigurationManager;
		this.eventLogWriterCreationPolicy = eventLogWriterCreationPolicy;
		this.eventLogWriterCreationPolicyForItemLevelEvents = eventLogWriterCreationPolicyForItemLevelEvents;
		this.logEventFactory = logEventFactory;
		this.configurationParameters = configurationParameters;
		this.cancellationToken = cancellationToken;
		// Both holders exist from construction, so Dispose, Close and LogUnexpectedError can use
		// hostSetupData without a null check even if Open never ran.
		hostSetupData = new HostServices();
		initializationData = new InitializationData();
		isInitialized = false;
		isHostSetupDataInitialized = false;
		isInitializationDataCreated = false;
		lockHostSetupData = new MonitorResourceLock();
		lockInitData = new MonitorResourceLock();
	}

	/// <summary>
	/// The flag is set only after CreateHostService returns, so if it throws, the next call runs it
	/// again. Slots replaced through SetHostResource then dispose the objects from the failed
	/// attempt.
	/// </summary>
	public void InitializeOnce()
	{
		if (!isInitialized)
		{
			CreateHostService();
			isInitialized = true;
		}
	}

	public void Open()
	{
		try
		{
			// Product info is logged before any host object is built, so it appears even when
			// initialization fails.
			ProductInfo productInfo = ProductInfo.Get();
			SystemInfoLogger.LogCommonInfo(productInfo);
			InitializeOnce();
			hostService.Open();
		}
		catch (Exception exception)
		{
			// Every failure is logged as a service event and then rethrown unchanged to the
			// caller.
			LogUnexpectedError(exception);
			throw;
		}
	}

	/// <summary>
	/// A TimeoutException from the inner host is logged as a warning and an event and then
	/// swallowed, so Close returns normally. Any other exception is logged and rethrown. Before
	/// Open, hostService is null and Close does nothing.
	/// </summary>
	public void Close(TimeSpan timeout)
	{
		try
		{
			hostService?.Close(timeout);
		}
		catch (TimeoutException value)
		{
			log.Warn($"OnlineHost.Close failed with {value}");
			EventWriterHostDecorator eventLogWritersDecorator = hostSetupData.HostEventWriter();
			if (eventLogWritersDecorator != null)
			{
				LogEventInfo serviceUnexpectedError = logEventFactory.GetServiceUnexpectedError(value.Message);
				LogUtils.LogEvent(eventLogWritersDecorator, serviceUnexpectedError);
			}
		}
		catch (Exception exception)
		{
			LogUnexpectedError(exception);
			throw;
		}
	}

	/// <summary>
	/// The inner host is disposed before HostServices, which then disposes the task managers and
	/// writers the inner host was built on.
	/// </summary>
	public void Dispose()
	{
		hostService?.Dispose();
		hostSetupData.Dispose();
	}

	/// <summary>
	/// Runs only through InitializeOnce. The writer's container name starts as instanceName, and
	/// the refresh callback later replaces it with the configured display name. InitializationData
	/// gets this host decorator as its log writer, so InitializeInitializationData keeps it instead
	/// of building a debug writer.
	/// </summary>
	private void CreateHostService()
	{
		hostSetupData.SetManagedObjectNode(new ManagedObjectNode(GetConfigServer, instanceName, new MonitorResourceLock()));
		hostSetupData.SetEventLogWriter(CreateEventLogWriter());
		hostSetupData.SetHostEventWriter(GetEventLogWritersDecorator(hostSetupData.EventLogWriter(), instanceName));
		hostSetupData.HostEventWriter().ContainerName = instanceName;
		hostSetupData.SetConfigServerProvider(GetConfigServer);
		initializationData.SetLogWriter(hostSetupData.HostEventWriter());
		// The first argument lets ConfigurationSyncHost trigger the full HostServices fill on
		// demand. The delegate re-reads the managed-object name from configuration and copies it
		// onto the stored ManagedObject and the writer. It expects GetManagedObject to be set
		// already, which InitializeHostSetupData does.
		ConfigurationSyncHost configurationSyncHost = new ConfigurationSyncHost(new CreationPolicyAdapter<IApplicationServices>(InitializeHostSetupDataIfRequired), delegate
		{
			ManagedObject managedObject = GetManagedObjectData(hostSetupData.ManagedObjectNode(), instanceName);
			hostSetupData.GetManagedObject().Name = managedObject.Name;
			hostSetupData.GetManagedObject().DisplayName = managedObject.DisplayName;
			hostSetupData.HostEventWriter().ContainerName = managedObject.DisplayName;
		}, (IDataSetWriter<LogEventInfo>)hostSetupData.HostEventWriter(), logEventFactory, eventLogWriterCreationPolicy, cancellationToken);
		// new Guid(instanceName) throws FormatException unless instanceName is a GUID string. The
		// proxy receives InitializationData only through the lazy GetInitializationData callback.
		BackgroundTaskManagerProxy pullMessageTaskCreationPolicy = new BackgroundTaskManagerProxy(new Guid(instanceName), new CreationPolicyAdapter<InitializationData>(GetInitializationData), cancellationToken);
		// Each time the sync host reports a new background task whose context is enabled, the
		// proxy is asked to collect failed items. Disabled tasks cause no collection.
		configurationSyncHost.BackgroundTaskCreated += delegate(object sender, HostContextEventArgs args)
		{
			if (args.GetContext().GetEnabled())
			{
				pullMessageTaskCreationPolicy.CollectFailedItems();
			}
		};
		// From here HostServices owns both managers and disposes them in its Dispose. The same
		// instances are then handed to BackgroundServiceHost.
		hostSetupData.SetBackgroundTaskManager(configurationSyncHost);
		hostSetupData.SetContainerTaskManager(pullMessageTaskCreationPolicy);
		hostService = new BackgroundServiceHost(hostSetupData.BackgroundTaskManager(), hostSetupData.ContainerTaskManager(), hostSetupData.HostEventWriter(), logEventFactory);
	}

	/// <summary>
	/// Each call asks the policy for a new writer, so callers own what they receive.
	/// </summary>
	public IEventLogWriter CreateEventLogWriter()
	{
		IEventLogWriter eventLogWriter = eventLogWriterCreationPolicy.Create();
		return eventLogWriter;
	}

	/// <summary>
	/// Fills each HostServices slot that is still null and keeps any slot already set, so it is
	/// safe after CreateHostService or CreateHostSetupData. Order matters: the root node must exist
	/// before both license managers, the node before the managed object, the managed object before
	/// the writer's display name, the writer before the health providers, the secondary lock before
	/// the configuration policy, and that policy plus the host lock before the nodes holder.
	/// </summary>
	private void InitializeHostSetupData()
	{
		if (hostSetupData.GetHostLockPolicy() == null)
		{
			hostSetupData.SetHostLockPolicy(GetDummyLockPolicy());
		}
		if (hostSetupData.GetConfigurationRootPolicy() == null)
		{
			hostSetupData.SetRootNodeFactory(GetConfigurationRootNodeDefaultFactory(GetConfigServer));
		}
		if (hostSetupData.GetAuditArchivePolicy() == null)
		{
			hostSetupData.SetArchiveRootNodeFactory(GetAuditArchiveRootNodeDefaultFactory(GetConfigServer));
		}
		if (hostSetupData.GetRootNode2() == null)
		{
			hostSetupData.SetRootNode(new RootNode(GetConfigServer()));
		}
		if (hostSetupData.GetConfigServerFactory() == null)
		{
			hostSetupData.SetConfigServerProvider(GetConfigServer);
		}
		if (hostSetupData.GetSubscriptionsManagerFactory() == null)
		{
			hostSetupData.SetSubscriptionsManagerProvider(ConfigSubscriptionsMgrFactory.GetInstance);
		}
		if (hostSetupData.GetHostConfigurationManager() == null)
		{
			hostSetupData.SetHostConfigurationManager(hostConfigurationManager);
		}
		if (hostSetupData.GetLicenseManager() == null)
		{
			hostSetupData.SetLicenseManager(new LicenseManager(hostSetupData.GetRootNode2()));
		}
		if (hostSetupData.GetBackupLicenseManager() == null)
		{
			hostSetupData.SetAicLicenseManager(new AicLicenseManager(hostSetupData.GetRootNode2()));
		}
		if (hostSetupData.ManagedObjectNode() == null)
		{
			hostSetupData.SetManagedObjectNode(new ManagedObjectNode(GetConfigServer, instanceName, new MonitorResourceLock()));
		}
		if (hostSetupData.GetManagedObject() == null)
		{
			hostSetupData.SetManagedObject(GetManagedObjectData(hostSetupData.ManagedObjectNode(), instanceName));
		}
		if (hostSetupData.EventLogWriter() == null)
		{
			hostSetupData.SetEventLogWriter(CreateEventLogWriter());
		}
		if (hostSetupData.HostEventWriter() == null)
		{
			hostSetupData.SetHostEventWriter(GetEventLogWritersDecorator(hostSetupData.EventLogWriter(), hostSetupData.GetManagedObject().DisplayName));
		}
		else
		{
			hostSetupData.HostEventWriter().ContainerName = hostSetupData.GetManagedObject().DisplayName;
		}
		if (hostSetupData.GetHealthDataProvider() == null)
		{
			hostSetupData.SetHealthDataProvider(CreateHostHealthDataProviderForService(hostSetupData.HostEventWriter(), instanceName));
		}
		// Assigned without a null check, so the filter is replaced each time this method runs.
		// With the flag guard, that is once per successful fill.
		hostSetupData.GetHealthDataProvider().ExcludeFilter = CreateExcludeEventsFilter();
		if (hostSetupData.GetHealthContextFactory() == null)
		{
			// This one-argument overload returns a per-item context factory, while the earlier
			// two-argument call returns the container-level provider. Each builds its own factory
			// and storage.
			hostSetupData.SetHealthContextFactory(CreateHostHealthDataProviderForService((IDataSetWriter<LogEventInfo>)hostSetupData.HostEventWriter()));
		}
		if (hostSetupData.GetDataPathResolver() == null)
		{
			hostSetupData.SetDataPathResolver(GetDataPathResolver());
		}
		if (hostSetupData.GetSecondaryLockPolicy() == null)
		{
			hostSetupData.SetNodesLockPolicy(GetConfigurationCacheLockPolicy());
		}
		if (hostSetupData.GetContextCreationPolicy() == null)
		{
			hostSetupData.SetManagedObjectConfigPolicy(GetManagedObjectConfigurationCreationPolicy(ProductInfo.Get(), hostSetupData.GetSecondaryLockPolicy(), GetHostItemConfigurationProvider(hostConfigurationManager)));
		}
		if (hostSetupData.GetNodesHolder() == null)
		{
			// new Guid(instanceName) requires a GUID string. The holder is given the host lock,
			// not the secondary lock.
			hostSetupData.SetNodesHolder(GetConfigurationNodesHolder(hostSetupData.GetContextCreationPolicy(), new Guid(instanceName), LogManager.GetLogger<BackgroundTaskManagerProxy>(), hostSetupData.GetHostLockPolicy()));
		}
		if (hostSetupData.GetStatusProvider() == null)
		{
			hostSetupData.SetStatusProvider(GetStatusProvider());
		}
		if (hostSetupData.GetUserAgentProcessor() == null)
		{
			hostSetupData.SetUserAgentProcessor(GetUserAgentProcessor());
		}
		if (hostSetupData.GetDcReceiverManager() == null)
		{
			hostSetupData.SetDcReceiverManager(new DcReceiverManager(new DcReceiverFactory(instanceName), instanceName, ProductConfigurationHelper.GetIxdevoVersionsFilePath(ProductInfo.Get()), new MonitorResourceLock(), true));
		}
	}

	/// <summary>
	/// The subset that InitializeInitializationData reads from HostServices: the two locks, the
	/// configuration policy, the nodes holder, the status provider, the node and the root node.
	/// Like the full fill, it skips slots that are already set, so whichever path runs first
	/// creates these shared objects and the other reuses them.
	/// </summary>
	private void CreateHostSetupData()
	{
		if (hostSetupData.GetHostLockPolicy() == null)
		{
			hostSetupData.SetHostLockPolicy(GetDummyLockPolicy());
		}
		if (hostSetupData.GetSecondaryLockPolicy() == null)
		{
			hostSetupData.SetNodesLockPolicy(GetConfigurationCacheLockPolicy());
		}
		if (hostSetupData.GetContextCreationPolicy() == null)
		{
			hostSetupData.SetManagedObjectConfigPolicy(GetManagedObjectConfigurationCreationPolicy(ProductInfo.Get(), hostSetupData.GetSecondaryLockPolicy(), GetHostItemConfigurationProvider(hostConfigurationManager)));
		}
		if (hostSetupData.GetNodesHolder() == null)
		{
			hostSetupData.SetNodesHolder(GetConfigurationNodesHolder(hostSetupData.GetContextCreationPolicy(), new Guid(instanceName), LogManager.GetLogger<BackgroundTaskManagerProxy>(), hostSetupData.GetHostLockPolicy()));
		}
		if (hostSetupData.GetStatusProvider() == null)
		{
			hostSetupData.SetStatusProvider(GetStatusProvider());
		}
		if (hostSetupData.ManagedObjectNode() == null)
		{
			hostSetupData.SetManagedObjectNode(new ManagedObjectNode(GetConfigServer, instanceName, new MonitorResourceLock()));
		}
		if (hostSetupData.GetRootNode2() == null)
		{
			hostSetupData.SetRootNode(new RootNode(GetConfigServer()));
		}
	}

	/// <summary>
	/// Runs under lockInitData and calls GetHostSetupData, which takes lockHostSetupData, so the
	/// lock order here is init data before host data. Members already set are kept, except the
	/// throttling period, which is always re-read.
	/// </summary>
	private void InitializeInitializationData()
	{
		if (initializationData.HostConfigurationManager == null)
		{
			initializationData.SetHostConfigurationManager(hostConfigurationManager);
		}
		// The configured period is read as milliseconds. For example, a Period of 60000 yields one
		// minute.
		initializationData.SetThrottlingPeriod(TimeSpan.FromMilliseconds(configurationParameters.ErrorsThrottling.Period));
		if (initializationData.LicenseManager == null)
		{
			// This builds a new LicenseManager over a new RootNode, separate from the one
			// HostServices holds.
			initializationData.SetLicenseManager(GetLicenseManager());
		}
		if (initializationData.AicLicenseManager == null)
		{
			initializationData.SetAicLicenseManager(GetAicLicenseManager());
		}
		if (initializationData.StateInTimeLogEventFactory == null)
		{
			initializationData.SetStateInTimeLogEventFactory(GetStateInTimeLogFactory());
		}
		if (initializationData.AicLogEventFactory == null)
		{
			initializationData.SetAicLogEventFactory(GetAicLogFactory());
		}
		if (initializationData.LogWriter == null)
		{
			// Reached only when no log writer was set before. CreateHostService sets one, so this
			// debug writer is built only if the proxy requests InitializationData before
			// CreateHostService has run.
			initializationData.SetLogWriter(GetDebugLogWriter(eventLogWriterCreationPolicyForItemLevelEvents, initializationData.StateInTimeLogEventFactory));
		}
		if (initializationData.ManagedObjectConfigurationLockPolicy == null)
		{
			initializationData.SetManagedObjectConfigurationLockPolicy(GetHostSetupData().GetSecondaryLockPolicy());
		}
		if (initializationData.ManagedObjectConfigurationCreationPolicy == null)
		{
			initializationData.SetManagedObjectConfigurationCreationPolicy(GetHostSetupData().GetContextCreationPolicy());
		}
		if (initializationData.ConfigurationNodesHolder == null)
		{
			initializationData.SetConfigurationNodesHolder(GetHostSetupData().GetNodesHolder());
		}
		if (initializationData.StatusProvider == null)
		{
			initializationData.SetStatusProvider(GetHostSetupData().GetStatusProvider());
		}
		if (initializationData.DcReceiverManager == null)
		{
			initializationData.DcReceiverManager = new SitDcReceiverManager(new SitDcReceiverFactory(instanceName), instanceName, ProductConfigurationHelper.GetIxdevoVersionsFilePath(ProductInfo.Get()), new MonitorResourceLock(), true);
		}
		if (initializationData.UpdateConfigurationNodesLockPolicy == null)
		{
			initializationData.UpdateConfigurationNodesLockPolicy = GetDummyLockPolicy();
		}
		if (initializationData.ConfigurationRootNodeFactory == null)
		{
			initializationData.ConfigurationRootNodeFactory = GetConfigurationRootNodeDefaultFactory(GetConfigServer);
		}
		if (initializationData.ManagedObject == null)
		{
			// Builds a new ManagedObject, separate from the one in HostServices, so the name
			// refresh in CreateHostService does not reach it.
			initializationData.ManagedObject = GetManagedObjectData(GetHostSetupData().ManagedObjectNode(), instanceName);
		}
		if (initializationData.RootNode == null)
		{
			// Shares the root node instance that HostServices owns and disposes.
			initializationData.RootNode = GetHostSetupData().GetRootNode2();
		}
	}

	/// <summary>
	/// Each call creates a new RootNode on the factory's config server, not the root node held in
	/// HostServices.
	/// </summary>
	private ILicenseManager GetLicenseManager()
	{
		LicenseManager licenseManager = new LicenseManager(new RootNode(ConfigServerFactory.GetInstance()));
		return licenseManager;
	}

	private ILicenseManager GetAicLicenseManager()
	{
		AicLicenseManager aicLicenseManager = new AicLicenseManager(new RootNode(ConfigServerFactory.GetInstance()));
		return aicLicenseManager;
	}

	private static ISpoStateInTimeLogEventFactory GetStateInTimeLogFactory()
	{
		return new StateInTimeLogEventFactory();
	}

	private static IStateInTimeLogEventFactory GetAicLogFactory()
	{
		return new AicLogEventFactory();
	}

	/// <summary>
	/// The new writer gets its own adapter and MonitorResourceLock, and the decorator receives the
	/// insertion string IDs that the log event factory reports.
	/// </summary>
	private static IDataSetWriter<LogEventInfo> GetDebugLogWriter(ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy, IStateInTimeLogEventFactory logEventFactory)
	{
		return new EventWriterSpecialInsertionStringDecorator(new EventLogAdapter(eventLogWriterCreationPolicy.Create(), new MonitorResourceLock()), logEventFactory.GetSpecialInsertionStringIds());
	}

	/// <summary>
	/// Despite its name, this returns a real MonitorResourceLock. Each call returns a new one, so
	/// separate callers never share it.
	/// </summary>
	private static ILockPolicy GetDummyLockPolicy()
	{
		return new MonitorResourceLock();
	}

	/// <summary>
	/// Creation is deferred: each Create call asks the provider for a config server and wraps a new
	/// root node in the caching wrapper.
	/// </summary>
	private static ICreationPolicy<IConfigurationRootNode> GetConfigurationRootNodeDefaultFactory(Func<IConfigServer> configServerProvider)
	{
		CreationPolicyAdapter<IConfigurationRootNode> configurationRootNodeDefaultFactory = new CreationPolicyAdapter<IConfigurationRootNode>((Func<IConfigurationRootNode>)(() => CreateConfigurationRootNode(configServerProvider)));
		return configurationRootNodeDefaultFactory;
	}

	private static IConfigurationRootNode CreateConfigurationRootNode(Func<IConfigServer> configServerProvider)
	{
		return new ConfigurationRootNodeCachingWrapper(new ConfigurationRootNode(configServerProvider()), true);
	}

	private static ICreationPolicy<IAuditArchiveRootNode> GetAuditArchiveRootNodeDefaultFactory(Func<IConfigServer> configServerProvider)
	{
		CreationPolicyAdapter<IAuditArchiveRootNode> auditArchiveRootNodeDefaultFactory = new CreationPolicyAdapter<IAuditArchiveRootNode>((Func<IAuditArchiveRootNode>)(() => CreateAuditArchiveRootNode(configServerProvider)));
		return auditArchiveRootNodeDefaultFactory;
	}

	private static IAuditArchiveRootNode CreateAuditArchiveRootNode(Func<IConfigServer> configServerProvider)
	{
		return new AuditArchiveRootNode(configServerProvider());
	}

	/// <summary>
	/// Name is always instanceName; DisplayName is whatever ConfigurationHelper reads from the
	/// node.
	/// </summary>
	private static ManagedObject GetManagedObjectData(IManagedObjectNode managedObjectNode, string instanceName)
	{
		string managedObjectName = new ConfigurationHelper().GetManagedObjectName(managedObjectNode);
		return new ManagedObject
		{
			Name = instanceName,
			DisplayName = managedObjectName
		};
	}

	/// <summary>
	/// Used as a Func&lt;IConfigServer&gt; method group in several places. Each invocation asks
	/// ConfigServerFactory again.
	/// </summary>
	private static IConfigServer GetConfigServer()
	{
		return ConfigServerFactory.GetInstance();
	}

	/// <summary>
	/// Double-checked locking: the unlocked read skips the lock once the fill is done, and the
	/// second read stops a thread that waited on the lock from filling again. If the fill throws,
	/// the flag stays false and the next caller retries, keeping slots that were already filled.
	/// </summary>
	private HostServices InitializeHostSetupDataIfRequired()
	{
		if (!isHostSetupDataInitialized)
		{
			using (new AutoLock(lockHostSetupData))
			{
				if (!isHostSetupDataInitialized)
				{
					InitializeHostSetupData();
					isHostSetupDataInitialized = true;
				}
			}
		}
		return hostSetupData;
	}

	/// <summary>
	/// Same pattern as InitializeHostSetupDataIfRequired but with its own flag, so the subset fill
	/// can run even after the full fill, where it finds nothing left to create.
	/// </summary>
	private HostServices GetHostSetupData()
	{
		if (!isHostSetupDataCreated)
		{
			using (new AutoLock(lockHostSetupData))
			{
				if (!isHostSetupDataCreated)
				{
					CreateHostSetupData();
					isHostSetupDataCreated = true;
				}
			}
		}
		return hostSetupData;
	}

	private InitializationData GetInitializationData()
	{
		if (!isInitializationDataCreated)
		{
			using (new AutoLock(lockInitData))
			{
				if (!isInitializationDataCreated)
				{
					InitializeInitializationData();
					isInitializationDataCreated = true;
				}
			}
		}
		return initializationData;
	}

	/// <summary>
	/// Prefers the health data provider. If that is not set yet, for example before the full fill,
	/// it writes to the host writer instead. If neither exists, the event is dropped.
	/// </summary>
	private void LogUnexpectedError(Exception exception)
	{
		LogEventInfo serviceUnexpectedError = logEventFactory.GetServiceUnexpectedError(exception.Message);
		if (hostSetupData.GetHealthDataProvider() != null)
		{
			LogUtils.LogEvent(hostSetupData.GetHealthDataProvider(), serviceUnexpectedError);
			return;
		}
		EventWriterHostDecorator eventLogWritersDecorator = hostSetupData.HostEventWriter();
		if (eventLogWritersDecorator != null)
		{
			LogUtils.LogEvent(eventLogWritersDecorator, serviceUnexpectedError);
		}
	}

	/// <summary>
	/// The writer is wrapped in a ResourceWrapper before being passed on. A null writer throws
	/// ArgumentNullException before anything is built.
	/// </summary>
	private static IHealthDataProvider CreateHostHealthDataProviderForService(IDataSetWriter<LogEventInfo> eventLogger, string instanceName)
	{
		if (eventLogger == null)
		{
			throw new ArgumentNullException("eventLogger");
		}
		HostHealthDataProviderFactory healthDataProviderFactory = GetHostHealthDataProviderFactory();
		IStorageAccessor<HostHealthData> legacyHostHealthDataStorage = GetLegacyHostHealthDataProvider(healthDataProviderFactory);
		return healthDataProviderFactory.CreateContainer(legacyHostHealthDataStorage, new ResourceWrapper<IDataSetWriter<LogEventInfo>>(eventLogger, false), instanceName);
	}

	/// <summary>
	/// Unlike the two-argument overload, this does not check the writer for null.
	/// </summary>
	private static IDisposableContextFactory<IHealthDataProvider, HostItemKey> CreateHostHealthDataProviderForService(IDataSetWriter<LogEventInfo> eventLogger)
	{
		HostHealthDataProviderFactory healthDataProviderFactory = GetHostHealthDataProviderFactory();
		IStorageAccessor<HostHealthData> legacyHostHealthDataStorage = GetLegacyHostHealthDataProvider(healthDataProviderFactory);
		return CreateHostHealthDataProviderForService(eventLogger, legacyHostHealthDataStorage, healthDataProviderFactory);
	}

	private static IDisposableContextFactory<IHealthDataProvider, HostItemKey> CreateHostHealthDataProviderForService(IDataSetWriter<LogEventInfo> eventLogger, IStorageAccessor<HostHealthData> legacyHostHealthDataStorage, HostHealthDataProviderFactory healthDataProviderFactory)
	{
		// Every access to the item factory goes through the thread-safe decorator, which uses a
		// new MonitorResourceLock.
		DisposableContextFactoryThreadSafeDecorator<IHealthDataProvider, HostItemKey> healthDataProviderFromFactory = new DisposableContextFactoryThreadSafeDecorator<IHealthDataProvider, HostItemKey>(new ItemHealthDataProviderFactory(eventLogger, legacyHostHealthDataStorage, healthDataProviderFactory), GetHealthDataProviderLockPolicy());
		return healthDataProviderFromFactory;
	}

	/// <summary>
	/// The storage file lives under the managed-objects configuration path. The recreate decorator
	/// holds one accessor plus a policy that builds new ones for the same file. If the file is
	/// missing, an empty HostHealthData at the current version is written at once, so later readers
	/// find data.
	/// </summary>
	private static IStorageAccessor<HostHealthData> GetLegacyHostHealthDataProvider(HostHealthDataProviderFactory healthDataProviderFactory)
	{
		string managedObjectsConfigurationPath = ProductConfigurationHelper.GetManagedObjectsConfigurationPath(ProductInfo.Get());
		string legacyHostHealthDataProviderFileName = HostHealthDataProviderFactory.GetDefaultFileName(managedObjectsConfigurationPath);
		StorageAccessorRecreateDecorator<HostHealthData> legacyHostHealthDataProvider = new StorageAccessorRecreateDecorator<HostHealthData>(healthDataProviderFactory.GetDefaultStorageAccessor(legacyHostHealthDataProviderFileName), new CreationPolicyAdapter<IStorageAccessor<HostHealthData>>((Func<IStorageAccessor<HostHealthData>>)(() => healthDataProviderFactory.GetDefaultStorageAccessor(legacyHostHealthDataProviderFileName))), legacyHostHealthDataProviderFileName);
		if (!File.Exists(legacyHostHealthDataProviderFileName))
		{
			legacyHostHealthDataProvider.Set(new HostHealthData(HealthData.GetCurrentVersion()));
		}
		return legacyHostHealthDataProvider;
	}

	/// <summary>
	/// Each factory gets its own MutexLockPolicy, but every one is built on the same
	/// ServiceConfiguration.HostHealthDataProviderMutexName.
	/// </summary>
	private static HostHealthDataProviderFactory GetHostHealthDataProviderFactory()
	{
		return new HostHealthDataProviderFactory(GetServiceHealthDataProviderLockPolicy());
	}

	private static ILockPolicy GetServiceHealthDataProviderLockPolicy()
	{
		return new MutexLockPolicy(ServiceConfiguration.HostHealthDataProviderMutexName);
	}

	private static ILockPolicy GetHealthDataProviderLockPolicy()
	{
		return new MonitorResourceLock();
	}

	/// <summary>
	/// The collection initializer adds these three event IDs to NotReportedEvents. The filter is
	/// assigned to the host health provider during the full HostServices fill.
	/// </summary>
	private static ExcludeEventsFilter CreateExcludeEventsFilter()
	{
		return new ExcludeEventsFilter
		{
			NotReportedEvents = {
				3120,
				2013,
				2012
			}
		};
	}

	private static IDataPathResolver GetDataPathResolver()
	{
		return ProductConfigurationHelper.DataPathResolver;
	}

	/// <summary>
	/// The lambda captures the product info, the lock and the provider. Each Create call with a
	/// node and a host item key builds a fresh configuration through GetManagedObjectConfiguration.
	/// </summary>
	private static IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> GetManagedObjectConfigurationCreationPolicy(IProductInfo productInfo, ILockPolicy configurationCacheLock, IContextProvider<HostItemKey, HostItemConfiguration<HostItemKey>> hostItemConfigurationProvider)
	{
		ContextCreationPolicyAdapter<IManagedObjectConfiguration, IACNode, HostItemKey> managedObjectConfigurationDefaultFactory = new ContextCreationPolicyAdapter<IManagedObjectConfiguration, IACNode, HostItemKey>((Func<IACNode, HostItemKey, IManagedObjectConfiguration>)((IACNode managedObjectNode, HostItemKey contextKey) => GetManagedObjectConfiguration(managedObjectNode, contextKey, productInfo, configurationCacheLock, hostItemConfigurationProvider)));
		return managedObjectConfigurationDefaultFactory;
	}

	private static IManagedObjectConfiguration GetManagedObjectConfiguration(IACNode managedObjectNode, HostItemKey key, IProductInfo productInfo, ILockPolicy lock4ConfigurationCache, IContextProvider<HostItemKey, HostItemConfiguration<HostItemKey>> hostItemConfigurationProvider)
	{
		IManagedObjectConfiguration managedObjectConfig;
		// A null node gets the null node object, whose getters throw NotSupportedException.
		// Otherwise the node is wrapped in ManagedObjectNode2, and the using block disposes the
		// wrapper once the configuration is read.
		IManagedObjectNode lazyManagedObject = ((managedObjectNode != null) ? ((IManagedObjectNode)new ManagedObjectNode2(managedObjectNode, true)) : ((IManagedObjectNode)new NullManagedObjectNode()));
		using (lazyManagedObject)
		{
			string managedObjectsConfigurationPath = ProductConfigurationHelper.GetManagedObjectsConfigurationPath(productInfo);
			ManagedObjectConfigurationManager<IManagedObjectConfiguration, IManagedObjectNode, HostItemConfiguration<HostItemKey>> managedObjectConfigurationProvider = new ConfigurationManager(managedObjectsConfigurationPath);
			// Looks up the host item configuration by key first, which throws
			// InvalidOperationException if the key is unknown. Each call creates a new
			// ConfigurationManager on the configuration path.
			managedObjectConfig = managedObjectConfigurationProvider.GetItemConfiguration(lazyManagedObject, hostItemConfigurationProvider.Get(key), lock4ConfigurationCache, true);
		}
		return managedObjectConfig;
	}

	private static IContextProvider<HostItemKey, HostItemConfiguration<HostItemKey>> GetHostItemConfigurationProvider(IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager)
	{
		ContextProviderFunction<HostItemKey, HostItemConfiguration<HostItemKey>> hostItemConfigurationProvider = new ContextProviderFunction<HostItemKey, HostItemConfiguration<HostItemKey>>((Func<HostItemKey, HostItemConfiguration<HostItemKey>>)((HostItemKey key) => GetHostItemConfiguration(key, hostConfigurationManager)));
		return hostItemConfigurationProvider;
	}

	private static HostItemConfiguration<HostItemKey> GetHostItemConfiguration(HostItemKey key, IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager)
	{
		// A missing key throws instead of returning null; the message names the key and the
		// manager's runtime type.
		return hostConfigurationManager.TryGetItemByKey(key) ?? throw new InvalidOperationException($"{key} was not found in {hostConfigurationManager.GetType()}.");
	}

	/// <summary>
	/// Adapts the managed-object configuration policy into external settings and passes it, with
	/// the logger, instance GUID and lock, to the SIT ConfigurationProviderFactory.
	/// </summary>
	private static IConfigurationNodesHolder GetConfigurationNodesHolder(IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> hostItemConfigurationCreationPolicy, Guid instanceGuid, ILog backgroundTaskManagerLogger, ILockPolicy configNodeHolderLock)
	{
		IContextCreationPolicy<IExternalSettings, Ellavan.Spa.Common.Core.Configurations.Nodes.IManagedObjectNode, HostItemKey, IExternalSettings> externalSettingsCreationPolicy = GetExternalSettingsCreationPolicy(hostItemConfigurationCreationPolicy);
		return Ellavan.O365.Spa.Sit.Config.ConfigurationProviderFactory.GetConfigurationNodesHolder(backgroundTaskManagerLogger, instanceGuid, configNodeHolderLock, externalSettingsCreationPolicy);
	}

	private static IContextCreationPolicy<IExternalSettings, Ellavan.Spa.Common.Core.Configurations.Nodes.IManagedObjectNode, HostItemKey, IExternalSettings> GetExternalSettingsCreationPolicy(IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> managedObjectConfigurationCreationPolicy)
	{
		ExternalSettingsFactory externalSettingsCreationPolicy = new ExternalSettingsFactory(managedObjectConfigurationCreationPolicy);
		return externalSettingsCreationPolicy;
	}

	/// <summary>
	/// Each decorator gets its own EventLogAdapter and MonitorResourceLock around the given writer,
	/// plus the host's special insertion string IDs.
	/// </summary>
	private static EventWriterHostDecorator GetEventLogWritersDecorator(IEventLogWriter eventLogWriter, string containerName)
	{
		EventWriterHostDecorator eventLogWritersDecorator = new EventWriterHostDecorator(new EventLogAdapter(eventLogWriter, new MonitorResourceLock()), HostEventsHelper.HostSpecialInsertionStringIds)
		{
			ContainerName = containerName
		};
		return eventLogWritersDecorator;
	}

	/// <summary>
	/// Uses no instance state; it delegates to the static provider on BackgroundTaskManagerProxy.
	/// </summary>
	private IStatusProvider GetStatusProvider()
	{
		return BackgroundTaskManagerProxy.GetStatusProvider();
	}

	private static IUserAgentProcessor<string> GetUserAgentProcessor()
	{
		// Builds a processor whose application parser sits on an in-memory cache factory given a
		// three-day TimeSpan.
		return new UserAgentProcessorFactory(new UserAgentApplicationParserFactory(new UserAgentsInMemoryCacheFactory(TimeSpan.FromDays(3.0)))).Create();
	}

	/// <summary>
	/// Returns a new lock on each call. It is stored once as the secondary lock in HostServices,
	/// and the configuration policy and InitializationData share that stored instance.
	/// </summary>
	private ILockPolicy GetConfigurationCacheLockPolicy()
	{
		return new MonitorResourceLock();
	}
}
