/*
 * List-only versions of FirstOrDefault and Any that throw ArgumentNullException on a null list;
 * FirstOrDefault returns default(T), such as null or 0, for an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ListHelper
{
    internal static T FirstOrDefault<T>(List<T> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException();
        }

        if (list.Count <= 0)
        {
            return default(T);
        }

        return list[0];
    }

    internal static bool Any<T>(List<T> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException();
        }

        return !(list.Count == 0);
    }
}
