/*
 * Wraps another work item so that an automatic audit brackets it: the audit starts, the inner item
 * runs, and the wrapper then waits for the audit results.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Registry;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using System.Diagnostics;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Workflow
{
    public class AutoAuditWorkItem : WorkItem
    {
        private readonly AutoAuditManager autoAuditManager;
        private readonly IWorkItem innerWorkItem;

        public AutoAuditWorkItem( CTaskInfo taskInfo, ILogger logger, IWorkItem workItem )
        {
            this.autoAuditManager = new AutoAuditManager( taskInfo, logger );
            this.innerWorkItem = workItem;
        }

        public override void Process()
        {
            this.autoAuditManager.StartAutoAudit();
            this.innerWorkItem.Process();
            // The wait timeout is read from the registry settings on each run. If the inner item
            // throws, this wait is not reached.
            this.autoAuditManager.WaitForAutoAuditResults( Singleton<RegistryKeysManager>.Instance.ManagementObjectKeys.AutoAuditThreadTimeout );
        }
    }
}
