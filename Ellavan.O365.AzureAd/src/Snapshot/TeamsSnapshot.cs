/*
 * Holds the teams, users and groups storages of one snapshot together, each read-only after
 * construction.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	public class TeamsSnapshot
	{
		public TeamsSnapshot(TeamsStorage teams, SnapshotStorage<User> users, SnapshotStorage<Group> groups)
		{
			Teams = teams;
			Users = users;
			Groups = groups;
		}

		public TeamsStorage Teams { get; }

		public SnapshotStorage<User> Users { get; }

		public SnapshotStorage<Group> Groups { get; }

	}
}
