/*
 * Collects SharePoint audit events for every audited site collection and, if the cache update
 * succeeds, refreshes the cached group and role data. It then optionally takes a report snapshot
 * and archives membership data. ExecuteCore checks the preconditions and then calls StoreEvents.
 * StoreEvents runs CollectSiteAuditEvent for each site's filters on a bounded number of delegate
 * invocations. Each invocation stores security, view and content events and may delete events past
 * the retention window. Configuration reads go through configuration.ExecuteWithLock. After
 * collection, pending audit configuration and the group and role caches are flushed on both the
 * normal and the failing path. CommunicationException is deliberately rethrown by the error
 * handlers so that it ends the run in ExecuteCore.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.Threading;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using SharePointRole = EllaVan.SharePoint.Audit.Services.Interfaces.SharePointRole;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Audit;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.AuditArchive;
using Ellavan.Spa.Core.Reports;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Core.Membership;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Sit.GroupMembers;
using LogUtils = Ellavan.Spa.Common.Core.Logging.LogUtils;
using AuditConfiguration = Ellavan.Spa.Services.Interfaces.AuditConfiguration;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    /// <summary>
    ///     Stores monitored events to databases
    /// </summary>
    class StoreEventsTask : SynchronizationTask
    {
        /// <summary>
        /// Gates ProcessArchiving at the end of ExecuteCore; nothing else in this class reads it.
        /// </summary>
        private readonly bool _isMembershipProviderEnabled;
        private readonly IConsoleConfiguration _consoleConfiguration;
        private readonly ICacheDataManager _cacheDataManager;
        /// <summary>
        /// Supplies the three writers used in StoreEvents: ContentWriter for audit events,
        /// SecurityWriter for security events and ViewWriter for view events.
        /// </summary>
        private readonly EventWriterHolder _eventWriterHolder;
        private readonly IAuditArchiveManager _archiveManager;
        /// <summary>
        /// Lock policy handed to RepositoryReportBuilder when a report snapshot is collected.
        /// </summary>
        private readonly ILockPolicy _repositoriesLockPolicy;

        /// <summary>
        /// The task-specific dependencies are kept in fields; everything else, including the
        /// cancellation token, is held by the SynchronizationTask base.
        /// </summary>
        public StoreEventsTask(bool isMembershipProviderEnabled, IManagedObject managedObject,
            IManagedObjectConfiguration configuration, IConsoleConfiguration consoleConfiguration,
            ICacheDataManager cacheDataManager, ISharePointServiceProvider serviceProvider,
            EventWriterHolder eventWriterHolder, IAuditArchiveManager archiveManager, IAgentManager agentManager,
            ILicenseManager licenseManager, IHealthDataProvider healthDataProvider, HostItemKey configurationKey,
            HostConfigurationManager<HostItemKey, SpaServiceConfiguration> configManager,
            ILockPolicy policy, CancellationToken cancellationToken) : base(managedObject, configuration,
            serviceProvider, agentManager, licenseManager, healthDataProvider, configurationKey, configManager, cancellationToken)
        {
            _isMembershipProviderEnabled = isMembershipProviderEnabled;
            _consoleConfiguration = consoleConfiguration;
            _cacheDataManager = cacheDataManager;
            _eventWriterHolder = eventWriterHolder;
            _archiveManager = archiveManager;
            _repositoriesLockPolicy = policy;
        }
        /// <summary>
        /// Runs one synchronization pass; ValidateConfiguration and the final log line run whether
        /// or not the preconditions pass.
        /// </summary>
        protected override void ExecuteCore()
        {
            logger.Info($"Starting '{nameof(StoreEventsTask)}'");
            TryUpdateConfiguration();
            ConfigurationLogger.Log(managedObject.DisplayName, configuration, logger);

            // CommonConfiguration is copied under the configuration lock, so later checks of
            // IsProviderEnabled, CollectSnapshot and CollectGroupMemberships see one consistent
            // set of values.
            var commonConfiguration = configuration.ExecuteWithLock(GetCommonConfiguration);
            UpdateEventExcludeFilter();
            if (ExecutePreConditions(commonConfiguration.IsProviderEnabled))
            {
                DeployAgentIfNeeded();
                // Only CommunicationException is caught here; the collection handlers rethrow it,
                // so a lost connection during storing or snapshotting ends up logged as an
                // unexpected error in the health data.
                try
                {
                    ValidateFarmId();
                    StoreEvents();
                    if (commonConfiguration.CollectSnapshot)
                    {
                        CollectReportSnapshot();
                    }

                }
                catch (CommunicationException exception)
                {
                    ExceptionHelper.LogException(logger, exception, @"Error during collection audit status.");
                    Ellavan.Spa.Core.Logging.LogUtils.LogUnexpectedError(healthDataProvider, exception);
                }
                // Archiving runs even after a CommunicationException was caught above, because it
                // sits outside that try block.
                if (_isMembershipProviderEnabled)
                {
                    ProcessArchiving(commonConfiguration.CollectGroupMemberships);
                }
            }
            ValidateConfiguration();
            logger.Info($"Finished '{nameof(StoreEventsTask)}'");
        }

        /// <summary>
        /// Fans site filters out to worker delegates, waits for them, and updates the group and
        /// role caches only when every security filter stored successfully and no cancellation was
        /// requested.
        /// </summary>
        private void StoreEvents()
        {
            logger.Info("Events collection started");
            var auditWriter = _eventWriterHolder.ContentWriter;
            using (var eventProcessor = new EventProcessorFactory(configuration, auditWriter).Create())
            {
                var auditStorageManager = new AuditStorageManager(configuration, eventProcessor, healthDataProvider,
                    GetDataServiceFactory(), cancellationToken);
                // The keys of the group and role caches are taken before any site is collected;
                // UpdateCache later fetches data only for farm sites missing from these snapshots.
                var auditSnapshot = GetSites(_cacheDataManager.GetGroups());
                var roleSnapshot = GetSites(_cacheDataManager.GetRoles());

                var securityStorageManager = new SecurityStorageManager(configuration, _cacheDataManager,
                    _eventWriterHolder.SecurityWriter, healthDataProvider,
                    GetDataServiceFactory(), cancellationToken);
                // Shared by every worker: the lambda captures this local and passes it by ref, so
                // one failed security store anywhere turns it false for all sites still running.
                var wasAuditEventCollected = true;
                var viewStorageManager =
                    new ViewEventStorageManager(configuration, _eventWriterHolder.ViewWriter, healthDataProvider,
                        GetDataServiceFactory(), new DateTimeProvider(), cancellationToken);

                // Each GetDataServiceFactory call builds a new factory from the configuration, so
                // this one is separate from those given to the storage managers.
                var dataServiceFactory = GetDataServiceFactory();

                var allFilters = SynchronizationTaskHelper.GetAllFilters(auditStorageManager, securityStorageManager,
                    viewStorageManager, dataServiceFactory.Create());
                var siteCollections = SynchronizationTaskHelper.GetAuditedSiteCollections(configuration);

                var threadSetting = configuration.ExecuteWithLock(() => new { Retention = new SharePointEventRetention(configuration.CommonConfiguration.SharePointEventRetention), MaxThreads = configuration.CommonConfiguration.MaxThreadsForSites });
                var threadsCount = threadSetting.MaxThreads;
                // A configured maximum of 0 is treated as 1, so collection still runs one site at
                // a time instead of never starting.
                if (threadsCount == 0)
                {
                    threadsCount = 1;
                }
                var usedThreads = (uint)0;
                logger.Info(string.Format(@"On collection stage will be used up to {0} threads.", threadsCount));
                var siteFiltersCollection = new Queue<SiteFilters>(allFilters.Values);
                var activeThreads = new Dictionary<SiteKey, IAsyncResult>();

                Action<SiteFilters> auditAction = filter =>
                    CollectSiteAuditEvent(filter, auditStorageManager, securityStorageManager, viewStorageManager,
                        dataServiceFactory, siteCollections, threadSetting.Retention.Period, ref wasAuditEventCollected);
                // Scheduling loop: each pass starts as many sites as free slots allow, sleeps 100
                // ms, then reaps finished invocations. For example, with 4 threads and 10 sites,
                // the first pass starts 4 and each later pass refills whatever slots were freed.
                while (siteFiltersCollection.Count > 0 || activeThreads.Count > 0)
                {
                    // On cancellation the loop waits for every running site through EndInvoke
                    // before leaving, so no worker is still writing when the flushes below run.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        foreach (var activeThread in activeThreads)
                        {
                            auditAction.EndInvoke(activeThread.Value);
                        }
                        break;
                    }
                    // Free slots are threadsCount minus usedThreads, capped by the sites still
                    // queued; with 3 threads, 2 in use and 5 queued, one site starts.
                    var threadsToAddCount = Math.Min(threadsCount - usedThreads, siteFiltersCollection.Count);
                    for (var i = 0; i < threadsToAddCount; i++)
                    {
                        var siteFilters = siteFiltersCollection.Dequeue();
                        activeThreads.Add(siteFilters.SiteKey, auditAction.BeginInvoke(siteFilters, null, null));
                        ++usedThreads;
                    }
                    Thread.Sleep(100);
                    // ToArray takes a copy of the finished entries so activeThreads can be changed
                    // while looping over them.
                    foreach (var activeThread in activeThreads.Where(s => s.Value.IsCompleted).ToArray())
                    {
                        try
                        {
                            // EndInvoke rethrows any exception that escaped CollectSiteAuditEvent,
                            // in practice the CommunicationException rethrown by its handlers.
                            auditAction.EndInvoke(activeThread.Value);
                        }
                        catch (Exception)
                        {
                            // The failed site is removed first so the loop below waits only for
                            // the other invocations; their own exceptions are ignored so that only
                            // the first failure propagates.
                            activeThreads.Remove(activeThread.Key);
                            foreach (var otherThread in activeThreads)
                            {
                                try
                                {
                                    auditAction.EndInvoke(otherThread.Value);
                                }
                                catch (Exception)
                                {
                                    // Already logged inside CollectSiteAuditEvent.
                                }
                            }
                            // Flushing before the rethrow keeps the pending audit configuration
                            // and cache state from being left unflushed on the failing path.
                            FlushAuditConfiguration();
                            FlushData();
                            throw;
                        }
                        activeThreads.Remove(activeThread.Key);
                        --usedThreads;
                    }
                }

                if (wasAuditEventCollected)
                {
                    // Both conditions must hold: a cancelled pass or a failed security store
                    // leaves the group and role caches untouched for this run.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        ActionHelper.ExecuteNoThrowAction(() =>
                            UpdateCache(_cacheDataManager, auditSnapshot, roleSnapshot),
                            ex =>
                            {
                                ExceptionHelper.LogException(logger, ex, @"Error while updating cache");
                                // A CommunicationException is rethrown out of the no-throw wrapper
                                // so that ExecuteCore handles it; any other cache error becomes a
                                // health event and collection still counts as finished.
                                if (ex is CommunicationException)
                                {
                                    throw ex;
                                }
                                LogUtils.LogEvent(healthDataProvider, EventsHelper.CannotUpdateSecurityCacheEvent(ex.Message));
                            }, ExceptionHelper.OperationCanceledExceptionType);
                    }
                }
            }
            // Runs after the event processor is disposed, on the normal path and after a
            // cancellation.
            FlushAuditConfiguration();
            FlushData();
            logger.Info("Events collection finished");
        }

        /// <summary>
        /// Stores one site's events in a fixed order: security filters, then view filters, then
        /// content audit filters. It then deletes old events if every filter succeeded.
        /// </summary>
        private void CollectSiteAuditEvent(SiteFilters siteFilters, AuditStorageManager auditStorageManager,
            SecurityStorageManager securityStorageManager, ViewEventStorageManager viewStorageManager,
            ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> serviceProviderFactory,
            IDictionary<SiteKey, SiteAuditItem> siteCollections, TimeSpan retentionPeriod, ref bool wasAuditEventCollected)
        {
            // Set before the try so that the catch blocks can log the site even when the failure
            // comes before the id is read.
            var siteCollectionId = string.Empty;
            try
            {
                var siteKey = siteFilters.SiteKey;
                var isConfigurationChanged = false;
                siteCollectionId = siteKey.Id.ToString();
                logger.Info(@"[" + siteCollectionId + @"] Started event collection.");
                var isSiteCollected = true;
                // The no-throw call rethrows CommunicationException from its handler; any other
                // failure is logged as a health event and the store counts as not done.
                foreach (var eventFilter in siteFilters.SecurityFilters)
                {
                    var isSecurityStored = ActionHelper.ExecuteNoThrowFunction(
                        () => securityStorageManager.StoreEvents(eventFilter, ref isConfigurationChanged),
                        ex =>
                        {
                            ExceptionHelper.LogException(logger, ex, @"Error during collection audit.");
                            if (ex is CommunicationException)
                            {
                                throw ex;
                            }
                            LogUtils.LogEvent(healthDataProvider, EventsHelper.GetCollectSecurityEventsUnexpectedError(ex.Message));
                        },
                        false, ExceptionHelper.OperationCanceledExceptionType);
                    if (!isSecurityStored)
                    {
                        wasAuditEventCollected = false;
                    }
                    // Because the shared flag is combined here, a failed security filter at
                    // another site also marks this site as not collected, and old events are then
                    // not deleted here.
                    isSiteCollected &= wasAuditEventCollected;
                    logger.Debug(string.Format(@"[{0}] Current site result: {1}", siteCollectionId, isSiteCollected));
                }

                foreach (var eventFilter in siteFilters.ViewFilters)
                {
                    // The &= operator on bool always evaluates its right side, so each remaining
                    // view and audit filter is still stored after an earlier one failed.
                    isSiteCollected &= ActionHelper.ExecuteNoThrowFunction(
                        () => viewStorageManager.StoreEvents(eventFilter, ref isConfigurationChanged),
                        ex =>
                        {
                            ExceptionHelper.LogException(logger, ex, @"Error while storing view events.");
                            if (ex is CommunicationException)
                            {
                                throw ex;
                            }
                            LogUtils.LogEvent(healthDataProvider, EventsHelper.GetCollectViewEventsUnexpectedError(ex.Message));
                        },
                        false, ExceptionHelper.OperationCanceledExceptionType);
                    logger.Debug(string.Format(@"[{0}] Current site result: {1}", siteCollectionId, isSiteCollected));
                }

                foreach (var eventFilter in siteFilters.AuditFilters)
                {
                    isSiteCollected &= ActionHelper.ExecuteNoThrowFunction(
                        () => auditStorageManager.StoreEvents(eventFilter, ref isConfigurationChanged),
                        ex =>
                        {
                            ExceptionHelper.LogException(logger, ex, @"Error while storing audit events.");
                            if (ex is CommunicationException)
                            {
                                throw ex;
                            }
                            LogUtils.LogEvent(healthDataProvider, EventsHelper.GetCollectContentEventsUnexpectedError(ex.Message));
                        },
                        false, ExceptionHelper.OperationCanceledExceptionType);
                    logger.Debug(string.Format(@"[{0}] Current site result: {1}", siteCollectionId, isSiteCollected));

                }

                // Old events are deleted only after a fully successful pass, so nothing is removed
                // while a filter of the site has failed to store its newer events, and only when
                // retention is enabled.
                if (isSiteCollected && configuration.ExecuteWithLock(() =>
                    new SharePointEventRetention(configuration.CommonConfiguration.SharePointEventRetention).Enabled))
                {
                    // Sites missing from the audited site collections have no SiteAuditItem with
                    // last-event times, so no deletion is attempted for them.
                    SiteAuditItem siteCollection;
                    if (siteCollections.TryGetValue(siteKey, out siteCollection))
                    {
                        ActionHelper.ExecuteNoThrowAction(
                            () => DeleteOldSiteEventsNoThrow(siteKey, siteCollection, retentionPeriod),
                            ex => LogCannotDeleteRetentionEventsForSiteError(siteKey, ex),
                            ExceptionHelper.OperationCanceledExceptionType);
                        logger.Debug(@"[" + siteCollectionId + @"] Performed requested reset force flag is enabled.");
                    }
                }

                // A store that reports a configuration change causes the audit configuration to be
                // updated under the configuration lock once the site is done.
                if (isConfigurationChanged)
                {
                    UpdateAuditConfiguration();
                }
                logger.Info(@"[" + siteCollectionId + @"] Finished event collection.");
            }
            catch (OperationCanceledException)
            {
                logger.Info(@"[" + siteCollectionId + @"] Operation canceled.");
            }
            catch (Exception ex)
            {
                logger.Error(string.Format(@"[{0}] Unexpected error - {1}", siteCollectionId, ex));
                // Logs the error; a CommunicationException is rethrown here, reaches StoreEvents
                // through EndInvoke, and stops the whole pass.
                HandleCollectEventsException(ex);
            }
        }

        /// <summary>
        /// The membership provider factory is built with the CollectGroupMemberships setting and
        /// passed to the archive move, which is called through a no-throw helper.
        /// </summary>
        private void ProcessArchiving(bool shouldCollect)
        {
            var membershipProviderFactory = AuditArchiveHelper.GetMembershipProviderFactory( serviceProvider,
                _consoleConfiguration, configuration, healthDataProvider, shouldCollect);
            AuditArchiveHelper.MoveNoThrowException(_archiveManager, membershipProviderFactory,
                healthDataProvider, cancellationToken);
        }

        /// <summary>
        /// Reads AuditConfiguration and assigns it back to the same property while holding the
        /// configuration lock; the returned value is not used.
        /// </summary>
        private void UpdateAuditConfiguration()
        {
            configuration.ExecuteWithLock(GetAuditConfiguration);
        }

        private void FlushAuditConfiguration()
        {
            configuration.ExecuteWithLock(ClearAuditConfiguration);
        }

        /// <summary>
        /// Flushes the role cache, then the group cache, both obtained from the cache data manager.
        /// </summary>
        private void FlushData()
        {
            _cacheDataManager.GetRoles().Flush();
            _cacheDataManager.GetGroups().Flush();
        }

        /// <summary>
        /// Reads the keys under the collection's lock and builds a new HashSet from them, so later
        /// additions to the collection do not change the snapshot.
        /// </summary>
        private static HashSet<SiteKey> GetSites<TValueId, T>(
            IPersistentKeyedValueCollection<SiteKey, TValueId, T> persistentKeyedValueCollection)
        {
            return persistentKeyedValueCollection
                .ExecuteWithLock(() => persistentKeyedValueCollection.Keys)
                .ToHashSet();
        }

        /// <summary>
        /// Reconciles the group and role caches with the sites of the monitored farm; without a
        /// farm, both caches are cleared and saved.
        /// </summary>
        private void UpdateCache(ICacheDataManager cacheDataManager, HashSet<SiteKey> auditSnapshot,
            HashSet<SiteKey> roleSnapshot)
        {
            logger.Debug(@"UpdateCache() - start");
            // The monitored configuration is cloned under the lock, so the farm and its sites are
            // read from that clone after the lock is released.
            var monitoredConfiguration = configuration.ExecuteWithLock(() => configuration.AuditConfiguration.MonitoredConfiguration.Clone());
            if (monitoredConfiguration.Farm != null)
            {
                var snapSites = monitoredConfiguration.Farm.ToList().Sites.Keys.ToHashSet();

                var dataService = serviceProvider.GetDataService();
                // One data service is shared by both updates and is disposed in the finally block
                // even if a fetch or a cancellation throws.
                try
                {
                    UpdateModel(snapSites, auditSnapshot, cacheDataManager.GetGroups(),
                        (key) => GetGroups(key, dataService.Get()), cacheDataManager.GetGroupsCollectionName());
                    UpdateModel(snapSites, roleSnapshot, cacheDataManager.GetRoles(), (key) => GetRoles(key, dataService.Get()),
                        cacheDataManager.GetRolesCollectionName());
                }
                finally
                {
                    dataService?.Dispose();
                }
            }
            else
            {
                CleanCollection(cacheDataManager.GetGroups(), cacheDataManager.GetGroupsCollectionName(),
                    healthDataProvider);
                CleanCollection(cacheDataManager.GetRoles(), cacheDataManager.GetRolesCollectionName(),
                    healthDataProvider);
            }
        }

        /// <summary>
        /// Holds the collection lock while the collection is cleared and saved, so no other caller
        /// sees a cleared but unsaved state.
        /// </summary>
        private static void CleanCollection<T, TValueId>(
            IPersistentKeyedValueCollection<SiteKey, TValueId, T> collection, string collectionName,
            IDataSetWriter<LogEventInfo> logDataSetWriter)
        {
            var locker = new AutoLock(collection);
            try
            {
                collection.Clear();
                collection.TrySave(logDataSetWriter, collectionName);
            }
            finally
            {
                locker.Dispose();
            }
        }

        /// <summary>
        /// Adds data for farm sites absent from the pre-collection snapshot and drops cached sites
        /// no longer in the farm. For example, farm {A,B,C}, snapshot {A} and cache {A,D}: B and C
        /// are fetched and added, D is removed, and the cache is saved. A is never refetched.
        /// </summary>
        private bool UpdateModel<T, TValueId>(HashSet<SiteKey> snapSites, HashSet<SiteKey> auditSnapSites,
            IPersistentKeyedValueCollection<SiteKey, TValueId, T> persistentCollection,
            Func<SiteKey, ICollection<T>> takeItems, string collectionName)
        {
            var isChanged = false;
            var locker = new AutoLock(persistentCollection);
            try
            {
                snapSites.ForEach(key =>
                {
                    // Cancellation is checked before each site, so a cancelled update stops
                    // between fetches and the lock is still released by the finally block.
                    cancellationToken.ThrowIfCancellationRequested();
                    if (!auditSnapSites.Contains(key))
                    {
                        var items = takeItems(key);
                        // A null result means the fetch failed with a CommunicationException. The
                        // site is then not added and stays out of the cache until a later pass
                        // fetches it.
                        if (items != null)
                        {
                            persistentCollection.Add(key, items);
                            isChanged = true;
                        }
                    }
                });
                var listOfRemovedsites = persistentCollection.Keys.Where(a => !snapSites.Contains(a)).ToHashSet();
                listOfRemovedsites.ForEach(a => persistentCollection.Remove(a));
                isChanged |= listOfRemovedsites.Count > 0;
                // True when nothing changed, because no save is needed; UpdateCache ignores this
                // result.
                var isSaved = true;
                if (isChanged)
                {
                    isSaved = persistentCollection.TrySave(healthDataProvider, collectionName);
                }
                return isSaved;
            }
            finally
            {
                locker.Dispose();
            }
        }

        /// <summary>
        /// A CommunicationException is logged and reported as a health event and then turned into
        /// null; any other exception propagates.
        /// </summary>
        private ICollection<SharePointGroup> GetGroups(SiteKey key, ISharePointDataService dataService)
        {
            try
            {
                return dataService.GetGroups(key);
            }
            catch (CommunicationException groupException)
            {
                logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot get groups for site '{0}'", key.Id),
                    groupException);
                LogUtils.LogEvent(healthDataProvider, EventsHelper.CannotGetSharePointGroupsEvent(key,
                    groupException.Message));
                return null;
            }
        }

        /// <summary>
        /// Same handling as GetGroups, for the site's role definitions.
        /// </summary>
        private ICollection<SharePointRole> GetRoles(SiteKey key, ISharePointDataService dataService)
        {
            try
            {
                return dataService.GetRoles(key);
            }
            catch (CommunicationException groupException)
            {
                logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot get roles for site '{0}'", key.Id),
                    groupException);
                LogUtils.LogEvent(healthDataProvider, EventsHelper.CannotGetSharePointRolesEvent(key,
                    groupException.Message));
                return null;
            }
        }

        /// <summary>
        /// Builds a repository report snapshot with a fresh data service. Errors are routed to
        /// HandleCollectSnapshotException, which rethrows CommunicationException so that
        /// ExecuteCore handles it.
        /// </summary>
        private void CollectReportSnapshot()
        {
            ActionHelper.ExecuteNoThrowAction(() =>
            {
                using (var dataService = GetServiceProvider().GetDataService())
                {
                    new RepositoryReportBuilder(_consoleConfiguration, healthDataProvider, cancellationToken, _repositoriesLockPolicy,
                        new LogEventFactory()).CreateSnapshot(dataService.Get(), false);
                }
            }, HandleCollectSnapshotException,
                ExceptionHelper.OperationCanceledExceptionType);
        }
        /// <summary>
        /// Creates a new service provider from the current configuration on each call.
        /// </summary>
        private ISharePointServiceProvider GetServiceProvider()
        {
            return ServiceHelper.GetSharePointServiceProvider(configuration);
        }
        private ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> GetDataServiceFactory()
        {
            return ServiceHelper.GetSharePointServiceProviderFactory(configuration);
        }

        /// <summary>
        /// Deletion errors are passed to the same handler used by the caller, which rethrows
        /// CommunicationException and otherwise logs a health event.
        /// </summary>
        private void DeleteOldSiteEventsNoThrow(SiteKey key, SiteAuditItem siteAuditItem, TimeSpan retentionPeriod)
        {
            ActionHelper.ExecuteNoThrowAction(() => DeleteOldSiteEvents(key, siteAuditItem, retentionPeriod),
                ex => LogCannotDeleteRetentionEventsForSiteError(key, ex));
        }

        /// <summary>
        /// The cutoff is measured back from the site's latest collected event, not from the current
        /// time. For example, last events on days 10, 12 and 11 with 30 days retention delete
        /// everything older than day 12 minus 30 days.
        /// </summary>
        private void DeleteOldSiteEvents(SiteKey key, SiteAuditItem siteAuditItem, TimeSpan retentionPeriod)
        {
            var lastAuditEvent = GetMaxDateTimeOfDate(siteAuditItem);
            var retentionPeriodDate = lastAuditEvent.Subtract(retentionPeriod);
            // The format puts the cutoff at {1} and the site id at {0}, matching the argument
            // order key.Id then date.
            logger.InfoFormat(CultureInfo.InvariantCulture, @"Deleting obsolete audit events older than '{1}' for the site '{0}'",
                key.Id, retentionPeriodDate.ToUniversalTime()
                    .ToString(CultureInfo.InvariantCulture));
            using (var dataService = GetServiceProvider().GetDataService())
            {
                var result = dataService.Get().DeleteEvents(key, retentionPeriodDate);
                logger.InfoFormat(CultureInfo.InvariantCulture, @"Removed {1} events for the site '{0}'", key.Id, result);
            }
        }

        private void LogCannotDeleteRetentionEventsForSiteError(SiteKey key, Exception ex)
        {
            ExceptionHelper.LogException(logger, ex, @"Error stale events cleanup for SharePoint.");
            if (ex is CommunicationException)
            {
                throw ex;
            }
            LogUtils.LogEvent(healthDataProvider,
                EventsHelper.CannotDeleteSharePointEvents(key, ex.Message));
        }

        private CommonConfiguration GetCommonConfiguration()
        {
            return new CommonConfiguration(configuration.CommonConfiguration);
        }
        private AuditConfiguration GetAuditConfiguration()
        {
            var result = configuration.AuditConfiguration;
            configuration.AuditConfiguration = result;
            return result;
        }

        private void ClearAuditConfiguration()
        {
            configuration.FlushAuditConfiguration();
        }

        /// <summary>
        /// Clones the monitored configuration without taking the configuration lock itself; the
        /// other reads in this class wrap such clones in ExecuteWithLock.
        /// </summary>
        private MonitoredConfiguration FtGetAuditConfig()
        {
            return configuration.AuditConfiguration.MonitoredConfiguration.Clone();
        }

        /// <summary>
        /// Deletes old events for every audited site, but only when automatic audit configuration
        /// and retention are both enabled. The settings are read together under one lock.
        /// </summary>
        private void DeleteOldEvents()
        {
            var settings = configuration.ExecuteWithLock(() => new
            {
                AutomaticAuditConfiguration = configuration.CommonConfiguration.AutomaticAuditConfiguration,
                Retention = new SharePointEventRetention(configuration.CommonConfiguration.SharePointEventRetention),
                MonitoredConfiguration = configuration.AuditConfiguration.MonitoredConfiguration.Clone()
            });

            if (!settings.AutomaticAuditConfiguration || !settings.Retention.Enabled)
            {
                return;
            }
            SynchronizationTaskHelper.GetAuditedSiteCollections(settings.MonitoredConfiguration.Farm)
                .ForEach(snapshot =>
            {
                DeleteOldSiteEventsNoThrow(snapshot.Key, snapshot.Value, settings.Retention.Period);
                // Cancellation is checked after each site, so the site in progress finishes its
                // deletion before the loop stops.
                cancellationToken.ThrowIfCancellationRequested();
            });
        }

        /// <summary>
        /// Returns the latest of the site's content, security and view last-event times, all
        /// converted to UTC before comparing.
        /// </summary>
        private static DateTime GetMaxDateTimeOfDate(SiteAuditItem siteAuditItem)
        {
            var lastAuditEvent = siteAuditItem.LastAuditEventTime.ToUniversalTime();
            lastAuditEvent = TimeUtils.Max(lastAuditEvent, siteAuditItem.LastSecurityEventTime.ToUniversalTime());
            lastAuditEvent = TimeUtils.Max(lastAuditEvent, siteAuditItem.LastViewEventTime.ToUniversalTime());
            return lastAuditEvent;
        }

        /// <summary>
        /// Logs the collection error; a CommunicationException is rethrown so the pass stops, and
        /// any other error becomes an unexpected-error health event.
        /// </summary>
        private void HandleCollectEventsException(Exception ex)
        {
            ExceptionHelper.LogException(logger, ex, @"Error while collection events.");
            if (ex is CommunicationException)
            {
                throw ex;
            }
            LogUtils.LogEvent(healthDataProvider, EventsHelper.GetUnexpectedError(ex.Message));
        }

        /// <summary>
        /// Same split as HandleCollectEventsException, with a snapshot-specific health event for
        /// errors that are not communication failures.
        /// </summary>
        private void HandleCollectSnapshotException(Exception ex)
        {
            ExceptionHelper.LogException(logger, ex, @"Error while collection snapshot.");
            if (ex is CommunicationException)
            {
                throw ex;
            }
            LogUtils.LogEvent(healthDataProvider, EventsHelper.CannotCollectSnapshotEvent(ex.Message));
        }
    }
}
