/*
 * Compares SharePoint groups by their integer Id alone, so two different instances with the same
 * Id count as one group in hashed collections, and null equals only null.
 */
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor
{
    internal class SPGroupEqualityComparer : IEqualityComparer<SharePointGroup>
    {
        #region IEqualityComparer<SharePointGroup> Members

        public bool Equals(SharePointGroup x, SharePointGroup y)
        {
            // Casting to object makes these null checks plain reference comparisons, so no ==
            // operator defined on SharePointGroup is used.
            if((object)x == null)
            {
                if((object)y == null)
                {
                    return true;
                }
                return false;
            }
            if((object)y == null)
            {
                return false;
            }
            return x.Id == y.Id;
        }

        public int GetHashCode(SharePointGroup obj)
        {
            if (obj == null)
            {
                // Null hashes to 0, which keeps null consistent with its own equality.
                return 0;
            }
            return obj.Id;
        }
        #endregion
    }
}
