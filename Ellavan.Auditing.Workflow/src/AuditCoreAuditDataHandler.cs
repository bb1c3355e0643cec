/*
 * Uploads each bookmark-based batch through the uploader, using the one session given at
 * construction for every call.
 */
using System;

namespace Ellavan.Auditing.Workflow
{
	public sealed class AuditCoreAuditDataHandler<T> : AuditDataHandler<T>
	{
		private readonly AuditCoreChangesUploader<T> _uploader;

		private readonly Session _auditCoreSession;

		public AuditCoreAuditDataHandler(Session session, AuditCoreChangesUploader<T> uploader)
		{
			_uploader = uploader;
			_auditCoreSession = session;
		}

		public override void Process(IBookmarkBasedBatch<T> context)
		{
			try
			{
				_uploader.Upload(context, _auditCoreSession);
			}
			catch (Exception ex)
			{
				// Any failure is rethrown as AuditArchiveUploadException, with the original
				// message formatted into the resource text and the original kept as inner
				// exception.
				throw new AuditArchiveUploadException(string.Format(ResourceStrings.ArchiveUploadFailed(), ex.Message), ex);
			}
		}
	}
}
