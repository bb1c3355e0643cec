/*
 * Detail filter for name-type properties, in which an Added change always counts as covering a
 * detail.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using System;

internal sealed class ExtendedDetailFilter : DetailsFilterBase
{
	/// <summary>
	/// Same test as DuplicateChangeRemover2.IsNameChangeDetail, except the full property name is
	/// also checked against both names.
	/// </summary>
	public override bool MatchesDetails(ADChangeDetails details)
	{
		if (details.strPropName.Equals(StringResources.GetString(-1000465989), StringComparison.OrdinalIgnoreCase) || details.strPropName.Equals(StringResources.GetString(-1000466035), StringComparison.OrdinalIgnoreCase) || details.strPropName_Full.Equals(StringResources.GetString(-1000465989), StringComparison.OrdinalIgnoreCase) || details.strPropName_Full.Equals(StringResources.GetString(-1000466035), StringComparison.OrdinalIgnoreCase))
		{
			if (details.bFromEvent && details.bShowOnlyPropName)
			{
				return details.strOmitDetail.Equals(StringResources.GetString(-1000465964), StringComparison.OrdinalIgnoreCase);
			}
		}
		return false;
	}

	/// <summary>
	/// A detail is relevant if it passes MatchesDetails or the event property matcher accepts it.
	/// </summary>
	protected override bool IsRelevant(ADChangeDetails details)
	{
		if (!MatchesDetails(details))
		{
			// A fresh EventPropertyMatcher is created on every call that MatchesDetails rejects.
			return new EventPropertyMatcher().MatchesDetails(details);
		}
		return true;
	}

	public override bool MatchesDetailsAgainst(ADChangeDetails details, ADChangeElem change)
	{
		// An Added peer covers any detail outright; other change types fall back to the base
		// comparison.
		if (change.ctChangeType == ChangeType.Added)
		{
			return true;
		}
		return base.MatchesDetailsAgainst(details, change);
	}
}
