/*
 * Sequence helpers: an eager ForEach for generic sequences, plus emptiness and string-match
 * checks. The two checks walk non-generic sequences by hand and dispose the enumerator whenever it
 * supports disposal.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.O365.Teams.Common.Utils.Extensions
{
  public static class EnumerableExtensions
  {
    public static void ForEach<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
    {
      // Runs immediately rather than deferred, and an exception from action stops the loop.
      foreach (var item in source)
        action(item);
    }

    public static bool IsEmpty(this IEnumerable source)
    {
      var enumerator = source.GetEnumerator();

      try
      {
        // Only the first MoveNext matters, since the loop returns at once.
        while (enumerator.MoveNext())
          return false;

        return true;
      }
      finally
      {
        // A non-generic IEnumerator is not IDisposable, but enumerators of generic collections may
        // be, so disposal depends on this cast.
        var disposable = enumerator as IDisposable;
        if (disposable != null)
          disposable.Dispose();
      }
    }

    public static bool Contains(this IEnumerable source, string value)
    {
      var enumerator = source.GetEnumerator();

      try
      {
        while (enumerator.MoveNext())
          if (enumerator.Current.ToString().Equals(value))
            return true;

        return false;
      }
      finally
      {
        var disposable = enumerator as IDisposable;
        if (disposable != null)
          disposable.Dispose();
      }
    }
  }
}
