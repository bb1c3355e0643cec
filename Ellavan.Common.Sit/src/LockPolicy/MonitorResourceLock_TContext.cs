/*
 * Hands out one monitor lock object per context value, so callers locking equal contexts exclude
 * each other while different contexts proceed in parallel. Lock and Unlock must be paired for the
 * same context: each Lock raises a per-context count, and each Unlock lowers it and drops the
 * entry at zero. All null contexts share one global lock object and are not counted.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ellavan.Common.Sit.LockPolicy
{
    public class MonitorResourceLock<TContext> : ILockPolicy<TContext>
    {
        readonly object _sync;
        readonly object _globalLockObject;
        readonly IDictionary<TContext, Data> _lockCounterDictionary;

        public MonitorResourceLock()
        {
            _sync = new object();
            _globalLockObject = new object();
            _lockCounterDictionary = new Dictionary<TContext, Data>();
        }

        public void Lock(TContext context)
        {
            // The count is raised under _sync, but Monitor.Enter runs outside it, so a thread
            // blocked on a busy context does not stall other contexts.
            Monitor.Enter(GetLockObjectForContext(context));
        }

        public void Unlock(TContext context)
        {
            Monitor.Exit(ReleaseLockObjectForContext(context));
        }

        object GetLockObjectForContext(TContext x)
        {
            if (x == null) return _globalLockObject;

            lock (_sync)
            {
                if (!_lockCounterDictionary.ContainsKey(x))
                    _lockCounterDictionary.Add(x, new Data());

                // Example: two threads lock "a"; the count goes to 1, then 2, and both get the
                // same object, so the second blocks until the first exits.
                _lockCounterDictionary[x].Count = _lockCounterDictionary[x].Count + 1;
                return _lockCounterDictionary[x].Lock;
            }
        }

        object ReleaseLockObjectForContext(TContext x)
        {
            if (x == null) return _globalLockObject;
            lock (_sync)
            {
                // A context with no entry makes the dictionary indexer throw KeyNotFoundException
                // here.
                var item = _lockCounterDictionary[x];

                item.Count = item.Count - 1;
                // Removing the entry at zero lets the next Lock for this context create a fresh
                // Data.
                if (item.Count <= 0)
                    _lockCounterDictionary.Remove(x);
                return item.Lock;
            }
        }

        sealed class Data
        {
            int _count;
            readonly object _lock;

            public Data()
            {
                _lock = new object();
            }

            public int Count
            {
                get => _count;
                set => _count = value;
            }

            public object Lock => _lock;
        }
    }
}
