using System;

using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.OperationService.Exceptions;
using Ellavan.Common.Sit.OperationService.Messaging;

namespace Ellavan.Common.Sit.Manager.Log.Proxy
{
    /// <summary>
    /// Written for this build from its 13 subclasses (the cancel proxies of Log/Proxy/Cancel), which
    /// read the wrapped log as 'target' and add only their own service's members. The core events
    /// are passed on unchanged: OperationServiceCore reports its own cancellation through
    /// ExecuteOperationCancelled, so nothing here has a cancellation to rethrow.
    /// </summary>
    internal abstract class OperationServiceCoreLogProxyBase<T> : OperationServiceCore.ILog
        where T : class, OperationServiceCore.ILog
    {
        protected readonly T target;

        protected OperationServiceCoreLogProxyBase(T target)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
        }

        public void Starting()
        {
            this.target.Starting();
        }

        public void Started()
        {
            this.target.Started();
        }

        public void StartFailed(Exception ex)
        {
            this.target.StartFailed(ex);
        }

        public void NewConfigurationDetected(ServiceConfiguration configuration)
        {
            this.target.NewConfigurationDetected(configuration);
        }

        public void SetConfigurationFailed(Exception ex)
        {
            this.target.SetConfigurationFailed(ex);
        }

        public void Forcing()
        {
            this.target.Forcing();
        }

        public void Forced()
        {
            this.target.Forced();
        }

        public void ForceDeffered()
        {
            this.target.ForceDeffered();
        }

        public void ForceFailed(Exception ex)
        {
            this.target.ForceFailed(ex);
        }

        public void Stopping()
        {
            this.target.Stopping();
        }

        public void StopEventTimeoutExpired(int timeoutMs)
        {
            this.target.StopEventTimeoutExpired(timeoutMs);
        }

        public void Stopped()
        {
            this.target.Stopped();
        }

        public void StopFailed(Exception ex)
        {
            this.target.StopFailed(ex);
        }

        public void Disposing()
        {
            this.target.Disposing();
        }

        public void Disposed()
        {
            this.target.Disposed();
        }

        public void DisposeFailed(Exception ex)
        {
            this.target.DisposeFailed(ex);
        }

        public void RaiseOnMessageAvailableEventFailed(Exception ex, Message message)
        {
            this.target.RaiseOnMessageAvailableEventFailed(ex, message);
        }

        public void InitiateOperationFailed(Exception ex)
        {
            this.target.InitiateOperationFailed(ex);
        }

        public void ExecuteOperationAbortedDueItHasBeenDeactivated()
        {
            this.target.ExecuteOperationAbortedDueItHasBeenDeactivated();
        }

        public void ExecuteOperationAbortedDueTokenIsExceeded(int operationToken, int actualToken)
        {
            this.target.ExecuteOperationAbortedDueTokenIsExceeded(operationToken, actualToken);
        }

        public void ExecuteOperationAbortedDueOperationIsExecuting()
        {
            this.target.ExecuteOperationAbortedDueOperationIsExecuting();
        }

        public void ExecuteOperationIntervalHasBeenCorrected(DateTime expectedStart, int correctedInterval)
        {
            this.target.ExecuteOperationIntervalHasBeenCorrected(expectedStart, correctedInterval);
        }

        public void ExecuteOperationStarted(int operationToken)
        {
            this.target.ExecuteOperationStarted(operationToken);
        }

        public void ExecuteOperationSucceeded()
        {
            this.target.ExecuteOperationSucceeded();
        }

        public void ExecuteOperationCancelled(OperationCanceledException ex)
        {
            this.target.ExecuteOperationCancelled(ex);
        }

        public void ExecuteOperationAborted(AbortOperationException ex)
        {
            this.target.ExecuteOperationAborted(ex);
        }

        public void ExecuteOperationRescheduled(RescheduleOperationException ex)
        {
            this.target.ExecuteOperationRescheduled(ex);
        }

        public void ExecuteOperationFailedInternallyHandled(InternallyHandledOperationException ex)
        {
            this.target.ExecuteOperationFailedInternallyHandled(ex);
        }

        public void ExecuteOperationFailed(Exception ex)
        {
            this.target.ExecuteOperationFailed(ex);
        }

        public void OperationResultHasNotBeenProcessedDueItHasBeenDeactivated()
        {
            this.target.OperationResultHasNotBeenProcessedDueItHasBeenDeactivated();
        }

        public void ExecuteOperationErrorHandlingFailed(Exception ex)
        {
            this.target.ExecuteOperationErrorHandlingFailed(ex);
        }

        public void ScheduleForceExecutionAbortedDueServiceIsDisabled()
        {
            this.target.ScheduleForceExecutionAbortedDueServiceIsDisabled();
        }

        public void ScheduleForceExecutionHasBeenMissed()
        {
            this.target.ScheduleForceExecutionHasBeenMissed();
        }

        public void ScheduleForceExecutionFailed(Exception ex)
        {
            this.target.ScheduleForceExecutionFailed(ex);
        }

        public void ScheduleOrdinalExecutionAbortedDueServiceIsDisabled()
        {
            this.target.ScheduleOrdinalExecutionAbortedDueServiceIsDisabled();
        }

        public void ScheduleOrdinalExecutionFirstAttemptMissed()
        {
            this.target.ScheduleOrdinalExecutionFirstAttemptMissed();
        }

        public void ScheduleOrdinalExecutionNextAttemptMissed()
        {
            this.target.ScheduleOrdinalExecutionNextAttemptMissed();
        }

        public void ScheduleOrdinalExecutionFailed(Exception ex)
        {
            this.target.ScheduleOrdinalExecutionFailed(ex);
        }

        public void ScheduleRescheduleExcecutionFailed(Exception ex)
        {
            this.target.ScheduleRescheduleExcecutionFailed(ex);
        }

        public void ForceCalculateAttemptIntervalResult(bool result, DateTime expectedStart, int interval)
        {
            this.target.ForceCalculateAttemptIntervalResult(result, expectedStart, interval);
        }

        public void ForceCalculateAttemptResurrectionIntervalResult(bool result, DateTime expectedStart, int interval)
        {
            this.target.ForceCalculateAttemptResurrectionIntervalResult(result, expectedStart, interval);
        }

        public void ScheduleCalculateFirstAttemptIntervalResult(bool result, ScheduleOptions scheduleOptions, DateTime expectedStart, int interval)
        {
            this.target.ScheduleCalculateFirstAttemptIntervalResult(result, scheduleOptions, expectedStart, interval);
        }

        public void ScheduleCalculateNextAttemptIntervalResult(bool result, Attempt attempt, ScheduleOptions scheduleOptions, DateTime expectedStart, int interval)
        {
            this.target.ScheduleCalculateNextAttemptIntervalResult(result, attempt, scheduleOptions, expectedStart, interval);
        }

        public void ScheduleCalculateAttemptResurrectionIntervalResult(bool result, ScheduleAttempt scheduleAttempt, ScheduleOptions scheduleOptions, DateTime expectedStart, int interval)
        {
            this.target.ScheduleCalculateAttemptResurrectionIntervalResult(result, scheduleAttempt, scheduleOptions, expectedStart, interval);
        }

        public void RetryCalculateNextAttemptIntervalResult(bool result, Attempt attempt, RetryOptions retryOptions, DateTime expectedStart, int interval)
        {
            this.target.RetryCalculateNextAttemptIntervalResult(result, attempt, retryOptions, expectedStart, interval);
        }

        public void RetryCalculateAttemptResurrectionIntervalResult(bool result, RetryAttempt retryAttempt, RetryOptions retryOptions, DateTime expectedStart, int interval)
        {
            this.target.RetryCalculateAttemptResurrectionIntervalResult(result, retryAttempt, retryOptions, expectedStart, interval);
        }

        public void OperationHasBeenScheduled(int interval, ThreadPolicy threadPolicy)
        {
            this.target.OperationHasBeenScheduled(interval, threadPolicy);
        }
    }
}
