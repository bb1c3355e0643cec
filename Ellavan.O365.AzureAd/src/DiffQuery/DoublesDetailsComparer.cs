/*
 * Compares two change details field by field with case-sensitive names. It mirrors the hashing
 * comparer in the Doubles namespace, which ignores case.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
	internal class DoublesDetailsComparer
	{
		/// <summary>
		/// Neither argument may be null, because members are read without a check.
		/// </summary>
		public bool Compare(AzureAdChangeDetail changeDetail1, AzureAdChangeDetail changeDetail2)
		{
			// XOR is true when exactly one name is null, which is a mismatch; two null names pass
			// to the next check.
			if ((changeDetail1.PropertyName == null) ^ (changeDetail2.PropertyName == null))
				return false;

			if (changeDetail1.PropertyName != null && 
				changeDetail2.PropertyName != null &&
				!changeDetail1.PropertyName.Equals(changeDetail2.PropertyName, StringComparison.Ordinal))
				return false;

			if ((changeDetail1.PropertyNameInternal == null) ^ (changeDetail2.PropertyNameInternal == null))
				return false;

			if (changeDetail1.PropertyNameInternal != null &&
				changeDetail2.PropertyNameInternal != null &&
				!changeDetail1.PropertyNameInternal.Equals(changeDetail2.PropertyNameInternal, StringComparison.Ordinal))
				return false;

			if (changeDetail1.PropertyType != changeDetail2.PropertyType)
				return false;

			// Equal counts make the positional indexing in CompareValues stay in range for items2.
			if (changeDetail1.CurrentValues.Count != changeDetail2.CurrentValues.Count)
				return false;

			if (changeDetail1.PreviousValues.Count != changeDetail2.PreviousValues.Count)
				return false;

			if (!CompareValues(changeDetail1.CurrentValues, changeDetail2.CurrentValues))
				return false;

			return CompareValues(changeDetail1.PreviousValues, changeDetail2.PreviousValues);
		}

		/// <summary>
		/// Order-sensitive: [a, b] and [b, a] are not equal.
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
	}
}
