/*
 * Immutable pair of a principal and a group. SpoGroupMembershipConverter reads Group.Id and
 * Member.Id from it to build the snapshot membership row.
 */
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity
{
    internal class SpoGroupMembership
    {
        private readonly Principal _principal;
        private readonly SharePointGroup _spoGroup;

        public SpoGroupMembership(Principal principal, SharePointGroup spoGroup)
        {
            _principal = principal;
            _spoGroup = spoGroup;
        }

        public Principal Member => _principal;

        public SharePointGroup Group => _spoGroup;
    }
}
