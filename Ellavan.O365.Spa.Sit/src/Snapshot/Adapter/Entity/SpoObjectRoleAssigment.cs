/*
 * Immutable bundle of web, object and role assignment. SpoGroupPermissionConverter reads Web.Id,
 * SitObject.Id and the assignment's LevelId and PrincipalId from it to produce one permission row.
 */
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity
{
    internal class SpoObjectRoleAssigment
    {
        private readonly Web _web;
        private readonly SitObject _sitObject;
        private readonly RoleAssignment _roleAssigment;

        public SpoObjectRoleAssigment(Web web, SitObject sitObject, RoleAssignment roleAssignment)
        {
            _web = web;
            _sitObject = sitObject;
            _roleAssigment = roleAssignment;
        }

        public Web Web => _web;

        public SitObject SitObject => _sitObject;

        public RoleAssignment RoleAssigment => _roleAssigment;
    }
}
