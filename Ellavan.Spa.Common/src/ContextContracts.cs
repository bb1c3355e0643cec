using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;

// Ellavan.Spa.Common contracts that callers in 143 (Ellavan.Spa.Common.Sit) use and that stand nowhere
// in the tree under any name; written from their callers. The one-context provider and lock policy are
// 055's IProvider<TContext, T> and ILockPolicy<TContext> under the names the Spa callers use.
namespace Ellavan.Spa.Common
{
    /// <summary>Lock per context value (Lock/Unlock pairs for the same context).</summary>
    public interface IContextLockPolicy<TContext> : ILockPolicy<TContext>
    {
    }

    /// <summary>One monitor per context value; the context's entry is dropped once nobody holds it.</summary>
    public class MonitorResourceContextLock<TContext> : MonitorResourceLock<TContext>, IContextLockPolicy<TContext>
    {
    }

    /// <summary>Provider whose value is loaded again on Refresh.</summary>
    public interface IRefreshableProvider<out T> : IProvider<T>
    {
        void Refresh();
    }

    /// <summary>Provider keyed by one context value.</summary>
    public interface IContextProvider<in TContext, out T> : IProvider<TContext, T>
    {
    }

    /// <summary>Provider keyed by three context values.</summary>
    public interface IContextProvider<in TContext1, in TContext2, in TContext3, out T>
    {
        T Get(TContext1 context1, TContext2 context2, TContext3 context3);
    }

    /// <summary>Receives the value that later Gets are made from.</summary>
    public interface IHolder<in T>
    {
        void Set(T value);
    }

}

namespace Ellavan.Spa.Common
{
    /// <summary>Creates a T from two context values.</summary>
    public interface IContextCreationPolicy<out T, in TContext1, in TContext2>
    {
        T Create(TContext1 context1, TContext2 context2);
    }
}

namespace Ellavan.Spa.Common
{
    /// <summary>Creates a T from three context values.</summary>
    public interface IContextCreationPolicy<out T, in TContext1, in TContext2, in TContext3>
    {
        T Create(TContext1 context1, TContext2 context2, TContext3 context3);
    }
}

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Set shared between threads, each call under one lock (written from its callers in 143, 147
    /// and 126). Get returns a copy, so callers may remove items while they walk it.
    /// </summary>
    public class LockableHashSetWrapper<T>
    {
        private readonly HashSet<T> items = new HashSet<T>();

        public void Add(T item)
        {
            lock (items)
            {
                items.Add(item);
            }
        }

        public bool Remove(T item)
        {
            lock (items)
            {
                return items.Remove(item);
            }
        }

        public bool Contains(T item)
        {
            lock (items)
            {
                return items.Contains(item);
            }
        }

        public HashSet<T> Get()
        {
            lock (items)
            {
                return new HashSet<T>(items);
            }
        }
    }
}

namespace Ellavan.Spa.Common
{
    /// <summary>Receives an event raised elsewhere (written from its callers in 143 and 147).</summary>
    public interface IEventHandler<in TArgs> where TArgs : EventArgs
    {
        void HandleEvent(object sender, TArgs args);
    }
}

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Holds a context lock from construction to Dispose: 055's AutoLock&lt;TContext&gt; under the
    /// name the Spa callers (143) use.
    /// </summary>
    public class AutoContextLock<TContext> : AutoLock<TContext>
    {
        public AutoContextLock(ILockPolicy<TContext> contextLockPolicy, TContext context)
            : base(contextLockPolicy, context)
        {
        }
    }
}
