/*
 * Stores a per-context dictionary in a file through a persistent dictionary, reloading it from the
 * file at the start of every call and saving it after every change. Nothing is kept across calls
 * the way the caching storages keep their cache. Each call therefore reflects the file as it is at
 * that moment, at the cost of a read and possibly a write per call.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.PersistentDictionary;

namespace Ellavan.Common.Sit.Storage
{
    public class FileStorage<TContext, T> : IStorage<TContext, T>
    {
        private readonly IPersistentDictionary<TContext, T> cache;
        private readonly ICreationPolicy<TContext, T> instanceCreationPolicy;

        public FileStorage(
            string filename,
            IFileOperators fileOperators,
            IEnumerable<Type> knownTypes,
            ICreationPolicy<TContext, T> creationPolicy)
        {
            instanceCreationPolicy = creationPolicy ?? throw new ArgumentNullException(nameof(creationPolicy));
            cache = new DataContractTempSerializerPersistentDictionary<TContext, T>(filename, fileOperators, knownTypes);
        }

        public T Load(TContext context)
        {
            cache.Load();

            if (!cache.ContainsKey(context))
            {
                ((IDictionary<TContext, T>)cache).Add(context, instanceCreationPolicy.Create(context));
                cache.Save();
            }

            return cache[context];
        }

        public void Save(TContext context, T instance)
        {
            cache.Load();
            ((IDictionary<TContext, T>)cache)[context] = instance;
            cache.Save();
        }

        public void Remove(TContext context)
        {
            cache.Load();
            ((IDictionary<TContext, T>)cache).Remove(context);
            // The file is rewritten even when the context was not present.
            cache.Save();
        }

        public IReadOnlyDictionary<TContext, T> GetCurrentState()
        {
            cache.Load(); 
            return new Dictionary<TContext, T>((IDictionary<TContext, T>)cache);
        }
    }
}
