/*
 * Equality means the same reference, while hashing still uses each object's own GetHashCode.
 */
using System.Collections.Generic;

internal sealed class IdentityComparer<T> : IEqualityComparer<T>
{
    public bool Equals(T x, T y)
    {
        return (object)x == (object)y;
    }

    public int GetHashCode(T obj)
    {
        return obj.GetHashCode();
    }
}
