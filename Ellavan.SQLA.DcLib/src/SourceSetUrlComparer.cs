/*
 * Treats source sets as equal when their UrlStartPath values match ignoring case under the
 * invariant culture, and hashes them the same way so that hashed collections agree with Equals.
 */
using System;
using System.Collections.Generic;

internal sealed class SourceSetUrlComparer : IEqualityComparer<Ellavan.Common.DcLib.Ixdevo.SourceSet>
{
  public static readonly SourceSetUrlComparer Instance = new SourceSetUrlComparer();

  public bool Equals(Ellavan.Common.DcLib.Ixdevo.SourceSet x, Ellavan.Common.DcLib.Ixdevo.SourceSet y)
  {
    return StringComparer.InvariantCultureIgnoreCase.Equals(x.UrlStartPath, y.UrlStartPath);
  }
  public int GetHashCode(Ellavan.Common.DcLib.Ixdevo.SourceSet obj)
  {
    return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.UrlStartPath);
  }
}
