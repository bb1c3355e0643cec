/*
 * Carries one timestamp, UsageTimestamp, which LicenseUsageStatisticsManager loads from and saves
 * to its settings file.
 */
using System;

namespace Ellavan.O365.AzureAd
{
	public class LicenseUsageSettings
	{
		private DateTime _managementEventsTimeStamp;

		public DateTime UsageTimestamp
		{
			get { return _managementEventsTimeStamp; }
			set { _managementEventsTimeStamp = value; }
		}
	}
}
