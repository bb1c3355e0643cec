using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Xunit;
using CapturingAdapter = Common.Logging.Simple.CapturingLoggerFactoryAdapter;
using LogManager = Common.Logging.LogManager;

namespace Security.Tests
{
    // The SPA services host (172) on a store made here: the configuration root, the Spa collector's
    // command folder; data collection commands are stored after it has started.
    [Collection("AuditCoreData")]
    public class P172SpaServiceHostTests : AuditCoreTestBase
    {
        // The Spa collector is named by the on-premises SharePoint audited system's id.
        private const string CollectorId = "eefd6b4c-6f1e-4300-8ee1-fdf4858a1c72";
        private const string CommandFolder = @"\Commands\ManagedObjectsDataCollectionCommand\" + CollectorId;

        private void Seed()
        {
            var server = ConfigServerFactory.GetInstance();
            foreach (var path in new[] { @"\EllavanAuditor\CommonSettings", @"\EllavanAuditor\ManagedObjects", @"\AuditedSystemsAccountsCache", @"\Statuses\ManagedObjectsDataCollectionStatus", @"\AuditArchive", CommandFolder })
                server.Store(ACNodeFactory.CreateNode(path), EnumStoreMode.CreateAll);
        }

        private static void StoreCommand(string folder, string name, string nodeType = "DataCollectionCommand")
        {
            ConfigServerFactory.GetInstance().Store(ACNodeFactory.CreateNode(folder + "\\" + name, nodeType), EnumStoreMode.CreateAll);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        // The adapter the host runs log to (the classes' loggers are static: they keep the adapter of the first run). It
        // records the risk-assessment controller's last words half a second late.
        private static readonly SlowEnd Capture = new SlowEnd();

        private sealed class SlowEnd : CapturingAdapter
        {
            public override void AddEvent(Common.Logging.Simple.CapturingLoggerEvent e)
            {
                if (Convert.ToString(e.MessageObject) == "Proxy controller's thread is finished")
                    Thread.Sleep(500);
                base.AddEvent(e);
            }
        }

        // Console mode's run (Program.HostStartupAsConsole): the host proxy on the host configuration file is opened,
        // whileOpen runs, then the token is cancelled and the host closed; gives what was logged by then.
        private Func<string, bool> RunHost(Action<Func<string, bool>> whileOpen)
        {
            Seed();
            Capture.Clear();
            var previous = LogManager.Adapter;
            LogManager.Adapter = Capture;
            var hostFile = Path.Combine(DataFolder, "HostConfiguration.json");
            var hostConfigurationManager = Ellavan.Spa.Core.Configurations.HostConfigurationManagerFactory.Create(hostFile, new Ellavan.Common.Sit.LockPolicy.NoLockPolicy());
            hostConfigurationManager.Create();
            var cancellation = new Ellavan.Common.Sit.Cancellation.CancellationTokenSource();
            // The adapter adds events under a lock on its list; the check reads them under the same lock.
            Func<string, bool> logged = text => { lock (Capture.LoggerEvents) return Capture.LoggerEvents.Any(e => Convert.ToString(e.MessageObject).Contains(text)); };
            try
            {
                using (var proxy = new Ellavan.Spa.Services.SpaServiceHost.ServiceHostProxy(hostConfigurationManager,
                    Ellavan.Spa.Services.SpaServiceHost.StartUtils.GetEventLogFactory(TimeSpan.FromHours(1)),
                    Ellavan.Spa.Services.SpaServiceHost.StartUtils.GetSitEventLogFactory(),
                    new Ellavan.Spa.Common.Configurations.ServicePingConfiguration { Attempts = 1, SleepTimeout = 10 },
                    null, TimeSpan.FromSeconds(5), cancellation.Token))
                {
                    proxy.Open();
                    whileOpen(logged);
                    cancellation.Cancel();
                    proxy.Close(TimeSpan.FromSeconds(30));
                    return logged;
                }
            }
            finally
            {
                LogManager.Adapter = previous;
            }
        }

        // The host opens the background task manager, which subscribes to the collector's commands; a command stored
        // afterwards is received and its container's data collection scheduled.
        [Fact]
        public void Open_ACommandStoredAfterwardsSchedulesItsContainersCollection()
        {
            RunHost(logged =>
            {
                Assert.True(WaitFor(() => logged(@"creating subscription to path [" + CommandFolder + "]")));
                // Its state-in-time side (147 on 143's resource table) starts too.
                Assert.True(WaitFor(() => logged("Background Task Manager start requested")));

                var container = Guid.NewGuid().ToString();
                StoreCommand(CommandFolder, container);

                Assert.True(WaitFor(() => logged("Command received to collect default data from container '" + container + "'")));
                Assert.True(WaitFor(() => logged("Schedule a default data collection task with timeout '00:00:00' for container '" + container + "'")));
            });
        }

        // The close after the cancel returns once 147's risk-assessment controller has ended, so Program's token
        // source, disposed next, is no longer waited on by it.
        [Fact]
        public void Close_ReturnsOnceTheRiskAssessmentControllerHasEnded()
        {
            Assert.True(RunHost(logged => Assert.True(WaitFor(() => logged("Proxy controller's thread is started"))))
                ("Proxy controller's thread is finished"));
        }

        // The command host hears only the commands under its collector's folder, and only new leaves
        // in it: a command for another collector does not reach it.
        // Service mode's host management (HostWindowsService.SetupHostManagement): the WCF endpoint of
        // SpaServicesHost.exe.config opens, and a ForceCollectSit call reaches the command provider.
        [Fact]
        public void HostManagement_OpensAndPassesForceCollectSitToTheCommandProvider()
        {
            Assert.Equal("c1", InProgramDomain("Ellavan.Spa.Services.SpaServiceHost.exe.config", () =>
            {
                var provider = new Ellavan.Spa.Services.SpaServiceHost.HostManagement.HostManagementCommandProvider();
                var service = new Ellavan.Spa.Services.SpaServiceHost.HostWindowsService(provider, new Ellavan.Common.Sit.LockPolicy.NoLockPolicy(), new Ellavan.Common.Sit.Cancellation.CancellationTokenSource());
                var containers = new List<string>();
                provider.OnForceCollectSit += (s, e) => containers.Add(e.ContainerId);
                Invoke(service, "SetupHostManagement", provider);
                try
                {
                    var factory = new System.ServiceModel.ChannelFactory<Ellavan.Spa.Services.Interfaces.HostManagement.IHostManagement>(
                        new System.ServiceModel.BasicHttpBinding(), "http://127.0.0.1:8172/SpaServicesHost/HostManagement");
                    factory.CreateChannel().ForceCollectSit("c1", "http://farm-ca:2013");
                    factory.Close();
                    return string.Join(",", containers);
                }
                finally
                {
                    Invoke(service, "ShutdownHostManagement");
                }
            }));
        }

        // 172's clients on the instance (171) running for its item: the provider is handed the item's config file, as
        // ServiceHostProxy and TaskService hand it, and each client answers its ping (GetPingService) and a call.
        [Fact]
        public void ServiceProvider_ReachesTheInstanceRunningForItsItem()
        {
            P171SpaServicesTests.SeedInstance(DataFolder);
            Assert.Equal("False Idle", InProgramDomain("Ellavan.Spa.Services.exe.config", () => P171SpaServicesTests.WithOpenInstance(item =>
            {
                var file = new Ellavan.Spa.Core.Configurations.ConfigurationManager(Ellavan.Spa.Core.ProductConfigurationHelper.GetManagedObjectsConfigurationPath()).GetProviderConfigFileName(item);
                var provider = Ellavan.Spa.Services.SpaServiceHost.Clients.Factory.GetServiceProvider(file, null, Ellavan.Common.Sit.Cancellation.CancellationToken.None);
                using (var task = provider.GetTaskService())
                using (var stateInTime = provider.GetStateInTimeService())
                using (provider.GetStatisticsCollectorService())
                    return task.Get().IsAgentDeploying() + " " + stateInTime.Get().GetTaskState();
            })));
        }

        // The state-in-time facade as 147 builds it for the audited-system id that the host hands on (ServiceHostProxy:
        // the Spa collector's node name): its start takes the id as the audited system's GUID. (It then stops at the
        // sync handle's hidden name format, which 143's decoder stand-in leaves undecoded.)
        [Fact]
        public void StateInTimeFacade_TakesTheSpaCollectorsIdAsItsAuditedSystemGuid()
        {
            var id = Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.Name;
            var capture = new CapturingAdapter();
            var previous = LogManager.Adapter;
            LogManager.Adapter = capture;
            try
            {
                Func<string, object[], object> build = (method, args) => typeof(Ellavan.Spa.Sit.Host.BackgroundTaskManagerProxy)
                    .GetMethod(method, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, args);
                var facade = build("CreateStateInTimeUIManagerFacade", new[] { id, null, build("CreateCollectorSessions", new object[3]) });
                Invoke(facade, "Start");
                ((IDisposable)facade).Dispose();
            }
            finally
            {
                LogManager.Adapter = previous;
            }

            var logged = capture.LoggerEvents.Select(e => Convert.ToString(e.MessageObject)).ToList();
            Assert.Contains("Starting " + id + " Audited System StateInTime Manager.", logged);
            Assert.DoesNotContain(logged, m => m.Contains("at System.Guid"));
        }

        private static void Invoke(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).Invoke(target, args);

        [Fact]
        public void TaskServiceHost_ReceivesOnlyItsCollectorsCommands()
        {
            Seed();
            StoreCommand(@"\Commands\ManagedObjectsDataCollectionCommand", "OtherCollector", string.Empty);
            var received = new List<string>();
            using (var host = new Ellavan.Spa.Services.SpaServiceHost.TaskServiceHost(ConfigSubscriptionsMgrFactory.GetInstance(), null, CollectorId))
            {
                host.CommandReceived += (s, e) => { lock (received) received.Add(e.Node.Name); };
                host.Open();
                StoreCommand(@"\Commands\ManagedObjectsDataCollectionCommand\OtherCollector", "plan-a");
                StoreCommand(CommandFolder, "plan-b");

                Assert.True(WaitFor(() => { lock (received) return received.Contains("plan-b"); }));
                Thread.Sleep(500);
                lock (received)
                    Assert.Equal(new[] { "plan-b" }, received);
            }
        }
    }
}
