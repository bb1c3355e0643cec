using System;
using System.Collections.Generic;

internal sealed class ItemComparer : IComparer<AclEntry>
{
	public Int32 Compare(AclEntry x, AclEntry y)
	{
		// Sorts by class first, then by principal name within the same class.
		var cmp = x.GetClass().CompareTo(y.GetClass());

		return cmp == 0 ? x.GetPrincipal().GetName().CompareTo(y.GetPrincipal().GetName()) : cmp;
	}
}
