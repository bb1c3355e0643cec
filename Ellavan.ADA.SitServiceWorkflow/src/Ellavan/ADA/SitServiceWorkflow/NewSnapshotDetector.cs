/*
 * Finds the newest snapshot listed by a SnapshotInformationManager for one directory and
 * extension, either overall or strictly after a given time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.SitServiceWorkflow
{
    public class NewSnapshotDetector
    {
        private readonly string _snapshotDirectory;
        private readonly SnapshotInformationManager _snapshotInformationManager;

        public NewSnapshotDetector(string directory, string extension)
        {
            _snapshotDirectory = directory;
            _snapshotInformationManager = new SnapshotInformationManager(directory, extension, SnapshotType.All, false);
        }

        public SnapshotInformation GetLatestSnapshot()
        {
            return AnalyzeSnapshots(_snapshotInformationManager.Snapshots);
        }

        public SnapshotInformation GetNewSnapshot(DateTime from)
        {
            return AnalyzeSnapshots(_snapshotInformationManager.Snapshots.Where(si => si.TimeOfSnapshot > from));
        }

        /// <summary>
        /// Sorts by TimeOfSnapshot and takes the last, returning the type's default when nothing
        /// qualifies; among equal times the entry listed last wins, since OrderBy is stable.
        /// </summary>
        private static SnapshotInformation AnalyzeSnapshots(IEnumerable<SnapshotInformation> snapshots)
        {
            return snapshots.OrderBy(si => si.TimeOfSnapshot).LastOrDefault();
        }
    }
}
