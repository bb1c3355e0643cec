/*
 * Tests whether a list has any items, throwing ArgumentNullException instead of answering for
 * null.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ListUtil
{
    internal static bool HasElements<T>(List<T> list)
    {
        if (list == null)
            throw new System.ArgumentNullException();
        return list.Count != 0;
    }
}
