using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Database.Bulk;
using Ellavan.Common.Sit.Database.Configuration;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.Upload.Importer;
using Xunit;
using IBulkInitiator = Ellavan.Common.Sit.Database.Bulk.IBulkInitiator;

namespace Security.Tests
{
    public class P059DatabaseTests
    {
        private static readonly DateTime Zero = new DateTime(2024, 3, 3), First = new DateTime(2024, 1, 1), Second = new DateTime(2024, 2, 2);

        [Fact]
        public void Facade_ListsDbSessionsWithZeroSession_AndValidatesVersionOncePerPeriod()
        {
            var facade = new Facade(enabled: true);
            var token = CancellationToken.None;

            Assert.Equal(new[] { First, Second, Zero }, facade.GetUploadedHistoricalSessions(token).ToArray());
            Assert.Equal(SessionState.Completed, facade.GetZeroSessionState(token));
            Assert.Equal(Zero, facade.GetZeroSessionDateTime(token));
            Assert.Equal(1, facade.VersionReads);
        }

        [Fact]
        public void Facade_WithUploadDisabled_GivesDefaultsWithoutTouchingTheDatabase()
        {
            var facade = new Facade(enabled: false);

            Assert.Equal(SessionState.NotUploaded, facade.GetZeroSessionState(CancellationToken.None));
            Assert.Empty(facade.GetUploadedHistoricalSessions(CancellationToken.None));
            Assert.Equal(0, facade.SessionManagers + facade.VersionReads);
        }

        [Fact]
        public void Facade_WithUploadDisabled_SkipsOptimizationAndTheAvailabilityProbe()
        {
            var facade = new Facade(enabled: false);

            facade.OptimizeDatabase(CancellationToken.None);
            facade.ThrowIfDatabaseIsNotAvailable(CancellationToken.None);
            Assert.Equal(0, facade.VersionReads);
        }

        [Fact]
        public void LockProvider_TakesTheStrongerOfGlobalAndOperationLevel()
        {
            var monitor = new MonitorResourceLock<DbKey>();
            var none = new NoLockPolicy<DbKey>();
            var global = LockStatus.NoLock;
            var provider = new DatabaseContextLockProvider(new ProviderFunction<LockStatus>(() => global),
                new Dictionary<DbOperation, LockStatus> { { DbOperation.Optimize, LockStatus.MonitorLock } },
                new Dictionary<LockStatus, ILockPolicy<DbKey>> { { LockStatus.NoLock, none }, { LockStatus.MonitorLock, monitor } });

            Assert.Same(monitor, provider.Create(DbOperation.Optimize));
            Assert.Same(none, provider.Create(DbOperation.Validate));
            global = LockStatus.MonitorLock;
            Assert.Same(monitor, provider.Create(DbOperation.Validate));
        }

        [Fact]
        public void BulkManager_SetsUpOnTheFirstEntryAndTearsDownOnTheLastExitOfAContext()
        {
            var manager = new ReferenceCountBulkManager<string>(new MonitorResourceLock(), new TracerStub());
            var first = manager.GetBulkInitiator("db");
            var second = manager.GetBulkInitiator("db");
            int setups = 0, teardowns = 0;

            first.InitBulk(() => setups++);
            first.InitBulk(() => setups++);
            second.InitBulk(() => setups++);
            Assert.Equal(1, setups);
            first.DeinitBulk(() => teardowns++);
            Assert.Equal(0, teardowns);
            second.DeinitBulk(() => teardowns++);
            second.DeinitBulk(() => teardowns++);
            Assert.Equal(1, teardowns);
        }

        // The product's facades (SQL Server) fill the abstract members; here they answer from memory.
        private sealed class Facade : ContainerDatabaseFacadeBase
        {
            public int VersionReads, SessionManagers;

            public Facade(bool enabled)
                : base(new TracerStub(), new ContainerKey(Guid.NewGuid()), new InstanceProvider<DatabaseConfiguration>(Configuration(enabled)),
                    new ProviderFunction<ImpersonationParameters, ImpersonationToken>(p => null),
                    new ProviderFunction<IZeroSession>(() => null), new ReferenceCountBulkManager<BulkInitContext>(new MonitorResourceLock(), new TracerStub()),
                    new ProviderFunction<IContainerSessions>(() => null), new ZeroSessionSnapshotsSynchronizer(),
                    new InMemoryStorage<IReadOnlyDictionary<ZeroSessionSnapshotKey, StatusLevel>>(FunctionCreationPolicy.Create<IReadOnlyDictionary<ZeroSessionSnapshotKey, StatusLevel>>(() => new Dictionary<ZeroSessionSnapshotKey, StatusLevel>())))
            {
            }

            private static DatabaseConfiguration Configuration(bool enabled) => new DatabaseConfiguration(
                new BulkImportSettings(1, 1, 1, 1, 1, 1, 1),
                new UploadConfiguration(1, "plan", 1, 1, 0, int.MaxValue, 30, 30, TimeSpan.FromHours(1), LockStatus.NoLock),
                new List<ItemKey>(),
                new ConnectionConfiguration(enabled, true, null, "SitDb", "sql01", null, 7),
                new DeadlockRetryConfiguration(1, TimeSpan.Zero), new DeadlockRetryConfiguration(1, TimeSpan.Zero));

            protected override IConfSessionManager GetSessionManager(DatabaseConfiguration c, ICancellationToken t, ITracer tracer)
            {
                SessionManagers++;
                return new Sessions();
            }

            protected override IConfDbManager GetDbManager(DatabaseConfiguration c, ICancellationToken t, DeadlockPriorityLevel p, ITracer tracer) => new Db(this);

            protected override IImport GetFullImporter(ImportSessionConfiguration isc, DbConnectionConfiguration dbc, ImportTask<ISnapshotHolder> it, IBulkInitiator bulker, ICancellationToken t) => throw new NotSupportedException();

            protected override IImport GetIncrementalImporter(ImportSessionConfiguration isc, IncrementalImportConfiguration iic, DbConnectionConfiguration dbc, ImportTask<ISnapshotHolder> it, IBulkInitiator bulker, ICancellationToken t) => throw new NotSupportedException();

            private sealed class Db : IConfDbManager
            {
                private readonly Facade owner;
                public Db(Facade owner) { this.owner = owner; }
                public int DeadlockPriority { get; set; }
                public int GetDbVersion() { owner.VersionReads++; return 7; }
                public void OptimizeDatabase() { }
                public void Dispose() { }
            }

            private sealed class Sessions : IConfSessionManager
            {
                public int DeadlockPriority { get; set; }
                public DateTime GetZeroSessionDateTime() => Zero;
                public IEnumerable<IConfRepSession> GetAvailableSessionCollection() => new[] { new ConfRepSession { SessionDate = First }, new ConfRepSession { SessionDate = Second } };
                public void DeleteZeroSession() { }
                public void DeleteSession(IConfRepSession session) { }
                public void UpdateSessionNames() { }
                public void Dispose() { }
            }
        }
    }
}
