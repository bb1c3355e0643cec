/*
 * Assembles the service host and the dependencies it runs on. Two lazily filled bundles hold these
 * dependencies: InitializationData for the host (root node, license manager, event log writers,
 * health provider, configuration holders and factories) and SitInitializationData for the SIT
 * background work, which borrows the nodes holder and host configuration manager from the first
 * through its lazy wrapper. The built-in lazy factories fill only members that are still null, so
 * values set earlier are kept. GetHostCore swaps in fresh event log writers under the lock the
 * host bundle's lazy wrapper uses, wires a BackgroundTaskManagerProxy and BackgroundTaskManager to
 * both bundles, and returns a ServiceHost over them. Open and close errors are logged through the
 * health provider or the event log adapter, and Dispose releases the host bundle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;

using Common.Logging;

using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.HostHealth;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Services;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Storage;
using Ellavan.Spa.Common.Wrappers;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using static Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Core.License;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaServiceHost.Clients;
using Ellavan.Spa.Services.SpaServiceHost.HostManagement;
using Ellavan.Spa.Services.SpaServiceHost.Tasks;
using Ellavan.Spa.Sit;
using Ellavan.Spa.Sit.Config;
using Ellavan.Spa.Sit.Host;
using StatusStorageFactory = Ellavan.Spa.Sit.StatusStorage.Factory;
using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;
using IBackgroundTaskManager = Ellavan.Spa.Common.Core.Tasks.IBackgroundTaskManager;



namespace Ellavan.Spa.Services.SpaServiceHost
{
    internal partial class ServiceHostProxy : HostProxy
    {
        /// <summary>
        /// Mutable holder for the host's shared dependencies, filled one member at a time through
        /// Init overloads that the compiler picks by parameter type. Members that own resources go
        /// through Update, which disposes the previous value before storing the new one, so
        /// re-initializing such a member releases what it held; passing the very instance already
        /// stored would dispose it and then keep it. Members set by plain assignment are never
        /// disposed by this class.
        /// </summary>
        private sealed class InitializationData : IInitializationData, IDisposable
        {
            /// <summary>
            /// The configuration nodes holder is created with this same lock, so whoever takes it
            /// is serialized with the holder's updates.
            /// </summary>
            private ILockPolicy updateConfigurationNodesLockPolicy;

            private Func<IConfigServer> configServerFactory;

            private Func<IConfigSubscriptionsMgr> subscriptionsManagerFactory;

            private ILicenseManager licenseManager;

            private IStorageAccessor<HostHealthData> healthDataAccessor;

            private ILockPolicy healthDataProviderLock;

            private IRootNode rootNode;

            private IEventLogWriter eventLogWriter;

            /// <summary>
            /// Adapter around eventLogWriter with its own lock; the health provider and the
            /// background task manager are both built to write through this adapter rather than the
            /// raw writer.
            /// </summary>
            private EventLogAdapter eventLogWriter2;

            /// <summary>
            /// Also acts as an event writer: GetEventLogWriter hands this out ahead of
            /// eventLogWriter2 whenever it is set.
            /// </summary>
            private IHealthDataProvider healthProvider;

            private IServicePingConfiguration taskServicePingConfiguration;

            private IBackgroundTaskManager backgroundTaskManager;

            private IAccountsCacheNode accountsCacheNode;

            private IConfigurationNodesHolder configurationNodeHolder;

            private IDataPathResolver dataPathResolver;

            private IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager;

            private IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> auditArchiveRootNodeFactory;

            private IContextCreationPolicy<IConfigurationRootNode, IRootNode> configurationRootNodeFactory;

            /// <summary>
            /// The three container level members are filled from StatusStorageFactory with the
            /// product info and are only assigned; Dispose leaves them as they are.
            /// </summary>
            private IContextProvider<string, LogEventLevel> containerSitLogEventLevelProvider;

            private IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> containerItemsSitLogEventLevelsProvider;

            private IContextStorage<string, LogEventLevel> containerSitMailEventLevelStorage;

            public ILockPolicy UpdateConfigurationNodesLockPolicy => updateConfigurationNodesLockPolicy;

            public void Init(ILockPolicy value)
            {
                updateConfigurationNodesLockPolicy = value;
            }

            public IRootNode RootNode => rootNode;

            public void Init(IRootNode value)
            {
                // Replacing the root node disposes the previous one first if it implements
                // IDisposable; the license manager built from the old node still refers to it.
                Update(ref rootNode, value);
            }

            public Func<IConfigServer> ConfigServerFactory => configServerFactory;

            public void Init(Func<IConfigServer> value)
            {
                configServerFactory = value;
            }

            public Func<IConfigSubscriptionsMgr> SubscriptionsManagerFactory => subscriptionsManagerFactory;

            public void Init(Func<IConfigSubscriptionsMgr> value)
            {
                subscriptionsManagerFactory = value;
            }

            public ILicenseManager LicenseManager => licenseManager;

            public void Init(ILicenseManager value)
            {
                licenseManager = value;
            }

            public IEventLogWriter EventLogWriter => eventLogWriter;

            public void Init(IEventLogWriter value)
            {
                Update(ref eventLogWriter, value);
            }

            public EventLogAdapter EventLogWriter2 => eventLogWriter2;

            public void Init(EventLogAdapter value)
            {
                Update(ref eventLogWriter2, value);
            }

            public IStorageAccessor<HostHealthData> HealthDataAccessor => healthDataAccessor;

            public void Init(IStorageAccessor<HostHealthData> value)
            {
                healthDataAccessor = value;
            }

            public ILockPolicy HealthDataProviderLock => healthDataProviderLock;

            /// <summary>
            /// Has its own method name because Init(ILockPolicy) already sets the configuration
            /// nodes update lock and a second overload with the same parameter type could not
            /// exist.
            /// </summary>
            public void InitHealthDataProviderLock(ILockPolicy value)
            {
                healthDataProviderLock = value;
            }

            public IHealthDataProvider HealthProvider => healthProvider;

            public void Init(IHealthDataProvider value)
            {
                Update(ref healthProvider, value);
            }

            public IServicePingConfiguration TaskServicePingConfiguration => taskServicePingConfiguration;

            public void Init(IServicePingConfiguration value)
            {
                taskServicePingConfiguration = value;
            }

            public IAccountsCacheNode AccountsCacheNode => accountsCacheNode;

            public void Init(IAccountsCacheNode value)
            {
                Update(ref accountsCacheNode, value);
            }

            public IConfigurationNodesHolder ConfigurationsNodeHolder => configurationNodeHolder;

            public void Init(IConfigurationNodesHolder value)
            {
                Update(ref configurationNodeHolder, value);
            }

            public IDataPathResolver DataPathResolver => dataPathResolver;

            public void Init(IDataPathResolver value)
            {
                dataPathResolver = value;
            }

            public IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager => hostConfigurationManager;

            public void Init(IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> value)
            {
                this.hostConfigurationManager = value;
            }

            public IBackgroundTaskManager BackgroundTaskManager => backgroundTaskManager;

            public void Init(IBackgroundTaskManager value)
            {
                Update(ref backgroundTaskManager, value);
            }

            /// <summary>
            /// Both holder views return the same configuration nodes holder object, just seen
            /// through two interfaces.
            /// </summary>
            public IHolder<IAuditArchiveRootNode> AuditArchiveRootNodeHolder => ConfigurationsNodeHolder;

            public IHolder<IConfigurationRootNode> ConfigurationRootNodeHolder => ConfigurationsNodeHolder;

            public IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> AuditArchiveRootNodeFactory => auditArchiveRootNodeFactory;

            public void Init(IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> value)
            {
                auditArchiveRootNodeFactory = value;
            }

            public IContextCreationPolicy<IConfigurationRootNode, IRootNode> ConfigurationRootNodeFactory => configurationRootNodeFactory;

            public void Init(IContextCreationPolicy<IConfigurationRootNode, IRootNode> value)
            {
                configurationRootNodeFactory = value;
            }

            public IContextProvider<string, LogEventLevel> ContainerSitLogEventLevelProvider => containerSitLogEventLevelProvider;

            public void Init(IContextProvider<string, LogEventLevel> value)
            {
                containerSitLogEventLevelProvider = value;
            }

            public IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> ContainerItemsSitLogEventLevelsProvider => containerItemsSitLogEventLevelsProvider;

            public void Init(IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> value)
            {
                containerItemsSitLogEventLevelsProvider = value;
            }

            public IContextStorage<string, LogEventLevel> ContainerSitMailEventLevelStorage => containerSitMailEventLevelStorage;

            public void Init(IContextStorage<string, LogEventLevel> value)
            {
                containerSitMailEventLevelStorage = value;
            }

            /// <summary>
            /// Releases dependents before what they use: the background task manager and the health
            /// provider both hold eventLogWriter2, which wraps eventLogWriter, so those two go
            /// first and the writers after, and the license manager built from the root node is
            /// cleared before the root node. Members set through plain Init are only cleared, not
            /// disposed; the two lock policies, the ping configuration, the root node factories and
            /// the container level members are not touched.
            /// </summary>
            public void Dispose()
            {
                Update(ref this.backgroundTaskManager, default);

                Update(ref this.healthProvider, default);

                Init(default(IStorageAccessor<HostHealthData>));

                Update(ref this.eventLogWriter2, default);

                Update(ref this.eventLogWriter, default);

                Init(default(ILicenseManager));

                Update(ref this.rootNode, default);

                Init(default(IHostConfigurationManager<HostItemKey, SpaServiceConfiguration>));

                Init(default(Func<IConfigSubscriptionsMgr>));

                Init(default(Func<IConfigServer>));

                Update(ref this.accountsCacheNode, default);

                Update(ref this.configurationNodeHolder, default);

                Init(default(IDataPathResolver));
            }

            /// <summary>
            /// Disposes the current value, if it implements IDisposable, before overwriting it; a
            /// null destination disposes nothing, and a null source simply clears the field.
            /// </summary>
            private static void Update<T>(ref T destination, T source) where T : class
            {
                Dispose(destination);
                destination = source;
            }

            /// <summary>
            /// The as cast yields null both for null and for objects that are not IDisposable, and
            /// the null-conditional call then skips them.
            /// </summary>
            private static void Dispose<T>(T disposable) where T : class
            {
                (disposable as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// Settings bundle handed to the SIT background work, reached by BackgroundTaskManagerProxy
        /// through GetSitInitializationData. Unlike InitializationData it only assigns and has no
        /// Dispose, so nothing it stores is released by this class.
        /// </summary>
        private sealed class SitInitializationData : Ellavan.Spa.Sit.Host.IInitializationData
        {
            private string auditedSystemId;

            /// <summary>
            /// TimeSpan.Zero counts as unset; the lazy factory then copies the task service proxy
            /// close timeout into it.
            /// </summary>
            private TimeSpan throttlingPeriod;

            private ILicenseManager licenseManager;

            private IProductInfo productInfo;

            private IStateInTimeLogEventFactory stateInTimeLogEventFactory;

            private IConfigurationNodesHolder configurationsNodeHolder;

            private IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager;

            private IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> stateInTimeServiceFactory;

            private IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> statisticsCollectorServiceFactory;

            public string AuditedSystemId => auditedSystemId;

            public void Init(string value)
            {
                auditedSystemId = value;
            }

            public TimeSpan ThrottlingPeriod => throttlingPeriod;

            public void Init(TimeSpan value)
            {
                throttlingPeriod = value;
            }

            public ILicenseManager LicenseManager => licenseManager;

            public void Init(ILicenseManager value)
            {
                licenseManager = value;
            }

            public IProductInfo ProductInfo => productInfo;

            public void Init(IProductInfo value)
            {
                productInfo = value;
            }

            public IStateInTimeLogEventFactory StateInTimeLogEventFactory => stateInTimeLogEventFactory;

            public void Init(IStateInTimeLogEventFactory value)
            {
                stateInTimeLogEventFactory = value;
            }

            /// <summary>
            /// The only member with a public setter; the lazy factory assigns it directly instead
            /// of through an Init overload.
            /// </summary>
            public IDataSetWriter<LogEventInfo> LogWriter { get; set; }

            public IConfigurationNodesHolder ConfigurationsNodeHolder => configurationsNodeHolder;

            public void Init(IConfigurationNodesHolder value)
            {
                configurationsNodeHolder = value;
            }

            public IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager => hostConfigurationManager;

            public void Init(IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> value)
            {
                hostConfigurationManager = value;
            }

            public IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> StateInTimeServiceFactory => stateInTimeServiceFactory;

            public void Init(IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> value)
            {
                stateInTimeServiceFactory = value;
            }

            public IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> StatisticsCollectorServiceFactory => statisticsCollectorServiceFactory;

            public void Init(IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> value)
            {
                statisticsCollectorServiceFactory = value;
            }
        }

        private readonly IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager;

        private readonly Func<IConfigServer> configurationServerFactory;

        private readonly Func<IConfigSubscriptionsMgr> configurationSubscriptionsManagerFactory;

        /// <summary>
        /// Creates the host's raw event log writer; it is called once by the lazy factory and again
        /// on every GetHostCore call, each time producing a new writer.
        /// </summary>
        private readonly ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy;

        /// <summary>
        /// Used only for the SIT log writer built in GetLogWriter, so SIT events go through a
        /// writer separate from the host's adapter.
        /// </summary>
        private readonly ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy2;

        private readonly IServicePingConfiguration taskServicePingConfiguration;

        /// <summary>
        /// Close timeout for the task service proxy; it also becomes the SIT throttling period when
        /// none was set.
        /// </summary>
        private readonly TimeSpan taskServiceProxyCloseTimeout;

        private readonly IHostManagementCommandProvider hostManagementCommandProvider;

        private readonly CancellationToken cancellationToken;

        /// <summary>
        /// Filled by the built-in lazy factory and read directly by GetHostCore and the error
        /// logging paths; volatile so readers outside the lock see the current reference.
        /// </summary>
        private volatile InitializationData initializationData = new InitializationData();

        private readonly LazyWrapper<IInitializationData> lazyInitializationData;

        /// <summary>
        /// Guards the lazy host bundle and is also taken by GetHostCore and both event writer
        /// getters, so writer swaps, writer reads and lazy construction never overlap.
        /// </summary>
        private readonly ILockPolicy lazyInitializationDataLockPolicy = new MonitorResourceLock();

        private volatile SitInitializationData sitInitializationData = new SitInitializationData();

        private readonly LazyWrapper<SitInitializationData> lazySitInitializationData;

        private readonly ILockPolicy lazySitInitializationDataLockPolicy = new MonitorResourceLock();

        internal ServiceHostProxy(IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
            Func<IConfigServer> configServerFactory,
            Func<IConfigSubscriptionsMgr> subscriptionsManagerFactory,
            Func<IInitializationData> initializationDataFactory,
            ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy,
            ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy2,
            IServicePingConfiguration taskServicePingConfiguration,
            IHostManagementCommandProvider hostManagementCommandProvider,
            TimeSpan taskServiceProxyCloseTimeout,
            CancellationToken cancellationToken)
        {
            this.hostConfigurationManager = hostConfigurationManager;
            this.configurationServerFactory = configServerFactory;
            this.configurationSubscriptionsManagerFactory = subscriptionsManagerFactory;
            this.eventLogWriterCreationPolicy = eventLogWriterCreationPolicy;
            this.eventLogWriterCreationPolicy2 = eventLogWriterCreationPolicy2;
            // A supplied initializationDataFactory replaces this lambda entirely. The built-in one
            // fills each missing member in dependency order: the root node before the license
            // manager that reads it, the update lock before the holder created with it, the raw
            // event log writer before the adapter wrapping it, and the accessor and lock before
            // the health provider. Moving a block above the one it reads would pass null to the
            // later constructor.
            this.lazyInitializationData = new LazyWrapper<IInitializationData>(
                initializationDataFactory ?? (Func<IInitializationData>)(() =>
                    {
                        if (this.initializationData.RootNode == null)
                        {
                            // The root node and, further down, the accounts cache node each call
                            // the config server factory separately.
                            this.initializationData.Init(new RootNode(this.configurationServerFactory.Invoke()));
                        }

                        if (this.initializationData.UpdateConfigurationNodesLockPolicy == null)
                        {
                            this.initializationData.Init(CreateUpdateConfigurationNodesLockPolicy());
                        }

                        if (this.initializationData.ConfigurationsNodeHolder == null)
                        {
                            // The holder gets the lock filled just above, so this step must stay
                            // after it; the logger is taken under the BackgroundTaskManagerProxy
                            // type.
                            this.initializationData.Init(CreateConfigurationsNodeHolder(LogManager.GetLogger<BackgroundTaskManagerProxy>(), this.initializationData.UpdateConfigurationNodesLockPolicy));
                        }

                        if (this.initializationData.ConfigurationRootNodeFactory == null)
                        {
                            this.initializationData.Init(CreateConfigurationRootNodeFactory());
                        }

                        if (this.initializationData.AuditArchiveRootNodeFactory == null)
                        {
                            this.initializationData.Init(CreateAuditArchiveRootNodeFactory());
                        }

                        if (this.initializationData.HostConfigurationManager == null)
                        {
                            this.initializationData.Init(this.hostConfigurationManager);
                        }

                        if (this.initializationData.ConfigServerFactory == null)
                        {
                            this.initializationData.Init(this.configurationServerFactory);
                        }

                        if (this.initializationData.SubscriptionsManagerFactory == null)
                        {
                            this.initializationData.Init(this.configurationSubscriptionsManagerFactory);
                        }

                        if (this.initializationData.LicenseManager == null)
                        {
                            // Reads RootNode from the bundle, which is the node created above
                            // unless one was set earlier.
                            this.initializationData.Init(new LicenseManager(ProductInfo.Get().CollectorId, this.initializationData.RootNode));
                        }

                        if (this.initializationData.EventLogWriter == null)
                        {
                            this.initializationData.Init(this.eventLogWriterCreationPolicy.Create());
                        }

                        if (this.initializationData.EventLogWriter2 == null)
                        {
                            // Wraps the writer stored just above, so this step must follow it.
                            this.initializationData.Init(new EventLogAdapter(this.initializationData.EventLogWriter, new MonitorResourceLock()));
                        }

                        if (this.initializationData.HealthDataAccessor == null)
                        {
                            // May create the health data file on disk; see
                            // CreateHealthDataAccessor.
                            this.initializationData.Init(CreateHealthDataAccessor());
                        }

                        if (this.initializationData.HealthDataProviderLock == null)
                        {
                            this.initializationData.InitHealthDataProviderLock(new MonitorResourceLock());
                        }

                        if (this.initializationData.HealthProvider == null)
                        {
                            this.initializationData.Init(CreateHostHealthProvider(this.initializationData.HealthDataAccessor, this.initializationData.EventLogWriter2, this.initializationData.HealthDataProviderLock));
                        }

                        if (this.initializationData.TaskServicePingConfiguration == null)
                        {
                            // The unqualified taskServicePingConfiguration and configServerFactory
                            // here are constructor parameters captured by the lambda, not the
                            // fields of the same meaning.
                            this.initializationData.Init(taskServicePingConfiguration);
                        }

                        if (this.initializationData.AccountsCacheNode == null)
                        {
                            this.initializationData.Init(CreateAccountsCacheNode(configServerFactory.Invoke()));
                        }

                        if (this.initializationData.DataPathResolver == null)
                        {
                            this.initializationData.Init(CreateDataPathResolver());
                        }

                        if (this.initializationData.ContainerSitLogEventLevelProvider == null)
                        {
                            this.initializationData.Init(StatusStorageFactory.GetContainerEventLevelProvider(GetProductInfo()));
                        }

                        if (this.initializationData.ContainerItemsSitLogEventLevelsProvider == null)
                        {
                            this.initializationData.Init(StatusStorageFactory.GetContainerItemsEventLevelsProvider(GetProductInfo()));
                        }

                        if (this.initializationData.ContainerSitMailEventLevelStorage == null)
                        {
                            this.initializationData.Init(StatusStorageFactory.GetContainerSitMailEventLevelStorage(GetProductInfo()));
                        }

                        return this.initializationData;
                    }), this.lazyInitializationDataLockPolicy);

            // Runs through lazySitInitializationData. It reads this.taskServiceProxyCloseTimeout,
            // which is assigned only at the end of the constructor, so those assignments have to
            // complete before anything calls Get on this wrapper.
            this.lazySitInitializationData = new LazyWrapper<SitInitializationData>(
                () =>
                {
                    if (this.sitInitializationData.AuditedSystemId == null)
                    {
                        // SpaCollectorNode comes from the static import of AuditedSystems.
                        this.sitInitializationData.Init(SpaCollectorNode.Name);
                    }

                    // Example: with no throttling period set, ThrottlingPeriod is TimeSpan.Zero,
                    // equals default, and takes the close timeout; a close timeout of zero leaves
                    // it zero.
                    if (this.sitInitializationData.ThrottlingPeriod == default)
                    {
                        this.sitInitializationData.Init(this.taskServiceProxyCloseTimeout);
                    }

                    if (this.sitInitializationData.LicenseManager == null)
                    {
                        this.sitInitializationData.Init(CreateLicenseManager());
                    }

                    if (this.sitInitializationData.ProductInfo == null)
                    {
                        this.sitInitializationData.Init(GetProductInfo());
                    }

                    if (this.sitInitializationData.StateInTimeLogEventFactory == null)
                    {
                        this.sitInitializationData.Init(GetStateInTimeLogEventFactory());
                    }

                    if (this.sitInitializationData.LogWriter == null)
                    {
                        // Needs StateInTimeLogEventFactory from the step above for its special
                        // insertion string ids, so these two steps must stay in this order.
                        this.sitInitializationData.LogWriter = GetLogWriter(this.eventLogWriterCreationPolicy2, this.sitInitializationData.StateInTimeLogEventFactory);
                    }

                    if (this.sitInitializationData.ConfigurationsNodeHolder == null)
                    {
                        // Reads the host bundle through its lazy wrapper, which builds it on first
                        // use. The cast requires that bundle to be an InitializationData, so a
                        // supplied factory returning another IInitializationData implementation
                        // makes this step throw InvalidCastException.
                        this.sitInitializationData.Init(((InitializationData)this.lazyInitializationData.Get()).ConfigurationsNodeHolder);
                    }

                    if (this.sitInitializationData.HostConfigurationManager == null)
                    {
                        this.sitInitializationData.Init(this.lazyInitializationData.Get().HostConfigurationManager);
                    }

                    if (this.sitInitializationData.StateInTimeServiceFactory == null)
                    {
                        // Both service factories capture the constructor's ping configuration and
                        // the host bundle's configuration manager; the services themselves are
                        // created later, one key at a time.
                        this.sitInitializationData.Init(CreateStateInTimeServiceFactory(taskServicePingConfiguration, this.lazyInitializationData.Get().HostConfigurationManager));
                    }

                    if (this.sitInitializationData.StatisticsCollectorServiceFactory == null)
                    {
                        this.sitInitializationData.Init(CreateStatisticsCollectorServiceFactory(taskServicePingConfiguration, this.lazyInitializationData.Get().HostConfigurationManager));
                    }

                    return this.sitInitializationData;
                }, this.lazySitInitializationDataLockPolicy);
            this.taskServicePingConfiguration = taskServicePingConfiguration;
            this.hostManagementCommandProvider = hostManagementCommandProvider;
            this.taskServiceProxyCloseTimeout = taskServiceProxyCloseTimeout;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Managed cleanup releases only the host bundle; the SIT bundle has no Dispose method.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.initializationData.Dispose();
            }
        }

        private static ILockPolicy CreateUpdateConfigurationNodesLockPolicy()
        {
            return new MonitorResourceLock();
        }

        private static IConfigurationNodesHolder CreateConfigurationsNodeHolder(ILog log, ILockPolicy lockPolicy)
        {
            return ConfigurationProviderFactory.GetConfigurationNodesHolder(log, lockPolicy);
        }

        /// <summary>
        /// The policy builds the configuration root node from the configuration node of whatever
        /// IRootNode it is given.
        /// </summary>
        private static IContextCreationPolicy<IConfigurationRootNode, IRootNode> CreateConfigurationRootNodeFactory()
        {
            return ContextCreationPolicyFactory.Create<IConfigurationRootNode, IRootNode>(
                rootNode => new ConfigurationRootNode2(rootNode.GetConfigurationNode(), true));
        }

        private static IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> CreateAuditArchiveRootNodeFactory()
        {
            return ContextCreationPolicyFactory.Create<IAuditArchiveRootNode, IRootNode>(
                rootNode => new AuditArchiveRootNode2(rootNode.GetAuditArchiveNode(), true));
        }

        /// <summary>
        /// Combines the accessor and the event writer into one provider. The factory gets the
        /// caller's lock, so the rebuild in GetHostCore, which passes the bundle's
        /// HealthDataProviderLock again, keeps the same lock as the first provider.
        /// </summary>
        private static IHealthDataProvider CreateHostHealthProvider(IStorageAccessor<HostHealthData> healthDataAccessor, IDataSetWriter<LogEventInfo> eventLogWriter, ILockPolicy healthDataProviderLock)
        {
            return new HostHealthDataProviderFactory(healthDataProviderLock)
                .Create(healthDataAccessor, new ResourceWrapper<IDataSetWriter<LogEventInfo>>(eventLogWriter, false));
        }

        /// <summary>
        /// The file name is derived from the managed objects configuration path. If no file exists
        /// yet, a HostHealthData stamped with the current health data version is stored first, so
        /// later reads begin from a versioned record. This factory gets its own new lock, not the
        /// bundle's HealthDataProviderLock.
        /// </summary>
        private static IStorageAccessor<HostHealthData> CreateHealthDataAccessor()
        {
            string path = HostHealthDataProviderFactory.GetDefaultFileName(Ellavan.Spa.Core.ProductConfigurationHelper.GetManagedObjectsConfigurationPath());
            IStorageAccessor<HostHealthData> healthDataAccessor = new HostHealthDataProviderFactory(new MonitorResourceLock()).GetDefaultStorageAccessor(path);
            if (!File.Exists(path))
            {
                healthDataAccessor.Set(new HostHealthData(HealthData.GetCurrentVersion()));
            }

            return healthDataAccessor;
        }

        private static IAccountsCacheNode CreateAccountsCacheNode(IConfigServer configServer)
        {
            IAccountsCacheNode result = new AccountsCacheNode(configServer);

            return result;
        }

        private static IDataPathResolver CreateDataPathResolver()
        {
            return Ellavan.Spa.Common.Core.ProductConfigurationHelper.DataPathResolver;
        }

        /// <summary>
        /// Builds its own RootNode from the config server singleton instead of reusing the host
        /// bundle's root node, so the SIT bundle's license manager is a separate instance from the
        /// host's.
        /// </summary>
        private static ILicenseManager CreateLicenseManager()
        {
            RootNode rootNode = new RootNode(ConfigServerFactory.GetInstance());
            return new LicenseManager(ProductInfo.Get().CollectorId, rootNode);
        }

        private static IProductInfo GetProductInfo()
        {
            return ProductInfo.Get();
        }

        /// <summary>
        /// Each call creates a new writer from the given policy and wraps it in an adapter with its
        /// own lock, then decorates that adapter with the special insertion string ids taken from
        /// the SIT event factory.
        /// </summary>
        private static IDataSetWriter<LogEventInfo> GetLogWriter(ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy, IStateInTimeLogEventFactory sitLogEventFactory)
        {
            EventLogAdapter eventLogWriter = new EventLogAdapter(eventLogWriterCreationPolicy.Create(), new MonitorResourceLock());
            IDataSetWriter<LogEventInfo> result = new EventWriterSpecialInsertionStringDecorator(eventLogWriter, sitLogEventFactory.GetSpecialInsertionStringIds());
            return result;
        }

        private static IStateInTimeLogEventFactory GetStateInTimeLogEventFactory()
        {
            return new StateInTimeLogEventFactory();
        }

        /// <summary>
        /// Adapts the container log writer factory into a creation policy keyed by container id
        /// string.
        /// </summary>
        private static IContextCreationPolicy<IHealthDataProvider, string> GetHealthDataProviderFactory(ContainerLogWriterFactory containerLogWriterFactory)
        {
            return ContextCreationPolicyFactory.Create<IHealthDataProvider, string>(containerId =>
                containerLogWriterFactory.GetHealthProvider(containerId));
        }

        /// <summary>
        /// Same adaptation as above, keyed by HostItemKey instead of a container id.
        /// </summary>
        private static IContextCreationPolicy<IHealthDataProvider, HostItemKey> HealthDataProviderFactory(ContainerLogWriterFactory containerLogWriterFactory)
        {
            return ContextCreationPolicyFactory.Create<IHealthDataProvider, HostItemKey>(key =>
                containerLogWriterFactory.GetHealthProvider(key));
        }

        /// <summary>
        /// The returned policy defers all work: a key is resolved against the configuration only
        /// when the policy creates a service for it.
        /// </summary>
        private IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> CreateStateInTimeServiceFactory(
            IServicePingConfiguration configuration,
            IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> configurationManager)
        {
            return new ContextCreationPolicyAdapter<CustomResourceWrapper<IStateInTimeService>, HostItemKey>(
                key => this.CreateStateInTimeService(key, configuration, configurationManager));
        }

        /// <summary>
        /// Looks the key up in the host configuration; an unknown key raises KeyNotFoundException
        /// with a formatted warning message. Otherwise a new ConfigurationManager over the managed
        /// objects configuration path derives the provider config file name from the item's
        /// configuration, and the service provider opened from that file with the ping
        /// configuration and the proxy's cancellation token returns the SIT service wrapper.
        /// </summary>
        private CustomResourceWrapper<IStateInTimeService> CreateStateInTimeService(
            HostItemKey key,
            IServicePingConfiguration configuration,
            IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> configurationManager)
        {
            SpaServiceConfiguration hostItemConfiguration = configurationManager.TryGetItemByKey(key);
            if (hostItemConfiguration == null)
            {
                throw new KeyNotFoundException(String.Format(SpaWarningResource.HostManagement_serviceNotFound, key));
            }

            return Factory.GetServiceProvider(
                    new Ellavan.Spa.Core.Configurations.ConfigurationManager(Ellavan.Spa.Core.ProductConfigurationHelper.GetManagedObjectsConfigurationPath())
                         .GetProviderConfigFileName(hostItemConfiguration),
                         configuration,
                         this.cancellationToken)
                         .GetStateInTimeService();
        }

        private IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> CreateStatisticsCollectorServiceFactory(
            IServicePingConfiguration configuration,
            IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> configurationManager)
        {
            return new ContextCreationPolicyAdapter<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey>(
                key => this.CreateStatisticsCollectorService(key, configuration, configurationManager));
        }

        /// <summary>
        /// Same lookup, error and provider path as CreateStateInTimeService, ending in the
        /// statistics collector service instead.
        /// </summary>
        private CustomResourceWrapper<IStatisticsCollectorService> CreateStatisticsCollectorService(
            HostItemKey key,
            IServicePingConfiguration configuration,
            IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> configurationManager)
        {
            SpaServiceConfiguration hostItemConfiguration = configurationManager.TryGetItemByKey(key);
            if (hostItemConfiguration == null)
            {
                throw new KeyNotFoundException(String.Format(SpaWarningResource.HostManagement_serviceNotFound, key));
            }

            return Factory.GetServiceProvider(
                    new Ellavan.Spa.Core.Configurations.ConfigurationManager(Ellavan.Spa.Core.ProductConfigurationHelper.GetManagedObjectsConfigurationPath())
                         .GetProviderConfigFileName(hostItemConfiguration),
                         configuration,
                         this.cancellationToken)
                         .GetStatisticsCollectorService();
        }

        /// <summary>
        /// Passed as a delegate to the background task manager, so it pulls the host bundle, and
        /// builds it on first use, through the lazy wrapper.
        /// </summary>
        private IInitializationData GetLazyInitializationData()
        {
            return this.lazyInitializationData.Get();
        }

        /// <summary>
        /// Passed as a delegate to the proxy, which pulls the SIT bundle through its lazy wrapper
        /// only when it asks for it.
        /// </summary>
        private Ellavan.Spa.Sit.Host.IInitializationData GetSitInitializationData()
        {
            return this.lazySitInitializationData.Get();
        }

        /// <summary>
        /// Under the lazy bundle lock it replaces the raw writer and its adapter, which disposes
        /// the previous pair through Update, then rebuilds the health provider over the new adapter
        /// only if one already exists, so a bundle that was never built gets no provider here. A
        /// new proxy and background task manager follow, the manager stored in the bundle
        /// (disposing any earlier one) and the force-collect command routed to the proxy. The host
        /// is built after the lock is released.
        /// </summary>
        protected override IServiceHost GetHostCore()
        {
            using (AutoLock lck = new AutoLock(this.lazyInitializationDataLockPolicy))
            {
                this.initializationData.Init(eventLogWriterCreationPolicy.Create());
                this.initializationData.Init(new EventLogAdapter(initializationData.EventLogWriter, new MonitorResourceLock()));
                // The rebuild keeps the same accessor and HealthDataProviderLock, so only the
                // writer the provider reports to changes.
                if (this.initializationData.HealthProvider != null)
                {
                    this.initializationData.Init(CreateHostHealthProvider(this.initializationData.HealthDataAccessor, this.initializationData.EventLogWriter2, this.initializationData.HealthDataProviderLock));
                }

                BackgroundTaskManagerProxy backgroundTaskManagerProxy = this.CreateBackgroundTaskManager();
                this.initializationData.Init(this.GetBackgroundTaskManager(backgroundTaskManagerProxy, this.initializationData.EventLogWriter2));
                this.SetBackgroundTaskManager(backgroundTaskManagerProxy);
            }

            return this.GetHostCore(
                this.initializationData.BackgroundTaskManager,
                this.initializationData.EventLogWriter2);
        }

        protected virtual IServiceHost GetHostCore(IBackgroundTaskManager backgroundTaskManager, IDataSetWriter<LogEventInfo> eventLogWriter)
        {
            return new ServiceHost(this.initializationData.BackgroundTaskManager, this.initializationData.EventLogWriter2);
        }

        /// <summary>
        /// Logs through GetEventLogWriter and then leaves the decision to the base class by
        /// returning its result.
        /// </summary>
        protected override bool HandleOpenError(Exception e)
        {
            this.LogUnexpectedError(e);

            return base.HandleOpenError(e);
        }

        protected override bool HandleCloseError(Exception e)
        {
            this.LogUnexpectedError(e);

            return base.HandleCloseError(e);
        }

        /// <summary>
        /// Logs only when an adapter exists; the base result is returned whether or not anything
        /// was logged.
        /// </summary>
        protected override bool HandleTimeoutReachedCloseError(TimeSpan timeout, Exception e)
        {
            IDataSetWriter<LogEventInfo> resource = this.GetEventWriterForErrorEventLogging();
            if (resource != null)
            {
                LogUtils.LogEvent(
                    resource,
                    HostEventsHelper.GetCommonServiceUnexpectedError(e.Message));
            }

            return base.HandleTimeoutReachedCloseError(timeout, e);
        }

        /// <summary>
        /// Returns the config server singleton.
        /// </summary>
        private static IConfigServer GetConfigurationServer()
        {
            return ConfigServerFactory.GetInstance();
        }

        /// <summary>
        /// Returns the subscriptions manager singleton.
        /// </summary>
        private static IConfigSubscriptionsMgr GetConfigurationSubscriptionsManager()
        {
            return ConfigSubscriptionsMgrFactory.GetInstance();
        }

        /// <summary>
        /// Returns the health provider when one exists, since it is itself an event writer, and
        /// otherwise the adapter. Reading under the lock keeps this from seeing a half-finished
        /// swap in GetHostCore; both can be null before the bundle is built, which callers check.
        /// </summary>
        private IDataSetWriter<LogEventInfo> GetEventLogWriter()
        {
            IDataSetWriter<LogEventInfo> result;
            using (AutoLock lck = new AutoLock(this.lazyInitializationDataLockPolicy))
            {
                if (initializationData.HealthProvider != null)
                {
                    result = initializationData.HealthProvider;
                }
                else
                {
                    result = initializationData.EventLogWriter2;
                }
            }

            return result;
        }

        /// <summary>
        /// The proxy shares this host proxy's cancellation token and pulls the SIT bundle only on
        /// demand.
        /// </summary>
        private BackgroundTaskManagerProxy CreateBackgroundTaskManager()
        {
            BackgroundTaskManagerProxy proxy = new BackgroundTaskManagerProxy(new CreationPolicyAdapter<Ellavan.Spa.Sit.Host.IInitializationData>(GetSitInitializationData), cancellationToken);
            return proxy;
        }

        /// <summary>
        /// The manager gets the proxy, a pull delegate for the host bundle, the given writer and
        /// the cancellation token. On a manual default collection for a container, the proxy's
        /// caches are cleared before its failed items for that container are collected again, so
        /// the retry does not start from cached entries.
        /// </summary>
        private IBackgroundTaskManager GetBackgroundTaskManager(BackgroundTaskManagerProxy backgroundTaskManagerProxy, IDataSetWriter<LogEventInfo> eventLogWriter)
        {
            BackgroundTaskManager backgroundTaskManager =
                new BackgroundTaskManager(
                    backgroundTaskManagerProxy,
                    new CreationPolicyAdapter<IInitializationData>(GetLazyInitializationData),
                    eventLogWriter,
                    cancellationToken);

            backgroundTaskManager.ManualDefaultDataCollectionTriggered +=
                (_, args) =>
                {
                    backgroundTaskManagerProxy.ClearCaches();
                    backgroundTaskManagerProxy.CollectFailedItems(args.ContainerId);
                };
            return backgroundTaskManager;
        }

        /// <summary>
        /// Without a command provider the force-collect command is not wired. Each call adds a
        /// handler routing the container id and item to the given proxy; nothing in this class
        /// removes handlers added by earlier calls.
        /// </summary>
        private void SetBackgroundTaskManager(BackgroundTaskManagerProxy backgroundTaskManagerProxy)
        {
            if (hostManagementCommandProvider == null)
            {
                return;
            }

            hostManagementCommandProvider.OnForceCollectSit +=
                (_, args) =>
                {
                    backgroundTaskManagerProxy.CollectSit(args.ContainerId, args.Item);
                };
        }

        /// <summary>
        /// Logging is skipped without error when no writer exists yet.
        /// </summary>
        private void LogUnexpectedError(Exception e)
        {
            var writer = this.GetEventLogWriter();
            if (writer != null)
            {
                HostLogUtils.LogCommonServiceUnexpectedError(writer, e);
            }
        }

        /// <summary>
        /// Takes the lock so the read cannot interleave with the writer swap in GetHostCore.
        /// </summary>
        private IDataSetWriter<LogEventInfo> GetEventWriterForErrorEventLogging()
        {
            IDataSetWriter<LogEventInfo> result;
            using (AutoLock lck = new AutoLock(this.lazyInitializationDataLockPolicy))
            {
                // EL will be used in error logging instead of HP
                result = initializationData.EventLogWriter2;
            }

            return result;
        }
    }
}
