/*
 * Groups the report manager and backup manager of one snapshot repository. Both work on subfolders
 * of the given root folder, named by GpConstants.ReportsFolder and GpConstants.BackupsFolder.
 */
using System.IO;

namespace Ellavan.ADA.GroupPolicy
{
    class GroupPolicySnapshotManager
    {
        private GroupPolicyReportManager _reportsManager;
        private GroupPolicyBackupManager _backupManager;
        private string _repository;

        public string Repository
        {
            get { return _repository; }
            private set { _repository = value; }
        }

        public GroupPolicySnapshotManager(string rootFolder)
        {
            _reportsManager = new GroupPolicyReportManager(Path.Combine(rootFolder, GpConstants.ReportsFolder));
            _backupManager = new GroupPolicyBackupManager(Path.Combine(rootFolder, GpConstants.BackupsFolder));
            // Repository keeps the root itself, which the synchronizer copies and deletes as a
            // whole.
            Repository = rootFolder;

        }

        public GroupPolicyReportManager ReportManager
        {
            get
            {
                return _reportsManager;
            }
        }

        public GroupPolicyBackupManager BackupManager
        {
            get
            {
                return _backupManager;
            }
        }
    }
}
