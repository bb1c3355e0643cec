/*
 * Treats access checks as equal when their GetName values match ignoring case; hashing uses the
 * same ordinal rule.
 */
using System;
using System.Collections.Generic;

internal sealed class CaseInsensitiveNameComparer : IEqualityComparer<AccessCheckBase>
{
  public bool Equals(AccessCheckBase left, AccessCheckBase right)
  {
    return StringComparer.OrdinalIgnoreCase.Equals(left.GetName(), right.GetName());
  }

  public int GetHashCode(AccessCheckBase value)
  {
    return StringComparer.OrdinalIgnoreCase.GetHashCode(value.GetName());
  }
}
