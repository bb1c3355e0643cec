/*
 * Holds three integers for proxy state updates: a normal update period, a period used after a
 * failure, and a failed-attempt count. They are set once in the constructor and exposed only
 * through getters; nothing is validated, so zero or negative values are kept as passed.
 */
namespace Ellavan.Spa.Common.Sit.Config
{
	internal class ProxySettings
	{
		private readonly int updateStatePeriod;

		private readonly int updateStatePeriodOnFail;

		private readonly int failedAttemptsCount;

		public int UpdateStatePeriod
		{
			get
			{
				return updateStatePeriod;
			}
		}

		public int UpdateStatePeriodOnFail
		{
			get
			{
				return updateStatePeriodOnFail;
			}
		}

		public int FailedAttemptsCount
		{
			get
			{
				return failedAttemptsCount;
			}
		}

		public ProxySettings(int updateStatePeriod, int updateStatePeriodOnFail, int failedAttemptsCount)
		{
			this.updateStatePeriod = updateStatePeriod;
			this.updateStatePeriodOnFail = updateStatePeriodOnFail;
			this.failedAttemptsCount = failedAttemptsCount;
		}
	}
}
