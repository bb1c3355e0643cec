/*
 * Immutable group of four integers: a failed-attempt count and three retry periods, one each for
 * the fail, busy and unreachable outcomes, so each outcome can wait a different time. The values
 * are set once in the constructor, read through getters, and not validated.
 */
namespace Ellavan.Spa.Common.Sit.Config
{
	internal class RiskAssessmentProxySettings
	{
		private readonly int failedAttemptsCount;

		private readonly int retryPeriodOnFail;

		private readonly int retryPeriodOnBusy;

		private readonly int retryPeriodOnUnreachable;

		public int FailedAttemptsCount
		{
			get
			{
				return failedAttemptsCount;
			}
		}

		public int RetryPeriodOnFail
		{
			get
			{
				return retryPeriodOnFail;
			}
		}

		public int RetryPeriodOnBusy
		{
			get
			{
				return retryPeriodOnBusy;
			}
		}

		public int RetryPeriodOnUnreachable
		{
			get
			{
				return retryPeriodOnUnreachable;
			}
		}

		public RiskAssessmentProxySettings(int failedAttemptsCount, int retryPeriodOnFail, int retryPeriodOnBusy, int retryPeriodOnUnreachable)
		{
			this.failedAttemptsCount = failedAttemptsCount;
			this.retryPeriodOnFail = retryPeriodOnFail;
			this.retryPeriodOnBusy = retryPeriodOnBusy;
			this.retryPeriodOnUnreachable = retryPeriodOnUnreachable;
		}
	}
}
