/*
 * Detail filter for one property, matched by short or full name, that accepts only details not
 * produced from events; relevance is delegated to PropertyNameChangeFilter.
 */
using Ellavan.ADA.Common;
using System;

internal sealed class PropNameChangeFilter : DetailsFilterBase
{
	public override bool MatchesDetails(ADChangeDetails details)
	{
		if (details.strPropName_Full.Equals(StringResources.GetString(-1000466910), StringComparison.OrdinalIgnoreCase) || details.strPropName.Equals(StringResources.GetString(-1000466910), StringComparison.OrdinalIgnoreCase))
		{
			return !details.bFromEvent;
		}
		return false;
	}

	protected override bool IsRelevant(ADChangeDetails adChange)
	{
		PropertyNameChangeFilter filter = new PropertyNameChangeFilter();
		ADChangeDetails details = adChange;
		return filter.MatchesDetails(details);
	}
}
