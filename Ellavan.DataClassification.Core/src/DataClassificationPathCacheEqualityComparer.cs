/*
 * Treats two path cache entries as equal when their type and raw type match and their paths match
 * ignoring case, for use as a hash set comparer.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    public class DataClassificationPathCacheEqualityComparer : IEqualityComparer<DataClassificationPathCache>
    {
        public bool Equals(DataClassificationPathCache x, DataClassificationPathCache y)
        {
            // A null on either side makes the pair unequal, even when both are null.
            if (x == null || y == null)
                return false;
            return x.Type.Equals(y.Type)
                && x.Path.Equals(y.Path, StringComparison.OrdinalIgnoreCase)
                && x.RawType.Equals(y.RawType);
        }

        public int GetHashCode(DataClassificationPathCache obj)
        {
            // The path is hashed case-insensitively, so entries that Equals treats as equal, such
            // as differently cased paths, get the same hash.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Path)
                   ^ obj.Type.GetHashCode()
                   ^ obj.RawType.GetHashCode();
        }
    }
}
