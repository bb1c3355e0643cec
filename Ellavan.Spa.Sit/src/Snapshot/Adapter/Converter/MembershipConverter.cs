/*
 * Turns a collected membership relation into a snapshot PrincipalMembership, passing the child
 * first and the parent second.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using Ellavan.Spa.Common.Converter;
    using Ellavan.Spa.Sit.Collect.PrincipalProcessor;
    using Ellavan.Spa.Sit.Snapshot.Entity.Common;

    internal class MembershipConverter : IConverter<MRelation, PrincipalMembership>
    {
        public PrincipalMembership Convert(MRelation input)
        {
            return new(input.Child, input.Parent);
        }
    }
}
