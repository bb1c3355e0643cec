using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.Spa.Common.Core.Tasks;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Core.Instance
{
    /// <summary>
    /// Host of one monitoring instance, adding access to its background change summary report
    /// tasks. Its users lock it (AutoLock) while they check and reopen it.
    /// </summary>
    public interface IInstanceHost : IServiceHost, Ellavan.Common.Sit.LockPolicy.ILockPolicy
    {
        IBackgroundTaskManager<ChangeSummaryReportParameters, HashSet<LogEventLevel>> GetTaskManager();

        bool IsOpened();
    }
}
