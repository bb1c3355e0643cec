using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// Run and stop states come first, then the three final outcomes.
    /// </summary>
    public enum ItemStatus
    {
        RunInProgress,
        StopInProgress,
	    Completed,
	    CompletedPartially,
		Failed,
        // The item states the on-premises host (172 BackgroundTaskManager) reports by name.
        Running,
        Error,
        // The item state the online host (170 CollectorStatusBuilder) reports when no error is held.
        OK
    }
}
