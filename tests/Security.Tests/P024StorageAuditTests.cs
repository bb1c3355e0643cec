using System;
using System.Linq;
using System.Threading;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.StorageAudit;
using Ellavan.ADA.StorageAuditConfiguration;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The state-in-time service: a stored update command is carried out for its audited system,
    /// and which of its sessions are uploaded to the databases and which deleted from them.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P024StorageAuditTests : AuditCoreTestBase
    {
        private static StateInTimeSessionInfo Session(int day, Guid? id = null)
        {
            return new StateInTimeSessionInfo { Identificator = id ?? Guid.NewGuid(), SessionDateTime = new DateTime(2026, 1, day) };
        }

        private static StateInTimeContainerInfo Container(Guid guid, Guid zero, params StateInTimeSessionInfo[] sessions)
        {
            var container = new StateInTimeContainerInfo { ContainerGuid = guid, ZeroSessionIdentificator = zero };
            container.Sessions.AddRange(sessions);
            return container;
        }

        [Fact]
        public void CommandSessionsMissingFromTheStateAreUploadedAndStateSessionsMissingFromTheCommandDeleted()
        {
            Guid kept = Guid.NewGuid(), added = Guid.NewGuid(), zero = Guid.NewGuid(), newZero = Guid.NewGuid();
            var state = new StateInTimeStateConfiguration();
            state.DatabaseContainers.Add(Container(kept, zero, Session(1), Session(2)));
            var command = new StateInTimeCommandConfiguration();
            command.DatabaseContainers.Add(Container(kept, zero, Session(2), Session(3)));
            command.DatabaseContainers.Add(Container(added, newZero, Session(4), Session(5, newZero)));

            var comparer = new StateInTimeConfigurationComparer();
            comparer.IdentifyModifications(state, command);

            // Sessions match by time; the container's zero session is never uploaded.
            Assert.Equal(new[] { 3 }, comparer.SnapshotsForUpload.Single(c => c.ContainerGuid == kept).Sessions.Select(s => s.SessionDateTime.Day));
            Assert.Equal(new[] { 4 }, comparer.SnapshotsForUpload.Single(c => c.ContainerGuid == added).Sessions.Select(s => s.SessionDateTime.Day));
            Assert.Equal(new[] { 1 }, comparer.SnapshotsForDelete.Single().Sessions.Select(s => s.SessionDateTime.Day));
            Assert.Equal(kept, comparer.SnapshotsForDelete.Single().ContainerGuid);
        }

        [Fact]
        public void StoredUpdateCommandIsCarriedOutAndRecordedInTheSystemsState()
        {
            var store = ConfigServerFactory.GetInstance();
            store.Store(ACNodeFactory.CreateNode(StateInTimeConfigStorePaths.SitStateNodeName), EnumStoreMode.CreateAll);
            store.Store(ACNodeFactory.CreateNode(@"\\Configuration\ManagedObjects", "ManagedObjects"), EnumStoreMode.CreatePath);
            string system = ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid.ToString();
            var configurator = new StateInTimeConfigurator(system, store);
            var service = new StateInTimeManager();
            new Thread(service.Start) { IsBackground = true }.Start();
            using (service)
            {
                Assert.True(SpinWait.SpinUntil(() => configurator.HasStateConfiguration() && new StateInTimeConfigurator(system, store).ReadState().Status == StateInTimeState.Working, 20000));

                var commands = ACNodeFactory.CreateNode(StateInTimeConfigStorePaths.UpdateSitCommandNodeName);
                var command = ACNodeFactory.CreateNode(system);
                command.SetAttribute(StateInTimeConfigAttributes.CommandName, "Update");
                command.AddChild(ACNodeFactory.CreateNode(StateInTimeConfigNodes.DatabaseContainers));
                commands.AddChild(command);
                // The job listens for commands only once its first synchronization is saved: new
                // commands are stored until one is carried out.
                Assert.True(Enumerable.Range(0, 20).Any(_ =>
                {
                    var commandId = Guid.NewGuid();
                    command.SetAttribute(StateInTimeConfigAttributes.CommandIdentificator, commandId.ToString());
                    store.Store(commands, EnumStoreMode.CreateAll);
                    return SpinWait.SpinUntil(() => new StateInTimeConfigurator(system, store).ReadState().UpdateCommandIdentificator == commandId, 1000);
                }));
            }
        }
    }
}
