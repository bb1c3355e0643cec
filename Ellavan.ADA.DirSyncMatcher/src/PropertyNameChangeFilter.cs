/*
 * Matches event-sourced change details shown by property name only, whose full property name and
 * omit detail both equal one resource-defined name, ignoring case. A detail is relevant if this
 * matcher or a PropNameChangeFilter accepts it, and removed change elements always match.
 */
using System;
using System.Text;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;

internal sealed class PropertyNameChangeFilter : DetailsFilterBase
{
	public override bool MatchesDetails(ADChangeDetails details)
	{
		return details.strPropName_Full.Equals(StringResources.GetString(-1000466910), StringComparison.OrdinalIgnoreCase) &&
				details.bFromEvent
				 && details.bShowOnlyPropName &&
				details.strOmitDetail.Equals(StringResources.GetString(-1000466910), StringComparison.OrdinalIgnoreCase);
	}

	protected override bool IsRelevant(ADChangeDetails details)
	{
		if (MatchesDetails(details))
			return true;

		PropNameChangeFilter one = new PropNameChangeFilter();

		return one.MatchesDetails(details);
	}

	public override bool MatchesDetailsAgainst(ADChangeDetails details, ADChangeElem elem)
	{
		if (elem.ctChangeType == ChangeType.Removed)
			return true;
		return base.MatchesDetailsAgainst(details, elem);
	}
}
