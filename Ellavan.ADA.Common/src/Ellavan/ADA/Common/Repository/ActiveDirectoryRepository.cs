/*
 * Manages the snapshot files and session metadata files kept in one directory. It uses two
 * SnapshotInformationManager instances that differ only in file extension. Every operation runs
 * through ImpersonatorInvoker.TryImpersonate with the supplied impersonator and does nothing when
 * the directory is missing. In that case the read methods return empty collections. Metadata files
 * are deserialized into SessionMetadata objects. DoRetention deletes snapshot files and metadata
 * files by their time against a retention date, under different rules for each.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Ellavan.Common.Services.Impersonation;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.Repository
{
    public class ActiveDirectoryRepository
    {
        public ActiveDirectoryRepository(string directory, IImpersonator impersonator)
        {
            this.directory = directory;

            // Both managers scan the same directory; only the file extension they look for
            // differs.
            snapshots = new SnapshotInformationManager(directory, ADAConstants.SNAPSHOT_FILE_EXTENTION, SnapshotType.File, true);
            snapshotMetadata = new SnapshotInformationManager(directory, ADAConstants.SNAPSHOT_METADATA_FILE_EXTENTION, SnapshotType.File, true);

            this.impersonator = impersonator;
        }

        public Collection<SnapshotInformation> GetActiveDirectorySnapshots()
        {
            Collection<SnapshotInformation> snaps = new Collection<SnapshotInformation>();

            ImpersonatorInvoker.TryImpersonate(() =>
            {
                // The existence check runs inside the impersonated call, so it uses the same
                // identity as the listing that follows.
                if (Directory.Exists(this.Path) == true)
                    snaps.AddRange(this.snapshots.Snapshots);
            }, this.impersonator);
            return snaps;
        }

        public Collection<SessionMetadata> GetActiveDirectorySessionMetadata()
        {
            Collection<SessionMetadata> sessions = new Collection<SessionMetadata>();

            ImpersonatorInvoker.TryImpersonate(() =>
            {
                if (Directory.Exists(this.Path) == true)
                {
                    foreach (SnapshotInformation snapshotmeta in this.snapshotMetadata.Snapshots)
                    {
                        // A file that fails to open or deserialize is skipped silently, and the
                        // remaining files are still read.
                        try
                        {
                            XmlObjectSerializer<SessionMetadata> serializer = new XmlObjectSerializer<SessionMetadata>();
                            // The snapshot's Name is used as the full file path, opened read-only
                            // with shared reads allowed.
                            using (FileStream stream = new FileStream(snapshotmeta.Name, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                sessions.Add(serializer.Deserialize(stream));
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }, this.impersonator);
            return sessions;
        }

		public void DoRetention(DateTime retentionDate)
		{
			ImpersonatorInvoker.TryImpersonate(() =>
			                                   {
			                                   if (Directory.Exists(this.Path) == true)
			                                   {
				                                   // Deletes a snapshot only when a later one in
				                                   // enumeration order follows it, so the last
				                                   // enumerated snapshot is never deleted. Once a
				                                   // snapshot at or after the cutoff is reached, last
				                                   // stops moving, and nothing after it is deleted.
				                                   // Example: old A, old B, new C gives delete A,
				                                   // delete B, keep C; old A, old B gives delete A,
				                                   // keep B.
				                                   SnapshotInformation last = default(SnapshotInformation);
				                                   foreach (SnapshotInformation snapshot in this.snapshots.Snapshots)
				                                   {
					                                   if (last == null)
					                                   {
						                                   last = snapshot;
					                                   }
					                                   else if (last.TimeOfSnapshot < retentionDate.ToUniversalTime())
					                                   {
						                                   FileHelper.DeleteFileSafe(last.Name);
						                                   last = snapshot;
					                                   }
				                                   }
				                                   // Metadata files are judged one by one against the
				                                   // cutoff, with no file kept back, so even the newest
				                                   // old metadata file is deleted.
				                                   foreach (SnapshotInformation snapshotmeta in this.snapshotMetadata.Snapshots)
				                                   {
					                                   // ToUniversalTime converts a Local or Unspecified
					                                   // retentionDate to UTC before the comparison and
					                                   // leaves a Utc value unchanged.
					                                   if (snapshotmeta.TimeOfSnapshot < retentionDate.ToUniversalTime())
					                                   {
						                                   FileHelper.DeleteFileSafe(snapshotmeta.Name);
					                                   }
				                                   }
			                                   }
			                                   }, this.impersonator);
		}

        public string Path
        {
            get { return this.directory; }
        }

        private IImpersonator impersonator;
        private SnapshotInformationManager snapshots;
        private SnapshotInformationManager snapshotMetadata;
        private readonly string directory;
    }
}
