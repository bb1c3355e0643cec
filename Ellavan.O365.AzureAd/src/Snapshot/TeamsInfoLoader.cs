/*
 * Lists, for every snapshot in the repository, the path of its teams data file together with that
 * snapshot's time. The list is built eagerly and returned whole, so an empty repository yields an
 * empty list.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	using System.Collections.Generic;

	public class TeamsInfoLoader : ISnapshotInfoLoader
	{
		private readonly SnapshotInformationManager snapshotInfoManager;

		public TeamsInfoLoader(string snapshotRepository)
		{
			snapshotInfoManager = new SnapshotInformationManager(new SnapshotRepositoryManager(snapshotRepository));
		}

		public IEnumerable<SnapshotInformation> LoadSnapshotInformation()
		{
			var snapshots = new List<SnapshotInformation>();

			foreach (var snapshot in snapshotInfoManager.Snapshots)
			{
				// The teams directory is derived from each snapshot, so the data path follows that
				// snapshot's own location.
				var teamsManager = new TeamsSnapshotManager(SnapshotRepositoryPathManager.GetTeamsDirectory(snapshot));

				var snapshotInfo = new SnapshotInformation
				{
					Name = teamsManager.GetTeamsDataPath(),
					TimeOfSnapshot = snapshot.TimeOfSnapshot
				};

				snapshots.Add(snapshotInfo);
			}

			return snapshots;
		}
	}
}
