using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.UAVR.Agent.Interfaces;
using Ellavan.UAVR.AuditArchive;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.Common.Helpers;
using Ellavan.UAVR.Configuration;
using Ellavan.UAVR.ConfigurationModel;
using Ellavan.UAVR.ServerLib;
using Ellavan.UAVR.ServerLib.Configuration;
using Ellavan.UAVR.ServerLib.Configuration.Loaders;
using Ellavan.UAVR.ServerLib.Configuration.Tracker;
using TaskLib;
using UAVR.Common;
using UAVR.Tasks.Common;
using UAVR.Tasks.Common.DeferedProcessing;
using UavrServer.ManagedObjectManagement;
using UavrServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UavrServer.Tasks;
using UAVRServer;
using UAVRServer.ManagedObjectManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.Persistence;
using UAVRServer.Tasks.SessionRetention;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 175 UAVR server: its start (MainService.OnStart from COM security, through the ole32 stand-in)
    /// reads the managed objects from the store and calls the agent of their computer (the 174 agent's
    /// own Service, hosted here on a loopback port) through ClntUAVRAgent; and the rule by which a
    /// managed object keeps or drops its computers.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P175UavrServerTests : AuditCoreTestBase
    {
        const string Mo = "11111111-1111-1111-1111-111111111111";

        class DataPath : IDataPathResolver
        {
            public string GetBaseDataPath() => AppDomain.CurrentDomain.GetData("base") as string;
            public string ResolveDataPath(string path) => Path.Combine(GetBaseDataPath(), path);
        }

        static void Put(string path, Action<IACNode> fill, string type = "")
        {
            var node = ACNodeFactory.CreateNode("n", type);
            fill(node);
            node.Path = path;
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.Create);
        }

        [Fact]
        public void StartReadsTheManagedObjectsAndCallsTheAgentOfTheirComputer()
        {
            string archive = Path.Combine(DataFolder, "archive"), agent = Path.Combine(DataFolder, "agent"), server = Path.Combine(DataFolder, "server");
            var moPath = ConfigSettingsConstants.ManagedObjectsPath + "\\" + Mo;
            var collector = moPath + "\\AuditedSystem\\" + ConfigSettingsConstants.CollectorGuid;
            Put(@"CollectorConfiguration\CommonSettings\AuditArchive", n => n.SetAttribute("Path", archive));
            Put(moPath, n => { n.SetAttribute("Name", "Servers"); n.SetAttribute("Enabled", true); });
            Put(moPath + "\\Connection", n => n.SetAttribute("DefaultAccount", true));
            Put(moPath + "\\Report", n => { });
            Put(collector, n => n.SetAttribute("IsUsed", true));
            Put(collector + "\\SharedComputers\\item1", n => n.SetAttribute("ComputerName", "localhost"), "IPDiscovery");
            Put(collector + "\\SharedComputers\\item1\\Account", n => n.SetAttribute("DefaultAccount", true));
            var configuration = new UavrConfigurationNode(ACNodeFactory.CreateNode("c")).GetNode();
            configuration.Path = moPath + "\\AuditedSystem[\\" + ConfigSettingsConstants.CollectorGuid + "\\Configuration";
            ConfigServerFactory.GetInstance().Store(configuration, EnumStoreMode.Create);

            // The server's registry already holds the computer (identified earlier), owned by the object.
            Directory.CreateDirectory(Path.Combine(server, "UAVR Server"));
            File.WriteAllText(Path.Combine(server, "UAVR Server", "Agents.xml"),
                "<ArrayOfSharedComputerRegistryRecord><SharedComputerRegistryRecord><UniqID>pc-1</UniqID><Owners><OwnerRecord><Name>" + Mo +
                "</Name><ComputerName>localhost</ComputerName></OwnerRecord></Owners><InstallInfoRecord><ComputerName>localhost</ComputerName></InstallInfoRecord>" +
                "<InstallationState><Status>NotPerformed</Status></InstallationState></SharedComputerRegistryRecord></ArrayOfSharedComputerRegistryRecord>");
            Directory.CreateDirectory(Path.Combine(agent, "s1"));
            File.WriteAllText(Path.Combine(agent, "s1", "actions.uaa"), "2026-12-13T10:00:00Z\tSessionStart\tLogon\n");
            File.WriteAllText(Path.Combine(agent, "s1", "s1.sessioninfo"), "<SessionInfo><server>PC1</server><FullUserName>DOM\\u</FullUserName></SessionInfo>");

            // ClntUAVRAgent reads its endpoint from the program's config: the server runs in a domain that has one.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var config = Path.Combine(DataFolder, "server.config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"SessionStoragePath\" value=\"" + agent + "\"/></appSettings><system.serviceModel><bindings><netTcpBinding><binding name=\"a\"><security mode=\"None\"/></binding></netTcpBinding></bindings>" +
                "<client><endpoint address=\"net.tcp://localhost:" + port + "/UAVRAgent\" binding=\"netTcpBinding\" bindingConfiguration=\"a\" contract=\"Ellavan.UAVR.Agent.Interfaces.IUAVRRemoteAgent\"/></client></system.serviceModel></configuration>");
            var domain = AppDomain.CreateDomain("p175", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                domain.SetData("base", server);
                domain.SetData("port", port);
                domain.DoCallBack(RunServer);
                Assert.True((bool)domain.GetData("emptyFilter"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            var storage = Path.Combine(archive, "Sessions", Mo);
            var downloaded = Directory.GetFiles(Path.Combine(storage, "PC1"), "*.uaa").Single();
            Assert.Equal(File.ReadAllText(downloaded), "2026-12-13T10:00:00Z\tSessionStart\tLogon\n");
            Assert.Contains("DOM\\u", File.ReadAllText(Path.Combine(storage, SessionDatabase.FileName)));
            Assert.False(Directory.Exists(Path.Combine(agent, "s1")));
        }

        /// <summary>In the server's domain: the 174 agent is hosted, and the server's start runs up to its first call of the agents.</summary>
        static void RunServer()
        {
            ComInitializeHelper.InitializeCOMSecurity();
            var agent = (IUAVRRemoteAgent)Activator.CreateInstance(Type.GetType("Service, Ellavan.UAVR.Agent", true), true);
            var host = new System.ServiceModel.ServiceHost(agent);
            host.AddServiceEndpoint(typeof(IUAVRRemoteAgent), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + AppDomain.CurrentDomain.GetData("port") + "/UAVRAgent");
            host.Open();
            try
            {
                FileLocations.DataPathResolver = new DataPath();
                ILogger log = new EmptyLogger();
                ILogWriter writer = new EmptyLogWriter();
                var registry = new GlobalComputerRegistry(new DefaultPersistanceProvider<SharedComputerRegistryRecord>(log, FileLocations.AgentStorage));
                registry.Load();
                IServiceFactory.Instance.RegisterService<IComputerRegistry>(registry);
                var processor = new CompositeProcessor(log, 1, TimeSpan.FromHours(1), TimeSpan.FromHours(1));
                var resolver = new AgentStatusByConfigResolver(log);
                var factory = (IManagedObjectFactory)Activator.CreateInstance(typeof(MainService).Assembly.GetType("UAVRServer.ManagedObjectManagement.ManagedObjectFactory"),
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { log, registry, processor, new UAVRServer.ManagedObjectManagement.ComputerIdentification.RegistryIdentityProvider(writer), resolver, new MonitorResourceLock(), writer }, null);
                var collection = new ManagedObjectCollection(log, factory, new DefaultPersistanceProvider<ManagedObjectPersistenceRecord>(log, FileLocations.ManagedObjectStateStorage), writer);
                var tracker = new ConfigurationTracker<UavrServerConfiguration>(log, writer, new UavrConfigurationProvider(log, writer), TimeSpan.FromHours(1));
                tracker.Changed += x => new ReconfigurationTask(x, resolver, collection).Execute();
                tracker.Start();

                var handler = Activator.CreateInstance(typeof(MainService).Assembly.GetType("UAVRServer.Facades.Handlers.UavrWCFServerHandler"),
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { log, registry, collection }, null);
                handler.GetType().GetMethod("ConnectAgents", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(handler, null);

                // No licence in the store: the agent is sent a filter that records no one.
                var sent = (AgentConfiguration)agent.GetType().GetField("_configuration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(agent);
                AppDomain.CurrentDomain.SetData("emptyFilter", sent != null && sent.UserFilterConfiguration.useIncludeFilter && sent.UserFilterConfiguration.includeFilter.Count == 0);
                tracker.Stop();
            }
            finally
            {
                host.Close();
            }
        }

        static ComputerDefinition Computer(string name, string uniqId) =>
            new ComputerDefinition { InitialName = name, ComputerIdentity = new ComputerIdentity(name, uniqId) };

        [Fact]
        public void ComputersThatCouldNotBeIdentifiedAgainAreKeptAndOnlyMissingOnesDropped()
        {
            var kept = Computer("pc1", "id-1");
            var unidentified = Computer("pc2", "id-2");
            var gone = Computer("pc3", "id-3");

            var change = new ComputerCollectionReconfigurator(new[] { kept, unidentified, gone },
                new[] { Computer("PC1", "ID-1"), Computer("pc2", ""), Computer("pc4", "id-4") });

            Assert.Equal(new[] { kept }, change.SameItems);
            Assert.Equal(new[] { "id-4" }, change.NewItems.Select(x => x.ComputerIdentity.UniqId));
            Assert.Equal(new[] { gone }, change.OldItems);
        }

        // A sessions file with a line that cannot be read is left as it is: adding a session after it does
        // not write back only the sessions read before that line.
        [Fact]
        public void SessionsMap_AnUnreadableLine_DoesNotEraseTheSessionsAfterIt()
        {
            Directory.CreateDirectory(DataFolder);
            string file = Path.Combine(DataFolder, "sessions.map");
            var map = (ISessionsMap)Activator.CreateInstance(typeof(ISessionsMap).Assembly.GetType("UAVRServer.SessionsMap", true),
                file, new MonitorResourceLock(), new EmptyLogger(), new EmptyLogWriter());
            Guid first = Guid.NewGuid(), last = Guid.NewGuid();
            map.AddSession(first, new ItemInfo { ItemValue = "pc1", ItemType = "IPDiscovery" });
            map.AddSession(last, new ItemInfo { ItemValue = "pc2", ItemType = "IPDiscovery" });
            var lines = File.ReadAllLines(file).ToList();
            lines.Insert(1, lines[1].Replace(last.ToString(), "not-a-guid"));
            File.WriteAllLines(file, lines);

            map.AddSession(Guid.NewGuid(), new ItemInfo { ItemValue = "pc3", ItemType = "IPDiscovery" });

            Assert.Contains(last.ToString(), File.ReadAllText(file));
        }

        // Retention goes on past a user whose recordings folder is missing: another user's old day
        // folder is deleted and the old sessions leave the database.
        [Fact]
        public void Retention_AUserWithoutARecordingsFolder_DoesNotStopTheRest()
        {
            string storage = Path.Combine(DataFolder, "storage"), oldDay = Path.Combine(storage, "srv", "dom.kept", "2020", "0101");
            Directory.CreateDirectory(oldDay);
            var db = new SessionDatabase(new EmptyLogger(), new EmptyLogWriter()) { StoragePath = storage };
            foreach (var user in new[] { @"dom\gone", @"dom\kept" })
                db.AddSession(new SessionInfo { id = Guid.NewGuid(), server = "srv", FullUserName = user, startTime = new DateTime(2020, 1, 1) });

            new SessionRetentionExecutor(new EmptyLogger(), db, null, new EmptyLogWriter(), "mo").PerformSessionRetention(new DateTime(2021, 1, 1));

            Assert.False(Directory.Exists(oldDay));
            Assert.Empty(db.GetLastRecievedSessions(null));
        }

        // A session's record that the importer uploads reaches the audit archive through 157's
        // busy-retry writer.
        [Fact]
        public void ArchiveWriter_PutOneRecord_WritesTheRecord()
        {
            string id = new RetryBusyUploader(1, 10, 2).GetAuditArchiveWriter().PutOneRecord(ACNodeFactory.CreateNode("Record"));

            Assert.Contains(id, File.ReadAllText(Directory.GetFiles(Path.Combine(DataFolder, "AuditArchive")).Single()));
        }

        class CountingTask : BaseDeferedTask
        {
            public int Runs;
            public CountingTask() : base(new EmptyLogger(), "task", TaskType.RetentionTask, TimeSpan.FromHours(1)) { }
            public override bool Enabled => true;
            protected override bool Perform() { Runs++; ReSchedule(TimeSpan.FromHours(1)); return true; }
        }

        // A managed object's task chain keeps its task's schedule: a task that set its next run an
        // hour ahead is not run again at the processor's next checks.
        [Fact]
        public void TaskChain_RunsItsTaskOnlyWhenTheTaskIsDue()
        {
            var task = new CountingTask();
            var chain = (IDeferredTask)Activator.CreateInstance(typeof(ISessionsMap).Assembly.GetType("UAVRServer.Tasks.SafeChangeableTask.SafeChangeableTask", true),
                new EmptyLogger(), Mo, TaskType.RetentionTask);
            chain.GetType().GetMethod("SetNextTask").Invoke(chain, new object[] { task });
            var processor = new CompositeProcessor(new EmptyLogger(), 1, TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(50));
            processor.Start();
            processor.EnqueueDeferredTask(chain);
            Thread.Sleep(1000);
            processor.Stop(true, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));

            Assert.Equal(1, task.Runs);
        }
    }
}
