/*
 * Holds the snapshot keys uploaded to the database and renders them as a header followed by one
 * line per key.
 */
using System.Collections.Generic;
using System.Text;
using System.Linq;

using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;

namespace Ellavan.Spa.Common.Sit.Task.Container.UploadZeroSessionToDatabase
{
    #region Report

    internal class Report : TaskReport
    {
        #region Data

        /// <summary>
        /// Not initialised here, so UploadedSnapshots is null until a caller assigns a list.
        /// IsDescriptionAvailable reads Count, so a list must be assigned first.
        /// </summary>
        private List<SnapshotKey> uploadedSnapshots;

        #endregion

        #region Properties

        public List<SnapshotKey> UploadedSnapshots
        {
            get => uploadedSnapshots;
            set => uploadedSnapshots = value;
        }

        #endregion

        #region TaskReport implementation
        
        public override bool IsDescriptionAvailable => UploadedSnapshots.Count > 0;

        /// <summary>
        /// Each key is written using its own string form, after the word "Snapshot", in list order.
        /// </summary>
        public override string GetDescription()
        {
            return new StringBuilder("Following snapshots have been uploaded to database")
                .Append(':')
                .AppendLine()
                .AppendLines(UploadedSnapshots, x => $"Snapshot {x}")
                .ToString();
        }

        #endregion
    }

    #endregion
}
