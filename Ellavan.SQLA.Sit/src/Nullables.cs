/*
 * Comparers for nullable value types that treat null as an ordinary value: two nulls are equal and
 * hash to 0, and null sorts before every non-null value.
 */
using System;
using System.Collections.Generic;

internal sealed class NullableEqualityComparer<T> : IEqualityComparer<T?> where T : struct
{
    public bool Equals(T? x, T? y)
    {
        return (x.HasValue && y.HasValue)
                   ? x.Value.Equals(y.Value)
                   : !x.HasValue && !y.HasValue;
    }

    public int GetHashCode(T? x)
    {
        return x.HasValue ? x.Value.GetHashCode() : 0;
    }
}

internal sealed class NullableComparer<T> : IComparer<T?> where T : struct, IComparable<T>
{
    public int Compare(T? x, T? y)
    {
        if (x.HasValue && y.HasValue)
        {
            return x.Value.CompareTo(y.Value);
        }
        
        if (x.HasValue && !y.HasValue)
        {
            // A value ranks above null, so Compare(5, null) is 1 and Compare(null, 5) is -1, while
            // two nulls compare as 0.
            return 1;
        }
        
        if (!x.HasValue && y.HasValue)
        {
            return -1;
        }
        
        return 0;
    }
}
