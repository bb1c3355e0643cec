/*
 * Coordinates three kinds of per-item collection for a set of host items: SIT snapshots, AIC
 * snapshots and usage statistics. UpdateConfiguration keeps an item-to-configuration map, starts
 * enabled kinds on new items, and cancels all three kinds for items that drop out of the map.
 * Every public method runs under the shared lock policy, and each public collect method first
 * checks that the license is neither expired nor unavailable. A collect resolves the item's
 * configuration from that map plus the common configuration, then hands a delegate to the matching
 * task executor. The delegate records progress in a per-item status object and raises a finished
 * event with the files found in the snapshot data folder.
 */
namespace Ellavan.O365.Spa.Sit.Collect.Manager
{
    using global::Common.Logging;
    using Ellavan.O365.Spa.Core.Configurations;
    using Ellavan.O365.Spa.Sit.Collect.Configuration;
    using Ellavan.O365.Spa.Sit.Collect.Consumer.UsageStatistics;
    using Ellavan.O365.Spa.Sit.Collect.Snapshot;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.ContextProvider;
    using Ellavan.Spa.Common.Converter;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.License;
    using Ellavan.Spa.Common.Provider;
    using Ellavan.Spa.Common.Sit.Collect;
    using Ellavan.Spa.Common.Sit.Config;
    using Ellavan.Spa.Common.Sit.StatusStorage;
    using Ellavan.Spa.Common.Sit.Task.Executor;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    internal class ContainerCollectManager : IContainerCollectManager
    {

        #region Private Fields


        private static readonly ILog log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// AIC paths write to this separate logger; SIT, statistics and stop/cancel messages for
        /// SIT and statistics go to log.
        /// </summary>
        private static readonly ILog aicLog = Ellavan.O365.Spa.Sit.Collect.Common.LogHelper.AicCollectLog;

        /// <summary>
        /// Source of the keys that CollectFailedItems re-collects as SIT; its items need not be in
        /// containerSpecifiedConfigsMap.
        /// </summary>
        private readonly IProvider<IEnumerable<HostItemKey>> itemCollecionProvider;
        private readonly ITaskExecutor<HostItemKey> sitCollectTaskExecutor;
        /// <summary>
        /// Container configurations keyed by Guid, read only to decide whether an item is active
        /// for AIC collection.
        /// </summary>
        private readonly IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containerProvider;
        private readonly ITaskExecutor<HostItemKey> aicCollectTaskExecutor;
        private readonly ITaskExecutor<HostItemKey> statisticsCollectTaskExecutor;
        /// <summary>
        /// Builds a CollectConfiguration from an item's configuration and the current common
        /// configuration; TryGetItemConfiguration runs it again on every call.
        /// </summary>
        private readonly IConverter<ItemConfiguration, CommonConfiguration, CollectConfiguration> collectConfigurationConverter;
        /// <summary>
        /// Adds the managed object's excluded AIC site collections to an item's collect
        /// configuration before an AIC run.
        /// </summary>
        private readonly IConverter<CollectConfiguration, HashSet<string>, CollectConfiguration> aicAdditionConfigurationConverter;
        /// <summary>
        /// Adds the managed object's excluded item locations to an item's collect configuration
        /// before a statistics run.
        /// </summary>
        private readonly IConverter<CollectConfiguration, HashSet<string>, CollectConfiguration> statisticsAdditionConfigurationConverter;
        /// <summary>
        /// Taken by every public method, so map and flag updates never overlap a collect pass that
        /// iterates the map.
        /// </summary>
        private readonly ILockPolicy locker;
        private readonly ILicenseManager licenseManager;
        /// <summary>
        /// Get may return null, which CollectSit treats as "internal files not ready" and reports
        /// as a warning instead of a failure.
        /// </summary>
        private readonly IContextProvider<HostItemKey, IItemSnapshotPathProvider> snapshotPathProvider;
        private readonly IContextProvider<HostItemKey, IItemSnapshotPathProvider> aicSnapshotPathProvider;
        /// <summary>
        /// Current configured items; its keys drive every collect-all pass and
        /// UpdateConfiguration's starts. Only UpdateConfigurationInternal changes it, bringing it
        /// in line with the last map passed in.
        /// </summary>
        private readonly IDictionary<HostItemKey, ItemConfiguration> containerSpecifiedConfigsMap;

        /// <summary>
        /// Yields the per-item SIT status; an item whose status reports finished is skipped when
        /// UpdateConfiguration starts SIT collection.
        /// </summary>
        private readonly IContextCreationPolicy<ICollectStatus, HostItemKey> collectStatusProvider;
        /// <summary>
        /// Yields the per-item AIC status, used the same way as collectStatusProvider but for AIC
        /// runs.
        /// </summary>
        private readonly IContextCreationPolicy<ICollectStatus, HostItemKey> aicCollectStatusProvider;
        private readonly ICreationPolicy<ICollectUsageStatisticsConsumer> collectUsageStatisticsConsumerFactory;

        private readonly IContextCreationPolicy<IManagedObjectConfiguration, HostItemKey> managedObjectConfigurationFactory;
        private readonly IContextCreationPolicy<ISnapshotCollector, HostItemKey, CollectConfiguration, ICollectStatus, IItemSnapshotPathProvider, CancellationToken> snapshotCollectorFactory;
        private readonly IContextCreationPolicy<IAicSnapshotCollector, HostItemKey, CollectConfiguration, ICollectStatus, IItemSnapshotPathProvider, CancellationToken> aicSnapshotCollectorFactory;
        private readonly IContextCreationPolicy<IStatisticsCollector, HostItemKey, CollectConfiguration, ICollectUsageStatisticsConsumer, CancellationToken> statisticsCollectorFactory;

        /// <summary>
        /// These three flags hold the enabled state from the previous UpdateConfiguration call, so
        /// StartCollectIfEnabled can tell a kind that was just switched on from one already
        /// running.
        /// </summary>
        private bool sitCollectEnabled;
        private bool statisticsCollectEnabled;
        private bool aicCollectEnabled;

        /// <summary>
        /// Null until UpdateCommonConfiguration is called; TryGetItemConfiguration passes it to the
        /// converter as it stands.
        /// </summary>
        private CommonConfiguration commonConfiguration;

        #endregion


        #region Events


        /// <summary>
        /// Raised when a SIT run leaves at least one file in its data folder; args carry the item
        /// key and full file paths.
        /// </summary>
        public event EventHandler<HostItemSnapshotEventArgs> CollectFinishedOnItem;
        /// <summary>
        /// Same as CollectFinishedOnItem, but for AIC runs and the AIC data folder.
        /// </summary>
        public event EventHandler<HostItemSnapshotEventArgs> CollectAicFinishedOnItem;


        #endregion


        #region Constructor


        /// <summary>
        /// Every dependency except statisticsCollectorFactory is checked with
        /// Throw.IfNullElseReturn and stored.
        /// </summary>
        public ContainerCollectManager(
            ITaskExecutor<HostItemKey> sitCollectTaskExecutor,
            ITaskExecutor<HostItemKey> aicCollectTaskExecutor,
            ITaskExecutor<HostItemKey> statisticsCollectTaskExecutor,
            IContextCreationPolicy<ISnapshotCollector, HostItemKey, CollectConfiguration, ICollectStatus, IItemSnapshotPathProvider, CancellationToken> snapshotCollectorFactory,
            IContextCreationPolicy<IAicSnapshotCollector, HostItemKey, CollectConfiguration, ICollectStatus, IItemSnapshotPathProvider, CancellationToken> aicSnapshotCollectorFactory,
            IContextCreationPolicy<IStatisticsCollector, HostItemKey, CollectConfiguration, ICollectUsageStatisticsConsumer, CancellationToken> statisticsCollectorFactory,
            IContextProvider<HostItemKey, IItemSnapshotPathProvider> snapshotPathProvider,
            IContextProvider<HostItemKey, IItemSnapshotPathProvider> aicSnapshotPathProvider,
            IContextCreationPolicy<ICollectStatus, HostItemKey> collectStatusProvider,
            IContextCreationPolicy<ICollectStatus, HostItemKey> aicCollectStatusProvider,
            ICreationPolicy<ICollectUsageStatisticsConsumer> collectUsageStatisticsConsumerFactory,
            IProvider<IEnumerable<HostItemKey>> itemCollecionProvider,
            IConverter<ItemConfiguration, CommonConfiguration, CollectConfiguration> collectConfigurationConverter,
            IConverter<CollectConfiguration, HashSet<string>, CollectConfiguration> aicAdditionConfigurationConverter,
            IConverter<CollectConfiguration, HashSet<string>, CollectConfiguration> statisticsAdditionConfigurationConverter,
            IContextCreationPolicy<IManagedObjectConfiguration, HostItemKey> managedObjectConfigurationFactory,
            IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containerProvider,
            ILicenseManager licenseManager,
            ILockPolicy locker)
        {
            this.licenseManager = Throw.IfNullElseReturn(licenseManager, nameof(licenseManager));

            this.sitCollectTaskExecutor = Throw.IfNullElseReturn(sitCollectTaskExecutor, nameof(sitCollectTaskExecutor));
            this.aicCollectTaskExecutor = Throw.IfNullElseReturn(aicCollectTaskExecutor, nameof(aicCollectTaskExecutor));
            this.statisticsCollectTaskExecutor = Throw.IfNullElseReturn(statisticsCollectTaskExecutor, nameof(statisticsCollectTaskExecutor));
            this.snapshotPathProvider = Throw.IfNullElseReturn(snapshotPathProvider, nameof(snapshotPathProvider));
            this.aicSnapshotPathProvider = Throw.IfNullElseReturn(aicSnapshotPathProvider, nameof(aicSnapshotPathProvider));

            this.collectStatusProvider = Throw.IfNullElseReturn(collectStatusProvider, nameof(collectStatusProvider));
            this.aicCollectStatusProvider = Throw.IfNullElseReturn(aicCollectStatusProvider, nameof(aicCollectStatusProvider));
            this.snapshotCollectorFactory = Throw.IfNullElseReturn(snapshotCollectorFactory, nameof(snapshotCollectorFactory));
            this.aicSnapshotCollectorFactory = Throw.IfNullElseReturn(aicSnapshotCollectorFactory, nameof(aicSnapshotCollectorFactory));
            this.collectUsageStatisticsConsumerFactory = Throw.IfNullElseReturn(collectUsageStatisticsConsumerFactory, nameof(collectUsageStatisticsConsumerFactory));

            this.itemCollecionProvider = Throw.IfNullElseReturn(itemCollecionProvider, nameof(itemCollecionProvider));
            this.collectConfigurationConverter = Throw.IfNullElseReturn(collectConfigurationConverter, nameof(collectConfigurationConverter));
            this.aicAdditionConfigurationConverter = Throw.IfNullElseReturn(aicAdditionConfigurationConverter, nameof(aicAdditionConfigurationConverter));
            this.statisticsAdditionConfigurationConverter = Throw.IfNullElseReturn(statisticsAdditionConfigurationConverter, nameof(statisticsAdditionConfigurationConverter));
            this.managedObjectConfigurationFactory = Throw.IfNullElseReturn(managedObjectConfigurationFactory, nameof(managedObjectConfigurationFactory));
            this.containerProvider = Throw.IfNullElseReturn(containerProvider, nameof(containerProvider));

            this.statisticsCollectorFactory = statisticsCollectorFactory;

            this.locker = Throw.IfNullElseReturn(locker, nameof(locker));

            // Starts empty, so no collect-all pass does anything until UpdateConfiguration
            // supplies items.
            containerSpecifiedConfigsMap = new Dictionary<HostItemKey, ItemConfiguration>();

            // All kinds start disabled, so the first UpdateConfiguration call that enables a kind
            // starts it on every configured item, not only on new ones.
            this.statisticsCollectEnabled = false;
            this.sitCollectEnabled = false;
            this.aicCollectEnabled = false;
        }


        #endregion

        #region Public Methods


        #region IContainerCollectManager implemnetation


        /// <summary>
        /// Holds the lock for the whole update, including starting and cancelling collects, so the
        /// map cannot change while those loops run.
        /// </summary>
        public void UpdateConfiguration(
            bool sitCollectEnabled,
            bool statisticsCollectEnabled,
            bool aicCollectEnabled,
            IDictionary<HostItemKey, ItemConfiguration> containerSpecifiedConfigsMap)
        {

            using (new AutoLock(locker))
            {
                // Callers pass the complete current map; any key missing from it is treated as
                // removed and its running work is cancelled.
                UpdateConfigurationInternal(sitCollectEnabled, statisticsCollectEnabled, aicCollectEnabled, containerSpecifiedConfigsMap);
            }
        }

        /// <summary>
        /// Only replaces the stored reference; configurations already captured by scheduled runs
        /// keep the values they were built with.
        /// </summary>
        public void UpdateCommonConfiguration(CommonConfiguration commonConfiguration)
        {
            using (new AutoLock(locker))
            {
                // Takes effect for later collects, because TryGetItemConfiguration reads this
                // field each time it converts.
                this.commonConfiguration = commonConfiguration;
            }
        }

        /// <summary>
        /// Goes straight to TryCollectSitInternal, so unlike the start in UpdateConfiguration it
        /// does not skip items whose status reports finished.
        /// </summary>
        public void CollectItem(HostItemKey itemKey)
        {
            using (new AutoLock(locker))
            {
                PerformWithLicenseCheck(TryCollectSitInternal, itemKey);
            }
        }

        /// <summary>
        /// Re-collects SIT for every key in the map, including items whose status already reports
        /// finished.
        /// </summary>
        public void CollectItems()
        {
            using (new AutoLock(locker))
            {
                PerformWithLicenseCheck(CollectItemsInternal);
            }
        }
        /// <summary>
        /// Runs AIC for each active key in the map; keys judged inactive only get a warning on
        /// their status.
        /// </summary>
        public void CollectAicItems()
        {
            using (new AutoLock(locker))
            {
                PerformWithLicenseCheck(CollectAicItemsInternal);
            }
        }
        /// <summary>
        /// Schedules statistics collection for each configured item after the license check.
        /// </summary>
        public void CollectStatistics()
        {
            using (new AutoLock(locker))
            {
                PerformWithLicenseCheck(CollectStatisticsInternal);
            }
        }

        /// <summary>
        /// Re-collects SIT for the keys from itemCollecionProvider; keys without an entry in the
        /// map are logged and skipped.
        /// </summary>
        public void CollectFailedItems()
        {
            using (new AutoLock(locker))
            {
                PerformWithLicenseCheck(CollectErrorItemsInternal);
            }
        }

        /// <summary>
        /// Cancels all SIT tasks; AIC and statistics tasks have their own stop methods.
        /// </summary>
        public void StopCollect()
        {
            using (new AutoLock(locker))
            {
                StopCollectInternal();
            }
        }

        public void StopCollectStatistics()
        {
            using (new AutoLock(locker))
            {
                StopCollectStatisticsInternal();
            }
        }

        public void StopCollectAic()
        {
            using (new AutoLock(locker))
            {
                StopCollectAicInternal();
            }
        }
        #endregion


        #endregion

        #region Private Methods

        #region Cancell Collect Internal

        /// <summary>
        /// Asks the SIT executor to cancel this item's task; used when the item leaves the
        /// configuration map.
        /// </summary>
        private void CancellCollectInternal(HostItemKey itemKey)
        {
            log.Info(string.Format(Properties.Resources.CancellCollect_CancellSitCollect, itemKey));
            sitCollectTaskExecutor.TryCancel(itemKey);

        }

        /// <summary>
        /// Same cancellation for the item's AIC task, logged to the AIC log.
        /// </summary>
        private void CancellCollectAicInternal(HostItemKey itemKey)
        {
            aicLog.Info(string.Format(Properties.Resources.CancellCollect_CancellAicCollect, itemKey));
            aicCollectTaskExecutor.TryCancel(itemKey);

        }

        /// <summary>
        /// Same cancellation for the item's statistics task.
        /// </summary>
        private void CancellCollectUsageStatisticsInternal(HostItemKey itemKey)
        {
            log.Info(string.Format(Properties.Resources.CancellCollect_CancellStatisticsCollect, itemKey));
            statisticsCollectTaskExecutor.TryCancel(itemKey);

        }
        #endregion

        #region Collect Internal

        /// <summary>
        /// Start collect sit data for single host if its collect is not finished.
        /// </summary>
        private void CollectItemInternal(HostItemKey itemKey)
        {
            try
            {
                // This path is reached from UpdateConfigurationInternal, which does no license
                // check, so the check is made here per item.
                if(CanPerformCollect() == false)
                {
                    log.Error(Properties.Resources.CollectersManager_CollectItem_CollectionIsNotAvailable);
                    return;
                }

                // A finished status makes the item be skipped, so a configuration update does not
                // start the same item's SIT collect again.
                var sitCollectStatus = collectStatusProvider.Create(itemKey);
                if (!sitCollectStatus.IsCollectFinished())
                {
                    log.Info(String.Format(Properties.Resources.CollectersManager_CollectItem_CannotCollectNotYetFinished, itemKey));
                    CollectSitInternal(itemKey);
                }
                else
                {
                    log.Debug(string.Format(Properties.Resources.CollectersManager_CollectItem_CollectionOfAllHostItemsComplete, itemKey));
                }
            }
            catch (Exception ex)
            {
                // Failures in the license or status lookups are only logged; failures inside
                // CollectSitInternal are caught and recorded there.
                log.Error(string.Format(Properties.Resources.CollectersManager_HandleException_AtHostItemLevel, itemKey), ex);
            }
        }

        /// <summary>
        /// Start collect AIC data for single host if its collect is not finished.
        /// </summary>
        private void CollectAicItemInternal(HostItemKey itemKey)
        {
            try
            {
                // Same license check as CollectItemInternal, needed because
                // UpdateConfigurationInternal calls this directly.
                if(CanPerformCollect() == false)
                {
                    aicLog.Error(Properties.Resources.CollectersManager_CollectItem_CollectionIsNotAvailable);
                    return;
                }

                var aicCollectStatus = aicCollectStatusProvider.Create(itemKey);
                
                if (aicCollectStatus.IsCollectFinished() == false)
                {
                    aicLog.Info(String.Format(Properties.Resources.CollectersManager_CollectItem_CannotCollectNotYetFinished, itemKey));

                    // Refreshes container data first, so the active check below sees current data
                    // rather than a cached dictionary.
                    containerProvider.Refresh();
                    bool isActiveItem = Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache.ItemToAicHostCacheHelper.IsActiveItem(itemKey, containerProvider.Get());

                    if(isActiveItem == true)
                    {
                        aicLog.Info("Container id for container: " + itemKey.ContainerId);

                        CollectAicInternal(itemKey);
                    }
                    else
                    {
                        // Inactive items still get a full started/warning/finished cycle, so their
                        // status shows a completed run with a warning instead of staying open.
                        aicLog.Info("Skipping snapshot collection for inactive item " + itemKey.ItemId + " with inactive tenant");

                        aicCollectStatus.NotifyCollectionStarted();
                        aicCollectStatus.AddCollectWarning(new Ellavan.O365.Spa.Sit.AIC.ItemWithExistingTenantException(itemKey).Message);
                        aicCollectStatus.NotifyCollectFinished();
                    }
                }
                else
                {
                    aicLog.Debug(string.Format(Properties.Resources.CollectersManager_CollectItem_CollectionOfAllHostItemsComplete, itemKey));
                }
            }
            catch (Exception ex)
            {
                aicLog.Error(string.Format(Properties.Resources.CollectersManager_HandleException_AtHostItemLevel, itemKey), ex);

                // Failures here, such as in Refresh or the active check, are recorded as a
                // started, failed and finished run on the AIC status.
                var status = aicCollectStatusProvider.Create(itemKey);
                status.NotifyCollectionStarted();
                status.AddCollectFailed(ex.Message);
                status.NotifyCollectFinished();
            }
        }

        /// <summary>
        /// Wraps the SIT start so one item's exception is logged and the calling loop carries on
        /// with the next key.
        /// </summary>
        private void TryCollectSitInternal(HostItemKey itemKey)
        {
            try
            {
                CollectSitInternal(itemKey);
            }
            catch (Exception ex)
            {
                log.Error(string.Format(Properties.Resources.CollectersManager_HandleException_AtHostItemLevel, itemKey), ex);
            }
        }

        /// <summary>
        /// Same guard for AIC starts, used by the collect-all AIC loop.
        /// </summary>
        private void TryCollectAicInternal(HostItemKey itemKey)
        {
            try
            {
                CollectAicInternal(itemKey);
            }
            catch (Exception ex)
            {
                aicLog.Error(string.Format(Properties.Resources.CollectersManager_HandleException_AtHostItemLevel, itemKey), ex);
            }
        }

        /// <summary>
        /// Same guard for statistics starts, used by both the statistics loop and
        /// UpdateConfigurationInternal.
        /// </summary>
        private void TryCollectStatisticInternal(HostItemKey itemKey)
        {
            try
            {
                CollectStatisticInternal(itemKey);
            }
            catch (Exception ex)
            {
                log.Error(string.Format(Properties.Resources.CollectersManager_HandleException_AtHostItemLevel, itemKey), ex);
            }
        }

        private void CollectSitInternal(HostItemKey itemKey)
        {
            try
            {
                // Validation runs under the managed object configuration's own lock; if it throws,
                // the catch below marks the item failed and nothing is scheduled.
                var managedObjectConfiguration = managedObjectConfigurationFactory.Create(itemKey);
                Ellavan.Spa.Common.Utils.ExecuteWithLock(managedObjectConfiguration, () => managedObjectConfiguration.ValidateConfiguration());

                CollectConfiguration collectConfiguration;
                // A missing key means the item is no longer configured; this returns without
                // touching the status.
                if(TryGetItemConfiguration(itemKey, out collectConfiguration) == false)
                {
                    log.Info(string.Format(Properties.Resources.CollectersManager_CollectSitStatistics_ConfigurationNotFound, itemKey));
                    return;
                }

                // The lambda captures collectConfiguration as it is now, so later configuration
                // updates do not change a run that is already scheduled; the executor is keyed by
                // itemKey, which is also the key TryCancel uses.
                var beginStatus = sitCollectTaskExecutor.BeginExecute((cancellationToken) => CollectSit(itemKey, collectConfiguration, cancellationToken), itemKey);

                log.Info(string.Format(Properties.Resources.CollectersManager_CollectSitStatistics_CollectionStatus, itemKey, beginStatus));
            }
            catch(Exception ex)
            {
                log.Error(string.Format(Properties.Resources.CollectersManager_CollectSitStatistics_Exception, itemKey), ex);

                // A failure before scheduling is recorded as a whole run that started, failed and
                // finished, so the status does not stay in progress.
                var collectStatus = collectStatusProvider.Create(itemKey);
                collectStatus.NotifyCollectionStarted();
                collectStatus.AddCollectFailed(ex.Message);
                collectStatus.NotifyCollectFinished();
            }
        }


        private void CollectAicInternal(HostItemKey itemKey)
        {
            try
            {
                // Validates the managed object configuration before the AIC exclusions are read
                // from it.
                var managedObjectConfiguration = managedObjectConfigurationFactory.Create(itemKey);
                Ellavan.Spa.Common.Utils.ExecuteWithLock(managedObjectConfiguration, () => managedObjectConfiguration.ValidateConfiguration());

                CollectConfiguration itemCollectConfiguration;
                if (TryGetItemConfiguration(itemKey, out itemCollectConfiguration) == false)
                {
                    aicLog.Info(string.Format(Properties.Resources.CollectersManager_CollectSitStatistics_ConfigurationNotFound, itemKey));
                    return;
                }

                // The AIC run uses the item configuration plus the managed object's
                // ExcludedAicSiteCollections.
                var collectConfiguration = aicAdditionConfigurationConverter.Convert(itemCollectConfiguration, managedObjectConfiguration.ExcludedAicSiteCollections);

                var beginStatus = aicCollectTaskExecutor.BeginExecute((cancellationToken) => CollectAic(itemKey, collectConfiguration, cancellationToken), itemKey);

                aicLog.Info(string.Format(Properties.Resources.CollectersManager_CollectSitStatistics_CollectionStatus, itemKey, beginStatus));
            }
            catch (Exception ex)
            {
                aicLog.Error(string.Format(Properties.Resources.CollectersManager_CollectSitStatistics_Exception, itemKey), ex);

                // Same failure recording as the SIT path, but on the AIC status.
                var collectStatus = aicCollectStatusProvider.Create(itemKey);
                collectStatus.NotifyCollectionStarted();
                collectStatus.AddCollectFailed(ex.Message);
                collectStatus.NotifyCollectFinished();
            }
        }
        /// <summary>
        /// Start collect statistics on item with specified configuration
        /// </summary>
        /// <param name="itemKey">Item key</param>
        private void CollectStatisticInternal(HostItemKey itemKey)
        {
            try
            {
                // Unlike the SIT and AIC paths, statistics has no status object, so a missing
                // configuration is only logged.
                if (TryGetStatisticsItemConfiguraion(itemKey, out var collectConfiguration) == false)
                {
                    log.Error("Statistics collect configuration was not found.");
                    return;
                }

                statisticsCollectTaskExecutor.BeginExecute((cancellationToken) => CollectStatistics(itemKey, collectConfiguration, cancellationToken), itemKey);
                log.Info(string.Format(Properties.Resources.CollectersManager_CollectStatistics_CollectionStatus, itemKey));
            }
            catch (Exception ex)
            {
                // Exceptions from validation or scheduling are only logged; no status records
                // them.
                log.Error(string.Format(Properties.Resources.CollectersManager_CollectStatistics_Exception, itemKey), ex);
            }
        }

        /// <summary>
        /// Gets statistics collect configuration
        /// </summary>
        /// <param name="itemKey">Item key</param>
        /// <param name="collectConfiguration">Statistics collect configuration</param>
        /// <returns>True if the item configuration was found</returns>
        private bool TryGetStatisticsItemConfiguraion(HostItemKey itemKey, out CollectConfiguration collectConfiguration)
        {
            // Set first because the out parameter must be assigned on every return path.
            collectConfiguration = null;

            var managedObjectConfiguration = managedObjectConfigurationFactory.Create(itemKey);
            // This validation runs before the map lookup, so an invalid configuration throws even
            // for items that are no longer in the map.
            Ellavan.Spa.Common.Utils.ExecuteWithLock(managedObjectConfiguration, () => managedObjectConfiguration.ValidateConfiguration());

            if (TryGetItemConfiguration(itemKey, out var itemCollectConfiguration))
            {
                // Statistics runs exclude the managed object's ExcludedItemLocations, unlike AIC,
                // which excludes site collections.
                collectConfiguration = statisticsAdditionConfigurationConverter.Convert(
                    itemCollectConfiguration,
                    managedObjectConfiguration.ExcludedItemLocations);

                return true;
            }
            else
            {
                log.Info(string.Format(Properties.Resources.CollectersManager_CollectStatistics_ConfigurationNotFound, itemKey));

                return false;
            }
        }


        private void CollectSit(HostItemKey itemKey, CollectConfiguration collectConfiguration, CancellationToken cancellationToken)
        {
            // Declared outside the try so the catch and finally blocks can reach them; they stay
            // null if status creation throws.
            IItemSnapshotPathProvider snapshotPathProvider = null;
            ICollectStatus collectStatus = null;
            try
            {
                var sitStatus = collectStatusProvider.Create(itemKey);
                collectStatus = sitStatus;
                // Marked started before anything can fail, so every later exit path passes through
                // the finally that marks it finished.
                collectStatus.NotifyCollectionStarted();

                var collectSnapshotPathsProvider = this.snapshotPathProvider.Get(itemKey);
                snapshotPathProvider = collectSnapshotPathsProvider;

                // Null means the item's internal files are not ready; the run ends with a warning,
                // and the finally still marks it finished.
                if(snapshotPathProvider == null)
                {
                    string warning = string.Format(Properties.Resources.InternalFilesIsNotReadyFormat, itemKey, Environment.NewLine);

                    log.Info(warning);

                    collectStatus.AddCollectWarning(warning);

                    return;
                }

                // The collector receives the status and token, so progress and cancellation go
                // through them during CollectSnapshot.
                var sitSnapshotCollector = snapshotCollectorFactory.Create(itemKey, collectConfiguration, collectStatus, snapshotPathProvider, cancellationToken);

                sitSnapshotCollector.CollectSnapshot();

                log.Info(string.Format(Properties.Resources.CollectersManager_CollectSitStatistics_CollectionDataCopying, itemKey));

                // Lists the files left in the snapshot data folder; the event is raised only when
                // there is at least one.
                var commonFilesList = GetCommonFilesFromSitSnapshotFolder(snapshotPathProvider);

                if(commonFilesList.Any())
                {
                    CollectFinishedOnItem?.Invoke(this, new HostItemSnapshotEventArgs(itemKey, commonFilesList));
                }

            }
            catch(OperationCanceledException ex)
            {
                log.Error(ex);
            }
            catch(Exception ex)
            {
                log.Error(ex);

                // Other exceptions are recorded on the status when it exists; when status creation
                // itself threw, they are only logged.
                if(collectStatus != null) collectStatus.AddCollectFailed(ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the not-ready return, so the status is always
                // closed once created.
                if (collectStatus != null) collectStatus.NotifyCollectFinished();
            }

        }

        /// <summary>
        /// Same flow as CollectSit, using the AIC status, the AIC path provider, the AIC collector
        /// and the AIC finished event.
        /// </summary>
        private void CollectAic(HostItemKey itemKey, CollectConfiguration collectConfiguration, CancellationToken cancellationToken)
        {
            IItemSnapshotPathProvider snapshotPathProvider = null;
            ICollectStatus collectStatus = null;
            try
            {
                aicLog.Info(string.Format(Properties.Resources.CollectersManager_CollectSitStatistics_CollectionStarted, itemKey));

                var aicStatus = aicCollectStatusProvider.Create(itemKey);
                collectStatus = aicStatus;
                collectStatus.NotifyCollectionStarted();

                var collectSnapshotPathsProvider = aicSnapshotPathProvider.Get(itemKey);
                snapshotPathProvider = collectSnapshotPathsProvider;

                // Null again means internal files are not ready, reported as a warning on the AIC
                // status.
                if(snapshotPathProvider == null)
                {
                    string warning = string.Format(Properties.Resources.InternalFilesIsNotReadyFormat, itemKey, Environment.NewLine);

                    aicLog.Info(warning);

                    collectStatus.AddCollectWarning(warning);

                    return;
                }

                var aicSnapshotCollector = aicSnapshotCollectorFactory.Create(itemKey, collectConfiguration, collectStatus, snapshotPathProvider, cancellationToken);

                aicSnapshotCollector.CollectAicSnapshot();

                aicLog.Info(string.Format(Properties.Resources.CollectersManager_CollectSitStatistics_CollectionDataCopying, itemKey));

                // Uses the same folder listing as SIT, applied to the AIC provider's DataFolder.
                var commonFilesList = GetCommonFilesFromSitSnapshotFolder(snapshotPathProvider);

                if(commonFilesList.Any())
                {
                    CollectAicFinishedOnItem?.Invoke(this, new HostItemSnapshotEventArgs(itemKey, commonFilesList));

                }

            }
            catch(OperationCanceledException ex)
            {
                aicLog.Error(ex);
            }
            catch(Exception ex)
            {
                aicLog.Error(ex);

                if(collectStatus != null) collectStatus.AddCollectFailed(ex.Message);
            }
            finally
            {
                if (collectStatus != null) collectStatus.NotifyCollectFinished();
            }
        }

        /// <summary>
        /// Runs on the statistics executor; results go to a newly created consumer, and there is no
        /// status object to update.
        /// </summary>
        private void CollectStatistics(HostItemKey itemKey, CollectConfiguration collectConfiguration, CancellationToken cancellationToken)
        {
            ICollectUsageStatisticsConsumer statisticsConsumer = null;

            try
            {
                // A new consumer is created for every run, so runs for different items do not
                // share one.
                var consumer = collectUsageStatisticsConsumerFactory.Create();
                statisticsConsumer = consumer;
                var statisticsCollector = statisticsCollectorFactory.Create(
                    itemKey,
                    collectConfiguration,
                    statisticsConsumer,
                    cancellationToken);

                statisticsCollector.CollectStatistics();
                log.Info(string.Format(Properties.Resources.CollectersManager_CollectStatistics_CollectionStarted, itemKey));
            }
            catch(OperationCanceledException ex)
            {
                log.Error(ex);
            }
            catch(Exception ex)
            {
                log.Error(ex);
            }

        }

        #endregion

        #region Collect All

        /// <summary>
        /// Iterates the map's keys under the caller's lock; TryCollectSitInternal catches per item,
        /// so one failure does not end the loop.
        /// </summary>
        private void CollectItemsInternal()
        {
            HostItemKey itemKey = null;

            foreach(var key in containerSpecifiedConfigsMap.Keys)
            {
                itemKey = key;

                TryCollectSitInternal(itemKey);
            }
        }

        /// <summary>
        /// Schedules statistics for each configured key, each item wrapped in its own exception
        /// guard.
        /// </summary>
        private void CollectStatisticsInternal()
        {
            HostItemKey itemKey = null;

            foreach(var key in containerSpecifiedConfigsMap.Keys)
            {
                itemKey = key;

                TryCollectStatisticInternal(itemKey);
            }
        }

        /// <summary>
        /// Unlike CollectAicItemInternal, this loop reads containerProvider without refreshing it
        /// and does not check whether the item's AIC status reports finished.
        /// </summary>
        private void CollectAicItemsInternal()
        {
            HostItemKey itemKey = null;

            foreach (var key in containerSpecifiedConfigsMap.Keys)
            {
                // Inactive items only get a warning added to their status here, with no started or
                // finished notifications around it.
                if (Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache.ItemToAicHostCacheHelper.IsActiveItem(key, containerProvider.Get()) == false)
                {
                    aicLog.Info("Skipping snapshot collection for inactive item " + key.ItemId + " with inactive tenant");

                    aicCollectStatusProvider.Create(key).AddCollectWarning(new Ellavan.O365.Spa.Sit.AIC.ItemWithExistingTenantException(key).Message);
                    continue;

                }

                itemKey = key;

                TryCollectAicInternal(itemKey);
            }
        }
        /// <summary>
        /// Collect all error items.
        /// </summary>
		/// <remarks>
        /// All error items = unavailable items + failed items
        /// </remarks>        
        private void CollectErrorItemsInternal()
        {
            // Keys come from itemCollecionProvider, not from the map, so only keys that also have
            // a map entry get a run scheduled.
            HostItemKey itemKey = null;

            var errorItemProvider = GetErrorItemProvider();

            foreach(var key in errorItemProvider)
            {
                itemKey = key;

                TryCollectSitInternal(itemKey);
            }
        }
        #endregion


        #region Stop Collect Internal

        /// <summary>
        /// Returns early when the executor holds no task, so nothing is logged in that case.
        /// </summary>
        private void StopCollectInternal()
        {
            if(sitCollectTaskExecutor.IsAnyTaskExist() == false)
            {
                return;
            }

            // CancellAll returns per-key results; the header is logged only when at least one task
            // was cancelled, followed by one line per key.
            var result = sitCollectTaskExecutor.CancellAll();

            if (result.Count > 0)
            {
                log.Info(Properties.Resources.StopCollect_SitCollectTasks);
            }

            foreach (var pair in result)
            {
                log.Info(string.Format(Properties.Resources.StopCollect_CancellingResult, pair.Key, pair.Value));
            }
        }

        /// <summary>
        /// Unlike StopCollectInternal, this logs its header even when no statistics task exists.
        /// </summary>
        private void StopCollectStatisticsInternal()
        {
            log.Info(Properties.Resources.StopCollect_StatisticsCollectTasks);

            var result = statisticsCollectTaskExecutor.CancellAll();

            foreach (var pair in result)
            {
                log.Info(string.Format(Properties.Resources.StopCollect_CancellingResult, pair.Key, pair.Value));
            }

        }

        /// <summary>
        /// Same as the statistics stop, but for AIC tasks and logged to the AIC log.
        /// </summary>
        private void StopCollectAicInternal()
        {
            aicLog.Info(Properties.Resources.StopCollect_AicCollectTasks);

            var result = aicCollectTaskExecutor.CancellAll();

            foreach (var pair in result)
            {
                aicLog.Info(string.Format(Properties.Resources.StopCollect_CancellingResult, pair.Key, pair.Value));
            }

        }
        #endregion


        /// <summary>
        /// Order matters: the map is updated before any collect starts, so starts find the new
        /// configurations, and the flags are stored last, so StartCollectIfEnabled compares new
        /// values with the previous ones.
        /// </summary>
        private void UpdateConfigurationInternal(
            bool sitCollectEnabled,
            bool statisticsCollectEnabled,
            bool aicCollectEnabled,
            IDictionary<HostItemKey, ItemConfiguration> containerSpecifiedConfigsMap)
        {
            // Returns only the keys that were not in the map before; existing keys get their
            // configuration overwritten.
            var addedConfigurationsMap = UpdateSpecifyConfigurationMap(containerSpecifiedConfigsMap);

            ICollection<HostItemKey> removedConfigurationsKeys;
            // Keys missing from the new map are dropped from the stored map here and cancelled
            // after the starts.
            RemoveSpecifyConfiguration(containerSpecifiedConfigsMap, out removedConfigurationsKeys);

            // SIT goes through CollectItemInternal, which skips items whose status reports
            // finished; statistics goes straight to TryCollectStatisticInternal.
            StartCollectIfEnabled(sitCollectEnabled, this.sitCollectEnabled, CollectItemInternal, addedConfigurationsMap.Keys);
            StartCollectIfEnabled(statisticsCollectEnabled, this.statisticsCollectEnabled, TryCollectStatisticInternal, addedConfigurationsMap.Keys);

            // AIC is not started when ProductInfo.isForTeams is true, but its flag is still stored
            // below.
            if (!Ellavan.O365.Spa.Core.ProductInfo.isForTeams)
            {
                StartCollectIfEnabled(aicCollectEnabled, this.aicCollectEnabled, CollectAicItemInternal, addedConfigurationsMap.Keys);
            }

            // Cancels all three kinds for removed keys even if a kind was never started for them.
            CancellCollectForRemovedItems(removedConfigurationsKeys);

            // Stored after the starts, so the next call sees this call's values as the previous
            // state.
            this.statisticsCollectEnabled = statisticsCollectEnabled;
            this.sitCollectEnabled = sitCollectEnabled;
            this.aicCollectEnabled = aicCollectEnabled;
        }

        /// <summary>
        /// Starts collect on all items when collect has just been enabled, otherwise on added items only.
        /// </summary>
        private void StartCollectIfEnabled(bool collectEnabled, bool wasCollectEnabled, Action<HostItemKey> collectAction, ICollection<HostItemKey> addedItemKeys)
        {
            // A disabled kind starts nothing; tasks already running are not cancelled here.
            if (!collectEnabled)
            {
                return;
            }

            // Example: with map keys A, B and C, where C is new, a kind that was already enabled
            // starts only C, while a kind just switched on starts A, B and C.
            var itemKeys = new HashSet<HostItemKey>();
            // A HashSet drops duplicate keys, so no item is started twice in one call.
            itemKeys.AddRange(wasCollectEnabled ? addedItemKeys : containerSpecifiedConfigsMap.Keys);

            foreach (var itemKey in itemKeys)
            {
                collectAction(itemKey);
            }
        }

        /// <summary>
        /// Example: stored {A, B} and incoming {B', C} leaves the map as {A, B', C} and returns
        /// {C}; A is removed later by RemoveSpecifyConfiguration.
        /// </summary>
        private IDictionary<HostItemKey, ItemConfiguration> UpdateSpecifyConfigurationMap(IDictionary<HostItemKey, ItemConfiguration> containerSpecifiedConfigsMap)
        {
            var updatedConfigurationsMap = new Dictionary<HostItemKey, ItemConfiguration>();

            foreach(var item in containerSpecifiedConfigsMap)
            {
                if (this.containerSpecifiedConfigsMap.ContainsKey(item.Key))
                {
                    // A changed configuration for an existing key is stored but not returned, so
                    // the item is not restarted; its next run will use the new value.
                    this.containerSpecifiedConfigsMap[item.Key] = item.Value;
                }
                else
                {
                    this.containerSpecifiedConfigsMap.Add(item.Key, item.Value);
                    updatedConfigurationsMap.Add(item.Key, item.Value);
                }
            }

            return updatedConfigurationsMap;
        }

        /// <summary>
        /// Required if host is removed (not returned by host provider). 
        /// </summary>
        private void RemoveSpecifyConfiguration(IDictionary<HostItemKey, ItemConfiguration> containerSpecifiedConfigsMap, out ICollection<HostItemKey> removedConfigurationsKeys)
        {
            // Collects keys that are in the stored map but missing from the incoming one; such
            // keys are removed and returned for cancellation.
            removedConfigurationsKeys = new HashSet<HostItemKey>();

            // Copies the keys first, because removing entries while enumerating the dictionary's
            // live Keys collection throws InvalidOperationException.
            var originalKeyArray = this.containerSpecifiedConfigsMap.Keys.ToList();
            foreach(var originalKey in originalKeyArray)
            {
                if (containerSpecifiedConfigsMap.ContainsKey(originalKey)) continue;

                this.containerSpecifiedConfigsMap.Remove(originalKey);
                removedConfigurationsKeys.Add(originalKey);
            }
        }

        /// <summary>
        /// Passes through whatever sequence the provider returns; CollectErrorItemsInternal
        /// enumerates it once.
        /// </summary>
        private IEnumerable<HostItemKey> GetErrorItemProvider()
        {
            return itemCollecionProvider.Get();
        }



        /// <summary>
        /// Returns false for keys not in the map; otherwise converts the stored item configuration
        /// together with the current common configuration on each call.
        /// </summary>
        private bool TryGetItemConfiguration(HostItemKey itemKey, out CollectConfiguration collectConfiguration)
        {
            collectConfiguration = null;
            ItemConfiguration itemConfiguration;

            if (containerSpecifiedConfigsMap.TryGetValue(itemKey, out itemConfiguration) == false)
            {
                return false;
            }

            collectConfiguration = collectConfigurationConverter.Convert(itemConfiguration, commonConfiguration);
            return true;
        }

        /// <summary>
        /// Directory.GetFiles without a pattern returns full paths of the files directly in
        /// DataFolder, without subfolders, and throws if the folder is missing; callers catch that
        /// and record it as a failure.
        /// </summary>
        private static List<string> GetCommonFilesFromSitSnapshotFolder(IItemSnapshotPathProvider collectSnapshotPathsProvider)
        {

            var result = Directory.GetFiles(collectSnapshotPathsProvider.DataFolder).ToList();

            return result;
        }

        #region Bon Task handling

        /// <summary>
        /// Logs the license error and does nothing when collection is not allowed; otherwise it
        /// runs the action while the caller still holds the lock.
        /// </summary>
        private void PerformWithLicenseCheck(Action action)
        {
            if(CanPerformCollect() == false)
            {
                log.Error(Properties.Resources.LicenseError_LicenseIsExpired);
                return;
            }
            action();
        }

        /// <summary>
        /// Same check for the single-item overload used by CollectItem.
        /// </summary>
        private void PerformWithLicenseCheck(Action<HostItemKey> action, HostItemKey itemKey)
        {
            if(CanPerformCollect() == false)
            {
                log.Error(Properties.Resources.LicenseError_LicenseIsExpired);
                return;
            }
            action(itemKey);
        }

        /// <summary>
        /// Collection is allowed only when the license is neither expired nor unavailable.
        /// </summary>
        private bool CanPerformCollect()
        {
            LicenseData license = licenseManager.GetLicense();

            return !license.IsExpired && !license.IsUnavailable;
        }

        /// <summary>
        /// Cancels statistics, SIT and AIC in that order for each removed key; each call only asks
        /// the executor to cancel that key.
        /// </summary>
        private void CancellCollectForRemovedItems(IEnumerable<HostItemKey> removedItemKeys)
        {
            foreach (var itemKey in removedItemKeys)
            {
                CancellCollectUsageStatisticsInternal(itemKey);
                CancellCollectInternal(itemKey);
                CancellCollectAicInternal(itemKey);
            }
        }
        #endregion
        #endregion
    }
}
