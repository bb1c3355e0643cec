/*
 * Turns each lifecycle, force, execution and scheduling event that OperationServiceCore reports
 * through its nested ILog into one entry on an ITracer. The class keeps a single tracer reference,
 * set once in the constructor, and the service-specific tracers in this folder derive from it, so
 * they share that sink and inherit these messages. Severity follows the event: routine lifecycle
 * and scheduling steps go to Debug, most execution outcomes to Info, detours such as reschedules
 * and corrected start times to Warning, and failures to Error. Each method reads only its
 * arguments, the tracer and the clock, so call order is left to the caller.
 */
using System;

using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Exceptions;
using Ellavan.Common.Sit.OperationService.Messaging;
// Left as comments: these name namespaces under classes (no type is used from them), which C# cannot declare.
// using Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService.Settings;
// using Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.Settings;
// using Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.Settings;
// using Ellavan.Common.Sit.Manager.OperationService.SitUploadToServer.Settings;
// using Ellavan.Common.Sit.Manager.OperationService.SitUploadToStorage.Settings;
using Ellavan.Common.Sit.Configuration;
using System.Threading;
// using Ellavan.Common.Sit.UI.Plugin;  (no part declares it and no type here comes from it)
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
    using static Ellavan.Common.Sit.OperationService.OperationServiceCore;
    /// <summary>
    /// The class is not sealed because the other tracers extend it and add their own ILog members
    /// on top of these.
    /// </summary>
    internal class OperationServiceCoreLogTracer : Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog
    {
        /// <summary>
        /// The field is protected so that derived tracers write to the same sink. It is never null
        /// after construction.
        /// </summary>
        protected readonly Ellavan.Common.Sit.Tracer.ITracer tracer;

        public OperationServiceCoreLogTracer(Ellavan.Common.Sit.Tracer.ITracer tracer)
        {
            // Throwing at construction is what lets every method below call tracer without a null
            // check.
            this.tracer = tracer ?? throw new ArgumentNullException("tracer");
        }

        public void Starting()
        {
            tracer.Debug("Service is going to be started");
        }

        public void Started()
        {
            tracer.Debug("Service has been started");
        }

        public void StartFailed(Exception ex)
        {
            // The exception text follows a line break. A null exception yields just the prefix and
            // the line break, because string concatenation treats null as empty.
            tracer.Error("Service could not be started" + Environment.NewLine + ex);
        }

        public void NewConfigurationDetected(ServiceConfiguration configuration)
        {
            // The configuration appears through its ToString, on the line after the heading.
            tracer.Debug("New configuration detected" + Environment.NewLine + configuration);
        }

        public void SetConfigurationFailed(Exception ex)
        {
            tracer.Error("Configuration could not be updated; operation has been aborted" + Environment.NewLine + ex);
        }

        public void Forcing()
        {
            tracer.Debug("Operation force execution is going to be initiated");
        }

        public void Forced()
        {
            tracer.Debug("Operation force execution has been initiated");
        }

        public void ForceDeffered()
        {
            tracer.Debug("Operation force execution has been deferred");
        }

        public void ForceFailed(Exception ex)
        {
            tracer.Error("Operation force execution failed" + Environment.NewLine + ex);
        }

        public void Stopping()
        {
            tracer.Debug("Service is going to be stopped");
        }

        public void StopEventTimeoutExpired(int timeoutMs)
        {
            // timeoutMs is printed as a plain integer with "ms" added by the text.
            tracer.Debug(string.Format("Expected service completition timeout has been expired (timeout = {0} ms)", timeoutMs));
        }

        public void Stopped()
        {
            tracer.Debug("Service has been stopped");
        }

        public void StopFailed(Exception ex)
        {
            tracer.Error("Service could not be stopped" + Environment.NewLine + ex);
        }

        public void Disposing()
        {
            tracer.Debug("Object is going to be disposed");
        }

        public void Disposed()
        {
            tracer.Debug("Object has been disposed");
        }

        public void DisposeFailed(Exception ex)
        {
            tracer.Error("Service could not be disposed" + Environment.NewLine + ex);
        }


        public void RaiseOnMessageAvailableEventFailed(Exception ex, Message message)
        {
            tracer.Error("OnMessageAvailable could not be raised due service is not ready; OnMessageAvailable's delegate must be handled again" + Environment.NewLine + ex);
        }

        public void InitiateOperationFailed(Exception ex)
        {
            // The line break and the exception are formatted into the middle of the sentence. The
            // exception text therefore sits between "due" and "error occured", and the rest of the
            // sentence follows it.
            tracer.Error(string.Format("Operation could not be initiated due {0} error occured. Operation execution was aborted", Environment.NewLine + ex));
        }

        public void ExecuteOperationAbortedDueItHasBeenDeactivated()
        {
            // This is Info rather than Debug, so it shows at a higher threshold than the lifecycle
            // steps.
            tracer.Info("Operation execution has been aborted due service has been deactivated");
        }

        public void ExecuteOperationAbortedDueTokenIsExceeded(int operationToken, int actualToken)
        {
            // Both tokens are shown for comparison. For example, operationToken 3 and actualToken
            // 4 give "Expect '3' actual is '4'."
            tracer.Debug(string.Format("Operation execution has been aborted due operation token has been changed. Expect '{0}' actual is '{1}'.", operationToken, actualToken));
        }

        public void ExecuteOperationAbortedDueOperationIsExecuting()
        {
            tracer.Info("Operation execution has been aborted due operation is executing");
        }

        public void ExecuteOperationIntervalHasBeenCorrected(DateTime expectedStart, int correctedInterval)
        {
            // The postponed time is worked out at logging time as the current time plus
            // correctedInterval milliseconds. For example, a call at 10:00:00 with 30000 prints
            // 10:00:30. ToLongTimeString uses the current culture and drops the date.
            tracer.Warning(string.Format("Operation execution time has been corrected due to restart ({0} postponed to {1})", expectedStart.ToLongTimeString(), DateTime.Now.AddMilliseconds(correctedInterval).ToLongTimeString()));
        }

        public void ExecuteOperationStarted(int operationToken)
        {
            // IsThreadPoolThread describes the thread that calls this method, so it is only
            // meaningful when the call is made from the thread running the operation.
            tracer.Info(string.Format("Operation execution has been started (token = {0}; threadpool = {1})", operationToken, Thread.CurrentThread.IsThreadPoolThread));
        }

        public void ExecuteOperationSucceeded()
        {
            tracer.Info("Operation execution has been succeeded");
        }

        public void ExecuteOperationCancelled(OperationCanceledException ex)
        {
            tracer.Info("Operation execution has been cancelled");
        }

        public void ExecuteOperationAborted(AbortOperationException ex)
        {
            // An abort is logged at Info with its exception, while the reschedule below is a
            // Warning and the failures after it are Errors.
            tracer.Info("Operation execution has been aborted" + Environment.NewLine + ex);
        }

        public void ExecuteOperationRescheduled(RescheduleOperationException ex)
        {
            tracer.Warning("Operation execution has been rescheduled" + Environment.NewLine + ex);
        }

        public void ExecuteOperationFailedInternallyHandled(InternallyHandledOperationException ex)
        {
            tracer.Error("Operation execution has been failed; internal error has been handled" + Environment.NewLine + ex);
        }

        public void ExecuteOperationFailed(Exception ex)
        {
            tracer.Error("Operation execution has been failed" + Environment.NewLine + ex);
        }

        public void OperationResultHasNotBeenProcessedDueItHasBeenDeactivated()
        {
            tracer.Warning("Operation result has not been processed due to service has been deactivated");
        }

        public void ExecuteOperationErrorHandlingFailed(Exception ex)
        {
            tracer.Error("Operation execution error handling has been failed" + Environment.NewLine + ex);
        }

        public void ScheduleForceExecutionAbortedDueServiceIsDisabled()
        {
            // The scheduling outcomes for force and ordinal execution are Debug, and only their
            // failures rise to Error.
            tracer.Debug("Operation immediate execution schedule has been aborted due to service is disabled");
        }

        public void ScheduleForceExecutionHasBeenMissed()
        {
            tracer.Debug("Operation immediate execution schedule has been missed; operation is going to be terminated and restarted");
        }

        public void ScheduleForceExecutionFailed(Exception ex)
        {
            tracer.Error("Operation immediate execution schedule has been failed" + Environment.NewLine + ex);
        }

        public void ScheduleOrdinalExecutionAbortedDueServiceIsDisabled()
        {
            tracer.Debug("Operation execution schedule has been aborted due to service is disabled");
        }

        public void ScheduleOrdinalExecutionFirstAttemptMissed()
        {
            tracer.Debug("Operation's first execution has been missed; operation is going to be terminated and restarted (run again)");
        }

        public void ScheduleOrdinalExecutionNextAttemptMissed()
        {
            tracer.Debug("Operation's specified interval between attempts has been passed; operation is going to run again");
        }

        public void ScheduleOrdinalExecutionFailed(Exception ex)
        {
            tracer.Error("Operation execution schedule has been failed" + Environment.NewLine + ex);
        }

        public void ScheduleRescheduleExcecutionFailed(System.Exception ex)
        {
            // This is an Error entry, but the text reports that the operation was scheduled to run
            // immediately after the reschedule exception.
            tracer.Error("Operation execution has been scheduled with zero interval (now) due reschedule exception has been received" + Environment.NewLine + ex);
        }

        public void ForceCalculateAttemptIntervalResult(bool result, DateTime expectedStart, int interval)
        {
            // The result flag picks the wording. For example, true gives "has been calculated by
            // force" and false gives "has been not calculated by force". "now" is read when the
            // entry is written, and all times are time-of-day only.
            tracer.Debug(string.Format("Operation execution interval has been {0}calculated by force (forced: '{1}', now = '{2}', interval = '{3}')", result ? "" : "not ", expectedStart.ToLongTimeString(), DateTime.Now.ToLongTimeString(), interval));
        }

        public void ForceCalculateAttemptResurrectionIntervalResult(bool result, DateTime expectedStart, int interval)
        {
            tracer.Debug(string.Format("Operation execution interval has been {0}calculated by force & attempt uncompleteness (forced: '{1}', now = '{2}', interval = '{3}')", result ? "" : "not ", expectedStart.ToLongTimeString(), DateTime.Now.ToLongTimeString(), interval));
        }

        public void ScheduleCalculateFirstAttemptIntervalResult(bool result, ScheduleOptions scheduleOptions, DateTime expectedStart, int interval)
        {
            // scheduleOptions is printed through its ToString; a null value formats as empty
            // inside the quotes.
            tracer.Debug(string.Format("Operation first execution interval has been {0}calculated by schedule (expected: '{1}', now = '{2}', interval = '{3}', ScheduleOptions = '{4}')", result ? "" : "not ", expectedStart.ToLongTimeString(), DateTime.Now.ToLongTimeString(), interval, scheduleOptions));
        }

        public void RetryCalculateNextAttemptIntervalResult(bool result, Attempt attempt, RetryOptions retryOptions, DateTime expectedStart, int interval)
        {
            // The previous attempt and the retry options appear through their ToString, in the
            // order prevAttempt, expected, now, interval, RetryPolicy.
            tracer.Debug(string.Format("Operation next execution interval has been {0}calculated by retry (prevAttempt: '{1}', expected: '{2}', now = '{3}', interval = '{4}', RetryPolicy = '{5}')", result ? "" : "not ", attempt, expectedStart.ToLongTimeString(), DateTime.Now.ToLongTimeString(), interval, retryOptions));
        }

        public void ScheduleCalculateAttemptResurrectionIntervalResult(bool result, ScheduleAttempt scheduleAttempt, ScheduleOptions scheduleOptions, DateTime expectedStart, int interval)
        {
            // This has the same layout as the schedule-based next-attempt entry below, with the
            // wording marking that the previous attempt was incomplete.
            tracer.Debug(string.Format("Operation next execution interval has been {0}calculated by schedule &  attempt uncompleteness (prevAttempt: '{1}', expected: '{2}', now = '{3}', interval = '{4}', ScheduleOptions = '{5}')", result ? "" : "not ", scheduleAttempt, expectedStart.ToLongTimeString(), DateTime.Now.ToLongTimeString(), interval, scheduleOptions));
        }

        public void ScheduleCalculateNextAttemptIntervalResult(bool result, Attempt attempt, ScheduleOptions scheduleOptions, DateTime expectedStart, int interval)
        {
            tracer.Debug(string.Format("Operation next execution interval has been {0}calculated by schedule (prevAttempt: '{1}', expected: '{2}', now = '{3}', interval = '{4}', ScheduleOptions = '{5}')", result ? "" : "not ", attempt, expectedStart.ToLongTimeString(), DateTime.Now.ToLongTimeString(), interval, scheduleOptions));
        }

        public void RetryCalculateAttemptResurrectionIntervalResult(bool result, RetryAttempt retryAttempt, RetryOptions retryOptions, DateTime expectedStart, int interval)
        {
            tracer.Debug(string.Format("Operation execution interval has been {0}calculated by retry & attempt uncompleteness (prevAttempt: '{1}', expected: '{2}', now = '{3}', interval = '{4}', RetryPolicy = '{5}')", result ? "" : "not ", retryAttempt, expectedStart.ToLongTimeString(), DateTime.Now.ToLongTimeString(), interval, retryOptions));
        }

        public void OperationHasBeenScheduled(int interval, ThreadPolicy threadPolicy)
        {
            // The interval is labelled as milliseconds, and threadPolicy is printed through its
            // ToString.
            tracer.Debug(string.Format("Operation has been scheduled (interval = {0} ms; ThreadPolicy = '{1}')", interval, threadPolicy));
        }
    }
}
