/*
 * Produces AzureSnapshotInfo for one scope's snapshot. The repository path manager gives the
 * managed-object directory, and the temp manager decompresses the snapshot into a temporary path
 * when needed. GetLastDecompressedSnapshot takes the last snapshot the information manager lists
 * for that directory and returns null when there is none.
 */
using System;
using System.IO;
using System.Linq;
using Ellavan.Common;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class AzureSnapshotInfoFactory
	{
		public static AzureSnapshotInfo CreateDecompressedSnapshot(ISnapshotInformation snapshot,
			string shortTermArchivePath,
			Guid scopeId, 
			bool teams = false,
			bool membership = false)
		{
			var repositoryPathManager = new SnapshotRepositoryPathManager(scopeId, shortTermArchivePath);
			string snapshotDirectory = repositoryPathManager.GetManagedObjectPath();

			var snapshotTempManager = new SnapshotTempManager(scopeId, shortTermArchivePath, teams, membership);
			// The teams and membership flags go to the temp manager, which decides what gets
			// decompressed.
			string tempSnapshotPath = snapshotTempManager.DecompressToTempIfNeeded(snapshot);

			var azureSnapshotInfo = new AzureSnapshotInfo
			{
				Path = tempSnapshotPath,
				SnapshotDirectory = snapshotDirectory,
				SnapshotTime = snapshot.TimeOfSnapshot,
			};

			return azureSnapshotInfo;
		}

		public static AzureSnapshotInfo GetLastDecompressedSnapshot(AzureAdSettings settings)
		{
			// This overload always passes false for both teams and membership.
			return GetLastDecompressedSnapshot(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
        }

        public static AzureSnapshotInfo GetLastDecompressedSnapshot(Guid scopeId, 
			string shortTermArchivePath, 
			bool teams = false, 
			bool membership = false)
		{
			AzureSnapshotInfo azureSnapshotInfo = null;

			string snapshotDirectory = new SnapshotRepositoryPathManager(scopeId, shortTermArchivePath).GetManagedObjectPath();

			// LastOrDefault relies on the manager's listing order and yields null for an empty
			// directory.
			SnapshotInformation snapshotInformation = new SnapshotInformationManagerFactoryNew()
				.GetManager(snapshotDirectory).Snapshots.LastOrDefault();
			if (snapshotInformation != null)
			{
				azureSnapshotInfo =
					AzureSnapshotInfoFactory.CreateDecompressedSnapshot(snapshotInformation, shortTermArchivePath, scopeId, teams, membership);
			}

			return azureSnapshotInfo;
		}
	}
}
