using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.UI;
using Ellavan.Common.Sit.UI.ExtensionsAndHelpers;
using Ellavan.Common.Sit.UI.SessionsState;
using Ellavan.Common.Sit.UI.SessionsState.Reader;
using Ellavan.Common.Sit.UI.StateInTimeCommand;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;
using Xunit;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P064UITests : AuditCoreTestBase
    {
        private static readonly DateTime T1 = new DateTime(2024, 3, 1, 10, 0, 0), T2 = T1.AddHours(1), T3 = T1.AddHours(2);

        // The history upload command: the UI's wanted state against the product's own.
        [Fact]
        public void UploadCommandUploadsAndRemovesWhatTheUIChangedAndStoresTheNewStates()
        {
            var server = ConfigServerFactory.GetInstance();
            server.Store(ACNodeFactory.CreateNode(@"\SecondaryLabel"), EnumStoreMode.Create);
            var state = new SessionsState(new InstanceProvider<IConfigServer>(server), "system", new MonitorResourceLock());
            var container = new ContainerKey(Guid.NewGuid());
            state.SetOrAddContainerSessions(container, new ContainerSessionsState(T1.AddDays(1), SessionState.None, new Dictionary<DateTime, SessionState>
                { { T1, SessionState.ReadyToCommit }, { T2, SessionState.ReadyToCommit }, { T3, SessionState.Uploaded } }));

            var log = new Log();
            var uploaded = new List<DateTime>();
            var removed = new List<DateTime>();
            var executor = new CommandExecutor(state, log, log)
            {
                OnHistoricalSessionUploadHandler = (key, time, progress, token) => uploaded.Add(time),
                OnHistoricalSessionRemoveHandler = (key, time, token) => removed.Add(time),
            };
            var command = new StateInTimeCommand { UpdateCommandIdentificator = Guid.NewGuid(), CommandName = "MessageThree" };
            command.ContainersSessions.Add(container, new ContainerSessionsStateExtended(DateTime.MinValue, DateTime.MinValue, SessionState.None,
                new Dictionary<DateTime, SessionState> { { T1, SessionState.StoredInSqlDatabase }, { T2, SessionState.Archived } }));

            executor.Execute(command, new CancellationTokenSource());

            Assert.Empty(log.Failures);
            Assert.Equal(new[] { T1 }, uploaded);
            Assert.Equal(new[] { T3 }, removed);
            var after = state.Get()[container].HistoricalSessionsState;
            Assert.Equal(SessionState.Uploaded, after[T1]);
            Assert.Equal(SessionState.NotUploaded, after[T2]);
            Assert.Equal(SessionState.NotUploaded, after[T3]);

            // The states are stored in the status node and read back as the UI reads them.
            state.Save();
            var read = new SessionStateReader("system", new InstanceProvider<IConfigServer>(server), new MonitorResourceLock())
                .ReadContainersSessions(server.RetrieveByPath(SitStatusNodePathAccessor.SitStateStatusNodePath("system")))[container];
            Assert.Equal(new[] { SessionState.Uploaded, SessionState.NotUploaded, SessionState.NotUploaded },
                read.HistoricalSessionsState.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToArray());
        }

        // The helper writes UTC text; read back where the local zone is east of UTC it gives the same time.
        [Fact]
        public void Iso8601TextReadsBackAsTheSameUtcTimeInAnotherTimeZone()
        {
            Assert.NotNull(TimeZoneInfo.Local); // this domain keeps its zone while TZ is changed
            var tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            var domain = AppDomain.CreateDomain("p064", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var roundTrip = (Iso8601RoundTrip)domain.CreateInstanceAndUnwrap(typeof(Iso8601RoundTrip).Assembly.FullName, typeof(Iso8601RoundTrip).FullName);
                var time = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc);
                Assert.Equal(time, roundTrip.Run(time));
            }
            finally
            {
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("TZ", tz);
            }
        }

        public sealed class Iso8601RoundTrip : MarshalByRefObject
        {
            public DateTime Run(DateTime time) => DateTimeHelper.DateTimeToIso8601String(time).ParseDateTimeFromString();
        }

        private sealed class Log : ICommandExecutorLog, IHistoricalSessionUploadRemoveLog
        {
            public readonly List<Exception> Failures = new List<Exception>();
            private bool Fail(Exception e) { Failures.Add(e); return true; }
            public void CommandExecutingStarted(Guid commandKey, string commandInfo) { }
            public void CommandExecutingSucceded(Guid commandKey, string commandInfo) { }
            public bool CommandExecutingFailed(Exception exception) => Fail(exception);
            public void CommandExecutingCanceled(Guid commandKey, string commandInfo) { }
            public void RemovingHistoricalSessionStarted(ContainerKey containerKey, DateTime when) { }
            public void RemovingHistoricalSessionSucceded(ContainerKey containerKey, DateTime when) { }
            public bool RemoveHistoricalSessionFailed(ContainerKey containerKey, DateTime when, Exception e) => Fail(e);
            public void UploadingHistoricalSessionStarted(ContainerKey containerKey, DateTime when) { }
            public void UploadingHistoricalSessionSucceded(ContainerKey containerKey, DateTime when) { }
            public bool UploadingHistoricalSessionFailed(ContainerKey containerKey, DateTime when, Exception e) => Fail(e);
            public bool UploadingItemHistoricalSessionFailed(ItemKey key, DateTime when, StatusLevel status, Exception exception) => Fail(exception);
        }
    }
}
