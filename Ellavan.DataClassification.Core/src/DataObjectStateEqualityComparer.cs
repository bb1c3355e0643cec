using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Two data objects are the same when they stand for the same page (PageId).
    /// </summary>
    internal class DataObjectStateEqualityComparer : IEqualityComparer<DataClassificationObject>
    {
        public bool Equals(DataClassificationObject x, DataClassificationObject y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.PageId == y.PageId;
        }

        public int GetHashCode(DataClassificationObject x) => x.PageId.GetHashCode();
    }
}
