/*
 * Builds filesystem paths for one Azure AD scope item's snapshot data: a per-scope folder under
 * the audit system path, the status file inside it, and timestamp-named teams and membership
 * directories beside a snapshot file. The constructor resolves the scope's repository folder name
 * once through a tenant repository mapper. The managed-object path is then computed on first use
 * and cached. The static directory helpers use no instance state, so they can be called without a
 * constructed manager.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Time;
using System;
using System.IO;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class SnapshotRepositoryPathManager
	{
		/// <summary>
		/// Lost from the tree (its callers pass the scope item and path alone): maps with the
		/// in-process naming handler.
		/// </summary>
		public SnapshotRepositoryPathManager(Guid scopeItemId, string shortTermArchivePath)
			: this(scopeItemId, shortTermArchivePath, new AzureAdScopeNamingHandler(shortTermArchivePath))
		{
		}

		private readonly RepositoryAzureAdPathManager RepositoryPathManager;
		private readonly string ScopeItemRepositoryFolderName;

		public const string SnapshotFolderName = "Snapshot";

		public const string StatusFileName = "Status.xml";

		public const string MembershipSuffix = "_membership";

		public const string TeamsSuffix = "_teams";

		public SnapshotRepositoryPathManager(Guid scopeItemId, string shortTermArchivePath, ScopeNamingHandler namingHandler)
		{
			RepositoryPathManager = new RepositoryAzureAdPathManager(shortTermArchivePath);
			var tenantMepper = new AzureAdTenantRepositoryMapper(shortTermArchivePath, namingHandler);
			ScopeItemRepositoryFolderName = tenantMepper.GetRepositoryMapPath(scopeItemId);
		}

		/// <summary>
		/// Cache for GetManagedObjectPath; null means it has not been computed yet.
		/// </summary>
		string ManagedObjectPath = null;

		public string GetManagedObjectPath()
		{
			if (ManagedObjectPath == null)
			{
				// A "_" is appended to the mapped folder name, so a mapped name "abc" yields
				// "<audit system path>\abc_".
				ManagedObjectPath = Path.Combine(RepositoryPathManager.GetAuditSystemPath(), string.Concat(ScopeItemRepositoryFolderName, "_"));
			}

			return ManagedObjectPath;
		}

		public string GetStatusFilePath()
		{
			return Path.Combine(GetManagedObjectPath(), StatusFileName);
		}

		public static string GetTeamsDirectory(ISnapshotInformation snapshotInfo)
		{
			// The directory containing the snapshot file named by Name is used as the parent.
			return GetTeamsDirectory(Path.GetDirectoryName(snapshotInfo.Name), snapshotInfo.TimeOfSnapshot);
		}

		public static string GetTeamsDirectory(string snapshotDirectory, DateTime snapshotTime)
		{
			// The name is the snapshot time formatted by DateTimeToUtcUnderscoreStringWithoutMs
			// plus "_teams". Unlike the membership variant, this directory is not created on disk.
			var directoryName = snapshotTime.DateTimeToUtcUnderscoreStringWithoutMs() + TeamsSuffix;

			return Path.Combine(snapshotDirectory, directoryName);
		}

		public static string GetMembershipDirectory(ISnapshotInformation snapshotInfo)
		{
			return GetMembershipDirectory(Path.GetDirectoryName(snapshotInfo.Name), snapshotInfo.TimeOfSnapshot);
		}

        public static string GetMembershipDirectory(string snapshotDirectory, DateTime snapshotTime)
        {
            var directoryName = snapshotTime.DateTimeToUtcUnderscoreStringWithoutMs() + MembershipSuffix;

            var result = Path.Combine(snapshotDirectory, directoryName);

            // Creates the membership directory when it is missing, so callers always receive an
            // existing folder. Directory.CreateDirectory also creates any missing parent
            // directories.
            if (!Directory.Exists(result))
			{
                Directory.CreateDirectory(result);
            }
			
            return result;
        }
	}
}
