/*
 * Reports whether a list has any element; a null list is treated as a caller error and throws
 * ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class CollectionHelper
{
    internal static bool HasItems<T>(List<T> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException();
        }

        return !(list.Count == 0);
    }
}
