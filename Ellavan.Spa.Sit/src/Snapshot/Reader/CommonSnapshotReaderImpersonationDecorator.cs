/*
 * Wraps another common snapshot reader so that each object it hands out is passed through a
 * Decorate overload together with a token creation policy. The constructor stores the inner
 * reader, and the base class receives the policy. Each Get method then calls the matching method
 * on the inner reader and returns the decorated result. No results are cached, so every call
 * reaches the inner reader again.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using System;
using System.Collections.Generic;
using static Ellavan.Spa.Common.Sit.Snapshot.Reader.Helper;

namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    /// <summary>
    /// Forwarding and wrapping are the class's only behaviour; the impersonation-related state
    /// comes from Impersonable.
    /// </summary>
    internal class CommonSnapshotReaderImpersonationDecorator : Impersonable, ICommonSnapshotReader
    {
        /// <summary>
        /// Assigned once in the constructor and not null afterwards, so the Get methods never check
        /// it.
        /// </summary>
        private readonly ICommonSnapshotReader decoratedReader;

        // The message format this constructor names is lost with the helper that held it; the
        // argument's name is what it reports.
        private const string InvalidOperationOnNullReferenceFormat = "{0} must not be null";

        /// <summary>
        /// The policy goes to the base constructor rather than a field here; the
        /// tokenCreationPolicy member used in every Get method is inherited.
        /// </summary>
        public CommonSnapshotReaderImpersonationDecorator(ICommonSnapshotReader snapshotReader, ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
            : base(tokenCreationPolicy)
        {
            // The message is built from the interface name rather than the parameter name, so a
            // null reader is reported as "ICommonSnapshotReader must not be null".
            decoratedReader = Throw.IfNullElseReturn(snapshotReader, string.Format(InvalidOperationOnNullReferenceFormat, nameof(ICommonSnapshotReader)));
        }

        public IProvider<Entity.Common.Farm> GetFarmProvider()
        {
            // The farm, version and common metrics readers return IProvider values, so they use a
            // different Decorate overload from the sequence readers below.
            return Decorate(decoratedReader.GetFarmProvider(), tokenCreationPolicy);
        }

        public IProvider<Version> GetVersionProvider()
        {
            return Decorate(decoratedReader.GetVersionProvider(), tokenCreationPolicy);
        }

        public IProvider<Entity.Common.CommonMetrics> GetCommonMetricsProvider()
        {
            return Decorate(decoratedReader.GetCommonMetricsProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Entity.Common.AlternateUrl> GetAlternateUrlProvider()
        {
            // This and the eleven methods after it return IEnumerable sequences, which are
            // decorated as a whole.
            return Decorate(decoratedReader.GetAlternateUrlProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Anonymous> GetAnonymousPolicyProvider()
        {
            return Decorate(decoratedReader.GetAnonymousPolicyProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Entity.Common.Level> GetLevelProvider()
        {
            return Decorate(decoratedReader.GetLevelProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Entity.Common.PermissionPolicy> GetPolicyProvider()
        {
            return Decorate(decoratedReader.GetPolicyProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Entity.Common.PrincipalMembership> GetPrincipalMembershipProvider()
        {
            return Decorate(decoratedReader.GetPrincipalMembershipProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Entity.Common.PrincipalPolicy> GetPrincipalPolicyProvider()
        {
            return Decorate(decoratedReader.GetPrincipalPolicyProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Entity.Common.TransitPrincipal> GetTransitPrincipalProvider()
        {
            return Decorate(decoratedReader.GetTransitPrincipalProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Entity.Common.Principal> GetPrincipalProvider()
        {
            return Decorate(decoratedReader.GetPrincipalProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Entity.Common.SiteCollection> GetSiteCollectionProvider()
        {
            return Decorate(decoratedReader.GetSiteCollectionProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Entity.Common.WebApplication> GetWebApplicationProvider()
        {
            return Decorate(decoratedReader.GetWebApplicationProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Entity.Common.WebApplicationZone> GetWebApplicationZoneProvider()
        {
            return Decorate(decoratedReader.GetWebApplicationZoneProvider(), tokenCreationPolicy);
        }

        public IEnumerable<Entity.Common.PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider()
        {
            // A new inner reader method must also be forwarded here, or the decorator will not
            // compile against ICommonSnapshotReader.
            return Decorate(decoratedReader.GetPrincipalPolicyPermissionProvider(), tokenCreationPolicy);
        }
    }
}
