using System;
using System.Collections.Generic;

internal static class CollectionExtensions
{
  /// <summary>
  /// Throws on null rather than treating a null list as empty.
  /// </summary>
  internal static bool IsNotEmpty<T>(List<T> x)
  {
    List<T> objList = x;
    if (objList == null)
      throw new ArgumentNullException();
    List<T> objList1 = x;
    bool hasItems = objList1.Count != 0;
    return hasItems;
  }
}
