/*
 * Wraps another site collection snapshot reader so that each result it returns goes through
 * Decorate with the token creation policy held by the Impersonable base class. The inner reader
 * does all the file reading and parsing, and each call here is forwarded one to one with no other
 * change. The policy is handed to the base constructor, and every getter then uses it through the
 * inherited tokenCreationPolicy member.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
    internal class SiteCollectionSnapshotReaderImpersonationDecorator : Impersonable, ISiteCollectionSnapshotReader
    {
        /// <summary>
        /// The wrapped reader; every getter calls the same-named method on it and decorates what
        /// comes back.
        /// </summary>
        private readonly ISiteCollectionSnapshotReader snapshotReader;

        /// <summary>
        /// The policy is not kept in this class; the base constructor takes it and supplies the
        /// tokenCreationPolicy member used below.
        /// </summary>
        public SiteCollectionSnapshotReaderImpersonationDecorator(ISiteCollectionSnapshotReader snapshotReader, ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
            : base(tokenCreationPolicy)
        {
            // The reader is checked with Throw.IfNullElseReturn before it is stored.
            this.snapshotReader = Throw.IfNullElseReturn(snapshotReader, nameof(snapshotReader));
        }

        /// <summary>
        /// The metric result is an IProvider rather than a sequence, so Decorate is applied to a
        /// provider here, while the other getters decorate IEnumerable results.
        /// </summary>
        public IProvider<SiteCollectionMetrics> GetMetricProvider()
            => snapshotReader.GetMetricProvider().Decorate(tokenCreationPolicy);

        public IEnumerable<int> GetEmptyGroupIdProvider()
            => snapshotReader.GetEmptyGroupIdProvider().Decorate(tokenCreationPolicy);

        public IEnumerable<SPUser> GetUserProvider()
            => snapshotReader.GetUserProvider().Decorate(tokenCreationPolicy);

        public IEnumerable<SPGroupMembership> GetGroupMembershipProvider()
            => snapshotReader.GetGroupMembershipProvider().Decorate(tokenCreationPolicy);

        public IEnumerable<SPGroupPermission> GetGroupPermissionProvider()
            => snapshotReader.GetGroupPermissionProvider().Decorate(tokenCreationPolicy);

        public IEnumerable<Administrator> GetAdministratorProvider()
            => snapshotReader.GetAdministratorProvider().Decorate(tokenCreationPolicy);

        public IEnumerable<SPGroup> GetGroupProvider()
            => snapshotReader.GetGroupProvider().Decorate(tokenCreationPolicy);

        public IEnumerable<SPObject> GetObjectProvider()
            => snapshotReader.GetObjectProvider().Decorate(tokenCreationPolicy);

        public IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider()
            => snapshotReader.GetPrincipalPermissionsProvider().Decorate(tokenCreationPolicy);

        public IEnumerable<int> GetAnonymousSharedSitesProvider()
            => snapshotReader.GetAnonymousSharedSitesProvider().Decorate(tokenCreationPolicy);

        /// <summary>
        /// Same pattern as the other sequence getters: the inner result is decorated with the
        /// policy and returned.
        /// </summary>
        public IEnumerable<int> GetEveryoneSharedObjectsProvider()
            => snapshotReader.GetEveryoneSharedObjectsProvider().Decorate(tokenCreationPolicy);
    }
}
