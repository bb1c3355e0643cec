/*
 * Copies the given dump file paths into a private list; CollectAuditData returns null, so callers
 * receive no sequence to enumerate.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore;
using System.Collections.Generic;

namespace Ellavan.O365.MailboxAudit
{
    public class DumpMailboxAuditDataProvider : IAuditDataProvider<IACNode>
    {
        private List<string> dumpFiles = new List<string>();

        public DumpMailboxAuditDataProvider(IEnumerable<string> dumps)
        {
            dumpFiles.AddRange(dumps);
        }

        public IEnumerable<IACNode> CollectAuditData()
        {
            return null;
        }
    }
}
