/*
 * Builds the decompressed snapshot description for the snapshot taken at SnapshotTime. The file
 * path comes from the snapshot repository, and the short-term archive path and scope id come from
 * the Azure AD settings. The sorted flag defaults to false.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	internal class TeamsCollectorSnapshotHelper
	{
		public static AzureSnapshotInfo GetAzureSnapshotInfo(
			AzureAdTeamsCollectorSettings settings,
			bool isSorted = false)
		{
			var fileRepositoryManager = new SnapshotRepositoryManager(settings.SnapshotDirectory);
			var filePath = fileRepositoryManager.CreateFilePath(settings.SnapshotCollectorResult.SnapshotTime);

			var azureInfo =
				AzureSnapshotInfoFactory.CreateDecompressedSnapshot(
					new SnapshotInformation
					{
						Name = filePath,
						TimeOfSnapshot = settings.SnapshotCollectorResult.SnapshotTime
					},
					settings.AzureAdSettings.CommonSettings.AuditArchive.ShortTermArchivePath,
					settings.AzureAdSettings.ScopeSettings.Id,
					isSorted);
			
			return azureInfo; 
		}
	}
}
