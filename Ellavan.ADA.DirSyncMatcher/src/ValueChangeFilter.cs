/*
 * Detail filter for one property, matched by full or short name, that accepts only details not
 * taken from events; a new PropertyOmitRule decides relevance on each call.
 */
using Ellavan.ADA.Common;
using System;

internal sealed class ValueChangeFilter : DetailsFilterBase
{
	public override bool MatchesDetails(ADChangeDetails details)
	{
		if (details.strPropName_Full.Equals(StringResources.GetString(-1000464916), StringComparison.OrdinalIgnoreCase) || details.strPropName.Equals(StringResources.GetString(-1000464916), StringComparison.OrdinalIgnoreCase))
		{
			return !details.bFromEvent;
		}
		return false;
	}

	protected override bool IsRelevant(ADChangeDetails adChange)
	{
		PropertyOmitRule rule = new PropertyOmitRule();
		ADChangeDetails details = adChange;
		return rule.MatchesDetails(details);
	}
}
