/*
 * Reports whether a list has any items, and throws when given null.
 */
using System;
using System.Collections.Generic;

internal static class CollectionHelpers
{
  internal static bool HasItems<T>(List<T> list)
  {
    if (list == null)
    {
			throw new ArgumentNullException();
    }
		return list.Count != 0;
  }
}
