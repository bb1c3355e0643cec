/*
 * Pairs a session timestamp with a path manager and reports the snapshot's stored state by reading
 * its metadata file.
 */
namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    using System;
    using Ellavan.Auditing.Services;
    using Ellavan.O365.MailboxPermissions;

    public class Snapshot
    {
        readonly DateTime _session;
        private readonly PermissionsSnapshotPathManager snapshotPathManager;

        public Snapshot(DateTime session, PermissionsSnapshotPathManager manager)
        {
            this._session = session;
            this.snapshotPathManager = manager;
        }

        public DateTime Session
        {
            get { return this._session; }
        }

        /// <summary>
        /// Each call builds a fresh metadata manager on the current metadata path and reads storage
        /// anew, and a failed load yields Undefined rather than throwing.
        /// </summary>
        public SnapshotState GetState()
        {
            var snapshotMetadataStorage = new SnapshotMetadataManager(this.snapshotPathManager.GetSnapshotMetadataPath());
            if (snapshotMetadataStorage.TryLoad(out var snapshotMetadata))
                return snapshotMetadata.State;

            return SnapshotState.Undefined;
        }
    }
}
