/*
 * Collects a tenant's SharePoint permission snapshot in one of three modes (Sit, Teams, Aic), and
 * separately gathers Teams or SharePoint usage statistics. A snapshot run opens a cloud
 * connection, a group membership lookup and principal and membership consumers, starts a principal
 * processor, lists the tenant's sites and processes them in parallel up to the configured thread
 * count. Each site's administrators, groups and web principals are sent to the processor, and the
 * ids it returns replace the collected ids in role assignments and sharing links before content
 * goes to the consumers. The instance keeps per-run state that the site tasks and the final error
 * decision share: the current processor, two flags recording site success and failure, and the
 * first caught exception. The statistics path runs without the processor and builds its counts
 * from the site list, subscription data and a Graph statistics collector.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.O365.Spa.AzureApi;
using CloudConnection = Ellavan.O365.Spa.AzureApi.CloudConnection;
using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Common;
using Ellavan.O365.Spa.Core.UsageStatistics;
using Ellavan.O365.Spa.Sit.Collect.Collect;
using Ellavan.O365.Spa.Sit.Collect.Common;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Sit.Collect.Consumer;
using Ellavan.O365.Spa.Sit.Collect.Consumer.UsageStatistics;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.Collect.RequestExecution;
using Ellavan.O365.Spa.Sit.Collect.RequestFactory;
using Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor;
using Ellavan.O365.Spa.Sit.CollectUsageStatistics.Teams;
using Ellavan.O365.Spa.Sit.CollectUsageStatistics.Teams.Model;
using Ellavan.O365.Spa.Sit.Properties;
using Ellavan.O365.Spa.Sit.GroupMembership;
using Ellavan.O365.Spa.Sit.SpoSubscriptions;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.StatusStorage;
using PrincipalType = Ellavan.O365.Spa.Sit.Collect.ObjectModel.PrincipalType;
using LockStatus = Ellavan.O365.Spa.Sit.Collect.ObjectModel.LockStatus;

namespace Ellavan.O365.Spa.Sit.Collect.Snapshot
{
    /// <summary>
    /// One instance serves several collector interfaces over a single set of configuration,
    /// consumers and request executor. Because the processor and the run flags live in fields, each
    /// snapshot call works on state that the site tasks of that call share.
    /// </summary>
    internal class SnapshotCollector : ISitCollector, ISnapshotCollector, IStatisticsCollector, ITeamsSnapshotCollector, IAicSnapshotCollector
    {
        private readonly IAuthenticatedClient _sharePointClient;
        private readonly ApiEndpointConfig _azureApiEndpoint;
        private readonly ICollectConsumer _collectConsumer;
        private readonly ICollectUsageStatisticsConsumer _statsCollectConsumer;
        private readonly IRequestExecutor _requestExecutor;
        private readonly string _tenant;
        private readonly string _tenantAdminUri;
        /// <summary>
        /// Set anew by each Collect call. The site-processing and security-group methods call it,
        /// so they only work inside Collect after it has been created.
        /// </summary>
        private IPrincipalProcessor _principalProcessor;
        private readonly ICollectStatus _collectStatus;
        private readonly CollectConfiguration _collectConfiguration;
        private readonly HostItemKey _hostItemKey;
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Holds the first exception caught in Collect, or the no-site error, and Collect throws it
        /// once its cleanup is done.
        /// </summary>
        private Exception _mainException;
        /// <summary>
        /// Set to true whenever a site fails with anything other than cancellation. Together with
        /// _siteCollected it decides whether Collect reports that no site collection was collected.
        /// </summary>
        private bool _establishingSites;
        /// <summary>
        /// Set to true by any site task that finishes without throwing. Site tasks on different
        /// threads write it, and Collect reads it only after all of them have ended.
        /// </summary>
        private bool _siteCollected;
        private readonly ILog _logger;

        public SnapshotCollector(
            HostItemKey hostItemKey,
            string tenant,
            string tenantAdminUri,
            IAuthenticatedClient sharePointClient,
            ApiEndpointConfig azureApiEndpoint,
                ICollectConsumer collectConsumer,
                CollectConfiguration collectConfiguration,
                ICollectStatus collectStatus,
            ICollectUsageStatisticsConsumer statsCollectConsumer,
            ILog logger,
            CancellationToken cancellationToken)
        {
            _sharePointClient = sharePointClient;
            _azureApiEndpoint = azureApiEndpoint;
            _collectConsumer = collectConsumer;
            _statsCollectConsumer = statsCollectConsumer;
            _collectConfiguration = collectConfiguration;
            _hostItemKey = hostItemKey;
            _collectStatus = collectStatus;
            _logger = logger;
            _cancellationToken = cancellationToken;

            // A single executor built from the request configuration and the cancellation token
            // serves every tenant and site collector this instance creates, so they share the same
            // retry settings.
            _requestExecutor = new SimpleRetryRequestExecutor(collectConfiguration.RequestConfiguration, logger, cancellationToken);

            _tenant = tenant;
            _tenantAdminUri = tenantAdminUri;
        }

        /// <summary>
        /// Each public snapshot entry point runs the same Collect pipeline. The snapshot type then
        /// picks the request factory mode, which sites are listed and whether web content is read.
        /// </summary>
        public void CollectSnapshot()
        {
            Collect(SnapshotType.Sit);
        }

        public void CollectTeamsSnapshot()
        {
            Collect(SnapshotType.Teams);
        }

        public void CollectAicSnapshot()
        {
            Collect(SnapshotType.Aic);
        }

        /// <summary>
        /// Scopes the lookup, the consumers and the processor so the processor is ended before the
        /// consumers and lookup it writes to are disposed. Cancellation is logged and rethrown. Any
        /// other exception is kept in _mainException and logged, and the kept exception is thrown
        /// only after the using blocks have run.
        /// </summary>
        private void Collect(SnapshotType snapshotType)
        {
            try
            {
                // The one connection serves both the group membership lookup and the tenant
                // collector created in CollectTenant.
                CloudConnection connection = CollectHelper.CreateConnection(_sharePointClient, snapshotType, _collectConfiguration, _azureApiEndpoint);
                using (var groupMembershipLookup =
                   new GroupMembershipPagedAsyncLookup(connection, _azureApiEndpoint.MicrosoftGraphEndpoint, _logger))
                {
                    using (IPrincipalConsumer principalConsumer = _collectConsumer.GetPrincipalConsumer())
                    {
                        using (IMembershipConsumer membershipConsumer = _collectConsumer.GetMembershipConsumer())
                        {
                            _principalProcessor = CreatePrincipalProcessor(groupMembershipLookup, principalConsumer, membershipConsumer);
                            // Processing starts before the tenant walk because site tasks hand
                            // principals to the processor while the walk is still running.
                            _principalProcessor.BeginAsyncProcessing();

                            try
                            {
                                CollectTenant(connection, snapshotType);
                            }
                            catch (OperationCanceledException)
                            {
                                // A cancelled run ends the processor too, before the consumers
                                // and lookup are disposed.
                                _principalProcessor.EndAsyncProcessing();
                                throw;
                            }

                            // Reached only when CollectTenant returns normally. Other exceptions
                            // pass out through the using blocks to the outer catch.
                            _principalProcessor.EndAsyncProcessing();
                        }
                    }
                }

                // Example: with two sites that both fail, _establishingSites is true and
                // _siteCollected is false, so the run fails. If one of them succeeds, no error is
                // raised here and the failure stays only in the collect status. An empty site list
                // sets neither flag, so it raises no error.
                if (_establishingSites && !_siteCollected)
                {
                    _mainException = new Exception(Resources.NoSiteCollectionCollectedMessage);
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info(Resources.SnapshotCollectionAborted);
                throw;
            }
            catch (Exception e)
            {
                // An exception already stored is kept in preference to the one just caught.
                if (_mainException == null)
                    _mainException = e;

                _logger.Error(string.Format(Resources.CollectErrorsWarningsFoundFormat, e));
            }

            if (_mainException != null)
            {
                throw _mainException;
            }
        }

        /// <summary>
        /// Product info picks the statistics flavour. Both paths catch their own failures, so this
        /// method does not throw for a failed collection.
        /// </summary>
        public void CollectStatistics()
        {
            if (ProductInfo.Get().IsTeams)
                CollectTeamsStatistics();
            else
                CollectSpoStatistics();
        }

        /// <summary>
        /// Builds one TeamsUsageStatistics record from whichever Teams metric groups are enabled in
        /// configuration. Each count that is not collected keeps the invalid sentinel value.
        /// </summary>
        public void CollectTeamsStatistics()
        {
            // Each flag below is true when any bit of its mask is set in EnabledTeamsMetrics (see
            // IsMetricsCollectionEnabled).
            var graphAuthUsageWithSharedAppOnlyMetrics =
                IsMetricsCollectionEnabled(UsageStatisticsConfiguration.TeamsMetrics.TeamDefChannelGuests);
            var guestUsageWithSharedAuth = IsMetricsCollectionEnabled(UsageStatisticsConfiguration.TeamsMetrics.Guests);
            // The site list is needed when any one of the four channel or storage metrics is
            // enabled, or when the Teams count is enabled.
            var siteGraphUsage = IsMetricsCollectionEnabled(
                                     UsageStatisticsConfiguration.TeamsMetrics.PrivateChannels |
                                     UsageStatisticsConfiguration.TeamsMetrics.SharedChannels |
                                     UsageStatisticsConfiguration.TeamsMetrics.TeamDefChannel |
                                     UsageStatisticsConfiguration.TeamsMetrics.StorageUsed
                                     )
                                 || IsMetricsCollectionEnabled(UsageStatisticsConfiguration.TeamsMetrics.Teams);

            // With none of the three metric groups enabled, the method only logs, and no
            // statistics record is put.
            if (!siteGraphUsage && !graphAuthUsageWithSharedAppOnlyMetrics && !guestUsageWithSharedAuth)
            {
                _logger.Info(Resources.FailedToCollectNoGraphApiMetricsNotifications);
                return;
            }

            try
            {
                // Every count starts at the collector's invalid value. A metric that is disabled
                // or fails is reported with that value and does not stop the record.
                var teamsCount = TeamsStatisticsCollector.InvalidCountValue;
                var totalStorageInMb = TeamsStatisticsCollector.InvalidCountValue;
                var allGuestUsersCount = TeamsStatisticsCollector.InvalidCountValue;
                var spoAssignedTotalUsers = TeamsStatisticsCollector.InvalidCountValue;
                var ownersCount = TeamsStatisticsCollector.InvalidCountValue;
                var membersCount = TeamsStatisticsCollector.InvalidCountValue;
                // Throws for an app mode other than None or ClientSecret. The catch below then
                // only logs, and no record is put for the run.
                var sharedAuthorization = CheckGraphApiTenantAuthProcess();
                var applyGraphUsageWithSharedAuth = graphAuthUsageWithSharedAppOnlyMetrics && sharedAuthorization;

                // The subscription-based user count is read only when shared authorization is off
                // and the Guests metric is enabled. Otherwise it keeps the invalid value.
                if (!sharedAuthorization && guestUsageWithSharedAuth)
                    spoAssignedTotalUsers = GetSpoTotalUsers(true);

                List<SiteInfo> sites = null;
                if (siteGraphUsage)
                {
                    var requestFactory =
                        CreateGraphApiRequestFactory(_sharePointClient.TenantId, sharedAuthorization);
                    // GetSites returns null on failure, which skips every site-derived count
                    // below.
                    sites = GetSites(requestFactory, true);
                }

                if (sites != null)
                {
                    if (IsMetricsCollectionEnabled(UsageStatisticsConfiguration.TeamsMetrics.Teams))
                        teamsCount = sites.Where(site => site.TeamDefaultChannel).Select(site => site.TeamId).Distinct().Count();
                    if (IsMetricsCollectionEnabled(UsageStatisticsConfiguration.TeamsMetrics.StorageUsed))
                        totalStorageInMb = GetTotalStorageInMb(sites);

                    // The Graph-based owner, member and guest counts replace the invalid values
                    // only when a site list was obtained.
                    var collectedStat = CreateTeamsStatisticsCollector()
                        .CollectTeamsStatistics(sites, _cancellationToken);

                    allGuestUsersCount = collectedStat.AllGuestUsersCount;
                    ownersCount = collectedStat.OwnersCount;
                    membersCount = collectedStat.MembersCount;
                }

                var result = new TeamsUsageStatistics(
                    _hostItemKey,
                    spoAssignedTotalUsers,
                    ownersCount,
                    membersCount,
                    allGuestUsersCount,
                    teamsCount,
                    totalStorageInMb,
                    applyGraphUsageWithSharedAuth
                    );
                _statsCollectConsumer.GetTeamsCollectStatisticsConsumer().Put(result);
            }
            catch (Exception e)
            {
                // A failure anywhere in the block is only logged as a warning. The caller gets no
                // exception and no record.
                _logger.Warn(string.Format(Resources.FailedToCollectStatisticsFormat, e));
            }
        }

        /// <summary>
        /// Builds one SPOUsageStatistics record. Values that are not collected stay null rather
        /// than using a sentinel.
        /// </summary>
        public void CollectSpoStatistics()
        {
            try
            {
                var isApplyAuthentication = CheckGraphApiTenantAuthProcess();
                int? totalUsers = null;
                int? totalStorageInMb = null;
                int? totalSites = null;
                var requestFactory = CreateGraphApiRequestFactory(_sharePointClient.TenantId, isApplyAuthentication);
                // My Site and team sites are left out of this list, unlike the Teams path.
                var sites = GetSites(requestFactory, false);

                if (sites != null)
                {
                    // totalUsers is filled with the number of listed sites, and totalStorageInMb
                    // with their clamped storage sum.
                    totalUsers = sites.Count();
                    totalStorageInMb = GetTotalStorageInMb(sites);
                }

                // The subscription-based total fills totalSites only when shared authentication is
                // off. Otherwise it stays null.
                if (!isApplyAuthentication)
                    totalSites = GetSpoTotalUsers(false);

                var result = new SPOUsageStatistics(_hostItemKey, totalSites, totalUsers, totalStorageInMb, isApplyAuthentication);
                _statsCollectConsumer.GetSpoCollectStatisticsConsumer().Put(result);
            }
            catch (Exception e)
            {
                _logger.Warn(string.Format(Resources.FailedToCollectStatisticsFormat, e));
            }
        }

        /// <summary>
        /// Lists the tenant's sites through a tenant collector built without a cloud connection.
        /// Any failure is logged and turned into null, and callers read null as "no site data".
        /// </summary>
        private List<SiteInfo> GetSites(IRequestFactory requestFactory, bool addMySiteAndTeamSites)
        {
            Tenant tenant;
            try
            {
                var tenantCollector = CreateTenantCollector(requestFactory, null, _sharePointClient.TenantId);
                tenant = tenantCollector.GetTenant();
                return tenantCollector.GetSiteInfos(tenant, addMySiteAndTeamSites).ToList();
            }
            catch (Exception e)
            {
                _logger.Warn(string.Format(Resources.FailedToCollectSiteListErrorMessageFormat, e));
                return null;
            }
        }

        /// <summary>
        /// Sums StorageUsage over all sites and clamps the result to int range. Example: a total of
        /// 3,000,000,000 becomes int.MaxValue (2,147,483,647), and an empty list gives 0.
        /// </summary>
        private static int GetTotalStorageInMb(IEnumerable<SiteInfo> sites)
        {
            var usage = sites.Sum(site => site.StorageUsage);
            return usage <= int.MaxValue
                ? Convert.ToInt32(usage)
                : int.MaxValue;
        }

        /// <summary>
        /// A bitwise test: it is true when any bit of the given mask is enabled, not only when all
        /// of them are. Example: if only StorageUsed is enabled, the four-flag mask tested in
        /// CollectTeamsStatistics still gives true.
        /// </summary>
        private bool IsMetricsCollectionEnabled(UsageStatisticsConfiguration.TeamsMetrics metric)
        {
            return (_collectConfiguration.StatisticsConfiguration.EnabledTeamsMetrics & metric) != 0;
        }

        /// <summary>
        /// Starts an asynchronous subscription listing and waits for either cancellation or its
        /// completion. Cancellation or any exception yields the invalid count value instead of
        /// throwing.
        /// </summary>
        private int GetSpoTotalUsers(bool isApplyAuthentication)
        {
            try
            {
                var subscriptionInfoReader = CollectHelper.GetSubscriptionInfoReader(_sharePointClient, _collectConfiguration, _azureApiEndpoint, _logger);
                var ar = subscriptionInfoReader.BeginListSubscriptions(null, null);
                // WaitAny returns the lowest index among the signalled handles, so cancellation
                // (index 0) wins even if the listing also finished. In that case
                // EndListSubscriptions is not called.
                if (WaitHandle.WaitAny(new[] { _cancellationToken.WaitHandle, ar.AsyncWaitHandle }) != 1)
                {
                    return TeamsStatisticsCollector.InvalidCountValue;
                }

                var subscriptions = subscriptionInfoReader.EndListSubscriptions(ar);
                return SpoLicenseCounter.ComputeTotalUsers(subscriptions, isApplyAuthentication);
            }
            catch (Exception e)
            {
                _logger.Warn(string.Format(Resources.FailedToGetSpoUsersCountFormat, e));
                return TeamsStatisticsCollector.InvalidCountValue;
            }
        }

        /// <summary>
        /// The Teams mode turns on the factory's group API option and includes My Site and team
        /// sites in the list. The tenant's Name is overwritten with the domain taken from the admin
        /// URI before the site collection consumer receives the tenant.
        /// </summary>
        private void CollectTenant(CloudConnection connection, SnapshotType snapshotType)
        {
            bool forTeams = snapshotType == SnapshotType.Teams;
            IRequestFactory requestFactory = CreateRequestFactory(_sharePointClient.TenantId, _tenant, _collectConfiguration.ConnectInfo, _collectConfiguration.RequestConfiguration, _azureApiEndpoint, _cancellationToken, forTeams);
            TenantCollector tenantCollector = CreateTenantCollector(requestFactory, connection, _sharePointClient.TenantId);
            Tenant tenant = tenantCollector.GetTenant();
            tenant.Name = RequestHelper.GetDomainNameFromTenant(_tenantAdminUri);

            // The tenant-scoped consumer stays open until the sites and both sharing lists are
            // processed, then it is disposed.
            using (ISiteCollectionConsumer siteCollectionConsumer = _collectConsumer.GetSiteCollectionConsumer(tenant))
            {
                var siteList = tenantCollector.GetSiteInfos(tenant, forTeams).ToList();

                CollectSites(siteList, tenant, siteCollectionConsumer, requestFactory, snapshotType);

                // Security groups from the tenant's guest-sharing and who-can-share lists go
                // through the processor after all sites, and each ACE receives the id the
                // processor returns.
                ProcessSecurityGroupPrincipal(tenant.GuestSharingGroupList);
                ProcessSecurityGroupPrincipal(tenant.WhoCanShareList);
            }
        }

        /// <summary>
        /// Turns each sharing ACE into a security-group principal, passes it to the processor and
        /// writes the returned id back onto the ACE.
        /// </summary>
        private void ProcessSecurityGroupPrincipal(IEnumerable<SharingAce> sharingAces)
        {
            foreach (SharingAce sharingAce in sharingAces)
            {
                var principal = new Principal
                {
                    LoginName = sharingAce.IdentityName,
                    PrincipalType = PrincipalType.SecurityGroup
                };

                var nameValidator = new ClaimEncodedNameValidator(sharingAce.IdentityName);
                // For a name that is validly encoded as an Azure AD claim, the third '|' segment
                // becomes AadId. Example: "x|y|z" gives "z". With fewer than three segments, AadId
                // is left unset.
                if (nameValidator.IsValidEncoding && nameValidator.IsAzureAdName)
                {
                    string[] nameParts = sharingAce.IdentityName.Split('|');
                    if (nameParts.Length > 2)
                        principal.AadId = nameParts[2];
                }

                sharingAce.Id = _principalProcessor.ProcessPrincipal(principal);
            }
        }

        /// <summary>
        /// Runs ProcessSiteCollection for each site as delegate async calls, keeping at most
        /// threadsCount running, and waits on the cancellation handle and the running calls
        /// together. It returns when the queue and the running set are both empty, or throws on
        /// cancellation.
        /// </summary>
        private void CollectSites(List<SiteInfo> siteList, Tenant tenant, ISiteCollectionConsumer siteCollectionConsumer, IRequestFactory requestFactory, SnapshotType snapshotType)
        {
            var threadsCount = _collectConfiguration.SitConfiguration.ThreadsCount;
            // A zero or negative setting is raised to 1, so at least one site runs at a time.
            if (threadsCount < 1)
                threadsCount = 1;

            _logger.Info(string.Format(Resources.CollectSitesWithParametersMessageFormat, threadsCount, siteList.Count));
            // No sites means neither run flag is set, so Collect raises no no-site error for an
            // empty tenant.
            if (siteList.Count == 0)
            {
                _logger.Info(Resources.NoSiteCollectionCollectedMessage);
                return;
            }

            Queue<SiteInfo> sites = new Queue<SiteInfo>(siteList);

            var processSiteAsync = new Action<SiteInfo>(
                delegate (SiteInfo siteInfo) { ProcessSiteCollection(siteInfo, tenant, siteCollectionConsumer, requestFactory, snapshotType); });

            var runningAsyncResults = new List<IAsyncResult>();
            while (true)
            {
                // Fills free slots from the queue. Example: threadsCount 4 with 3 running and 10
                // queued starts 1 site. With 4 running it starts none, and with 2 queued and none
                // running it starts 2.
                int requiredStartCount = Math.Min((threadsCount - runningAsyncResults.Count), sites.Count);
                for (int i = 0; i < requiredStartCount; ++i)
                {
                    var site = sites.Dequeue();
                    IAsyncResult asyncResult = processSiteAsync.BeginInvoke(site, null, null);
                    runningAsyncResults.Add(asyncResult);
                }

                var requestCompletionWaitHandles = new WaitHandle[runningAsyncResults.Count + 1];
                requestCompletionWaitHandles[0] = _cancellationToken.WaitHandle;
                for (int i = 0; i < runningAsyncResults.Count; i++)
                {
                    requestCompletionWaitHandles[i + 1] = runningAsyncResults[i].AsyncWaitHandle;
                }

                // Slot 0 of the wait array always holds the cancellation handle, so a WaitAny
                // result of 0 means cancellation was signalled and the running site tasks are
                // awaited before they are harvested and the cancellation is thrown below; any
                // other index means at least one site task finished.
                if (WaitHandle.WaitAny(requestCompletionWaitHandles) == 0)
                {
                    foreach (var runningAsyncResult in runningAsyncResults)
                        runningAsyncResult.AsyncWaitHandle.WaitOne();
                }

                // ToArray takes a snapshot because the list is changed inside the loop. EndInvoke
                // surfaces any exception that escaped a site call.
                foreach (var completedAsyncResult in runningAsyncResults.Where(ar => ar.IsCompleted).ToArray())
                {
                    processSiteAsync.EndInvoke(completedAsyncResult);
                    runningAsyncResults.Remove(completedAsyncResult);
                }

                // Thrown only after every finished call has been harvested. On cancellation the
                // waits above mean no site call is still running at this point.
                _cancellationToken.ThrowIfCancellationRequested();

                // The loop ends only when nothing is queued and nothing is running.
                if (sites.Count <= 0 && runningAsyncResults.Count <= 0)
                    break;
            }

            _logger.Info(string.Format(Resources.CancelReceived, _cancellationToken.IsCancellationRequested));
        }

        /// <summary>
        /// Acts as the error boundary for each site. Cancellation is only logged here, and
        /// CollectSites itself throws it. Any other failure marks _establishingSites, logs the full
        /// exception and adds an error made from just the exception message to the collect status.
        /// </summary>
        private void ProcessSiteCollection(SiteInfo siteInfo, Tenant tenant, ISiteCollectionConsumer siteCollectionConsumer, IRequestFactory requestFactory, SnapshotType snapshotType)
        {
            try
            {
                ProcessSiteCollectionInternal(siteInfo, tenant, siteCollectionConsumer, requestFactory, snapshotType);
                _siteCollected = true;
            }
            catch (OperationCanceledException)
            {
                _logger.Info(Resources.FailedToCollectSiteCollectionSnapshotCollectionAbortedMessageFormatPrefix + siteInfo.Url);
            }
            catch (Exception e)
            {
                _establishingSites = true;
                string msgFormat;
                switch (snapshotType)
                {
                    case SnapshotType.Aic:
                        msgFormat = Resources.FailedToCollectAicSiteCollectionErrorFormat;
                        break;
                    case SnapshotType.Teams:
                    case SnapshotType.Sit:
                    default:
                        msgFormat = Resources.FailedToCollectSiteCollectionErrorFormat;
                        break;
                }
                // The same format serves both strings: the log gets the whole exception with its
                // stack, the status error only the message.
                var log = string.Format(msgFormat, siteInfo.Url, Environment.NewLine, e);
                var error = string.Format(msgFormat, siteInfo.Url, Environment.NewLine, e.Message);
                _logger.Error(log);
                _collectStatus.AddCollectError(error);
            }
        }

        /// <summary>
        /// Reads one site, remaps the ids of its principals and groups into processor ids, and
        /// passes the site, its webs and, for Sit and Teams, web content and sharing links to the
        /// consumers. The ordering matters: each web's principals are extracted before its role
        /// assignments are rewritten against the map.
        /// </summary>
        private void ProcessSiteCollectionInternal(SiteInfo siteInfo, Tenant tenant, ISiteCollectionConsumer siteCollectionConsumer, IRequestFactory requestFactory, SnapshotType snapshotType)
        {
            _logger.Info(Resources.CollectingSiteCollectionMessagePrefix + siteInfo.Url);

            SiteCollector siteCollector = CreateSiteCollector(siteInfo, tenant, requestFactory);
            Site site = null;

            try
            {
                site = siteCollector.GetSite();
            }
            catch (RequestUnknownErrorException)
            {
                // If the site no longer exists, an unknown request error makes the site a silent
                // skip. If it exists, the error is rethrown and recorded as a site failure.
                if (!siteCollector.GetSiteExist())
                    return;

                throw;
            }

            // A site with NoAccess or Unknown lock status gets a collect warning and is skipped.
            // This does not count as success or failure for the run flags.
            if (!SiteCanBeCollected(site, snapshotType)) return;

            // Created anew for each site, so collected ids from one site never resolve against
            // another site's mapping.
            var oldIdToNewIdMap = new Dictionary<long, long>();

            ExtractPrincipals(site.Administrators, oldIdToNewIdMap);

            if (site.LockStatus == LockStatus.NoAccess)
            {
                return;
            }

            IReadOnlyCollection<Web> webs = siteCollector.GetWebs(snapshotType);
            // Groups are remapped before the web consumer is created because the consumer receives
            // these same group objects.
            IEnumerable<SharePointGroup> spGroups = GetDistinctSharePointGroups(webs);
            ExtractSharePointGroups(spGroups, oldIdToNewIdMap);

            using (IWebConsumer webConsumer = siteCollectionConsumer.GetWebConsumer(site, spGroups))
            {
                foreach (Web web in webs)
                {
                    ExtractPrincipals(web.Principals, oldIdToNewIdMap);
                    // Role assignments whose principal is not in the map are dropped, with a
                    // warning, from the web's list.
                    web.RoleAssignments = UpdateRoleAssignments(web.RoleAssignments, oldIdToNewIdMap);

                    using (var webObjectConsumer = webConsumer.GetSiteObjectConsumer(web))
                    {
                        // For an Admin site the method returns here, inside the first web. No
                        // content is read for any web and the closing log line is skipped.
                        if (site.SiteType == SiteType.Admin)
                        {
                            return;
                        }

                        // Only Sit and Teams runs read web content and sharing links. An Aic run
                        // stops at webs, groups and principals.
                        if (snapshotType == SnapshotType.Sit || snapshotType == SnapshotType.Teams)
                        {
                            //Collect Web Content
                            WebContent webContent = siteCollector.GetWebContent(web);
                            foreach (var item in webContent.Content)
                            {
                                item.RoleAssignments = UpdateRoleAssignments(item.RoleAssignments, oldIdToNewIdMap);
                                webObjectConsumer.Put(item);
                            }

                            foreach (var item in webContent.SharingLinks)
                            {
                                item.RoleAssignments = UpdateRoleAssignments(item.RoleAssignments, oldIdToNewIdMap);

                                // Ids in a sharing link that are not in the map become -1 (see
                                // FindCorrespondNewIdOrThrow).
                                UpdateSharingLinksInfo(item, oldIdToNewIdMap);

                                webObjectConsumer.Put(item);
                            }
                        }
                    }
                }
            }

            _logger.Info(Resources.CollectingEndedMessagePrefix + siteInfo.Url);
        }

        /// <summary>
        /// Keeps one instance per group as judged by SharePointGroupEqualityComparer. When several
        /// webs hold equal groups, the instance seen first is the one returned and later remapped.
        /// </summary>
        private static IEnumerable<SharePointGroup> GetDistinctSharePointGroups(IEnumerable<Web> webs)
        {
            var spGroups = new HashSet<SharePointGroup>(new SharePointGroupEqualityComparer());
            foreach (Web web in webs)
            {
                foreach (var sharePointGroup in web.SharePointGroups)
                {
                    if (!spGroups.Contains(sharePointGroup))
                        spGroups.Add(sharePointGroup);
                }
            }

            return spGroups;
        }

        /// <summary>
        /// Returns false for NoAccess and Unknown lock status, after adding a warning whose wording
        /// depends on the snapshot type for NoAccess. Every other status returns true.
        /// </summary>
        private bool SiteCanBeCollected(Site site, SnapshotType snapshotType)
        {
            if (site.LockStatus == LockStatus.NoAccess)
            {
                string message;
                switch (snapshotType)
                {
                    case SnapshotType.Sit:
                    case SnapshotType.Teams:
                        message = string.Format(Resources.FailedToCollectSiteCollectionNoAccessFormat, site.Url);
                        break;
                    case SnapshotType.Aic:
                        message = string.Format(Resources.FailedToCollectAicSiteCollectionNoAccessFormat, site.Url);
                        break;
                    default:
                        message = string.Format(Resources.FailedToCollectSiteCollectionNoAccessFormat, site.Url);
                        break;
                }
                
                _collectStatus.AddCollectWarning(message);
                return false;
            }

            if (site.LockStatus == LockStatus.Unknown)
            {
                var message = string.Format(Resources.FailedToCollectSiteCollectionNoRightsFormat, site.Url);
                _collectStatus.AddCollectWarning(message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each group gets an id from GenerateId rather than from ProcessPrincipal, reusing an
        /// existing mapping for its old id. Its members are then remapped through the same map.
        /// </summary>
        private void ExtractSharePointGroups(IEnumerable<SharePointGroup> spGroups, IDictionary<long, long> oldIdToNewIdMap)
        {
            foreach (var spGroup in spGroups)
            {
                long newGroupId;
                if (oldIdToNewIdMap.ContainsKey(spGroup.Id))
                {
                    newGroupId = oldIdToNewIdMap[spGroup.Id];
                }
                else
                {
                    newGroupId = _principalProcessor.GenerateId();
                    oldIdToNewIdMap.Add(spGroup.Id, newGroupId);
                }

                UpdatePrincipalId(spGroup, newGroupId);

                ExtractPrincipals(spGroup.Members, oldIdToNewIdMap);
            }
        }

        /// <summary>
        /// Sends a principal to the processor only the first time its old id is seen on this site.
        /// Example: admin id 7 maps to 1001, and a web principal with id 7 later gets 1001 without
        /// another ProcessPrincipal call. Each principal object's Id is overwritten in place.
        /// </summary>
        private void ExtractPrincipals(IEnumerable<Principal> principals, IDictionary<long, long> oldIdToNewIdMap)
        {
            foreach (var principal in principals)
            {
                long newPrincipalId;
                if (oldIdToNewIdMap.ContainsKey(principal.Id))
                {
                    newPrincipalId = oldIdToNewIdMap[principal.Id];
                }
                else
                {
                    newPrincipalId = _principalProcessor.ProcessPrincipal(principal);
                    oldIdToNewIdMap.Add(principal.Id, newPrincipalId);
                }

                UpdatePrincipalId(principal, newPrincipalId);
            }
        }

        private static void UpdatePrincipalId(SharePointGroup principal, long newPrincipalId)
        {
            principal.Id = newPrincipalId;
        }

        private static void UpdatePrincipalId(Principal principal, long newPrincipalId)
        {
            principal.Id = newPrincipalId;
        }

        /// <summary>
        /// Rewrites creator, group, link-claim and invitee ids on every available link. Optional
        /// ids are touched only when they hold a value, and null invitees are skipped.
        /// </summary>
        private void UpdateSharingLinksInfo(SharingLink sharingLink, IReadOnlyDictionary<long, long> oldIdToNewIdMap)
        {
            foreach (var availableLink in sharingLink.AvailableLinks)
            {
                availableLink.CreatedById = FindCorrespondNewIdOrThrow(availableLink.CreatedById, oldIdToNewIdMap, Resources.MissingPrincipalErrorMessageFormatCreatedBy);
                availableLink.GroupId = FindCorrespondNewIdOrThrow(availableLink.GroupId, oldIdToNewIdMap, Resources.MissingPrincipalErrorMessageFormatGroupId);

                if (availableLink.LinkClaimId.HasValue)
                    availableLink.LinkClaimId = FindCorrespondNewIdOrThrow(availableLink.LinkClaimId.Value, oldIdToNewIdMap, Resources.MissingPrincipalErrorMessageFormatLinkClaimId);

                if (availableLink.Invitees != null)
                {
                    foreach (Invitee invitee in availableLink.Invitees.Where(invitee => invitee != null))
                    {
                        if (invitee.PId.HasValue)
                            invitee.PId = FindCorrespondNewIdOrThrow(invitee.PId.Value, oldIdToNewIdMap, Resources.MissingPrincipalErrorMessageFormatInviteePId);
                        if (invitee.InvitedBy.HasValue)
                            invitee.InvitedBy = FindCorrespondNewIdOrThrow(invitee.InvitedBy.Value, oldIdToNewIdMap, Resources.MissingPrincipalErrorMessageFormatInviteeInvitedBy);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the mapped id when the old id is present. Otherwise it logs a warning naming the
        /// field and the id, and returns -1 without throwing.
        /// </summary>
        private long FindCorrespondNewIdOrThrow(long id, IReadOnlyDictionary<long, long> oldIdToNewIdMap, string msg)
        {
            if (oldIdToNewIdMap.ContainsKey(id))
            {
                return oldIdToNewIdMap[id];
            }

            _logger.Warn(string.Format(Resources.MissingPrincipalErrorMessageFormat, msg, id));

            return -1;
        }

        /// <summary>
        /// Builds a new list holding only the assignments whose principal is mapped, and their
        /// PrincipalId is changed in place. Example: assignments for ids 5 and 9 with only 5 mapped
        /// to 1001 give one entry with PrincipalId 1001 and a warning for 9.
        /// </summary>
        private ICollection<RoleAssignment> UpdateRoleAssignments(IEnumerable<RoleAssignment> roleAssignments, IReadOnlyDictionary<long, long> oldIdToNewIdMap)
        {
            var newRoleAssignments = new List<RoleAssignment>();
            foreach (RoleAssignment roleAssignment in roleAssignments)
            {
                if (oldIdToNewIdMap.ContainsKey(roleAssignment.PrincipalId))
                {
                    roleAssignment.PrincipalId = oldIdToNewIdMap[roleAssignment.PrincipalId];
                    newRoleAssignments.Add(roleAssignment);
                }
                else
                {
                    _logger.Warn(string.Format(Resources.PrincipalWithSpecifiedIdHasNotBeenFoundErrorMessageFormat, roleAssignment.PrincipalId));
                }
            }

            return newRoleAssignments;
        }

        /// <summary>
        /// The processor shares the collector's cancellation token and writes through the consumers
        /// that Collect owns and disposes.
        /// </summary>
        private IPrincipalProcessor CreatePrincipalProcessor(IGroupMembersPagedAsyncLookup groupMembershipLookup, IPrincipalConsumer principalConsumer, IMembershipConsumer membershipConsumer)
        {
            var result =
                new Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor.PrincipalProcessor(
                            groupMembershipLookup,
                            _collectConfiguration.MembershipConfiguration,
                            principalConsumer,
                            membershipConsumer,
                            _logger,
                            _cancellationToken);
            return result;
        }

        /// <summary>
        /// The cloudConnection argument is null on the statistics path (GetSites), and the
        /// connection from Collect on the snapshot path.
        /// </summary>
        private TenantCollector CreateTenantCollector(IRequestFactory requestFactory, CloudConnection cloudConnection, string tenant)
        {
            return new TenantCollector(_tenant, tenant, requestFactory, _requestExecutor, _collectConfiguration, cloudConnection, _azureApiEndpoint, _logger, _cancellationToken);
        }

        private SiteCollector CreateSiteCollector(SiteInfo info, Tenant tenant, IRequestFactory requestFactory)
        {
            return new SiteCollector(info, tenant, _collectStatus, requestFactory, _requestExecutor, _collectConfiguration, _logger, _cancellationToken);
        }

        /// <summary>
        /// Shared authorization always uses the certificate Graph factory with its group API option
        /// off. Otherwise the factory follows the configured auth mode.
        /// </summary>
        private IRequestFactory CreateGraphApiRequestFactory(string tenant, bool sharedAuth)
        {
            return sharedAuth
                ? new GraphAPITokenCertRequestFactory(_sharePointClient.TenantId, _tenant, false, _collectConfiguration.ConnectInfo, _collectConfiguration.RequestConfiguration, _azureApiEndpoint, _cancellationToken)
                : CreateRequestFactory(tenant, _tenant, _collectConfiguration.ConnectInfo, _collectConfiguration.RequestConfiguration, _azureApiEndpoint, _cancellationToken);
        }

        /// <summary>
        /// Opens its own Teams connection on each call instead of reusing the snapshot connection.
        /// </summary>
        private TeamsStatisticsCollector CreateTeamsStatisticsCollector()
        {
            var tenantPath =
                CollectHelper.CreateConnection(_sharePointClient, SnapshotType.Teams, _collectConfiguration, _azureApiEndpoint);
            var msGraphApiCollector = new GraphApiStatisticsCollector(new MsGraphApiConnection(tenantPath, _azureApiEndpoint.MicrosoftGraphEndpoint), LogManager.GetLogger<TeamsStatisticsCollector>());
            return new TeamsStatisticsCollector(msGraphApiCollector, _collectConfiguration.StatisticsConfiguration.EnabledTeamsMetrics);
        }

        /// <summary>
        /// Maps the app mode to the shared-authorization flag: None gives false, ClientSecret gives
        /// true, and any other value throws ArgumentOutOfRangeException.
        /// </summary>
        private bool CheckGraphApiTenantAuthProcess()
        {
            var appMode = _collectConfiguration.ConnectInfo.CaMode;
            switch (appMode)
            {
                case CommonAppMode.None:
                    return false;
                case CommonAppMode.ClientSecret:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Chooses a factory by auth mode: Azure and Cert use Graph token factories, and SPApp uses
        /// the SharePoint app factory. Any other mode throws InvalidOperationException. forGroupApi
        /// defaults to false, so only the snapshot path can turn it on.
        /// </summary>
        private static IRequestFactory CreateRequestFactory(string tenant, string adminUri, ConnectInfo connectInfo, RequestConfiguration requestConfig, ApiEndpointConfig endpoints, CancellationToken cancellationToken, bool forGroupApi = false)
        {
            switch (connectInfo.AuthMode)
            {
                case AuthMode.Azure: return new GraphAPITokenRequestFactory(adminUri, forGroupApi, connectInfo, requestConfig, endpoints, cancellationToken);
                case AuthMode.SPApp: return new SPAppRequestFactory(tenant, adminUri, forGroupApi, connectInfo, requestConfig, cancellationToken);
                case AuthMode.Cert: return new GraphAPITokenCertRequestFactory(tenant, adminUri, forGroupApi, connectInfo, requestConfig, endpoints, cancellationToken);
                default:
                    throw new InvalidOperationException(string.Format(Properties.Resources.UnexpectedOrNotSupportedAuthModeErrorMessageFormat, connectInfo.AuthMode));
            }
        }

    }
}
