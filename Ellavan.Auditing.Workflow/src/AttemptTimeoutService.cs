/*
 * Computes the retry delay after a failed copy using exponential backoff settings, and returns -1
 * when the exception is not supported by the analyzer or the retry count is exceeded.
 */
using System;

namespace Ellavan.Auditing.Workflow
{
	public class AttemptTimeoutService
	{
		private AuditArchiveUploadTimeoutSettings _settings;

		public AttemptTimeoutService(AuditArchiveUploadTimeoutSettings settings)
		{
			_settings = settings;
		}

		public int GetAttemptTimeout(int failedAttemptsCount, Exception ex)
		{
			if (failedAttemptsCount < 0)
			{
				throw new ArgumentException(EmbeddedStringLoader.GetString(1873972491), "failedAttemptsCount");
			}

			int result = -1;
			if (AuditCoreExceptionAnalyzer.SupportedException(ex))
			{
				int auditCoreCopyRetryDelayMilliseconds = _settings.AuditCoreCopyRetryDelayMilliseconds;
				int auditCoreCopyRetryDelayMultiplier = _settings.AuditCoreCopyRetryDelayMultiplier;
				int auditCoreCopyRetryCount = _settings.AuditCoreCopyRetryCount;

				// Counts up to and including the configured retry count still get a delay; only a
				// strictly greater count yields -1.
				if (failedAttemptsCount > auditCoreCopyRetryCount)
				{
					result = -1;
				} 
				else
				{
					// With a 1000 ms base and multiplier 2, attempt 3 gives 1000 * 2^2 = 4000 and
					// attempt 1 gives 1000; at zero attempts the exponent is -1, so 0.5 truncates
					// to 0.
					result = auditCoreCopyRetryDelayMilliseconds * (int)Math.Pow(auditCoreCopyRetryDelayMultiplier, (double)(failedAttemptsCount - 1));
				}

				System.Diagnostics.Trace.TraceInformation(EmbeddedStringLoader.GetString(1873972548), new object[2] { failedAttemptsCount, result });
			}
			return result;
		}
	}
}
