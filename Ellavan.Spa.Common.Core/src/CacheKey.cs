/*
 * Key for an item value within a container, compared without regard to case.
 */
using System;

namespace Ellavan.Spa.Common.Core
{
	internal class CacheKey
	{
		private string itemValue;

		private string containerId;

		public string ItemValue
		{
			get
			{
				return itemValue;
			}
			set
			{
				itemValue = value;
			}
		}

		public string ContainerId
		{
			get
			{
				return containerId;
			}
			set
			{
				containerId = value;
			}
		}

		public bool Equals(CacheKey obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// Both parts compare ordinally and ignore case, so "Abc"/"X" equals "ABC"/"x", and two
			// null parts count as equal.
			return string.Equals(ItemValue, obj.ItemValue, StringComparison.OrdinalIgnoreCase) && string.Equals(ContainerId, obj.ContainerId, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as CacheKey);
		}

		public override int GetHashCode()
		{
			// The hash uses the same case-insensitive comparer as Equals, so equal keys hash
			// alike. Null parts count as 0, and multiplying by 397 spreads ItemValue before the
			// XOR with ContainerId.
			int itemHash = ItemValue != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(ItemValue) : 0;
			int containerHash = ContainerId != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(ContainerId) : 0;
			return (itemHash * 397) ^ containerHash;
		}

		public override string ToString()
		{
			string[] parts = new string[5];
			parts[0] = global::e.ek(662713208);
			parts[1] = ContainerId;
			parts[2] = global::e.ek(662713184);
			parts[3] = ItemValue;
			parts[4] = global::e.ek(662713208);
			return string.Concat(parts);
		}
	}
}
