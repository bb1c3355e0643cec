/*
 * Holds one instance in memory, creating it through the creation policy on the first Load unless
 * Save came first.
 */
using System;
using Ellavan.Common.Sit.CreationPolicy;

namespace Ellavan.Common.Sit.Storage
{
    public class InMemoryStorage<T> : IStorage<T>
    {
        /// <summary>
        /// Tracks whether a value is present separately from the value itself, so a saved null or
        /// default is returned as is: Save(null) then Load returns null rather than a new instance.
        /// </summary>
        private bool initialized;
        private readonly ICreationPolicy<T> instanceCreationPolicy;
        private T instance;

        public InMemoryStorage(ICreationPolicy<T> instanceCreationPolicy)
        {
            this.instanceCreationPolicy = instanceCreationPolicy ?? throw new ArgumentNullException(nameof(instanceCreationPolicy));
            this.initialized = false;
        }

        public T Load()
        {
            if (!initialized)
            {
                instance = instanceCreationPolicy.Create();
                initialized = true;
            }

            return instance;
        }

        public void Save(T instance)
        {
            this.instance = instance;
            this.initialized = true;
        }
    }
}
