/*
 * Settings for a mailbox audit collection run: server and credentials, file names for snapshot,
 * mailbox data and errors, thread count, page size and a ManualResetEvent.
 */
using System.Threading;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    public class MailboxAuditCollectSettings
    {
        public string ServerFQDN { get; set; }
        public string UserName { get; set; }
        public string UserPwd { get; set; }
        public ManualResetEvent FinalEvent { get; set; }
        public string PreviousMailboxData { get; set; }
        public string SnapshotFile { get; set; }
        public string MailboxData { get; set; }
        public string ErrorFile { get; set; }
        public int ThreadCount { get; set; }
        public int PageSize { get; set; }
    }
}
