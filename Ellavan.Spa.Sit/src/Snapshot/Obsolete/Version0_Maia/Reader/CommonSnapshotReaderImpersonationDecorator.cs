/*
 * Wraps another common snapshot reader so that each value it hands out passes through Decorate,
 * together with the token creation policy held by the Impersonable base class. Each getter calls
 * the getter of the same name on the wrapped reader and returns the decorated result. Callers can
 * therefore use this class wherever the interface is expected. Apart from the wrapped reader, the
 * class keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader
{
    class CommonSnapshotReaderImpersonationDecorator : Impersonable, ICommonSnapshotReader
    {
        /// <summary>
        /// The inner reader that supplies all data; it is set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly ICommonSnapshotReader _commonSnapshotReader;

        /// <summary>
        /// The policy goes to the base constructor, which makes it available to the getters as
        /// tokenCreationPolicy; the reader argument passes through Throw.IfNullElseReturn before it
        /// is stored.
        /// </summary>
        public CommonSnapshotReaderImpersonationDecorator(ICommonSnapshotReader commonSnapshotReader, ICreationPolicy<ImpersonationToken> impersonationTokenCreationPolicy) : base(impersonationTokenCreationPolicy)

        {
            _commonSnapshotReader = Throw.IfNullElseReturn(commonSnapshotReader, "commonSnapshotReader");
        }

        public IProvider<Farm> GetFarmProvider()
        {
            // The farm getter returns an IProvider rather than a sequence, so Decorate is applied
            // to a provider here, while every getter below applies it to an IEnumerable.
            return _commonSnapshotReader.GetFarmProvider().Decorate(tokenCreationPolicy);
        }

        public IEnumerable<AlternateUrl> GetAlternateUrlProvider()
        {
            return _commonSnapshotReader.GetAlternateUrlProvider().Decorate(tokenCreationPolicy);
        }

        public IEnumerable<Anonymous> GetAnonymousPolicyProvider()
        {
            return _commonSnapshotReader.GetAnonymousPolicyProvider().Decorate(tokenCreationPolicy);
        }

        public IEnumerable<Level> GetLevelProvider()
        {
            return _commonSnapshotReader.GetLevelProvider().Decorate(tokenCreationPolicy);
        }

        public IEnumerable<PermissionPolicy> GetPolicyProvider()
        {
            return _commonSnapshotReader.GetPolicyProvider().Decorate(tokenCreationPolicy);
        }

        public IEnumerable<PrincipalMembership> GetPrincipalMembershipProvider()
        {
            return _commonSnapshotReader.GetPrincipalMembershipProvider().Decorate(tokenCreationPolicy);
        }

        public IEnumerable<PrincipalPolicy> GetPrincipalPolicyProvider()
        {
            return _commonSnapshotReader.GetPrincipalPolicyProvider().Decorate(tokenCreationPolicy);
        }

        public IEnumerable<TransitPrincipal> GetTransitPrincipalProvider()
        {
            return _commonSnapshotReader.GetTransitPrincipalProvider().Decorate(tokenCreationPolicy);
        }

        public IEnumerable<Principal> GetPrincipalProvider()
        {
            return _commonSnapshotReader.GetPrincipalProvider().Decorate(tokenCreationPolicy);
        }

        public IEnumerable<SiteCollection> GetSiteCollectionProvider()
        {
            return _commonSnapshotReader.GetSiteCollectionProvider().Decorate(tokenCreationPolicy);
        }

        public IEnumerable<WebApplication> GetWebApplicationProvider()
        {
            return _commonSnapshotReader.GetWebApplicationProvider().Decorate(tokenCreationPolicy);
        }

        public IEnumerable<WebApplicationZone> GetWebApplicationZoneProvider()
        {
            return _commonSnapshotReader.GetWebApplicationZoneProvider().Decorate(tokenCreationPolicy);
        }

        public IEnumerable<PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider()
        {
            // Like the other getters, this one adds no filtering or ordering; the wrapped reader's
            // result is decorated as it comes.
            return _commonSnapshotReader.GetPrincipalPolicyPermissionProvider().Decorate(tokenCreationPolicy);
        }
    }
}
