/*
 * Matches an event-sourced detail that is shown by property name only and whose full name and omit
 * detail equal one resource string. Relevance is delegated to ValueChangeFilter.
 */
using System;

using Ellavan.ADA.Common;

internal sealed class PropertyOmitRule : DetailsFilterBase
{
	public override bool MatchesDetails(ADChangeDetails detail)
	{
		return detail.strPropName_Full.Equals(StringResources.GetString(-1000464916), StringComparison.OrdinalIgnoreCase)
			&&
			detail.bFromEvent
			&&
			detail.bShowOnlyPropName
			&&
			detail.strOmitDetail.Equals(StringResources.GetString(-1000464916), StringComparison.OrdinalIgnoreCase);
	}

	protected override bool IsRelevant(ADChangeDetails detail)
	{
		var valueFilter = new ValueChangeFilter();
		return valueFilter.MatchesDetails(detail);
	}
}
