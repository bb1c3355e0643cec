/*
 * Carries where and when one snapshot was taken: Path to the decompressed file, the repository
 * SnapshotDirectory and SnapshotTime. The factory derives membership directories from these.
 */
using System;
using System.IO;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class AzureSnapshotInfo
    {
        #region Properties

        private string _path;
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        private DateTime _snapshotTime;
        public DateTime SnapshotTime
        {
            get { return _snapshotTime; }
            set { _snapshotTime = value; }
        }

        private string _snapshotDirectory;
        public string SnapshotDirectory
        {
            get { return _snapshotDirectory; }
            set { _snapshotDirectory = value; }
        }
        #endregion
    }
}
