/*
 * Splits a single stream of memberships into one snapshot per group type by routing each item to a
 * writer created lazily through MembershipSnapshotManager. Commit and Dispose are passed on to
 * every writer created so far, so a group type that never receives a membership gets no writer and
 * no file.
 */
using System.Collections.Generic;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.Snapshot
{
    internal class MembershipSnapshotWriter : ITransactionalWriter<GroupMembership>
    {
        private MembershipSnapshotManager _snapshotManager;

        private readonly string _directory;

        private readonly Dictionary<GroupType, ITransactionalWriter<GroupMembership>> _groupWriters = new Dictionary<GroupType, ITransactionalWriter<GroupMembership>>();


        public MembershipSnapshotWriter(string directory)
        {
            _directory = directory;
            // Passing null as the map directory keeps the map files beside the data files.
            this._snapshotManager = new MembershipSnapshotManager(_directory, null);
        }

        public void Append(GroupMembership membership)
        {
            // Null memberships are dropped silently instead of throwing.
            if (membership == null)
            {
                return;
            }

            GetWriter(membership.GroupType).Append(membership);
        }

        private ITransactionalWriter<GroupMembership> GetWriter(GroupType groupType)
        {
            ITransactionalWriter<GroupMembership> writer;

            // The first membership of a group type creates that type's writer, directories and
            // files, and the writer is reused after that.
            if (!_groupWriters.TryGetValue(groupType, out writer))
            {
                writer = _snapshotManager.CreateWriter(groupType);
                _groupWriters.Add(groupType, writer);
            }

            return writer;
        }

        public void Append(IEnumerable<GroupMembership> memberships)
        {
            if (memberships == null)
            {
                return;
            }

            // Every item goes through the single-item Append, so null entries in the sequence are
            // skipped as well.
            foreach (var groupMembership in memberships)
            {
                this.Append(groupMembership);
            }
        }

        public void Commit()
        {
            // Writers are committed one after another; an exception from one stops the commits of
            // the writers after it.
            foreach (var writer in this._groupWriters.Values)
            {
                writer.Commit();
            }
        }

        public void Dispose()
        {
            // Dispose does not commit first, so anything appended after the last Commit depends on
            // what each writer does when it is disposed.
            foreach (var writer in this._groupWriters.Values)
            {
                writer.Dispose();
            }
        }
    }
}
