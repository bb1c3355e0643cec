using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.OperationService.Exceptions;
using Ellavan.Common.Sit.OperationService.Messaging;
using Ellavan.Common.Sit.Tracer;
using System;
using System.Text;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
    /// <summary>
    /// Adapter that turns each lifecycle callback of the operation service core into one line on
    /// the injected tracer, choosing Debug, Info, Warning or Error per event.
    /// </summary>
    class OperationServiceCoreLogTracer : OperationServiceCore.ILog
    {
        protected readonly ITracer tracer;
        public OperationServiceCoreLogTracer(ITracer tracer)
        {
            // A null tracer is rejected here so that no logging method has to check it; every
            // callback writes through this field.
            this.tracer = tracer != null ? tracer : throw new ArgumentNullException(nameof(tracer));
        }

        public void Starting()
        {
            tracer.Debug(j.kd(-964567029/*Operation Service is starting*/));
        }

        public void Started()
        {
            tracer.Debug(j.kd(-964566929/*Operation Service has been started*/));
        }

        public void StartFailed(Exception ex)
        {
            // The exception goes through string.Format, so its ToString output, including the
            // stack trace, lands on a new line after the message.
            tracer.Error(string.Format(j.kd(-964566948/*Operation Service start failed:{0}{1}*/), Environment.NewLine, ex));
        }

        public void NewConfigurationDetected(ServiceConfiguration configuration)
        {
            tracer.Info(string.Format(j.kd(-964566655/*Configuration of Operation Service has been changed: {0}*/), configuration));
        }

        public void SetConfigurationFailed(Exception ex)
        {
            tracer.Error(string.Format(j.kd(-964566530/*Failed set new Operation Service configuration:{0}{1}*/), Environment.NewLine, ex));
        }

        public void Forcing()
        {
            tracer.Debug(j.kd(-964566740/*Operation Service is forcing*/));
        }

        public void Forced()
        {
            tracer.Debug(j.kd(-964566783/*Operation Service has been forced*/));
        }

        /// <summary>
        /// Forcing that cannot run right away is held back rather than refused, so this is only a
        /// Debug note and not a failure.
        /// </summary>
        public void ForceDeffered()
        {
            tracer.Debug(j.kd(-964566657/*Operation Service forcing is deferred*/));
        }

        public void ForceFailed(Exception ex)
        {
            tracer.Error(string.Format(j.kd(-964566367/*Operation Service forcing failed:{0}{1}*/), Environment.NewLine, ex));
        }

        public void Stopping()
        {
            tracer.Debug(j.kd(-964566381/*Operation Service is stopping*/));
        }

        /// <summary>
        /// Warning rather than Error, since stopping carries on after the wait for the stop event
        /// runs out; the timeout is in milliseconds.
        /// </summary>
        public void StopEventTimeoutExpired(int timeout)
        {
            tracer.Warning(string.Format(j.kd(-964566281/*Stop event 'Quit' of Operation Service has not been selected for {0} millisecond(s)*/), timeout));
        }

        public void Stopped()
        {
            tracer.Debug(j.kd(-964566479/*Operation Service has been stopped*/));
        }

        /// <summary>
        /// A stop failure is written at Debug level, while the start, force and dispose failures
        /// use Error, so it will not show when the log is filtered to errors.
        /// </summary>
        public void StopFailed(Exception ex)
        {
            tracer.Debug(string.Format(j.kd(-964566424/*Failed to stop Operation Service:{0}{1}*/), Environment.NewLine, ex));
        }

        public void Disposing()
        {
            tracer.Debug(j.kd(-964566435/*Operation Service is disposing*/));
        }

        public void Disposed()
        {
            tracer.Debug(j.kd(-964566096/*Operation Service has been disposed*/));
        }

        public void DisposeFailed(Exception ex) 
        {
            tracer.Error(string.Format(j.kd(-964566048/*Operation Service disposing failed:{0}{1}*/), Environment.NewLine, ex));
        }

        /// <summary>
        /// The message is formatted ahead of the line break and the exception, so its ToString text
        /// appears on the same line as the prefix.
        /// </summary>
        public void RaiseOnMessageAvailableEventFailed(Exception ex, Message msg)
        {
            tracer.Error(string.Format(j.kd(-964566060/*Failed to raise OnMessageAvailable event with {0}:{1}{2}*/), msg, Environment.NewLine, ex));
        }

        public void InitiateOperationFailed(Exception ex)
        {
            tracer.Error(string.Format(j.kd(-964566163/*Failed to initiate operation:{0}{1}*/), Environment.NewLine, ex));
        }

        public void ExecuteOperationAbortedDueItHasBeenDeactivated()
        {
            tracer.Info(j.kd(-964566203/*Operation execution: aborted due operation has been deactivated*/));
        }

        /// <summary>
        /// Both values are written as given, in the order current then limit, to match the "&gt;="
        /// in the message text.
        /// </summary>
        public void ExecuteOperationAbortedDueTokenIsExceeded(int elapsed, int timelimit)
        {
            tracer.Info(string.Format(j.kd(-964559637/*Operation execution: aborted due time limit is exceeded {0} (current) >= {1} (limit). This knowledge has been provised by cancellation of the token.*/), elapsed, timelimit));
        }

        public void ExecuteOperationAbortedDueOperationIsExecuting()
        {
            tracer.Info(j.kd(-964559860/*Operation execution: aborted due the operation is already executing*/));
        }

        /// <summary>
        /// The start time is formatted with the current culture's DateTime format, so the text
        /// varies between machines with different culture settings.
        /// </summary>
        public void ExecuteOperationIntervalHasBeenCorrected(DateTime started, int elapsed)
        {
            tracer.Info(string.Format(j.kd(-964559779/*Operation execution: interval for operation started at {0} has been corrected due the time is {1} millisecond(s)*/), started, elapsed));
        }

        public void ExecuteOperationStarted(int try_no)
        {
            tracer.Info(string.Format(j.kd(-964559367/*Operation execution is starting: try {0}*/), try_no));
        }

        public void ExecuteOperationSucceeded()
        {
            tracer.Info(j.kd(-964559576/*Operation execution: operation has been succeeded*/));
        }

        /// <summary>
        /// The exception is not written to the log; a cancellation is expected once the time limit
        /// is reached, so only an Info line is recorded.
        /// </summary>
        public void ExecuteOperationCancelled(OperationCanceledException ex)
        {
            tracer.Info(j.kd(-964559588/*Operation execution: operation has been cancelled due timelimit*/));
        }

        public void ExecuteOperationAborted(AbortOperationException ex)
        {
            // Message and inner message are joined by plain concatenation, so a null
            // InnerException adds nothing after the closing text rather than throwing.
            tracer.Warning(j.kd(-964559541/*Operation execution: operation has been aborted due '*/) + ex.Message + j.kd(-964565721) + (ex.InnerException != null ? ex.InnerException.Message : null));
        }

        public void ExecuteOperationRescheduled(RescheduleOperationException ex)
        {
            tracer.Info(string.Format(j.kd(-964559194/*Operation execution: operation has been rescheduled:{0}{1}*/), Environment.NewLine, ex));
        }

        public void ExecuteOperationFailedInternallyHandled(InternallyHandledOperationException ex)
        {
            tracer.Error(string.Format(j.kd(-964559126/*Operation execution: failed due operation has been failed:{0}{1}*/), Environment.NewLine, ex));
        }

        public void ExecuteOperationFailed(Exception ex)
        {
            tracer.Error(string.Format(j.kd(-964559315/*Operation execution: failed due operation has been failed:{0}{1}*/), Environment.NewLine, ex));
        }

        public void OperationResultHasNotBeenProcessedDueItHasBeenDeactivated()
        {
            tracer.Info(j.kd(-964559335/*Operation execution: result has not been processed due operation has been deactivated*/));
        }

        public void ExecuteOperationErrorHandlingFailed(Exception ex)
        {
            tracer.Error(string.Format(j.kd(-964558944/*Operation execution: failed due error handling failed:{0}{1}*/), Environment.NewLine, ex));
        }

        public void ScheduleForceExecutionAbortedDueServiceIsDisabled()
        {
            tracer.Info(j.kd(-964558867/*Schedule execution: aborted due the service is disabled*/));
        }

        public void ScheduleForceExecutionHasBeenMissed()
        {
            // A missed forced run is not dropped; per the message text it is done at the next
            // exclusive interval, so Info is enough.
            tracer.Info(j.kd(-964559065/*Schedule execution: the force execution has been missed; perform it at next exclusive interval*/));
        }

        public void ScheduleForceExecutionFailed(Exception ex)
        {
            tracer.Error(string.Format(j.kd(-964559084/*Schedule execution: failed due to '{0}{1}*/), Environment.NewLine, ex));
        }

        public void ScheduleOrdinalExecutionAbortedDueServiceIsDisabled()
        {
            tracer.Info(j.kd(-964559015/*Schedule execution: aborted due the service is disabled*/));
        }

        /// <summary>
        /// A missed first attempt is put off to the next exclusive interval and not counted as a
        /// failure, so Info and not Warning.
        /// </summary>
        public void ScheduleOrdinalExecutionFirstAttemptMissed()
        {
            tracer.Info(j.kd(-964560747/*Schedule execution: first attempt has been missed; perform it at next exclusive interval*/));
        }

        public void ScheduleOrdinalExecutionNextAttemptMissed()
        {
            tracer.Info(j.kd(-964560855/*Schedule execution: next attempt has been missed; perform it at next exclusive interval*/));
        }

        public void ScheduleOrdinalExecutionFailed(Exception ex)
        {
            tracer.Error(string.Format(j.kd(-964560799/*Schedule execution: failed to execute ordinal schedule:{0}{1}*/), Environment.NewLine, ex));
        }

        public void ScheduleRescheduleExcecutionFailed(Exception ex)
        {
            tracer.Error(string.Format(j.kd(-964560812/*Schedule execution: failed due {0}{1}*/), Environment.NewLine, ex));
        }

        /// <summary>
        /// Each value is wrapped in an opening brace and a closing string, in the same order as the
        /// labels, so a field can be found by its label in the log.
        /// </summary>
        public void ForceCalculateAttemptIntervalResult(bool isfirstafterstart, DateTime lastoperationcompleted, int elapsed)
        {
            // The label "is first attempt" is followed by the last completion time, not a flag;
            // the ones below reuse that label for a time value too.
            tracer.Debug(new StringBuilder(j.kd(-964560506/*Schedule calculation: try to calculate new force execution interval [*/))
                .Append(j.kd(-964560386/*is first after service starts=*/)).Append(j.kd(-964560435/*{*/)).Append(isfirstafterstart).Append(j.kd(-964565721)).Append(j.kd(-964560444/*, is first attempt=*/)).Append(j.kd(-964560435/*{*/)).Append(lastoperationcompleted).Append(j.kd(-964565721)).Append(j.kd(-964560600/*, elapsed=*/)).Append(j.kd(-964560435/*{*/)).Append(elapsed).Append(j.kd(-964565721))
                .ToString());
        }

        /// <summary>
        /// Same layout as the force interval line above, with only the opening text changed, so
        /// both can be parsed the same way.
        /// </summary>
        public void ForceCalculateAttemptResurrectionIntervalResult(bool isfirstafterstart, DateTime lastoperationcompleted, int elapsed)
        {
            tracer.Debug(new StringBuilder(j.kd(-964560583/*Schedule calculation: try to calculate new resurrection interval [*/))
                .Append(j.kd(-964560386/*is first after service starts=*/)).Append(j.kd(-964560435/*{*/)).Append(isfirstafterstart).Append(j.kd(-964565721)).Append(j.kd(-964560444/*, is first attempt=*/)).Append(j.kd(-964560435/*{*/)).Append(lastoperationcompleted).Append(j.kd(-964565721)).Append(j.kd(-964560600/*, elapsed=*/)).Append(j.kd(-964560435/*{*/)).Append(elapsed).Append(j.kd(-964565721))
                .ToString());
        }

        /// <summary>
        /// The success flag is written under the "is first after service starts" label; options are
        /// added at the end with no label or brace.
        /// </summary>
        public void ScheduleCalculateFirstAttemptIntervalResult(bool success, ScheduleOptions options, DateTime start, int elapsed)
        {
            tracer.Debug(new StringBuilder(j.kd(-964560532/*Schedule calculation: first attempt interval has been calculated [*/))
                .Append(j.kd(-964560386/*is first after service starts=*/)).Append(j.kd(-964560435/*{*/)).Append(success).Append(j.kd(-964565721)).Append(j.kd(-964560572/*, start=*/)).Append(j.kd(-964560435/*{*/)).Append(start).Append(j.kd(-964565721)).Append(j.kd(-964560600/*, elapsed=*/)).Append(j.kd(-964560435/*{*/)).Append(elapsed).Append(j.kd(-964565721)).Append(options)
                .ToString());
        }

        /// <summary>
        /// Unlike the first-attempt line, the last attempt comes after the options, split from them
        /// by the same closing string used after each field.
        /// </summary>
        public void ScheduleCalculateNextAttemptIntervalResult(bool success, Attempt lastAttempt, ScheduleOptions options, DateTime start, int elapsed)
        {
            tracer.Debug(new StringBuilder(j.kd(-964560212/*Schedule calculation: next attempt interval has been calculated [*/))
                .Append(j.kd(-964560386/*is first after service starts=*/)).Append(j.kd(-964560435/*{*/)).Append(success).Append(j.kd(-964565721)).Append(j.kd(-964560572/*, start=*/)).Append(j.kd(-964560435/*{*/)).Append(start).Append(j.kd(-964565721)).Append(j.kd(-964560600/*, elapsed=*/)).Append(j.kd(-964560435/*{*/)).Append(elapsed).Append(j.kd(-964565721)).Append(options).Append(j.kd(-964565721)).Append(lastAttempt)
                .ToString());
        }

        /// <summary>
        /// The start time is logged under the "is first attempt" label here, while the next-attempt
        /// line uses the "start" label for it.
        /// </summary>
        public void ScheduleCalculateAttemptResurrectionIntervalResult(bool success, ScheduleAttempt lastAttempt, ScheduleOptions options, DateTime start, int elapsed)
        {
            tracer.Debug(new StringBuilder(j.kd(-964560251/*Schedule calculation: attempt resurrection interval has been calculated [*/))
                .Append(j.kd(-964560386/*is first after service starts=*/)).Append(j.kd(-964560435/*{*/)).Append(success).Append(j.kd(-964565721)).Append(j.kd(-964560444/*, is first attempt=*/)).Append(j.kd(-964560435/*{*/)).Append(start).Append(j.kd(-964565721)).Append(j.kd(-964560600/*, elapsed=*/)).Append(j.kd(-964560435/*{*/)).Append(elapsed).Append(j.kd(-964565721)).Append(options).Append(j.kd(-964565721)).Append(lastAttempt)
                .ToString());
        }

        /// <summary>
        /// The retry lines use the same field order as the schedule lines: flag, time, elapsed,
        /// options, last attempt.
        /// </summary>
        public void RetryCalculateNextAttemptIntervalResult(bool success, Attempt lastAttempt, RetryOptions options, DateTime lastoperationcompleted, int elapsed)
        {
            tracer.Debug(new StringBuilder(j.kd(-964560179/*Retry calculation: next attempt interval has been calculated [*/))
                .Append(j.kd(-964560386/*is first after service starts=*/)).Append(j.kd(-964560435/*{*/)).Append(success).Append(j.kd(-964565721)).Append(j.kd(-964560444/*, is first attempt=*/)).Append(j.kd(-964560435/*{*/)).Append(lastoperationcompleted).Append(j.kd(-964565721)).Append(j.kd(-964560600/*, elapsed=*/)).Append(j.kd(-964560435/*{*/)).Append(elapsed).Append(j.kd(-964565721)).Append(options).Append(j.kd(-964565721)).Append(lastAttempt)
                .ToString());
        }

        public void RetryCalculateAttemptResurrectionIntervalResult(bool success, RetryAttempt lastAttempt, RetryOptions options, DateTime lastoperationcompleted, int elapsed)
        {
            tracer.Debug(new StringBuilder(j.kd(-964560347/*Retry calculation: resurrection interval has been calculated [*/))
                .Append(j.kd(-964560386/*is first after service starts=*/)).Append(j.kd(-964560435/*{*/)).Append(success).Append(j.kd(-964565721)).Append(j.kd(-964560444/*, is first attempt=*/)).Append(j.kd(-964560435/*{*/)).Append(lastoperationcompleted).Append(j.kd(-964565721)).Append(j.kd(-964560600/*, elapsed=*/)).Append(j.kd(-964560435/*{*/)).Append(elapsed).Append(j.kd(-964565721)).Append(options).Append(j.kd(-964565721)).Append(lastAttempt)
                .ToString());
        }

        /// <summary>
        /// The time is given in milliseconds; the thread policy is shown in brackets right after it
        /// with no space.
        /// </summary>
        public void OperationHasBeenScheduled(int timer_elapsed, ThreadPolicy policy)
        {
            tracer.Info(string.Format(j.kd(-964560280/*Operation has been scheduled at {0} millisecond(s)({1})*/), timer_elapsed, policy));
        }
    }
}
