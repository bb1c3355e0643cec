/*
 * Builds the membership history tracker for a domain and database path. Credentials come from the
 * account's user name and its secure password converted to a string. If global catalogs are found
 * for the domain, a domain-controller tracker using those addresses is returned. Otherwise the
 * database directory is created and a registry value picks between a forest tracker and an
 * auditing-domain tracker.
 */
using MembershipTracker;
using MembershipTracker.AD;
using MembershipTracker.Interfaces.Core;
using Ellavan.ADA.Common.Registry;
using Ellavan.Auditing.Workflow.Services.ActiveDirectory;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Security;
using System.IO;
using System.Linq;

namespace Ellavan.ADA.Common.MembershipTracking
{
	public static class MembershipHistoryTrackerFactory
	{
		public static IMembershipHistoryTracker GetMembershipHistoryTracker(string domainName, string databasePath, AccountInfo accountInfo)
		{
			var catalogResolver = new GlobalCatalogResolver(domainName);
			var dcAddresses = catalogResolver.GetGlobalCatalogs();
			var credentials = new ADCredentials(accountInfo.UserName, accountInfo.Password.SecureStringToString());

			if (dcAddresses.Any())
			{
				var membershipTracker = MembershipTrackerCoreFactory.GetDomainControllerMembershipTracker(databasePath, dcAddresses, credentials);
				return membershipTracker;
			}

			// The directory is created only on this fallback path; the domain-controller tracker
			// gets the path unchanged.
			FileHelper.CreateDirectoryIfNotExists(Path.GetDirectoryName(databasePath));

			// A value of exactly 1 selects the forest tracker; any other value selects the
			// auditing-domain tracker.
			if (Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.MembershipDataCollectionVersion == 1)
			{
				var membershipTracker = MembershipTrackerCoreFactory.GetForestMembershipTracker(domainName, databasePath, credentials);
				return membershipTracker;
			}
			else
			{
				var membershipTracker = MembershipTrackerCoreFactory.GetAuditingDomainMembershipTracker(domainName, databasePath, credentials);
				return membershipTracker;
			}
		}
	}
}
