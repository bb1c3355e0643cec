/*
 * Builds the Manager service graph. Create fills one Parameters object through a fixed chain of
 * overridable factory methods. It then asks an operation service factory for the common
 * Synchronize operation service and wraps it, so that stopping the service cancels the shared
 * token and disposing it disposes the parameters. Each factory method reads components that
 * earlier steps stored in the same Parameters instance, so the assignment order in FillParameters
 * is a dependency order. Storages are caching files under paths from the path provider, guarded by
 * monitor locks. Static helpers build a client that reaches the force watcher built here through a
 * shared file and a named mutex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Collect;
using Ellavan.Common.Sit.Collect.Collector;
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.ConfigServer.Decorators;
using Ellavan.Common.Sit.Consumer;
using Ellavan.Common.Sit.Consumer.Adapter;
using Ellavan.Common.Sit.Consumer.Decorator;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.CpuThrottling;
using Ellavan.Common.Sit.CpuThrottling.Proxy;
using Ellavan.Common.Sit.CpuThrottling.Throttle;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.CreationRepository;
using Ellavan.Common.Sit.CreationRepository.Decorator;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Database.Bulk;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.IO.Decorators;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockFreePolicy;
using Ellavan.Common.Sit.LockFreePolicy.Decorator;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Manager.Collect;
using Ellavan.Common.Sit.Manager.Configuration;
using Ellavan.Common.Sit.Manager.CreationRepository;
using Ellavan.Common.Sit.Manager.Data;
using Ellavan.Common.Sit.Manager.Log;
using Ellavan.Common.Sit.Manager.Messaging.Handler;
using Ellavan.Common.Sit.Manager.Properties;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.OperationService.Factory;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Messaging.External;
using Ellavan.Common.Sit.OperationService.Messaging.Handler;
using Ellavan.Common.Sit.RefreshableProvider;
using Ellavan.Common.Sit.RetentionExecutor;
using Ellavan.Common.Sit.RetentionExecutor.Decorator;
using Ellavan.Common.Sit.Service;
using Ellavan.Common.Sit.Service.Decorator;
using Ellavan.Common.Sit.Sessions.Configuration;
using Ellavan.Common.Sit.Sessions.CollectorSessions;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using Ellavan.Common.Sit.Sessions.Factory;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Status;
using Ellavan.Common.Sit.Status.Calculator;
using Ellavan.Common.Sit.Status.Calculator.Decorator;
using Ellavan.Common.Sit.Status.EventViewer;
using Ellavan.Common.Sit.Status.Factory;
using Ellavan.Common.Sit.Status.Factory.Decorator;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Storage.Decorator;
using Ellavan.Common.Sit.Time;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.Tracer.Factory;
using Ellavan.Common.Sit.UI;
using Ellavan.Common.Sit.UI.CreationRepository;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Handler;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Writer;
using Ellavan.Common.SitLib.Upload;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Provider.Compositor;
using Ellavan.Common.Sit.Provider.Proxy;
using Ellavan.Common.Sit.Storage.Proxy.Provider;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.DataPathResolver;
using CancellationTokenSource = Ellavan.Common.Sit.Cancellation.CancellationTokenSource;
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
using RawConfigurationData = Ellavan.Common.Sit.Configuration.RawConfigurationData;

namespace Ellavan.Common.Sit.Manager
{
    /// <summary>
    /// Класс абстрактной фабрики для создания служебного сервиса Manager
    /// </summary>
    public abstract partial class BaseSitManagerServiceFactory : Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<SitServiceProducts>
    {
        #region Protected members

        /// <summary>
        /// Фабрика трейсера
        /// </summary>
        protected readonly ITracerFactory tracerFactory;

        /// <summary>
        /// Реализация файловых операций для работы с файлами, содержащими данные обновлений и снапшотов
        /// </summary>
        protected readonly IFileOperators fileOperatorsForRawData;

        /// <summary>
        /// Реализация файловых операций для работы с читаемыми форматами файлов, формируемых Manager
        /// </summary>
        protected readonly IFileOperators fileOperatorsForReadableData;

        /// <summary>
        /// Провайдер для получения экземпляра сервера конфигурации
        /// </summary>
        protected readonly IProvider<IConfigServer> configServerProvider;

        /// <summary>
        /// Делегат для проверки корректности типа объекта
        /// </summary>
        protected readonly Func<string, bool> checkItemTypeFunc;

        /// <summary>
        /// Регистрируемые типы для десериализации
        /// </summary>
        private static readonly List<Type> typesToRegister;

        /// <summary>
        /// Отображаемые имена операций
        /// </summary>
        private static readonly IDictionary<string, string> operationDisplayNameMap;

        /// <summary>
        /// Идентификатор системы аудита.
        /// </summary>
        protected abstract string AuditedSystemId
        {
            get;
        }

        /// <summary>
        /// Период логирования
        /// </summary>
        protected abstract TimeSpan LogThrottlingPeriod
        {
            get;
        }

        /// <summary>
        /// Средство передачи данные для просмотра в Event Viewer
        /// </summary>
        protected abstract ISitEventWriter SitEventWriter
        {
            get;
        }

        /// <summary>
        /// Данные об умолчаниях
        /// </summary>
        protected abstract IConfigurationDefaults ConfigurationDefaults
        {
            get;
        }

        /// <summary>
        /// Создание сборщика
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Сборщик</returns>
        protected abstract ICollector CreateCollectorCore(Parameters parameters);

        /// <summary>
        /// Создание провайдера путей
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Провайдер путей</returns>
        protected abstract IPathProvider CreatePathProvider(Parameters parameters);

        /// <summary>
        /// Создание контейнера пар конфигураций для Item и его родительского Container
        /// в конфигурацию Item-для
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Контейнер пар конфигураций для Item и его родительского Container в конфигурацию Item</returns>
        protected abstract IConverter<RawConfigurationData.ItemAndContainerNodesPair, ItemConfiguration> CreateItemConfigurationConverter(Parameters parameters);

        /// <summary>
        /// Создание порождающей политики фасада к базе данных контейнера
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Порождающая политика фасада к базе данных контейнера</returns>
        protected abstract ICreationPolicy<ContainerKey, IContainerDatabaseFacade> CreateContainerDatabaseFacadeCreationPolicy(Parameters parameters);
        #endregion

        #region Protected methods

        /// <summary>
        /// Инициализирует новый экземпляр класса
        /// <see cref="BaseSitManagerServiceFactory"/>.
        /// </summary>
        public BaseSitManagerServiceFactory(
            ITracerFactory tracerFactory,
            Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<IConfigServer> configServerCreationPolicy,
            Func<string, bool> checkItemTypeFunc,
            bool enableDebugLogging)
        {
            // Only the tracer factory is checked here; it is needed at once for the logging
            // decorators below and later by almost every factory method.
            if (tracerFactory == null)
            {
                throw new ArgumentNullException(nameof(tracerFactory));
            }

            this.tracerFactory = tracerFactory;
            this.checkItemTypeFunc = checkItemTypeFunc;

            // The config server is not created here. The lazy provider calls the creation policy
            // on its first Get, so constructing the factory does no config server work.
            configServerProvider = new LazyInitializationProvider<IConfigServer>(() => configServerCreationPolicy.Create());

            // With debug logging on, raw update and snapshot file access goes through a logging
            // decorator that writes to the workflow context tracer. Otherwise the system file
            // operators are used directly.
            if (enableDebugLogging)
            {
                fileOperatorsForRawData = new FileOperatorsLoggingDecorator(SystemFileOperators.Instance, tracerFactory.GetCommonContextTracer(ManagerConst.WorkflowContext));
            }
            else
            {
                fileOperatorsForRawData = SystemFileOperators.Instance;
            }

            // Readable-data operators are assembled member by member, so that file, directory and
            // stream creation can each be wrapped for logging. Path operations use the system
            // instance in both modes.
            fileOperatorsForReadableData = new FileOperatorsInstances
            {
                File = enableDebugLogging ?
                        new FileLoggingContentDecorator(SystemFile.Instance, tracerFactory.GetCommonContextTracer(ManagerConst.WorkflowContext)) :
                        SystemFile.Instance,
                Directory = enableDebugLogging ?
                        new DirectoryLoggingDecorator(SystemDirectory.Instance, tracerFactory.GetCommonContextTracer(ManagerConst.WorkflowContext)) :
                        SystemDirectory.Instance,
                Path = SystemPath.Instance,
                FileStreamCreator = enableDebugLogging ?
                        new FileStreamCreatorLoggingContentDecorator(SystemFileStreamCreator.Instance, tracerFactory.GetCommonContextTracer(ManagerConst.WorkflowContext)) :
                        SystemFileStreamCreator.Instance
            };
        }

        /// <summary>
        /// Статический конструктор
        /// </summary>
        static BaseSitManagerServiceFactory()
        {
            // These known types are passed to the file storages for item data, container data,
            // attempts and forced operations. They cover the retry and schedule option classes,
            // the attempt kinds and the key hierarchy.
            typesToRegister = new List<Type>
            {
                 typeof (NoRetryOptions),
                 typeof (PereodicRetryOptions),
                 typeof (ScalableRetryOptions),
                 typeof (DailyScheduleOptions),
                 typeof (NoScheduleOptions),
                 typeof (PereodicScheduleOptions),
                 typeof (ForcedAttempt),
                 typeof (RetryAttempt),
                 typeof (ScheduleAttempt),
                 typeof (Key),
                 typeof (OperationKey),
                 typeof (CommonOperationKey),
                 typeof (ContainerOperationKey),
                 typeof (ItemOperationKey),
                 typeof (ItemKey),
                 typeof (ContainerKey),
            };

            // Maps operation names to localized display names used in event messages. Several
            // names share one display name; for example the manager, UI state and zero-session
            // synchronizer synchronize operations all map to SynchronizeDisplayName. A duplicate
            // key in this initializer would throw from the static constructor and make the whole
            // type unusable.
            operationDisplayNameMap = new Dictionary<string, string>
            {
                { ManagerConst.SynchronizeOperationName, Resources.SynchronizeDisplayName },
                { ManagerConst.RefreshConfigurationOperationName, Resources.RefreshConfigurationDisplayName },
                { ManagerConst.RefreshLocalSessionsProviderOperationName, Resources.RefreshLocalSessionsProviderDisplayName },
                { ManagerConst.RefreshRemoteSessionsProviderOperationName, Resources.RefreshRemoteSessionsProviderDisplayName },
                { ManagerConst.CleanImpersonationCacheOperationName, Resources.CleanImpersonationCacheDisplayName },
                { ManagerConst.UpdateUIStateCommon, Resources.UpdateUIStateDisplayName },

                { ManagerConst.CleanUnavailableContainersOperationName, Resources.CleanUnavailableContainersDisplayName },
                { ManagerConst.UpdateUIStateInitial, Resources.UpdateUIStateDisplayName },

                { ManagerConst.HandleUISitCommandOperationName, Resources.HandleUISitCommandDisplayName },
                { ManagerConst.ExecuteUISitCommandOperationName, Resources.ExecuteUISitCommandDisplayName },
                { ManagerConst.SynchronizeUIStateOperationName, Resources.SynchronizeDisplayName },

                { ManagerConst.InitiateCollectionOperationName, Resources.InitiateCollectionDisplayName },
                { ManagerConst.InitiateCollectionForFailedItemsOperationName, Resources.InitiateCollectionForFailedItemsDisplayName },
                { ManagerConst.CheckDatabaseAvailabilityOperationName, Resources.CheckDatabaseAvailabilityDisplayName },
                { ManagerConst.UploadZeroSessionToDatabaseOperationName, Resources.UploadZeroSessionToDatabaseDisplayName },
                { ManagerConst.CreateHistoricalSessionOperationName, Resources.CreateHistoricalSessionDisplayName },
                { ManagerConst.UploadHistoricalSessionOnRemoteStorageOperationName, Resources.UploadHistoricalSessionOnRemoteStorageDisplayName },
                { ManagerConst.OptimizeDatabaseOperationName, Resources.OptimizeDatabaseDisplayName },
                { ManagerConst.SynchronizeUIStateCollectorOperationName, Resources.SynchronizeUIStateDisplayName },

                { ManagerConst.RemoveExpiredHistoricalSessionsOperationName, Resources.RemoveExpiredHistoricalSessionsDisplayName },
                { ManagerConst.RemoveExpiredHistoricalSessionsRetryOperationName, Resources.RemoveExpiredHistoricalSessionsDisplayName },

                { ManagerConst.CleanZeroSessionOperationName, Resources.CleanZeroSessionDisplayName },
                { ManagerConst.CleanSnapshotUploadedStateOperationName, Resources.CleanZeroSessionDisplayName },
                { ManagerConst.CleanSnapshotUploadedStateFolderResolverOperationName, Resources.CleanZeroSessionDisplayName },
                { ManagerConst.SynchronizeZeroSessionSnapshotSynchronizerOperationName, Resources.SynchronizeDisplayName },

                { ManagerConst.CollectSnapshotOperationName, Resources.CollectSnapshotDisplayName },
                { ManagerConst.ForceInitialCollectOperationName, Resources.ForceInitialCollectDisplayName },

                { ManagerConst.CleanSnapshotCollectorOperationName, Resources.CleanSnapshotCollectorDisplayName },
                { ManagerConst.UploadSnapshotToZeroSessionOperationName, Resources.UploadSnapshotToZeroSessionDisplayName }
            };
        }

        /// <summary>
        /// Создание экземпляра SitServiceProducts
        /// </summary>
        /// <returns>Коллекцию служебных компонентов Manager</returns>
        public SitServiceProducts Create()
        {
            // All components are built before the service, so the operation service factory
            // receives a fully filled parameter set.
            Parameters parameters = CreateAndFillParameters();

            // The returned service runs the common Synchronize operation. The decorator ties every
            // component held in parameters to this one service, so a caller only needs to stop and
            // dispose it.
            IService managerUpdateService = new ServiceDecorator(CreateOperationServiceFactory(parameters).Create(ManagerConst.SynchronizeOperationName.ToCommonOperationKey()))
            {
                BeforeStop = () =>
                {
                    if (parameters != null)
                    {
                        // Cancelling here signals every component that was given the shared token,
                        // such as the status calculator, before the service stops.
                        parameters.CancellationTokenSource?.Cancel();
                    }
                },
                AfterDispose = () =>
                {
                    if (parameters != null)
                    {
                        // Once the service is disposed, the parameters cancel and dispose the
                        // token source, then dispose the UI facade, both creation repositories,
                        // the force watcher, the items event and the CPU throttling service.
                        parameters.Dispose();
                    }
                }
            };

            // The products carry the same cancellation token source and status calculator that
            // live in parameters, so an outside caller can read status or cancel without reaching
            // into the parameters.
            SitServiceProducts products = new SitServiceProducts(
                managerUpdateService,
                parameters.StatusCalculator,
                parameters.CancellationTokenSource);

            return products;
        }

        /// <summary>
        /// Создание параметров и их заполнение
        /// </summary>
        /// <returns>Параметры</returns>
        private Parameters CreateAndFillParameters()
        {
            // Creation and filling are separate virtual steps, so a derived factory can return a
            // subclass of Parameters and still reuse the base filling chain.
            return FillParameters(CreateParameters());
        }

        /// <summary>
        /// Создание провайдера отображаемого имени операции
        /// </summary>
        /// <returns>Провайдер отображаемого имени операции</returns>
        protected virtual IProvider<OperationKey, string> CreateOperationDisplayNameProvider()
        {
            // Looks up the key's operation name in the static map and falls back to the raw name.
            // For example, a key named ManagerConst.OptimizeDatabaseOperationName yields
            // OptimizeDatabaseDisplayName, while a name missing from the map comes back unchanged.
            // A new provider is made for each caller, but all of them read the same static map.
            return new ProviderFunction<OperationKey, string>(operationKey =>
                GetOperationDisplayNameMap().TryGetValue(
                    operationKey.OperationName,
                    out string displayName) ?
                        displayName :
                        operationKey.OperationName);
        }

        /// <summary>
        /// Создание фабрики сервиса операции
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Фабрика сервиса операции</returns>
        protected virtual IOperationServiceFactory CreateOperationServiceFactory(Parameters parameters)
        {
            // The operation service factory is given the whole parameters object rather than
            // selected members, so it can reach any component filled in FillParameters.
            return new OperationServiceFactory(parameters);
        }

        /// <summary>
        /// Создание параметров
        /// </summary>
        /// <returns>Параметры</returns>
        protected virtual Parameters CreateParameters()
        {
            // Every member starts null and stays so until FillParameters assigns it.
            return new Parameters();
        }

        /// <summary>
        /// Заполнение параметров
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Параметры</returns>
        protected virtual Parameters FillParameters(Parameters parameters)
        {
            // The token source comes first because the status calculator built further down
            // captures its token.
            parameters.CancellationTokenSource =
                CreateCancellationTokenSource(parameters);

            // The delegate must exist before the configuration provider, which receives it as a
            // constructor argument.
            parameters.IsContainerOperationActiveDelegate =
                CreateIsContainerOperationActiveDelegate(parameters);

            // Most later steps read the configuration provider: retention counts, container
            // display names, remote session settings, the collect limit and the calculator's
            // container and item lists.
            parameters.ConfigurationProvider =
                CreateConfigurationProvider(parameters);

            // The path provider must precede the file-backed storages, the session providers and
            // the force watcher, which all take their paths from it.
            parameters.PathProvider =
                CreatePathProvider(parameters);

            // Components that take FileOperators from parameters work with the raw-data operators
            // chosen in the constructor, logging or not.
            parameters.FileOperators =
                fileOperatorsForRawData;

            // The status level storage is needed before the log, because the status registrators
            // created inside GetLog write into it.
            parameters.OperationsStatusLevelStorage =
                GetOperationStatusLevelStorage(parameters);

            // The event is created before the status calculator that is given it, and before the
            // handler subscriptions below that set it.
            parameters.ItemsServicesInitiatedEvent =
                GetItemsServicesInitiatedEvent(parameters);

            // Retention counts depend on the configuration provider. They must exist before
            // GetLog, whose retention executor reads them, and before the message handler that is
            // given them.
            parameters.RetentionCountCachingProvider =
                GetRetentionCountCachingProvider(parameters);

            // The log is built only after the status storage and retention provider it wraps are
            // in place. The UI facade and the force watcher later draw their operation logs from
            // it.
            parameters.Log =
                GetLog(parameters);

            // The impersonation cache must precede the remote sessions provider, which receives
            // it.
            parameters.ImpersonationCache =
                GetImpersonationCache(parameters);

            parameters.OperationsOrderComparer =
                GetOperationsOrderComparer(parameters);

            parameters.ItemDataStorage =
                GetItemDataStorage(parameters);

            parameters.BulkManager =
                GetBulkManager(parameters);

            parameters.OperationsAttemptStorage =
                GetOperationsAttemptStorage(parameters);

            parameters.ZeroSessionSnapshotSynchronizer =
                GetZeroSessionSnapshotSynchronizer(parameters);

            // Container data must exist before the status calculator, which derives item statuses
            // from it.
            parameters.ContainerDataStorage =
                GetContainerDataStorage(parameters);

            // The calculator reads the status storage, the container storage, the items event and
            // the token, all of them assigned above.
            parameters.StatusCalculator =
                GetStatusCalculator(parameters);

            // These root services are the initial operation configuration read by other components
            // through parameters.
            parameters.RootInitialServicesMap =
                GetRootInitialServicesMap(parameters);

            parameters.LocalStorageCollectorSessionsProvider =
                GetLocalStorageCollectorSessionsProvider(parameters);

            parameters.RemoteStorageCollectorSessionsProvider =
                GetRemoteStorageCollectorSessionsProvider(parameters);

            // The collect lock policy is read from parameters inside the item collector creation
            // policy, at the moment each collector is created.
            parameters.CollectLockPolicy =
                CreateCollectLockPolicy(parameters);

            parameters.ItemSnapshotCollectorCreationRepository =
                CreateItemSnaphostCollectorCreationRepository(parameters);

            // One facade tracer is shared by the UI facade and the container UI facade repository,
            // so their traces land in the same context.
            ITracer managerFacadeTracer =
                tracerFactory.GetCommonContextTracer(ManagerConst.ManagerFacadeContext);

            parameters.CommonUIFacade =
                CreateUIFacade(parameters, managerFacadeTracer);

            // The container UI facade repository is built on the common facade, which therefore
            // has to be created first.
            parameters.InternalContainerUIFacadeCreationRepository =
                new ContainerUIFacadeCreationRepository(parameters.CommonUIFacade, managerFacadeTracer);

            // The handler is created before the message handler that receives it, and its events
            // are wired now so that subscriptions exist before any operation runs.
            parameters.InitialContainersServicesStateHandler = new InitialContainersServicesStateHandler();

            // When every initial container has executed its synchronize UI state service,
            // historical sessions in the UI are unlocked.
            parameters.InitialContainersServicesStateHandler.NotifyAllInitialContainersSynchronizeUIStateServicesHaveBeenExecuted +=
                (o, e) => parameters.CommonUIFacade.UnlockHistoricalSessions();

            // These lambdas read OperationForceWatcherService and ItemsServicesInitiatedEvent from
            // parameters when the event fires, not now. The watcher assigned a few steps below is
            // therefore the one started, and forced operations are watched only after all initial
            // item services have run.
            parameters.InitialContainersServicesStateHandler.NotifyAllInitialItemsServicesHaveBeenExecuted +=
                (o, e) => parameters.OperationForceWatcherService.Start();

            // Setting the event is what the status calculator's wait handle depends on; it stays
            // set from then on.
            parameters.InitialContainersServicesStateHandler.NotifyAllInitialItemsServicesHaveBeenExecuted +=
                (o, e) => parameters.ItemsServicesInitiatedEvent.Set();

            // The force watcher and the container components repository both receive this handler,
            // so it is built before them.
            parameters.OperationServiceMessageHandler =
                GetOperationServiceMessageHandler(parameters);

            parameters.OperationForceWatcherService =
                GetOperationForceWatcher(parameters);

            // The abstract database facade policy is resolved once here and captured by the lambda
            // below.
            ICreationPolicy<ContainerKey, IContainerDatabaseFacade> containerDatabaseFacadeCreationPolicy =
                CreateContainerDatabaseFacadeCreationPolicy(parameters);

            // The components repository takes per-container UI facades from the UI facade
            // repository and database facades from the policy on each request. Deleting a
            // container's components also deletes its entry in the UI facade repository.
            parameters.InternalContainerComponentsCreationRepository =
                new ContainerComponentsCreationRepository(
                    parameters.OperationServiceMessageHandler,
                    FunctionCreationPolicy.Create<ContainerKey, IContainerUIFacade>(
                        (ContainerKey key) =>
                        {
                            return parameters.InternalContainerUIFacadeCreationRepository.Get(key);
                        }),
                    FunctionCreationPolicy.Create<ContainerKey, IContainerDatabaseFacade>(
                        (ContainerKey key) =>
                        {
                            return containerDatabaseFacadeCreationPolicy.Create(key);
                        }),
                    (ContainerKey key) =>
                    {
                        parameters.InternalContainerUIFacadeCreationRepository.Delete(key);
                    });

            // The CPU throttling service is created last and depends on no other parameter.
            parameters.CpuThrottlingService =
                CreateCpuThrottlingService();

            return parameters;
        }

        /// <summary>
        /// Создание провайдера источника токена отмены
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Провайдер источника токена отмены</returns>
        private ICancellationTokenSource CreateCancellationTokenSource(Parameters parameters)
        {
            // Each Parameters instance gets a new source, so cancelling one built service does not
            // cancel another service built by the same factory.
            return new CancellationTokenSource();
        }

        /// <summary>
        /// Создание делегата, сообщающего активность операций для контейнера
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Делегат, сообщающего активность операций для контейнера</returns>
        protected virtual Func<OperationKey, ContainerState, bool> CreateIsContainerOperationActiveDelegate(Parameters parameters)
        {
            // Decides from the container state, and in one case the operation name, whether a
            // container's operation counts as active. Failed|Final gives true for every operation.
            // Successful|Final gives true only for the collector synchronize UI state operation.
            // All other states give false. Equals compares the whole flag value, so a state with
            // any extra flag set matches neither branch.
            return
                (operationKey, state) =>
                {
                    if (state.Equals(ContainerState.Failed | ContainerState.Final))
                    {
                        return true;
                    }
                    else if (state.Equals(ContainerState.Successful | ContainerState.Final))
                    {
                        // Example: a container in Successful|Final keeps only
                        // ManagerConst.SynchronizeUIStateCollectorOperationName active.
                        // String.Equals here compares ordinally and is case-sensitive.
                        return operationKey.OperationName.Equals(ManagerConst.SynchronizeUIStateCollectorOperationName);
                    }
                    return false;
                };
        }

        /// <summary>
        /// Создание провайдера конфигурации
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Провайдер конфигурации</returns>
        protected virtual IConfigurationProvider CreateConfigurationProvider(Parameters parameters)
        {
            // The factory receives the lazy config server provider, audit system id, settings
            // tracer, defaults, item configuration converter, activity delegate and item type
            // check. It is created with CancellationToken.None rather than the shared token from
            // parameters.
            return
                new ConfigurationProviderFactory(
                    configServerProvider,
                    AuditedSystemId,
                    tracerFactory.GetCommonContextTracer(ManagerConst.SettingsContext),
                    ConfigurationDefaults,
                    CreateItemConfigurationConverter(parameters),
                    parameters.IsContainerOperationActiveDelegate,
                    checkItemTypeFunc)
                .Create(CancellationToken.None);
        }

        /// <summary>
        /// Получение лога
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Лог</returns>
        protected virtual ILog GetLog(Parameters parameters)
        {
            // The composite combines two sinks: the trace log and the status log. The status log
            // sits behind a retention proxy driven by configured retention counts.
            ILog[] logs = new ILog[]
            {
                GetTraceLog(parameters),
                GetLogRetentionProxy(parameters, GetStatusLog(parameters))
            };

            // CancelLog is the outermost layer around the composite.
            ILog log = new CancelLog(new CompositorLog(logs));

            return log;
        }

        /// <summary>
        /// Получение трейсера
        /// </summary>
        protected virtual ILog GetTraceLog(Parameters parameters)
        {
            // Trace entries go through the shared tracer factory given to the constructor.
            TracerLog log = new TracerLog(tracerFactory);
            return log;
        }

        /// <summary>
        /// Получение лога с ретеншн-проксирующим действием
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Лог</returns>
        protected virtual ILog GetLogRetentionProxy(Parameters parameters, ILog target)
        {
            // Each call builds a new retention executor, so every retention log has its own
            // executor instance.
            IRetentionExecutor<OperationKey> retentionExecutor = GetRetentionExecutor(parameters);
            return new RetentionLog(target, retentionExecutor);
        }

        /// <summary>
        /// Получение запускателя ретеншенов
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Запускатель ретеншенов</returns>
        protected virtual IRetentionExecutor<OperationKey> GetRetentionExecutor(Parameters parameters)
        {
            // A failure during retention execution is only traced at Debug level, with the
            // operation key and the exception.
            Action<OperationKey, Exception> executionRetentionFailedAction =
                (operationKey, exception) =>
                {
                    tracerFactory.GetCommonMainTracer().Debug(string.Format("Exception in Log execution retention on {0}.{1}{2}", operationKey, Environment.NewLine, exception));
                };

            // The count-based core is wrapped in a monitor-locked decorator, so concurrent calls
            // through this executor are serialized.
            return
                new RetentionExecutorThreadSafeDecorator<OperationKey>(
                    new CountRetentionExecutorCore<OperationKey>(parameters.RetentionCountCachingProvider, executionRetentionFailedAction),
                    new MonitorResourceLock());
        }

        /// <summary>
        /// Получение закешированного провайдера количества операций для ретеншенов
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Единица хранения для кеширующего провайдера количества операций для ретеншенов</returns>
        protected virtual CachingProviderProxy<OperationKey, int> GetRetentionCountCachingProvider(Parameters parameters)
        {
            // Configured retention per operation is read from configuration with its defaults. The
            // fallback dictionary holds one entry: 16 for the common UpdateUIStateCommon operation
            // key.
            OperationRetentionProvider operationRetentionProvider = new OperationRetentionProvider(parameters.ConfigurationProvider, ConfigurationDefaults);

            DictionaryProvider<OperationKey, int> defaultProvider = new DictionaryProvider<OperationKey, int>(
                new Dictionary<OperationKey, int>
                {
                    { new CommonOperationKey(ManagerConst.UpdateUIStateCommon), 16}
                });

            // Argument order sets precedence: the configuration-based provider is listed before
            // the fixed defaults.
            IProvider<OperationKey, int> provider = new FirstSuccessfullProviderCompositor<OperationKey, int>(
                operationRetentionProvider,
                defaultProvider);

            // The failure action receives the key, the retention value, whether it was the default
            // and the exception. It only traces them at Debug level.
            Action<OperationKey, int, bool, Exception> operationRetentionFailedAction =
                (operationKey, operationRetention, isDefaultRetention, exception) =>
                {
                    tracerFactory.GetCommonMainTracer().Debug(string.Format("Exception in CachingProviderProxy to get operation retention on {0} {1}, {2}.{3}{4}", operationKey, operationRetention, isDefaultRetention, Environment.NewLine, exception));
                };

            // The caching proxy is shared through parameters by the retention executor and the
            // operation message handler.
            return new CachingProviderProxy<OperationKey, int>(provider, operationRetentionFailedAction);
        }

        /// <summary>
        /// Получение лога выполнения операции
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Лог выполнения операции</returns>
        protected virtual ILog GetStatusLog(Parameters parameters)
        {
            // The status log is fed by three registrator factories and one container policy. They
            // differ in message format and throttling. All except the event factory also write the
            // status level storage.
            IStatusRegistratorFactory operationStatusRegistratorFactory = GetOperationStatusRegistratorFactory(parameters);
            IStatusRegistratorFactory operationStatusRegistratorFactoryWithExtendedMessage = GetOperationStatusRegistratorFactoryWithExtendedMessage(parameters);
            IStatusRegistratorFactory operationEventRegistratorFactory = GetOperationEventRegistratorFactory(parameters);

            StatusLog statusLog = new StatusLog(
                operationStatusRegistratorFactory,
                operationStatusRegistratorFactoryWithExtendedMessage,
                operationEventRegistratorFactory,
                GetContainerStatusRegistratorWithItemStatusRegistratorFactoryCreationPolicy(parameters));

            return statusLog;
        }

        /// <summary>
        /// Получение фабрики реестраторов выполнения операций по операциям
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Фабрика реестраторов выполнения операций по операциям</returns>
        protected virtual IStatusRegistratorFactory GetOperationStatusRegistratorFactory(Parameters parameters)
        {
            IProvider<OperationKey, string> operationDisplayNameProvider = CreateOperationDisplayNameProvider();

            // Event text puts the display name into the first placeholder of the
            // OperationErrorFormat resource and the incoming message into the second.
            Func<string, OperationKey, string> buildEventMessage =
                (message, operationKey) =>
                {
                    string operationMessageFormat = Resources.OperationErrorFormat;
                    string operationMessage = operationDisplayNameProvider.Get(operationKey);

                    return string.Format(operationMessageFormat, operationMessage, message);
                };

            // Errors while obtaining a container display name are traced as errors. Because of the
            // no-throw proxy below, the container key's Id string is used instead.
            Action<Exception> exceptionAction =
                delegate(Exception exception)
                {
                    tracerFactory.GetCommonMainTracer().Error(exception.ToString());
                };

            // Registrations go to the event writer and to the storage-backed registrator factory,
            // so an event message and a stored status level come from the same registration.
            SitEventViewerStatusRegistratorFactory sitEventViewerStatusRegistratorFactory =
                new SitEventViewerStatusRegistratorFactory(
                    SitEventWriter,
                    GetStorageOperationStatusRegistratorFactory(parameters),
                    parameters.ConfigurationProvider.ContainerDisplayNameProvider.AddNoThrowProxy<ContainerKey, string>(key => key.Id.ToString(), exceptionAction),
                    buildEventMessage);

            // The throttling decorator around the event factory is configured with
            // LogThrottlingPeriod from the derived factory.
            return
                new StatusRegistratorFactoryThrottlingDecorator(
                    LogThrottlingPeriod,
                    sitEventViewerStatusRegistratorFactory);
        }

        /// <summary>
        /// Получение фабрики реестраторов выполнения операций по операциям
        /// с расширенным сообщением
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Фабрика реестраторов выполнения операций по операциям
        /// с расширенным сообщением</returns>
        protected virtual IStatusRegistratorFactory GetOperationStatusRegistratorFactoryWithExtendedMessage(Parameters parameters)
        {
            // This wiring is the same as in GetOperationStatusRegistratorFactory except for the
            // ExtendedOperationErrorFormat resource, so a change to the shared parts must be
            // repeated in both.
            IProvider<OperationKey, string> operationDisplayNameProvider = CreateOperationDisplayNameProvider();

            Func<string, OperationKey, string> buildEventMessage =
                (message, operationKey) =>
                {
                    string operationMessageFormat = Resources.ExtendedOperationErrorFormat;
                    string operationMessage = operationDisplayNameProvider.Get(operationKey);

                    return string.Format(operationMessageFormat, operationMessage, message);
                };

            Action<Exception> exceptionAction =
                delegate(Exception exception)
                {
                    tracerFactory.GetCommonMainTracer().Error(exception.ToString());
                };

            SitEventViewerStatusRegistratorFactory sitEventViewerStatusRegistratorFactory =
                new SitEventViewerStatusRegistratorFactory(
                    SitEventWriter,
                    GetStorageOperationStatusRegistratorFactory(parameters),
                    parameters.ConfigurationProvider.ContainerDisplayNameProvider.AddNoThrowProxy<ContainerKey, string>(key => key.Id.ToString(), exceptionAction),
                    buildEventMessage);

            return
                new StatusRegistratorFactoryThrottlingDecorator(
                    LogThrottlingPeriod,
                    sitEventViewerStatusRegistratorFactory);
        }

        /// <summary>
        /// Получение фабрики реестраторов выполнения операций по операциям
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Фабрика реестраторов выполнения операций по операциям</returns>
        protected virtual IStatusRegistratorFactory GetOperationEventRegistratorFactory(Parameters parameters)
        {
            // Unlike the status factories, this one receives no storage registrator factory, so it
            // writes events and does not touch stored status levels.
            IProvider<OperationKey, string> operationDisplayNameProvider = CreateOperationDisplayNameProvider();

            Func<string, OperationKey, string> buildEventMessage =
                (message, operationKey) =>
                {
                    string operationMessageFormat = Resources.OperationErrorFormat;
                    string operationMessage = operationDisplayNameProvider.Get(operationKey);

                    return string.Format(operationMessageFormat, operationMessage, message);
                };

            Action<Exception> exceptionAction =
                delegate(Exception exception)
                {
                    tracerFactory.GetCommonMainTracer().Error(exception.ToString());
                };

            SitEventViewerRegistratorFactory sitEventViewerRegistratorFactory =
                new SitEventViewerRegistratorFactory(
                    SitEventWriter,
                    parameters.ConfigurationProvider.ContainerDisplayNameProvider.AddNoThrowProxy<ContainerKey, string>(key => key.Id.ToString(), exceptionAction),
                    buildEventMessage);

            // Throttling here is per operation, and the decorator takes no period argument.
            return new PerOperationStatusRegistratorFactoryThrottlingDecorator(sitEventViewerRegistratorFactory);
        }

        /// <summary>
        /// Получение порождающей политики фабрик реестраторов выполнения операций для 
        /// элемента выделения порождении фабрики реестраторов выполнения операций для Item
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Порождающая политика фабрик реестраторов выполнения операций для 
        /// элемента выделения порождении фабрики реестраторов выполнения операций для Item</returns>
        protected virtual ICreationPolicy<ContainerOperationKey, Tuple<IStatusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator>>>
            GetContainerStatusRegistratorWithItemStatusRegistratorFactoryCreationPolicy(Parameters parameters)
        {
            // Builds a container-level registrator paired with a policy for item-level
            // registrators. It uses the same message format, fallback naming and storage target as
            // the status factory.
            IProvider<OperationKey, string> operationDisplayNameProvider = CreateOperationDisplayNameProvider();

            Func<string, OperationKey, string> buildEventMessage =
                (message, operationKey) =>
                {
                    string operationMessageFormat = Resources.OperationErrorFormat;
                    string operationMessage = operationDisplayNameProvider.Get(operationKey);

                    return string.Format(operationMessageFormat, operationMessage, message);
                };

            Action<Exception> exceptionAction =
                delegate(Exception exception)
                {
                    tracerFactory.GetCommonMainTracer().Error(exception.ToString());
                };

            ContainerItemStatusRegistratorFactory containerItemStatusRegistratorFactory =
                new ContainerItemStatusRegistratorFactory(
                    SitEventWriter,
                    GetStorageOperationStatusRegistratorFactory(parameters),
                    parameters.ConfigurationProvider.ContainerDisplayNameProvider.AddNoThrowProxy<ContainerKey, string>(key => key.Id.ToString(), exceptionAction),
                    buildEventMessage);

            // Container and item registrations are throttled with the same LogThrottlingPeriod.
            return
                new ContainerItemStatusRegistratorFactoryThrottlingDecorator(
                    LogThrottlingPeriod,
                    containerItemStatusRegistratorFactory);
        }

        /// <summary>
        /// Получение фабрики реестраторов выполнения операций для хранилища
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Фабрика реестраторов выполнения операций для хранилища</returns>
        protected virtual IStatusRegistratorFactory GetStorageOperationStatusRegistratorFactory(Parameters parameters)
        {
            // Each call wraps the one shared status level storage, so every registrator factory
            // writes to the same store.
            return new StorageServiceStatusRegistratorFactory(parameters.OperationsStatusLevelStorage);
        }

        /// <summary>
        /// Получение хранилища статусов операций
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Хранилище статусов операций</returns>
        protected virtual IStorage<OperationKey, StatusLevel> GetOperationStatusLevelStorage(Parameters parameters)
        {
            // Status levels are cached in a file under the status data path and guarded by a
            // monitor lock. A key never stored reads as Successful. Only the key types are
            // registered, since the values are StatusLevel.
            return new StorageThreadSafeDecorator<OperationKey, StatusLevel>(
                    new CachingFileStorage<OperationKey, StatusLevel>(
                        parameters.PathProvider.GetStatusDataPath(),
                        fileOperatorsForReadableData,
                        new Type[]
                        {
                            typeof(Key),
                            typeof(OperationKey),
                            typeof(CommonOperationKey),
                            typeof(ContainerOperationKey),
                            typeof(ItemOperationKey),
                        },
                        FunctionCreationPolicy.Create<OperationKey, StatusLevel>(key => StatusLevel.Successful)),
                    new MonitorResourceLock());
        }

        /// <summary>
        /// Получение события
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Событие</returns>
        protected virtual ManualResetEvent GetItemsServicesInitiatedEvent(Parameters parameters)
        {
            // The event starts unsignaled and is set once all initial item services have run. As a
            // manual-reset event, it stays set until the parameters dispose it.
            return new ManualResetEvent(false);
        }

        /// <summary>
        /// Получение калькулятора статуса
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Калькулятор статуса</returns>
        protected virtual IStatusCalculator GetStatusCalculator(Parameters parameters)
        {
            // The storage state is adapted into a read-only dictionary provider for the
            // calculator.
            IProvider<IReadOnlyDictionary<OperationKey, StatusLevel>> operationsStatusLevelProvider =
                parameters.OperationsStatusLevelStorage.AdaptStorageState();

            IProvider<IReadOnlyDictionary<ContainerKey, ContainerData>> containerDataProvider
                = parameters.ContainerDataStorage.AdaptStorageState();

            // Flattens the zero-session uploaded snapshots of every container into one map from
            // item key to status. For example, two containers with snapshots for items A and B
            // give {A: statusA, B: statusB}. ToDictionary throws ArgumentException if the same
            // item key appears twice, within one container or across two.
            IProvider<Dictionary<ItemKey, StatusLevel>> itemSnapshotCalculatorStatusDictionaryProvider =
                containerDataProvider.Adapt<IReadOnlyDictionary<ContainerKey, ContainerData>, Dictionary<ItemKey, StatusLevel>>(
                    storedContainerData =>
                        storedContainerData.Values
                        .SelectMany(containerData => containerData.ZeroSessionUploadedSnapshotsWithStatus)
                        .ToDictionary(
                            kvpZeroSessionSnapshotStatus => kvpZeroSessionSnapshotStatus.Key.ItemKey,
                            kvpZeroSessionSnapshotStatus => kvpZeroSessionSnapshotStatus.Value));

            // The wait-handle decorator around the calculator is given the items event, a
            // five-minute span and the shared token.
            IStatusCalculator statusCalculator =
                new StatusCalculatorWaitHandleDecorator(
                    new SitStatusCalculator(
                        operationsStatusLevelProvider,
                        itemSnapshotCalculatorStatusDictionaryProvider,
                        parameters.ConfigurationProvider.ContainersProvider,
                        parameters.ConfigurationProvider.ItemsProvider),
                        parameters.ItemsServicesInitiatedEvent,
                        TimeSpan.FromMinutes(5),
                        parameters.CancellationTokenSource.Token);

            return statusCalculator;
        }

        /// <summary>
        /// Получение менеджера имперсонации
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Менеджер имперсонации</returns>
        protected virtual ImpersonationCache GetImpersonationCache(Parameters parameters)
        {
            // The cache has its own monitor lock and is passed to the remote sessions provider.
            return new ImpersonationCache(new MonitorResourceLock());
        }

        /// <summary>
        /// Получение компаратор порядка вызова операций
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Компаратор порядка вызова операций</returns>
        protected virtual IComparer<OperationKey> GetOperationsOrderComparer(Parameters parameters)
        {
            // The operation order uses the comparer singleton exposed by the message handler
            // class.
            return OperationServiceMessageHandler.ServicesComparer.Instance;
        }

        /// <summary>
        /// Получение хранилища данных для Item
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Хранилище данных для Item</returns>
        protected virtual IStorage<ItemKey, ItemData> GetItemDataStorage(Parameters parameters)
        {
            // Item data lives in a monitor-locked caching file storage under the item data path. A
            // missing key yields a new ItemData.Create() value, and values are read with the
            // static known types.
            return
                new StorageThreadSafeDecorator<ItemKey, ItemData>(
                    new CachingFileStorage<ItemKey, ItemData>(
                        parameters.PathProvider.GetItemDataPath(),
                        fileOperatorsForReadableData,
                        knownTypes: GetTypesToRegister(),
                        creationPolicy: FunctionCreationPolicy.Create<ItemKey, ItemData>(key => ItemData.Create())),
                    new MonitorResourceLock());
        }

        /// <summary>
        /// Получение менеджера пакетной загрузки
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Менеджер пакетной загрузки</returns>
        protected virtual IBulkManager<BulkInitContext> GetBulkManager(Parameters parameters)
        {
            // Bulk initialization is reference counted under a monitor lock and traced under a
            // common operation key named BulkManager.
            return new ReferenceCountBulkManager<BulkInitContext>(new MonitorResourceLock(), tracerFactory.GetCommonMainTracer().Decorate("BulkManager".ToCommonOperationKey()));
        }

        /// <summary>
        /// Получение хранилища попыток операций
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Хранилище попыток операций</returns>
        protected virtual IStorage<OperationKey, Attempt> GetOperationsAttemptStorage(Parameters parameters)
        {
            // Attempts go to a throttling caching file under the operation data path with a
            // 10-second saving period. A missing key yields null rather than a default attempt.
            return new StorageThreadSafeDecorator<OperationKey, Attempt>(
                new ThrottlingCachingFileStorage<OperationKey, Attempt>(
                    parameters.PathProvider.GetOperationDataPath(),
                    fileOperatorsForReadableData,
                    knownTypes: GetTypesToRegister(),
                    creationPolicy: FunctionCreationPolicy.Create<OperationKey, Attempt>(key => null),
                    savingPeriod: TimeSpan.FromSeconds(10)),
                    new MonitorResourceLock());
        }

        /// <summary>
        /// Получение синхронизатора снапшотов для нулевой сессии
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Синхронизатор снапшотов для нулевой сессии</returns>
        protected virtual ZeroSessionSnapshotsSynchronizer GetZeroSessionSnapshotSynchronizer(Parameters parameters)
        {
            // The synchronizer takes no dependencies.
            return new ZeroSessionSnapshotsSynchronizer();
        }

        /// <summary>
        /// Получение хранилища данных для контейнера
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Хранилище данных для контейнера</returns>
        protected virtual IStorage<ContainerKey, ContainerData> GetContainerDataStorage(Parameters parameters)
        {
            // Container data follows the item data pattern, with its own path and
            // ContainerData.Create() for missing keys. The status calculator reads this storage
            // for item statuses.
            return
                new StorageThreadSafeDecorator<ContainerKey, ContainerData>(
                    new CachingFileStorage<ContainerKey, ContainerData>(
                        parameters.PathProvider.GetContainerDataPath(),
                        fileOperatorsForReadableData,
                        knownTypes: GetTypesToRegister(),
                        creationPolicy: FunctionCreationPolicy.Create<ContainerKey, ContainerData>(key => ContainerData.Create())),
                    new MonitorResourceLock());
        }

        /// <summary>
        /// Получение словаря операций с исходной конфигурацией корневого класса
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Словарь операций с исходной конфигурацией корневого класса</returns>
        protected virtual IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended> GetRootInitialServicesMap(Parameters parameters)
        {
            // Only the configuration refresh operation is listed. It is enabled, uses the Low
            // thread policy, runs every 10 seconds with the first run forced, has no retries after
            // abort or failure, and has an error handling configuration built with 0.
            return new Dictionary<OperationKey, ServiceConfigurationExtended>()
            {
                {
                    ManagerConst.RefreshConfigurationOperationName.ToCommonOperationKey(),
                    new ServiceConfigurationExtended(
                        enabled: true,
                        threadPolicy: ThreadPolicy.Low,
                        scheduleOptions: new PereodicScheduleOptions(TimeSpan.FromSeconds(10), forceFirst: true),
                        onAbortRetryOptions: NoRetryOptions.Instance,
                        onFailedRetryOptions: NoRetryOptions.Instance,
                        errorHandlingConfiguration: new ErrorHandlingConfiguration(0))
                }
            };
        }

        /// <summary>
        /// Получение провайдера сессий для локального режима
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Провайдер сессий для локального режима</returns>
        protected virtual IRefreshProvider<ICollectorSessionsExtended> GetLocalStorageCollectorSessionsProvider(Parameters parameters)
        {
            // The folder path is asked of the path provider on each Get of this provider, not once
            // at construction.
            IProvider<string> executingFolderPathProvider =
                new ProviderFunction<string>(
                    () =>
                    {
                        return parameters.PathProvider.GetLocalSessionStorageFolderPath();
                    });

            // Local sessions get a per-string monitor lock, the raw-data operators and the
            // readable-data operators.
            LocalSessionsFactory localSessionsFactory =
                new LocalSessionsFactory(
                    executingFolderPathProvider,
                    new MonitorResourceLock<string>(),
                    fileOperatorsForRawData,
                    fileOperatorsForReadableData);

            return localSessionsFactory;
        }

        /// <summary>
        /// Получение провайдера сессий для удаленного режима
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Провайдер сессий для удаленного режима</returns>
        protected virtual IRefreshProvider<ICollectorSessions> GetRemoteStorageCollectorSessionsProvider(Parameters parameters)
        {
            // As with local sessions, the remote folder path is resolved on each Get.
            IProvider<string> executingFolderPathProvider =
                new ProviderFunction<string>(
                    () =>
                    {
                        return parameters.PathProvider.GetRemoteSessionStorageFolderPath();
                    });

            // Remote sessions also receive the remote session settings and the impersonation
            // cache. The settings are wrapped in a proxy that throws an abort operation exception
            // labelled with ConfigurationProviderName.
            RemoteSessionsFactory remoteSessionsFactory =
                new RemoteSessionsFactory(
                    executingFolderPathProvider,
                    parameters.ConfigurationProvider.RemoteSessionsConfigurationProvider.AddThrowingAbortOperationExceptionProxy(Resources.ConfigurationProviderName),
                    new MonitorResourceLock<string>(),
                    fileOperatorsForRawData,
                    fileOperatorsForReadableData,
                    parameters.ImpersonationCache);

            return remoteSessionsFactory;
        }

        /// <summary>
        /// Создание репозитория порождающих политик снапшот-сборщиков для Item 
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Репозиторий порождающих политик снапшот-сборщиков для Item </returns>
        protected virtual ICreationRepository<ItemKey, IItemSnapshotCollector> CreateItemSnaphostCollectorCreationRepository(Parameters parameters)
        {
            // Collectors are created per item key through the creation policy and kept in a map
            // behind a monitor lock. No delete policy is given.
            return
                new CreationRepositoryThreadSafeDecorator<ItemKey, IItemSnapshotCollector>(
                    new CreationRepositoryMap<ItemKey, IItemSnapshotCollector>(
                        CreateItemSnapshotCollectorCreationPolicy(parameters),
                        deletePolicy: null),
                    new MonitorResourceLock());
        }

        /// <summary>
        /// Создание порождающей политики политики блокирования сбора для локального режима
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Порождающая политика политики блокирования сбора для локального режима</returns>
        protected virtual ILockFreePolicy CreateCollectLockPolicy(Parameters parameters)
        {
            // The semaphore is wrapped so that its maximum count comes from a provider adapted
            // from MaximumCollectedItems in the common configuration.
            LockFreeIntrelockedSemaphore lf0 = new LockFreeIntrelockedSemaphore();

            return
                LockFreePolicyMaxCountRefreshDecorator.Create(
                    target: lf0,
                    maxCountProvider: parameters.ConfigurationProvider.CommonConfigurationProvider.Adapt(
                            ac => ac.MaximumCollectedItems));
        }

        /// <summary>
        /// Создание порождающей политики снапшот-сборщика для Item
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Порождающая политика снапшот-сборщика для Item</returns>
        protected virtual ICreationPolicy<ItemKey, IItemSnapshotCollector> CreateItemSnapshotCollectorCreationPolicy(Parameters parameters)
        {
            return
                FunctionCreationPolicy.Create<ItemKey, IItemSnapshotCollector>(
                    itemKey =>
                    {
                        // Each creation builds a new collector core and wraps it with the shared
                        // collect lock policy, a one-minute periodic schedule with false as the
                        // second argument, and the NumberOfCollectedItemsExceeded message. Every
                        // item's collector therefore uses the same lock policy.
                        LockFreeCollectDecorator lockFreeCollectDecorator =
                            new LockFreeCollectDecorator(
                                CreateCollectorCore(parameters),
                                parameters.CollectLockPolicy,
                                new PereodicScheduleOptions(TimeSpan.FromMinutes(1), false),
                                Resources.NumberOfCollectedItemsExceeded);

                        // The storage folder is resolved when the host asks for it. The proxy
                        // below throws an abort operation exception labelled with
                        // PathProviderName.
                        Func<string> getItemSnapshotStoragePath =
                            () =>
                            {
                                return parameters.PathProvider.GetLocalCollectStorageFolderPath();
                            };

                        IProvider<string> itemSnapshotStoragePathProvider = new ProviderFunction<string>(getItemSnapshotStoragePath);

                        // Each host gets a tracer specific to its item key.
                        return new ItemSnapshotCollectorHost(
                            tracerFactory.GetItemMainTracer(itemKey),
                            itemKey,
                            lockFreeCollectDecorator,
                            fileOperatorsForReadableData,
                            itemSnapshotStoragePathProvider
                                .AddThrowingAbortOperationExceptionProxy(Resources.PathProviderName));
                    });
        }

        /// <summary>
        /// Создание провайдера фасада интерфейса пользователя
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <param name="tracer">Трейсер</param>
        protected virtual IUIFacade CreateUIFacade(Parameters parameters, ITracer tracer)
        {
            // This local shadows the field of the same name. The facade receives a logging
            // decorator around the shared lazy provider, tracing with the facade tracer.
            IProvider<IConfigServer> configServerProvider =
                new ConfigServerProviderLoggingDecorator(
                    this.configServerProvider,
                    tracer);

            // Operation logs come from parameters.Log, so GetLog must already have run. UI state,
            // command handling and command execution each get a log keyed by their common
            // operation name.
            IUpdateStatusDateTimeLog commonOperationLog =
                    parameters.Log.UpdateStatusDateTimeLogCreationPolicy.Create(
                        ManagerConst.UpdateUIStateCommon.ToCommonOperationKey());

            ICommandHandlerLog uiSitCommandOperationLog =
                    parameters.Log.CommandHandlerLogCreationPolicy.Create(
                        ManagerConst.HandleUISitCommandOperationName.ToCommonOperationKey());

            ICommandExecutorLog commandExecutorLog =
                    parameters.Log.CommandExecutorLogCreationPolicy.Create(
                        ManagerConst.ExecuteUISitCommandOperationName.ToCommonOperationKey());

            IHistoricalSessionUploadRemoveLog hsUploadRemoveLog =
                    parameters.Log.HistoricalSessionUploadRemoveLogCreationPolicy.Create();

            // The facade gets its own monitor lock along with the audit system id and the logs
            // built above.
            return
                new UIFacade(
                    configServerProvider,
                    AuditedSystemId,
                    new MonitorResourceLock(),
                    hsUploadRemoveLog,
                    commonOperationLog,
                    uiSitCommandOperationLog,
                    commandExecutorLog,
                    tracer);
        }

        /// <summary>
        /// Получение обработчика сообщений для операции
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Обработчик сообщений для операции</returns>
        protected virtual IOperationServiceMessageHandler GetOperationServiceMessageHandler(Parameters parameters)
        {
            // The handler's tracer is decorated with a common key named
            // OperationServiceMessageHandler.
            return new OperationServiceMessageHandler(
                tracerFactory.GetCommonMainTracer().Decorate("OperationServiceMessageHandler".ToCommonOperationKey()),
                parameters.InitialContainersServicesStateHandler,
                parameters.RetentionCountCachingProvider);
        }

        /// <summary>
        /// Получение сервиса наблюдения за актом операции
        /// </summary>
        /// <param name="parameters">Параметры</param>
        /// <returns>Сервис наблюдения за актом операции</returns>
        protected virtual IService GetOperationForceWatcher(Parameters parameters)
        {
            // A client built by GetForceConsumer must be given this same path, and the same audit
            // system id, to share the file and the lock with this watcher.
            String forceFilePath = parameters.PathProvider.GetOperationForcerDataPath();

            IStorage<List<OperationKey>> forcesStorage = GetForceStorage(forceFilePath, fileOperatorsForReadableData);

            // The mutex name depends only on AuditedSystemId, matching the one GetForceConsumer
            // creates for the same id.
            MutexLockPolicy mlp = CreateMutexLockPoslicy(AuditedSystemId);

            // The forcer receives the path, mutex policy, message handler, force storage and a log
            // from parameters.Log.FileOperationForcerLog.
            ServiceDecorator serviceDecorator =
                new ServiceDecorator(
                    new FileOperationForcer(
                        forceFilePath,
                        mlp,
                        parameters.OperationServiceMessageHandler,
                        forcesStorage,
                        parameters.Log.FileOperationForcerLog.Create()));

            // The mutex policy belongs to this service and is disposed only after the forcer has
            // been disposed.
            serviceDecorator.AfterDispose = () => { mlp.Dispose(); };

            return serviceDecorator;
        }

        /// <summary>
        /// Создание сервиса контроля скорости работы ЦП
        /// </summary>
        /// <returns>Сервис контроля скорости работы ЦП</returns>
        protected virtual ICpuThrottlingService CreateCpuThrottlingService()
        {
            // The proxy limits starting of the CPU throttling service with a 15-minute span.
            CpuThrottlingServiceLimitingStartProxy proxy =
                new CpuThrottlingServiceLimitingStartProxy(
                    new CpuThrottlingService(
                        tracerFactory.GetCommonMainTracer()),
                    TimeSpan.FromMinutes(15));

            return proxy;
        }

        /// <summary>
        /// Получение потребителя сигнала акта
        /// </summary>
        /// <returns>Потребитель сигнала акта</returns>
        protected static IDisposableConsumer<List<OperationKey>> GetForceConsumer(string auditSystemId, string forceFilePath)
        {
            // This is the client side of the force file. It creates a mutex policy with the same
            // name as the watcher's for the same audit system id, so both sides lock the same
            // named mutex.
            MutexLockPolicy mlp = CreateMutexLockPoslicy(auditSystemId);

            // The storage is given null file operators, so it uses the plain system operators.
            // Disposing the adapter disposes the mutex policy.
            return new ConsumerDisposableAdapter<List<OperationKey>>(
                new ConsumerThreadSafeDecorator<List<OperationKey>>(
                    new FileOperationForcerClient(
                        GetForceStorage(
                            forceFilePath,
                            null)),
                        mlp),
                () =>
                {
                    mlp.Dispose();
                });
        }

        /// <summary>
        /// Получение хранилища сигнала акта
        /// </summary>
        /// <param name="fileOperators">Файловые операции</param>
        /// <returns>Хранилище сигнала акта</returns>
        private static IStorage<List<OperationKey>> GetForceStorage(
            string forceFilePath,
            IFileOperators fileOperators)
        {
            // Null selects the plain system file operators; the static consumer relies on this
            // because it has no instance operators to pass.
            IFileOperators localFileOperators =
                fileOperators == null ?
                SystemFileOperators.Instance :
                fileOperators;

            // A value that was never stored reads as null rather than as an empty list.
            return new FileStorage<List<OperationKey>>(
                forceFilePath,
                localFileOperators,
                knownTypes: GetTypesToRegister(),
                creationPolicy: FunctionCreationPolicy.Create<List<OperationKey>>(() => null));
        }

        /// <summary>
        /// Создание MutexLockPoslicy
        /// </summary>
        /// <param name="auditSystemId">Идентификатор системы аудита, чтобы разные системы могли работать на одном хосте</param>
        private static MutexLockPolicy CreateMutexLockPoslicy(string auditSystemId)
        {
            // The mutex name is the audit system id followed by a fixed suffix. A watcher and a
            // client with the same id therefore share one named mutex, while ids A and B on the
            // same host give two distinct names.
            return new MutexLockPolicy(auditSystemId + @"_3786704CF97E45AA8F689B1C3E4642AE");
        }

        /// <summary>
        /// Получение регистрируемых типов для десериализации
        /// </summary>
        /// <returns>Регистрируемые типы для десериализации</returns>
        private static List<Type> GetTypesToRegister()
        {
            // Returns the shared static list itself, not a copy, so any change made through it
            // would affect every storage that uses it.
            return typesToRegister;
        }

        /// <summary>
        /// Получение отображаемых имен операций
        /// </summary>
        /// <returns>Отображаемые имен операций</returns>
        private static IDictionary<string, string> GetOperationDisplayNameMap()
        {
            // Returns the shared static map that every display name provider reads.
            return operationDisplayNameMap;
        }

        #endregion
    }
}
