/*
 * Treats two version details as duplicates when they name the same policy and carry equal
 * versions, ignoring the attached change record.
 */
using Ellavan.ADA.Common;
using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    // ReSharper disable ArrangeThisQualifier

    /// <summary>
    /// PolicyVersionIdEqualityComparer
    /// </summary>
    class PolicyVersionIdEqualityComparer : IEqualityComparer<PolicyVersionDetail>
    {
        #region Implementation of IEqualityComparer<in PolicyVersionDetail>

        public bool Equals(PolicyVersionDetail x, PolicyVersionDetail y)
        {
            return x.PolicyId.Equals(y.PolicyId) && x.Version.Equals(y.Version);
        }
        public int GetHashCode(PolicyVersionDetail obj)
        {
            // XORs the hashes of the same two fields that Equals compares, so the Change record
            // plays no part in grouping.
            return obj.PolicyId.GetHashCode() ^ obj.Version.GetHashCode();
        }

        #endregion
    }
    // ReSharper restore ArrangeThisQualifier
}
