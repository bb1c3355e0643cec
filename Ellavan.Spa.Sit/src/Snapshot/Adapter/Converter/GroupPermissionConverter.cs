/*
 * Converts a collected principal permission into a snapshot group permission. The collected level
 * id is translated to a snapshot level id through a map supplied at construction. The permission's
 * own id comes from a context id generator keyed by the instance Guid.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Converter;
    using Ellavan.Spa.Common.IdGenerator;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;
    using Ellavan.Spa.Sit.Snapshot.Adapter.Entity;
    using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

    internal class GroupPermissionConverter : IConverter<CollectPrincipalPermission, SPGroupPermission>
    {
        private readonly IContextIdGenerator<Guid> idGenerator;
        /// <summary>
        /// Keys are collected level ids and values are snapshot level ids; LevelConverter adds
        /// entries to a dictionary of this shape as it converts levels.
        /// </summary>
        private readonly IDictionary<int, int> levelIdMap;

        public GroupPermissionConverter(IContextIdGenerator<Guid> idGenerator, IDictionary<int, int> levelIdMap)
        {
            this.idGenerator = Throw.IfNullElseReturn(idGenerator, nameof(idGenerator));
            this.levelIdMap = Throw.IfNullElseReturn(levelIdMap, nameof(levelIdMap));
        }

        public SPGroupPermission Convert(CollectPrincipalPermission collectPrincipalPermission)
        {
            // For example, with the map {5 → 12}, LevelId 5 becomes 12, while LevelId 9 throws
            // ArgumentOutOfRangeException with parameter name "levelId" and the actual value 9.
            if (!this.levelIdMap.TryGetValue(collectPrincipalPermission.LevelId, out var levelId))
            {
                throw new ArgumentOutOfRangeException(nameof(levelId), collectPrincipalPermission.LevelId,
                    "Can't find corresponding level for principal permission");
            }

            // The id is derived from the Guid of the permission's instance, not from the principal
            // or the level.
            var resultId = this.idGenerator.GenerateId(collectPrincipalPermission.Instance.Id.Id);

            return new SPGroupPermission(collectPrincipalPermission.PrincipalId, levelId, resultId);
        }
    }
}
