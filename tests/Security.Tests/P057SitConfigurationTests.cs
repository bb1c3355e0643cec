using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.Configuration.Converters;
using Ellavan.Common.Sit.Configuration.NodesReader;
using Ellavan.Common.Sit.Configuration.RawConfigurationData;
using Ellavan.Common.Sit.CpuThrottling;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Tracer;
using Xunit;
using Names = Ellavan.Common.Sit.Configuration.NodesReader.NodeNames.Root;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P057SitConfigurationTests : AuditCoreTestBase
    {
        [Fact]
        public void ConfigurationStoredInTheStoreIsReadBackThroughTheConverters()
        {
            string system = Guid.NewGuid().ToString();
            Guid containerId = Guid.NewGuid(), itemId = Guid.NewGuid();
            var store = ConfigServerFactory.GetInstance();
            var root = ACNodeFactory.CreateNode(Names.Name);
            var sqla = root.AddChild(Names.CommonSettings.Name).AddChild(Names.CommonSettings.SQLASit.Name);
            sqla.SetAttribute(Names.CommonSettings.SQLASit.MaximumCollectedItems, 42);
            var throttling = sqla.AddChild(Names.CommonSettings.SQLASit.CpuThrottlingSettings.Name);
            throttling.SetAttribute(Names.CommonSettings.SQLASit.CpuThrottlingSettings.CpuThrottlingMode, (int)CpuThrottlingMode.Auto);
            throttling.SetAttribute(Names.CommonSettings.SQLASit.CpuThrottlingSettings.ThrottlingRatePercent, 30);
            var container = root.AddChild(Names.ManagedObjects.Name).AddChild(containerId.ToString());
            container.AddChild(Names.ManagedObjects.ReportingSettings.Name).SetAttribute(Names.ManagedObjects.ReportingSettings.Enabled, true);
            var audited = container.AddChild(Names.ManagedObjects.ContainerId.AuditedSystems.Name).AddChild(system);
            audited.SetAttribute(Names.ManagedObjects.ContainerId.AuditedSystems.Enabled, true);
            audited.AddChild(Names.ManagedObjects.ContainerId.AuditedSystems.StateInTimeReporting.Name)
                .SetAttribute(Names.ManagedObjects.ContainerId.AuditedSystems.StateInTimeReporting.Enabled, true);
            audited.AddChild(Names.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.Name).AddChild(itemId.ToString())
                .SetAttribute(Names.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.audit_item_value, "sql01");
            store.Store(root, EnumStoreMode.CreateAll);

            var reader = new ConfigurationNodesReader(new InstanceProvider<IConfigServer>(store), system, type => true,
                new CancellationTokenSource().Token, new TracerStub());

            var common = new CommonConfigurationConverter(new CommonConfiguration(10, new CpuThrottlingSettings(CpuThrottlingMode.None, 50)))
                .Convert(reader.GetCommonSettingsNode());
            Assert.Equal(new CommonConfiguration(42, new CpuThrottlingSettings(CpuThrottlingMode.Auto, 30)), common);

            var containerNode = reader.GetContainerNodes().Single();
            var states = new ContainerStateConverter(system).Convert(new ContainersAndLicense(true, new[] { containerNode }));
            Assert.Equal(ContainerState.ContainerAvailable, states.Single().Value);
            Assert.Equal(ContainerState.ContainerAvailableNoLicense,
                new ContainerStateConverter(system).Convert(new ContainersAndLicense(false, new[] { containerNode })).Single().Value);

            // The item's services are keyed by the same item key as the container's item list.
            var itemKey = new ItemKeyConverter(reader.GetItemNodes).Convert(containerNode).Single();
            Assert.Equal("sql01", itemKey.Name);
            var service = new ServiceConfigurationExtended(true, ThreadPolicy.NewBackgroundThread, new NoScheduleOptions(false),
                NoRetryOptions.Instance, NoRetryOptions.Instance, new ErrorHandlingConfiguration(3));
            var services = new ItemServicesConverter(new Dictionary<string, ServiceConfigurationExtended> { { "Collect", service } }, "Root",
                reader.GetContainerNodeFromItemNode).Convert(reader.GetItemNodes(containerNode).Single());
            Assert.Equal(itemKey, Assert.IsType<ItemOperationKey>(services.Keys.Single()).ItemKey);
        }
    }
}
