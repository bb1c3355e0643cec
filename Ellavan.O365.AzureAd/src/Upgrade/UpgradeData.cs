using System;

namespace Ellavan.O365.AzureAd.Upgrade
{
	/// <summary>
	/// Version and time of the last upgrade, persisted by UpgradeDataManager.
	/// </summary>
	public class UpgradeData
	{
		public double Version { get; set; }
		public DateTime UpgradeTimestamp { get; set; }

		public override string ToString()
		{
			return
				$"version: {Version}, upgrade timestamp: {UpgradeTimestamp}";
		}
	}
}
