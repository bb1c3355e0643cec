using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Manager;
using Ellavan.Common.Sit.Manager.Data;
using Ellavan.Common.Sit.Manager.OperationService.Common;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Factory;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Storage.Decorator;
using Ellavan.Common.Sit.UI;
using Xunit;

namespace Security.Tests
{
    // The manager's factory cannot be built here: its static constructor reads the display names
    // from the hidden resources, which are not in the tree. The service is built the way the
    // factory's OperationServiceFactory builds it, from the same storages and sessions.
    [Collection("AuditCoreData")]
    public class P060SitManagerTests : IDisposable
    {
        private const ContainerState Started =
            ContainerState.Exist | ContainerState.Enabled | ContainerState.Available | ContainerState.Initialized | ContainerState.Started;

        private readonly string data = Path.Combine(Path.GetTempPath(), "p060_" + Guid.NewGuid().ToString("N"));
        private readonly string previousData = Environment.GetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA");
        private readonly ZeroSessionSnapshotsSynchronizer synchronizer = new ZeroSessionSnapshotsSynchronizer();
        private readonly List<ICollection<ContainerKey>> uiRemoved = new List<ICollection<ContainerKey>>();

        public P060SitManagerTests()
        {
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA", data);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA", previousData);
            if (Directory.Exists(data))
                Directory.Delete(data, true);
        }

        private sealed class Proxy<T> : RealProxy
        {
            private readonly Action<IMethodCallMessage> call;

            private Proxy(Action<IMethodCallMessage> call) : base(typeof(T)) { this.call = call; }

            public override IMessage Invoke(IMessage msg)
            {
                call((IMethodCallMessage)msg);
                return new ReturnMessage(null, null, 0, null, (IMethodCallMessage)msg);
            }

            public static T Create(Action<IMethodCallMessage> call = null) => (T)new Proxy<T>(call ?? (m => { })).GetTransparentProxy();
        }

        private sealed class Paths : IPathProvider
        {
            private readonly string root = Environment.GetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA");
            public string GetContainerDataPath() => Path.Combine(root, "Container.dat");
            public string GetItemDataPath() => Path.Combine(root, "Item.dat");
            public string GetOperationDataPath() => Path.Combine(root, "Operation.dat");
            public string GetStatusDataPath() => Path.Combine(root, "Status.dat");
            public string GetOperationForcerDataPath() => Path.Combine(root, "OperationForcer.dat");
            public string GetLocalCollectStorageFolderPath() => Path.Combine(root, "LocalCollect");
            public string GetLocalSessionStorageFolderPath() => Path.Combine(root, "LocalSessions");
            public string GetRemoteSessionStorageFolderPath() => Path.Combine(root, "RemoteSessions");
        }

        private static readonly Type[] KnownTypes =
        {
            typeof(Key), typeof(OperationKey), typeof(CommonOperationKey), typeof(ContainerOperationKey),
            typeof(ItemOperationKey), typeof(ItemKey), typeof(ContainerKey),
        };

        // The storages as the manager's factory builds them.
        private static IStorage<TKey, T> Storage<TKey, T>(string file, Func<TKey, T> create) =>
            new StorageThreadSafeDecorator<TKey, T>(
                new CachingFileStorage<TKey, T>(file, SystemFileOperators.Instance, KnownTypes, FunctionCreationPolicy.Create(create)),
                new MonitorResourceLock());

        private IStorage<ContainerKey, ContainerData> Containers() => Storage<ContainerKey, ContainerData>(new Paths().GetContainerDataPath(), k => ContainerData.Create());
        private IStorage<ItemKey, ItemData> Items() => Storage<ItemKey, ItemData>(new Paths().GetItemDataPath(), k => ItemData.Create());
        private IStorage<OperationKey, StatusLevel> Statuses() => Storage<OperationKey, StatusLevel>(new Paths().GetStatusDataPath(), k => StatusLevel.Successful);

        private LocalSessionsFactory Sessions()
        {
            var factory = new LocalSessionsFactory(new ProviderFunction<string>(new Paths().GetLocalSessionStorageFolderPath), new MonitorResourceLock<string>(),
                SystemFileOperators.Instance, SystemFileOperators.Instance);
            factory.Refresh(Ellavan.Common.Sit.Cancellation.CancellationToken.None);
            return factory;
        }

        private static ZeroSessionSnapshotKey Snapshot(ContainerKey container) =>
            ZeroSessionSnapshotKey.Create(new ItemKey(Guid.NewGuid(), "item", container), new DateTime(2024, 1, 1, 0, 1, 0, DateTimeKind.Utc));

        private static void Write(ISnapshotHolder holder)
        {
            using (var stream = holder.CreateRawWriter())
                stream.WriteByte(1);
            holder.MarkAsFullyWritten();
        }

        // Runs the cleanup once, forced, as a master service starts and configures it.
        private void RunCleanup(IReadOnlyDictionary<ContainerKey, ContainerState> containers, IReadOnlyDictionary<ContainerKey, ICollection<ItemKey>> items)
        {
            var key = ManagerConst.CleanUnavailableContainersOperationName.ToCommonOperationKey();
            var attempts = Storage<OperationKey, Attempt>(new Paths().GetOperationDataPath(), k => null);
            var ui = Proxy<IUIFacade>.Create(m =>
            {
                if (m.MethodName == nameof(IUIFacade.RemoveUnavailableContainers))
                    lock (uiRemoved) uiRemoved.Add((ICollection<ContainerKey>)m.Args[0]);
            });

            using (var service = new CleanUnavailableContainersService(
                key,
                new InstanceProvider<IReadOnlyDictionary<ContainerKey, ContainerState>>(containers),
                new ProviderFunction<ContainerKey, ICollection<ItemKey>>(c => items.TryGetValue(c, out var i) ? i : new List<ItemKey>()),
                Sessions(),
                attempts.AdaptContext<OperationKey, Attempt>(key),
                attempts,
                Containers(),
                Items(),
                Statuses(),
                (operation, state) => true,
                synchronizer,
                ui,
                new Paths(),
                SystemDirectory.Instance,
                Proxy<CleanUnavailableContainersService.ILog>.Create()))
            {
                service.Start();
                service.SetConfiguration(new ServiceConfiguration(true, ThreadPolicy.NewBackgroundThread, new NoScheduleOptions(false), NoRetryOptions.Instance, NoRetryOptions.Instance));
                service.Force();

                var watch = Stopwatch.StartNew();
                while (attempts.Load(key)?.State != AttemptState.Finished && watch.ElapsedMilliseconds < 20000)
                    Thread.Sleep(20);
                Assert.Equal(OperationResult.Succeeded, attempts.Load(key)?.Result);
            }
        }

        [Fact]
        public void CleanUnavailableContainers_RemovesTheStoredDataSessionsAndCollectFoldersOfAGoneContainer()
        {
            ContainerKey kept = new ContainerKey(Guid.NewGuid()), gone = new ContainerKey(Guid.NewGuid());
            ItemKey keptItem = new ItemKey(Guid.NewGuid(), "kept", kept), goneItem = new ItemKey(Guid.NewGuid(), "gone", gone);

            foreach (var container in new[] { kept, gone })
            {
                Containers().Load(container);
                Statuses().Save(ManagerConst.OptimizeDatabaseOperationName.ToContainerOperationKey(container), StatusLevel.Error);
                Write(Sessions().Get().Create(container).ZeroSession.Create(Snapshot(container)));
            }
            foreach (var item in new[] { keptItem, goneItem })
            {
                Items().Load(item);
                Directory.CreateDirectory(Path.Combine(new Paths().GetLocalCollectStorageFolderPath(), item.Id.ToString()));
            }

            RunCleanup(
                new Dictionary<ContainerKey, ContainerState> { [kept] = Started },
                new Dictionary<ContainerKey, ICollection<ItemKey>> { [kept] = new List<ItemKey> { keptItem } });

            // Read back from the files by new storages, as the next start of the manager reads them.
            Assert.Equal(new[] { kept }, Containers().GetCurrentState().Keys);
            Assert.Equal(new[] { keptItem }, Items().GetCurrentState().Keys);
            Assert.Equal(new OperationKey[] { ManagerConst.OptimizeDatabaseOperationName.ToContainerOperationKey(kept) }, Statuses().GetCurrentState().Keys);
            Assert.Equal(new[] { kept }, Sessions().Get().Items.Keys);
            Assert.Single(Sessions().Get().Items[kept].ZeroSession.Items);
            Assert.Equal(new[] { keptItem.Id.ToString() },
                Directory.GetDirectories(new Paths().GetLocalCollectStorageFolderPath()).Select(Path.GetFileName));
            Assert.Equal(new[] { kept }, Assert.Single(uiRemoved));
        }

        [Fact]
        public void CleanUnavailableContainers_ANotReadyContainerLosesItsZeroSessionButKeepsItsHistoricalSessions()
        {
            var container = new ContainerKey(Guid.NewGuid());
            var sessions = Sessions().Get().Create(container);
            Write(sessions.ZeroSession.Create(Snapshot(container)));
            var sessionKey = new SessionKey(new DateTime(2024, 2, 3, 4, 5, 0, DateTimeKind.Utc));
            var session = sessions.Create(sessionKey);
            Write(session.Create(HistoricalSessionSnapshotKey.Create(Snapshot(container))));
            session.MarkAsComplete();

            // Present, but its database is not available: not ready.
            RunCleanup(
                new Dictionary<ContainerKey, ContainerState> { [container] = ContainerState.Exist | ContainerState.Enabled },
                new Dictionary<ContainerKey, ICollection<ItemKey>>());

            var after = Sessions().Get().Items[container];
            Assert.Empty(after.ZeroSession.Items);
            Assert.Equal(new[] { sessionKey }, after.Items.Keys);
        }

        [Fact]
        public void CleanUnavailableContainers_LeavesTheSessionsOfAGoneContainerWhileOneOfItsSnapshotsIsInUse()
        {
            var container = new ContainerKey(Guid.NewGuid());
            var snapshot = Snapshot(container);
            Write(Sessions().Get().Create(container).ZeroSession.Create(snapshot));
            Assert.True(synchronizer.TryLockSnapshotForUploadingToDatabase(snapshot));

            RunCleanup(new Dictionary<ContainerKey, ContainerState>(), new Dictionary<ContainerKey, ICollection<ItemKey>>());
            Assert.Equal(new[] { snapshot }, Sessions().Get().Items[container].ZeroSession.Items.Keys);

            // Once the upload is done, the next run removes them.
            synchronizer.UnlockSnapshotAfterUploadingToDatabase(snapshot);
            RunCleanup(new Dictionary<ContainerKey, ContainerState>(), new Dictionary<ContainerKey, ICollection<ItemKey>>());
            Assert.Empty(Sessions().Get().Items);
        }

        [Fact]
        public void ComponentsRepository_AUIFacadeAskedForAfterItsDeleteIsANewOneWiredToTheDatabaseFacade()
        {
            var key = new ContainerKey(Guid.NewGuid());
            var wired = 0;
            var repository = Activator.CreateInstance(
                typeof(ManagerConst).Assembly.GetType("Ellavan.Common.Sit.Manager.CreationRepository.ContainerComponentsCreationRepository"),
                Proxy<Ellavan.Common.Sit.OperationService.Messaging.Handler.IMessageHandler>.Create(),
                FunctionCreationPolicy.Create<ContainerKey, IContainerUIFacade>(k => Proxy<IContainerUIFacade>.Create(
                    m => wired += m.MethodName == "set_OnHistoricalSessionUploadHandler" && m.Args[0] != null ? 1 : 0)),
                FunctionCreationPolicy.Create<ContainerKey, Ellavan.Common.Sit.Database.IContainerDatabaseFacade>(k => Proxy<Ellavan.Common.Sit.Database.IContainerDatabaseFacade>.Create()),
                (Action<ContainerKey>)(k => { }), null);
            var ui = (IProvider<ContainerKey, IContainerUIFacade>)repository;

            ((IProvider<ContainerKey, Ellavan.Common.Sit.Database.IContainerDatabaseFacade>)repository).Get(key);
            var deleted = ui.Get(key);
            ((Ellavan.Common.Sit.CreationRepository.ICreationRepository<ContainerKey, IContainerUIFacade>)repository).Delete(key);

            Assert.NotSame(deleted, ui.Get(key));
            Assert.Equal(2, wired);
        }

        [Fact]
        public void CollectSnapshot_ACancelledStartTimeSaveCancelsTheRunBeforeCollecting()
        {
            var key = ManagerConst.CollectSnapshotOperationName.ToItemOperationKey(new ItemKey(Guid.NewGuid(), "item", new ContainerKey(Guid.NewGuid())));
            var attempts = Storage<OperationKey, Attempt>(new Paths().GetOperationDataPath(), k => null);
            var collected = false;
            // The log as CancelLog wraps it for the service.
            var log = (Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.ILog)Activator.CreateInstance(
                typeof(ManagerConst).Assembly.GetType("Ellavan.Common.Sit.Manager.Log.Proxy.Cancel.CollectSnapshotServiceLogCancelProxy"),
                Proxy<Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.ILog>.Create());

            using (var service = new Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService(
                Proxy<Ellavan.Common.Sit.Collect.IItemSnapshotCollector>.Create(m => collected |= m.MethodName == "Collect"),
                new Ellavan.Common.Sit.Consumer.ActionConsumer<DateTime>(started => throw new OperationCanceledException()),
                new InstanceProvider<object>(new object()),
                log,
                key,
                attempts.AdaptContext<OperationKey, Attempt>(key)))
            {
                service.Start();
                service.SetConfiguration(new ServiceConfiguration(true, ThreadPolicy.NewBackgroundThread, new NoScheduleOptions(false), NoRetryOptions.Instance, NoRetryOptions.Instance));
                service.Force();

                var watch = Stopwatch.StartNew();
                while (attempts.Load(key)?.State != AttemptState.Finished && watch.ElapsedMilliseconds < 20000)
                    Thread.Sleep(20);
                Assert.Equal(OperationResult.Cancelled, attempts.Load(key)?.Result);
                Assert.False(collected);
            }
        }
    }
}
