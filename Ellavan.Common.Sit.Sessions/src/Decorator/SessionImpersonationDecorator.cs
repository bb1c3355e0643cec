/*
 * Wraps a historical session so that its work runs under impersonation. IsComplete and
 * MarkAsComplete each open an impersonation context from the base decorator before they forward to
 * the wrapped session. Snapshot holders are passed through Decorate, which wraps them with the
 * same token creation policy.
 */
namespace Ellavan.Common.Sit.Sessions.Decorator
{
    using Ellavan.Common.Sit.Impersonation;
    using Ellavan.Common.Sit.Sessions.SnapshotHolder.Decorator;
    using Ellavan.Common.Sit.Sessions.Catalog;
    using Ellavan.Common.Sit.Sessions.Catalog.Decorator;
    using Ellavan.Common.Sit.Sessions.Session.Historical;
    using Ellavan.Common.Sit.Sessions.SnapshotHolder;
    using Ellavan.Common.Sit.CreationPolicy;

    internal class SessionImpersonationDecorator
        : CatalogImpersonationDecorator<HistoricalSessionSnapshotKey, ISnapshotHolder>,
        IHistoricalSession
    {
        /// <summary>
        /// Points to the same object that is passed to the base as the catalog, held under its
        /// session interface so the completion calls can reach it.
        /// </summary>
        private readonly IHistoricalSession session;

        public SessionImpersonationDecorator(IHistoricalSession sessionCatalog,
            ICreationPolicy<ImpersonationToken> tokenCreationPolicy) : base(sessionCatalog, tokenCreationPolicy)
        {
            this.session = sessionCatalog;
        }

        protected override ISnapshotHolder Decorate(ISnapshotHolder next)
        {
            // Each holder gets its own impersonating wrapper, so calls on the holder are also
            // impersonated.
            return
                new SnapshotHolderImpersonatingDecorator(
                    next, this.tokenCreationPolicy);
        }

        public bool IsComplete()
        {
            // The using block disposes the context whether the call returns or throws, so
            // impersonation ends before control leaves the method.
            using (base.CreateImpersonationContext())
            {
                return (session.IsComplete());
            }
        }

        public void MarkAsComplete()
        {
            using (base.CreateImpersonationContext())
            {
                this.session.MarkAsComplete();
            }
        }
    }
}
