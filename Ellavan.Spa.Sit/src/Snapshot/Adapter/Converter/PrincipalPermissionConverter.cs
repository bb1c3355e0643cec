/*
 * Turns one collected principal permission into a PrincipalPermissions row. The level id is
 * translated through a role id map, and the target object's Guid becomes a generated integer id.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using System;
    using System.Collections.Generic;

    using Common.Converter;
    using Common.IdGenerator;
    using Entity;
    using Snapshot.Entity.SiteCollection;
    using SharePoint.Audit.Services.Interfaces.StateInTime.Common;

    using Throw = Ellavan.Common.Sit.Throw;

    internal class PrincipalPermissionConverter : IConverter<CollectPrincipalPermission, PrincipalPermissions>
    {
        private readonly IContextIdGenerator<Guid> _generator;
        private readonly IDictionary<int, int> _roleIdsMap;

        public PrincipalPermissionConverter(IContextIdGenerator<Guid> generator, IDictionary<int, int> roleIdsMap)
        {
            _generator = Throw.IfNullElseReturn(generator, nameof(generator));
            _roleIdsMap = Throw.IfNullElseReturn(roleIdsMap, nameof(roleIdsMap));
        }

        public PrincipalPermissions Convert(CollectPrincipalPermission source)
        {
            // A level id missing from the map stops conversion with ArgumentOutOfRangeException,
            // carrying the level id as the actual value. With a map of 7 to 2, level 7 gives role
            // 2 and level 8 throws.
            var roleId = _roleIdsMap.TryGetValue(source.LevelId, out var value) ? value : throw new ArgumentOutOfRangeException(nameof(source.LevelId), source.LevelId, "could not map value. Incorrect RoleDefinition");
            var inputId = _generator.GenerateId(source.Instance.Id.Id);
            return new PrincipalPermissions(source.PrincipalId, roleId, inputId);
        }
    }
}
