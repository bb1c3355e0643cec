/*
 * Matches a change not from an event whose full or short property name equals one resource string,
 * ignoring case; IsRelevant skips that test and asks ExtendedDetailFilter alone.
 */
using System;

using Ellavan.ADA.Common;

sealed class EventPropertyMatcher : DetailsFilterBase
{
	public override bool MatchesDetails(ADChangeDetails Change)
	{
		if (Change.strPropName_Full.Equals(StringResources.GetString(-1000465964), StringComparison.OrdinalIgnoreCase) ||
			Change.strPropName.Equals(StringResources.GetString(-1000465964), StringComparison.OrdinalIgnoreCase))
			return !Change.bFromEvent;

		return false;
	}

	protected override bool IsRelevant(ADChangeDetails Change)
	{
		ExtendedDetailFilter _helper = new ExtendedDetailFilter();
		return _helper.MatchesDetails(Change);
	}
}
