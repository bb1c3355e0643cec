/*
 * Matches a property detail, by full or short name, that did not come from an event. Relevance is
 * decided by PropertyNameRule, whose own relevance check falls back to this rule's match.
 */
using System;

using Ellavan.ADA.Common;

internal sealed class EventlessPropertyRule : DetailsFilterBase
{
	public override bool MatchesDetails(ADChangeDetails detail)
	{
		return (detail.strPropName_Full.Equals(StringResources.GetString(-1000464958), StringComparison.OrdinalIgnoreCase)
				||
				detail.strPropName.Equals(StringResources.GetString(-1000464958), StringComparison.OrdinalIgnoreCase))
			&&
			!detail.bFromEvent;
	}

	protected override bool IsRelevant(ADChangeDetails detail)
	{
		var nameRule = new PropertyNameRule();
		return nameRule.MatchesDetails(detail);
	}
}
