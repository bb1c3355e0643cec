/*
 * Describes a role a principal holds on an owning object; equality and hashing use only principal
 * Id, role and owner Id, so Propagate and the inheritance flags never matter.
 */
using System.Diagnostics;

namespace Ellavan.Vma.SitProcessing.Snapshot
{
    [DebuggerDisplay(@"{Principal.Name} ({Principal.IsGroup}): {RoleId}, Propagate: {Propagate}, Owner: {Owner}")]
    public class SitObjectPermission
    {
        public SitPrincipal Principal { get; set; }
        public bool Propagate { get; set; }
        public string RoleId { get; set; }
        public SitObject Owner { get; set; }

        public virtual bool IsInherited => false;

        public virtual bool IsDirectInheritance => true;

        public string GetKey()
        {
            // The key is built once and cached, so set Principal, RoleId and Owner before first
            // comparison or set insertion; a null owner gives a key ending in an underscore.
            return permissionKey ?? (permissionKey = Principal.Id + @"_" + RoleId + @"_" + Owner?.Id);
        }

        public override bool Equals(object other)
        {
            var other1 = other as SitObjectPermission;

            if (other1 == null)
                return false;

            return GetKey().Equals(other1.GetKey());
        }

        public override int GetHashCode()
        {
            return GetKey().GetHashCode();
        }

        private string permissionKey;
    }
}
