/*
 * Builds a snapshot Level from a web permission level. The id comes from a context generator keyed
 * by the whole SpoWebPermissionLevel, while the name and mask are read from its PermissionLevel.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    class LevelConverter : IConverter<SpoWebPermissionLevel, Level>
    {
        readonly IContextIdGenerator<SpoWebPermissionLevel> idGenerator;

        public LevelConverter(IContextIdGenerator<SpoWebPermissionLevel> idGenerator)
        {
            this.idGenerator = idGenerator.IfNullElseReturn(nameof(idGenerator));
        }

        public Level Convert(SpoWebPermissionLevel input)
        {
            // The mask goes through EnumsConverter's numeric cast, so bits not named in the
            // snapshot Permissions enum are kept rather than dropped.
            return new Level(
                this.idGenerator.GenerateId(input), 
                input.PermissionLevel.Name,
                EnumsConverter.Convert(input.PermissionLevel.Mask));
        }
    }
}
