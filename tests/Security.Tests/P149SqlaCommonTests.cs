using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ErrorReporting.Common;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Common.Services;
using Ellavan.SQLA.Common.Services.Common;
using Ellavan.SQLA.Common.Services.Interfaces;
using Ellavan.SQLA.Common.StateProvider;
using Xunit;

namespace Security.Tests
{
    public class P149SqlaCommonTests
    {
        private class Listener : IEventListener
        {
            public readonly List<Event> Events = new List<Event>();
            public void WriteEvent(Event @event) { Events.Add(@event); }
        }

        private class Scope : IScopeProvider
        {
            public IItemInfo GetItem(string target) { return target == "srv-id" ? new Item() : null; }
            public IItemInfo GetItem(IServer server) { return null; }
            private class Item : IItemInfo { public string Name => "SQL01\\Prod"; public ItemType ItemType => ItemType.Server; public string ItemTypeDescription => null; public string AgName => null; }
        }

        private static string CommonDir => Path.GetDirectoryName(typeof(EventWriter).Assembly.Location);

        [Fact]
        public void ClientEndpoint_IsBuiltFromTheSharedConfigurationFile()
        {
            var endpoint = new WcfClientConfiguration(ServiceConfigurationFactory.GetConfiguration())
                .GetServiceEndpoint(typeof(IDataClassification), "DataClassification");

            Assert.Equal(new Uri("net.tcp://localhost:9712/Ellavan/SQLA/DataClassification"), endpoint.Address.Uri);
            var binding = Assert.IsType<NetTcpBinding>(endpoint.Binding);
            Assert.Equal(SecurityMode.None, binding.Security.Mode);
            Assert.Equal(67108864, binding.MaxReceivedMessageSize);
            Assert.Null(new WcfClientConfiguration(ServiceConfigurationFactory.GetConfiguration())
                .GetServiceEndpoint(typeof(IDataClassification), "Other"));
        }

        [Fact]
        public void EventWriter_TargetErrorUsesScopeNameAndMarksHealthAsFailed()
        {
            var listener = new Listener();
            var health = new HealthProvider(listener, null);
            var writer = EventWriter.GetEventWriter(health, "mo-1", "Plan A", new Scope(), "task-1");

            writer.WriteTargetErrorEvent("srv-id", "Scan failed", new Exception("Timeout"));
            writer.WriteTaskCompletedEvent(State.Error | State.Warning);

            Assert.True(health.HasErrors);
            var ev = listener.Events[0];
            Assert.Equal(LorveraEventId.TargetErrorEventId, ev.LorveraEventId);
            Assert.Equal("Plan A", ev.ManagedObject);
            Assert.Equal("SQL01\\Prod", ev.Target);
            Assert.Equal("Scan failed Exception message: Timeout.", ev.Parameters[0]);
            Assert.Equal(LorveraEventId.TaskCompletedWithErrorsId, listener.Events[1].LorveraEventId);
        }

        [Fact]
        public void OmitList_RuleMatchingObjectTargetAndMessageDropsTheEvent()
        {
            string path = Path.Combine(CommonDir, "Ellavan.SQLA.EventsOmitList");
            File.WriteAllText(path, "; comment\r\nPlan*,*,*timeout*\r\nbad line\r\n");
            try
            {
                var listener = new Listener();
                var health = new HealthProvider(listener, new EventOmitList(EventMessageFactory.GetInstance()));
                var writer = EventWriter.GetEventWriter(health, "mo-1", "Plan A", new Scope(), "task-1");

                writer.WriteWarningEvent("Connection timeout", null);
                writer.WriteWarningEvent("Access denied", null);

                Assert.Single(listener.Events);
                Assert.Equal("Access denied.", listener.Events[0].Parameters[0]);
                Assert.True(health.HasWarnings);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CollectorStateStorage_UpdateStateKeepsOtherTasks()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p149-" + Guid.NewGuid().ToString("N"));
            try
            {
                var storage = new CollectorStateStorage(dir, "mo-1");
                storage.UpdateState("a", new TaskState { TaskId = "a", State = State.Ok });
                storage.UpdateState("b", new TaskState { TaskId = "b", State = State.Warning, Targets = { new TargetState { Name = "db1", State = State.Warning } } });
                storage.UpdateState("a", new TaskState { TaskId = "a", State = State.Error });

                var loaded = storage.Load();
                Assert.Equal(State.Error, loaded["a"].State);
                Assert.Equal("db1", loaded["b"].Targets[0].Name);
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                foreach (var f in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(dir) + "*")) File.Delete(f);
            }
        }

        [Fact]
        public void DataClassificationClient_FailsAtOnceWhenTheHostServiceStatusCannotBeRead()
        {
            // The host service is not installed here, so reading its status throws in the wait thread.
            using (var cancellation = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                var writer = EventWriter.GetEventWriter(new HealthProvider(new Listener(), null), "mo-1", "Plan A", new Scope(), "task-1");
                var provider = new HostServiceProvider(true, writer, new Ellavan.SQLA.Common.CancellationToken(cancellation.Token));

                provider.CheckHostService();

                Assert.Throws<InvalidOperationException>(() => provider.GetDataClassificationClient());
                Assert.False(cancellation.IsCancellationRequested);
            }
        }
    }
}
