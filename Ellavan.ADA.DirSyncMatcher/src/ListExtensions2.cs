/*
 * Adds HasItems to List<T>, true when the list has any element; a null list throws
 * ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[
	StructLayout(
	LayoutKind.Auto, CharSet = CharSet.Auto)
]
internal static class ListExtensions2
{
	internal static bool HasItems<T>(this List<T> list)
	{
		if (list == null)
			throw new ArgumentNullException();

		return list.Count != 0;
	}
}
