using System;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.SitLib.Management.Configuration;
using Ellavan.Common.SitLib.Management.Diagnostics;
using Ellavan.Common.SitLib.Sync.Utils;
using Xunit;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P161SitLibManagementTests : AuditCoreTestBase
    {
        [Fact]
        public void StateInTimeStateIsStoredAndReadBackAndEachWriteReplacesTheContainerLists()
        {
            var store = ConfigServerFactory.GetInstance();
            store.Store(ACNodeFactory.CreateNode(StateInTimeConfigurationPaths.SitStateNodeName), EnumStoreMode.CreateAll);
            var auditedSystem = Guid.NewGuid().ToString();
            var updater = new StateInTimeConfigurationUpdater(auditedSystem, store);

            var state = updater.ReadState();
            Assert.True(updater.HasStateConfiguration());
            Assert.Equal(StateInTimeState.RunInProgress, state.Status);

            var command = Guid.NewGuid();
            var container = new StateInTimeContainerInfo { ContainerGuid = Guid.NewGuid() };
            container.Sessions.Add(new StateInTimeSessionInfo { Identificator = Guid.NewGuid(), SessionDateTime = DateTime.UtcNow });
            container.Sessions.Add(new StateInTimeSessionInfo { Identificator = Guid.NewGuid(), SessionDateTime = DateTime.UtcNow });
            state.DatabaseContainers.Add(container);
            state.Status = StateInTimeState.Completed;
            state.UpdateCommandIdentificator = command;
            updater.UpdateState(state);

            var read = new StateInTimeConfigurationUpdater(auditedSystem, store).ReadState();
            Assert.Equal(StateInTimeState.Completed, read.Status);
            Assert.Equal(command, read.UpdateCommandIdentificator);
            Assert.Equal(container.Sessions.Select(s => s.Identificator).OrderBy(g => g), read.DatabaseContainers.Single().Sessions.Select(s => s.Identificator).OrderBy(g => g));

            container.Sessions.RemoveAt(0);
            updater.UpdateState(state);
            read = new StateInTimeConfigurationUpdater(auditedSystem, store).ReadState();
            Assert.Equal(container.Sessions[0].Identificator, read.DatabaseContainers.Single().Sessions.Single().Identificator);
        }

        [Fact]
        public void TheFirstSyncOfAnAuditedSystemWithNoStoredStateRunsAndRecordsItsEnd()
        {
            var store = ConfigServerFactory.GetInstance();
            store.Store(ACNodeFactory.CreateNode(StateInTimeConfigurationPaths.SitStateNodeName), EnumStoreMode.CreateAll);
            store.Store(ACNodeFactory.CreateNode(@"\\Configuration\ManagedObjects"), EnumStoreMode.CreatePath);
            var auditedSystem = Guid.NewGuid().ToString();
            var job = Activator.CreateInstance(typeof(StateInTimeConfigurationUpdater).Assembly.GetType("StateInTimeJob"),
                store, auditedSystem, null, null, System.Threading.CancellationToken.None);

            job.GetType().GetMethod("ExecuteSync").Invoke(job, null);

            Assert.Equal(StateInTimeState.Completed, new StateInTimeConfigurationUpdater(auditedSystem, store).ReadState().Status);
        }

        [Fact]
        public void ACommandStoredAfterTheWatcherHasStartedReachesIt()
        {
            var store = ConfigServerFactory.GetInstance();
            var auditedSystem = Guid.NewGuid().ToString();
            var received = new System.Threading.ManualResetEventSlim();
            string commandName = null;
            using (var watcher = new ConfigFileWatcher(store, auditedSystem))
            {
                watcher.Start((id, node) => { commandName = node.GetAttributeString("CommandName"); received.Set(); });
                var command = ACNodeFactory.CreateNode(StateInTimeConfigurationPaths.UpdateSITCommandNodeName + "\\" + auditedSystem);
                command.SetAttribute("CommandName", "Update");
                store.Store(command, EnumStoreMode.CreateAll);
                Assert.True(received.Wait(TimeSpan.FromSeconds(30)));
            }
            Assert.Equal("Update", commandName);
        }

        [Fact]
        public void DeletingAnLtaSnapshotGivenWithATrailingSeparatorKeepsTheRestOfTheStore()
        {
            var root = Path.Combine(Path.GetTempPath(), "lta-" + Guid.NewGuid().ToString("N"));
            var store = Path.Combine(root, "store");
            Directory.CreateDirectory(Path.Combine(store, "snap1"));
            File.WriteAllText(Path.Combine(store, "snap1", "a.txt"), "a");
            Directory.CreateDirectory(Path.Combine(store, "snap2"));
            try
            {
                LtaHelper.DeleteSnapshot(new Ellavan.AuditCoreHelpers.ConfigurationDataModel.AuditArchiveSettings(), store,
                    Path.Combine(root, "snap1") + Path.DirectorySeparatorChar);

                Assert.False(Directory.Exists(Path.Combine(store, "snap1")));
                Assert.True(Directory.Exists(Path.Combine(store, "snap2")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
