/*
 * Groups the four storages that make up one loaded snapshot: users, directory roles, licenses and
 * groups. The fields are readonly and set only in the constructor, so each property always returns
 * the instance passed in. AzureSnapshotFactory fills them and may pass empty storages for parts
 * turned off by options.
 */
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class AzureSnapshot
    {
        private readonly SnapshotStorage<User> _users;
		private readonly SnapshotStorage<DirectoryRole> _directoryRoles;
		private readonly SnapshotStorage<Sku> _licenses;
		private readonly SnapshotStorage<Group> _groups;

        #region Properties
        public SnapshotStorage<User> Users
        {
            get { return _users; }
        }

        public SnapshotStorage<DirectoryRole> DirectoryRoles
		{
			get { return _directoryRoles; }
		}

        public SnapshotStorage<Sku> Licenses
		{
			get { return _licenses; }
		}
		
        public SnapshotStorage<Group> Groups
		{
			get { return _groups; }
		}
		#endregion

        public AzureSnapshot(SnapshotStorage<User> users, SnapshotStorage<DirectoryRole> directoryRoles, SnapshotStorage<Sku> licenses, SnapshotStorage<Group> groups)
        {
            _users = users;
			_directoryRoles = directoryRoles;
			_licenses = licenses;
			_groups = groups;
        }
    }
}
