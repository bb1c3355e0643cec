/*
 * Runs the data-classification receiver step for one container and records the outcome with the
 * status registrator under the OnContainerCollectIxdevoData context, keyed by the monitoring plan
 * id. The receiver manager from the arguments is asked to get or create a receiver, given the
 * configuration-update and start-receiving flags. Any exception is logged and registered as a
 * failure, not rethrown. Afterwards, classification errors are logged on both paths whenever the
 * classifier is enabled.
 */
using System;
using Common.Logging;
using Ellavan.O365.Spa.DataClassification;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.O365.Spa.Sit.Container.CollectIxdevoData
{
    /// <summary>
    /// Collects classification data for one monitored container and records success or failure
    /// under the collect-IXDEVO-data context for the plan.
    /// </summary>
    class Task : NoReportTask<Arguments>
    {
        private readonly ILog _logger = LogManager.GetCurrentClassLogger();

        public Task()
        {
        }

        protected override void TaskAction(Arguments args, IStatusRegistrator statusRegistrator, CancellationToken ct)
        {
            Exception collectException = null;
            SitDcReceiverManager dcReceiverManager = args.DcReceiverManager;
            try
            {
                // Success is registered only if this call returns; if it throws, the catch
                // registers a failure with the same context and plan id instead.
                dcReceiverManager.GetOrCreateDcReceiverIfEnabled(
                    args.UpdateDccCofiguration,
                    args.StartDcReceiving);

                _logger.Info("Data collection ended.");
                statusRegistrator.AddContainerSucceeded(
                    ContainerTaskManager.Context.OnContainerCollectIxdevoData.ToString(),
                    args.MonitoringPlanId);
            }
            catch (Exception ex)
            {
                collectException = ex;
                _logger.Error("Error during data collection", collectException);
                statusRegistrator.AddContainerFailed(
                    ContainerTaskManager.Context.OnContainerCollectIxdevoData.ToString(),
                    args.MonitoringPlanId,
                    collectException);
            }
            finally
            {
                // The finally block runs after both the success and failure paths, so
                // classification errors are logged even when collection threw.
                if (dcReceiverManager.IsClassifierEnabled())
                {
                    args.LogDataClassificationErrors(false, dcReceiverManager);
                }
            }
        }
    }
}
