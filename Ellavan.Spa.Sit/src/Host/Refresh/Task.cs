/*
 * Carries out the refresh task: it builds a Refresher from the parameters provider in the
 * arguments, runs it, and copies its four outcome flags onto the report.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Sit.Host.Refresh
{
    internal class Task : FullTask<Arguments, Report>
    {
        #region Protected methods
        protected override void TaskAction(Arguments arguments, ref Report report, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken)
        {
            // A new Refresher is created on each run, so flags left over from an earlier run never
            // carry over.
            var refresher = new Refresher(arguments.ParametersProvider, statusRegistrator, cancellationToken);
            refresher.Refresh();

            // These copies only happen after Refresh returns. A cancellation thrown from Refresh
            // skips them, and the report keeps whatever values it already had.
            report.ConfigurationRefreshed = refresher.ConfigurationRefreshed;
            report.ConfigurationHolderRefreshed = refresher.ConfigurationHolderRefreshed;
            report.LocalCatalogRefreshed = refresher.LocalCatalogRefreshed;
            report.RemoteCatalogRefreshed = refresher.RemoteCatalogRefreshed;
        }
        #endregion
    }
}
