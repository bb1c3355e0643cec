/*
 * Identifies an item by container, value and id strings, compared case-insensitively by ordinal
 * rules so keys differing only in letter case match and hash alike, suiting dictionary or set use.
 * A copy constructor duplicates a key, and EqualsIgnoreItemId matches on container and value
 * alone.
 */
using System;

namespace Ellavan.Spa.Common.Core.Configurations
{
    public class HostItemKey : IEquatable<HostItemKey>
    {
        public HostItemKey()
        {
        }

        /// <summary>
        /// Copies all three properties; a null source throws rather than yielding an empty key.
        /// </summary>
        public HostItemKey(HostItemKey other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            ContainerId = other.ContainerId;
            ItemValue = other.ItemValue;
            ItemId = other.ItemId;
        }

        public string ContainerId { get; set; }

        public string ItemValue { get; set; }

        public string ItemId { get; set; }

        #region IEquatable Members

        public bool Equals(HostItemKey other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two null properties compare equal, so keys with matching unset fields are equal.
            return String.Equals(ContainerId, other.ContainerId, StringComparison.OrdinalIgnoreCase) &&
                   String.Equals(ItemValue, other.ItemValue, StringComparison.OrdinalIgnoreCase) &&
                   String.Equals(ItemId, other.ItemId, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type match is required, so a subclass instance never equals a base-class one
            // with the same properties.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((HostItemKey) obj);
        }

        public override int GetHashCode()
        {
            // Uses the same OrdinalIgnoreCase comparer as Equals so equal keys hash alike; a null
            // property contributes 0.
            return ((ContainerId != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(ContainerId) : 0)*397) ^
                   ((ItemValue != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(ItemValue) : 0)*397) ^
                   (ItemId != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(ItemId) : 0);
        }

        public override string ToString()
        {
            return "{ContainerId: " + ContainerId + ";ItemValue: " + ItemValue + ";ItemId: " + ItemId + "}";
        }

        /// <summary>
        /// Unlike Equals, other is not checked for null, so callers must pass a key.
        /// </summary>
        public bool EqualsIgnoreItemId(HostItemKey other)
        {
            return string.Equals(ContainerId, other.ContainerId, StringComparison.OrdinalIgnoreCase) && 
                string.Equals(ItemValue, other.ItemValue, StringComparison.OrdinalIgnoreCase);
        }
    }
}
