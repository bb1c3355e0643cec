/*
 * Uploads or deletes one container's snapshot, identified by CTaskInfo and session time.
 */
using System;

namespace Ellavan.ADA.Common.Snapshot
{
    public interface IAuditDatabaseSnapshotUploader
    {
		void UploadSnapshot(CTaskInfo containerInfo, DateTime sessionDateTime);
        void DeleteSnapshot(CTaskInfo containerInfo, DateTime sessionDateTime);
    }
}
