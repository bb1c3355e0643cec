/*
 * Treats two changes as the same when they share the object GUID, compared ignoring case, and the
 * change type.
 */
using System;

using Ellavan.ADA.Common;

internal sealed partial class ObjectGuidChangeRule : TimeWindowChangeMatcher
{
	protected override bool IsSameChange(ADChangeElem change, ADChangeElem otherChange)
	{
		return change.strObjectGuid.Equals(otherChange.strObjectGuid, StringComparison.OrdinalIgnoreCase)
			&&
			change.ctChangeType == otherChange.ctChangeType;
	}
}
