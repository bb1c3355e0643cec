/*
 * Keeps an in-memory count of licensed users and reports it through LicenseUsageManager under the
 * Azure AD users counter.
 */
using System;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.O365.AzureAd.Resources;

namespace Ellavan.O365.AzureAd.Snapshot.SnapshotCollector
{
	public class AzureAdLicenseUsageManager
	{
		private readonly LicenseUsageManager _LicenseUsageManager;
		private int _UsersCount;

		public AzureAdLicenseUsageManager(Guid auditedSystemGuid, Guid managedObjectGuid)
		{
			_LicenseUsageManager = new LicenseUsageManager(auditedSystemGuid, managedObjectGuid);
		}

		public void AddLicenseUser()
		{
			_UsersCount++;
		}

		public void AddLicenseUsers(int count)
		{
			_UsersCount += count;
		}

		public void WriteLicenseCounter()
		{
			// Writes the running total without resetting it, so call it after counting is
			// finished; a second call writes the same cumulative value again.
			_LicenseUsageManager.SetUsedLicensesCountSafe(_UsersCount, TechnicalResources.LicenseUsageCounterAzureADUsers);
		}
	}
}
