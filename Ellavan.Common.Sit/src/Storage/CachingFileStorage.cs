/*
 * Reads the backing file once, on the first public call, and from then on serves every call from
 * the in-memory cache. It writes the whole cache back to the file only when a call changes it.
 * Changes made to the file by others after that first read are not seen.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;

namespace Ellavan.Common.Sit.Storage
{
    public partial class CachingFileStorage<TContext, T> : BaseContextFileStorage<TContext, T>
    {
        private bool initialized;

        public override IReadOnlyDictionary<TContext, T> GetCurrentState()
        {
            LoadIfNeeded();
            return GetCoreState();
        }

        public override T Load(TContext context)
        {
            LoadIfNeeded();
            return LoadFromCore(context);
        }

        public override void Remove(TContext context)
        {
            LoadIfNeeded();
            if (RemoveFromCore(context))
                SaveCoreToStorage();
        }

        public override void Save(TContext context, T instance)
        {
            LoadIfNeeded();
            // The value lookup runs only when the key exists, so it never triggers creation;
            // saving a value equal by default equality skips the file write.
            if (!ContainsKeyCore(context) || !EqualityComparer<T>.Default.Equals(instance, LoadFromCore(context)))
            {
                SaveToCore(context, instance);
                SaveCoreToStorage();
            }
        }

        protected void LoadIfNeeded()
        {
            if (initialized)
                return;

            LoadCoreFromStorage();
            initialized = true;
        }
    }
}
