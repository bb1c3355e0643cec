using System;
using System.IO;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Factory;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Xunit;

namespace Security.Tests
{
    public class P062SessionsTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "p062_" + Guid.NewGuid().ToString("N"));
        private readonly ContainerKey container = new ContainerKey(Guid.NewGuid());

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        // The local session store as the manager builds it.
        private ICollectorSessionsExtended Sessions()
        {
            var factory = new LocalSessionsFactory(new InstanceProvider<string>(root), new NoLockPolicy<string>(),
                SystemFileOperators.Instance, SystemFileOperators.Instance);
            factory.Refresh(CancellationToken.None);
            return factory.Get();
        }

        private ZeroSessionSnapshotKey Key(int minute) =>
            ZeroSessionSnapshotKey.Create(new ItemKey(Guid.NewGuid(), "item", container), new DateTime(2024, 1, 1, 0, minute, 0, DateTimeKind.Utc));

        private static void Write(ISnapshotHolder holder, byte value)
        {
            using (var stream = holder.CreateRawWriter())
                stream.WriteByte(value);
            holder.MarkAsFullyWritten();
        }

        [Fact]
        public void ZeroSessionSnapshotsPersistAndDeleteFreesTheirNumber()
        {
            var a = Key(1);
            var b = Key(2);
            Write(Sessions().Create(container).ZeroSession.Create(a), 1);
            Write(Sessions().Create(container).ZeroSession.Create(b), 2);

            // A new store reads the index back from disk.
            var zero = Sessions().Items[container].ZeroSession;
            Assert.Equal(new[] { a, b }, zero.Items.Keys.OrderBy(k => k.CollectTime));
            using (var reader = zero.Items[b].CreateRawReader())
                Assert.Equal(2, reader.ReadByte());

            zero.Delete(a);
            Assert.Equal(new[] { b }, zero.Items.Keys);

            // The lowest free number is handed out again: the new snapshot takes a's place.
            var c = Key(3);
            var holder = zero.Create(c);
            Assert.False(holder.IsFullyWritten());
            Write(holder, 3);
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Path.Combine(root, "Category", container.Id.ToString(), "1")));
        }

        [Fact]
        public void HistoricalSessionIsListedOnceWrittenAndCompleteMarkIsNoSnapshot()
        {
            var sessionKey = new SessionKey(new DateTime(2024, 2, 3, 4, 5, 0, DateTimeKind.Utc));
            IContainerSessions containerSessions = Sessions().Create(container);
            Assert.Empty(containerSessions.Items);

            var session = containerSessions.Create(sessionKey);
            var snapshot = HistoricalSessionSnapshotKey.Create(Key(1));
            Write(session.Create(snapshot), 7);
            Assert.False(session.IsComplete());
            session.MarkAsComplete();

            var listed = Sessions().Items[container].Items;
            Assert.Equal(new[] { sessionKey }, listed.Keys);
            Assert.True(listed[sessionKey].IsComplete());
            Assert.Equal(new[] { snapshot }, listed[sessionKey].Items.Keys);

            containerSessions.Delete(sessionKey);
            Assert.Empty(Sessions().Items[container].Items);
        }

        [Fact]
        public void DeletingAContainerRemovesItsZeroAndHistoricalSessions()
        {
            var sessions = Sessions();
            Write(sessions.Create(container).ZeroSession.Create(Key(1)), 1);
            var session = sessions.Create(container).Create(new SessionKey(new DateTime(2024, 2, 3, 4, 5, 0, DateTimeKind.Utc)));
            Write(session.Create(HistoricalSessionSnapshotKey.Create(Key(2))), 2);
            Assert.Equal(new[] { container }, sessions.Items.Keys);

            sessions.Delete(container);

            Assert.Empty(sessions.Items);
            Assert.Empty(sessions.Create(container).ZeroSession.Items);
        }
    }
}
