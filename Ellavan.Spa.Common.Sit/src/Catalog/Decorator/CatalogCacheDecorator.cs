/*
 * Adds lazy caching to a tree of catalogs, from collectors to container sessions to sessions. The
 * first use of Items, Create or Delete loads the inner catalog once into a dictionary of decorated
 * items. After that, reads are served from that dictionary, and creates and deletes change both
 * the dictionary and the inner catalog. Each level's Decorate wraps child items in the cache
 * decorator for the next level down, so caching spreads through the tree as it is walked. A
 * per-instance monitor lock serialises these calls. Sessions also cache their completeness flag,
 * and extended containers cache their two fixed sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;

namespace Ellavan.Spa.Common.Sit.Catalog.Decorator
{
    internal abstract class CatalogCacheDecorator<TKey, TItem> : ICatalog<TKey, TItem>
    {
        private readonly ICatalog<TKey, TItem> _catalog;
        private readonly ILockPolicy _lockPolicy;

        /// <summary>
        /// Null until the first load. After that, changes made to the inner catalog other than
        /// through this decorator are not seen.
        /// </summary>
        private IDictionary<TKey, TItem> _items;

        protected abstract TItem Decorate(TItem x);


        /// <summary>
        /// Chains to the private constructor first, so the lock exists before any member can use
        /// it.
        /// </summary>
        public CatalogCacheDecorator(ICatalog<TKey, TItem> catalog)
            : this()
        {
            _catalog = Throw.IfNullElseReturn(
                catalog,
                "295_2540");
        }


        private CatalogCacheDecorator()
        {
            _lockPolicy = new MonitorResourceLock();
        }


        public IDictionary<TKey, TItem> Items
        {
            get
            {
                using (new AutoLock(_lockPolicy))
                {
                    return GetDecoratedItems()
                        .ToReadOnlyDictionary();
                }
            }
        }


        public TItem Create(TKey key)
        {
            using (new AutoLock(_lockPolicy))
            {
                // The cache is loaded before the inner Create, so the new key is not picked up by
                // the load and then added a second time. If the key is already cached, Add throws
                // after the inner item has been created.
                var decoratedItems = GetDecoratedItems();

                var item = _catalog.Create(key);
                var decoratedItem = Decorate(item);
                decoratedItems.Add(key, decoratedItem);

                return decoratedItem;
            }
        }


        public void Delete(TKey key)
        {
            using (new AutoLock(_lockPolicy))
            {
                // Removing a key that is not cached does nothing, and the inner Delete still runs.
                GetDecoratedItems()
                    .Remove(key);

                _catalog.Delete(key);
            }
        }


        /// <summary>
        /// Loads and decorates every inner item once, on the first call. Callers hold _lockPolicy,
        /// so two threads cannot both run the load.
        /// </summary>
        private IDictionary<TKey, TItem> GetDecoratedItems()
        {
            return _items ?? (_items = _catalog.Items
                .ToDictionary(
                    pair => pair.Key,
                    pair => Decorate(pair.Value)));
        }
    }


    internal class CollectorSessionsCacheDecorator
        : CatalogCacheDecorator<Guid, IContainerSessions>, ICollectorSessions
    {
        public CollectorSessionsCacheDecorator(ICollectorSessions collectorSessions)
            : base(collectorSessions)
        {
        }


        protected override IContainerSessions Decorate(IContainerSessions x)
        {
            return new ContainerSessionsCacheDecorator(x);
        }
    }


    internal class CollectorSessionsExtendedCacheDecorator
        : CatalogCacheDecorator<Guid, IContainerSessionsExtended>, ICollectorSessionsExtended
    {
        public CollectorSessionsExtendedCacheDecorator(ICollectorSessionsExtended collectorSessionsExtended)
            : base(collectorSessionsExtended)
        {
        }


        protected override IContainerSessionsExtended Decorate(IContainerSessionsExtended x)
        {
            return new ContainerSessionsExtendedCacheDecorator(x);
        }
    }


    internal class ContainerSessionsCacheDecorator
        : CatalogCacheDecorator<DateTime, ISession>, IContainerSessions
    {
        public ContainerSessionsCacheDecorator(IContainerSessions containerSessions)
            : base(containerSessions)
        {
        }


        protected override ISession Decorate(ISession x)
        {
            return new SessionCacheDecorator(x);
        }
    }


    /// <summary>
    /// Caches the snapshot holders of one session and remembers whether the session is complete.
    /// </summary>
    internal class SessionCacheDecorator
        : CatalogCacheDecorator<SnapshotHolder.SnapshotKey, SnapshotHolder.ISnapshotHolder>, Session.ISession
    {
        private readonly ISession _session;
        private bool _isCompleteCachedValue;
        private bool _isCompleteCachedValueInitialized;


        public SessionCacheDecorator(ISession session)
            : base(session)
        {
            _session = session;
        }


        /// <summary>
        /// Snapshot holders are cached as they are, with no wrapper.
        /// </summary>
        protected override ISnapshotHolder Decorate(ISnapshotHolder snapshotHolder)
        {
            return snapshotHolder;
        }


        /// <summary>
        /// The first call asks the inner session and stores the answer; later calls return the
        /// stored value without asking again.
        /// </summary>
        public bool IsComplete()
        {
            if (!_isCompleteCachedValueInitialized)
            {
                return IsCompleteInternal();
            }

            return _isCompleteCachedValue;
        }


        public void MarkAsComplete()
        {
            // The inner session is marked first, so the cached flag becomes true only if that call
            // returns without throwing.
            _session.MarkAsComplete();
            _isCompleteCachedValue = true;
            _isCompleteCachedValueInitialized = true;
        }


        private bool IsCompleteInternal()
        {
            _isCompleteCachedValue = _session.IsComplete();
            _isCompleteCachedValueInitialized = true;

            return _isCompleteCachedValue;
        }
    }

    internal class ContainerSessionsExtendedCacheDecorator
        : CatalogCacheDecorator<DateTime, ISession>, IContainerSessionsExtended
    {
        private readonly IContainerSessionsExtended _containerSessionsExtended;

        /// <summary>
        /// Each fixed session has its own lock, so loading one does not wait on the other or on the
        /// catalog lock.
        /// </summary>
        private readonly ILockPolicy _lockPolicyDatabaseSession;
        private readonly ILockPolicy _lockPolicyZeroSession;

        private ISession _cachedDatabaseSession;
        private ISession _cachedZeroSession;


        public ContainerSessionsExtendedCacheDecorator(IContainerSessionsExtended containerSessionsExtended)
            : base(containerSessionsExtended)
        {
            _containerSessionsExtended = Throw.IfNullElseReturn(
                containerSessionsExtended,
                "295_2540");
            _lockPolicyDatabaseSession = new MonitorResourceLock();
            _lockPolicyZeroSession = new MonitorResourceLock();
        }


        /// <summary>
        /// Fixed sessions are wrapped the same way as the dated ones, so they also cache
        /// completeness.
        /// </summary>
        protected override ISession Decorate(ISession x)
        {
            return new SessionCacheDecorator(x);
        }


        public ISession DatabaseSession => GetCachedDatabaseSession();
        public ISession ZeroSession => GetCachedZeroSession();


        private ISession GetCachedDatabaseSession()
        {
            // Reads the field without a lock; only when it is null does the locked path supply a
            // value, which is then stored.
            return _cachedDatabaseSession ??
                (_cachedDatabaseSession = GetThreadSafeDatabaseSession());
        }


        private ISession GetCachedZeroSession()
        {
            return _cachedZeroSession ??
                (_cachedZeroSession = GetThreadSafeZeroSession());
        }


        private ISession GetThreadSafeDatabaseSession()
        {
            using (new AutoLock(_lockPolicyDatabaseSession))
            {
                // Checks the field again under the lock, in case another caller stored a session
                // before this one entered.
                return _cachedDatabaseSession
                    ?? Decorate(_containerSessionsExtended.DatabaseSession);
            }
        }


        private ISession GetThreadSafeZeroSession()
        {
            using (new AutoLock(_lockPolicyZeroSession))
            {
                return _cachedZeroSession
                    ?? Decorate(_containerSessionsExtended.ZeroSession);
            }
        }
    }
}
