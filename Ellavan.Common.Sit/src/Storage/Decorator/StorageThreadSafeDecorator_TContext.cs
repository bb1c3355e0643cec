/*
 * Applies the same wrapping to context-keyed storage: Load, Save, Remove and GetCurrentState are
 * each forwarded to the target inside an AutoLock made from the lock policy. The lock is disposed
 * when the forwarded call returns or throws.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Common.Sit.Storage.Decorator
{
    public class StorageThreadSafeDecorator<TContext, T> : IStorage<TContext, T>
    {
        private readonly IStorage<TContext, T> target;
        private readonly ILockPolicy lockPolicy;

        public StorageThreadSafeDecorator(IStorage<TContext, T> target, ILockPolicy lockPolicy)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.lockPolicy = lockPolicy ?? throw new ArgumentNullException(nameof(lockPolicy));
        }

        public T Load(TContext context)
        {
            using (new AutoLock(lockPolicy))
                return target.Load(context);
        }

        public void Save(TContext context, T instance)
        {
            using (new AutoLock(lockPolicy))
                target.Save(context, instance);
        }

        public void Remove(TContext context)
        {
            using (new AutoLock(lockPolicy))
                target.Remove(context);
        }

        /// <summary>
        /// Only producing the dictionary happens under the lock; anything the caller does with the
        /// returned dictionary afterwards runs outside it.
        /// </summary>
        public IReadOnlyDictionary<TContext, T> GetCurrentState()
        {
            using (new AutoLock(lockPolicy))
                return target.GetCurrentState();
        }
    }
}
