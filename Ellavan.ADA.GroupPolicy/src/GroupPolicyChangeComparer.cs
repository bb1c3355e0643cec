/*
 * Maps a change type onto a snapshot comparison: removals compare the old snapshot against
 * nothing, additions compare nothing against the new one, and modifications compare both. Any
 * other change type returns null.
 */
namespace Ellavan.ADA.GroupPolicy
{
    using Ellavan.ADA.AuditDataModel;
    using Ellavan.ADA.Common;

    internal class GroupPolicyChangeComparer
    {
        /// <summary>
        /// One snapshot comparer is created per instance and reused by every Compare call.
        /// </summary>
        private GroupPolicySnapshotComparer snapshotComparator = new GroupPolicySnapshotComparer();

        public GroupPolicyChangeComparer()
        {

        }

        /// <summary>
        /// Compares the old and new snapshots according to the change type.
        /// </summary>
        /// <param name="oldSnapshot"></param>
        /// <param name="newSnapshot"></param>
        /// <param name="changeType"></param>
        /// <returns></returns>
        public GroupPolicyChangeContainer Compare(string oldSnapshot, string newSnapshot, ChangeType changeType)
        {
            GroupPolicyChangeContainer changeCache = null;

            if (changeType == ChangeType.Removed)
                changeCache = snapshotComparator.Compare(oldSnapshot, null);
            else if (changeType == ChangeType.Added)
                changeCache = snapshotComparator.Compare(null, newSnapshot);
            else if (changeType == ChangeType.Modified)
                changeCache = snapshotComparator.Compare(oldSnapshot, newSnapshot);

            return changeCache;
        }
    }
}
