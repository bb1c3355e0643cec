/*
 * Matches an event-sourced detail whose full property name and omit detail both equal the resource
 * string that EventlessPropertyRule checks.
 */
using System;

using Ellavan.ADA.Common;

internal sealed class PropertyNameRule : DetailsFilterBase
{
	public override bool MatchesDetails(ADChangeDetails detail)
	{
		return detail.strPropName_Full.Equals(StringResources.GetString(-1000464958), StringComparison.OrdinalIgnoreCase)
			&&
			detail.bFromEvent
			&&
			detail.strOmitDetail.Equals(StringResources.GetString(-1000464958), StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Relevance covers both the event-sourced form matched here and the eventless form.
	/// </summary>
	protected override bool IsRelevant(ADChangeDetails detail)
	{
		if (MatchesDetails(detail))
		{
			return true;
		}

		var eventlessRule = new EventlessPropertyRule();
		return eventlessRule.MatchesDetails(detail);
	}
}
