using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.Teams;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 170: the SharePoint Online collector host's start (HostLauncher.Main parses its arguments with
    /// StartupOptions.Parse and picks the run mode from them).
    /// </summary>
    [Collection("AuditCoreData")]
    public class P170SpaAppTests : AuditCoreTestBase
    {
        private static readonly Assembly App = typeof(SslConfigElement).Assembly;
        private static readonly Type Options = App.GetType("StartupOptions", true);

        private static object Parse(params string[] args)
        {
            try
            {
                return Options.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private static bool Call(object options, string name) => (bool)Options.GetMethod(name).Invoke(options, null);

        [Fact]
        public void Start_PicksModeFromSecondArgument_AndRejectsUnknownOne()
        {
            var plain = Parse("site1");
            Assert.Equal("site1", Options.GetMethod("GetConfigPath").Invoke(plain, null));
            Assert.False(Call(plain, "IsInteractive") || Call(plain, "IsCollectOnly"));

            var collect = Parse("site1", TeamsHelper.Command);
            Assert.True(Call(collect, "IsCollectOnly") && !Call(collect, "ShouldWaitForCompletion"));
            Assert.True(Call(Parse("site1", TeamsHelper.CommandWithHandle), "ShouldWaitForCompletion"));
            Assert.True(Call(Parse("site1", TeamsHelper.ConfigToolModeParameter), "IsInteractive"));

            Assert.Throws<ArgumentException>(() => Parse("site1", "bogus"));
            Assert.Throws<ArgumentException>(() => Parse());
        }

        [Fact]
        public void HostConfigurationFile_IsNamedFromTheProductInfo()
        {
            // HostLauncher.CreateHostConfigurationManager's first step: its product info's audit-system id is a hidden GUID.
            string file = Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetHostConfigurationFileName(Ellavan.O365.Spa.Core.ProductInfo.Get());
            Assert.EndsWith(System.IO.Path.Combine("Configuration", "HostConfiguration.json"), file);
        }

        private static object Invoke(object target, string type, string method, params object[] args)
        {
            try
            {
                var t = App.GetType(type, true);
                return t.GetMethod(method).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        // The status modes (HostLauncher: configtool calculates the status, teams asks for a collection) get it through
        // CollectorStatusWaiter from the instance's collector: the job writes the request to the instance's daily-task
        // node and waits for the status the collector (DailyTaskMonitor) stores there. Unanswered, the wait ends only
        // at the stop handle, with no status; answered, the status is the collector's.
        [Fact]
        public void StatusModes_WriteTheStatusTheInstancesCollectorReports()
        {
            var server = ConfigServerFactory.GetInstance();
            string instance = Guid.NewGuid().ToString();
            server.Store(ACNodeFactory.CreateNode(@"\Statuses\ManagedObjectsDataCollectionStatus\SPOCollector\" + instance + @"\SharePointOnline"), EnumStoreMode.CreateAll);
            using (var stop = new ManualResetEvent(false))
            {
                var waiter = Activator.CreateInstance(App.GetType("CollectorStatusWaiter", true), server, ConfigSubscriptionsMgrFactory.GetInstance(), instance, stop);
                using (new Timer(_ => stop.Set(), null, 1000, Timeout.Infinite))
                    Assert.Throws<OperationCanceledException>(() => Invoke(waiter, "CollectorStatusWaiter", "CalculateStatus"));
                stop.Reset();

                var collector = new Thread(() =>
                {
                    var request = (DefaultDataCollectionTaskSchedulerData)Invoke(null, "DailyTaskConfig", "LoadDailyTaskScheduler", instance, server, false);
                    for (int i = 0; i < 200 && request?.IsRemoteDailyTask != true; i++, Thread.Sleep(100))
                        request = (DefaultDataCollectionTaskSchedulerData)Invoke(null, "DailyTaskConfig", "LoadDailyTaskScheduler", instance, server, false);
                    var status = new CollectorStatus { State = "Error", Time = DateTime.UtcNow };
                    status.ItemStates.Add("item1", new ItemState { State = "Error" });
                    status.ItemStates.Add("item2", new ItemState { State = "OK" });
                    Invoke(null, "DailyTaskConfig", "SaveCollectorStatus", status, instance, server, false, true);
                });
                collector.Start();
                var reported = (CollectorStatus)Invoke(waiter, "CollectorStatusWaiter", "GetStatus", true);
                collector.Join();
                Assert.Equal("Error", reported.State);
                Assert.Equal(new[] { "Error", "OK" }, reported.ItemStates.OrderBy(i => i.Key).Select(i => i.Value.State));
            }
        }
    }
}
