using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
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

        /// <summary>The monitor's task manager and timer: each call answers by method name.</summary>
        private sealed class Fake : RealProxy
        {
            private readonly Func<string, object> answer;
            public Fake(Type type, Func<string, object> answer) : base(type) { this.answer = answer; }
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(answer(call.MethodName), null, 0, call.LogicalCallContext, call);
            }
        }

        // configtool's status calculation, answered by the instance's DailyTaskMonitor (ConfigurationSyncHost starts it):
        // each answer (one status read from the task manager) changes the node the monitor hears, so the requester,
        // having read its answer, leaves the request finished, and the monitor answers it no more.
        [Fact]
        public void StatusCalculation_OnceItsAnswerIsRead_IsAnsweredNoMore()
        {
            var server = ConfigServerFactory.GetInstance();
            var subscriptions = ConfigSubscriptionsMgrFactory.GetInstance();
            string instance = Guid.NewGuid().ToString();
            server.Store(ACNodeFactory.CreateNode(@"\Statuses\ManagedObjectsDataCollectionStatus\SPOCollector\" + instance + @"\SharePointOnline"), EnumStoreMode.CreateAll);
            int answers = 0;
            var ctor = App.GetType("DailyTaskMonitor", true).GetConstructors()[0];
            var types = ctor.GetParameters().Select(p => p.ParameterType).ToArray();
            var timer = new Fake(types[5].GetGenericArguments()[0], n => new List<Ellavan.Spa.Common.ResourceWrapper<Ellavan.Spa.Common.Task>>()).GetTransparentProxy();
            var tasks = new Fake(types[3], n => n == "GetCurrentStatus" && Interlocked.Increment(ref answers) > 0 ? new LogLevelFilterResult(false) : null).GetTransparentProxy();
            using (var monitor = (IDisposable)ctor.Invoke(new[] { instance, server, subscriptions, tasks, null, new Fake(types[5], n => timer).GetTransparentProxy() }))
            using (var stop = new ManualResetEvent(false))
            using (new Timer(_ => stop.Set(), null, 20000, Timeout.Infinite))
            {
                Invoke(monitor, "DailyTaskMonitor", "Start");
                var waiter = Activator.CreateInstance(App.GetType("CollectorStatusWaiter", true), server, subscriptions, instance, stop);
                Assert.Equal("OK", ((CollectorStatus)Invoke(waiter, "CollectorStatusWaiter", "CalculateStatus")).State);
                Thread.Sleep(1000);
                int read = answers;
                Thread.Sleep(1000);
                Assert.Equal(read, answers);
            }
        }
    }
}
