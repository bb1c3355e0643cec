/*
 * Fans each operation-service log call out to a set of log components, so the service can write to
 * several logs through one OperationServiceCore.ILog reference. Each interface method wraps its
 * call in a lambda and hands it to the base Compositor's ExecuteActionForAllComponents, which
 * receives the work for the components. The lambda captures the arguments and forwards them
 * unchanged, so the components see the same exception, message and option instances. The class
 * holds no state of its own. Which components are reached, in what order, and what happens when
 * one throws are all decided by the base class.
 */
using System;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Exceptions;
using Ellavan.Common.Sit.OperationService.Messaging;


namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    /// <summary>
    /// The constraint T : OperationServiceCore.ILog lets each lambda below call the matching member
    /// on a component. The class is abstract, so a subclass must fix T and supply the components.
    /// </summary>
    internal abstract class OperationServiceCoreLogCompositorBase<T> : Compositor<T>, OperationServiceCore.ILog where T : OperationServiceCore.ILog
    {
        /// <summary>
        /// With params, callers can pass components as separate arguments or as one array. Calling
        /// with no arguments gives an empty array, not null; an explicit null array reaches the
        /// base as null.
        /// </summary>
        protected OperationServiceCoreLogCompositorBase(params T[] components)
            : base(components)
        {
        }

        public void Starting()
        {
            // Every forwarding method has this shape: a lambda repeats the call on one component,
            // and the base applies it. A member added to the interface needs a matching method
            // here, or the class will not compile.
            base.ExecuteActionForAllComponents(x => x.Starting());
        }

        public void Started()
        {
            base.ExecuteActionForAllComponents(x => x.Started());
        }

        public void StartFailed(Exception ex)
        {
            // The closure captures ex, so every component receives the same exception instance.
            // Changes one component makes to it, such as entries in its Data collection, are
            // visible to components handled later.
            base.ExecuteActionForAllComponents(x => x.StartFailed(ex));
        }

        public void NewConfigurationDetected(ServiceConfiguration newConfiguration)
        {
            // newConfiguration is passed on as the same reference, so components that keep it
            // share one object with the caller.
            base.ExecuteActionForAllComponents(x => x.NewConfigurationDetected(newConfiguration));
        }		

        public void SetConfigurationFailed(Exception ex)
        {
            base.ExecuteActionForAllComponents(x => x.SetConfigurationFailed(ex));
        }

        public void Forcing()
        {
            base.ExecuteActionForAllComponents(x => x.Forcing());
        }

        public void Forced()
        {
            base.ExecuteActionForAllComponents(x => x.Forced());
        }

        public void ForceDeffered()
        {
            // The member name must match the interface exactly; renaming it here alone would break
            // the interface implementation.
            base.ExecuteActionForAllComponents(x => x.ForceDeffered());
        }

        public void ForceFailed(Exception exception)
        {
            base.ExecuteActionForAllComponents(x => x.ForceFailed(exception));
        }

        public void Stopping()
        {
            base.ExecuteActionForAllComponents(x => x.Stopping());
        }

        public void Stopped()
        {
            base.ExecuteActionForAllComponents(x => x.Stopped());
        }

        public void StopEventTimeoutExpired(int timeout)
        {
            // timeout is forwarded as received, without conversion: a call with 5000 reaches each
            // component as 5000.
            base.ExecuteActionForAllComponents(x => x.StopEventTimeoutExpired(timeout));
        }

        public void StopFailed(Exception ex)
        {
            base.ExecuteActionForAllComponents(x => x.StopFailed(ex));
        }

        public void Disposing()
        {
            base.ExecuteActionForAllComponents(x => x.Disposing());
        }

        public void Disposed()
        {
            base.ExecuteActionForAllComponents(x => x.Disposed());
        }

        public void DisposeFailed(Exception ex)
        {
            base.ExecuteActionForAllComponents(x => x.DisposeFailed(ex));
        }

        public void RaiseOnMessageAvailableEventFailed(Exception ex, Message message)
        {
            // The exception and the message whose event could not be raised are both forwarded, in
            // the order the interface declares.
            base.ExecuteActionForAllComponents(x => x.RaiseOnMessageAvailableEventFailed(ex, message));
        }

        public void InitiateOperationFailed(Exception ex)
        {
            base.ExecuteActionForAllComponents(x => x.InitiateOperationFailed(ex));
        }

        public void ExecuteOperationAbortedDueItHasBeenDeactivated()
        {
            base.ExecuteActionForAllComponents(x => x.ExecuteOperationAbortedDueItHasBeenDeactivated());
        }

        public void ExecuteOperationAbortedDueTokenIsExceeded(int maxExecutionAttemptsInIteration, int maxIterationExecutionAttempts)
        {
            // Both limits are int and are forwarded by position. Swapping them here would still
            // compile, but every component would then report each limit under the other's meaning.
            base.ExecuteActionForAllComponents(x => x.ExecuteOperationAbortedDueTokenIsExceeded(maxExecutionAttemptsInIteration, maxIterationExecutionAttempts));
        }

        public void ExecuteOperationAbortedDueOperationIsExecuting()
        {
            base.ExecuteActionForAllComponents(x => x.ExecuteOperationAbortedDueOperationIsExecuting());
        }

        public void ExecuteOperationIntervalHasBeenCorrected(DateTime newMaximumInterval, int newGracePeriod)
        {
            // The new maximum interval and grace period reach components unadjusted; no check is
            // made that they agree with the configuration.
            base.ExecuteActionForAllComponents(x => x.ExecuteOperationIntervalHasBeenCorrected(newMaximumInterval, newGracePeriod));
        }

        public void ExecuteOperationStarted(int executionAttemptNumberInIteration)
        {
            // executionAttemptNumberInIteration is passed through as counted by the caller; the
            // composite does not track or renumber attempts.
            base.ExecuteActionForAllComponents(x => x.ExecuteOperationStarted(executionAttemptNumberInIteration));
        }

        public void ExecuteOperationSucceeded()
        {
            base.ExecuteActionForAllComponents(x => x.ExecuteOperationSucceeded());
        }

        public void ExecuteOperationCancelled(OperationCanceledException ex)
        {
            // Cancellation, abort, reschedule, internally handled failure and general failure each
            // arrive through their own member with a typed exception. Components can therefore
            // tell the outcomes apart without testing the exception type themselves.
            base.ExecuteActionForAllComponents(x => x.ExecuteOperationCancelled(ex));
        }

        public void ExecuteOperationAborted(AbortOperationException ex)
        {
            base.ExecuteActionForAllComponents(x => x.ExecuteOperationAborted(ex));
        }

        public void ExecuteOperationRescheduled(RescheduleOperationException rescheduleEx)
        {
            base.ExecuteActionForAllComponents(x => x.ExecuteOperationRescheduled(rescheduleEx));
        }

        public void ExecuteOperationFailedInternallyHandled(InternallyHandledOperationException ex)
        {
            base.ExecuteActionForAllComponents(x => x.ExecuteOperationFailedInternallyHandled(ex));
        }

        public void ExecuteOperationFailed(Exception ex)
        {
            base.ExecuteActionForAllComponents(x => x.ExecuteOperationFailed(ex));
        }

        public void OperationResultHasNotBeenProcessedDueItHasBeenDeactivated()
        {
            // Has no arguments, so the lambda captures nothing and each component gets an
            // identical call.
            base.ExecuteActionForAllComponents(x => x.OperationResultHasNotBeenProcessedDueItHasBeenDeactivated());
        }

        public void ExecuteOperationErrorHandlingFailed(Exception ex)
        {
            base.ExecuteActionForAllComponents(x => x.ExecuteOperationErrorHandlingFailed(ex));
        }

        public void ScheduleForceExecutionAbortedDueServiceIsDisabled()
        {
             // The schedule notifications from here to ScheduleOrdinalExecutionFailed split force
             // and ordinal execution into separate members. A log component can report the two
             // paths differently, though both are forwarded the same way.
             base.ExecuteActionForAllComponents(x => x.ScheduleForceExecutionAbortedDueServiceIsDisabled());
        }

        public void ScheduleForceExecutionHasBeenMissed()
        {
            base.ExecuteActionForAllComponents(x => x.ScheduleForceExecutionHasBeenMissed());
        }

        public void ScheduleForceExecutionFailed(Exception ex)
        {
            base.ExecuteActionForAllComponents(x => x.ScheduleForceExecutionFailed(ex));
        }

        public void ScheduleRescheduleExcecutionFailed(Exception ex)
        {
            base.ExecuteActionForAllComponents(x => x.ScheduleRescheduleExcecutionFailed(ex));
        }

        public void ScheduleOrdinalExecutionAbortedDueServiceIsDisabled()
        {
            base.ExecuteActionForAllComponents(x => x.ScheduleOrdinalExecutionAbortedDueServiceIsDisabled());
        }

        public void ScheduleOrdinalExecutionFirstAttemptMissed()
        {
            base.ExecuteActionForAllComponents(x => x.ScheduleOrdinalExecutionFirstAttemptMissed());
        }

        public void ScheduleOrdinalExecutionNextAttemptMissed()
        {
            base.ExecuteActionForAllComponents(x => x.ScheduleOrdinalExecutionNextAttemptMissed());
        }

        public void ScheduleOrdinalExecutionFailed(Exception ex)
        {
            base.ExecuteActionForAllComponents(x => x.ScheduleOrdinalExecutionFailed(ex));
        }

        public void ForceCalculateAttemptIntervalResult(bool resultCalculatedFromSchedule, DateTime result, int interval)
        {
            // resultCalculatedFromSchedule, result and interval are forwarded in the order
            // received. The composite does not check that result and interval describe the same
            // moment.
            base.ExecuteActionForAllComponents(x => x.ForceCalculateAttemptIntervalResult(resultCalculatedFromSchedule, result, interval));
        }

        public void ForceCalculateAttemptResurrectionIntervalResult(bool resultCalculatedFromSchedule, DateTime result, int interval)
        {
            base.ExecuteActionForAllComponents(x => x.ForceCalculateAttemptResurrectionIntervalResult(resultCalculatedFromSchedule, result, interval));
        }

        public void ScheduleCalculateAttemptResurrectionIntervalResult(bool resultCalculatedFromSchedule, ScheduleAttempt attempt, ScheduleOptions scheduleProperties, DateTime result, int interval)
        {
            // The attempt and scheduleProperties objects are forwarded as the same references, so
            // components read whatever state they hold when each component handles the call.
            base.ExecuteActionForAllComponents(x => x.ScheduleCalculateAttemptResurrectionIntervalResult(resultCalculatedFromSchedule, attempt, scheduleProperties, result, interval));
        }

        public void ScheduleCalculateFirstAttemptIntervalResult(bool resultCalculatedFromSchedule, ScheduleOptions nextAttemptScheduleProperties, DateTime result, int interval)
        {
            base.ExecuteActionForAllComponents(x => x.ScheduleCalculateFirstAttemptIntervalResult(resultCalculatedFromSchedule, nextAttemptScheduleProperties, result, interval));
        }

        public void ScheduleCalculateNextAttemptIntervalResult(bool resultCalculatedFromSchedule, Attempt attempt, ScheduleOptions scheduleProperties, DateTime result, int interval)
        {
            // Takes the base Attempt type, while the resurrection variants take ScheduleAttempt or
            // RetryAttempt. Components receive exactly the static type declared here.
            base.ExecuteActionForAllComponents(x => x.ScheduleCalculateNextAttemptIntervalResult(resultCalculatedFromSchedule, attempt, scheduleProperties, result, interval));
        }

        public void RetryCalculateNextAttemptIntervalResult(bool resultCalculatedFromSchedule, Attempt attempt, RetryOptions retryOptions, DateTime result, int interval)
        {
            base.ExecuteActionForAllComponents(x => x.RetryCalculateNextAttemptIntervalResult(resultCalculatedFromSchedule, attempt, retryOptions, result, interval));
        }

        public void OperationHasBeenScheduled(int interval, ThreadPolicy threadPolicy)
        {
            // interval and threadPolicy are forwarded as a pair, so each component can record both
            // how long until execution and how it will be threaded.
            base.ExecuteActionForAllComponents(x => x.OperationHasBeenScheduled(interval, threadPolicy));
        }

        public void RetryCalculateAttemptResurrectionIntervalResult(bool resultCalculatedFromSchedule, RetryAttempt attempt, RetryOptions retryPolicy, DateTime result, int interval)
        {
            // Mirrors RetryCalculateNextAttemptIntervalResult but takes a RetryAttempt. Its
            // RetryOptions argument is passed through under the parameter name retryPolicy.
            base.ExecuteActionForAllComponents(x => x.RetryCalculateAttemptResurrectionIntervalResult(resultCalculatedFromSchedule, attempt, retryPolicy, result, interval));
        }

    }
}
