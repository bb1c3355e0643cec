/*
 * Plain mutable retry settings (count, base delay, multiplier) read by AttemptTimeoutService, plus
 * a batch size.
 */
namespace Ellavan.Auditing.Workflow
{
	public class AuditArchiveUploadTimeoutSettings
	{
		public int AuditCoreCopyRetryCount { get; set; }

		public int AuditCoreCopyRetryDelayMilliseconds { get; set; }

		public int AuditCoreCopyRetryDelayMultiplier { get; set; }

		public int BatchSize { get; set; }
	}
}
