/*
 * Wraps each catalog level so every call into the inner catalog runs inside an impersonation
 * context opened from a token creation policy. Returned items are wrapped in the impersonation
 * decorator for the next level down, so the same policy reaches container sessions and sessions.
 * Unlike the cache decorators, nothing is stored here: every read of Items rebuilds and re-wraps
 * the whole dictionary. The extended container also wraps its fixed sessions anew on each access.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;

namespace Ellavan.Spa.Common.Sit.Catalog.Decorator
{
    internal abstract class CatalogImpersonationDecorator<TKey, TItem> : Impersonable, ICatalog<TKey, TItem>
    {
        private readonly ICatalog<TKey, TItem> _catalog;

        protected abstract TItem Decorate(TItem x);

        public CatalogImpersonationDecorator(
            ICatalog<TKey, TItem> catalog,
            ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
            : base(tokenCreationPolicy)
        {
            _catalog = Throw.IfNullElseReturn(
                catalog,
                "295_2540");
        }


        public IDictionary<TKey, TItem> Items
        {
            get
            {
                // Both the inner listing and the wrapping of every item happen inside the context,
                // which is disposed when the block ends.
                using (CreateImpersonationContext())
                {
                    return _catalog.Items
                        .ToDictionary(
                            pair => pair.Key,
                            pair => Decorate(pair.Value))
                        .ToReadOnlyDictionary();
                }
            }
        }


        public TItem Create(TKey key)
        {
            using (CreateImpersonationContext())
            {
                // The inner Create and the wrapping of its result both run while the context is
                // open.
                return Decorate(_catalog.Create(key));
            }
        }


        public void Delete(TKey key)
        {
            using (CreateImpersonationContext())
            {
                _catalog.Delete(key);
            }
        }
    }

    internal class CollectorSessionsImpersonationDecorator
        : CatalogImpersonationDecorator<System.Guid, IContainerSessions>, ICollectorSessions
    {
        public CollectorSessionsImpersonationDecorator(
            ICollectorSessions collectorSessions,
            ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
            : base(collectorSessions, tokenCreationPolicy)
        {
        }

        protected override IContainerSessions Decorate(IContainerSessions x)
        {
            // Passes on the same token creation policy, so the child level impersonates the same
            // way.
            return new ContainerSessionsImpersonationDecorator(x, tokenCreationPolicy);
        }
    }

    internal class CollectorSessionsExtendedImpersonationDecorator
        : CatalogImpersonationDecorator<System.Guid, IContainerSessionsExtended>, ICollectorSessionsExtended
    {
        public CollectorSessionsExtendedImpersonationDecorator(
            ICollectorSessionsExtended collectorSessionsExtended,
            ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
            : base(collectorSessionsExtended, tokenCreationPolicy)
        {
        }

        protected override IContainerSessionsExtended Decorate(IContainerSessionsExtended x)
        {
            return new ContainerSessionsExtendedImpersonationDecorator(x, tokenCreationPolicy);
        }
    }

    internal class ContainerSessionsImpersonationDecorator
        : CatalogImpersonationDecorator<System.DateTime, ISession>, IContainerSessions
    {
        public ContainerSessionsImpersonationDecorator(
            IContainerSessions containerSessions,
            ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
            : base(containerSessions, tokenCreationPolicy)
        {
        }

        protected override ISession Decorate(ISession x)
        {
            return new SessionImpersonationDecorator(x, tokenCreationPolicy);
        }
    }

    internal class ContainerSessionsExtendedImpersonationDecorator
        : CatalogImpersonationDecorator<System.DateTime, ISession>, IContainerSessionsExtended
    {
        /// <summary>
        /// Kept with its extended type because the base holds the catalog only as ICatalog, which
        /// has no DatabaseSession or ZeroSession.
        /// </summary>
        private readonly IContainerSessionsExtended _iContainerSessionsExtended;

        public ContainerSessionsExtendedImpersonationDecorator(
            IContainerSessionsExtended containerSessionsExtended,
            ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
            : base(containerSessionsExtended, tokenCreationPolicy)
        {
            _iContainerSessionsExtended = containerSessionsExtended;
        }

        protected override ISession Decorate(ISession x)
        {
            return new SessionImpersonationDecorator(x, tokenCreationPolicy);
        }


        /// <summary>
        /// Each access wraps the inner fixed session in a new decorator. The inner property itself
        /// is read here without opening an impersonation context.
        /// </summary>
        public ISession DatabaseSession => Decorate(_iContainerSessionsExtended.DatabaseSession);
        public ISession ZeroSession => Decorate(_iContainerSessionsExtended.ZeroSession);
    }
}
