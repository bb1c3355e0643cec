/*
 * Shared base for content in a site, such as Web. It adds a parent id, a unique-permissions flag
 * and a role-assignment collection to SitObject, and both protected constructors forward to the
 * matching base constructor.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class SiteContentObject : SitObject
    {
        private string parentId;
        private bool hasUniqueRoleAssignments;
        /// <summary>
        /// Starts as an empty collection, but unlike Web's collections it has a setter, so it can
        /// be swapped or set to null.
        /// </summary>
        private ICollection<RoleAssignment> roleAssignments = new System.Collections.ObjectModel.Collection<RoleAssignment>();

        protected SiteContentObject(string identity)
            : base(identity)
        {
        }

        protected SiteContentObject(string identity, string id)
            : base(identity, id)
        {
        }

        public string ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }

        public bool HasUniqueRoleAssignments
        {
            get { return hasUniqueRoleAssignments; }
            set { hasUniqueRoleAssignments = value; }
        }

        public ICollection<RoleAssignment> RoleAssignments
        {
            get { return roleAssignments; }
            set { roleAssignments = value; }
        }
    }
}
