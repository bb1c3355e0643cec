/*
 * Keeps a per-context dictionary in memory and persists the whole dictionary as one serialized
 * file through a FileStorage of that dictionary type. Subclasses build the public IStorage members
 * from the protected core helpers. The in-memory helpers only touch the cache, SaveCoreToStorage
 * writes the cache out, and LoadCoreFromStorage replaces the cache with the file's contents. Only
 * LoadFromCore writes to the file on its own, so callers of SaveToCore and RemoveFromCore must
 * call SaveCoreToStorage afterwards to persist the change.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;

namespace Ellavan.Common.Sit.Storage
{
    public abstract class BaseContextFileStorage<TContext, T> : IStorage<TContext, T>
    {
        private readonly Dictionary<TContext, T> cache = new Dictionary<TContext, T>();
        private readonly ICreationPolicy<TContext, T> creationPolicy;
        private readonly FileStorage<Dictionary<TContext, T>> fileStorage;

        public abstract T Load(TContext context);

        public abstract void Remove(TContext context);

        public abstract void Save(TContext context, T instance);

        public abstract IReadOnlyDictionary<TContext, T> GetCurrentState();

        public BaseContextFileStorage(
            string targetFile,
            IFileOperators fileOperators,
            IEnumerable<Type> knownTypes,
            ICreationPolicy<TContext, T> creationPolicy)
        {
            // When the file does not exist yet, the inner storage starts from an empty dictionary
            // instead of failing.
            fileStorage = new FileStorage<Dictionary<TContext, T>>(
                targetFile,
                fileOperators,
                knownTypes,
                FunctionCreationPolicy.Create(() => new Dictionary<TContext, T>()));

            this.creationPolicy = creationPolicy ?? throw new ArgumentNullException(nameof(creationPolicy));
        }

        protected T LoadFromCore(TContext context)
        {
            if (!cache.ContainsKey(context))
            {
                // A missing context gets a fresh instance from the creation policy, and the whole
                // cache is written at once so the created instance is in the file too.
                cache[context] = creationPolicy.Create(context);
                SaveCoreToStorage();
            }

            return cache[context];
        }

        protected bool RemoveFromCore(TContext context)
        {
            return cache.Remove(context);
        }

        protected void SaveToCore(TContext context, T instance)
        {
            cache[context] = instance;
        }

        protected IReadOnlyDictionary<TContext, T> GetCoreState()
        {
            // Returns a copy, so callers can neither change the cache through it nor see later
            // changes in it.
            return new Dictionary<TContext, T>(cache);
        }

        protected bool ContainsKeyCore(TContext context)
        {
            return cache.ContainsKey(context);
        }

        /// <summary>
        /// Virtual so subclasses can decide when a write actually happens.
        /// </summary>
        protected virtual void SaveCoreToStorage()
        {
            fileStorage.Save(cache);
        }

        protected void LoadCoreFromStorage()
        {
            // Clearing first makes the cache match the file exactly, dropping entries that exist
            // only in memory.
            cache.Clear();
            cache.AddRange(fileStorage.Load());
        }
    }
}
