/*
 * Marks a permission as inherited, copying its principal, propagation, role and owner. Equality
 * still comes from the base key, so it equals the permission it was copied from.
 */
using System.Diagnostics;

namespace Ellavan.Vma.SitProcessing.Snapshot
{
    [DebuggerDisplay(@"{Principal.Name} ({Principal.IsGroup}) {RoleId}, Owner: {Owner}, IsInherited")]
    public class SitObjectInheritedPermission : SitObjectPermission
    {
        public SitObjectInheritedPermission(SitObjectPermission sitObjectPermission, bool isDirectInheritance = true) 
        {
            Principal = sitObjectPermission.Principal;
            Propagate = sitObjectPermission.Propagate;
            RoleId = sitObjectPermission.RoleId;
            Owner = sitObjectPermission.Owner;

            // Defaults to true when the caller does not pass a value.
            this.isDirectInheritance = isDirectInheritance;
        }

        public override bool IsInherited => true;

        private readonly bool isDirectInheritance;
        public override bool IsDirectInheritance => isDirectInheritance;
    }
}
