/*
 * Runs a background thread that asks a state processor for the action of its current state,
 * invokes it, and feeds the resulting signal back, until the state becomes Stopped. Upload is the
 * writing side: it merges new snapshot metrics for a container into the storage through the
 * creation policy, then sets the update event. Each pass of the loop records a common success or
 * failure status. Start must run before Join, which waits on the thread Start creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Common.Logging;

using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.RiskAssessmentService
{
    internal class RaServiceProxyController
    {
        /// <summary>
        /// Service proxy's state processor
        /// </summary>
        private IRaServiceProxyStateProcessor<RaServiceProxyState, RaServiceProxyResult> m_raServiceProxyStateProcessor;
        /// <summary>
        /// Storage of metrics
        /// </summary>
        private ContainerMetricsStorage m_containerMetricsStorage;
        /// <summary>
        /// Event is set after update storage
        /// </summary>
        private readonly AutoResetEvent m_updateNotify;
        /// <summary>
        /// Statuses provider
        /// </summary>
        private readonly IProvider<IStatusRegistrator> m_statusRegistratorProvider;
        /// <summary>
        /// Turns snapshot holders keyed by SnapshotKey into per-key risk result sets when the
        /// storage is updated.
        /// </summary>
        private readonly IContextCreationPolicy<IDictionary<SnapshotKey, RiskResultSet>, IDictionary<SnapshotKey, ISnapshotHolder>> m_metricsCreationPolicy;
        /// <summary>
        /// The thread Start runs the upload loop on
        /// </summary>
        private Thread m_thread;

        public RaServiceProxyController(
            IRaServiceProxyStateProcessor<RaServiceProxyState, RaServiceProxyResult> raServiceProxyStateProcessor,
            ContainerMetricsStorage containerMetricsStorage,
            AutoResetEvent updateNotify,
            IProvider<IStatusRegistrator> statusRegistratorProvider,
            IContextCreationPolicy<IDictionary<SnapshotKey, RiskResultSet>, IDictionary<SnapshotKey, ISnapshotHolder>> metricsCreationPolicy
            )
        {
            m_raServiceProxyStateProcessor = raServiceProxyStateProcessor;
            m_containerMetricsStorage = containerMetricsStorage;
            m_updateNotify = updateNotify;
            m_statusRegistratorProvider = statusRegistratorProvider;
            m_metricsCreationPolicy = metricsCreationPolicy;
        }

        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        #region Public interface

        /// <summary>
        /// Start controller's thread
        /// </summary>
        public void Start()
        {
            // The thread is kept in m_thread so that Join can wait on it.
            log.Debug("Start is called");
            (m_thread = new Thread(ProcessorThread)).Start();
        }

        /// <summary>
        /// Waits up to the timeout for the controller's thread to end (it ends once the token is
        /// cancelled); true when it has ended.
        /// </summary>
        public bool Join(TimeSpan timeout)
        {
            // Requires Start to have run first; before that, m_thread is null.
            return m_thread.Join(timeout);
        }

        /// <summary>
        /// Update stored metrics based on incoming value.
        /// </summary>
        /// <param name="containerId">container ID whose metrics takes part</param>
        /// <param name="snapshots">snapshot metrics to update stored metric</param>
        /// <param name="itemIds">item IDs whose metrics should be updated</param>
        public void Upload(Guid containerId, IDictionary<SnapshotKey, ISnapshotHolder> snapshots, ICollection<string> itemIds)
        {
            // Only OperationCanceledException is caught here. Any other failure, including one
            // from the storage update, propagates to the caller, and the event is not set.
            try
            {
                log.DebugFormat(
                    "Uploading snapshots for container '{0}', items: {1}",
                    containerId,
                    string.Join(Environment.NewLine, snapshots.Keys.Select(x => x.ToString()).ToArray())
                    );

                m_containerMetricsStorage.UpdateItemsMetrics(
                    containerId,
                    snapshots,
                    itemIds,
                    m_metricsCreationPolicy);

                // Set only after the storage update has finished, so a waiter woken by it sees the
                // new metrics. An AutoResetEvent stays set until one waiter is released, so
                // several updates before a wait give a single wake-up.
                m_updateNotify.Set();
            }
            catch (OperationCanceledException)
            {
                log.Debug("Uploading has been canceled");
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Thread routine
        /// </summary>
        private void ProcessorThread()
        {
            log.Debug("Proxy controller's thread is started");

            // The state is checked only between passes, so the thread ends after the pass whose
            // signal moved the processor to Stopped.
            while (!IsStopped())
            {
                DoUploadSignalAndFinishAction();
            }

            log.Debug("Proxy controller's thread is finished");
        }

        private void DoUploadSignalAndFinishAction()
        {
            RaServiceProxyResult signal = RaServiceProxyResult.Successful;
            ContainerTaskManager.Context finishAction;

            try
            {
                // The action for the current state runs on this thread, and its result is handed
                // to ProcessSignal to choose the next state.
                signal = m_raServiceProxyStateProcessor.GetAct().Invoke();
                m_raServiceProxyStateProcessor.ProcessSignal(signal);
                finishAction = ContainerTaskManager.Context.UploadMetricsToAuditCore;
                // Recorded after every pass that does not throw, whatever the signal was, so a
                // Cancelled or failed result still adds a common success.
                m_statusRegistratorProvider.Get().AddCommonSucceeded(finishAction.ToString());
            }
            catch (Exception ex)
            {
                // An exception from the action or from ProcessSignal is logged and reported to the
                // state processor as FailedDueToError. It is also recorded as a common failure,
                // and the loop keeps running.
                log.Error(
                    String.Format(
                        "Error processing metrics. {0}{1}{2}",
                        ex.Message,
                        Environment.NewLine,
                        ex
                        )
                    );
                m_raServiceProxyStateProcessor.ProcessSignal(RaServiceProxyResult.FailedDueToError);
                finishAction = ContainerTaskManager.Context.UploadMetricsToAuditCore;
                m_statusRegistratorProvider.Get().AddCommonFailed(finishAction.ToString(), ex);
            }
        }

        private bool IsStopped()
        {
            // Stopped is the only state that ends the thread's loop.
            return m_raServiceProxyStateProcessor.State == RaServiceProxyState.Stopped;
        }
        #endregion
    }
}
