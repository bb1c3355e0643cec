/*
 * Deletes outdated permissions snapshot directories but always spares the newest one. Each
 * subdirectory whose name parses as a full UTC underscore timestamp becomes a snapshot keyed by
 * that time, and other subdirectories are never touched. Snapshots older than the retention window
 * are removed, except the newest snapshot overall, even when that one is outdated too.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.MailboxAudit
{
	public class PermissionsSnapshotRetention
	{
        public PermissionsSnapshotRetention(int retentionDays)
        {
            permissionsSnapshotStorageRetentionInDays = retentionDays;
        }
        public void RetainExceptLast(string directory)
        {
            // A missing directory is a no-op rather than an error.
            if (!Directory.Exists(directory))
            {
                return;
            }

            var permissionsSnapshotDictionary = GetPermissionsSnapshotDictionary(directory);

            if (permissionsSnapshotDictionary.Any())
            {
                // For example, with 30 days and snapshots aged 40, 35 and 10 days, the cutoff
                // marks the 40- and 35-day snapshots as outdated. A negative day count moves the
                // cutoff into the future.
                var permissionsSnapshotsRetainDate = DateTime.UtcNow -
                                                      new TimeSpan(permissionsSnapshotStorageRetentionInDays, 0, 0, 0);

                var permissionsOutdatedSnapshotSelection = permissionsSnapshotDictionary
                    .Where(i => i.Key < permissionsSnapshotsRetainDate)
                    .ToList();

                if (!permissionsOutdatedSnapshotSelection.Any())
                { 
                    return;
                }

                // The newest snapshot is taken from all snapshots, not only the outdated ones. If
                // every snapshot is outdated, say aged 40 and 35 days, the 35-day one is kept and
                // only the 40-day one is deleted.
                var permissionsSnapshotLatest = permissionsSnapshotDictionary
                    .OrderBy(i => i.Key)
                    .Last();

                Trace.TraceInformation("Last permissions snapshot is '" + (permissionsSnapshotLatest.Value ?? string.Empty) + "'.");

                
				var permissionsSnapshotsToRemove = permissionsOutdatedSnapshotSelection
				    .Where(i => i.Key != permissionsSnapshotLatest.Key);

				foreach (var permissionsSnapshot in permissionsSnapshotsToRemove)
                {
					Trace.TraceInformation("Outdated permissions snapshot is '" + (permissionsSnapshot.Value ?? string.Empty) + "'.");
                    FileHelper.DeleteDirectorySafe(permissionsSnapshot.Value, true);
                } 
            }
        }
        /// <summary>
        /// Keys come from the last path segment with its extension part removed. Two names that
        /// parse to the same timestamp make Dictionary.Add throw ArgumentException.
        /// </summary>
        private IDictionary<DateTime, string> GetPermissionsSnapshotDictionary(
            string permissionSnapshotDirectory
        )
        {
            var permissionsSnapshotDictionary = new Dictionary<DateTime, string>();
            var permissionSnapshotDirectories = Directory.GetDirectories(permissionSnapshotDirectory);
            

            foreach (var snapshotDir in permissionSnapshotDirectories)
            {
                var dirWithoutExtension = Path.GetFileNameWithoutExtension(snapshotDir);
                if (DateTimeFunctions.TryParseFullUtcUnderscoreString(dirWithoutExtension, out var snapshotDateTime))
                {
                    permissionsSnapshotDictionary.Add(snapshotDateTime, snapshotDir);
                }
            }

            return permissionsSnapshotDictionary;
        }
        private readonly int permissionsSnapshotStorageRetentionInDays;
	}
}
