using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.CommonAPI.Common;
using Ellavan.DataClassification.Common;
using Ellavan.DDC.FileServersConfiguration;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 084 (DataDiscoveryService): the data sources its provider builds from the configuration store
    /// and the engines the service starts over them. No SQL Server here: an engine's first upload
    /// tries the plan's server on the loopback address and fails there.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P084DataDiscoveryTests : AuditCoreTestBase
    {
        static readonly Assembly Service = typeof(DataClassificationServices).Assembly;
        static readonly FieldInfo Resolver = typeof(AddonDataPathAccessor).GetField("s_dataPathResolver", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// The settings, status and trace files go to this test's data folder, not to the working
        /// folder. It is not set back: an engine still starting when the service stops keeps its
        /// settings timer, which goes on writing there.
        /// </summary>
        sealed class DataPath : IDataPathResolver
        {
            readonly string _base;
            public DataPath(string folder) { _base = folder; }
            public string GetBaseDataPath() => _base;
            public string ResolveDataPath(string path) => Path.Combine(_base, path);
        }

        public P084DataDiscoveryTests()
        {
            Resolver.SetValue(null, new DataPath(DataFolder));
        }

        /// <summary>One plan whose file servers source has two scope items; with or without the API endpoint.</summary>
        static void StorePlan(string database, bool apiEndpoint)
        {
            var server = ConfigServerFactory.GetInstance();
            var plans = Connection(@"\MonitoringPlans\", database);
            var plan = ACNodeFactory.CreateNode(Guid.NewGuid().ToString());
            plan.SetAttribute("Name", "Plan A");
            var reporting = ACNodeFactory.CreateNode("ReportingSettings");
            reporting.SetAttribute("Database", "AuditDb");
            plan.AddChild(reporting);
            var systems = ACNodeFactory.CreateNode("AuditedSystems");
            // The File Servers audited system under the id FSCRLib writes (028's CollectorTextLookup).
            var system = ACNodeFactory.CreateNode(FSCRLib.ConfServer.CollectorConfigLoader.FileServersAuditedSystemGuid.ToString());
            system.SetAttribute("Enabled", true);
            var items = ACNodeFactory.CreateNode("ScopeItems");
            foreach (var type in new[] { "FileShareSD", "WindowsComputerList" })
            {
                var item = ACNodeFactory.CreateNode(type, type);
                item.SetAttribute("ScopeItemValue", @"\\127.0.0.1\share");
                items.AddChild(item);
            }
            system.AddChild(items);
            systems.AddChild(system);
            plan.AddChild(systems);
            plans.AddChild(plan);
            server.Store(plans, EnumStoreMode.CreateAll);
            server.Store(Connection(@"\EllavanDataClassificationService\SqlConnection\", database), EnumStoreMode.CreateAll);
            var meta = ACNodeFactory.CreateNode(@"\EllavanDataClassificationService\SqlMetaConnection\");
            meta.SetAttribute("DatabaseVersion", "10.2");
            server.Store(meta, EnumStoreMode.CreateAll);
            if (apiEndpoint)
            {
                var api = ACNodeFactory.CreateNode(@"\EllavanDataClassificationService\DdcApiEndpoint\");
                api.SetAttribute("Host", "http://127.0.0.1:9");
                server.Store(api, EnumStoreMode.CreateAll);
            }
        }

        static IACNode Connection(string path, string database)
        {
            var node = ACNodeFactory.CreateNode(path);
            node.SetAttribute("SqlServer", "127.0.0.1");
            node.SetAttribute("WindowsAuthentication", true);
            node.SetAttribute("UserName", "");
            node.SetAttribute("Password", "");
            node.SetAttribute("Database", database);
            return node;
        }

        static List<DataClassificationServices> DataSources(object provider) =>
            ((IEnumerable<DataClassificationServices>)provider.GetType().GetMethod("GetCachedDataSources").Invoke(provider, null)).ToList();

        static string FileServersLog()
        {
            var file = Directory.GetFiles(Path.Combine(ProductDataPathAccessor.ProductLogsPath, "Tracing"), "*_FileServers.log").Single();
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void Service_StartsAnEngineForEachDataSource_WhichTriesThePlansSqlServer()
        {
            var database = "DDC" + Guid.NewGuid().ToString("N");
            StorePlan(database, apiEndpoint: true);
            var sources = DataSources(Activator.CreateInstance(Service.GetType("DataSourceProvider"), true));
            Assert.Equal(6, sources.Count);
            // The version validator and settings observer read the core file, not the merged settings.
            Assert.IsType<FileServersDataDiscoveryCoreSettingsFileReader>(sources[0].GetDiscoveryCoreSettingsReader());

            var service = (ServiceBase)Activator.CreateInstance(Service.GetType("DataDiscoveryWindowsService"), sources);
            service.GetType().GetMethod("StartServices").Invoke(service, null);
            try
            {
                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (!FileServersLog().Contains("Initial Catalog=" + database) && DateTime.UtcNow < deadline)
                    Thread.Sleep(200);
                Assert.Contains("Initial Catalog=" + database, FileServersLog());
            }
            finally
            {
                service.GetType().GetMethod("StopServices", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
            }
        }

        // Program's --debug switch: a start that is not interactive (every start under Mono) runs the
        // services in the console (RunAsDebugService, which then waits for ever), not through ServiceBase.Run.
        [Fact]
        public void DebugSwitch_RunsTheServicesInTheConsole()
        {
            var host = Activator.CreateInstance(Service.GetType("ServiceHost"), true);
            host.GetType().GetField("_services", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, new List<DataClassificationServices>());
            Exception error = null;
            var run = new Thread(() =>
            {
                try { host.GetType().GetMethod("ProcessArgs", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host, new object[] { new[] { "--debug" } }); }
                catch (Exception e) { error = e; }
            }) { IsBackground = true };
            run.Start();
            Assert.False(run.Join(3000));
            Assert.Null(error);
        }

        [Fact]
        public void FileServersSource_TakesThePlansFileServersSystem()
        {
            StorePlan("DDC", apiEndpoint: false);
            var source = DataSources(Activator.CreateInstance(Service.GetType("DataSourceProvider"), true))[0];

            var plan = source.GetDiscoveryConfigurationReader().ReadConfiguration().UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration.MonitoringPlans.Single();

            Assert.True(plan.DataSources.Single().Enabled);
        }

        [Fact]
        public void DataSources_LeaveOutTheSourcesThatFail_AndAreBuiltOnce()
        {
            StorePlan("DDC", apiEndpoint: false);
            var provider = Activator.CreateInstance(Service.GetType("DataSourceProvider"), true);

            var sources = DataSources(provider);

            // The three API sources need the endpoint node; the file servers, SharePoint and
            // SharePoint Online ones are kept, in the factory order.
            Assert.Equal(3, sources.Count);
            Assert.IsType<FileServersLogWriter>(sources[0].GetLogWriter());
            Assert.Same(sources[0], DataSources(provider)[0]);
        }
    }
}
