/*
 * Holds the per-site-collection flags that the risk checks read, as immutable objects whose fields
 * are set once in the constructor. Equality and hash codes are built from every field, so two
 * instances with the same values compare equal.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings
{
    class AnonymousUserExpertRiskSettings
    {
        private readonly bool m_allowAnonymous;

        public AnonymousUserExpertRiskSettings(bool allowAnonymous)
        {
            m_allowAnonymous = allowAnonymous;
        }

        public bool AllowAnonymousSharing => m_allowAnonymous;

        public override bool Equals(object obj)
        {
            // The as cast turns an object of another type into null, which the typed overload maps
            // to false.
            return Equals(obj as AnonymousUserExpertRiskSettings);
        }

        public bool Equals(AnonymousUserExpertRiskSettings other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return AllowAnonymousSharing == other.AllowAnonymousSharing;
        }

        public override int GetHashCode()
        {
            return AllowAnonymousSharing.GetHashCode();
        }
    }

    class CommonRiskSettings : IEquatable<CommonRiskSettings>
    {
        private readonly bool m_o365Group;
        /// <summary>
        /// Fully qualified enum type; equality compares it directly, and the hash uses its integer
        /// value.
        /// </summary>
        private readonly Snapshot.Entity.Enums.LockStatus m_siteCollectionLockStatus;

        public CommonRiskSettings(bool o365Group, Snapshot.Entity.Enums.LockStatus siteCollectionLockStatus)
        {
            m_o365Group = o365Group;
            m_siteCollectionLockStatus = siteCollectionLockStatus;
        }

        public bool AllowGuestsToAccessO365GroupContent => m_o365Group;
        public Snapshot.Entity.Enums.LockStatus SiteCollectionLockStatus => m_siteCollectionLockStatus;

        public override bool Equals(object obj)
        {
            return Equals(obj as CommonRiskSettings);
        }

        public bool Equals(CommonRiskSettings other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return AllowGuestsToAccessO365GroupContent == other.AllowGuestsToAccessO365GroupContent && SiteCollectionLockStatus == other.SiteCollectionLockStatus;
        }

        public override int GetHashCode()
        {
            // Both fields feed the hash, so equal instances hash equally; for example true (hash
            // 1) with a lock status whose integer value is 2 gives 397 ^ 2 = 399.
            return AllowGuestsToAccessO365GroupContent.GetHashCode()*397 ^ (int)SiteCollectionLockStatus;
        }
    }
}
