using System;
using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// <code>GroupPolicySnaphotFinder</code> is class to find group policy snapshot.
    /// It uses several snapshot.
    /// </summary>
    class GroupPolicySnaphotFinder
    {
        List<GroupPolicySnapshotManager> _gpSnapshots = new List<GroupPolicySnapshotManager>();

        public GroupPolicySnaphotFinder( IEnumerable<GroupPolicySnapshotManager> snapshots)
        {
            _gpSnapshots.AddRange(snapshots);
        }
        /// <summary>
        /// Find snapshot.
        /// </summary>
        /// <param name="gpObjectId">GroupPolicy Id.</param>
        /// <returns>Path to html snapshot. If snapshot was not found - <code>null</code> or an empty string is returned.</returns>
        public string FindSnapshot(Guid gpObjectId)
        {
            string snapShotPath = null;
            foreach (GroupPolicySnapshotManager manager in _gpSnapshots)
            {
                string path = manager.ReportManager.Find(gpObjectId);
                snapShotPath = path;
                    
                if( string.IsNullOrEmpty( path ))
                {
                    continue ;
                }
                    
                break;
            }
            return snapShotPath;
        }
    }
}
