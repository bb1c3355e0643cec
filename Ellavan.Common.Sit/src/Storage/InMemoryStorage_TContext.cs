/*
 * Keeps per-context instances in a dictionary in memory only. Load creates and keeps an instance
 * for an unknown context, Save replaces, Remove forgets, and GetCurrentState hands out a copy.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.CreationPolicy;

namespace Ellavan.Common.Sit.Storage
{
    public class InMemoryStorage<TContext, T> : IStorage<TContext, T>
    {
        private readonly Dictionary<TContext, T> cache;
        private readonly ICreationPolicy<TContext, T> creationPolicy;

        public InMemoryStorage(ICreationPolicy<TContext, T> creationPolicy)
        {
            this.creationPolicy = creationPolicy ?? throw new ArgumentNullException(nameof(creationPolicy));
            cache = new Dictionary<TContext, T>();
        }

        public T Load(TContext context)
        {
            // A null context makes the dictionary throw ArgumentNullException.
            if (!cache.ContainsKey(context))
                cache.Add(context, creationPolicy.Create(context));

            return cache[context];
        }

        public void Save(TContext context, T instance)
        {
            cache[context] = instance;
        }

        public void Remove(TContext context)
        {
            // Removing an unknown context does nothing.
            cache.Remove(context);
        }

        public IReadOnlyDictionary<TContext, T> GetCurrentState()
        {
            return new Dictionary<TContext, T>(cache);
        }
    }
}
