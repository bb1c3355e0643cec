/*
 * Turns a role assignment on a content object into a snapshot PrincipalPermission linking a
 * permission level, a principal and a securable object. Each of the three ids comes from its own
 * context generator, keyed by a different type.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    class PrinicpalPermissionConverter : IConverter<SpoObjectRoleAssigment, PrincipalPermission>
    {
        readonly IContextIdGenerator<long> principalIdGenerator;
        readonly IContextIdGenerator<string> contentObjectIdGenerator;
        readonly IContextIdGenerator<SpoWebIdPermissionLevelId> permissionLevelIdGenerator;
        
        public PrinicpalPermissionConverter(
            IContextIdGenerator<long> principalIdGenerator, 
            IContextIdGenerator<string> contentObjectIdGenerator, 
            IContextIdGenerator<SpoWebIdPermissionLevelId> permissionLevelIdGenerator)
        {
            this.permissionLevelIdGenerator = permissionLevelIdGenerator.IfNullElseReturn(nameof(permissionLevelIdGenerator));
            this.principalIdGenerator = principalIdGenerator.IfNullElseReturn(nameof(principalIdGenerator));
            this.contentObjectIdGenerator = contentObjectIdGenerator.IfNullElseReturn(nameof(contentObjectIdGenerator));
        }
        
        public PrincipalPermission Convert(SpoObjectRoleAssigment input)
        {
            // The permission level is keyed by the web id together with the level id, so the same
            // LevelId under two different webs can map to different snapshot ids. The principal is
            // keyed by its numeric id and the object by its string Id.
            return new PrincipalPermission(
                this.permissionLevelIdGenerator.GenerateId(new SpoWebIdPermissionLevelId(input.Web.Id, input.RoleAssigment.LevelId)),
                this.principalIdGenerator.GenerateId(input.RoleAssigment.PrincipalId), 
                this.contentObjectIdGenerator.GenerateId(input.SitObject.Id));
        }
    }
}
