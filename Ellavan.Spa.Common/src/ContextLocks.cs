// Written from their callers (147's DatabaseFacadeFactory and BackgroundTaskManagerProxy, 126's):
// context locks and adapters of Ellavan.Spa.Common, missing from the tree.
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Spa.Common
{
    /// <summary>A context lock that takes no lock (for operations that need none).</summary>
    public class IdleContextLock<TContext> : IContextLockPolicy<TContext>
    {
        public void Lock(TContext context)
        {
        }

        public void Unlock(TContext context)
        {
        }
    }

    /// <summary>One lock for every context: the given lock policy (a named mutex, for one lock across processes).</summary>
    public class InstanceContextLock<TContext> : IContextLockPolicy<TContext>
    {
        private readonly ILockPolicy lockPolicy;

        public InstanceContextLock(ILockPolicy lockPolicy)
        {
            this.lockPolicy = Ellavan.Common.Sit.Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
        }

        public void Lock(TContext context) => lockPolicy.Lock();

        public void Unlock(TContext context) => lockPolicy.Unlock();
    }

    /// <summary>A context lock bound to one context, as a plain lock policy.</summary>
    public class MonitorResourceContextLockAdapter<TContext> : ILockPolicy
    {
        private readonly ILockPolicy<TContext> contextLockPolicy;
        private readonly TContext context;

        public MonitorResourceContextLockAdapter(ILockPolicy<TContext> contextLockPolicy, TContext context)
        {
            this.contextLockPolicy = Ellavan.Common.Sit.Throw.IfNullElseReturn(contextLockPolicy, nameof(contextLockPolicy));
            this.context = context;
        }

        public void Lock() => contextLockPolicy.Lock(context);

        public void Unlock() => contextLockPolicy.Unlock(context);
    }

    /// <summary>
    /// Keeps the inner provider's value from one Refresh to the next: Get asks the inner provider
    /// only the first time and after a Refresh.
    /// </summary>
    public class RefreshableProviderCacheDecorator<T> : IRefreshableProvider<T>
    {
        private readonly IRefreshableProvider<T> inner;
        private readonly object sync = new object();
        private bool cached;
        private T value;

        public RefreshableProviderCacheDecorator(IRefreshableProvider<T> inner)
        {
            this.inner = Ellavan.Common.Sit.Throw.IfNullElseReturn(inner, nameof(inner));
        }

        public T Get()
        {
            lock (sync)
            {
                if (!cached)
                {
                    value = inner.Get();
                    cached = true;
                }
                return value;
            }
        }

        public void Refresh()
        {
            lock (sync)
            {
                inner.Refresh();
                cached = false;
            }
        }
    }
}
