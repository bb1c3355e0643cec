/*
 * Compares NullableKey values by converting each to a nullable T and using one shared
 * NullableEqualityComparer for both equality and hashing.
 */
using System;
using System.Collections.Generic;

internal sealed class NullableKeyComparer<T> : IEqualityComparer<NullableKey<T>> where T : struct
{
  private static readonly NullableEqualityComparer<T> comparer = new NullableEqualityComparer<T>();

  public bool Equals(NullableKey<T> left, NullableKey<T> right)
  {
    return comparer.Equals((T?)left, (T?)right);
  }

  public int GetHashCode(NullableKey<T> value)
  {
    return comparer.GetHashCode((T?)value);
  }
}
