/*
 * Copies the principal Id and group Id of a collected group membership into a snapshot
 * SPGroupMembership.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using Ellavan.Spa.Common.Converter;
    using Ellavan.Spa.Sit.Snapshot.Adapter.Entity;
    using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

    internal class GroupMembershipConverter : IConverter<CollectGroupMembership, SPGroupMembership>
    {
        public SPGroupMembership Convert(CollectGroupMembership input)
        {
            return new(input.PrincipalId, input.GroupId);
        }
    }
}
