/*
 * Converts a parent-child relation between collected principals into a snapshot
 * PrincipalMembership.
 */
using Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    class MembershipConverter : IConverter<MRelation, PrincipalMembership>
    {
        readonly IContextIdGenerator<long> idGenerator;

        public MembershipConverter(IContextIdGenerator<long> idGenerator)
        {
            this.idGenerator = idGenerator.IfNullElseReturn(nameof(idGenerator));
        }

        public PrincipalMembership Convert(MRelation input)
        {
            // Parent and Child are both resolved by the one shared generator, parent first. They
            // become the first and second constructor arguments respectively.
            return new PrincipalMembership(this.idGenerator.GenerateId(input.Parent), this.idGenerator.GenerateId(input.Child));
        }
    }
}
