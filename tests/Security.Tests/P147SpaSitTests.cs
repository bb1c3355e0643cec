using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Sit.Collect;
using Ellavan.Spa.Sit.Collect.PrincipalProcessor;
using Ellavan.Spa.Sit.Snapshot;
using Ellavan.Spa.Sit.Snapshot.Adapter;
using Ellavan.Spa.Sit.GroupMembers;
using Xunit;
using SpaSitConfiguration = Ellavan.Spa.Services.Interfaces.StateInTime.SitConfiguration;
using CustomAuditItems = Ellavan.Spa.Services.Interfaces.CustomAuditItems;
using SiteCollectionMetrics = Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection.SiteCollectionMetrics;
using CustomAuditItem = Ellavan.Spa.Services.Interfaces.CustomAuditItem;
using StatisticsConfigurationHelper = Ellavan.Spa.Sit.CollectUsageStatistics.StatisticsConfigurationHelper;

namespace Security.Tests
{
    // The on-premises state-in-time collect (147's SitCollectorFactory and SitCollector) against a
    // SharePoint-side service made here, writing its snapshot to a temporary folder.
    public class P147SpaSitTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "p147-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        private sealed class SharePointSide : IStateInTimeService
        {
            public readonly List<STSiteCollection> SiteCollections = new List<STSiteCollection>();
            public readonly Dictionary<Guid, List<STWebSite>> WebSites = new Dictionary<Guid, List<STWebSite>>();
            public SitConfiguration Configuration;
            public readonly Guid WebApplicationId = Guid.NewGuid();

            public void UpdateConfiguration(SitConfiguration configuration) => Configuration = configuration;
            public STFarm GetFarm() => new STFarm { Id = Guid.NewGuid(), FarmAccount = new Principal { Id = 1, Name = "contoso\\farm", Type = PrincipalType.User } };
            public IEnumerable<STWebApplication> GetWebApplications() =>
                new[] { new STWebApplication { Id = WebApplicationId, Name = "Portal", Url = "http://portal" } };
            public IEnumerable<STSiteCollection> GetSiteCollections(Guid webApplicationId) => SiteCollections;
            public IEnumerable<STWebSite> GetWebSites(SiteKey siteCollection) => WebSites[siteCollection.Id];
            public IEnumerable<SiteContentObject> GetSiteContent(WebSiteKey webSite) => new SiteContentObject[0];
        }

        // The directory: every account is a user with no members, answered at once.
        private sealed class AccountDirectory : IGroupMembersPagedAsyncLookup
        {
            public IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object state)
            {
                var principal = searchRequest.Principal;
                principal.IsGroup = principal.IsGroup ?? false;
                return System.Threading.Tasks.Task.FromResult(new MemberSearchResult(principal, new List<PrincipalInfo>(), null));
            }

            public MemberSearchResult EndSearch(IAsyncResult asyncResult) => ((System.Threading.Tasks.Task<MemberSearchResult>)asyncResult).Result;
            public void Abort(IAsyncResult asyncResult) { }
            public void Dispose() { }
        }

        private sealed class Status : ICollectStatus
        {
            public readonly List<string> Warnings = new List<string>();
            public readonly List<string> Errors = new List<string>();
            public void NotifyCollectionStarted() { }
            public void NotifyCollectFinished() { }
            public void AddCollectError(string error) => Errors.Add(error);
            public void AddCollectFailed(string error) => Errors.Add(error);
            public void AddCollectWarning(string warning) => Warnings.Add(warning);
            public bool IsCollectFinished() => false;
        }

        private sealed class ManagedObject : ManagedObjectSettings, IManagedObjectConfiguration
        {
            public HashSet<string> IncludedWebApplications { get; } = new HashSet<string>();
            public HashSet<string> ExcludedWebApplications { get; } = new HashSet<string>();
            public HashSet<string> IncludedSiteCollections { get; } = new HashSet<string>();
            public HashSet<string> ExcludedSiteCollections { get; } = new HashSet<string> { "http://portal/sites/old/" };
            public HashSet<string> ExcludedSitSc { get; } = new HashSet<string>();
            public HashSet<string> ExcludedSitItemLocations { get; } = new HashSet<string>();
            public CustomAuditItems SelectedAuditItems { get; set; } = new CustomAuditItems();
            public string ProviderConfigFile => null;
            public void Lock() => Monitor.Enter(this);
            public void Unlock() => Monitor.Exit(this);
        }

        private static STSiteCollection SiteCollection(Guid id, string url, LockStatus lockStatus, Guid rootWeb) =>
            new STSiteCollection { Id = new SiteKey { Id = id, Url = url }, Name = url, Url = url, LockStatus = lockStatus, RootSite = new WebSiteKey { Id = rootWeb } };

        private static STWebSite Web(Guid siteCollection, Guid web, string url)
        {
            var user = new SharePointUser { Id = 7, Name = "contoso\\anna" };
            var owners = new SharePointGroup { Id = 3, Name = "Owners, Site A" };
            owners.Members.Add(user);
            var site = new STWebSite
            {
                Id = new ObjectKey { Id = web, WebSiteKey = new WebSiteKey { Id = web, SiteKey = new SiteKey { Id = siteCollection } } },
                Name = "Home",
                Url = url,
                HasUniqueRoleAssignments = true
            };
            site.SharePointGroups.Add(owners);
            site.Principals.Add(user);
            site.Levels.Add(new Level { Id = 1073741829, Name = "Full Control", Mask = RolePermissions.FullMask });
            site.RoleAssignments.Add(new RoleAssignment { PrincipalId = 3, LevelId = 1073741829 });
            return site;
        }

        // SitCollectorFactory joins the collector, the principal processor and the collect
        // consumer; its archive writer needs the product's native zip library, so the snapshot
        // goes to the uncompressed writer of the same snapshot Factory.
        private ISitCollector Collector(SharePointSide sharePoint, Status status)
        {
            var sitConfiguration = new SpaSitConfiguration { ThreadCount = 2, ResolveAdThreadCount = 1, ResolveAdRowLimit = 100, ListItemQueryRowLimit = 100 };
            var consumer = new CollectConsumerAdapter(Factory.GetUncompressedSnapshotWriter(Snapshot));
            var processor = new PrincipalProcessor(new AccountDirectory(),
                new MConfig { PageSize = 100, MaxThreads = 1, RetryTimeout = 1 },
                consumer.GetPrincipalConsumer(), consumer.GetMembershipConsumer(), status, CancellationToken.None);
            return new SitCollector(new CustomResourceWrapper<IStateInTimeService>(sharePoint, (s, disposing) => { }),
                consumer, processor, status, sitConfiguration, new ManagedObject(), CancellationToken.None,
                global::Common.Logging.LogManager.GetLogger("P147"));
        }

        private string Snapshot => Path.Combine(root, "snapshot");

        // The collect job: the filters go to the SharePoint side first (urls without their
        // trailing slash), then the farm is walked and written as a snapshot that reads back:
        // the site collection, and in its own part the web's group (its name holds the CSV
        // separator), its user and the group's permission on the web.
        [Fact]
        public void Collect_WritesTheFarmSnapshot_ThatReadsBack()
        {
            Guid scId = Guid.NewGuid(), web = Guid.NewGuid();
            var sharePoint = new SharePointSide();
            sharePoint.SiteCollections.Add(SiteCollection(scId, "http://portal/sites/a", LockStatus.None, web));
            sharePoint.WebSites[scId] = new List<STWebSite> { Web(scId, web, "http://portal/sites/a") };
            var status = new Status();

            using (var collector = Collector(sharePoint, status))
                collector.Collect();

            Assert.Equal(new[] { "http://portal/sites/old" }, sharePoint.Configuration.ExcludeSiteCollections);
            Assert.Empty(status.Errors);
            using (var reader = Factory.GetUncompressedSnapshotReader(Snapshot))
            {
                var siteCollection = Assert.Single(reader.GetCommonSnapshotReader().GetSiteCollectionProvider());
                Assert.Equal("http://portal/sites/a", siteCollection.Url);
                var sc = reader.GetSiteCollectionSnapshotReader(siteCollection.Id);
                var group = Assert.Single(sc.GetGroupProvider());
                Assert.Equal("Owners, Site A", group.Name);
                Assert.Equal("contoso\\anna", Assert.Single(sc.GetUserProvider()).Name);
                var permission = Assert.Single(sc.GetGroupPermissionProvider());
                Assert.Equal(group.Id, permission.SpGroupId);
                Assert.Equal("Home", Assert.Single(sc.GetObjectProvider()).Name);
            }
        }

        // A site collection the account may not read (NoAccess) is skipped with a warning; when
        // nothing at all could be collected the collect fails.
        [Fact]
        public void Collect_SkipsALockedSiteCollection_AndFailsWhenNothingIsLeft()
        {
            Guid scId = Guid.NewGuid(), web = Guid.NewGuid();
            var sharePoint = new SharePointSide();
            sharePoint.SiteCollections.Add(SiteCollection(scId, "http://portal/sites/locked", LockStatus.NoAccess, web));
            sharePoint.WebSites[scId] = new List<STWebSite> { Web(scId, web, "http://portal/sites/locked") };
            var status = new Status();

            using (var collector = Collector(sharePoint, status))
            {
                var e = Assert.ThrowsAny<Exception>(() => collector.Collect());
                Assert.Equal("State-in-Time data not processed", e.Message);
            }

            Assert.Contains(status.Warnings, w => w.Contains("http://portal/sites/locked"));
        }

        // A site collection's metrics record (its six pre-pass fields) reads back as written.
        [Fact]
        public void SiteCollectionMetrics_ReadsBackTheRecordItWrites()
        {
            var csv = SiteCollectionMetrics.ConvertToCsv(new SiteCollectionMetrics(true, false, 1, 4, 2, 7));
            var metrics = SiteCollectionMetrics.ConvertFromCsv(csv);
            Assert.Equal(new object[] { true, false, 1, 4, 2, 7 }, new object[] { metrics.HasBreakInheritance, metrics.ShareByLinkEnabled,
                metrics.AnonymousSharingSitesCount, metrics.SitesCount, metrics.EmptyGroupsCount, metrics.GroupsCount });
        }

        // An update found by sid that carries only the sid keeps the logon name and distinguished
        // name the map knows for the principal, and takes its other fields.
        [Fact]
        public void PrincipalsMap_SidOnlyUpdate_KeepsTheKnownAccountNames()
        {
            Func<byte[]> sid = () => new byte[] { 1, 2, 0, 0, 0, 0, 0, 5, 32, 0, 0, 0, 33, 2, 0, 0 }; // S-1-5-32-545, read twice
            var map = new PrincipalsMap();
            map.AddPrincipal(new PrincipalInfo { LogonName = "contoso\\anna", DistinguishedName = "CN=Anna,DC=contoso", BinarySid = sid() }, new State { Id = 7 });

            Assert.True(map.TryUpdatePrincipal(new PrincipalInfo { BinarySid = sid(), IsGroup = false }, out var state));
            var stored = Assert.Single(map.GetPrincipals(s => false, s => false, s => true)).Key;
            Assert.Equal(7, state.Id);
            Assert.Equal("contoso\\anna", stored.LogonName);
            Assert.Equal("CN=Anna,DC=contoso", stored.DistinguishedName);
            Assert.False(stored.IsGroup);
        }

        // Usage statistics take a web application whose audit flags hold USAGE among others, as
        // they do a site collection; one audited for views only stays out.
        [Fact]
        public void UsageStatistics_IncludeAWebApplicationAuditedForUsageAndViews()
        {
            var items = new[]
            {
                new CustomAuditItem { ObjectType = SharePointObjectType.WebApplication, Url = "http://portal", AuditType = SharePointAuditType.USAGE | SharePointAuditType.VIEW },
                new CustomAuditItem { ObjectType = SharePointObjectType.WebApplication, Url = "http://views", AuditType = SharePointAuditType.VIEW }
            };

            Assert.Equal(new[] { "http://portal" }, StatisticsConfigurationHelper.GetIncludeWebApps(items));
        }
    }
}
