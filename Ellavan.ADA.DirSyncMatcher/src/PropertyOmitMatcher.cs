/*
 * Matches an event-sourced change that shows only its property name and whose full property name
 * and omit detail both equal one resource string, ignoring case; failing that, IsRelevant asks
 * NonEventPropertyFilter.
 */
using System;

using Ellavan.ADA.Common;

sealed class PropertyOmitMatcher : DetailsFilterBase
{
	public override bool MatchesDetails(ADChangeDetails Change)
	{
		if (Change.strPropName_Full.Equals(StringResources.GetString(-1000464900), StringComparison.OrdinalIgnoreCase) &&
			Change.bFromEvent &&
			Change.bShowOnlyPropName
			&& Change.strOmitDetail.Equals(StringResources.GetString(-1000464900), StringComparison.OrdinalIgnoreCase))
			return true;
		return false;
	}

	protected override bool IsRelevant(ADChangeDetails Change)
	{
		if (MatchesDetails(Change))
			return true;
		NonEventPropertyFilter _helper = new NonEventPropertyFilter();

		return _helper.MatchesDetails(Change);
	}
}
