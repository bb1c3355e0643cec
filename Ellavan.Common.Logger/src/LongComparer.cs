/*
 * Orders longs by the sign of their difference, returning -1, 0 or 1.
 */
using System;
using System.Collections.Generic;

internal sealed class LongComparer : IComparer<long>
{
	public int Compare(long x, long y)
	{
		return Math.Sign(x - y);
	}
}
