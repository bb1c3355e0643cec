using System;
using System.Linq;
using Ellavan.ADA.StorageAuditConfiguration;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P025StorageAuditConfigurationTests : AuditCoreTestBase
    {
        [Fact]
        public void StateIsStoredAndReadBackAndEachWriteReplacesTheContainerLists()
        {
            var store = ConfigServerFactory.GetInstance();
            store.Store(ACNodeFactory.CreateNode(StateInTimeConfigStorePaths.SitStateNodeName), EnumStoreMode.CreateAll);
            var auditedSystem = Guid.NewGuid().ToString();
            var configurator = new StateInTimeConfigurator(auditedSystem, store);

            var state = configurator.ReadState();
            Assert.True(configurator.HasStateConfiguration());
            Assert.Equal(StateInTimeState.Completed, state.Status);

            var command = Guid.NewGuid();
            var container = new StateInTimeContainerInfo { ContainerGuid = Guid.NewGuid(), ZeroSessionIdentificator = Guid.NewGuid() };
            container.Sessions.Add(new StateInTimeSessionInfo { Identificator = Guid.NewGuid(), SessionDateTime = DateTime.Now });
            container.Sessions.Add(new StateInTimeSessionInfo { Identificator = Guid.NewGuid(), SessionDateTime = DateTime.Now });
            state.DatabaseContainers.Add(container);
            state.Status = StateInTimeState.PartialCompleted;
            state.UpdateCommandIdentificator = command;
            configurator.UpdateState(state);

            var read = new StateInTimeConfigurator(auditedSystem, store).ReadState();
            Assert.Equal(StateInTimeState.PartialCompleted, read.Status);
            Assert.Equal(command, read.UpdateCommandIdentificator);
            Assert.Equal(container.ZeroSessionIdentificator, read.DatabaseContainers.Single().ZeroSessionIdentificator);
            Assert.Equal(container.Sessions.Select(s => s.Identificator).OrderBy(g => g), read.DatabaseContainers.Single().Sessions.Select(s => s.Identificator).OrderBy(g => g));
            Assert.Empty(read.LongTermContainers);

            container.Sessions.RemoveAt(0);
            configurator.UpdateState(state);
            read = new StateInTimeConfigurator(auditedSystem, store).ReadState();
            Assert.Equal(container.Sessions[0].Identificator, read.DatabaseContainers.Single().Sessions.Single().Identificator);
        }
    }
}
