/*
 * Reports whether work may continue by checking free disk space through a DiscMonitor aimed at the
 * product logs path, set once at construction.
 */
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Common;

namespace Ellavan.DataClassification.Core
{
    internal class WorkerController : IWorkerController
    {
        private readonly IDiscMonitor _discMonitor = new DiscMonitor();

        public WorkerController()
        {
            _discMonitor.DirectoryName = ProductDataPathAccessor.ProductLogsPath;
        }

        public bool Continue()
        {
            return _discMonitor.HasEnoughSpace();
        }
    }
}
