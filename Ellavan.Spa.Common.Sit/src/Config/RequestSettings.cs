/*
 * Immutable bundle of nine integer request settings: a timeout, a delay, retries with an interval
 * and a factor, separate retry caps for throttling and network errors, a network-error delay and a
 * maximum response length. Values are fixed in the constructor and exposed only through getters,
 * with no range checks, so zero or negative values pass through as given.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
	/// <summary>
	/// Serializable lets field-based serializers that honour the attribute write and restore the
	/// private readonly fields.
	/// </summary>
	[Serializable]
	internal class RequestSettings
	{
		private readonly int requestTimeout;

		private readonly int requestDelay;

		private readonly int retryCount;

		private readonly int retryInterval;

		private readonly int retryFactor;

		private readonly int throttlingErrorRetryMaxCount;

		private readonly int networkErrorRetryMaxCount;

		private readonly int networkErrorDelay;

		private readonly int maxResponseLength;

		public int RequestTimeout
		{
			get
			{
				return requestTimeout;
			}
		}

		public int RequestDelay
		{
			get
			{
				return requestDelay;
			}
		}

		public int RetryCount
		{
			get
			{
				return retryCount;
			}
		}

		public int RetryInterval
		{
			get
			{
				return retryInterval;
			}
		}

		public int RetryFactor
		{
			get
			{
				return retryFactor;
			}
		}

		public int ThrottlingErrorRetryMaxCount
		{
			get
			{
				return throttlingErrorRetryMaxCount;
			}
		}

		public int NetworkErrorRetryMaxCount
		{
			get
			{
				return networkErrorRetryMaxCount;
			}
		}

		public int NetworkErrorDelay
		{
			get
			{
				return networkErrorDelay;
			}
		}

		public int MaxResponseLength
		{
			get
			{
				return maxResponseLength;
			}
		}

		/// <summary>
		/// All nine parameters are int, so swapping two arguments compiles without error; callers
		/// must keep this exact order.
		/// </summary>
		public RequestSettings(int requestTimeout, int requestDelay, int retryCount, int retryInterval, int retryFactor, int throttlingErrorRetryMaxCount, int networkErrorRetryMaxCount, int networkErrorDelay, int maxResponseLength)
		{
			this.requestTimeout = requestTimeout;
			this.requestDelay = requestDelay;
			this.retryCount = retryCount;
			this.retryInterval = retryInterval;
			this.retryFactor = retryFactor;
			this.throttlingErrorRetryMaxCount = throttlingErrorRetryMaxCount;
			this.networkErrorRetryMaxCount = networkErrorRetryMaxCount;
			this.networkErrorDelay = networkErrorDelay;
			this.maxResponseLength = maxResponseLength;
		}
	}
}
