/*
 * Wraps a zero session so that its catalog work goes through the impersonation base class. Every
 * snapshot holder it hands out is wrapped too, and the wrapper uses the same token creation
 * policy.
 */
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.Sessions.Catalog.Decorator;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Sessions.SnapshotHolder.Decorator;

namespace Ellavan.Common.Sit.Sessions.Session.Zero.Decorator
{
    internal class ZeroSessionImpersonationDecorator : CatalogImpersonationDecorator<ZeroSessionSnapshotKey, ISnapshotHolder>, IZeroSession
    {
        private readonly IZeroSession zeroSession;

        public ZeroSessionImpersonationDecorator(
            IZeroSession zeroSession, ICreationPolicy<ImpersonationToken> impersonationTokenCreationPolicy)
            : base(zeroSession, impersonationTokenCreationPolicy)
        {
            this.zeroSession = zeroSession;
        }

        /// <summary>
        /// Each holder is wrapped so that its reads, writes and state checks also run under a token
        /// from the base's tokenCreationPolicy.
        /// </summary>
        protected override ISnapshotHolder Decorate(ISnapshotHolder keys)
        {
            return new SnapshotHolderImpersonatingDecorator(keys, tokenCreationPolicy);
        }
    }
}
