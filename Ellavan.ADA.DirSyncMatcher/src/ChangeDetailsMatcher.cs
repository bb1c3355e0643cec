/*
 * Matches change details whose full or short property name equals one resource-defined name,
 * ignoring case, and that did not come from an event; relevance is decided by a new
 * ChangeDetailMatcher.
 */
using System;
using System.Text;
using Ellavan.ADA.Common;
using Ellavan.ADA.AuditDataModel;

internal sealed class ChangeDetailsMatcher : DetailsFilterBase
{
	public override bool MatchesDetails(ADChangeDetails details)
	{
		return (details.strPropName_Full.Equals(StringResources.GetString(-1000466849), StringComparison.OrdinalIgnoreCase) ||
				details.strPropName.Equals(StringResources.GetString(-1000466849), StringComparison.OrdinalIgnoreCase))
				 && !details.bFromEvent;
	}

	/// <summary>
	/// Relevance is decided by a ChangeDetailMatcher, not by this class's own
	/// MatchesDetails.
	/// </summary>
	protected override bool IsRelevant(ADChangeDetails details)
	{
		ChangeDetailMatcher changeDetailMatcher = new ChangeDetailMatcher();
		return changeDetailMatcher.MatchesDetails(details);
	}
}
