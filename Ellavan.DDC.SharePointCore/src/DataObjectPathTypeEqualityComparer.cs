using System.Collections.Generic;
using Ellavan.DataClassification;

/// <summary>
/// Two data objects are the same when their page URL and raw type match.
/// </summary>
internal sealed class DataObjectPathTypeEqualityComparer : IEqualityComparer<DataClassificationObject>
{
  public bool Equals(DataClassificationObject x, DataClassificationObject y)
  {
    if (x == null || y == null)
      return ReferenceEquals(x, y);
    return x.RawType == y.RawType && string.Equals(x.PageUrl, y.PageUrl);
  }

  public int GetHashCode(DataClassificationObject obj)
  {
    if (obj == null)
      return 0;
    return (obj.PageUrl ?? string.Empty).GetHashCode() ^ obj.RawType;
  }
}
