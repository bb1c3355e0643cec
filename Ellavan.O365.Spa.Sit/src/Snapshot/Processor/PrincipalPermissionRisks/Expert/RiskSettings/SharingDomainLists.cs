/*
 * Holds one domain restriction mode with its allow and block lists of domains, at tenant or site
 * collection level. It gives them value equality so they can take part in the experts cache key.
 * Equality and hashing both walk the sequences in order, so the same domains listed in a different
 * order count as different.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
    using Ellavan.Spa.Common;

    internal class SharingDomainLists : IEquatable<SharingDomainLists>
    {
        private readonly SharingDomainRestrictionMode restrictionMode;

        private readonly IEnumerable<string> sharingDomainAllowList;

        private readonly IEnumerable<string> sharingDomainBlockList;

        public SharingDomainLists(SharingDomainRestrictionMode restrictionMode, IEnumerable<string> sharingDomainAllowList, IEnumerable<string> sharingDomainBlockList)
        {
            this.restrictionMode = restrictionMode;
            this.sharingDomainAllowList = Throw.IfNullElseReturn(sharingDomainAllowList, nameof(sharingDomainAllowList));
            this.sharingDomainBlockList = Throw.IfNullElseReturn(sharingDomainBlockList, nameof(sharingDomainBlockList));
        }

        public SharingDomainRestrictionMode RestrictionMode => this.restrictionMode;

        public IEnumerable<string> SharingDomainAllowList => this.sharingDomainAllowList;

        public IEnumerable<string> SharingDomainBlockList => this.sharingDomainBlockList;

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SharingDomainLists);
        }

        public bool Equals(SharingDomainLists other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // SequenceEqual enumerates both lists on every call, so a deferred sequence is read
            // again each time this runs.
            return this.RestrictionMode == other.RestrictionMode
                && this.SharingDomainAllowList.SequenceEqual(other.SharingDomainAllowList)
                && this.SharingDomainBlockList.SequenceEqual(other.SharingDomainBlockList);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The enum's underlying integer seeds the hash. Each list's order-sensitive
                // sequence hash is then folded in with the same xor-and-397 step.
                var hashCode = (int)this.RestrictionMode * 397;
                hashCode = (hashCode ^ (this.SharingDomainAllowList != null ? GetSequenceHashCode(this.sharingDomainAllowList) : 0)) * 397;
                return hashCode ^ (this.SharingDomainBlockList != null ? GetSequenceHashCode(this.SharingDomainBlockList) : 0);
            }
        }

        private static int GetSequenceHashCode(IEnumerable<string> values)
        {
            unchecked
            {
                // Starts at 17 so an empty list hashes to 17 rather than 0. A list with one entry
                // whose hash is h gives (17 * 397) ^ h = 6749 ^ h, and null entries add 0.
                var hashCode = 17;
                foreach (var value in values)
                {
                    hashCode = (hashCode * 397) ^ (value != null ? value.GetHashCode() : 0);
                }

                return hashCode;
            }
        }
    }
}
