/*
 * Makes two change details compare equal only when both of their names appear in a set of excluded
 * names, checking internal names and display names separately.
 */
using Ellavan.O365.AzureAdAuditDataModel;
using System;
using System.Collections.Generic;

internal sealed class PropertyNameComparer : ChangeDetailComparer
{
	private readonly HashSet<string> excludeChangesType;

	/// <summary>
	/// Names match case-insensitively with ordinal rules, so "Foo" and "FOO" are one entry and
	/// duplicate arguments collapse.
	/// </summary>
	internal PropertyNameComparer(params string[] excludeChangesType)
	{
		this.excludeChangesType = new HashSet<string>(excludeChangesType, StringComparer.OrdinalIgnoreCase);
	}

	protected override bool PropertyNamesInternalEquals(AzureAdChangeDetail propertyToEvaluate, AzureAdChangeDetail propertyFilterList)
	{
		// The two names don't have to be equal: if "A" and "B" are both in the set, details named
		// "A" and "B" match.
		return excludeChangesType.Contains(propertyToEvaluate.PropertyNameInternal) && excludeChangesType.Contains(propertyFilterList.PropertyNameInternal);
	}

	protected override bool ComparePropertyName(AzureAdChangeDetail propertyToEvaluate, AzureAdChangeDetail propertyFilterList)
	{
		return excludeChangesType.Contains(propertyToEvaluate.PropertyName) && excludeChangesType.Contains(propertyFilterList.PropertyName);
	}
}
