using System;
using System.Collections.Generic;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Status.Calculator;
using Ellavan.Common.Sit.Status.Factory;
using Ellavan.Common.Sit.Storage;
using Xunit;

namespace Security.Tests
{
    public class P063StatusTests
    {
        private static InMemoryStorage<OperationKey, StatusLevel> NewStatusStorage() =>
            new InMemoryStorage<OperationKey, StatusLevel>(FunctionCreationPolicy.Create<OperationKey, StatusLevel>(k => StatusLevel.Succeeded));

        [Fact]
        public void Calculator_FoldsOperationAndUploadLevels_PerValidContainerAndItem()
        {
            var valid = new ContainerKey(Guid.NewGuid());
            var disabled = new ContainerKey(Guid.NewGuid());
            var item = new ItemKey(Guid.NewGuid(), "db1", valid);
            var uploaded = new ItemKey(Guid.NewGuid(), "db2", valid);
            var itemOfDisabled = new ItemKey(Guid.NewGuid(), "db3", disabled);

            // Operations report through the registrators the manager hands out, into one storage.
            var storage = NewStatusStorage();
            var factory = new StorageServiceStatusRegistratorFactory(storage);
            factory.GetCommonStatusRegistrator(new CommonOperationKey("common")).AddWarning("w");
            factory.GetItemStatusRegistrator(new ItemOperationKey("collect", item)).AddError("e");
            factory.GetContainerStatusRegistrator(new ContainerOperationKey("upload", disabled)).AddError("e");

            var calculator = new SitStatusCalculator(
                new ProviderFunction<IReadOnlyDictionary<OperationKey, StatusLevel>>(storage.GetCurrentState),
                new InstanceProvider<IReadOnlyDictionary<ItemKey, StatusLevel>>(new Dictionary<ItemKey, StatusLevel> { { uploaded, StatusLevel.Warning }, { itemOfDisabled, StatusLevel.Error } }),
                new InstanceProvider<IReadOnlyDictionary<ContainerKey, ContainerState>>(new Dictionary<ContainerKey, ContainerState> { { valid, ContainerState.ContainerAvailable }, { disabled, ContainerState.ContainerAvailableNoLicense } }),
                new ProviderFunction<ContainerKey, ICollection<ItemKey>>(c => c.Equals(valid) ? new[] { item, uploaded } : new[] { itemOfDisabled }));

            var state = calculator.CalculateCurrentStatus();

            Assert.Equal(StatusLevel.Warning, state.ContainersStatusesLevels[valid]);
            Assert.Equal(StatusLevel.Succeeded, state.ContainersStatusesLevels[disabled]);
            Assert.Equal(StatusLevel.Error, state.ItemsStatusesLevels[item]);
            Assert.Equal(StatusLevel.Warning, state.ItemsStatusesLevels[uploaded]);
            Assert.Equal(StatusLevel.Succeeded, state.ItemsStatusesLevels[itemOfDisabled]);
        }

        [Fact]
        public void Registrator_RaisesStoredLevelAtOnce_AndFinishWritesThisRunsLevel()
        {
            var storage = NewStatusStorage();
            var key = new CommonOperationKey("op");
            var registrator = new StorageServiceStatusRegistratorFactory(storage).GetCommonStatusRegistrator(key);

            registrator.AddError("first run");
            Assert.Equal(StatusLevel.Error, storage.Load(key));

            registrator.NotifyOperationStarted();
            registrator.AddWarning("second run");
            Assert.Equal(StatusLevel.Error, storage.Load(key));
            registrator.NotifyOperationFinished();
            Assert.Equal(StatusLevel.Warning, storage.Load(key));
        }
    }
}
