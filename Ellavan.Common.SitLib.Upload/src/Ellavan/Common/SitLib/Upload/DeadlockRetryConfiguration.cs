using System;

namespace Ellavan.Common.SitLib.Upload
{
	public class DeadlockRetryConfiguration
	{
		private readonly TimeSpan delay;
		private readonly int count;
		private readonly bool firstErrorOnly;

		/// <summary>
		/// Values are stored as given, with no range checks; a zero count or delay is kept as it
		/// is.
		/// </summary>
		public DeadlockRetryConfiguration(int count, TimeSpan delay, bool firstErrorOnly)
		{
			this.count = count;
			this.delay = delay;
			this.firstErrorOnly = firstErrorOnly;
		}

		/// <summary>
		/// Retries on every deadlock error, not only on the first one.
		/// </summary>
		public DeadlockRetryConfiguration(int count, TimeSpan delay)
			: this(count, delay, false)
		{
		}

		/// <summary>
		/// The product's default: 5 retries, 1 second apart (as in the containers' default
		/// configuration).
		/// </summary>
		public DeadlockRetryConfiguration()
			: this(5, TimeSpan.FromSeconds(1))
		{
		}

		public TimeSpan Delay
		{
			get
			{
				return this.delay;
			}
		}

		public int Count
		{
			get
			{
				return this.count;
			}
		}

		public bool FirstErrorOnly
		{
			get
			{
				return this.firstErrorOnly;
			}
		}
	}
}
