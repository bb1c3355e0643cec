/*
 * Builds status registrators that all share one storage keyed by operation key. Each getter
 * narrows that storage to the given common, container or item key through AdaptContext and wraps
 * the result in a new StorageStatusRegistrator. Each returned registrator therefore reads and
 * writes only the context produced for its own key.
 */
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Status.Storage;
using Ellavan.Common.Sit.Storage;
using System;

namespace Ellavan.Common.Sit.Status.Factory
{
    public class StorageServiceStatusRegistratorFactory : IStatusRegistratorFactory
    {
        private readonly IStorage<OperationKey, StatusLevel> _storage;

        public StorageServiceStatusRegistratorFactory(IStorage<OperationKey, StatusLevel> storage)
        {
            // A null storage is rejected here, so the getters never have to check it.
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        public IStatusRegistrator GetCommonStatusRegistrator(CommonOperationKey commonOperationKey) =>
            new StorageStatusRegistrator(_storage.AdaptContext(commonOperationKey));


        public IStatusRegistrator GetContainerStatusRegistrator(ContainerOperationKey containerOperationKey) =>
            new StorageStatusRegistrator(_storage.AdaptContext(containerOperationKey));


        public IStatusRegistrator GetItemStatusRegistrator(ItemOperationKey itemOperationKey) =>
            new StorageStatusRegistrator(_storage.AdaptContext(itemOperationKey));

    }
}
