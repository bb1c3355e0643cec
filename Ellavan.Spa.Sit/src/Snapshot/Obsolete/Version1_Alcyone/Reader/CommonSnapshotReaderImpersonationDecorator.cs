/*
 * Wraps another ICommonSnapshotReader so that everything its getters return is passed through
 * Helper.Decorate together with a token creation policy. The constructor stores the wrapped reader
 * and hands the policy to the Impersonable base, from which each getter reads it back as
 * tokenCreationPolicy. Each getter calls the matching getter on the wrapped reader once and
 * returns the decorated result, keeping no state of its own.
 */
using System;
using System.Collections.Generic;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;

using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
    class CommonSnapshotReaderImpersonationDecorator : Impersonable, ICommonSnapshotReader
    {
        /// <summary>
        /// The wrapped reader; every getter delegates to it, and it is fixed for the decorator's
        /// lifetime.
        /// </summary>
        readonly ICommonSnapshotReader core;

        public CommonSnapshotReaderImpersonationDecorator(
            ICommonSnapshotReader core,
            ICreationPolicy<ImpersonationToken> tokenCreationPolicy) : base(tokenCreationPolicy)
        {
            // The reader goes through Throw.IfNullElseReturn before it is stored, while the policy
            // is only forwarded to the base constructor.
            this.core = Throw.IfNullElseReturn(core, nameof(core));
        }

        public IProvider<Farm> GetFarmProvider()
        {
            // The three single-value getters pass an IProvider to Decorate, so the IProvider
            // overload is chosen at compile time.
            return Helper.Decorate(core.GetFarmProvider(), tokenCreationPolicy);
        }

        public IProvider<Version> GetVersionProvider()
        {
            return Helper.Decorate(core.GetVersionProvider(), tokenCreationPolicy);
        }

        public IProvider<CommonMetrics> GetCommonMetricsProvider()
        {
            return Helper.Decorate(core.GetCommonMetricsProvider(), tokenCreationPolicy);
        }

        public IEnumerable<AlternateUrl> GetAlternateUrlProvider()
        {
            // From here on the wrapped getters return IEnumerable, so the sequence overload of
            // Decorate applies; the wrapped getter runs when this method is called.
            return Helper.Decorate(core.GetAlternateUrlProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Anonymous> GetAnonymousPolicyProvider()
        {
            return Helper.Decorate(core.GetAnonymousPolicyProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Level> GetLevelProvider()
        {
            return Helper.Decorate(core.GetLevelProvider(), tokenCreationPolicy);
        }

        public IEnumerable<PermissionPolicy> GetPolicyProvider()
        {
            return Helper.Decorate(core.GetPolicyProvider(), tokenCreationPolicy);
        }

        public IEnumerable<PrincipalMembership> GetPrincipalMembershipProvider()
        {
            return Helper.Decorate(core.GetPrincipalMembershipProvider(), tokenCreationPolicy);
        }

        public IEnumerable<PrincipalPolicy> GetPrincipalPolicyProvider()
        {
            return Helper.Decorate(core.GetPrincipalPolicyProvider(), tokenCreationPolicy);
        }

        public IEnumerable<TransitPrincipal> GetTransitPrincipalProvider()
        {
            return Helper.Decorate(core.GetTransitPrincipalProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Principal> GetPrincipalProvider()
        {
            return Helper.Decorate(core.GetPrincipalProvider(), tokenCreationPolicy);
        }

        public IEnumerable<SiteCollection> GetSiteCollectionProvider()
        {
            return Helper.Decorate(core.GetSiteCollectionProvider(), tokenCreationPolicy);
        }
        public IEnumerable<WebApplication> GetWebApplicationProvider()
        {
            return Helper.Decorate(core.GetWebApplicationProvider(), tokenCreationPolicy);
        }

        public IEnumerable<WebApplicationZone> GetWebApplicationZoneProvider()
        {
            return Helper.Decorate(core.GetWebApplicationZoneProvider(), tokenCreationPolicy);
        }

        public IEnumerable<PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider()
        {
            // Any getter added to ICommonSnapshotReader has to be implemented here as well, in the
            // same form, or this class no longer compiles.
            return Helper.Decorate(core.GetPrincipalPolicyPermissionProvider(), tokenCreationPolicy);
        }

    }
}
