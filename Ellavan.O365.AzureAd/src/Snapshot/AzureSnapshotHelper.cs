/*
 * Counts users in a snapshot loaded with only empty-user filtering, skipping roles and licenses.
 * Both methods return false with all counts at zero when the info is null, and count each ObjectId
 * only once.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public static class AzureSnapshotHelper
	{
		public static bool TryCountEnabledUsers(AzureSnapshotInfo snapInfo, out int usersCount)
		{
			usersCount = 0;

			if (snapInfo == null)
			{
				return false;
			}

			AzureSnapshot azureSnapshot = AzureSnapshotFactory.CreateSnapshot(
				snapInfo,
				new AzureSnapshotOptions()
				{
					EffectiveRoleMembership = false,
					FilterEmptyUsers = true,
					FilterRoleMembershipByUsers = false,
					UseTemplatesForMissingRoles = false,
					ResolveDirectoryRoles = false,
					ResolveLicenses = false,
				});

			if (azureSnapshot == null)
			{
				return false;
			}

			var users = new HashSet<Guid>();
			foreach (User user in azureSnapshot.Users)
			{
				// Add runs first, so the first occurrence of an id decides. A disabled first copy
				// followed by an enabled duplicate counts zero. A null AccountEnabled counts as
				// not enabled.
				if (users.Add(user.ObjectId) &&
				    user.AccountEnabled == true &&
				    !string.Equals(user.UserType, @"Guest", StringComparison.OrdinalIgnoreCase))
				{
					usersCount++;
				}
			}

			users.Clear();

			return true;
		}

		public static bool TryCountUsageInfo(AzureSnapshotInfo snapInfo,
			out int allUsersCount,
			out int enabledUsersCount,
			out int cloudOnlyUsersCount,
			out int guestUsersCount)
		{
			allUsersCount = 0;
			enabledUsersCount = 0;
			cloudOnlyUsersCount = 0;
			guestUsersCount = 0;

			if (snapInfo == null)
			{
				return false;
			}

			AzureSnapshot azureSnapshot = AzureSnapshotFactory.CreateSnapshot(
				snapInfo,
				new AzureSnapshotOptions()
				{
					EffectiveRoleMembership = false,
					FilterEmptyUsers = true,
					FilterRoleMembershipByUsers = false,
					UseTemplatesForMissingRoles = false,
					ResolveDirectoryRoles = false,
					ResolveLicenses = false,
				});

			if (azureSnapshot == null)
			{
				return false;
			}

			var users = new HashSet<Guid>();
			foreach (User user in azureSnapshot.Users)
			{
				if (!users.Add(user.ObjectId))
				{
					continue;
				}

				allUsersCount++;

				// Guests are counted only as guests, even when enabled. Example: an enabled guest
				// with null OnPremisesSyncEnabled adds one to all, guest and cloud-only, but not
				// to enabled.
				if (string.Equals(user.UserType, @"Guest", StringComparison.OrdinalIgnoreCase))
				{
					guestUsersCount++;
				}
				else if (user.AccountEnabled == true)
				{
					enabledUsersCount++;
				}

				// Null or false both count as cloud-only, for guests and members alike.
				if (user.OnPremisesSyncEnabled != true)
				{
					cloudOnlyUsersCount++;
				}
			}

			users.Clear();

			return true;
		}
	}
}
