using System;
using System.Linq;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAudit;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Xunit;

namespace Security.Tests
{
    public class P143SpaCommonSitTests
    {
        private static StateInTimeContainerInfo Container(Guid id, Guid zero, params StateInTimeSessionInfo[] sessions)
        {
            var c = new StateInTimeContainerInfo { ContainerGuid = id, ZeroSessionIdentificator = zero };
            c.Sessions.AddRange(sessions);
            return c;
        }

        private static StateInTimeSessionInfo Session(Guid id, int day) =>
            new StateInTimeSessionInfo { Identificator = id, SessionDateTime = new DateTime(2026, 1, day, 0, 0, 0, DateTimeKind.Utc) };

        // The rule the state-in-time manager uploads and deletes by: new sessions of a known
        // container are uploaded (its zero session never, even when its time moved), and a
        // container the command no longer holds is deleted with all its sessions.
        [Fact]
        public void Comparer_UploadsNewSessionsOnly_AndDeletesDroppedContainers()
        {
            Guid kept = Guid.NewGuid(), dropped = Guid.NewGuid(), zero = Guid.NewGuid(), zero2 = Guid.NewGuid();
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), x = Guid.NewGuid();

            var state = new StateInTimeStateConfiguration();
            state.DatabaseContainers.Add(Container(kept, zero, Session(zero, 1), Session(a, 2)));
            state.DatabaseContainers.Add(Container(dropped, zero2, Session(zero2, 1), Session(x, 3)));
            var command = new StateInTimeCommandConfiguration();
            command.DatabaseContainers.Add(Container(kept, zero, Session(zero, 9), Session(a, 2), Session(b, 4)));

            var comparer = new StateInTimeConfigurationComparer();
            comparer.IdentifyModifications(state, command);

            var upload = Assert.Single(comparer.SnapshotsForUpload);
            Assert.Equal(kept, upload.ContainerGuid);
            Assert.Equal(new[] { b }, upload.Sessions.Select(s => s.Identificator));
            var delete = Assert.Single(comparer.SnapshotsForDelete);
            Assert.Equal(dropped, delete.ContainerGuid);
            Assert.Equal(new[] { zero2, x }, delete.Sessions.Select(s => s.Identificator));
        }

        // The bulk manager 147's host makes (internal here, so made by its type name) runs the bulk
        // setup on the first entry for an id only, however many initiators enter and however often;
        // the teardown on the last exit.
        [Fact]
        public void BulkManager_RunsTheSetupOnlyOnTheFirstEntryOfAnId()
        {
            var type = typeof(IBulkManager<>).Assembly.GetType("Ellavan.Spa.Common.Sit.Database.Bulk.ReferenceCountBulkManager`1").MakeGenericType(typeof(string));
            var manager = (IBulkManager<string>)Activator.CreateInstance(type, new MonitorResourceLock(), global::Common.Logging.LogManager.GetLogger("P143"));
            IBulkInitiator first = manager.GetBulkInitiator("db"), second = manager.GetBulkInitiator("db");
            int setups = 0, teardowns = 0;

            first.InitBulk(() => setups++);
            first.InitBulk(() => setups++);
            second.InitBulk(() => setups++);
            first.DeinitBulk(() => teardowns++);
            second.DeinitBulk(() => teardowns++);

            Assert.Equal(1, setups);
            Assert.Equal(1, teardowns);
        }
    }
}
