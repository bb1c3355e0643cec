// Written from its callers (DependentStatusUpdater): the assembly's internal collection helper,
// which the tree does not hold here. Same rule as the copies in other parts (011, 120, 153).
using System;
using System.Collections.Generic;

internal static class CollectionHelpers
{
    /// <summary>
    /// True when the list has items; a null list throws instead of counting as empty.
    /// </summary>
    internal static bool HasItems<T>(List<T> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException();
        }
        return list.Count != 0;
    }
}
