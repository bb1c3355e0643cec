/*
 * Extension that reports whether a List<T> holds any items, throwing on null.
 */
using System;
using System.Runtime.CompilerServices;

internal static class CollectionHelper
{
    internal static bool HasItems<T>(this System.Collections.Generic.List<T> this_)
    {
        if (this_ == null)
        {
            throw new ArgumentNullException();
        }
        return this_.Count != 0;
    }
}
