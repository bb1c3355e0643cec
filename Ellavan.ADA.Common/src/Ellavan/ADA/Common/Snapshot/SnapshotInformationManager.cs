/*
 * Lists repository entries, either files or directories, that match the snapshot prefix and
 * extension. It parses each entry's time from its path, sorts them by time and exposes them as a
 * linked list. Neighbour, range and time lookups run over that list. In cached mode the list is
 * built once; otherwise every access to Snapshots, and so every lookup, reads the repository
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Implements methods that help to manage snapshots
    /// </summary>
    public class SnapshotInformationManager : ISnapshotInformationManager
    {
        private readonly string repository;
        private readonly string extension;
		private readonly SnapshotType snapshotType;
		/// <summary>
		/// Set only by the constructor; false makes Snapshots reload on every read.
		/// </summary>
		private bool cachedMode;
        private LinkedList<SnapshotInformation> snapshots;

		public SnapshotInformationManager(string repository, string extension, SnapshotType snapshotType = SnapshotType.File, bool cachedMode = true)
        {
            this.repository = repository;
            this.extension = extension;
			this.snapshotType = snapshotType;
			this.cachedMode = cachedMode;
		}

        /// <summary>
        /// Snapshot files from specified folder
        /// </summary>
        public LinkedList<SnapshotInformation> Snapshots
        {
            get
            {
                // A reload replaces the list, so nodes taken from an earlier list are not part of
                // the new one.
                if (snapshots == null || !cachedMode)
                    snapshots = Load(this.repository, this.extension, this.snapshotType);
                return snapshots;
            }
        }

		/// <summary>
		/// Loads all snapshots, which have specified extension, from specified storage
		/// </summary>
		protected static LinkedList<SnapshotInformation> Load(string repository, string extension, SnapshotType snapshotType)
        {
            var snaps = new List<SnapshotInformation>();
            string[] snapshotFiles;
			// The pattern adds the dot, so extension is given without one; for "bak" it is the
			// prefix followed by "*.bak".
			var searchPattern = $"{ADSnaps_Shared_functions.SNAPSHOT_PREFIX}*.{extension}";
			// Any type other than Directory is searched as files.
			if (snapshotType == SnapshotType.File)
				snapshotFiles = Directory.GetFiles(repository, searchPattern);
            else if (snapshotType == SnapshotType.Directory)
                snapshotFiles = Directory.GetDirectories(repository, searchPattern);
            else
                snapshotFiles = Directory.GetFiles(repository, searchPattern);

            foreach (var name in snapshotFiles)
            {
                // Name is the path as returned by Directory, which includes the repository path,
                // and that path is what gets parsed.
                var snapshot = new SnapshotInformation {
                    Name = name,
                    TimeOfSnapshot = ADSnaps_Shared_functions.ParseSnapshotDateTime(name)
                };
                snaps.Add(snapshot);
            }

            // List.Sort is not stable, so entries with equal times may come out in any order.
            Sort(snaps);

            return new LinkedList<SnapshotInformation>(snaps);
        }

        /// <summary>
        /// Gets snapshot taken before specified snapshot
        /// </summary>
        public SnapshotInformation Previous(SnapshotInformation snapshot)
        {
            // Matching uses Equals, so the argument must carry the loaded path, compared without
            // regard to case; for an unknown or earliest snapshot the result is null.
            var node = Snapshots.Find(snapshot);
            if (node != null)
            {
                if (node.Previous != null)
                {
                    return node.Previous.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets snapshot taken after specified snapshot
        /// </summary>
        public SnapshotInformation Next(SnapshotInformation snapshot)
        {
            // Returns null when the snapshot is unknown or is the latest one.
            var node = Snapshots.Find(snapshot);
            if (node != null)
            {
                if (node.Next != null)
                {
                    return node.Next.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets list of snapshots taken in given timerange
        /// </summary>
        public IList<SnapshotInformation> Range(DateTime from, DateTime to)
        {
            // Both ends are inclusive: from 10:00 to 12:00 keeps 10:00 and 12:00. If from is later
            // than to, the result is empty.
            var range = new List<SnapshotInformation>();
            foreach (var snapshot in Snapshots)
            {
                if (snapshot.TimeOfSnapshot < from)
                    continue;

                if (snapshot.TimeOfSnapshot <= to)
                    range.Add(snapshot);
            }
            return range;
        }

        /// <summary>
        /// Finds snapshot taken in given moment
        /// </summary>
        public SnapshotInformation Find(DateTime timeOfSnapshot)
        {
            // Needs exact DateTime equality and returns the earliest match, or null.
            return Snapshots.FirstOrDefault(x => x.TimeOfSnapshot == timeOfSnapshot);
        }

        /// <summary>
        /// Sorts snapshots in chronological order
        /// </summary>
        protected static void Sort(List<SnapshotInformation> snapshots)
        {
            // Ascending order, so the head of the linked list is the oldest snapshot.
            snapshots.Sort((a, b) => a.TimeOfSnapshot.CompareTo(b.TimeOfSnapshot));
        }
    }
}
