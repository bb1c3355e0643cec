/*
 * Satisfies OperationServiceCore's nested ILog with empty methods, so a service given this object
 * runs with no log output at all. Every member returns at once and keeps no state, so the methods
 * can be called in any order and any number of times. Exceptions and other arguments passed in are
 * neither inspected nor rethrown, so a failure reported only through this interface leaves no
 * trace. OperationServiceCoreLogTracer implements the same members with real messages.
 */
using System;

using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Exceptions;
using Ellavan.Common.Sit.OperationService.Messaging;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;

namespace Ellavan.Common.Sit.Manager.Log.Stub
{
    using static Ellavan.Common.Sit.OperationService.OperationServiceCore;
    public class OperationServiceCoreLogStub : ILog
    {
        /// <summary>
        /// The start, configuration, force, stop and dispose notifications below are all no-ops.
        /// The tracer logs the same steps at Debug and their failures at Error.
        /// </summary>
        public void Starting()
        {
            
        }

        public void Started()
        {
        }

        public void StartFailed(Exception ex)
        {
        }

        public void NewConfigurationDetected(ServiceConfiguration configuration)
        {
        }

        public void SetConfigurationFailed(Exception ex)
        {
        }

        public void Forcing()
        {
        }

        public void Forced()
        {
        }

        public void ForceDeffered()
        {
        }

        public void ForceFailed(Exception ex)
        {
        }

        public void Stopping()
        {
        }

        /// <summary>
        /// timeoutMs is not read, so any value is accepted here, including zero or a negative one.
        /// </summary>
        public void StopEventTimeoutExpired(int timeoutMs)
        {
        }

        public void Stopped()
        {
        }

        public void StopFailed(Exception ex)
        {
        }

        public void Disposing()
        {
        }

        public void Disposed()
        {
        }

        public void DisposeFailed(Exception ex)
        {
        }

        public void RaiseOnMessageAvailableEventFailed(Exception ex, Message message)
        {
        }

        public void InitiateOperationFailed(Exception ex)
        {
        }

        /// <summary>
        /// The execution-path events, from the aborts through to the error-handling failure, are
        /// dropped here. In the tracer they range from Debug to Error depending on the outcome.
        /// </summary>
        public void ExecuteOperationAbortedDueItHasBeenDeactivated()
        {
        }

        public void ExecuteOperationAbortedDueTokenIsExceeded(int operationToken, int actualToken)
        {
        }

        public void ExecuteOperationAbortedDueOperationIsExecuting()
        {
        }

        public void ExecuteOperationIntervalHasBeenCorrected(DateTime expectedStart, int correctedInterval)
        {
        }

        public void ExecuteOperationStarted(int operationToken)
        {
        }

        public void ExecuteOperationSucceeded()
        {
        }

        public void ExecuteOperationCancelled(OperationCanceledException ex)
        {
        }

        public void ExecuteOperationAborted(AbortOperationException ex)
        {
        }

        public void ExecuteOperationRescheduled(RescheduleOperationException ex)
        {
        }

        public void ExecuteOperationFailedInternallyHandled(InternallyHandledOperationException ex)
        {
        }

        public void ExecuteOperationFailed(Exception ex)
        {
        }

        public void OperationResultHasNotBeenProcessedDueItHasBeenDeactivated()
        {
        }

        public void ExecuteOperationErrorHandlingFailed(Exception ex)
        {
        }

        /// <summary>
        /// The scheduling notices for force and ordinal execution do nothing here, so nothing shows
        /// that an execution was missed or was aborted because the service is disabled.
        /// </summary>
        public void ScheduleForceExecutionAbortedDueServiceIsDisabled()
        {
        }

        public void ScheduleForceExecutionHasBeenMissed()
        {
        }

        public void ScheduleForceExecutionFailed(Exception ex)
        {
        }

        public void ScheduleOrdinalExecutionAbortedDueServiceIsDisabled()
        {
        }

        public void ScheduleOrdinalExecutionFirstAttemptMissed()
        {
        }

        public void ScheduleOrdinalExecutionNextAttemptMissed()
        {
        }

        public void ScheduleOrdinalExecutionFailed(Exception ex)
        {
        }


        public void ScheduleRescheduleExcecutionFailed(Exception ex)
        {
        }

        /// <summary>
        /// The interval-calculation reports carry the result flag, the attempt and options objects,
        /// the expected start and the interval. None of these values is read, so these calls cost
        /// only the evaluation of the arguments at the call site.
        /// </summary>
        public void ForceCalculateAttemptIntervalResult(bool result, DateTime expectedStart, int interval)
        {
        }

        public void ForceCalculateAttemptResurrectionIntervalResult(bool result, DateTime expectedStart, int interval)
        {
        }

        public void ScheduleCalculateFirstAttemptIntervalResult(bool result, ScheduleOptions scheduleOptions, DateTime expectedStart, int interval)
        {
        }

        public void RetryCalculateNextAttemptIntervalResult(bool result, Attempt attempt, RetryOptions retryOptions, DateTime expectedStart, int interval)
        {
        }

        public void ScheduleCalculateAttemptResurrectionIntervalResult(bool result, ScheduleAttempt scheduleAttempt, ScheduleOptions scheduleOptions, DateTime expectedStart, int interval)
        {
        }

        public void ScheduleCalculateNextAttemptIntervalResult(bool result, Attempt attempt, ScheduleOptions scheduleOptions, DateTime expectedStart, int interval)
        {
        }

        public void RetryCalculateAttemptResurrectionIntervalResult(bool result, RetryAttempt retryAttempt, RetryOptions retryOptions, DateTime expectedStart, int interval)
        {
        }

        /// <summary>
        /// The interval and ThreadPolicy are discarded; the tracer counterpart prints both.
        /// </summary>
        public void OperationHasBeenScheduled(int interval, ThreadPolicy threadPolicy)
        {
        }
    }
}
