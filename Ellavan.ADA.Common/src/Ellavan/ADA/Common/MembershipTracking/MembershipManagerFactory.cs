/*
 * Static helpers that choose between a real MembershipManager, a CachedMembershipManager and the
 * do-nothing MembershipManagerStub, based on flags, registry values and whether the database
 * exists.
 */
using Ellavan.ADA.Common.Registry;
using Ellavan.Auditing.Workflow.Services.ActiveDirectory;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Compression;
using System.Diagnostics;

namespace Ellavan.ADA.Common.MembershipTracking
{
	public class MembershipManagerFactory
	{
		/// <summary>
		/// Returns the stub only when collection is disabled; no registry value is consulted here.
		/// </summary>
		public static IMembershipManager GetWhoMembershipTracker(string domainName, bool membershipDataCollectionEnabled, IDatabase database, AccountInfo accountInfo)
		{
			if (!membershipDataCollectionEnabled)
			{
				Trace.TraceInformation("Membership collection disabled by \"MembershipDataCollection\" registry parameter");
				return new MembershipManagerStub();
			}

			Trace.TraceInformation("Membership collection enabled by \"MembershipDataCollection\" registry parameter");

			return GetMembershipTracker(domainName, database, accountInfo);
		}

		/// <summary>
		/// Disabled collection still gives a real manager when the NestedGroupsMembership registry
		/// value is 1; the stub is returned only when both are off.
		/// </summary>
		public static IMembershipManager GetMembershipTracker(string domainName, bool membershipDataCollectionEnabled, IDatabase database, AccountInfo accountInfo)
		{
			if (!membershipDataCollectionEnabled && Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.NestedGroupsMembership != 1)
			{
				Trace.TraceInformation("Membership collection disabled by \"MembershipDataCollection\" and \"NestedGroupsMembership\" registry parameters");
				return new MembershipManagerStub();
			}

			Trace.TraceInformation("Membership collection enabled by \"MembershipDataCollection\" registry parameter");
			return GetMembershipTracker(domainName, database, accountInfo);
		}

		/// <summary>
		/// Always builds a real MembershipManager, with no flag or existence checks.
		/// </summary>
		public static IMembershipManager GetMembershipTracker(string domainName, IDatabase database, AccountInfo accountInfo)
		{
			return new MembershipManager(domainName, database, accountInfo);
		}

		/// <summary>
		/// A null or non-existent database gives the stub; otherwise a CachedMembershipManager is
		/// opened on the database's name.
		/// </summary>
		public static IMembershipManager GetLegacyMembershipTracker(IDatabase database)
		{
			if ((database == null) || !database.Exist)
			{
				return new MembershipManagerStub();
			}

			return new CachedMembershipManager(database.Name);
		}
	}
}
