/*
 * Gives the OperationServiceCore ILog empty handlers for lifecycle, scheduling, retry and trace
 * events, so this class drops those events without touching the status. The failure members and
 * the execution start and success members are left abstract, so a concrete subclass must decide
 * how each one maps to the registrator. A derived class therefore only handles events that change
 * the visible status. Any new ILog member must get either a body or an abstract declaration here,
 * or the class no longer compiles.
 */
namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using Sit.OperationService.Attempts;
    using Sit.OperationService.Configuration;
    using Sit.OperationService.Configuration.Retry;
    using Sit.OperationService.Configuration.Schedule;
    using Sit.OperationService.Exceptions;
    using Sit.OperationService.Messaging;
    using static Sit.OperationService.OperationServiceCore;
    using System;

    /// <summary>
    /// Implements the interface directly, so every ILog member must appear in this class, either
    /// with a body or as abstract.
    /// </summary>
    abstract class OperationServiceCoreLogStatusBase : ILog
    {
        #region ILog members
        /// <summary>
        /// Lifecycle notices such as Disposing, Disposed, Starting, Started, Stopping and Stopped
        /// are ignored. Only their failure counterparts, declared abstract below, can produce
        /// status entries.
        /// </summary>
        public void Disposed()
        { }

        public void Disposing()
        { }
        
        /// <summary>
        /// None of the aborted, cancelled, rescheduled or internally handled outcomes produces an
        /// entry. Such runs therefore do not show up as errors in the status.
        /// </summary>
        public void ExecuteOperationAborted(AbortOperationException exception)
        { }
        
        public void ExecuteOperationAbortedDueItHasBeenDeactivated()
        { }

        public void ExecuteOperationAbortedDueOperationIsExecuting()
        { }

        /// <summary>
        /// This is a trace of a coerced interval, and both the interval and the thread count are
        /// dropped.
        /// </summary>
        public void ExecuteOperationIntervalHasBeenCorrected(DateTime coercedInterval
                                                            , Int32 threadsCount)
        { }

        public void ExecuteOperationAbortedDueTokenIsExceeded(Int32 token
                                                             , Int32 maximumCount)
        { }

        public void ExecuteOperationCancelled(OperationCanceledException exception)
        { }

        public void ExecuteOperationRescheduled(RescheduleOperationException exception)
        { }

        public void ExecuteOperationFailedInternallyHandled(InternallyHandledOperationException exception)
        { }
        
        public void OperationResultHasNotBeenProcessedDueItHasBeenDeactivated()
        { }

        /// <summary>
        /// A failure in the error-handling path is dropped here. ExecuteOperationFailed, by
        /// contrast, must be implemented by a derived class.
        /// </summary>
        public void ExecuteOperationErrorHandlingFailed(Exception exception)
        { }

        /// <summary>
        /// Force progress notices are ignored. ForceFailed is the only force-related member left
        /// abstract.
        /// </summary>
        public void Forced()
        { }

        public void ForceDeffered()
        { }

        public void Forcing()
        { }

        /// <summary>
        /// A new configuration is accepted without any entry; only SetConfigurationFailed is
        /// reported.
        /// </summary>
        public void NewConfigurationDetected(ServiceConfiguration configuration)
        { }
        
        /// <summary>
        /// This scheduling notice records neither the executions count nor the thread policy.
        /// </summary>
        public void OperationHasBeenScheduled(Int32 executionsCount
                                             , ThreadPolicy policy)
        { }             

        /// <summary>
        /// Reschedule failures are dropped. ScheduleForceExecutionFailed and
        /// ScheduleOrdinalExecutionFailed are abstract, and the derived class turns them into
        /// errors.
        /// </summary>
        public void ScheduleRescheduleExcecutionFailed(Exception exception)
        { }

        /// <summary>
        /// The attempt-interval calculation results serve as trace data only. The successfully flag
        /// is not inspected, so a failed calculation also leaves no entry, and the same applies to
        /// the retry and schedule variants below.
        /// </summary>
        public void ForceCalculateAttemptIntervalResult(Boolean successfully
                                                       , DateTime attemptTime
                                                       , Int32 attemptsCount)
        { }

        public void ForceCalculateAttemptResurrectionIntervalResult(Boolean successfully
                                                                   , DateTime attemptTime
                                                                   , Int32 attemptsCount)
        { }

        public void RetryCalculateAttemptResurrectionIntervalResult(Boolean successfully
                                                                   , RetryAttempt lastAttempt
                                                                   , RetryOptions options
                                                                   , DateTime attemptTime
                                                                   , Int32 attemptsCount)
        { }

        public void RetryCalculateNextAttemptIntervalResult(Boolean successfully
                                                           , Attempt lastAttempt
                                                           , RetryOptions options
                                                           , DateTime attemptTime
                                                           , Int32 attemptsCount)
        { }

        public void ScheduleCalculateFirstAttemptIntervalResult(Boolean successfully
                                                               , ScheduleOptions options
                                                               , DateTime attemptTime
                                                               , Int32 attemptsCount)
        { }

        public void ScheduleCalculateNextAttemptIntervalResult(Boolean successfully
                                                              , Attempt lastAttempt
                                                              , ScheduleOptions options
                                                              , DateTime attemptTime
                                                              , Int32 attemptsCount)
        { }

        public void ScheduleCalculateAttemptResurrectionIntervalResult(Boolean successfully
                                                                      , ScheduleAttempt lastAttempt
                                                                      , ScheduleOptions options
                                                                      , DateTime attemptTime
                                                                      , Int32 attemptsCount)
        { }

        /// <summary>
        /// Outcomes for a disabled service or a missed schedule are ignored, so a skipped run
        /// produces no warning.
        /// </summary>
        public void ScheduleForceExecutionAbortedDueServiceIsDisabled()
        { }

        public void ScheduleForceExecutionHasBeenMissed()
        { }

        public void ScheduleOrdinalExecutionAbortedDueServiceIsDisabled()
        { }

        public void ScheduleOrdinalExecutionFirstAttemptMissed()
        { }

        public void ScheduleOrdinalExecutionNextAttemptMissed()
        { }

        public void Started()
        { }

        public void Starting()
        { }

        public void Stopped()
        { }

        /// <summary>
        /// The stop-event timeout is ignored and its value is dropped.
        /// </summary>
        public void StopEventTimeoutExpired(Int32 timeout)
        { }

        public void Stopping()
        { }
        #endregion ILog members

        #region abstract members
        #region ILog members
        /// <summary>
        /// Each abstract member is a failure event or an execution start or success event.
        /// OperationServiceCoreLogStatus overrides them all and maps them to the registrator.
        /// </summary>
        public abstract void ExecuteOperationSucceeded();
        public abstract void StartFailed(Exception exception);
        public abstract void SetConfigurationFailed(Exception exception);
        public abstract void ForceFailed(Exception exception);
        public abstract void StopFailed(Exception exception);
        public abstract void DisposeFailed(Exception exception);
        public abstract void RaiseOnMessageAvailableEventFailed(Exception exception, Message message);
        public abstract void InitiateOperationFailed(Exception exception);
        public abstract void ExecuteOperationStarted(Int32 excutionsCount);
        public abstract void ExecuteOperationFailed(Exception exception);
        public abstract void ScheduleForceExecutionFailed(Exception exception);
        public abstract void ScheduleOrdinalExecutionFailed(Exception exception);
        #endregion ILog members
        #endregion abstract members
    }
}
