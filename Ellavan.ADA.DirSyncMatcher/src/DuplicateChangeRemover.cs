/*
 * Decides whether a change's user-property details duplicate a name change that another change
 * records for the same object at the same instant. Matches only checks whether such a detail
 * exists. MatchesAgainst removes the duplicated details from the change itself and reports whether
 * any details remain.
 */
using System;
using System.Collections.Generic;

using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;

internal sealed class DuplicateChangeRemover : IChangeFilter
{
	public bool Matches(ADChangeElem filteredChange)
	{
		foreach (ADChangeDetails change in filteredChange.arrDetails)
		{
			if (DuplicateChangeRemover.IsUserPropertyChange(change))
			{
				return true;
			}
		}
		return false;
	}

	public static bool IsUserPropertyChange(ADChangeDetails detail)
	{
		return detail.strPropName.Equals(
					 StringResources.GetString(-1000465964), StringComparison.OrdinalIgnoreCase)
			   &&
			   detail.bFromEvent == false;
	}

	public bool MatchesAgainst(ADChangeElem filteredChange, IEnumerable<ADChangeElem> adChanges)
	{
		bool filtered = false;
		List<ADChangeElem> candidates = new List<ADChangeElem>();

		foreach (var change in adChanges)
		{
			// Candidates must share the object GUID, ignoring case, and the exact UTC time. The
			// account check depends only on filteredChange, so it admits either all of them or
			// none.
			if (filteredChange.strObjectGuid.Equals(change.strObjectGuid, StringComparison.OrdinalIgnoreCase) &&
			(filteredChange.when.ToUniversalTime() == change.when.ToUniversalTime()) &&
			!_accountSetComparer.CompareConditions(filteredChange.hWhoChanged))
			{
				candidates.Add(change);
			}
		}

		List<ADChangeDetails> detailsToDelete = new List<ADChangeDetails>();
		foreach (ADChangeDetails detail in filteredChange.arrDetails)
		{
			if (IsUserPropertyChange(detail))
			{
				foreach (var anotherChange in candidates)
				{
					if (RemoveDuplicateDetails(detail, anotherChange))
					{
						detailsToDelete.Add(detail);
					}
				}
			}
		}
		// Details are removed after the scan because arrDetails cannot be changed while it is
		// being enumerated.
		foreach (var detail in detailsToDelete)
		{
			filteredChange.arrDetails.Remove(detail);
		}

		// This is also true when the change had no details to begin with.
		if (filteredChange.arrDetails.Count == 0)
		{
			filtered = true;
		}

		return filtered;
	}

	/// <summary>
	/// The result depends only on anotherChange: it is true when that change is a modification
	/// carrying a name-change detail.
	/// </summary>
	public bool RemoveDuplicateDetails(ADChangeDetails filteredChange, ADChangeElem anotherChange)
	{
		bool removeChangeDetail = false;
		if (anotherChange.ctChangeType == ChangeType.Modified)
		{
			foreach (ADChangeDetails propWithLink in anotherChange.arrDetails)
			{
				if (DuplicateChangeRemover2.IsNameChangeDetail(propWithLink))
				{
					removeChangeDetail = true;
					break;
				}
			}
		}
		return removeChangeDetail;
	}

	private readonly IChangeAccountsComparer _accountSetComparer = new EmptyConditionsComparer();
}
