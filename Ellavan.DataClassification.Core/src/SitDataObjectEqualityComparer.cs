using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    internal class SitDataObjectEqualityComparer : IEqualityComparer<SitDataObject>
    {
        public bool Equals(SitDataObject x, SitDataObject y)
        {
            // A null on either side compares unequal, even when both are null.
            if (x == null || y == null)
            {
                return false;
            }

            // The path compares case-insensitively here and hashes case-insensitively below, so
            // paths differing only in case hash alike.
            return x.Index.Equals(y.Index) && x.ObjectPath.Equals(y.ObjectPath, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(SitDataObject x)
        {
            return x.Index.GetHashCode() ^ StringComparer.OrdinalIgnoreCase.GetHashCode(x.ObjectPath);
        }
    }
}
