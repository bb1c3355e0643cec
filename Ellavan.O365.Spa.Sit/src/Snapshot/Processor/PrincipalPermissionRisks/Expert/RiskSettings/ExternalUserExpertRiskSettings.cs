/*
 * Holds the external-sharing settings that the risk experts read for one site collection. These
 * are two claim-visibility flags from the tenant, two flags derived from the effective sharing
 * capabilities, and the tenant and site collection domain lists. Instances are immutable and
 * compare by value, so two site collections with the same settings give equal objects. The factory
 * relies on this, because these objects end up inside the key of its experts cache.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings
{
    using System;

    using Ellavan.Spa.Common;

    internal class ExternalUserExpertRiskSettings : IEquatable<ExternalUserExpertRiskSettings>
    {
        private readonly bool showEveryoneClaim;

        private readonly bool showAllUsersClaim;

        private readonly bool allowExistingExternalUserSharing;

        private readonly bool allowAnyExternalUserSharing;

        private readonly SharingDomainLists tenantSharingDomainLists;

        private readonly SharingDomainLists siteCollectionSharingDomainLists;

        /// <summary>
        /// The constructor takes allowAnyExternalUserSharing before
        /// allowExistingExternalUserSharing, the reverse of the field order, so callers must pass
        /// them in parameter order. Both domain lists go through Throw.IfNullElseReturn.
        /// </summary>
        public ExternalUserExpertRiskSettings(
            bool showEveryoneClaim,
            bool showAllUsersClaim,
            bool allowAnyExternalUserSharing,
            bool allowExistingExternalUserSharing,
            SharingDomainLists tenantSharingDomainLists,
            SharingDomainLists siteCollectionSharingDomainLists)
        {
            this.showEveryoneClaim = showEveryoneClaim;
            this.showAllUsersClaim = showAllUsersClaim;
            this.allowExistingExternalUserSharing = allowExistingExternalUserSharing;
            this.allowAnyExternalUserSharing = allowAnyExternalUserSharing;
            this.tenantSharingDomainLists = Throw.IfNullElseReturn(tenantSharingDomainLists, nameof(tenantSharingDomainLists));
            this.siteCollectionSharingDomainLists = Throw.IfNullElseReturn(siteCollectionSharingDomainLists, nameof(siteCollectionSharingDomainLists));
        }

        public bool ShowEveryoneClaim => this.showEveryoneClaim;

        public bool ShowAllUsersClaim => this.showAllUsersClaim;

        public bool AllowExistingExternalUserSharing => this.allowExistingExternalUserSharing;

        public bool AllowAnyExternalUserSharing => this.allowAnyExternalUserSharing;

        public SharingDomainLists TenantSharingDomainLists => this.tenantSharingDomainLists;

        public SharingDomainLists SiteCollectionSharingDomainLists => this.siteCollectionSharingDomainLists;

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ExternalUserExpertRiskSettings);
        }

        public bool Equals(ExternalUserExpertRiskSettings other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Value equality across all six settings. The domain lists are compared with
            // SharingDomainLists.Equals, which checks their entries in order rather than by
            // reference.
            return this.ShowEveryoneClaim == other.ShowEveryoneClaim
                && this.ShowAllUsersClaim == other.ShowAllUsersClaim
                && this.AllowAnyExternalUserSharing == other.AllowAnyExternalUserSharing
                && this.AllowExistingExternalUserSharing == other.AllowExistingExternalUserSharing
                && this.TenantSharingDomainLists.Equals(other.TenantSharingDomainLists)
                && this.SiteCollectionSharingDomainLists.Equals(other.SiteCollectionSharingDomainLists);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step xors in the next field's hash and multiplies by 397, wrapping on
                // overflow inside unchecked. For example, ShowEveryoneClaim true gives 1 * 397 =
                // 397, and ShowAllUsersClaim false then gives (397 ^ 0) * 397 = 157609. The hash
                // covers the same fields as Equals, so equal settings hash alike.
                var hashCode = this.ShowEveryoneClaim.GetHashCode() * 397;
                hashCode = (hashCode ^ this.ShowAllUsersClaim.GetHashCode()) * 397;
                hashCode = (hashCode ^ this.AllowAnyExternalUserSharing.GetHashCode()) * 397;
                hashCode = (hashCode ^ this.AllowExistingExternalUserSharing.GetHashCode()) * 397;
                hashCode = (hashCode ^ (this.TenantSharingDomainLists != null ? this.tenantSharingDomainLists.GetHashCode() : 0)) * 397;
                return hashCode ^ (this.SiteCollectionSharingDomainLists != null ? this.SiteCollectionSharingDomainLists.GetHashCode() : 0);
            }
        }
    }
}
