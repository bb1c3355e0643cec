/*
 * Equality for change details. Two details are equal when their property name and internal name
 * match ignoring case and their current and previous value lists have the same lengths with
 * pairwise equal values, in order, under AzureAdValueComparer.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.AzureAdAuditDataModel;

internal class ChangeDetailComparer : EqualityComparer<AzureAdChangeDetail>
{
	private readonly AzureAdValueComparer _azureAdValueEqualityComparer = new AzureAdValueComparer();

	public ChangeDetailComparer()
	{
	}

	public override bool Equals(AzureAdChangeDetail x, AzureAdChangeDetail y)
	{
		if (ReferenceEquals(x, y))
			return true;

		if (ReferenceEquals(x, null))
			return false;

		if (ReferenceEquals(y, null))
			return false;

		if (!ComparePropertyName(x, y))
			return false;

		if (!PropertyNamesInternalEquals(x, y))
			return false;

		// The count checks must run first, because CompareValues indexes y1 using the length of
		// x1.
		if (x.CurrentValues.Count != y.CurrentValues.Count)
			return false;

		if (x.PreviousValues.Count != y.PreviousValues.Count)
			return false;

		if (!CompareValues(x.CurrentValues, y.CurrentValues))
			return false;

		return CompareValues(x.PreviousValues, y.PreviousValues);
	}

	/// <summary>
	/// The comparison is position by position, so the same values in a different order are unequal.
	/// </summary>
	private bool CompareValues(IList<AzureAdValue> x1, IList<AzureAdValue> y1)
	{
		for (var i = 0; i < x1.Count; i++)
		{
			if (!_azureAdValueEqualityComparer.Equals(x1[i], y1[i]))
				return false;
		}

		return true;
	}

	protected virtual bool ComparePropertyName(AzureAdChangeDetail x, AzureAdChangeDetail y)
	{
		return string.Compare(x.PropertyName, y.PropertyName, StringComparison.OrdinalIgnoreCase) == 0;
	}

	protected virtual bool PropertyNamesInternalEquals(AzureAdChangeDetail x, AzureAdChangeDetail y)
	{
		return string.Compare(x.PropertyNameInternal, y.PropertyNameInternal, StringComparison.OrdinalIgnoreCase) == 0;
	}

	/// <summary>
	/// XORs the case-insensitive name hashes with each value's hash. XOR ignores order, so
	/// reordered lists collide, which is still consistent with Equals.
	/// </summary>
	public override int GetHashCode(AzureAdChangeDetail obj)
	{
		if (ReferenceEquals(obj, null))
			return 0;

		var hashCode = 0;

		if (obj.PropertyName != null) hashCode = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.PropertyName);
		if (obj.PropertyNameInternal != null) hashCode = hashCode ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.PropertyNameInternal);

		foreach (var detailValue in obj.PreviousValues)
		{
			hashCode = hashCode ^ _azureAdValueEqualityComparer.GetHashCode(detailValue);
		}

		foreach (var detailValue in obj.CurrentValues)
		{
			hashCode = hashCode ^ _azureAdValueEqualityComparer.GetHashCode(detailValue);
		}

		return hashCode;
	}
}
