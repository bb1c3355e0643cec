using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;
using EllaVan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaService;
using Xunit;
using CapturingAdapter = Common.Logging.Simple.CapturingLoggerFactoryAdapter;
using LogManager = Common.Logging.LogManager;
using AuditConfiguration = Ellavan.Spa.Services.Interfaces.AuditConfiguration;
using AuditOperation = Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation;
using SecurityOperations = Ellavan.Spa.Services.Interfaces.SecurityOperations;
using SiteKey = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.SiteKey;
using SpCancellationTokenSource = Ellavan.Common.Sit.Cancellation.CancellationTokenSource;
using SpaConfigurationManager = Ellavan.Spa.Core.Configurations.ConfigurationManager;

namespace Security.Tests
{
    // The on-premises SharePoint instance service (171): its start on a store and host configuration file
    // made here, and the rules its audit configuration, agent check and farm snapshot jobs rest on.
    [Collection("AuditCoreData")]
    public class P171SpaServicesTests : AuditCoreTestBase
    {
        /// <summary>The farm side and the other wide interfaces: each call goes to the handler by method name.</summary>
        private sealed class Fake<T> : RealProxy
        {
            private readonly Func<string, object[], object> handler;
            private Fake(Func<string, object[], object> handler) : base(typeof(T)) { this.handler = handler; }
            public static T Create(Func<string, object[], object> handler = null) => (T)new Fake<T>(handler ?? ((n, a) => null)).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                try
                {
                    var result = handler(method.Name, call.Args);
                    if (result == null && method.ReturnType.IsValueType && method.ReturnType != typeof(void))
                        result = Activator.CreateInstance(method.ReturnType);
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }
        }

        private sealed class ManagedObject : ManagedObjectSettings, IManagedObjectConfiguration
        {
            public HashSet<string> IncludedWebApplications { get; } = new HashSet<string>();
            public HashSet<string> ExcludedWebApplications { get; } = new HashSet<string>();
            public HashSet<string> IncludedSiteCollections { get; } = new HashSet<string>();
            public HashSet<string> ExcludedSiteCollections { get; } = new HashSet<string>();
            public HashSet<string> ExcludedSitSc { get; } = new HashSet<string>();
            public HashSet<string> ExcludedSitItemLocations { get; } = new HashSet<string>();
            public CustomAuditItems SelectedAuditItems { get; set; } = new CustomAuditItems();
            public string ProviderConfigFile => null;
            public void Lock() => Monitor.Enter(this);
            public void Unlock() => Monitor.Exit(this);
        }

        private sealed class TestDataPath : Ellavan.Common.DataPathResolver.IDataPathResolver
        {
            private readonly string root;
            public TestDataPath(string root) { this.root = root; }
            public string GetBaseDataPath() => root;
            public string ResolveDataPath(string pathToResolve) => Path.Combine(root, pathToResolve);
        }

        private static SiteAuditItem Site(AuditItemState state, params AuditOperation[] operations) =>
            new SiteAuditItem { Id = Guid.NewGuid(), Url = "http://portal/sites/" + Guid.NewGuid().ToString("N"), Status = { State = state }, Operations = new HashSet<AuditOperation>(operations) };

        private static WebAuditItem Web(AuditItemState state, params AuditOperation[] operations) =>
            new WebAuditItem { Id = Guid.NewGuid(), Status = { State = state }, Operations = new HashSet<AuditOperation>(operations) };

        private static FarmAuditItem Farm(params WebAppAuditItem[] webApps) => new FarmAuditItem { Id = Guid.NewGuid(), WebApps = webApps.ToList() };

        private static WebAppAuditItem WebApp(params SiteAuditItem[] sites) => new WebAppAuditItem { Id = Guid.NewGuid(), Status = { State = AuditItemState.Enabled }, Sites = sites.ToList() };

        // The store, the host configuration file and the item's folder ("Instance1", with the endpoints file shipped
        // in bin) of one item, with the product's data path pointed at the test folder (Program itself sets
        // the registry's). Also run for 172's clients.
        internal static void SeedInstance(string dataFolder)
        {
            var server = ConfigServerFactory.GetInstance();
            foreach (var path in new[] { @"\EllavanAuditor\CommonSettings", @"\AuditedSystemsAccountsCache", @"\Statuses\ManagedObjectsDataCollectionStatus", @"\AuditArchive" })
                server.Store(ACNodeFactory.CreateNode(path), EnumStoreMode.CreateAll);
            var containerId = Guid.NewGuid().ToString();
            var plan = ACNodeFactory.CreateNode(@"\EllavanAuditor\ManagedObjects\" + containerId);
            plan.SetAttribute("Name", "Farm plan");
            plan.SetAttribute("EnableAudit", true);
            server.Store(plan, EnumStoreMode.CreateAll);

            var previousResolver = Ellavan.Spa.Common.Core.ProductConfigurationHelper.DataPathResolver;
            var previousAdapter = LogManager.Adapter;
            LogManager.Adapter = new CapturingAdapter();
            Ellavan.Spa.Common.Core.ProductConfigurationHelper.DataPathResolver = new TestDataPath(dataFolder);
            try
            {
                var hostFile = HostConfigurationManagerFactory.GetDefaultFileName();
                Directory.CreateDirectory(Path.GetDirectoryName(hostFile));
                var hostConfigurationManager = HostConfigurationManagerFactory.Create(hostFile, new NoLockPolicy());
                hostConfigurationManager.Create();
                var item = new SpaServiceConfiguration(new HostItemKey { ContainerId = containerId, ItemValue = "http://farm-ca:2013", ItemId = "1" })
                { FolderName = "Instance1", DisplayName = "Farm", ServiceName = "SpaService$Instance1" };
                Assert.True(hostConfigurationManager.TryAddItem(item.Key, item));
                var instanceFolder = Path.Combine(Ellavan.Spa.Core.ProductConfigurationHelper.GetManagedObjectsConfigurationPath(), "Instance1");
                Directory.CreateDirectory(instanceFolder);
                File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ServiceHostProxy).Assembly.Location), SpaConfigurationManager.ProviderConfigFileName),
                    Path.Combine(instanceFolder, SpaConfigurationManager.ProviderConfigFileName));

                Assert.Null(hostConfigurationManager.TryGetItemByFolder("Instance2"));
            }
            finally
            {
                LogManager.Adapter = previousAdapter;
                Ellavan.Spa.Common.Core.ProductConfigurationHelper.DataPathResolver = previousResolver;
            }
        }

        // In a domain with the program's .config (InProgramDomain): the item is found by its folder name in the host
        // configuration file, the proxy's initialization runs on the seeded plan node and the instance folder's
        // endpoints file, and the host it built opens its six WCF services; body runs while they are open and is
        // handed the item.
        internal static string WithOpenInstance(Func<SpaServiceConfiguration, string> body)
        {
            Ellavan.Spa.Common.Core.ProductConfigurationHelper.DataPathResolver = new TestDataPath((string)AppDomain.CurrentDomain.GetData("data"));
            var hostConfigurationManager = HostConfigurationManagerFactory.Create(HostConfigurationManagerFactory.GetDefaultFileName(), new NoLockPolicy());
            var item = hostConfigurationManager.TryGetItemByFolder("instance1");
            var cancellation = new SpCancellationTokenSource();
            using (var proxy = new ServiceHostProxy(item, hostConfigurationManager, TimeSpan.FromHours(1), cancellation.Token))
            {
                proxy.Open();
                try { return body(item); }
                finally { cancellation.Cancel(); }
            }
        }

        // Program's start: the host it built opens its services on the file's loopback endpoints.
        [Fact]
        public void Start_FindsTheInstanceByItsFolderAndOpensTheHostItBuilt()
        {
            SeedInstance(DataFolder);
            Assert.Equal("Starting service host...", InProgramDomain("Ellavan.Spa.Services.exe.config", () =>
            {
                var capture = new CapturingAdapter();
                LogManager.Adapter = capture;
                return WithOpenInstance(item => capture.LoggerEvents.Select(e => Convert.ToString(e.MessageObject)).Single(m => m == "Starting service host..."));
            }));
        }

        // WCF creates the health service by its type, from the host's parameters: Ping and the log events summary
        // are answered on the instance's endpoint.
        [Fact]
        public void HealthService_IsCreatedByWcfAndAnswers()
        {
            SeedInstance(DataFolder);
            Assert.Equal("answered", InProgramDomain("Ellavan.Spa.Services.exe.config", () => WithOpenInstance(item =>
            {
                var factory = new ChannelFactory<IHealthService>(new BasicHttpBinding(), "http://127.0.0.1:8171/SpaService/Health");
                try
                {
                    var health = factory.CreateChannel();
                    health.Ping();
                    return health.GetLogEventsSummary() != null ? "answered" : "no summary";
                }
                finally { factory.Abort(); }
            })));
        }

        // The instance's own settings on its folder as README's set-up makes it: UpdateEventServiceConnection sends the
        // event receiver connection beside them to the farm, as text.
        [Fact]
        public void UpdateEventServiceConnection_SendsTheInstancesEventReceiverConfigToTheFarm()
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, "Instance1"));
            foreach (var file in new[] { SpaConfigurationManager.ProviderConfigFileName, "EventReceiver.config" })
                File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ServiceHostProxy).Assembly.Location), file), Path.Combine(DataFolder, "Instance1", file));
            var item = new SpaServiceConfiguration(new HostItemKey { ContainerId = Guid.NewGuid().ToString(), ItemValue = "http://farm-ca:2013", ItemId = "1" }) { FolderName = "Instance1" };
            var managedObject = new SpaConfigurationManager(DataFolder).GetItemConfiguration(
                Fake<Ellavan.Spa.Common.Core.Configurations.Nodes.IManagedObjectNode>.Create((name, args) => name == "get_ManagedObjectName" ? "Farm plan" : null), item, new NoLockPolicy(), true);
            string sent = null;
            var farm = Fake<Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService>.Create((name, args) => { sent = (string)args[0]; return null; });
            var service = new Ellavan.Spa.Services.ConfigurationService(
                new Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService>(farm, Ellavan.Spa.Common.Utils.NoDisposeStrategy),
                managedObject, Fake<Ellavan.Spa.Common.Data.IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo>>.Create());

            service.UpdateEventServiceConnection();

            Assert.Contains("contract=\"Ellavan.Spa.Services.Interfaces.IEventService\"", sent);
        }

        // The converter's filter: a web application left out takes its site collections with it; a site
        // collection left out is still sent, without settings of its own, for a web of it that takes part, and
        // dropped when none does; a retention of 0 or less is sent as EmptyAuditLogRetention.
        [Fact]
        public void Convert_FilterRulesAndEmptyRetention()
        {
            var dropped = Site(AuditItemState.Enabled, AuditOperation.Update);
            var keptForItsWeb = Site(AuditItemState.Enabled, AuditOperation.Update);
            var web = Web(AuditItemState.Enabled, AuditOperation.Delete);
            var leftOutWeb = Web(AuditItemState.Enabled, AuditOperation.View);
            keptForItsWeb.Webs.Add(web);
            keptForItsWeb.Webs.Add(leftOutWeb);
            var included = Site(AuditItemState.Enabled, AuditOperation.Update);
            included.Security = SecurityOperations.SecurityChange;
            var leftOutAlone = Site(AuditItemState.Enabled, AuditOperation.Update);
            var excludedWebApp = WebApp(dropped);
            var farm = Farm(excludedWebApp, WebApp(keptForItsWeb, included, leftOutAlone));
            var excluded = new HashSet<Guid> { excludedWebApp.Id, keptForItsWeb.Id, leftOutWeb.Id, leftOutAlone.Id };

            var result = new AuditConfigurationConverter(farm, item => !excluded.Contains(item.Id)) { EmptyAuditLogRetention = 30 }.Convert();

            Assert.Equal(new[] { keptForItsWeb.Id, included.Id }.OrderBy(_ => _), result.SiteConfigurations.Select(_ => _.Id.Id).OrderBy(_ => _));
            var withoutSettings = result.SiteConfigurations.Single(_ => _.Id.Id == keptForItsWeb.Id);
            Assert.Null(withoutSettings.SecurityOperations);
            Assert.Null(withoutSettings.AuditLogTrimmingRetention);
            Assert.Empty(withoutSettings.Operations);
            Assert.Equal(AuditOperation.Delete, Assert.Single(Assert.Single(withoutSettings.WebConfigurations, _ => _.Id.Id == web.Id).Operations));
            Assert.Single(withoutSettings.WebConfigurations);
            var own = result.SiteConfigurations.Single(_ => _.Id.Id == included.Id);
            Assert.Equal(Ellavan.SharePoint.Audit.Services.Interfaces.SecurityOperations.SecurityChange, own.SecurityOperations);
            Assert.Equal(AuditOperation.Update, Assert.Single(own.Operations));
            Assert.Equal(30, own.AuditLogTrimmingRetention);
        }

        // Settings decide equality; the instance's bookkeeping (states, titles) does not.
        [Fact]
        public void Comparer_SettingsDifferNotEqual_StateAndTitlesOnlyEqual()
        {
            var site = Site(AuditItemState.Enabling, AuditOperation.Update);
            site.Webs.Add(Web(AuditItemState.Enabling, AuditOperation.Delete));
            var config = new AuditConfiguration(AuditConfiguration.GetCurrentVersion()) { MonitoredConfiguration = { Farm = Farm(WebApp(site)) } };

            var bookkeeping = config.Clone();
            bookkeeping.MonitoredConfiguration.Farm.Traverse<MonitoredAuditItem>(_ => { _.Status.State = AuditItemState.Enabled; _.Title = "renamed"; });
            var otherSettings = config.Clone();
            otherSettings.MonitoredConfiguration.Farm.Traverse<WebAuditItem>(_ => _.Operations.Add(AuditOperation.View));

            Assert.True(AuditConfigurationComparer.IsEquals(config, bookkeeping));
            Assert.False(AuditConfigurationComparer.IsEquals(config, otherSettings));
        }

        // SetAuditConfiguration as the console calls it: the stored site collection's last event time is carried
        // into the new tree; only the site collections being disabled go to SharePoint as the removed set; what
        // SharePoint reports is copied into each item's last update result and moves its state (an error keeps an
        // enabling item updating and a disabling one remote-disabling; no error enables it).
        [Fact]
        public void SetAuditConfiguration_CarriesEventTimes_SendsRemovedSet_AndTakesInTheReportedErrors()
        {
            var lastEventTime = new DateTime(2026, 11, 1, 8, 0, 0, DateTimeKind.Utc);
            var failing = Site(AuditItemState.Enabling, AuditOperation.Update);
            var enabling = Site(AuditItemState.Enabling, AuditOperation.Delete);
            var disabling = Site(AuditItemState.Disabling, AuditOperation.View);
            var webApp = WebApp(failing, enabling, disabling);
            var incoming = new AuditConfiguration(AuditConfiguration.GetCurrentVersion()) { MonitoredConfiguration = { Farm = Farm(webApp) } };
            var storedSite = Site(AuditItemState.Enabled, AuditOperation.Update);
            storedSite.Id = failing.Id;
            storedSite.LastAuditEventTime = lastEventTime;
            var stored = new AuditConfiguration(AuditConfiguration.GetCurrentVersion()) { MonitoredConfiguration = { Farm = Farm(WebApp(storedSite)) } };
            stored.MonitoredConfiguration.Farm.WebApps[0].Id = webApp.Id;
            var managedObject = new ManagedObject { AuditConfiguration = stored };

            Ellavan.SharePoint.Audit.Services.Interfaces.AuditConfiguration removedSent = null;
            var sharePoint = Fake<Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService>.Create((name, args) =>
            {
                Assert.Equal("SetAuditConfiguration", name);
                removedSent = (Ellavan.SharePoint.Audit.Services.Interfaces.AuditConfiguration)args[2];
                var result = new AuditConfigurationUpdateResult();
                result.AddedConfiguration.SiteItems[new SiteKey(failing.Id, webApp.Id)] = new MonitoredItemStatus { ObjectError = "Access denied" };
                var locked = new MonitoredItemStatus();
                locked.Operations[AuditOperation.View] = new Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperationStatus { Errors = { "Site locked" } };
                result.RemovedConfiguration.SiteItems[new SiteKey(disabling.Id, webApp.Id)] = locked;
                return result;
            });
            var service = new Ellavan.Spa.Services.ConfigurationService(
                new Ellavan.Spa.Common.CustomResourceWrapper<Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService>(sharePoint, Ellavan.Spa.Common.Utils.NoDisposeStrategy),
                managedObject, Fake<Ellavan.Spa.Common.Data.IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo>>.Create());

            service.SetAuditConfiguration(incoming, false);

            Assert.Equal(new[] { disabling.Id }, removedSent.SiteConfigurations.Select(_ => _.Id.Id));
            var sites = managedObject.AuditConfiguration.MonitoredConfiguration.Farm.WebApps.Single().Sites;
            var failed = sites.Single(_ => _.Id == failing.Id);
            Assert.Equal(lastEventTime, failed.LastAuditEventTime);
            Assert.Equal(AuditItemState.Updating, failed.Status.State);
            Assert.Equal("Access denied", failed.Status.LastUpdateResult.AddedConfiguration.ObjectError);
            Assert.Equal(AuditItemState.Enabled, sites.Single(_ => _.Id == enabling.Id).Status.State);
            var stillDisabling = sites.Single(_ => _.Id == disabling.Id);
            Assert.Equal(AuditItemState.RemoteDisabling, stillDisabling.Status.State);
            Assert.Equal(new[] { "Site locked" }, stillDisabling.Status.LastUpdateResult.RemovedConfiguration.Operations.Single().ErrorMessages);
        }

        // The farm's agent: the product's own version is accepted; another one with no computer to deploy to is
        // a version mismatch, with one set a failed deployment; no agent answering is "agent not found".
        [Fact]
        public void DeployAgentIfNeeded_VersionRule()
        {
            var productVersion = new Version(9, 1, 0, 0);
            Func<object> answer = null;
            var dataService = Fake<ISharePointDataService>.Create((name, args) => name == "GetSharePointPackageVersion" ? answer() : null);
            var provider = Fake<ISharePointServiceProvider>.Create((name, args) => name == "GetDataService"
                ? new Ellavan.Spa.Common.CustomResourceWrapper<ISharePointDataService>(dataService, Ellavan.Spa.Common.Utils.NoDisposeStrategy) : null);
            var managedObject = new ManagedObject { CommonConfiguration = new CommonConfiguration { CentralAdministrationUrl = "http://farm-ca:2013" } };
            var manager = new AgentManager(managedObject, null, productVersion, DataFolder, provider, new NoLockPolicy(), null);

            answer = () => productVersion;
            manager.DeployAgentIfNeeded(null);

            answer = () => new Version(8, 0, 0, 0);
            var mismatch = Assert.Throws<Ellavan.Spa.Common.VersionMismatchException>(() => manager.DeployAgentIfNeeded(null));
            Assert.Equal(new Version(8, 0, 0, 0), mismatch.Actual);

            answer = () => throw new EndpointNotFoundException("no agent");
            Assert.Contains("http://farm-ca:2013", Assert.Throws<AgentNotFoundException>(() => manager.DeployAgentIfNeeded(null)).Message);

            managedObject.CommonConfiguration.DeployConfiguration.TargetComputer = "sp-app-01";
            Assert.Throws<DeployAgentException>(() => manager.DeployAgentIfNeeded(null));
            Assert.False(manager.IsAgentDeploying(null));
        }

        // The farm snapshot: the first one only stores the site collections; the next writes one events file with
        // an event for each site collection that went or came, and hands it on through SnapshotChangesGenerated.
        [Fact]
        public void CreateSnapshot_WritesTheSiteCollectionsThatWentOrCame()
        {
            var tempPath = Path.Combine(DataFolder, "temp");
            var console = Fake<IConsoleConfiguration>.Create((name, args) =>
                name == "get_DataPath" ? Path.Combine(DataFolder, "data") : name == "get_TempDataPath" ? tempPath : null);
            var builder = new Ellavan.Spa.Core.Reports.RepositoryReportBuilder(console, Fake<Ellavan.Spa.Common.Data.IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo>>.Create(),
                new SpCancellationTokenSource().Token, new NoLockPolicy(), Fake<Ellavan.Spa.Common.Core.Logging.ILogEventFactory>.Create());
            var files = new List<string>();
            builder.SnapshotChangesGenerated += (s, e) => files.Add(e.FileName);
            Guid kept = Guid.NewGuid(), removed = Guid.NewGuid(), added = Guid.NewGuid();
            var sites = new List<Guid> { kept, removed };
            var portal = new WebApplication { Id = Guid.NewGuid(), Url = "http://portal" };
            var dataService = Fake<ISharePointDataService>.Create((name, args) =>
                name == "GetFarm" ? new EllaVan.SharePoint.Audit.Services.Interfaces.Farm { Id = Guid.NewGuid() }
                : name == "GetWebApplications" ? new List<WebApplication> { portal }
                : name == "GetSites" ? (object)sites.Select(id => new Site { Id = id }).ToList() : null);

            builder.CreateSnapshot(dataService, true);
            Assert.Empty(files);
            sites = new List<Guid> { kept, added };
            builder.CreateSnapshot(dataService, true);

            Assert.Equal(tempPath, Path.GetDirectoryName(Assert.Single(files)));
            var changed = new List<Guid>();
            using (var reader = new Ellavan.Spa.Common.Data.DataSetAccessorFactory().GetDataSet<Event>(files[0], false).OpenReader())
                while (!reader.IsEof())
                    changed.Add(reader.GetNextRecord().SiteId);
            Assert.Equal(new[] { removed, added }.OrderBy(_ => _), changed.OrderBy(_ => _));
        }

        // A site's audit-log retention at SharePoint that is at least the configured one keeps automatic
        // audit; only a shorter one is a mismatch ("from service must be more than ... from new configuration").
        [Fact]
        public void AutoAudit_ServiceRetentionNotShorterThanConfigured_IsAccepted()
        {
            var check = typeof(ConfigurationSynchronizer).GetMethod("IsAutoAuditEnabled", BindingFlags.NonPublic | BindingFlags.Static);
            Func<int, int, bool> enabled = (configured, service) => (bool)check.Invoke(null, new object[]
                { new SiteAuditItem { AuditLogTrimmingRetention = configured }, new SiteCollectionConfiguration { AuditLogTrimmingRetention = service } });
            Assert.True(enabled(30, 60));
            Assert.True(enabled(30, 30));
            Assert.False(enabled(60, 30));
        }

        sealed class FailingBatchProcessor : Ellavan.Spa.Common.Core.IEventProcessor<Event>, IBatchEventProcessor
        {
            public bool Finished;
            public void ProcessEvent(Event source) { throw new InvalidOperationException("database is gone"); }
            public void StartBatch() { }
            public void FinishBatch() { Finished = true; }
            public void Dispose() { }
        }

        // An event that fails with another error than the two collected ones still lets the batch finish
        // (its events written so far are flushed) before the error goes on to the caller.
        [Fact]
        public void AddEvents_OtherProcessingError_StillFinishesTheBatch()
        {
            var processor = new FailingBatchProcessor();
            Assert.Throws<InvalidOperationException>(() => new Ellavan.Spa.Services.EventService(processor).AddEvents(new[] { new Event() }));
            Assert.True(processor.Finished);
        }
    }
}
