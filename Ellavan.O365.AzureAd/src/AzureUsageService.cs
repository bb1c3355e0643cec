/*
 * Runs on each timer tick over every enabled Azure AD container and its scopes, deciding per scope
 * whether the license user count needs refreshing and whether usage statistics are due. Snapshot
 * times come from the state-in-time service client. The scope's repository path both locates its
 * saved license usage settings and, hashed, keys an in-memory cache of them. Usage info is fetched
 * only when at least one job is due. The license update and the statistics send then run in
 * separate try blocks, so a failure in one does not stop the other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.UsageStatistics;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Security;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAd.Snapshot.SnapshotCollector;
using Ellavan.O365.AzureServiceClient.StateInTime;

namespace Ellavan.O365.AzureAd
{
    public class AzureUsageService : TimerService
    {
        /// <summary>
        /// Keeps license usage settings across ticks, keyed by the SHA-1 hash of the lower-cased
        /// repository path, so each scope's settings are loaded through the manager only on first
        /// visit.
        /// </summary>
        private readonly Dictionary<string, LicenseUsageSettings> _currentLicenseUsers;

        protected override void TimerAction()
        {
            using (var snapshotServiceClient = new AzureStateInTimeServiceClient())
            {
                var containerSettingList = AuditCoreHelpers.ConfigServerHelpers.CommonContainerConfigurationProvider.GetContainerConfiguration(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid);

                foreach (var settings in containerSettingList)
                {
                    if (!settings.AuditSystemSettings.Enabled) continue;
                    foreach (var scopeCommonSettings in settings.ScopeCommonSettings)
                    {
                        var snapshotsFromTimeStamp = snapshotServiceClient.GetAzureSnapshots(settings.Id, scopeCommonSettings.Id);

                        var repoPath = GetPathForUsageSettings(settings, scopeCommonSettings);

                        var manager = new LicenseUsageStatisticsManager(repoPath);
                        // Lower-casing before hashing makes paths that differ only in letter case
                        // share one cache entry.
                        var tenantNameHash = Hash.CreateSHA1Hash(repoPath.ToLower());
                        LicenseUsageSettings usageSettings;
                        if (!_currentLicenseUsers.TryGetValue(tenantNameHash, out usageSettings))
                        {
                            manager.TryLoad(out usageSettings);
                            _currentLicenseUsers.Add(tenantNameHash, usageSettings);
                        }

                        var isNeedLicenseUpdate = IsNeedLicenseUpdate(snapshotsFromTimeStamp, usageSettings.UsageTimestamp);
                        var isStatNeed = IsStatisticalSendingNeed(settings, scopeCommonSettings, out var statisticsSenderScheduleHelper);
                        // Neither job due means no usage info request for this scope.
                        if (!isNeedLicenseUpdate && !isStatNeed) continue;

                        // Without usage info both jobs wait for a later tick, and nothing is
                        // marked as done.
                        if (!snapshotServiceClient.TryGetUsageInfo(settings.Id, scopeCommonSettings.Id, out var usageInfo))
                        {
                            continue;
                        }

                        if (isNeedLicenseUpdate)
                        {
                            try
                            {
                                UpdateLicenseUsers(settings, scopeCommonSettings, usageInfo.EnabledUsersCount);

                                // The timestamp is saved only after the counter update succeeds,
                                // so a failure keeps the old value and the update is retried next
                                // tick; the stored value is the last element of the snapshot list.
                                usageSettings.UsageTimestamp = snapshotsFromTimeStamp.Last();
                                manager.Save(usageSettings);
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceError("AzureAd. Error while updating license settings. " + ex);
                            }
                        }

                        if (isStatNeed)
                        {
                            try
                            {
                                // The helper is non-null here because isStatNeed is true only
                                // after IsStatisticalSendingNeed created it; its
                                // UpdateLastSendTime is passed on so the send can be recorded.
                                ProcessStatistics(settings, scopeCommonSettings, statisticsSenderScheduleHelper.UpdateLastSendTime, usageInfo);
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceError("AzureAd. Error while sending application statistics. " + ex);
                            }
                        }

                    }
                }
            }
        }


        /// <summary>
        /// True when snapshots exist and either nothing was processed yet (default DateTime) or the
        /// newest snapshot is later than the processed one. With snapshots T1 &lt; T2, stored T1
        /// gives true, stored T2 gives false, and an empty list gives false.
        /// </summary>
        private bool IsNeedLicenseUpdate(ICollection<DateTime> dates, DateTime processedTimestamp)
        {
            return dates.Any() && (processedTimestamp == default(DateTime) || dates.OrderBy(d => d).Last() > processedTimestamp);
        }


        /// <summary>
        /// Adds usersCount as license users for this audit system and scope through a new manager,
        /// writes the counter, then traces the count.
        /// </summary>
        private void UpdateLicenseUsers(Ellavan.AuditCoreHelpers.ConfigurationDataModel.CommonContainerConfiguration settings, Ellavan.AuditCoreHelpers.ConfigurationDataModel.ScopeCommonSettings scopeSettings, int usersCount)
        {
            var licenseUsageManager = new AzureAdLicenseUsageManager(settings.AuditSystemSettings.Id, scopeSettings.Id);

            licenseUsageManager.AddLicenseUsers(usersCount);
            licenseUsageManager.WriteLicenseCounter();

            Trace.TraceInformation(string.Format(UsageStatisticsResource.AzureAdUsersCounterTrace, usersCount));

        }

        /// <summary>
        /// Both the container's usage statistics flag and the snapshot statistics flag from the
        /// short-term archive settings must be on; only then is the helper created at the scope's
        /// managed object path and asked about the interval in days. Any earlier false leaves
        /// watcher null.
        /// </summary>
        private bool IsStatisticalSendingNeed(Ellavan.AuditCoreHelpers.ConfigurationDataModel.CommonContainerConfiguration settings, Ellavan.AuditCoreHelpers.ConfigurationDataModel.ScopeCommonSettings scopeSettings, out StatisticsSenderScheduleHelper watcher)
        {
            watcher = null;
            if (settings.CommonSettings.UsageStatisticsSettings.Enabled)
            {
                var repPathManager = new SnapshotRepositoryPathManager(scopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                var statSettingsManagedObjectPath = repPathManager.GetManagedObjectPath();
                var statSettings = AzureAdStatisticSettingsManager.GetSettings(settings.CommonSettings.AuditArchive.ShortTermArchivePath);

                if (statSettings.SnapshotStatisticEnable)
                {
                    watcher = new StatisticsSenderScheduleHelper(statSettingsManagedObjectPath);

                    return watcher.NeedToSendStatistic(statSettings.SnapshotStatisticIntervalDays);
                }
            }
            return false;
        }

        /// <summary>
        /// Puts the three user counts from usageInfo into a consumer, then runs a work item that
        /// sends them as one counters frame tagged with scope, monitoring plan and product ids.
        /// </summary>
        private void ProcessStatistics(Ellavan.AuditCoreHelpers.ConfigurationDataModel.CommonContainerConfiguration settings, Ellavan.AuditCoreHelpers.ConfigurationDataModel.ScopeCommonSettings scopeSettings, Action statisticTimeUpdater, UsageInfo usageInfo)
        {
            var dataCollector = new StatisticConsumer();

            dataCollector.Process(new NameValueFrame(Resources.TechnicalResources.StatisticAllUsers, usageInfo.AllUsersCount));
            dataCollector.Process(new NameValueFrame(Resources.TechnicalResources.StatisticGuestUsers, usageInfo.GuestUsersCount));
            dataCollector.Process(new NameValueFrame(Resources.TechnicalResources.StatisticCloudOnlyUsers, usageInfo.CloudOnlyUsersCount));

            // The frame comes from a delegate, so its fields and the shallow copy of the counters
            // are taken when the work item calls it.
            new StatisticsSenderWorkItem<DataCollectorCountersFrame>(() => new DataCollectorCountersFrame
            {
                ScopeItemId = scopeSettings.Id.ToString(),
                MonitoringPlanId = scopeSettings.ContainerId.ToString(),
                ProductId = settings.CommonSettings.Meta.ProductId.ToString(),
                Counters = UsageActivityFrameServices.ShallowCopy(dataCollector.GetCurrentCounters())

            }, new DataCollectorCountersFrameSenderCreator(), statisticTimeUpdater).Process();
        }

        /// <summary>
        /// Resolves the scope's base managed object path inside the short-term archive through a
        /// tenant mapper and the external scope naming handler.
        /// </summary>
        private static string GetPathForUsageSettings(Ellavan.AuditCoreHelpers.ConfigurationDataModel.CommonContainerConfiguration settings, Ellavan.AuditCoreHelpers.ConfigurationDataModel.ScopeCommonSettings scopeSettings)
        {
            var repContainer = new RepositoryPathManager(scopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath, new AzureAdTenantRepositoryMapper(settings.CommonSettings.AuditArchive.ShortTermArchivePath, new AzureAdScopeNamingHandlerExternal(settings.CommonSettings.AuditArchive.ShortTermArchivePath)));
            var repPath = repContainer.GetBaseManagedObjectPath();
            return repPath;
        }
    }
}
