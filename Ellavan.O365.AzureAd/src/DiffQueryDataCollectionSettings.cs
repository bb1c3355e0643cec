/*
 * Holds the last and initial data-collection times and formats them as text for logging. Until
 * they are set, both fields stay at default(DateTime), which is DateTime.MinValue.
 */
using System;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureAd
{
	public class DiffQueryDataCollectionSettings
	{
		private DateTime lastDataCollectionTime;

		private DateTime initialDataCollectionTime;

		public DateTime LastDataCollectionTime
		{
			get
			{
				return lastDataCollectionTime;
			}
			set
			{
				lastDataCollectionTime = value;
			}
		}

		public DateTime InitialDataCollectionTime
		{
			get
			{
				return initialDataCollectionTime;
			}
			set
			{
				initialDataCollectionTime = value;
			}
		}

		/// <summary>
		/// Builds a single line of the form { label: time,label: time }, with each time formatted
		/// through the ISO 8601 helper.
		/// </summary>
		public override string ToString()
		{
			return "{ " + $"{Strings.DiffQueryDataCollectionSettingsLastTime}: " + $"{DateTimeFunctions.DateTimeToIso8601String(LastDataCollectionTime)}," + $"{Strings.DiffQueryDataCollectionSettingsInitTime}: " + $"{DateTimeFunctions.DateTimeToIso8601String(InitialDataCollectionTime)}" + " }";
		}
	}
}
