/*
 * Builds the file paths of one permissions snapshot. Each snapshot lives in a subdirectory of the
 * root path, named from the snapshot time by DateTimeToUtcFullUnderscoreString. Every getter joins
 * that directory with one fixed JSON file name, so all files of a snapshot share one folder.
 * GetSessions works the other way, turning the subdirectory names found under a root back into
 * snapshot times. Nothing here creates or checks directories; the getters only compute strings.
 */
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.Time;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ellavan.O365.MailboxPermissions
{
	public class PermissionsSnapshotPathManager
	{
		private readonly string _mailboxPermissionsPath;

		private readonly DateTime _snapshotTime;

		/// <summary>
		/// The file names are public statics so other code can name a snapshot file without an
		/// instance; renaming one means files written under the old name are no longer found by
		/// these getters.
		/// </summary>
		public static readonly string GetMailboxResultFileName = "GetMailboxResult.json";

		public static readonly string GetGroupObjectsFileName = "GetGroupObjects.json";

		public static readonly string GetGroupSubjectsFileName = "GetGroupSubjects.json";

		public static readonly string SecurityPrincipalFileName = "SecurityPrincipalMetadata.json";

		public static readonly string SecurityPrincipalMembershipFileName = "SecurityPrincipalMembership.json";

		public static readonly string RecipientPermissionFileName = "RecipientPermissions.json";

		public static readonly string UnifiedGroupFileName = "UnifiedGroup.json";

		public static readonly string UnifiedGroupMembershipFileName = "UnifiedGroupMembership.json";

		public static readonly string RecipientFileName = "Recipient.json";

		public static readonly string RoleGroupsFileName = "RoleGroups.json";

		public static readonly string NotResolvedFileName = "NotResolved.json";

		public static readonly string MailFolderFileName = "MailFolder.json";

		public static readonly string MetadataFileName = "Metadata.json";

		/// <summary>
		/// Both values are fixed for the life of the instance, so one manager always points at the
		/// same snapshot folder.
		/// </summary>
		public PermissionsSnapshotPathManager(string mailboxPermissionsPath, DateTime snapshotTime)
		{
			_mailboxPermissionsPath = mailboxPermissionsPath;
			_snapshotTime = snapshotTime;
		}

		public string GetMailboxPermissionsPath()
		{
			return _mailboxPermissionsPath;
		}

		public string GetSnapshotDirectoryPath()
		{
			// Recomputed on each call; every file getter goes through here, so the folder naming
			// is set in this one place.
			return Path.Combine(_mailboxPermissionsPath, _snapshotTime.DateTimeToUtcFullUnderscoreString());
		}

		public string GetMailboxResultPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				GetMailboxResultFileName);
		}

		public string GetGroupObjectsPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				GetGroupObjectsFileName);
		}

		public string GetGroupSubjectsPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				GetGroupSubjectsFileName);
		}

		public string GetSecurityPrincipalPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				SecurityPrincipalFileName);
		}

		public string GetSecurityPrincipalMembershipPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				SecurityPrincipalMembershipFileName);
		}

		public string GetUnifiedGroupsPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				UnifiedGroupFileName);
		}

		public string GetUnifiedGroupsMembershipPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				UnifiedGroupMembershipFileName);
		}

		public string GetRecipientPermissionPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				RecipientPermissionFileName);
		}

		/// <summary>
		/// A missing root gives an empty list. Subdirectories whose names
		/// TryConvertTimestampToDateTime rejects are skipped, so stray folders do not break the
		/// listing.
		/// </summary>
		public static IEnumerable<DateTime> GetSessions(string directory)
		{
			var result = new List<DateTime>();
			if (Directory.Exists(directory))
			{
				// Directory.GetDirectories does not promise any order, so callers that need the
				// latest session must sort the returned times themselves.
				var aSubdirectories = Directory.GetDirectories(directory);
				foreach (string subdirectory in aSubdirectories)
				{
					if (DumpTimeFileManager.TryConvertTimestampToDateTime(new DirectoryInfo(subdirectory).Name, out DateTime timestamp))
					{
						result.Add(timestamp);
					}
				}
			}
			return result;
		}

		public string GetRecipientPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				RecipientFileName);
		}

		public string GetRoleGroupPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				RoleGroupsFileName);
		}

		public string GetNotResolvedPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				NotResolvedFileName);
		}

		public string GetMailFoldersPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				MailFolderFileName);
		}

		public string GetSnapshotMetadataPath()
		{
			return Path.Combine(GetSnapshotDirectoryPath(),
				MetadataFileName);
		}
	}
}
