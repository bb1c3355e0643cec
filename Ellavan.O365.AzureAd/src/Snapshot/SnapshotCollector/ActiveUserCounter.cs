/*
 * Counts enabled member accounts for licensing: each user whose AccountEnabled is true and whose
 * UserType is not "Guest" (in any case) adds one to the shared AzureAdLicenseUsageManager.
 */
using System;
using Ellavan.Auditing.Services;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.O365.AzureAd.Snapshot.SnapshotCollector
{
	internal class ActiveUserCounter : Processor<IGraphUser>
	{
		private readonly AzureAdLicenseUsageManager _LicensesCountManager;
		private readonly string _UserType = "Guest";

		public ActiveUserCounter(AzureAdLicenseUsageManager licensesCountManager)
		{
			_LicensesCountManager = licensesCountManager;
		}

		protected override bool ProcessCore(IGraphUser item)
		{
			// Users with no AccountEnabled value, or a false one, are not counted but still return
			// true; only enabled guests return false.
			if (item.AccountEnabled.HasValue)
			{
				if (item.AccountEnabled.Value == true)
				{
					if (!string.IsNullOrEmpty(item.UserType) && string.Equals(item.UserType, _UserType, StringComparison.OrdinalIgnoreCase))
					{
						return false;
					}

					_LicensesCountManager.AddLicenseUser();
				}
			}

			return true;
		}
	}
}
