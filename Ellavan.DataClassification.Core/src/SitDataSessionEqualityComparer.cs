/*
 * Treats two session statuses as equal only when both Identity and Time match, so SitStatusReader
 * counts a session with a changed Time as new.
 */
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    internal class SitDataSessionEqualityComparer : IEqualityComparer<SitSessionStatus>
    {
        public bool Equals(SitSessionStatus x, SitSessionStatus y)
        {
            return x.Identity.Equals(y.Identity) && x.Time.Equals(y.Time);
        }

        public int GetHashCode(SitSessionStatus x)
        {
            return x.Identity.GetHashCode() ^ x.Time.GetHashCode();
        }
    }
}
