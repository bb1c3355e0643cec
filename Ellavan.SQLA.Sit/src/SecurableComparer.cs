/*
 * Treats two securable targets as equal when both their permission class and their subclass match,
 * with subclasses compared through a nullable-aware comparer.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Upload.Importer.Permissions;
using System.Collections.Generic;

internal sealed class SecurableComparer : IEqualityComparer<SecurableTarget>
{
  private static readonly NullableEqualityComparer<SecurableSubClasses> SubclassComparer = new NullableEqualityComparer<SecurableSubClasses>();

  public bool Equals(SecurableTarget x, SecurableTarget y)
  {
    if (x.GetPermissionClass() != y.GetPermissionClass())
      return false;
    return SecurableComparer.SubclassComparer.Equals(x.GetSubClass(), y.GetSubClass());
  }

  public int GetHashCode(SecurableTarget obj)
  {
    // XOR of the two parts' hashes keeps equal targets on equal hashes, since Equals compares
    // exactly these two parts.
    return obj.GetPermissionClass().GetHashCode() ^ SecurableComparer.SubclassComparer.GetHashCode(obj.GetSubClass());
  }
}
