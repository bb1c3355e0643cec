using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.Spa.Common.Core.Tasks;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Core.Instance
{
    /// <summary>
    /// Host of one monitoring instance, adding access to its background change summary report
    /// tasks.
    /// </summary>
    public interface IInstanceHost : IServiceHost
    {
        IBackgroundTaskManager<ChangeSummaryReportParameters, HashSet<LogEventLevel>> GetTaskManager();

        bool IsOpened();
    }
}
