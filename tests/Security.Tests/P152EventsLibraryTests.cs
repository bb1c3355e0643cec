using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.Event.Filters;
using Ellavan.SQLA.EventsLibrary.Event.Processors;
using Ellavan.SQLA.EventsLibrary.Trace;
using Ellavan.SQLA.EventsLibrary.TraceConfig;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Common;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Xunit;

namespace Security.Tests
{
    public class P152EventsLibraryTests
    {
        private class Server : IServer
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public bool IsAgMember => false;
            public string GroupId => null;
        }

        private class Item : IItemInfo
        {
            public string Name => "SQL01";
            public ItemType ItemType => ItemType.Server;
            public string ItemTypeDescription => "SQL Server";
            public string AgName => null;
        }

        private static readonly Server Srv = new Server { Id = "srv-1", Name = "SQL01" };

        private static SqlEvent Logon(string nt, int sec) => new SqlEvent
        {
            EventId = 14, LoginName = "CORP\\" + nt, NtLoginName = nt, HostName = "WS01", ApplicationName = "ssms",
            StartTime = new DateTime(2026, 1, 1, 12, 0, sec), StartTimeUtc = new DateTime(2026, 1, 1, 12, 0, sec)
        };

        private static TracePosition At(SqlEvent e) => new TracePosition(e.StartTime, e.EventSequence);

        [Fact]
        public void LogonsInOneWindow_BecomeOneRecordWithTheirCount_WhenTheWindowCloses()
        {
            var processor = new NtLogonEventProcessor(new List<int> { 7 });
            processor.Configure(Guid.NewGuid(), null, new MergeEventBuffer(TimeSpan.FromSeconds(10), new SqlEventEqualityComparer()),
                Srv, "plan", new Item(), 10000);
            Assert.Equal("Windows Login Success", processor.InitInfo.TraceName);
            Assert.Contains("DatabaseID <> 7", processor.InitInfo.InitTraceFilters);

            var sqlLogon = Logon("bob", 1);
            sqlLogon.NtLoginName = null;
            Assert.False(processor.ProcessEvent(sqlLogon, At(sqlLogon), out _));     // a SQL logon is not an NT logon
            Assert.False(processor.ProcessEvent(Logon("bob", 1), At(Logon("bob", 1)), out _));
            Assert.False(processor.ProcessEvent(Logon("BOB", 4), At(Logon("BOB", 4)), out _));
            Assert.True(processor.ProcessEvent(Logon("ann", 12), At(Logon("ann", 12)), out var info));

            var record = Assert.IsType<ActivityRecord>(Assert.Single(info.ActivityRecords));
            Assert.Equal(17, record.Action);
            Assert.Equal(2, record.MatchedRecordsCount);
            Assert.Equal("SQL01", record.Where);
            Assert.Equal("ws01", record.NetworkInfoItems.Single().Workstation);
            Assert.Contains(record.Details.NameValueProperties, p => p.Name == "Comment" && p.Value == "2 times within 10 sec");
            Assert.Equal(new DateTime(2026, 1, 1, 12, 0, 0), info.Position.Time);

            Assert.True(processor.GetBufferedEvents(out var rest));                   // the open window holds ann
            Assert.Equal("CORP\\ann", ((ActivityRecord)rest.ActivityRecords.Single()).Account.Name);
        }

        [Fact]
        public void DmlProcessor_KeepsListedTablesOnly_AndRecordsRowChangesOnly()
        {
            var tables = new Dictionary<int, HashSet<string>> { { 5, new HashSet<string> { "dbo.Orders" } } };
            var processor = new DmlEventProcessor(new List<int>(), tables, new Dictionary<OmitType, List<string>>());
            processor.Configure(Guid.NewGuid(), null, new SimpleEventBuffer(), Srv, "plan", new Item(), 0);
            SqlEvent Dml(string table, long permissions) => new SqlEvent
            {
                EventId = 114, DatabaseID = 5, DatabaseName = "Sales", ParentName = "dbo", ObjectName = table,
                Permissions = permissions, TextData = "insert into Orders /*+INSERT*/", LoginName = "sa"
            };

            Assert.False(processor.ProcessEvent(Dml("Customers", 8), new TracePosition(DateTime.Now, 1), out _));
            Assert.True(processor.ProcessEvent(Dml("Orders", 8), new TracePosition(DateTime.Now, 2), out var inserted));
            var record = Assert.IsType<ActivityRecord>(inserted.ActivityRecords.Single());
            Assert.Equal(1, record.Action);
            Assert.Equal("DB: Sales; Table: dbo.Orders", record.ObjectPath);
            Assert.Contains(record.Details.NameValueProperties, p => p != null && p.Name == "Operation" && p.Value == "+INSERT");

            Assert.True(processor.ProcessEvent(Dml("Orders", 1), new TracePosition(DateTime.Now, 3), out var selected));
            Assert.Empty(selected.ActivityRecords);                                    // a read is no row change
        }

        [Fact]
        public void OmitFilters_MatchWholeValuesIgnoringCase_WithWildcards()
        {
            var account = new OmitAccountFilter { Domain = "corp", Account = "svc*" };
            Assert.True(account.FilterEvent(new SqlEvent { LoginName = "CORP\\svc_backup" }));
            Assert.False(account.FilterEvent(new SqlEvent { LoginName = "OTHER\\bob" }));
            Assert.False(new OmitAccountFilter { Account = "svc" }.FilterEvent(new SqlEvent { LoginName = "svc2" }));

            var app = new OmitApplicationNameFilter { ApplicationName = "SQLAgent*" };
            Assert.True(app.FilterEvent(new SqlEvent { ApplicationName = "sqlagent - job step" }));
            Assert.False(app.FilterEvent(new SqlEvent { ApplicationName = "my SQLAgent" }));
            Assert.False(new OmitWorkstationFilter { Workstation = "*" }.FilterEvent(new SqlEvent()));   // no host: never omitted

            var ev = new SqlEvent { ApplicationName = "sqlagent", HostName = "ws01" };
            var ws = new OmitWorkstationFilter { Workstation = "ws02" };
            Assert.True(new MultipleEventFilter(new IEventFilter[] { ws, app }, FilterOperator.OR).FilterEvent(ev));
            Assert.False(new MultipleEventFilter(new IEventFilter[] { app, ws }, FilterOperator.AND).FilterEvent(ev));
        }

        [Fact]
        public void TracePositions_AndSetup_SurviveInTheSessionFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p152-" + Guid.NewGuid().ToString("N"));
            var task = new TaskInfo { LocalSavePath = dir, ManagedObjectGuid = Guid.NewGuid() };
            var id = new TraceId(Srv, "Read Access");
            var time = new DateTime(2026, 1, 1, 12, 0, 5);
            try
            {
                var rw = new TraceSessionRw(task, "TraceSessions.xml");
                rw.RegisterServer(Srv);
                Assert.Equal(DateTime.MinValue, rw.ReadPosition(id).Time);               // nothing saved yet
                rw.SaveInitInfo(id, new[] { new TraceInitInfo("Read Access", new List<int> { 114 }, new List<string> { "a,b,c,d" }) });
                rw.SaveLogPath(id, "C:\\Logs\\");
                rw.SetIsDelete(id, false);
                rw.SavePosition(id, new TracePosition(time, 42));

                var again = new TraceSessionRw(task, "TraceSessions.xml");
                again.RegisterServer(Srv);
                var position = again.ReadPosition(id);
                Assert.Equal(time, position.Time);
                Assert.Equal(42, position.Sequence);
                Assert.Equal(new[] { 114 }, again.ReadInitInfos(id).Single().EventIds);
                Assert.Equal("C:\\Logs\\", again.GetLogPath(id));
                Assert.False(again.IsTraceDelete(id));
                Assert.True(again.IsTraceDelete(new TraceId(Srv, "other")));
                Assert.Equal(new[] { id }, again.GetTraceInfoRw(Srv).GetTraceIds());
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ReadTraces_ReportsAnUnreachableInstance_AsThatTracesError()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p152-" + Guid.NewGuid().ToString("N"));
            var task = new TaskInfo { LocalSavePath = dir, ManagedObjectGuid = Guid.NewGuid(), EventsTraceSettings = new EventsTraceSettings() };
            var server = new Server { Id = "srv-down", Name = "127.0.0.1,1" };
            try
            {
                var collector = new TraceCollector(null, task, new TraceSessionRw(task, "TraceSessions.xml"),
                    new Ellavan.SQLA.Common.CancellationToken(CancellationToken.None));
                var processor = new SqlFailedLogonEventProcessor(new List<int>()) { Enabled = true };
                CompleteCollectEventArgs done = null;
                collector.CompleteCollect += (s, e) => done = e;

                collector.RegisterTrace(server, processor, new ConnectionFactory());
                collector.ReadTraces();
                for (int i = 0; i < 50 && done == null; i++) Thread.Sleep(100);

                var result = Assert.Single(done.CollectResults);
                Assert.Equal(new TraceId(server, "Audit Login Failed"), result.SourceInfo);
                Assert.NotNull(result.Error);
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        // The per-database read-access trace is the trace of its own database: its filter keeps
        // that database's events, next to the shared read-access conditions.
        [Fact]
        public void ReadAccessDbProcessor_TracesOnlyItsOwnDatabase()
        {
            var processor = new ReadAccessDbEventProcessor(7, new Dictionary<OmitType, List<string>>());
            processor.Configure(Guid.NewGuid(), null, new SimpleEventBuffer(), Srv, "plan", new Item(), 0);

            Assert.Equal("Read Access DBID:7", processor.InitInfo.TraceName);
            Assert.Contains("DatabaseID = 7", processor.InitInfo.InitTraceFilters);
            Assert.DoesNotContain("DatabaseID <> 7", processor.InitInfo.InitTraceFilters);
        }
    }
}
