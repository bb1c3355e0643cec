/*
 * Removes name-change details from a change when another change to the same object at the same
 * instant already explains them. Matches selects changes carrying at least one such detail.
 * MatchesAgainst gathers peers with an equal object GUID and equal UTC time, then strips each name
 * detail that a peer covers. A peer covers a detail if it is Added, or Modified with a
 * user-property detail. It reports true once no details remain.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;
using System;
using System.Collections.Generic;

internal sealed class DuplicateChangeRemover2 : IChangeFilter
{
	/// <summary>
	/// Peers are collected only when this comparer returns false for the change's own who-changed
	/// value.
	/// </summary>
	private readonly IChangeAccountsComparer _accountsComparer = new EmptyConditionsComparer();

	public bool Matches(ADChangeElem change)
	{
		bool result = false;
		foreach (ADChangeDetails array in change.arrDetails)
		{
			if (IsNameChangeDetail(array))
			{
				result = true;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Requires one of two name-type properties, a detail that came from an event and shows only
	/// the property name, and a specific omit-detail value.
	/// </summary>
	public static bool IsNameChangeDetail(ADChangeDetails details)
	{
		if (details.strPropName.Equals(StringResources.GetString(-1000465989), StringComparison.OrdinalIgnoreCase) || details.strPropName.Equals(StringResources.GetString(-1000466035), StringComparison.OrdinalIgnoreCase))
		{
			if (details.bFromEvent && details.bShowOnlyPropName)
			{
				return details.strOmitDetail.Equals(StringResources.GetString(-1000465964), StringComparison.OrdinalIgnoreCase);
			}
		}
		return false;
	}

	public bool MatchesAgainst(ADChangeElem change, IEnumerable<ADChangeElem> others)
	{
		bool result = false;
		List<ADChangeElem> list = new List<ADChangeElem>();
		foreach (ADChangeElem other in others)
		{
			if (change.strObjectGuid.Equals(other.strObjectGuid, StringComparison.OrdinalIgnoreCase) && !(change.when.ToUniversalTime() != other.when.ToUniversalTime()) && !_accountsComparer.CompareConditions(change.hWhoChanged))
			{
				list.Add(other);
			}
		}
		List<ADChangeDetails> duplicateDetails = new List<ADChangeDetails>();
		foreach (ADChangeDetails arrDetail in change.arrDetails)
		{
			if (IsNameChangeDetail(arrDetail))
			{
				foreach (ADChangeElem item in list)
				{
					if (MatchesChangeType(arrDetail, item))
					{
						duplicateDetails.Add(arrDetail);
					}
				}
			}
		}
		// Removal runs after the scan, so arrDetails is not altered while it is being enumerated.
		foreach (ADChangeDetails duplicateDetail in duplicateDetails)
		{
			change.arrDetails.Remove(duplicateDetail);
		}
		if (change.arrDetails.Count == 0)
		{
			result = true;
		}
		return result;
	}

	public bool MatchesChangeType(ADChangeDetails details, ADChangeElem other)
	{
		bool result = false;
		if (other.ctChangeType == ChangeType.Added)
		{
			result = true;
		}
		else if (other.ctChangeType == ChangeType.Modified)
		{
			foreach (ADChangeDetails array in other.arrDetails)
			{
				if (DuplicateChangeRemover.IsUserPropertyChange(array))
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}
}
