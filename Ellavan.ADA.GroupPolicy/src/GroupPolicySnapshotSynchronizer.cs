/*
 * Moves a newly collected current-version snapshot repository into the previous-version
 * repository. It then removes the reports and backups of removed policies from the previous
 * repository.
 */
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.IO;

namespace Ellavan.ADA.GroupPolicy
{
    class GroupPolicySnapshotSynchronizer
    { 
        private GroupPolicySnapshotManager _previousVersionManager;
        private GroupPolicySnapshotManager _currentVersionManager;                 

        public GroupPolicySnapshotSynchronizer(string previousVersionRepository, string currentVersionRepository)
        {
            _previousVersionManager = new GroupPolicySnapshotManager(previousVersionRepository);
            _currentVersionManager = new GroupPolicySnapshotManager(currentVersionRepository);

        }

        public void Synchronize(IEnumerable<GroupPolicyObjectChange> changes)
        {
            // The copy into the previous repository runs before the current repository is deleted;
            // if the current repository does not exist, only the pruning below runs.
            if (Directory.Exists(_currentVersionManager.Repository))
            {
                DirectoryCopier.Copy(_currentVersionManager.Repository, _previousVersionManager.Repository, true, true);
                Directory.Delete(_currentVersionManager.Repository, true);
            }

            foreach (GroupPolicyObjectChange change in changes)
            {                
                // Only removals not yet marked synchronized are pruned. Pruning runs after the
                // copy, so entries just copied in are removed too.
                if (!change.PolicySynchronized && change.ChangeType == ChangeType.Remove)
                {
                    _previousVersionManager.ReportManager.Remove(change.PolicyId);
                    _previousVersionManager.BackupManager.Remove(change.PolicyId);
                }
            }            
        }
    }
}
