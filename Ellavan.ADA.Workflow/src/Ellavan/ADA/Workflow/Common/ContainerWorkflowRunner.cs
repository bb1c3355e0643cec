/*
 * Runs a container workflow component as a background delegate invocation, one Begin/End pair at a
 * time. BeginInvoke starts the run with a stop-button subscription tied to its cancellation
 * source, and EndInvoke waits for the result and releases the subscription. The lock and the
 * started flag reject a second BeginInvoke, or an EndInvoke with no BeginInvoke before it.
 */
using Ellavan.AuditCoreHelpers.ConfigurationSubscriptions;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

using System;

namespace Ellavan.ADA.Workflow.Common
{
    public class ContainerWorkflowRunner
    {
        private readonly object _invokationLockObject = new object();
        private readonly Guid _containerId;
        private readonly Guid _auditedSystemId;
        private DataCollectionCommandSubscription _subscription;
        private IAsyncResult _asyncResult;
        private Func<ICancellationToken, WorkflowComponentExecutionResult> _nestedContainerWorkflowFunction;
        /// <summary>
        /// True from a successful BeginInvoke until the matching EndInvoke finishes, whether or not
        /// the run succeeded.
        /// </summary>
        private bool _isInvokationStarted;
        public ContainerWorkflowRunner(Guid containerId, Guid auditedSystemId)
        {
            _containerId = containerId;
            _auditedSystemId = auditedSystemId;
        }

        public void BeginInvoke(WorkflowComponent nombaContainerComponent)
        {
            lock (_invokationLockObject)
            {
                if (_isInvokationStarted)
                {
                    throw new InvalidOperationException("Invocation is already in progress. End the current invocation before starting a new one.");
                }
                _nestedContainerWorkflowFunction = nombaContainerComponent.Run;
                var cancellationTokenSource = new CancellationTokenSource();
                // The cancellation source is handed to the stop-button subscription for this
                // container and audited system; its token is the one Run receives.
                _subscription = DataCollectionCommandSubscriptionHelper.CreateStopButtonSubscription(_containerId, _auditedSystemId, cancellationTokenSource);
                _asyncResult = _nestedContainerWorkflowFunction.BeginInvoke(cancellationTokenSource.Token, null, null);

                // Set last, so if any step above throws, the runner stays idle and BeginInvoke can
                // be called again.
                _isInvokationStarted = true;
            }
        }

        public WorkflowComponentExecutionResult EndInvoke()
        {
            lock (_invokationLockObject)
            {
                if (!_isInvokationStarted)
                {
                    throw new InvalidOperationException("Invocation has not been started. Use method 'BeginInvoke' to start invocation.");
                }
                // If EndInvoke throws, the subscription is still released and the started flag
                // cleared, so later BeginInvoke calls can start a new run.
                try
                {
                    // This blocks until Run completes while holding the lock, so a concurrent
                    // BeginInvoke or EndInvoke waits for it.
                    return _nestedContainerWorkflowFunction.EndInvoke(_asyncResult);
                }
                finally
                {
                    _subscription?.Dispose();
                    _subscription = null;

                    _nestedContainerWorkflowFunction = null;
                    _asyncResult = null;

                    _isInvokationStarted = false;
                }
            }
        }
    }
}
