/*
 * Orders group policy object changes by PolicyId alone, the key the synchronizer searches on; a
 * null argument on either side throws.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.GroupPolicy
{
    #region GroupPolicyIdComparer

    class GroupPolicyIdComparer : IComparer<GroupPolicyObjectChange>
    {
        #region IComparer<GroupPolicyObjectChange> Members

        public int Compare( GroupPolicyObjectChange x, GroupPolicyObjectChange y )
        {
            return x.PolicyId.CompareTo( y.PolicyId ); 
        }

        #endregion
    }

    #endregion
}
