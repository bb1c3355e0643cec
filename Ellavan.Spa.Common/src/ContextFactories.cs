// Written from their callers (147's and 126's snapshot Factory, which share one reader per snapshot
// archive between its holders): the product's context factories of
// Ellavan.Spa.Common.ContextFactory, missing from the tree. A context factory keeps one instance
// per context: GetOrCreate hands out the kept one (creating it on first use), GetExisting shows
// what is kept, Delete lets one go.
using System.Collections.Generic;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Spa.Common.ContextFactory
{
    public interface IContextFactory<T, TContext>
    {
        T GetOrCreate(TContext context);

        IDictionary<TContext, T> GetExisting();

        void Delete(TContext context);
    }

    /// <summary>Creates an instance per context through the creation policy and keeps it until deleted.</summary>
    public class ContextFactoryCache<T, TContext> : IContextFactory<T, TContext>
    {
        private readonly IContextCreationPolicy<T, TContext> creationPolicy;
        private readonly Dictionary<TContext, T> instances = new Dictionary<TContext, T>();

        public ContextFactoryCache(IContextCreationPolicy<T, TContext> creationPolicy)
        {
            this.creationPolicy = Ellavan.Common.Sit.Throw.IfNullElseReturn(creationPolicy, nameof(creationPolicy));
        }

        public T GetOrCreate(TContext context)
        {
            if (!instances.TryGetValue(context, out T instance))
            {
                instance = creationPolicy.Create(context);
                instances.Add(context, instance);
            }
            return instance;
        }

        public IDictionary<TContext, T> GetExisting() => new Dictionary<TContext, T>(instances);

        public void Delete(TContext context) => instances.Remove(context);
    }

    /// <summary>
    /// Counts the holders of each context's instance: every GetOrCreate adds one, every Delete takes
    /// one off, and only the last Delete deletes it from the inner factory.
    /// </summary>
    public class ContextFactoryReferenceCountDecorator<T, TContext> : IContextFactory<T, TContext>
    {
        private readonly IContextFactory<T, TContext> inner;
        private readonly Dictionary<TContext, int> counts = new Dictionary<TContext, int>();

        public ContextFactoryReferenceCountDecorator(IContextFactory<T, TContext> inner)
        {
            this.inner = Ellavan.Common.Sit.Throw.IfNullElseReturn(inner, nameof(inner));
        }

        public T GetOrCreate(TContext context)
        {
            T instance = inner.GetOrCreate(context);
            counts.TryGetValue(context, out int count);
            counts[context] = count + 1;
            return instance;
        }

        public IDictionary<TContext, T> GetExisting() => inner.GetExisting();

        public void Delete(TContext context)
        {
            if (!counts.TryGetValue(context, out int count))
                return;
            if (count > 1)
            {
                counts[context] = count - 1;
                return;
            }
            counts.Remove(context);
            inner.Delete(context);
        }
    }

    /// <summary>Runs every call on the inner factory under the lock policy.</summary>
    public class ContextFactoryThreadSafeDecorator<T, TContext> : IContextFactory<T, TContext>
    {
        private readonly IContextFactory<T, TContext> inner;
        private readonly ILockPolicy lockPolicy;

        public ContextFactoryThreadSafeDecorator(IContextFactory<T, TContext> inner, ILockPolicy lockPolicy)
        {
            this.inner = Ellavan.Common.Sit.Throw.IfNullElseReturn(inner, nameof(inner));
            this.lockPolicy = Ellavan.Common.Sit.Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
        }

        public T GetOrCreate(TContext context) => Utils.ExecuteWithLock(lockPolicy, () => inner.GetOrCreate(context));

        public IDictionary<TContext, T> GetExisting() => Utils.ExecuteWithLock(lockPolicy, () => inner.GetExisting());

        public void Delete(TContext context) => Utils.ExecuteWithLock(lockPolicy, () => inner.Delete(context));
    }
}
