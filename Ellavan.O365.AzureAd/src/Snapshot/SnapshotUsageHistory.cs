/*
 * Reports which snapshot was last used for a scope item. It reads the temporary settings file kept
 * under the scope's managed-object path in the short-term repository. It then turns the current
 * snapshot name stored there into an ISnapshotInformation, with a time derived from that name.
 */
using System;
using Ellavan.Auditing.Services;
using Ellavan.AzureAd.Snapshot;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureAd.DiffQuery;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class SnapshotUsageHistory
	{
		private readonly Guid scopeItemId;

		private readonly string shortTermRepositoryPath;

		public SnapshotUsageHistory(Guid scopeItemId, string shortTermArchivePath)
		{
			this.scopeItemId = scopeItemId;
			this.shortTermRepositoryPath = shortTermArchivePath;
		}

		public bool TryGetLastUsedSnapshot(out ISnapshotInformation snapshot)
		{
			DiffQueryRepositoryPathManager diffQueryRepositoryPathManager = new DiffQueryRepositoryPathManager(scopeItemId, shortTermRepositoryPath);
			SnapshotSettingsManager snapshotSettingsManager = new SnapshotSettingsManager(diffQueryRepositoryPathManager.GetManagedObjectPath());
			SnapshotSettings snapshotSettings = snapshotSettingsManager.DeserializeTempFile();
			if (snapshotSettings == null)
			{
				snapshot = null;
				return false;
			}

			if (string.IsNullOrEmpty(snapshotSettings.CurrentSnapshot))
			{
				snapshot = null;
				return false;
			}

			// The time comes from the snapshot name. A time in the future, or one earlier than the
			// smallest Win32 file time, counts as invalid, so the method reports no snapshot
			// rather than a bad date.
			DateTime fileDateTime = DateTimeFileRepositoryManager.GetFileDateTime(snapshotSettings.CurrentSnapshot);
			if (fileDateTime > DateTime.UtcNow)
			{
				snapshot = null;
				return false;
			}

			if (fileDateTime < DateTimeFunctions.Win32FileTimeMinValue)
			{
				snapshot = null;
				return false;
			}

			snapshot = new SnapshotInformation
			{
				Name = snapshotSettings.CurrentSnapshot,
				TimeOfSnapshot = fileDateTime
			};
			return true;
		}
	}
}
