/*
 * Builds a lookup from each level's id to its Permissions value.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.Tenant
{
    internal class LevelIndexer
    {
        private readonly IEnumerable<Level> _levels;

        public LevelIndexer(IEnumerable<Level> levels)
        {
            _levels = Throw.IfNullElseReturn(levels, nameof(levels));
        }

        public Dictionary<int, Permissions> GetIndexedLevelsMap()
        {
            // A new dictionary is built on every call; ToDictionary throws ArgumentException if
            // two levels share an Id, and empty input gives an empty map.
            return _levels.ToDictionary(l => l.Id, l => l.Permissions);
        }
    }
}
