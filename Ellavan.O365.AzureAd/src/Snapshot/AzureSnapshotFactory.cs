/*
 * Assembles an AzureSnapshot from a decompressed snapshot's info, with options deciding which
 * parts are loaded and how they are filtered. Licenses are built first and handed to the user
 * storage. The user map and user filter are then reused to filter directory role members. Group
 * memberships come from membership directories tied to the snapshot time. Turned-off parts get
 * storages that find nothing, and membership loading falls back to a stub on any exception, so
 * missing membership data does not stop snapshot creation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class AzureSnapshotFactory
	{
		/// <summary>
		/// Shared mutable instance: changing it alters every later single-argument CreateSnapshot
		/// call. GroupMembershipEnabled and FilterEmptyGroups keep their class defaults, which are
		/// true.
		/// </summary>
		public static AzureSnapshotOptions DefaultOptions = new AzureSnapshotOptions
		{
			EffectiveRoleMembership = true,
			FilterRoleMembershipByUsers = true,
			FilterEmptyUsers = true,
			UseTemplatesForMissingRoles = true,
			ResolveDirectoryRoles = true,
			ResolveLicenses = true,
		};


		public static AzureSnapshot CreateSnapshot(AzureSnapshotInfo snapInfo)
		{
			return CreateSnapshot(snapInfo, DefaultOptions);
		}

		public static AzureSnapshot CreateSnapshot(AzureSnapshotInfo snapInfo, AzureSnapshotOptions options)
		{
			SnapshotStorage<Sku> licenses = options.ResolveLicenses
				? (SnapshotStorage<Sku>)new LicenseStorage(snapInfo)
				: new EmptySnapshotStorage<Sku>();

			// A null filter means no users are dropped.
			IFilter<User> userFilter = options.FilterEmptyUsers ? new EmptyUserFilter() : null;
			var userMap = SnapshotObjectIdMapProvider.GetMap<User>(snapInfo, UserConverter.Convert);
			var users = new UserStorage(userMap, licenses, userFilter);

			var groupMemberships = GetGroupMemberShipStorage(snapInfo, options);

			IFilter<Group> groupFilter = options.FilterEmptyGroups ? new EmptyGroupFilter() : null;
			var groupMap = SnapshotObjectIdMapProvider.GetMap<Group>(snapInfo, GroupConverter.Convert);
			var groups = new GroupStorage(groupMap, groupFilter, groupMemberships);

			IFilter<Guid> roleMemberIdFilter = null;
			if (options.FilterRoleMembershipByUsers)
			{
				// Built from the same map and filter as the user storage, so role members are
				// judged against the same users.
				roleMemberIdFilter = new FilterMapAbsenceWrap<Guid, User>(userMap, userFilter);
			}

			IEnumerable<DirectoryRoleTemplate> templates = null;
			if (options.UseTemplatesForMissingRoles)
			{
				templates =
					SnapshotObjectIdMapProvider.GetMap(snapInfo, DirectoryRoleTemplateConverter.Convert);
			}

			// With EffectiveRoleMembership, a second group map is read from the snapshot and
			// handed to role storage; otherwise null is passed.
			SnapshotStorage<DirectoryRole> directoryRoles = options.ResolveDirectoryRoles
				? (SnapshotStorage<DirectoryRole>)new DirectoryRoleStorage(SnapshotObjectIdMapProvider.GetMap(snapInfo, DirectoryRoleConverter.Convert),
					templates,
					options.EffectiveRoleMembership ? SnapshotObjectIdMapProvider.GetMap(snapInfo, GroupConverter.Convert) : null,
					roleMemberIdFilter)
				: new EmptySnapshotStorage<DirectoryRole>();
			return new AzureSnapshot(users, directoryRoles, licenses, groups);
		}

		internal class EmptySnapshotStorage<T> : SnapshotStorage<T>
		{
			public override T FindOne(SearchRequest request)
			{
				return default(T);
			}

			public override IEnumerable<T> FindAll(SearchRequest request)
			{
				return Enumerable.Empty<T>();
			}

			public override IEnumerator<T> GetEnumerator()
			{
				yield break;
			}
		}

		private static SnapshotStorage<GroupMembership> GetGroupMemberShipStorage(AzureSnapshotInfo azureSnapshotInfo,
			AzureSnapshotOptions snapshotOptions)
		{
			SnapshotStorage<GroupMembership> storage;

			try
			{
				if (!snapshotOptions.GroupMembershipEnabled)
				{
					Trace.TraceInformation(@"Membership was disabled. Membership storage is not filled.");
					storage = new SnapshotStorageStub<GroupMembership>();
					return storage;
				}

				// One membership directory sits beside the decompressed snapshot file and the
				// other under the repository snapshot directory, both keyed by snapshot time.
				string tempMembershipDirectory = SnapshotRepositoryPathManager.GetMembershipDirectory(
					Path.GetDirectoryName(azureSnapshotInfo.Path),
					azureSnapshotInfo.SnapshotTime);

				string membershipDirectory = SnapshotRepositoryPathManager.GetMembershipDirectory(
					azureSnapshotInfo.SnapshotDirectory,
					azureSnapshotInfo.SnapshotTime);

				var membershipSnapshotHealthManager = new MembershipSnapshotHealthManager(
					tempMembershipDirectory,
					membershipDirectory);

				bool membershipPresent = membershipSnapshotHealthManager.CheckHealth(false);

				// When the health check reports no membership data, the storage is an empty stub
				// rather than an error.
				if (!membershipPresent)
				{
					storage = new SnapshotStorageStub<GroupMembership>();
					return storage;
				}

				var membershipManager = new MembershipSnapshotManager(
					tempMembershipDirectory,
					membershipDirectory);

				storage = new GroupMembershipStorage(membershipManager.GetAllIdMaps());
			}
			catch (Exception ex)
			{
				Trace.TraceError(@"Failed to upload group membership with an exception: {0}", ex.ToString());
				storage = new SnapshotStorageStub<GroupMembership>();
			}

			return storage;
		}
	}
}
