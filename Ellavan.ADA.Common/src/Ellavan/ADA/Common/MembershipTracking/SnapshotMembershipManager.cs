/*
 * Creates two membership providers over one domain snapshot, one expanded and one direct, and
 * caches them. Each is built on its first request and returned from its field afterwards. Both use
 * the snapshot's SID and object-GUID storages. Each also gets a PrimaryGroupProvider over the SID
 * and primary-group storages.
 */
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public class SnapshotMembershipManager
    {
        private readonly DomainSnapshot snapshot;
        private IMembershipProvider expandedMembershipProvider;
        private IMembershipProvider directMembershipProvider;

        public SnapshotMembershipManager(DomainSnapshot snapshot)
        {
            this.snapshot = snapshot;
        }

        public IMembershipProvider GetExpandedMembershipProvider()
        {
            if (expandedMembershipProvider == null)
            {
                // Each provider builds its own PrimaryGroupProvider instance instead of sharing
                // one.
                var primaryGroupProvider = new PrimaryGroupProvider(snapshot.Storage.SecurityIdentifierStorage, snapshot.Storage.PrimaryGroupUsersStorage);
                expandedMembershipProvider = new ExpandedMembershipProvider(snapshot.Storage.SecurityIdentifierStorage, snapshot.Storage.ObjectGuidStorage, primaryGroupProvider);
            }
            return expandedMembershipProvider;
        }

        public IMembershipProvider GetDirectMembershipProvider()
        {
            if (directMembershipProvider == null)
            {
                var primaryGroupProvider = new PrimaryGroupProvider(snapshot.Storage.SecurityIdentifierStorage, snapshot.Storage.PrimaryGroupUsersStorage);
                // Apart from its class, the direct provider differs only by the extra false
                // argument, which is passed as given.
                directMembershipProvider = new DirectMembershipProvider(snapshot.Storage.SecurityIdentifierStorage, snapshot.Storage.ObjectGuidStorage, primaryGroupProvider, false);
            }
            return directMembershipProvider;
        }
    }
}
