/*
 * Converts a collected permission level into a snapshot level. Its id comes from a context id
 * generator keyed by the level's name and permission mask. As a side effect, the converter records
 * the mapping from the collected level id to that snapshot id in a shared dictionary, which later
 * lets GroupPermissionConverter resolve levels.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using System.Collections.Generic;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Converter;
    using Ellavan.Spa.Common.IdGenerator;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;
    using Ellavan.Spa.Sit.Snapshot.Adapter.Entity;

    internal class LevelConverter : IConverter<Level, Snapshot.Entity.Common.Level>
    {
        private readonly IContextIdGenerator<LevelIdKey> idGenerator;
        private readonly IDictionary<int, int> levelIdMap;

        public LevelConverter(IContextIdGenerator<LevelIdKey> idGenerator, IDictionary<int, int> levelIdMap)
        {
            this.idGenerator = Throw.IfNullElseReturn(idGenerator, nameof(idGenerator));
            this.levelIdMap = Throw.IfNullElseReturn(levelIdMap, nameof(levelIdMap));
        }

        public Snapshot.Entity.Common.Level Convert(Level collectLevel)
        {
            var permission = EnumConverter.Convert(collectLevel.Mask);
            var key = new LevelIdKey(collectLevel.Name, permission);
            // The key combines Name with the converted mask, so the generator is asked about the
            // pair rather than about the collected Id.
            var id = this.idGenerator.GenerateId(key);

            // Only the first mapping for a collected id is kept. For example, if level 5 first
            // yields id 12 and a later conversion of level 5 yields 15, the map still says 5 → 12,
            // while the returned Level carries 15.
            if (!this.levelIdMap.ContainsKey(collectLevel.Id))
            {
                this.levelIdMap.Add(collectLevel.Id, id);
            }

            return new Snapshot.Entity.Common.Level(id, collectLevel.Name, permission);
        }
    }
}
