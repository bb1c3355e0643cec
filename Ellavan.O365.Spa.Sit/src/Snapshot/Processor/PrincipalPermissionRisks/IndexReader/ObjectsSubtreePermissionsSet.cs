/*
 * Pairs one objects subtree with the permissions that risk principals hold on its root, and
 * compares these pairs by value. Equals checks the subtree info and the permission entries in
 * order. The hash sums the entry hashes, so it ignores order but still agrees with Equals, because
 * equal sequences give equal sums.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.IndexReader
{
    class ObjectsSubtreePermissionsSet
    {
        readonly ObjectsSubtreeInfo               _objectsSubtreeInfo;
        readonly IEnumerable<PrincipalPermissionSet> _principalsPermissions;
        
        public ObjectsSubtreePermissionsSet(ObjectsSubtreeInfo objectsSubtreeInfo, IEnumerable<PrincipalPermissionSet> principalsPermissions)
        {
            _objectsSubtreeInfo = objectsSubtreeInfo;
            _principalsPermissions = principalsPermissions;
        }

        public ObjectsSubtreeInfo ObjectsSubtreeInfo => _objectsSubtreeInfo;

        public IEnumerable<PrincipalPermissionSet> PrincipalsPermissions => _principalsPermissions;

        public override bool Equals(object obj)
        {
            var other = obj as ObjectsSubtreePermissionsSet;

            // Both permission collections must be non-null to match; a null collection on either
            // side makes Equals return false.
            return other != null &&
                   EqualityComparer<ObjectsSubtreeInfo>.Default.Equals(ObjectsSubtreeInfo, other.ObjectsSubtreeInfo) &&
                   PrincipalsPermissions != null && other.PrincipalsPermissions != null &&
                   PrincipalsPermissions.SequenceEqual(other.PrincipalsPermissions);
        }

        public override int GetHashCode()
        {
            var hashCode = -579244083;
            hashCode = (hashCode + EqualityComparer<ObjectsSubtreeInfo>.Default.GetHashCode(ObjectsSubtreeInfo)) * -1521134295;
            // Entries hashing 3 and 5 add to 8 in either order; a null entry or a null collection
            // adds 0.
            hashCode += PrincipalsPermissions?.Aggregate(0, (sum, p) => unchecked(sum + (p?.GetHashCode() ?? 0))) ?? 0;
            return hashCode;
        }
    }
}
