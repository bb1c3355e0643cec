using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Collections.Generic;
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.Consumer.Adapter;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Manager.Data;
using Ellavan.Common.Sit.Manager.OperationService.Common;
using Ellavan.Common.Sit.Manager.OperationService.Container;
using Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession;
using Ellavan.Common.Sit.Manager.OperationService.Item;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Factory;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Provider.Adapter;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Storage.Adapter;

namespace Ellavan.Common.Sit.Manager
{
    // The factory that CreateOperationServiceFactory returns, lost from the tree; written from its
    // caller, the operation names of ManagerConst, the log creation policies of Log.ILog and the
    // constructors of the services in OperationService.
    public abstract partial class BaseSitManagerServiceFactory
    {
        /// <summary>
        /// Builds the operation service named by a key from the filled parameters. The three
        /// synchronize names are the master services: the common root, one per container and one
        /// per item; each starts, stops and configures its children from the configuration, and
        /// creates them through this factory.
        /// </summary>
        protected class OperationServiceFactory : IOperationServiceFactory
        {
            private readonly Parameters parameters;

            public OperationServiceFactory(Parameters parameters)
            {
                this.parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            }

            public IOperationService Create(OperationKey key)
            {
                switch (key)
                {
                    case CommonOperationKey commonKey:
                        return CreateCommon(commonKey);
                    case ContainerOperationKey containerKey:
                        return CreateContainer(containerKey);
                    case ItemOperationKey itemKey:
                        return CreateItem(itemKey);
                    default:
                        throw new NotSupportedException(string.Format("No operation service for {0}.", key));
                }
            }

            private IOperationService CreateCommon(CommonOperationKey key)
            {
                var log = parameters.Log;
                var configuration = parameters.ConfigurationProvider;
                var attempt = AttemptStorage(key);

                switch (key.OperationName)
                {
                    case ManagerConst.SynchronizeOperationName:
                        return new RootMasterOperationService(
                            this,
                            configuration.CommonRootServiceConfigurationProvider,
                            parameters.OperationServiceMessageHandler,
                            AsServiceConfigurations(parameters.RootInitialServicesMap),
                            configuration.CommonServicesConfigurationProvider.Adapt(AsServiceConfigurations),
                            log.RootCommonMasterOperationServiceLogCreationPolicy.Create(key),
                            key,
                            attempt,
                            parameters.OperationsOrderComparer);
                    case ManagerConst.RefreshConfigurationOperationName:
                        return new RefreshConfigurationService(configuration, log.RefreshConfigurationServiceLogCreationPolicy.Create(key), key, attempt);
                    case ManagerConst.RefreshLocalSessionsProviderOperationName:
                        return new RefreshLocalSessionsProviderService(parameters.LocalStorageCollectorSessionsProvider, log.RefreshLocalSessionsProviderServiceLogCreationPolicy.Create(key), key, attempt);
                    case ManagerConst.RefreshRemoteSessionsProviderOperationName:
                        return new RefreshRemoteSessionsProviderService(parameters.RemoteStorageCollectorSessionsProvider, log.RefreshRemoteSessionsProviderServiceLogCreationPolicy.Create(key), key, attempt);
                    case Operations.Common.RefreshCpuThrottlerSettings:
                        return new RefreshCpuThrottlerSettingsService(
                            parameters.CpuThrottlingService,
                            configuration.CommonConfigurationProvider.Adapt(common => common.CpuThrottlingSettings),
                            log.RefreshCpuThrottlerSettingsServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.CleanImpersonationCacheOperationName:
                        return new CleanImpersonationCacheService(parameters.ImpersonationCache, log.CleanImpersonationCacheServiceLogCreationPolicy.Create(key), key, attempt);
                    case ManagerConst.UpdateUIStateCommon:
                        return new UpdateUIStateService(parameters.CommonUIFacade, log.UpdateUIStateServiceLogCreationPolicy.Create(key), key, attempt);
                    case ManagerConst.CleanUnavailableContainersOperationName:
                        return new CleanUnavailableContainersService(
                            key,
                            configuration.ContainersProvider,
                            configuration.ItemsProvider,
                            parameters.LocalStorageCollectorSessionsProvider,
                            attempt,
                            parameters.OperationsAttemptStorage,
                            parameters.ContainerDataStorage,
                            parameters.ItemDataStorage,
                            parameters.OperationsStatusLevelStorage,
                            parameters.IsContainerOperationActiveDelegate,
                            parameters.ZeroSessionSnapshotSynchronizer,
                            parameters.CommonUIFacade,
                            parameters.PathProvider,
                            parameters.FileOperators.Directory,
                            log.CleanUnavailableContainersServiceLogCreationPolicy.Create(key));
                    default:
                        throw new NotSupportedException(string.Format("No operation service for {0}.", key));
                }
            }

            private IOperationService CreateContainer(ContainerOperationKey key)
            {
                var log = parameters.Log;
                var configuration = parameters.ConfigurationProvider;
                var attempt = AttemptStorage(key);
                ContainerKey containerKey = key.ContainerKey;

                IProvider<ContainerConfiguration> containerConfiguration =
                    new ProviderFunction<ContainerConfiguration>(() => configuration.ContainerConfigurationProvider.Get(containerKey));
                IProvider<ICollection<ItemKey>> actualItems =
                    new ProviderFunction<ICollection<ItemKey>>(() => configuration.ItemsProvider.Get(containerKey));
                IProvider<IZeroSession> zeroSession = parameters.LocalStorageCollectorSessionsProvider.AdaptZeroSession(containerKey);
                IStorage<ContainerData> containerData = parameters.ContainerDataStorage.AdaptContext(containerKey);

                switch (key.OperationName)
                {
                    case ManagerConst.SynchronizeUIStateOperationName:
                        return new MasterOperationService(
                            this,
                            parameters.OperationServiceMessageHandler,
                            new ProviderFunction<IReadOnlyDictionary<OperationKey, ServiceConfiguration>>(
                                () => AsServiceConfigurations(configuration.ContainerServicesConfigurationProvider.Get(containerKey))),
                            log.ContainerMasterOperationServiceLogCreationPolicy.Create(key),
                            key,
                            attempt,
                            parameters.OperationsOrderComparer);
                    case ManagerConst.InitiateCollectionOperationName:
                        return new InitiateCollectionService(
                            containerKey,
                            new ConsumerStorageAdapter<DateTime, ContainerData>(containerData, (data, initiated) => data.SetLastCollectionInitiated(initiated)),
                            actualItems,
                            parameters.OperationServiceMessageHandler,
                            log.InitiateCollectionServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.InitiateCollectionForFailedItemsOperationName:
                        return new InitiateCollectionForFailedItemsService(containerKey, parameters.OperationsStatusLevelStorage, log.InitiateCollectionForFailedItemsServiceLogCreationPolicy.Create(key), key, attempt);
                    case ManagerConst.CheckDatabaseAvailabilityOperationName:
                        return new CheckDatabaseAvailabilityService(parameters.ContainerDatabaseFacadeRepository.Get(containerKey), log.CheckDatabaseAvailabilityServiceLogCreationPolicy.Create(key), key, attempt);
                    case ManagerConst.UploadZeroSessionToDatabaseOperationName:
                        return new UploadZeroSessionToDatabaseService(
                            containerConfiguration.Adapt(container => container.SnapshotDatabaseZeroSessionLifeTime),
                            zeroSession,
                            actualItems,
                            parameters.ZeroSessionSnapshotSynchronizer,
                            DatabaseFacade(containerKey),
                            log.UploadZeroSessionToDatabaseServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.CreateHistoricalSessionOperationName:
                        return new CreateHistoricalSessionOnLocalStorageService(
                            containerConfiguration.Adapt(container => container.SnapshotHistoricalSessionLifeTime),
                            actualItems,
                            parameters.ZeroSessionSnapshotSynchronizer,
                            parameters.LocalStorageCollectorSessionsProvider.AdaptContainerSession(containerKey),
                            new StorageConverterAdapter<ContainerData, IList<HistoricalSessionSnapshotKey>>(
                                containerData,
                                data => data.LastCreatedHistoricalSessionSnapshots,
                                (data, snapshots) => data.SetLastCreatedHistoricalSessionSnapshots(snapshots)),
                            log.CreateHistoricalSessionOnLocalStorageServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.UploadHistoricalSessionOnRemoteStorageOperationName:
                        return new UploadHistoricalSessionOnRemoteStorageService(
                            parameters.LocalStorageCollectorSessionsProvider.AdaptContainerSession(containerKey),
                            parameters.RemoteStorageCollectorSessionsProvider.AdaptContainerSession(containerKey),
                            log.UploadHistoricalSessionOnRemoteStorageServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.OptimizeDatabaseOperationName:
                        return new OptimizeDatabaseOperationService(DatabaseFacade(containerKey), log.OptimizeDatabaseLogCreationPolicy.Create(key), key, attempt);
                    case ManagerConst.SynchronizeUIStateCollectorOperationName:
                        return new SynchronizeUIStateOperationService(
                            parameters.ContainerUIFacadeCreationRepository.Get(containerKey),
                            parameters.RemoteStorageCollectorSessionsProvider.AdaptContainerSession(containerKey),
                            DatabaseFacade(containerKey),
                            log.SynchronizeUIStateOperationServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.RemoveExpiredHistoricalSessionsOperationName:
                        return new RemoveExpiredHistoricalSessionsService(
                            containerConfiguration.Adapt(container => container.HistoricalSessionLifetimeMonths),
                            parameters.LocalStorageCollectorSessionsProvider.AdaptContainerSession(containerKey),
                            log.RemoveExpiredLocalHistoricalSessionsServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.RemoveExpiredHistoricalSessionsRetryOperationName:
                        return new RemoveExpiredHistoricalSessionsService(
                            containerConfiguration.Adapt(container => container.HistoricalSessionLifetimeMonths),
                            parameters.RemoteStorageCollectorSessionsProvider.AdaptContainerSession(containerKey),
                            log.RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.CleanZeroSessionOperationName:
                        return new RemoveDublicatedSnapshotsFromZeroSessionOperationService(
                            zeroSession,
                            parameters.ZeroSessionSnapshotSynchronizer,
                            log.RemoveDublicatedSnapshotsFromZeroSessionOperationServiceCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.CleanSnapshotUploadedStateOperationName:
                        return new RemoveExpiredSnapshotsFromZeroSessionService(
                            zeroSession,
                            containerConfiguration.Adapt(container => container.SnapshotZeroSessionLifeTime),
                            parameters.ZeroSessionSnapshotSynchronizer,
                            log.RemoveExpiredSnapshotsFromZeroSessionServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.CleanSnapshotUploadedStateFolderResolverOperationName:
                        return new RemoveDeletedItemsSnapshotsFromZeroSessionService(
                            zeroSession,
                            actualItems,
                            parameters.ZeroSessionSnapshotSynchronizer,
                            log.RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    default:
                        throw new NotSupportedException(string.Format("No operation service for {0}.", key));
                }
            }

            private IOperationService CreateItem(ItemOperationKey key)
            {
                var log = parameters.Log;
                var configuration = parameters.ConfigurationProvider;
                var attempt = AttemptStorage(key);
                ItemKey itemKey = key.ItemKey;

                IProvider<ItemConfiguration> itemConfiguration =
                    new ProviderFunction<ItemConfiguration>(() => configuration.ItemConfigurationProvider.Get(itemKey));
                IStorage<ItemData> itemData = parameters.ItemDataStorage.AdaptContext(itemKey);

                switch (key.OperationName)
                {
                    case ManagerConst.SynchronizeZeroSessionSnapshotSynchronizerOperationName:
                        return new MasterOperationService(
                            this,
                            parameters.OperationServiceMessageHandler,
                            new ProviderFunction<IReadOnlyDictionary<OperationKey, ServiceConfiguration>>(
                                () => AsServiceConfigurations(configuration.ItemServicesConfigurationProvider.Get(itemKey))),
                            log.ItemMasterOperationServiceLogCreationPolicy.Create(key),
                            key,
                            attempt,
                            parameters.OperationsOrderComparer);
                    case ManagerConst.CollectSnapshotOperationName:
                        return new CollectSnapshotService(
                            parameters.ItemSnapshotCollectorCreationRepository.Get(itemKey),
                            new ConsumerStorageAdapter<DateTime, ItemData>(itemData, (data, started) => data.SetLastCollectStartDateTime(started)),
                            itemConfiguration.Adapt(item => item.CollectConfiguration),
                            log.CollectSnapshotServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.ForceInitialCollectOperationName:
                        return new ForceInitialCollectIfRequiredService(
                            itemKey,
                            new ProviderStorageAdapter<DateTime, ItemData>(itemData, data => data.LastCollectStartDateTime),
                            log.ForceInitialCollectIfRequiredServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.CleanSnapshotCollectorOperationName:
                        return new CleanSnapshotCollectorService(
                            parameters.ItemSnapshotCollectorCreationRepository.Get(itemKey),
                            itemConfiguration.Adapt(item => item.CleanCollectorConfiguration),
                            log.CleanSnapshotCollectorServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    case ManagerConst.UploadSnapshotToZeroSessionOperationName:
                        return new UploadSnapshotToZeroSessionsService(
                            itemKey,
                            parameters.LocalStorageCollectorSessionsProvider.AdaptZeroSession(itemKey.Container),
                            parameters.ItemSnapshotCollectorCreationRepository.Get(itemKey),
                            parameters.ZeroSessionSnapshotSynchronizer,
                            log.UploadSnapshotToZeroSessionsServiceLogCreationPolicy.Create(key),
                            key,
                            attempt);
                    default:
                        throw new NotSupportedException(string.Format("No operation service for {0}.", key));
                }
            }

            /// <summary>
            /// The attempt of one operation, kept in the shared attempt storage under its key.
            /// </summary>
            private IStorage<Attempt> AttemptStorage(OperationKey key)
            {
                return parameters.OperationsAttemptStorage.AdaptContext(key);
            }

            /// <summary>
            /// The container's database facade, handed out by the components repository; a failing
            /// facade ends the operation with an abort, and the service token cancels it.
            /// </summary>
            private IProvider<IContainerDatabaseFacade> DatabaseFacade(ContainerKey containerKey)
            {
                return parameters.ContainerDatabaseFacadeRepository.Get(containerKey)
                    .AddThrowingAbortOperationExceptionProvider(parameters.CancellationTokenSource.Token);
            }

            private static IReadOnlyDictionary<OperationKey, ServiceConfiguration> AsServiceConfigurations(
                IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended> configurations)
            {
                return configurations == null ?
                    null :
                    new ReadOnlyDictionaryCovarianceAdapter<OperationKey, ServiceConfigurationExtended, ServiceConfiguration>(configurations);
            }
        }
    }
}
