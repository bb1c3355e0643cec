/*
 * Immutable group of five TimeSpan values: a refresh period, three cleaning periods for caches,
 * local storage and remote storage, and a timeout for stopping the container task manager. Using
 * TimeSpan carries the unit with each value, unlike the int-based settings beside it. The
 * constructor stores the values as given, so TimeSpan.Zero or negative spans are accepted. All
 * five parameters share one type, so argument order must match.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
	internal class Timeouts
	{
		private readonly TimeSpan refreshPeriod;

		private readonly TimeSpan cleanCachesPeriod;

		private readonly TimeSpan cleanLocalStoragePeriod;

		private readonly TimeSpan cleanRemoteStoragePeriod;

		private readonly TimeSpan stopContainerTaskManagerTimeout;

		public TimeSpan RefreshPeriod
		{
			get
			{
				return refreshPeriod;
			}
		}

		public TimeSpan CleanCachesPeriod
		{
			get
			{
				return cleanCachesPeriod;
			}
		}

		public TimeSpan CleanLocalStoragePeriod
		{
			get
			{
				return cleanLocalStoragePeriod;
			}
		}

		public TimeSpan CleanRemoteStoragePeriod
		{
			get
			{
				return cleanRemoteStoragePeriod;
			}
		}

		public TimeSpan StopContainerTaskManagerTimeout
		{
			get
			{
				return stopContainerTaskManagerTimeout;
			}
		}

		public Timeouts(TimeSpan refreshPeriod, TimeSpan cleanCachesPeriod, TimeSpan cleanLocalStoragePeriod, TimeSpan cleanRemoteStoragePeriod, TimeSpan stopContainerTaskManagerTimeout)
		{
			this.refreshPeriod = refreshPeriod;
			this.cleanCachesPeriod = cleanCachesPeriod;
			this.cleanLocalStoragePeriod = cleanLocalStoragePeriod;
			this.cleanRemoteStoragePeriod = cleanRemoteStoragePeriod;
			this.stopContainerTaskManagerTimeout = stopContainerTaskManagerTimeout;
		}
	}
}
