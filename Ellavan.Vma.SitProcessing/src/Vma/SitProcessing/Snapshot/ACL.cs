// Written from its callers (SitObjectsAnalyzer.AclBag, SitItemImporter.ImportSecurity): the type was
// lost from this assembly. One access list: the set of an object's permissions, compared by content,
// so objects whose permissions are equal share one ACL.
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Vma.SitProcessing.Snapshot
{
    public class ACL
    {
        private readonly System.Collections.Generic.HashSet<SitObjectPermission> permissions;
        private readonly int hashCode;

        /// <summary>Takes a copy, so later changes to the object's permissions do not change this ACL.</summary>
        public ACL(IEnumerable<SitObjectPermission> permissions)
        {
            this.permissions = new System.Collections.Generic.HashSet<SitObjectPermission>(permissions);
            // Order-independent: the sum of the members' hashes.
            hashCode = this.permissions.Aggregate(0, (h, p) => unchecked(h + p.GetHashCode()));
        }

        public IEnumerable<SitObjectPermission> Permissions => permissions;

        public override bool Equals(object obj)
        {
            return obj is ACL other && other.hashCode == hashCode && permissions.SetEquals(other.permissions);
        }

        public override int GetHashCode()
        {
            return hashCode;
        }
    }
}
