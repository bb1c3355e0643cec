// Written from its callers (141): the product's resource and lazy wrappers of Ellavan.Spa.Common,
// missing from the tree.
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Holds a value and, when it owns it, disposes it with itself. Detach hands the value over
    /// so that Dispose leaves it alone; Set disposes the owned value before taking the new one.
    /// </summary>
    public class ResourceWrapper<T> : IDisposable
    {
        private T value;
        private bool owns;
        private readonly Action<T> release;

        public ResourceWrapper(T value, bool owns)
            : this(value, owns, null)
        {
        }

        public ResourceWrapper(T value, bool owns, Action<T> release)
        {
            this.value = value;
            this.owns = owns;
            this.release = release;
        }

        public T Get() => value;

        public void Set(T newValue)
        {
            Release();
            value = newValue;
            owns = true;
        }

        public T Detach()
        {
            var result = value;
            value = default(T);
            owns = false;
            return result;
        }

        public void Dispose()
        {
            Release();
            value = default(T);
        }

        private void Release()
        {
            if (!owns || value == null)
                return;
            if (release != null)
                release(value);
            else
                (value as IDisposable)?.Dispose();
        }
    }

    public static class WrappersHelper
    {
        public static ResourceWrapper<T> CreateResourceWrapper<T>(T value, bool owns)
        {
            return new ResourceWrapper<T>(value, owns);
        }

        /// <summary>A wrapper that releases the value with the given strategy (171 ConfigurationSynchronizer).</summary>
        public static CustomResourceWrapper<T> CreateResourceWrapper<T>(T value, Action<T, bool> disposeStrategy)
        {
            return new CustomResourceWrapper<T>(value, disposeStrategy);
        }

        /// <summary>An owning wrapper of the value.</summary>
        public static ResourceWrapper<T> CreateResourceWrapper<T>(this T value)
        {
            return new ResourceWrapper<T>(value, true);
        }

        /// <summary>An owning wrapper of a collection: disposing it disposes every item.</summary>
        public static ResourceWrapper<ICollection<T>> Create<T>(ICollection<T> items)
            where T : IDisposable
        {
            return new ResourceWrapper<ICollection<T>>(items, true, collection =>
            {
                foreach (var item in collection)
                    item?.Dispose();
            });
        }
    }
}

namespace Ellavan.Spa.Common.Wrappers
{
    /// <summary>Creates the value on the first Get, under the lock policy, and keeps it.</summary>
    public class LazyWrapper<T>
    {
        private readonly Func<T> factory;
        private readonly ILockPolicy lockPolicy;
        private bool created;
        private T value;

        public LazyWrapper(Func<T> factory, ILockPolicy lockPolicy)
        {
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
            this.lockPolicy = lockPolicy ?? throw new ArgumentNullException(nameof(lockPolicy));
        }

        /// <summary>Whether Get has created the value (122 disposes it only then).</summary>
        public bool IsValueCreated
        {
            get
            {
                using (new AutoLock(lockPolicy))
                {
                    return created;
                }
            }
        }

        public T Get()
        {
            using (new AutoLock(lockPolicy))
            {
                if (!created)
                {
                    value = factory();
                    created = true;
                }
                return value;
            }
        }
    }
}
