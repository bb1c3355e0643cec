/*
 * Work item that tidies the snapshot, membership and repository directories. Process first clears
 * temp files from the top level of all three, then applies snapshot retention by age to the
 * snapshot and membership directories only.
 */
using System;
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.SitServiceWorkflow
{
    public class RetentionWorkItem : IWorkItem
    {
        private readonly string _snapshotsDirecotry;
        private readonly string _membershipDirectory;
        private readonly Repository _repository;
        private readonly int _retentionDays;

        public RetentionWorkItem(string snapshotsDirectory, string membershipDirectory, Repository repository, int retentionDays)
        {
            _snapshotsDirecotry = snapshotsDirectory;
            _membershipDirectory = membershipDirectory;
            _repository = repository;
            _retentionDays = retentionDays;
        }


        public void Process()
        {
            TempFilesCleaner.CleanTempFilesSafe(_snapshotsDirecotry, SearchOption.TopDirectoryOnly);
            TempFilesCleaner.CleanTempFilesSafe(_membershipDirectory, SearchOption.TopDirectoryOnly);
            TempFilesCleaner.CleanTempFilesSafe(_repository.SitService, SearchOption.TopDirectoryOnly);

            RecoverDirectory(_snapshotsDirecotry);
            RecoverDirectory(_membershipDirectory);
        }
        public string Name
        {
            get { return "Clean outdated files";}
        }

        /// <summary>
        /// Builds a retention with the configured day count and the AD snapshot file extension,
        /// then runs RetainExceptLast on the directory. Any exception is traced and swallowed, so a
        /// failure in the snapshot directory still lets the membership directory be processed.
        /// </summary>
        private void RecoverDirectory(string directoryName)
        {
            try
            {
                SnapshotRetention retention = new SnapshotRetention(_retentionDays, ADSnapshot.GetSnapshotFileExt());
                retention.RetainExceptLast(directoryName);
            }
            catch (Exception ex)
            {
                // A null directory name appears as empty text in the trace.
                System.Diagnostics.Trace.TraceError($"Fail to remove deleted snapshots in {(directoryName != null ? directoryName : string.Empty)} with error:\n{ex}");
            }
        }
    }
}
