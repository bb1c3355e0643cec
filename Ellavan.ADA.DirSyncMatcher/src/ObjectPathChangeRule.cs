/*
 * Treats two changes as the same when they share the object path, compared ignoring case, and the
 * change type.
 */
using System;

using Ellavan.ADA.Common;

internal sealed partial class ObjectPathChangeRule : TimeWindowChangeMatcher
{
	protected override bool IsSameChange(ADChangeElem change, ADChangeElem otherChange)
	{
		return change.strObjectPath.Equals(otherChange.strObjectPath, StringComparison.OrdinalIgnoreCase)
			&&
			change.ctChangeType == otherChange.ctChangeType;
	}
}
