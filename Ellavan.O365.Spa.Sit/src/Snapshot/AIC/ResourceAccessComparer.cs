// Written from its caller (AicDataProvider drops repeated access rows with it before upload): two
// rows are the same when they give the same trustee the same rights on the same resource.
using System;
using System.Collections.Generic;
using Ellavan.Common.SitLib.Upload.DataBase.Aic;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC
{
    internal class ResourceAccessComparer : IEqualityComparer<AicResourceAccess>
    {
        public bool Equals(AicResourceAccess x, AicResourceAccess y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return string.Equals(x.Resource?.Type, y.Resource?.Type, StringComparison.OrdinalIgnoreCase)
                && string.Equals(x.Resource?.Path, y.Resource?.Path, StringComparison.OrdinalIgnoreCase)
                && string.Equals(x.Trustee?.ObjectSid, y.Trustee?.ObjectSid, StringComparison.OrdinalIgnoreCase)
                && x.Rights?.Allow == y.Rights?.Allow
                && x.Rights?.Deny == y.Rights?.Deny;
        }

        public int GetHashCode(AicResourceAccess obj)
        {
            unchecked
            {
                int hash = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Resource?.Path ?? string.Empty);
                hash = hash * 31 + StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Trustee?.ObjectSid ?? string.Empty);
                return hash * 31 + (obj.Rights?.Allow ?? 0);
            }
        }
    }
}
