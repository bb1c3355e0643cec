/*
 * Holds the upload batch size and one read-only timeout settings object created along with the
 * instance.
 */
using Ellavan.Auditing;

namespace Ellavan.Auditing.Workflow
{
	public class AuditArchiveUploadSettings
	{
		private readonly AuditArchiveUploadTimeoutSettings _timeout = new AuditArchiveUploadTimeoutSettings();

		public AuditArchiveUploadTimeoutSettings TimeoutSettings => _timeout;

		public int BatchSize { get; set; }
	}
}
