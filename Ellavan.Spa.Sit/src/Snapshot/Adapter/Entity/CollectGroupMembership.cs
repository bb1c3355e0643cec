/*
 * Immutable record stating that the principal with the given id belongs to the group with the
 * given id.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Entity
{
    internal class CollectGroupMembership
    {
        public CollectGroupMembership(int groupId, int principalId)
        {
            GroupId = groupId;
            PrincipalId = principalId;
        }

        public int GroupId { get; }

        public int PrincipalId { get; }
    }
}
