/*
 * Holds the creation time of the last processed snapshot. By default it is one day after
 * DateTime.MinValue.
 */
using System;

namespace Ellavan.ADA.SitServiceWorkflow
{
	public class SnapshotUpdatingSettings
	{
		DateTime currentSnapshot = DateTime.MinValue.AddDays(1.0);

		/// <summary>
		///     Created time of last processed snapshot.
		/// </summary>
		public DateTime CurrentSanpshot
		{
			get
			{
				return currentSnapshot;
			}
			set
			{
				currentSnapshot = value;
			}
		}

		/// <summary>
		/// Shows CurrentSanpshot in the current culture's default DateTime format.
		/// </summary>
		public override string ToString()
		{
			return $@"Uploading settings: CurrentSnapshot: {CurrentSanpshot}.";
		}
	}
}
