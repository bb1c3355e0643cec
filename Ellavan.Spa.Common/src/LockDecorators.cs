// Written from their callers (147 StatusStorage.Factory): lock decorators of Ellavan.Spa.Common's
// storage and holder contracts, missing from the tree. Every call on the inner object runs under the
// lock policy, so the status files they stand for are not read and written at once.
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Spa.Common.Storage
{
    public class ThreadSafeContextStorageDecorator<TContext, T> : IContextStorage<TContext, T>
    {
        private readonly IContextStorage<TContext, T> inner;
        private readonly ILockPolicy lockPolicy;

        public ThreadSafeContextStorageDecorator(IContextStorage<TContext, T> inner, ILockPolicy lockPolicy)
        {
            this.inner = Ellavan.Common.Sit.Throw.IfNullElseReturn(inner, nameof(inner));
            this.lockPolicy = Ellavan.Common.Sit.Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
        }

        public T Load(TContext context) => Utils.ExecuteWithLock(lockPolicy, () => inner.Load(context));

        public void Save(T instance, TContext context) => Utils.ExecuteWithLock(lockPolicy, () => inner.Save(instance, context));
    }
}

namespace Ellavan.Spa.Common.Holder
{
    public class HolderLockPolicyDecorator<T> : IHolder<T>
    {
        private readonly IHolder<T> inner;
        private readonly ILockPolicy lockPolicy;

        public HolderLockPolicyDecorator(IHolder<T> inner, ILockPolicy lockPolicy)
        {
            this.inner = Ellavan.Common.Sit.Throw.IfNullElseReturn(inner, nameof(inner));
            this.lockPolicy = Ellavan.Common.Sit.Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
        }

        public void Set(T value) => Utils.ExecuteWithLock(lockPolicy, () => inner.Set(value));
    }
}
