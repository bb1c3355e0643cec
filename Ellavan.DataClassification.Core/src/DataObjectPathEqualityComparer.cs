using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Two data objects are the same when their paths (PageUrl) match, ignoring case.
    /// </summary>
    public class DataObjectPathEqualityComparer : IEqualityComparer<DataClassificationObject>
    {
        public bool Equals(DataClassificationObject x, DataClassificationObject y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return string.Equals(x.PageUrl, y.PageUrl, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(DataClassificationObject obj)
            => obj?.PageUrl == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.PageUrl);
    }
}
