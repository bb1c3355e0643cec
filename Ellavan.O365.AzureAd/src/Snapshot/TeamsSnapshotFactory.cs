/*
 * Builds a read-only teams snapshot for one Azure snapshot by opening the teams maps, then the
 * user and group maps, and bundling the three storages. Data files are read beside the snapshot
 * file, while id maps come from the snapshot directory. Member and owner maps are skipped when
 * only team properties are wanted.
 */
using System.IO;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class TeamsSnapshotFactory
	{
		public static TeamsSnapshot CreateSnapshot(AzureSnapshotInfo snapInfo, bool onlyTeamProperties = false)
		{
			// Team data sits in the teams folder under the directory that holds the snapshot file.
			// The maps folder is resolved the same way from SnapshotDirectory, for the same
			// snapshot time.
			string dataFolder = SnapshotRepositoryPathManager.GetTeamsDirectory(Path.GetDirectoryName(snapInfo.Path), snapInfo.SnapshotTime);
			string mapsFolder = SnapshotRepositoryPathManager.GetTeamsDirectory(snapInfo.SnapshotDirectory, snapInfo.SnapshotTime);
			TeamsSnapshotManager snapshotManager = new TeamsSnapshotManager(dataFolder, mapsFolder);

			var teamsMap = snapshotManager.GetIdMap();
			var teamsInternalIdMap = snapshotManager.GetInternalIdMap();

			// With onlyTeamProperties set, the storage gets no membership or ownership maps, so
			// found teams keep whatever Members and Owners they were stored with.
			TeamsStorage teams = onlyTeamProperties ? new TeamsStorage(teamsMap, teamsInternalIdMap) :
				                                          new TeamsStorage(teamsMap, teamsInternalIdMap,
					                                          snapshotManager.GetMembershipIdMap(),
					                                          snapshotManager.GetOwnershipIdMap());

			var usersMap = SnapshotObjectIdMapProvider.GetMap(
				snapInfo, 
				UserConverter.Convert);
			UserStorage users = new UserStorage(usersMap, new LicenseStorage(snapInfo), new EmptyUserFilter());

			var groupsMap = SnapshotObjectIdMapProvider.GetMap(
				snapInfo, 
				GroupConverter.Convert);
			GroupStorage groups = new GroupStorage(groupsMap, null, null);

			return new TeamsSnapshot(teams, users, groups);
		}
	}
}
