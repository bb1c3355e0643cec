/*
 * Turns a role assignment on a collected object into a snapshot SpoGroupPermission made of three
 * generated ids. These are a permission level id keyed by web and level, a principal id, and an
 * object id, each taken from its own generator supplied at construction.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    internal class SpoGroupPermissionConverter : IConverter<SpoObjectRoleAssigment, SpoGroupPermission>
    {
        private readonly IContextIdGenerator<long> _spoPrincipalIdGenerator;
        private readonly IContextIdGenerator<string> _spoObjectIdGenerator;
        /// <summary>
        /// Keyed by a pair rather than by the level id alone, so the key carries which web the
        /// level was read from.
        /// </summary>
        private readonly IContextIdGenerator<SpoWebIdPermissionLevelId> _spoWebPermissionLevelIdGenerator;

        public SpoGroupPermissionConverter(
            IContextIdGenerator<long> spoPrincipalIdGenerator,
            IContextIdGenerator<string> spoObjectIdGenerator,
            IContextIdGenerator<SpoWebIdPermissionLevelId> spoWebPermissionLevelIdGenerator)
        {
            _spoPrincipalIdGenerator = Throw.IfNullElseReturn(spoPrincipalIdGenerator, nameof(spoPrincipalIdGenerator));
            _spoObjectIdGenerator = Throw.IfNullElseReturn(spoObjectIdGenerator, nameof(spoObjectIdGenerator));
            _spoWebPermissionLevelIdGenerator = Throw.IfNullElseReturn(spoWebPermissionLevelIdGenerator, nameof(spoWebPermissionLevelIdGenerator));
        }

        public SpoGroupPermission Convert(SpoObjectRoleAssigment spoObjectRoleAssigment)
        {
            // Example: Web.Id "w1" with LevelId 5 is wrapped as SpoWebIdPermissionLevelId("w1",
            // 5), and that object is the key passed to the generator.
            var spoWebPermissionLevelId = _spoWebPermissionLevelIdGenerator.GenerateId(
                new SpoWebIdPermissionLevelId(spoObjectRoleAssigment.Web.Id, spoObjectRoleAssigment.RoleAssigment.LevelId));
            // The assignment's PrincipalId is run through the principal generator, and the result
            // is stored as the group id of the permission.
            var groupId = _spoPrincipalIdGenerator.GenerateId(spoObjectRoleAssigment.RoleAssigment.PrincipalId);
            var spoObjectId = _spoObjectIdGenerator.GenerateId(spoObjectRoleAssigment.SitObject.Id);

            return new SpoGroupPermission(spoWebPermissionLevelId, groupId, spoObjectId);
        }
    }
}
