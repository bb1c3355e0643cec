/*
 * Uploads stored container metrics one container at a time. Upload reads the pending
 * ContainerMetrics from the storage and turns each into a risk result set through the creation
 * policy. It then builds a request node tree, sends it through a new request processor, records a
 * per-container status, and marks the payload as uploaded. Wait blocks until the update event is
 * set by a writer of the storage or the token is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Common.Logging;

using Ellavan.AuditCore;
using Ellavan.AuditCore.Node;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Common.Sit.RiskAssessmentService
{
    internal class RaServiceProxy : IRaServiceProxy
    {
        #region Private fields

        /// <summary>
        /// Container metrics storage instance
        /// </summary>
        private ContainerMetricsStorage m_containerMetricsStorage;
        /// <summary>
        /// Rise this event when ContainerMetricsStorage was updated
        /// </summary>
        private readonly AutoResetEvent m_updateNotify;

        /// <summary>
        /// A new request processor is created and disposed for every container sent.
        /// </summary>
        private readonly ICreationPolicy<IRequestProcessor> m_requestProcessorPolicy;
        /// <summary>
        /// Converts one container's metrics into the risk result set that is sent.
        /// </summary>
        private readonly IContextCreationPolicy<RiskResultSet, ContainerMetrics> m_riskResultSetCreationPolicy;
        private readonly IProvider<IStatusRegistrator> m_statusRegistratorProvider;
        private readonly CancellationToken m_cancellationToken;
        /// <summary>
        /// Used as the name of the sub-request node in every upload request.
        /// </summary>
        private readonly string m_requestName;

        #endregion

        /// <summary>
        /// Proxy's ctr
        /// </summary>
        public RaServiceProxy(
            string requestName,
            ContainerMetricsStorage containerMetricsStorage, AutoResetEvent updateNotify,
            ICreationPolicy<IRequestProcessor> requestProcessorPolicy,
            IContextCreationPolicy<RiskResultSet, ContainerMetrics> riskResultSetCreationPolicy,
            IProvider<IStatusRegistrator> statusRegistratorProvider,
            CancellationToken cancellationToken
            )
        {
            m_requestName = requestName;
            m_containerMetricsStorage = containerMetricsStorage;
            m_updateNotify = updateNotify;
            m_requestProcessorPolicy = requestProcessorPolicy;
            m_riskResultSetCreationPolicy = riskResultSetCreationPolicy;
            m_statusRegistratorProvider = statusRegistratorProvider;
            m_cancellationToken = cancellationToken;
        }

        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        #region IRaServiceProxy implementation

        /// <summary>
        /// Returns the result of the last container handled, or Successful when nothing is pending.
        /// The first failing request stops the loop, so that container and all later ones are not
        /// marked as uploaded.
        /// </summary>
        public RaServiceProxyResult Upload()
        {
            log.Debug("Upload is called.");

            // Called outside the try, so a failure while reading the storage propagates to the
            // caller instead of becoming a result.
            var uploadPayload = GetPreparedPayload();

            var serviceResult = RaServiceProxyResult.Successful;

            try
            {
                foreach (var payload in uploadPayload)
                {
                    // Checked before each container so that cancellation stops between uploads;
                    // the exception becomes Cancelled below.
                    m_cancellationToken.ThrowIfCancellationRequested();

                    using (var request = GetRequestNode(payload, m_riskResultSetCreationPolicy))
                    {
                        log.Debug("Request's node to upload: " + request.ToStringPresentation(true));

                        using (var processor = m_requestProcessorPolicy.Create())
                        {
                            try
                            {
                                using (var response = processor.ProcessRequest(request))
                                {
                                    log.Debug("Response's node to upload: " + response.ToStringPresentation(true));
                                    // A response always converts to Successful, so any request
                                    // that returns without throwing counts as success.
                                    serviceResult = ConvertToServiceResult(response);

                                    ProcessContainerResult(payload.ContainerId, serviceResult, null);
                                }
                            }
                            catch (Exception e)
                            {
                                log.Error(e);
                                serviceResult = ConvertToServiceResult(e);

                                // The break below leaves the loop before MarkAsUploaded, so the
                                // failed container stays pending.
                                ProcessContainerResult(payload.ContainerId, serviceResult, e);

                                // Stop for any error
                                break;
                            }
                        }
                    }

                    m_containerMetricsStorage.MarkAsUploaded(payload);
                }

                // A cancellation that arrives after the last container still makes the result
                // Cancelled, even when every upload went through.
                m_cancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                serviceResult = RaServiceProxyResult.Cancelled;
            }
            catch (Exception)
            {
                // Failures outside the per-request try, such as building the request node or
                // marking as uploaded, end here with no container status recorded.
                serviceResult = RaServiceProxyResult.FailedDueToError;
            }

            return serviceResult;
        }

        private void ProcessContainerResult(Guid containerId, RaServiceProxyResult result, Exception e)
        {
            // Every container status is recorded under the UploadMetricsToAuditCore context name.
            var context = ContainerTaskManager.Context.UploadMetricsToAuditCore.ToString();

            if (result == RaServiceProxyResult.Successful)
            {
                m_statusRegistratorProvider.Get().AddContainerSucceeded(context, containerId);
            }
            else
            {
                m_statusRegistratorProvider.Get().AddContainerFailed(context, containerId, e);
            }
        }

        /// <summary>
        /// Errors that CoreUtils judges busy or unavailable get their own results; any other error
        /// is a generic failure.
        /// </summary>
        private RaServiceProxyResult ConvertToServiceResult(Exception e)
        {
            if (CoreUtils.IsCoreServiceBusyError(e))
                return RaServiceProxyResult.FailedDueToBusy;
            if (CoreUtils.IsCoreServiceUnavailableError(e))
                return RaServiceProxyResult.FailedDueToUnreachable;
            return RaServiceProxyResult.FailedDueToError;
        }

        private RaServiceProxyResult ConvertToServiceResult(IACNode response)
        {
            return RaServiceProxyResult.Successful;
        }

        private IList<ContainerMetrics> GetPreparedPayload()
        {
            return m_containerMetricsStorage.GetContainerMetricsToUpload();
        }

        /// <summary>
        /// The timeout is in seconds: a positive value is multiplied by 1000, so 5 waits 5000 ms.
        /// Zero or negative values pass through unchanged, so -1 waits without limit and 0 returns
        /// at once. A timeout returns Successful, just as an update does.
        /// </summary>
        public RaServiceProxyResult Wait(int timeout)
        {
            int signaled = WaitHandle.WaitAny(new WaitHandle[] { m_updateNotify, m_cancellationToken.WaitHandle },
                timeout > 0 ? timeout*1000 : timeout);

            // The array is rebuilt in the same order, so index 1 means the token was cancelled. If
            // both handles are set, WaitAny reports the lower index, which is the update event.
            if (signaled == Array.IndexOf(new WaitHandle[] {m_updateNotify, m_cancellationToken.WaitHandle},
                                          m_cancellationToken.WaitHandle))
            {
                return RaServiceProxyResult.Cancelled;
            }

            return RaServiceProxyResult.Successful;
        }

        /// <summary>
        /// Stops nothing itself; an upload in progress ends only through the cancellation token.
        /// </summary>
        public RaServiceProxyResult Cancel()
        {
            log.Debug("Cancel is called.");
            return RaServiceProxyResult.Successful;
        }

        #endregion

        /// <summary>
        /// The container's ContainerId is passed on as the monitoring plan id attribute.
        /// </summary>
        private IACNode GetRequestNode(ContainerMetrics containerMetrics, IContextCreationPolicy<RiskResultSet, ContainerMetrics> creationPolicy)
        {
            var metrics = creationPolicy.Create(containerMetrics);
            return GetUploadRequestNode(
                metrics,
                containerMetrics.ContainerId
                );
        }

        /// <summary>
        /// Builds a root node holding one sub-request node, named by m_requestName and tagged with
        /// the monitoring plan id, with one child node per risk.
        /// </summary>
        private IACNode GetUploadRequestNode(RiskResultSet riskResult, Guid monitoringPlanId)
        {
            IACNode requestNode = ACNodeFactory.CreateNode(
                RiskAssessmentUploadRequestNode.Name);

            IACNode subRequestNode = ACNodeFactory.CreateNode(
                m_requestName,
                RiskAssessmentUploadRequestNode.RiskAssessmentUploadSubRequestNode.Type);
            subRequestNode.SetAttribute(
                RiskAssessmentUploadRequestNode.RiskAssessmentUploadSubRequestNode.MonitoringPlan,
                monitoringPlanId);

            requestNode.AddChild(subRequestNode);

            foreach (RiskResult risk in riskResult.Risks)
            {
                IACNode riskNode = GetNode(risk);
                subRequestNode.AddChild(riskNode);
            }

            log.Debug("Request's node to upload: " + requestNode.ToStringPresentation(true));

            return requestNode;
        }

        private static IACNode GetNode(RiskResult risk)
        {
            IACNode riskNode = ACNodeFactory.CreateNode(risk.Name);
            riskNode.SetAttribute(RiskNode.Value, risk.Value);
            // MaxValue is left out only when it is negative, so a maximum of 0 is still sent.
            if (risk.MaxValue >= 0)
                riskNode.SetAttribute(RiskNode.MaxValue, risk.MaxValue);
            // The time is sent as ISO 8601 text; a result never given a time carries
            // DateTime.MinValue.
            riskNode.SetAttribute(RiskNode.CollectionTime, DateTimeFunctions.DateTimeToIso8601String(risk.CollectionTime));

            return riskNode;
        }
    }
}
