// Written from its callers (141 tasks, health, audit-archive proxy): the product's threading
// model, CAS lock, reference counting and wait policy of Ellavan.Spa.Common, missing from the tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Spa.Common
{
    /// <summary>Makes the lock objects that the objects of one threading model share.</summary>
    public interface IThreadingModel
    {
        ILockPolicy CreateLockObject();
    }

    /// <summary>Each lock object is a new TLock (e.g. MonitorResourceLock).</summary>
    public class MultithreadedModel<TLock> : IThreadingModel
        where TLock : ILockPolicy, new()
    {
        public ILockPolicy CreateLockObject() => new TLock();
    }

    /// <summary>A non-blocking lock: TryLock takes it only when free.</summary>
    public interface ICasLockPolicy
    {
        bool TryLock();
        void Unlock();
        bool IsLocked();
    }

    public sealed class CasLock : ICasLockPolicy
    {
        private int state;

        public bool TryLock() => Interlocked.CompareExchange(ref state, 1, 0) == 0;

        public void Unlock() => Interlocked.Exchange(ref state, 0);

        public bool IsLocked() => Volatile.Read(ref state) != 0;
    }

    /// <summary>A mutable box, so that a callee can change a value its caller reads.</summary>
    public sealed class Reference<T>
    {
        public Reference(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }

    /// <summary>
    /// A value with a reference count: it starts at one, AddRef adds one, Release takes one; the
    /// last Release disposes the value when it is IDisposable.
    /// </summary>
    public sealed class ReferenceCountWrapper<T>
    {
        private readonly T value;
        private readonly ILockPolicy lockPolicy;
        private int count = 1;

        public ReferenceCountWrapper(T value, IThreadingModel threadingModel)
        {
            this.value = value;
            lockPolicy = threadingModel.CreateLockObject();
        }

        public T Get() => value;

        public ReferenceCountWrapper<T> AddRef()
        {
            using (new AutoLock(lockPolicy))
            {
                if (count <= 0)
                    throw new ObjectDisposedException(typeof(T).Name);
                count++;
            }
            return this;
        }

        public void Release()
        {
            bool last;
            using (new AutoLock(lockPolicy))
            {
                if (count <= 0)
                    return;
                last = --count == 0;
            }
            if (last)
                (value as IDisposable)?.Dispose();
        }
    }

    public static class ReferenceCountWrapperExtensions
    {
        public static void ReleaseAll<T>(this IEnumerable<ReferenceCountWrapper<T>> items)
        {
            foreach (var item in items)
                item.Release();
        }
    }
}

namespace Ellavan.Spa.Common.Collections
{
    /// <summary>
    /// A thread-safe list of reference-counted items. The collection holds one reference of each
    /// item; GetItems hands out an extra reference that the caller releases.
    /// </summary>
    public class ReferenceCountWrapperCollection<T>
    {
        private readonly List<ReferenceCountWrapper<T>> items = new List<ReferenceCountWrapper<T>>();
        private readonly ILockPolicy lockPolicy;

        public ReferenceCountWrapperCollection(IThreadingModel threadingModel)
        {
            ThreadingModel = threadingModel ?? throw new ArgumentNullException(nameof(threadingModel));
            lockPolicy = threadingModel.CreateLockObject();
        }

        public IThreadingModel ThreadingModel { get; }

        public void Add(ReferenceCountWrapper<T> item)
        {
            using (new AutoLock(lockPolicy))
                items.Add(item.AddRef());
        }

        /// <summary>Adds a plain item (170's daily monitor): the collection holds its one reference.</summary>
        public void Add(T item)
        {
            using (new AutoLock(lockPolicy))
                items.Add(new ReferenceCountWrapper<T>(item, ThreadingModel));
        }

        public IEnumerable<ReferenceCountWrapper<T>> GetItems() => GetItems(_ => true);

        public IEnumerable<ReferenceCountWrapper<T>> GetItems(Func<T, bool> predicate)
        {
            using (new AutoLock(lockPolicy))
                return items.Where(item => predicate(item.Get())).Select(item => item.AddRef()).ToList();
        }

        public void RemoveWhere(Func<T, bool> predicate)
        {
            List<ReferenceCountWrapper<T>> removed;
            using (new AutoLock(lockPolicy))
            {
                removed = items.Where(item => predicate(item.Get())).ToList();
                items.RemoveAll(removed.Contains);
            }
            removed.ReleaseAll();
        }

        public void Clear() => RemoveWhere(_ => true);
    }
}

namespace Ellavan.Spa.Common.Threading
{
    /// <summary>How a retry waits between attempts.</summary>
    public interface IWaitPolicy
    {
        void Wait(int milliseconds);
    }
}
