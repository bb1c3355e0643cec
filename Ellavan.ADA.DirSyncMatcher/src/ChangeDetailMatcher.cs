/*
 * Matches a change that came from an event, shows only its property name, and whose full property
 * name and omit detail both equal one resource string, ignoring case; otherwise IsRelevant defers
 * to ChangeDetailsMatcher.
 */
using System;

using Ellavan.ADA.Common;

sealed class ChangeDetailMatcher : DetailsFilterBase
{
	public override bool MatchesDetails(ADChangeDetails Change)
	{
		if (Change.strPropName_Full.Equals(StringResources.GetString(-1000466849), StringComparison.OrdinalIgnoreCase) &&
			Change.bFromEvent &&
			Change.bShowOnlyPropName
			&& Change.strOmitDetail.Equals(StringResources.GetString(-1000466849), StringComparison.OrdinalIgnoreCase))
			return true;
		return false;
	}

	protected override bool IsRelevant(ADChangeDetails Change)
	{
		if (MatchesDetails(Change))
			return true;
		ChangeDetailsMatcher _helper = new ChangeDetailsMatcher();

		return _helper.MatchesDetails(Change);
	}
}
