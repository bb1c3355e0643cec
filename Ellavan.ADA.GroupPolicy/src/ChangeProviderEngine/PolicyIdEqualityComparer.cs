using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    // ReSharper disable ArrangeThisQualifier
    /// <summary>
    /// PolicyIdEqualityComparer
    /// </summary>
    class PolicyIdEqualityComparer : IEqualityComparer<ADChangeElem>
    {
        private readonly ChangeType[] _comparableChangeTypes = new[] { ChangeType.Added, ChangeType.Modified };
        private readonly GpSubjectEqualityComparer _subjectComparer = new GpSubjectEqualityComparer();
        #region Implementation of IEqualityComparer<in ADChangeElem>

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object to compare</param>
        /// <param name="y">The second object to compare</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(ADChangeElem x, ADChangeElem y)
        {
            // Only added and modified changes can be equal. Any other change type is never a
            // duplicate, not even of itself.
            if (!this._comparableChangeTypes.Contains(x.ctChangeType)
                || !this._comparableChangeTypes.Contains(y.ctChangeType))
            {
                return false;
            }
            // Two changes match only when they have the same policy guid and the same subjects.
            return GetPolicyId(x).Equals(GetPolicyId(y)) && this._subjectComparer.Equals(x.Subjects, y.Subjects);
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param>
        /// <returns>
        /// A hash code for the specified object.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">The type of <paramref name="obj"/> is a reference type and <paramref name="obj"/> is null.</exception>
        public int GetHashCode(ADChangeElem obj)
        {
            // The hash uses only the policy id, which stays consistent with Equals because equal
            // items always share an id.
            return GetPolicyId(obj).GetHashCode();
        }
        private static Guid GetPolicyId(ADChangeElem change)
        {
            // The change Name has to parse as a guid, or this throws FormatException.
            return new Guid(GroupPolicyChangeConvertor.ConvertTo(change).strGPOGuid);
        }
        #endregion
    }
    // ReSharper restore ArrangeThisQualifier
}
