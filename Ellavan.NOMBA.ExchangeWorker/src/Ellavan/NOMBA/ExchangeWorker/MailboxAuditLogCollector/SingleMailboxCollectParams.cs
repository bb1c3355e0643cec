/*
 * Carries one mailbox's collection request: its GUID, the start date and last event identity that
 * select the collection mode, names for logs and records, and optional archive settings collected
 * right after it.
 */
using System;
using Ellavan.Powershell;

namespace Ellavan.NOMBA.ExchangeWorker.MailboxAuditLogCollector
{
    class SingleMailboxCollectParams
    {
	    public SingleMailboxCollectParams archiveParams;

	    public Guid mailboxGuid = Guid.Empty;

	    public DateTime startDate = DateTime.MinValue;

		public string lastCollectedEventId = String.Empty;

	    public string DisplayName = String.Empty;

	    public string PrimarySMTP = String.Empty;
	}
}
