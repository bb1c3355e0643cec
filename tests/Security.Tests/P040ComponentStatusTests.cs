using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.ComponentStatus;
using Xunit;

namespace Security.Tests
{
    /// <summary>040: component status files (what a scope or container run stores) and how the
    /// stored statuses of dependent components are merged into one subsystem status.</summary>
    public class P040ComponentStatusTests : IDisposable
    {
        readonly string _directory = Path.Combine(Path.GetTempPath(), "status-" + Guid.NewGuid().ToString("N"));
        static readonly Guid Container = Guid.NewGuid(), ScopeA = Guid.NewGuid(), ScopeB = Guid.NewGuid();

        public void Dispose()
        {
            try { Directory.Delete(_directory, true); } catch (IOException) { }
        }

        [Fact]
        public void Setter_StoresScopeAndContainerStatus_ReaderReadsOnlyListedScopes()
        {
            var setter = new ComponentStatusSetter(Container, "collector", _directory);
            setter.SetScopeStatus(ScopeA, ComponentExecutionState.Failed, "access denied");
            setter.SetScopeStatus(ScopeB, ComponentExecutionState.Completed, null);
            setter.SetContainerStatus(ComponentExecutionState.Completed, "done");

            var reader = new DirectoryComponentStatusReader(Container, new[] { new ScopeCommonSettings { Id = ScopeA } }, _directory);
            var status = reader.GetStatus("collector");

            Assert.Equal(Container, status.ContainerStatus.ItemId);
            Assert.Equal("done", status.ContainerStatus.Description);
            var scope = Assert.Single(status.ScopeStatuses);
            Assert.Equal(ScopeA, scope.ItemId);
            Assert.Equal(ComponentExecutionState.Failed, scope.State);
            Assert.Equal("access denied", scope.Description);
            // A status set without text records that it was set by hand.
            Assert.Contains("set manually", new DirectoryComponentStatusReader(Container, new[] { new ScopeCommonSettings { Id = ScopeB } }, _directory)
                .GetStatus("collector").ScopeStatuses[0].Description);
        }

        static CommonContainerConfiguration Configuration()
        {
            var configuration = new CommonContainerConfiguration(Container, Guid.NewGuid());
            configuration.ScopeCommonSettings.Add(new ScopeCommonSettings { Id = ScopeA });
            configuration.ScopeCommonSettings.Add(new ScopeCommonSettings { Id = ScopeB });
            return configuration;
        }

        static ItemStatus Item(string component, Guid item, ComponentExecutionState state, string text, int minutesAgo) =>
            new ItemStatus { ComponentId = component, ItemId = item, State = state, Description = text, CreationTime = DateTime.UtcNow.AddMinutes(-minutesAgo) };

        static SubsystemStatusConfiguration Subsystem(StatusForwardingStrategy strategy, params ComponentConfiguration[] components) =>
            new SubsystemStatusConfiguration { SubsystemId = "AD", StatusForwardingStrategy = strategy, DependentComponents = components.ToList() };

        [Fact]
        public void Convert_FailedStrategy_ForwardsTheFailureAndAFailedContainerFailsEveryScope()
        {
            var statuses = new[]
            {
                new ContainerComponentStatus
                {
                    ComponentId = "collector",
                    ContainerStatus = Item("collector", Container, ComponentExecutionState.Failed, "container broken", 1),
                    ScopeStatuses = { Item("collector", ScopeA, ComponentExecutionState.Failed, "scope A failed", 5),
                                      Item("collector", ScopeB, ComponentExecutionState.Completed, "scope B ok", 2) },
                },
            };
            var converter = new ComponentStatusConverter(Configuration(), StatusForwardingStrategy.Failed);

            var common = converter.Convert(statuses, Subsystem(StatusForwardingStrategy.Failed, new ComponentConfiguration { ComponentId = "collector" }), out var items);

            Assert.Equal(ComponentExecutionState.Failed, common.State);
            Assert.Contains("scope A failed", common.Description);
            Assert.Contains("container broken", common.Description);
            Assert.Equal(2, items.Count);
            Assert.All(items, i => Assert.Equal(ComponentExecutionState.Failed, i.State));
        }

        [Fact]
        public void Convert_TimeStrategy_LatestStatusWinsAndSuppressedComponentsAreSkipped()
        {
            var statuses = new[]
            {
                new ContainerComponentStatus { ComponentId = "collector", ScopeStatuses = { Item("collector", ScopeA, ComponentExecutionState.Failed, "old failure", 10),
                                                                                            Item("collector", ScopeA, ComponentExecutionState.Completed, "newer success", 1) } },
                // All its states are suppressed, so this component adds nothing.
                new ContainerComponentStatus { ComponentId = "noisy", ScopeStatuses = { Item("noisy", ScopeA, ComponentExecutionState.Failed, "ignored", 0) } },
            };
            var noisy = new ComponentConfiguration { ComponentId = "noisy" };
            noisy.SupressStatuses.Add(ComponentExecutionState.Failed);
            var converter = new ComponentStatusConverter(Configuration(), StatusForwardingStrategy.Time);

            var common = converter.Convert(statuses, Subsystem(StatusForwardingStrategy.Time, new ComponentConfiguration { ComponentId = "collector" }, noisy), out var items);

            Assert.Equal(ComponentExecutionState.Completed, common.State);
            Assert.Equal("newer success", common.Description);
            Assert.Equal("newer success", Assert.Single(items).Description);
        }
    }
}
