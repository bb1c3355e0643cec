using System;
using System.Collections.Generic;

internal sealed class ItemComparer : IComparer<AclEntry>
{
	public Int32 Compare(AclEntry x, AclEntry y)
	{
		// Sorts by principal, so a binary search finds the entry of the same principal (the
		// importer keeps its rule lists in this order).
		return x.GetPrincipalId().CompareTo(y.GetPrincipalId());
	}
}
