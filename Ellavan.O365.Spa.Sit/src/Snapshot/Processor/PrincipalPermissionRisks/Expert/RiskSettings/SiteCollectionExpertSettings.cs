/*
 * Bundles the common, anonymous-user and external-user settings for one site collection and serves
 * as the key of the factory's experts cache. Equality and hashing delegate to the three parts, so
 * site collections whose settings match share one set of experts.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings
{
    using System;

    internal class SiteCollectionExpertSettings
    {
        private readonly ExternalUserExpertRiskSettings externalPrincipalRiskSettings;

        private readonly AnonymousUserExpertRiskSettings anonymousExpertRiskSettings;

        private readonly CommonRiskSettings commonRiskSettings;

        /// <summary>
        /// No null check is made here; Equals and GetHashCode tolerate null parts.
        /// </summary>
        public SiteCollectionExpertSettings(CommonRiskSettings commonRiskSettings, AnonymousUserExpertRiskSettings anonymousExpertRiskSettings, ExternalUserExpertRiskSettings externalPrincipalRiskSettings)
        {
            this.commonRiskSettings = commonRiskSettings;
            this.anonymousExpertRiskSettings = anonymousExpertRiskSettings;
            this.externalPrincipalRiskSettings = externalPrincipalRiskSettings;
        }

        public ExternalUserExpertRiskSettings ExternalPrincipalRiskSettings => this.externalPrincipalRiskSettings;

        public AnonymousUserExpertRiskSettings AnonymousExpertRiskSettings => this.anonymousExpertRiskSettings;

        public CommonRiskSettings CommonRiskSettings => this.commonRiskSettings;

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SiteCollectionExpertSettings);
        }

        public bool Equals(SiteCollectionExpertSettings other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static object.Equals treats two null parts as equal and otherwise calls the
            // first part's Equals. This is therefore value equality only where the part types
            // override Equals.
            return Equals(this.ExternalPrincipalRiskSettings, other.ExternalPrincipalRiskSettings)
                && Equals(this.AnonymousExpertRiskSettings, other.AnonymousExpertRiskSettings)
                && Equals(this.CommonRiskSettings, other.CommonRiskSettings);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Operator precedence makes this ((h1 * 397) ^ h2) * 397 ^ h3, with a null part
                // contributing 0.
                var hashCode = (this.ExternalPrincipalRiskSettings != null ? this.ExternalPrincipalRiskSettings.GetHashCode() : 0) * 397;
                return (hashCode ^ (this.AnonymousExpertRiskSettings != null ? this.AnonymousExpertRiskSettings.GetHashCode() : 0)) * 397 ^ (this.CommonRiskSettings != null ? this.CommonRiskSettings.GetHashCode() : 0);
            }
        }
    }
}
