/*
 * Declares a factory that builds a PowerShell connection from collection parameters and a
 * low-priority flag.
 */
using System.Security;
using Ellavan.NOMBA.ExchangeWorker.MailboxAuditLogCollector;
using Ellavan.Powershell;

namespace Ellavan.NOMBA.ExchangeWorker.PowershellConnections
{
    interface IPowershellConnectionFactory
    {
        IPowershellConnection Create(CollectParams p, bool lowPriorityRun);
    }
}
