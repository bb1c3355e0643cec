/*
 * Content equality for change details, used as the hashing comparer of DoubleCompareResult's set.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.Doubles
{
	internal class AzureAdChangeDetailsEqualityComparer : EqualityComparer<AzureAdChangeDetail>
	{
		public override bool Equals(AzureAdChangeDetail x, AzureAdChangeDetail y)
		{
			if (x == y)
				return true;
			if (x == null || y == null)
				return false;

			// Names compare case-insensitively, and two null names count as equal.
			if (String.Compare(x.PropertyName, y.PropertyName, StringComparison.OrdinalIgnoreCase) != 0)
				return false;

			if (String.Compare(x.PropertyNameInternal, y.PropertyNameInternal, StringComparison.OrdinalIgnoreCase) != 0)
				return false;

			if (x.PropertyType != y.PropertyType)
				return false;

			// The count checks come first, so CompareValues can index items2 by items1's positions
			// without going out of range.
			if (x.CurrentValues.Count != y.CurrentValues.Count)
				return false;

			if (x.PreviousValues.Count != y.PreviousValues.Count)
				return false;

			if (!CompareValues(x.CurrentValues, y.CurrentValues))
				return false;

			return CompareValues(x.PreviousValues, y.PreviousValues);
		}

		/// <summary>
		/// Values must match position by position, so the same values in a different order are not
		/// equal.
		/// </summary>
		private static bool CompareValues(IList<AzureAdValue> items1, IList<AzureAdValue> items2)
		{
			for (var i = 0; i < items1.Count; i++)
			{
				if (!items1[i].Equals(items2[i]))
					return false;
			}

			return true;
		}

		/// <summary>
		/// XOR combines the hashes, so ordering does not affect the hash. Equal details therefore
		/// hash alike even though Equals is order-sensitive. The names hash case-insensitively to
		/// match Equals, and null names contribute nothing.
		/// </summary>
		public override int GetHashCode(AzureAdChangeDetail obj)
		{
			if (obj == null)
				return 0;

			var hashCode = 0;

			if (obj.PropertyName != null)
				hashCode = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.PropertyName);
			if (obj.PropertyNameInternal != null)
				hashCode ^= StringComparer.OrdinalIgnoreCase.GetHashCode(obj.PropertyNameInternal);

			hashCode ^= obj.PropertyType.GetHashCode();

			foreach (var value in obj.PreviousValues)
				hashCode ^= value.GetHashCode();
			foreach (var value in obj.CurrentValues)
				hashCode ^= value.GetHashCode();

			return hashCode;
		}
	}
}
