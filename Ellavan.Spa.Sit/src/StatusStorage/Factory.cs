/*
 * Builds the status storage objects for the host status file and for collect status files,
 * wrapping them in decorators that serialize access through a shared lock. All host-status objects
 * share one static lock, and all collect-status objects share another, so readers and writers
 * built by separate calls still exclude each other within the process. Host status accessors are
 * also wrapped in a level-calculating decorator, while collect status accessors are the plain file
 * accessor.
 */
using System;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.StorageAccessors;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.StatusStorage.Decorator;
using Ellavan.Spa.Common.Sit.StatusStorage.Entity;
using Ellavan.Spa.Common.Sit.StatusStorage.Holder;
using Ellavan.Spa.Common.Storage;
using static Ellavan.Spa.Common.Utils;

namespace Ellavan.Spa.Sit.StatusStorage
{
    public static class Factory
    {
        /// <summary>
        /// One instance for the whole process; GetHostLockPolicy always returns this object, so
        /// every host status object built here locks on the same policy.
        /// </summary>
        private static readonly ILockPolicy _hostLockPolicy = new MonitorResourceLock();
        /// <summary>
        /// A single lock covers every collect status file path, so collect status objects for
        /// different files still serialize against each other.
        /// </summary>
        private static readonly ILockPolicy _collectLockPolicy = new MonitorResourceLock();

        public static IContextStorage<string, LogEventLevel> GetContainerSitMailEventLevelStorage(IProductInfo productInfo)
        {
            // Each call creates a new storage and accessor, but all of them share the host lock.
            return new ThreadSafeContextStorageDecorator<string, LogEventLevel>(new MailContainerLevelStorage(GetStatusStorageAccessor(productInfo)), GetHostLockPolicy());
        }

        // For 172 (ServiceHostProxy): the SIT levels of a container and of its items, read from the
        // host status file under the host lock.
        public static IContextProvider<string, LogEventLevel> GetContainerEventLevelProvider(IProductInfo productInfo)
        {
            return new Provider.ContainerStatusProvider(GetCommonStatusProvider(productInfo));
        }

        public static IContextProvider<string, System.Collections.Generic.Dictionary<HostItemKey, LogEventLevel>> GetContainerItemsEventLevelsProvider(IProductInfo productInfo)
        {
            return new Provider.ItemsStatusProvider(GetCommonStatusProvider(productInfo));
        }

        private static IProvider<CommonStatus> GetCommonStatusProvider(IProductInfo productInfo)
        {
            var accessor = GetStatusStorageAccessor(productInfo);
            // The read runs under the host lock each time Get is called, not once at construction,
            // so the providers see the file as it is at that moment.
            return new Ellavan.Common.Sit.Provider.ProviderFunction<CommonStatus>(() => ExecuteWithLock(GetHostLockPolicy(), () => accessor.Get()));
        }

        internal static ICommonStatus GetCommonStatus(IProductInfo productInfo, TimeSpan collectionInterval, IStateInTimeLogEventFactory logFactory, IDataSetWriter<LogEventInfo> dataSetWriter, IContextCreationPolicy<IDataSetWriter<LogEventInfo>, string> policy, IContextCreationPolicy<IDataSetWriter<LogEventInfo>, HostItemKey> hostPolicy)
        {
            // The same host lock that the providers use is passed here, so writes through this
            // object and reads through the providers exclude each other.
            return new CommonStatusLockPolicyDecorator(
                new CommonStatusClientStorageAccessor(
                    GetStatusStorageAccessor(productInfo),
                    collectionInterval,
                    logFactory,
                    dataSetWriter,
                    policy,
                    hostPolicy),
                GetHostLockPolicy());
        }

        private static IStorageAccessor<CommonStatus> GetStatusStorageAccessor(IProductInfo productInfo)
        {
            // The file name comes from the product info, so calls with the same product info reach
            // the same host status file.
            return new StatusAccessorLevelCalculateDecorator(
                Common.Core.StorageAccessors.Factory
                    .GetFileStorageAccessor<CommonStatus>(
                            ProductConfigurationHelper.GetHostSitStatusFileName(
                                productInfo)));
        }

        private static ILockPolicy GetHostLockPolicy()
        {
            return _hostLockPolicy;
        }

        public static IHolder<TimeSpan> GetCollectStatusActualPeriodHolder(string collectStatusFile)
        {
            // Each call builds a new accessor for the given file, but it is guarded by the one
            // shared collect lock.
            return new HolderLockPolicyDecorator<TimeSpan>(new CollectStatusActualPeriodHolder(Factory.GetCollectStatusStorageAccessor(collectStatusFile)), Factory.GetCollectLockPolicy());
        }

        public static IProvider<LogEventLevel> GetCollectStatusLevelProvider(string collectStatusFile)
        {
            return new ProviderThreadSafeDecorator<LogEventLevel>(new Provider.CollectStatusProvider(Factory.GetCollectStatusStorageAccessor(collectStatusFile)), Factory.GetCollectLockPolicy());
        }

        public static ICollectStatus GetCollectStatus(string collectStatusFile, IDataSetWriter<LogEventInfo> logEventWriter, IStateInTimeCollectLogEventFactory logFactory)
        {
            // The collect status accessor is wrapped in a decorator that receives the shared
            // collect lock, the same one used by the holder and provider above.
            return new CollectStatusLockPolicyDecorator(
                new CollectStatusStorageAccessor(
                    GetCollectStatusStorageAccessor(collectStatusFile),
                    logEventWriter,
                    logFactory),
                GetCollectLockPolicy());
        }

        private static IStorageAccessor<CollectStatus> GetCollectStatusStorageAccessor(string collectStatusFile)
        {
            // Unlike the host accessor, this one has no level-calculating decorator.
            return Common.Core.StorageAccessors.Factory.GetFileStorageAccessor<CollectStatus>(collectStatusFile);
        }

        private static ILockPolicy GetCollectLockPolicy()
        {
            return _collectLockPolicy;
        }
    }
}
