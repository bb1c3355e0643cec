/*
 * Switches read by AzureSnapshotFactory.CreateSnapshot, each true by default, so a new instance
 * turns on all loading and filtering. The copy constructor copies all eight values, so a caller
 * can start from a shared instance such as DefaultOptions and change one without touching it.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	public class AzureSnapshotOptions
	{
		/// <summary>
		/// When false, the factory uses a stub membership storage and never reads the membership
		/// directories.
		/// </summary>
		private bool _groupMembershipEnabled = true;

		/// <summary>
		/// When true, the directory role storage also gets a group map read from the snapshot.
		/// </summary>
		private bool _effectiveRoleMembership = true;
		private bool _filterEmptyUsers = true;
		/// <summary>
		/// When true, groups pass through an empty-group filter; otherwise the group storage gets
		/// null.
		/// </summary>
		private bool _filterEmptyGroups = true;
		/// <summary>
		/// When true, role member ids are checked against the filtered user map.
		/// </summary>
		private bool _filterRoleMembershipByUsers = true;
		private bool _useTemplatesForMissingRoles = true;
		/// <summary>
		/// When false, directory roles and their templates are not loaded at all, and an empty
		/// storage is used instead.
		/// </summary>
		private bool _resolveDirectoryRoles = true;
		/// <summary>
		/// When false, users are built against an empty license storage.
		/// </summary>
		private bool _resolveLicenses = true;

		public AzureSnapshotOptions()
		{
		}

		public AzureSnapshotOptions(AzureSnapshotOptions options)
		{
			GroupMembershipEnabled = options.GroupMembershipEnabled;
			EffectiveRoleMembership = options.EffectiveRoleMembership;
			FilterEmptyUsers = options.FilterEmptyUsers;
			FilterEmptyGroups = options.FilterEmptyGroups;
			FilterRoleMembershipByUsers = options.FilterRoleMembershipByUsers;
			UseTemplatesForMissingRoles = options.UseTemplatesForMissingRoles;
			ResolveDirectoryRoles = options.ResolveDirectoryRoles;
			ResolveLicenses = options.ResolveLicenses;
		}

		public bool GroupMembershipEnabled
		{
			get { return _groupMembershipEnabled; }
			set { _groupMembershipEnabled = value; }
		}

		public bool EffectiveRoleMembership
		{
			get { return _effectiveRoleMembership; }
			set { _effectiveRoleMembership = value; }
		}

		public bool FilterEmptyUsers
		{
			get { return _filterEmptyUsers; }
			set { _filterEmptyUsers = value; }
		}
		public bool FilterEmptyGroups
		{
			get { return _filterEmptyGroups; }
			set { _filterEmptyGroups = value; }
		}

		public bool FilterRoleMembershipByUsers
		{
			get { return _filterRoleMembershipByUsers; }
			set { _filterRoleMembershipByUsers = value; }
		}

		public bool UseTemplatesForMissingRoles
		{
			get { return _useTemplatesForMissingRoles; }
			set { _useTemplatesForMissingRoles = value; }
		}
		public bool ResolveDirectoryRoles
		{
			get { return _resolveDirectoryRoles; }
			set { _resolveDirectoryRoles = value; }
		}

		public bool ResolveLicenses
		{
			get { return _resolveLicenses; }
			set { _resolveLicenses = value; }
		}
	}
}
