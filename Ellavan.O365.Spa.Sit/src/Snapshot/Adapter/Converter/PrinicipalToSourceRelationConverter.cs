/*
 * Records, for each collected principal, a relation to the source it was gathered from. The source
 * type is fixed per converter instance at construction.
 */
using Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    class PrinicipalToSourceRelationConverter : IConverter<MPrincipal, PrincipalToSourceRelation>
    {
        readonly IContextIdGenerator<long> idGenerator;
        readonly PrincipalSourceType sourceType;
        
        public PrinicipalToSourceRelationConverter(IContextIdGenerator<long> idGenerator, PrincipalSourceType sourceType)
        {
            this.idGenerator = idGenerator.IfNullElseReturn(nameof(idGenerator));
            this.sourceType = sourceType;
        }
        
        public PrincipalToSourceRelation Convert(MPrincipal input)
        {
            // Both ids passed to the relation are computed by the generator from input.Id. Every
            // relation this instance produces carries the same sourceType.
            return new PrincipalToSourceRelation(this.idGenerator.GenerateId(input.Id), this.idGenerator.GenerateId(input.Id), this.sourceType);
        }
    }
}
