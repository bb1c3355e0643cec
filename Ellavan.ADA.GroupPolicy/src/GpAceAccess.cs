using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    ///     Representation of access rules attached to the specific SID (by analogy of <see cref="SystemAcl" /> or
    ///     <see cref="DiscretionaryAcl" />). Usually it is a part of system's or discretion ACL.
    /// </summary>
    internal class GpAceAccess
    {
        /// <summary>
        /// Used as the matching key when old and new access lists are paired by account.
        /// </summary>
        private SecurityIdentifier id;
        private IEnumerable<KnownAce> rules;
        private GpPermissionAccess permissionAccess;

        /// <summary>
        ///     Security identifier
        /// </summary>
        public SecurityIdentifier Identifier
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        ///     List of access rules for the specified SID's ACL' part
        /// </summary>
        public IEnumerable<KnownAce> Acies
        {
            get { return rules; }
            set { rules = value; }
        }

        /// <summary>
        ///     Combined access for all included access rules
        /// </summary>
        public GpPermissionAccess Access
        {
            // Compared with != in GpAceAccessEqualityComparer, so two entries with the same rules
            // but different combined access count as modified.
            get { return permissionAccess; }
            set { permissionAccess = value; }
        }

        /// <summary>
        ///     Indicates whether this object has inherited access rules
        /// </summary>
        public bool IsInherited
        {
            // Throws if Acies is null; an empty list counts as not inherited.
            get { return Acies.Any(c => c.IsInherited); }
        }
    }
}
