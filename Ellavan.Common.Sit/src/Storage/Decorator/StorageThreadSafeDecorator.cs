/*
 * Forwards Load and Save to another single-value storage, wrapping each forwarded call in an
 * AutoLock made from the given lock policy; the using block disposes it when the call returns or
 * throws.
 */
using System;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Common.Sit.Storage.Decorator
{
    public class StorageThreadSafeDecorator<T> : IStorage<T>
    {
        private readonly IStorage<T> target;
        private readonly ILockPolicy lockPolicy;

        public StorageThreadSafeDecorator(IStorage<T> target, ILockPolicy lockPolicy)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.lockPolicy = lockPolicy ?? throw new ArgumentNullException(nameof(lockPolicy));
        }

        public T Load()
        {
            using (new AutoLock(lockPolicy))
                return target.Load();
        }

        public void Save(T instance)
        {
            using (new AutoLock(lockPolicy))
                target.Save(instance);
        }
    }
}
