using System.Collections.Generic;

namespace Ellavan.Spa.Sit.Snapshot.Entity.Common
{
    /// <summary>
    /// Written from its callers (the common snapshot readers, which drop repeated transit principal
    /// rows with it): two rows are the same when they link the same transit id to the same
    /// principal.
    /// </summary>
    internal class TransitPrincipalComparer : IEqualityComparer<TransitPrincipal>
    {
        public bool Equals(TransitPrincipal x, TransitPrincipal y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.TransitId == y.TransitId && x.PrincipalId == y.PrincipalId;
        }

        public int GetHashCode(TransitPrincipal obj)
        {
            return (obj.TransitId * 397) ^ obj.PrincipalId;
        }
    }
}
