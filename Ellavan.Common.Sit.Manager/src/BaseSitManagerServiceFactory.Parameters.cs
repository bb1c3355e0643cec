using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Collect;
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.CpuThrottling;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.CreationRepository;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Database.Bulk;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockFreePolicy;
using Ellavan.Common.Sit.Manager.Collect;
using Ellavan.Common.Sit.Manager.Configuration;
using Ellavan.Common.Sit.Manager.CreationRepository;
using Ellavan.Common.Sit.Manager.Data;
using Ellavan.Common.Sit.Manager.Log;
using Ellavan.Common.Sit.Manager.Messaging.Handler;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Messaging.Handler;
using Ellavan.Common.Sit.RefreshableProvider;
using Ellavan.Common.Sit.Service;
using Ellavan.Common.Sit.Sessions.CollectorSessions;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Status;
using Ellavan.Common.Sit.Status.Calculator;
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
using Ellavan.Common.Sit.Sessions;

using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Provider.Proxy;
using Ellavan.Common.Sit.Storage.Proxy.Provider;
using Ellavan.Common.DataPathResolver;

namespace Ellavan.Common.Sit.Manager
{
    /// <summary>
    /// Класс абстрактной фабрики для создания служебного сервиса Manager
    /// </summary>
    public abstract partial class BaseSitManagerServiceFactory
    {
        /// <summary>
        /// Базовый класс параметров <see cref="BaseSitManagerServiceFactory"/>
        /// </summary>
        protected class Parameters : IParameters, IDisposable
        {
            /// <summary>
            /// Очередность вызова операции
            /// </summary>
            private IComparer<OperationKey> operationsOrderComparer;

            /// <summary>
            /// Хранилище попыток операции
            /// </summary>
            private IStorage<OperationKey, Attempt> operationAttemptStorage;

            /// <summary>
            /// Обработчик сообщений для операции
            /// </summary>
            private IOperationServiceMessageHandler operationServiceMessageHandler;

            /// <summary>
            /// Делегат, сообщающего активность операций для контейнера
            /// </summary>
            private Func<OperationKey, ContainerState, bool> isContainerOperationActiveDelegate;

            /// <summary>
            /// Словарь сответствий Key и конфигурации, в котором при инициализации заполняются сервисы, считанных из файлов конфигурации,
            /// необходимые для выполнения.
            /// </summary>
            private IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended> rootInitialServicesMap;

            /// <summary>
            /// Логи
            /// </summary>
            private ILog log;

            /// <summary>
            /// Путь провайдер
            /// </summary>
            private IPathProvider pathProvider;

            /// <summary>
            /// Файловые операции
            /// </summary>
            private IFileOperators fileOperators;

            /// <summary>
            /// Менеджер имперсонации
            /// </summary>
            private ImpersonationCache impersonationCache;

            /// <summary>
            /// Сервис контроля скорости работы ЦП
            /// </summary>
            private ICpuThrottlingService cpuThrottlingService;

            /// <summary>
            /// Провайдер конфигурации
            /// </summary>
            private IConfigurationProvider configurationProvider;

            /// <summary>
            /// Источник токена отмены
            /// </summary>
            private ICancellationTokenSource cancellationTokenSource;

            /// <summary>
            /// Хранилище данных для Item
            /// </summary>
            private IStorage<ItemKey, ItemData> itemDataStorage;

            /// <summary>
            /// Менеджер пакетной загрузки
            /// </summary>
            private IBulkManager<BulkInitContext> bulkManager;

            /// <summary>
            /// Хранилище данных для Item
            /// </summary>
            private IStorage<ContainerKey, ContainerData> containerDataStorage;

            /// <summary>
            /// Хранилище статуса операций
            /// </summary>
            private IStorage<OperationKey, StatusLevel> operationsStatusLevelStorage;

            /// <summary>
            /// Синхронизатор снапшотов для нулевой сессии
            /// </summary>
            private ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotSynchronizer;

            /// <summary>
            /// Провайдер сессий для удаленного режима
            /// </summary>
            private IRefreshProvider<ICollectorSessions> remoteStorageCollectorSessionsProvider;

            /// <summary>
            /// Кеширующий провайдер количества операций для ретеншенов
            /// </summary>
            private CachingProviderProxy<OperationKey, int> retentionCountCachingProvider;

            /// <summary>
            /// Провайдер сессий для локального режима
            /// </summary>
            private IRefreshProvider<ICollectorSessionsExtended> localStorageCollectorSessionsProvider;

            /// <summary>
            /// Фасад интерфейса пользователя
            /// </summary>
            private IUIFacade commonUIFacade;

            /// <summary>
            /// Репозиторий порождения фасадов интерфейса пользователя для контейнера
            /// </summary>
            private ContainerUIFacadeCreationRepository internalContainerUIFacadeCreationRepository;

            /// <summary>
            /// Репозиторий порождающих политик снапшот-сборщиков для Item
            /// </summary>
            private ICreationRepository<ItemKey, IItemSnapshotCollector> itemSnapshotCollectorCreationRepository;

            /// <summary>
            /// Сервис наблюдения за актом операции
            /// </summary>
            private IService operationForceWatcherService;

            /// <summary>
            /// Политика блокирование сбора для локального режима
            /// </summary>
            private ILockFreePolicy collectLockPolicy;

            /// <summary>
            /// Событие, регистрирующее окончание инициализации компонентами Item
            /// </summary>
            private ManualResetEvent itemsServicesInitiatedEvent;

            /// <summary>
            /// Калькулятор статуса
            /// </summary>
            private IStatusCalculator statusCalculator;

            /// <summary>
            /// Обработчик событий инициализации служебных компонентов
            /// </summary>
            private InitialContainersServicesStateHandler initialContainersServicesStateHandler;

            /// <summary>
            /// Репозиторий порождения фасадов фассетов для контейнера
            /// </summary>
            private ContainerComponentsCreationRepository internalContainerComponentsCreationRepository;

            /// <summary>
            /// Очередность вызова операции
            /// </summary>
            public IComparer<OperationKey> OperationsOrderComparer
            {
                get
                {
                    return operationsOrderComparer;
                }
                set
                {
                    operationsOrderComparer = value;
                }
            }

            /// <summary>
            /// Хранилище попыток операции
            /// </summary>
            public IStorage<OperationKey, Attempt> OperationsAttemptStorage
            {
                get
                {
                    return operationAttemptStorage;
                }
                set
                {
                    operationAttemptStorage = value;
                }
            }

            /// <summary>
            /// Обработчик сообщений для операции
            /// </summary>
            public IOperationServiceMessageHandler OperationServiceMessageHandler
            {
                get
                {
                    return operationServiceMessageHandler;
                }
                set
                {
                    operationServiceMessageHandler = value;
                }
            }

            /// <summary>
            /// Делегат, сообщающего активность операций для контейнера
            /// </summary>
            public Func<OperationKey, ContainerState, bool> IsContainerOperationActiveDelegate
            {
                get
                {
                    return isContainerOperationActiveDelegate;
                }
                set
                {
                    isContainerOperationActiveDelegate = value;
                }
            }

            /// <summary>
            /// Словарь сответствий Key и конфигурации, в котором при инициализации заполняются сервисы, считанных из файлов конфигурации,
            /// необходимые для выполнения.
            /// </summary>
            public IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended> RootInitialServicesMap
            {
                get
                {
                    return rootInitialServicesMap;
                }
                set
                {
                    rootInitialServicesMap = value;
                }
            }

            /// <summary>
            /// Путь провайдер
            /// </summary>
            public IPathProvider PathProvider
            {
                get
                {
                    return pathProvider;
                }
                set
                {
                    pathProvider = value;
                }
            }

            /// <summary>
            /// Файловые операции
            /// </summary>
            public IFileOperators FileOperators
            {
                get
                {
                    return fileOperators;
                }
                set
                {
                    fileOperators = value;
                }
            }

            /// <summary>
            /// Логи
            /// </summary>
            public ILog Log
            {
                get
                {
                    return log;
                }
                set
                {
                    log = value;
                }
            }

            /// <summary>
            /// Менеджер имперсонации
            /// </summary>
            public ImpersonationCache ImpersonationCache
            {
                get
                {
                    return impersonationCache;
                }
                set
                {
                    impersonationCache = value;
                }
            }

            /// <summary>
            /// Сервис контроля скорости работы ЦП
            /// </summary>
            public ICpuThrottlingService CpuThrottlingService
            {
                get
                {
                    return cpuThrottlingService;
                }
                set
                {
                    cpuThrottlingService = value;
                }
            }

            /// <summary>
            /// Провайдер конфигурации
            /// </summary>
            public IConfigurationProvider ConfigurationProvider
            {
                get
                {
                    return configurationProvider;
                }
                set
                {
                    configurationProvider = value;
                }
            }

            /// <summary>
            /// Провайдер источника токена отмены
            /// </summary>
            public ICancellationTokenSource CancellationTokenSource
            {
                get
                {
                    return cancellationTokenSource;
                }
                set
                {
                    cancellationTokenSource = value;
                }
            }

            /// <summary>
            /// Провайдер данных для Item
            /// </summary>
            public IStorage<ItemKey, ItemData> ItemDataStorage
            {
                get
                {
                    return itemDataStorage;
                }
                set
                {
                    itemDataStorage = value;
                }
            }

            /// <summary>
            /// Менеджер пакетной загрузки
            /// </summary>
            public IBulkManager<BulkInitContext> BulkManager
            {
                get
                {
                    return bulkManager;
                }
                set
                {
                    bulkManager = value;
                }
            }

            /// <summary>
            /// Провайдер данных для Container
            /// </summary>
            public IStorage<ContainerKey, ContainerData> ContainerDataStorage
            {
                get
                {
                    return containerDataStorage;
                }
                set
                {
                    containerDataStorage = value;
                }
            }

            /// <summary>
            /// Хранилище статусов операций
            /// </summary>
            public IStorage<OperationKey, StatusLevel> OperationsStatusLevelStorage
            {
                get
                {
                    return operationsStatusLevelStorage;
                }

                set
                {
                    operationsStatusLevelStorage = value;
                }
            }

            /// <summary>
            /// Синхронизатор снапшотов для нулевой сессии
            /// </summary>
            public ZeroSessionSnapshotsSynchronizer ZeroSessionSnapshotSynchronizer
            {
                get
                {
                    return zeroSessionSnapshotSynchronizer;
                }

                set
                {
                    zeroSessionSnapshotSynchronizer = value;
                }
            }

            /// <summary>
            /// Провайдер сессий для удаленного режима
            /// </summary>
            public IRefreshProvider<ICollectorSessions> RemoteStorageCollectorSessionsProvider
            {
                get
                {
                    return remoteStorageCollectorSessionsProvider;
                }
                set
                {
                    remoteStorageCollectorSessionsProvider = value;
                }
            }

            /// <summary>
            /// Кеширующий провайдер для количества операция для ретеншенов
            /// </summary>
            public CachingProviderProxy<OperationKey, int> RetentionCountCachingProvider
            {
                get
                {
                    return retentionCountCachingProvider;
                }
                set
                {
                    retentionCountCachingProvider = value;
                }
            }

            /// <summary>
            /// Провайдер сессий для локального режима
            /// </summary>
            public IRefreshProvider<ICollectorSessionsExtended> LocalStorageCollectorSessionsProvider
            {
                get
                {
                    return localStorageCollectorSessionsProvider;
                }
                set
                {
                    localStorageCollectorSessionsProvider = value;
                }
            }

            /// <summary>
            /// Провайдер фасада интерфейса пользователя
            /// </summary>
            public IUIFacade CommonUIFacade
            {
                get
                {
                    return commonUIFacade;
                }
                set
                {
                    commonUIFacade = value;
                }
            }

            /// <summary>
            /// Репозиторий порождающих политик снапшот-сборщиков для Item
            /// </summary>
            public ICreationRepository<ItemKey, IItemSnapshotCollector> ItemSnapshotCollectorCreationRepository
            {
                get
                {
                    return itemSnapshotCollectorCreationRepository;
                }
                set
                {
                    itemSnapshotCollectorCreationRepository = value;
                }
            }

            /// <summary>
            /// Репозиторий фабрик фасадов фассетов
            /// </summary>
            public ICreationRepository<ContainerKey, IContainerUIFacade> ContainerUIFacadeCreationRepository
            {
                // Both repository views return the one components repository; they are null until
                // FillParameters assigns it.
                get
                {
                    return internalContainerComponentsCreationRepository;
                }
            }

            /// <summary>
            /// Репозиторий порождения фабрик фасадов фассетов для контейнера
            /// </summary>
            public ICreationRepository<ContainerKey, IContainerDatabaseFacade> ContainerDatabaseFacadeRepository
            {
                get
                {
                    return internalContainerComponentsCreationRepository;
                }
            }

            /// <summary>
            /// Сервис наблюдения за актом операции
            /// </summary>
            internal IService OperationForceWatcherService
            {
                get
                {
                    return operationForceWatcherService;
                }
                set
                {
                    operationForceWatcherService = value;
                }
            }

            /// <summary>
            /// Политика блокирование сбора для локального режима
            /// </summary>
            internal ILockFreePolicy CollectLockPolicy
            {
                get
                {
                    return collectLockPolicy;
                }
                set
                {
                    collectLockPolicy = value;
                }
            }

            /// <summary>
            /// Событие, регистрирующее окончание инициализации компонентами Item
            /// </summary>
            internal ManualResetEvent ItemsServicesInitiatedEvent
            {
                get
                {
                    return itemsServicesInitiatedEvent;
                }
                set
                {
                    itemsServicesInitiatedEvent = value;
                }
            }

            /// <summary>
            /// Калькулятор статуса
            /// </summary>
            internal IStatusCalculator StatusCalculator
            {
                get
                {
                    return statusCalculator;
                }
                set
                {
                    statusCalculator = value;
                }
            }

            /// <summary>
            /// Обработчик событий инициализации служебных компонентов
            /// </summary>
            internal InitialContainersServicesStateHandler InitialContainersServicesStateHandler
            {
                get
                {
                    return initialContainersServicesStateHandler;
                }
                set
                {
                    initialContainersServicesStateHandler = value;
                }
            }

            /// <summary>
            /// Репозиторий порождения фасадов интерфейса пользователя для контейнера
            /// </summary>
            internal ContainerUIFacadeCreationRepository InternalContainerUIFacadeCreationRepository
            {
                get
                {
                    return internalContainerUIFacadeCreationRepository;
                }
                set
                {
                    internalContainerUIFacadeCreationRepository = value;
                }
            }

            /// <summary>
            /// Репозиторий фабрик фасадов фассетов для контейнера
            /// </summary>
            internal ContainerComponentsCreationRepository InternalContainerComponentsCreationRepository
            {
                get
                {
                    return internalContainerComponentsCreationRepository;
                }
                set
                {
                    internalContainerComponentsCreationRepository = value;
                }
            }

            /// <summary>
            /// Освобождение ресурсов
            /// </summary>
            public virtual void Dispose()
            {
                // Cancellation comes before disposing the token source and the components, so
                // running work stops before what it uses is torn down.
                CancellationTokenSource.Cancel();
                CancellationTokenSource.Dispose();

                CommonUIFacade?.Dispose();
                InternalContainerUIFacadeCreationRepository?.Dispose();
                InternalContainerComponentsCreationRepository?.Dispose();
                // The watcher, token source and event are not null checked; Dispose throws if
                // filling stopped before they were assigned.
                OperationForceWatcherService.Dispose();

                // The items initiated event is disposed after the components that can still set
                // it.
                ItemsServicesInitiatedEvent.Dispose();
                CpuThrottlingService?.Dispose();
            }
        }
    }
}
