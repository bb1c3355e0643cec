/*
 * Immutable group of settings read through getters: an on-agent flag, a thread count, a row limit,
 * a retry timeout, two separate request timeouts and a minimum gap before expiration. All are set
 * once in the constructor without checks, so a zero thread count or row limit is stored as is.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
	/// <summary>
	/// Marked Serializable like RequestSettings, so field-based serializers include all seven
	/// readonly fields.
	/// </summary>
	[Serializable]
	internal class ResolveAdSettings
	{
		private readonly bool resolveOnAgent;

		private readonly int threadCount;

		private readonly int rowLimit;

		private readonly int resolveAdRetryTimeout;

		private readonly int requestTimeout;

		private readonly int minGapBeforeExpiration;

		private readonly int simpleRequestTimeout;

		public bool ResolveOnAgent
		{
			get
			{
				return resolveOnAgent;
			}
		}

		public int ThreadCount
		{
			get
			{
				return threadCount;
			}
		}

		public int RowLimit
		{
			get
			{
				return rowLimit;
			}
		}

		public int ResolveAdRetryTimeout
		{
			get
			{
				return resolveAdRetryTimeout;
			}
		}

		public int RequestTimeout
		{
			get
			{
				return requestTimeout;
			}
		}

		public int MinGapBeforeExpiration
		{
			get
			{
				return minGapBeforeExpiration;
			}
		}

		public int SimpleRequestTimeout
		{
			get
			{
				return simpleRequestTimeout;
			}
		}

		/// <summary>
		/// Six int parameters follow the bool, so misordered arguments still compile.
		/// requestTimeout and simpleRequestTimeout are distinct values and must not be swapped.
		/// </summary>
		public ResolveAdSettings(bool resolveOnAgent, int threadCount, int rowLimit, int resolveAdRetryTimeout, int requestTimeout, int minGapBeforeExpiration, int simpleRequestTimeout)
		{
			this.resolveOnAgent = resolveOnAgent;
			this.threadCount = threadCount;
			this.rowLimit = rowLimit;
			this.resolveAdRetryTimeout = resolveAdRetryTimeout;
			this.requestTimeout = requestTimeout;
			this.minGapBeforeExpiration = minGapBeforeExpiration;
			this.simpleRequestTimeout = simpleRequestTimeout;
		}
	}
}
