/*
 * Runs one derived operation on a non-periodic timer and keeps start, stop, force and reconfigure
 * requests consistent across threads. Public calls check the disposed and started flags, then
 * enter private handlers that work under runningState.lockObject. Each arming of the timer bumps a
 * token, so a timer firing from an earlier arming is dropped. A firing starts a thread under the
 * configured ThreadPolicy, runs OperationCore outside the lock, then takes the lock again to
 * record the result with the attempt registrator, raise an OperationFinishedMessage and pick the
 * next start. scheduleOrdinalExecution makes that pick from the last stored attempt, choosing
 * between resuming an unknown attempt, a retry and the regular schedule. Start must succeed before
 * SetConfiguration or Force, and nothing is armed until a configuration other than the default one
 * is set.
 */
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Attempts.Corrector;
using Ellavan.Common.Sit.OperationService.Attempts.ForceCalculator;
using Ellavan.Common.Sit.OperationService.Attempts.ForceCalculator.Decorator;
using Ellavan.Common.Sit.OperationService.Attempts.Registrator;
using Ellavan.Common.Sit.OperationService.Attempts.RetryCalculator;
using Ellavan.Common.Sit.OperationService.Attempts.RetryCalculator.Decorator;
using Ellavan.Common.Sit.OperationService.Attempts.ScheduleCalculator;
using Ellavan.Common.Sit.OperationService.Attempts.ScheduleCalculator.Decorator;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.OperationService.Exceptions;
using Ellavan.Common.Sit.OperationService.Helper;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Messaging;
using Ellavan.Common.Sit.OperationService.ThreadStarter;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Time;
using System;
using System.Threading;
using CancellationTokenSource = Ellavan.Common.Sit.Cancellation.CancellationTokenSource;

namespace Ellavan.Common.Sit.OperationService
{
    public abstract class OperationServiceCore : IOperationService
    {
        /// <summary>
        /// Receives one call for each lifecycle step, each outcome of an execution and each
        /// interval the calculators produce. The calculator results reach it through the log
        /// decorators built in the protected constructor.
        /// </summary>
        public interface ILog
        {
            void Starting();
            void Started();
            void StartFailed(Exception ex);
            void NewConfigurationDetected(ServiceConfiguration configuration);
            void SetConfigurationFailed(Exception ex);
            void Forcing();
            void Forced();
            void ForceDeffered();
            void ForceFailed(Exception ex);
            void Stopping();
            void StopEventTimeoutExpired(int timeoutMs);
            void Stopped();
            void StopFailed(Exception ex);
            void Disposing();
            void Disposed();
            void DisposeFailed(Exception ex);
            void RaiseOnMessageAvailableEventFailed(Exception ex, Message message);
            void InitiateOperationFailed(Exception ex);
            void ExecuteOperationAbortedDueItHasBeenDeactivated();
            void ExecuteOperationAbortedDueTokenIsExceeded(int operationToken, int actualToken);
            void ExecuteOperationAbortedDueOperationIsExecuting();
            void ExecuteOperationIntervalHasBeenCorrected(DateTime expectedStart, int correctedInterval);
            void ExecuteOperationStarted(int operationToken);
            void ExecuteOperationSucceeded();
            void ExecuteOperationCancelled(OperationCanceledException ex);
            void ExecuteOperationAborted(AbortOperationException ex);
            void ExecuteOperationRescheduled(RescheduleOperationException ex);
            void ExecuteOperationFailedInternallyHandled(InternallyHandledOperationException ex);
            void ExecuteOperationFailed(Exception ex);
            void OperationResultHasNotBeenProcessedDueItHasBeenDeactivated();
            void ExecuteOperationErrorHandlingFailed(Exception ex);
            void ScheduleForceExecutionAbortedDueServiceIsDisabled();
            void ScheduleForceExecutionHasBeenMissed();
            void ScheduleForceExecutionFailed(Exception ex);
            void ScheduleOrdinalExecutionAbortedDueServiceIsDisabled();
            void ScheduleOrdinalExecutionFirstAttemptMissed();
            void ScheduleOrdinalExecutionNextAttemptMissed();
            void ScheduleOrdinalExecutionFailed(Exception ex);
            void ScheduleRescheduleExcecutionFailed(Exception ex);
            void ForceCalculateAttemptIntervalResult(bool result, DateTime expectedStart, int interval);
            void ForceCalculateAttemptResurrectionIntervalResult(bool result, DateTime expectedStart, int interval);
            void ScheduleCalculateFirstAttemptIntervalResult(bool result, ScheduleOptions scheduleOptions, DateTime expectedStart, int interval);
            void ScheduleCalculateNextAttemptIntervalResult(bool result, Attempt attempt, ScheduleOptions scheduleOptions, DateTime expectedStart, int interval);
            void ScheduleCalculateAttemptResurrectionIntervalResult(bool result, ScheduleAttempt scheduleAttempt, ScheduleOptions scheduleOptions, DateTime expectedStart, int interval);
            void RetryCalculateNextAttemptIntervalResult(bool result, Attempt attempt, RetryOptions retryOptions, DateTime expectedStart, int interval);
            void RetryCalculateAttemptResurrectionIntervalResult(bool result, RetryAttempt retryAttempt, RetryOptions retryOptions, DateTime expectedStart, int interval);
            void OperationHasBeenScheduled(int interval, ThreadPolicy threadPolicy);
        }

        /// <summary>
        /// Holds the lifecycle flags that the public methods check. These flags are read and
        /// written without taking the running lock.
        /// </summary>
        private sealed class DisposingState
        {
            /// <summary>
            /// Start sets this to true only after onStart returns without throwing, and Stop clears
            /// it only after onStop returns. SetConfiguration and Force throw
            /// InvalidOperationException while it is false.
            /// </summary>
            public bool disposingStarted;
            /// <summary>
            /// Dispose sets this once, in a finally block. After that every public method except
            /// Dispose throws ObjectDisposedException.
            /// </summary>
            public bool disposed;
        }

        /// <summary>
        /// Holds all state shared between the public calls, the timer callbacks and the running
        /// operation. Every read and write here happens under lockObject, except the WaitOne on
        /// stopEvent in OnStop.
        /// </summary>
        private sealed class RunningState
        {
            /// <summary>
            /// Set by OnStart and cleared by OnStop. When it is false, a firing does not run and a
            /// finished run is not processed.
            /// </summary>
            public bool enabled;
            public bool operationExecuting;
            /// <summary>
            /// Set when Force arrives during a run. The end of that run consumes it and forces a
            /// new execution instead of scheduling normally.
            /// </summary>
            public bool forced;
            /// <summary>
            /// Identifies the current timer arming. A callback carries the value current when it
            /// was armed and runs only if the value is still the same.
            /// </summary>
            public int token;
            public object lockObject;
            /// <summary>
            /// Created signaled, reset when an operation starts and set when it ends. OnStop waits
            /// on it so that a stop can let a running operation finish.
            /// </summary>
            public ManualResetEvent stopEvent;
            /// <summary>
            /// Replaced on every arming of the timer. Its token is handed to OperationCore, and
            /// OnStop cancels it to ask a running operation to end.
            /// </summary>
            public CancellationTokenSource stopTokenSource;
        }

        protected readonly ILog log;

        private readonly INonPeriodicTimer timer;
        private readonly IThreadStarter threadStarter;

        private readonly IAttemptCorrector attemptCorrector;
        private readonly IAttemptRegistrator attemptRegistrator;
        private readonly IForceAttemptCalculator forceAttemptCalculator;
        private readonly IRetryAttemptCalculator<RetryOptions> retryAttemptCalculator;
        private readonly IScheduleAttemptCalculator<ScheduleOptions> scheduleAttemptCalculator;

        private readonly DisposingState disposingState;
        private readonly RunningState runningState;
        /// <summary>
        /// Volatile because the public thread writes it without the lock, while scheduling code
        /// reads it as a snapshot.
        /// </summary>
        private volatile ServiceConfiguration configurationActual;
        /// <summary>
        /// Backing delegate for OnMessageAvailable. Handlers are invoked on a thread-pool thread,
        /// not on the caller of RaiseOnMessageAvailableEvent.
        /// </summary>
        private EventHandler<MessageEventArgs> onMessageAvailable;
        private readonly OperationKey key;

        /// <summary>
        /// Maximum time, in milliseconds, that OnStop blocks waiting for a running operation before
        /// it logs a timeout and returns anyway.
        /// </summary>
        private readonly int stopAwaitTimeoutMs = 5000;

        public event EventHandler<MessageEventArgs> OnMessageAvailable
        {
            // Adds the handler without a lock. The combined delegate is published only if the
            // field still holds the value that was read; otherwise the loop rereads the field and
            // tries again, so concurrent add and remove calls cannot lose one another.
            add
            {
                EventHandler<MessageEventArgs> handler;
                EventHandler<MessageEventArgs> oldHandler = onMessageAvailable;
                do
                {
                    handler = oldHandler;
                    oldHandler = Interlocked.CompareExchange(ref onMessageAvailable, handler + value, handler);
                } while (oldHandler != handler);
            }
            // Mirrors add, using delegate removal in the same compare-and-swap loop.
            remove
            {
                EventHandler<MessageEventArgs> handler;
                EventHandler<MessageEventArgs> oldHandler = onMessageAvailable;
                do
                {
                    handler = oldHandler;
                    oldHandler = Interlocked.CompareExchange(ref onMessageAvailable, handler - value, handler);
                } while (oldHandler != handler);
            }
        }

        public OperationKey Key { get { return key; } }

        /// <summary>
        /// Runs on the thread chosen by the configuration's ThreadPolicy and outside the running
        /// lock. A normal return records success. OperationCanceledException,
        /// AbortOperationException, RescheduleOperationException and
        /// InternallyHandledOperationException map to the results Cancelled, Aborted, Rescheduled
        /// and Failed, and any other exception also records Failed.
        /// </summary>
        protected abstract void OperationCore(ICancellationToken cancellationToken);

        /// <summary>
        /// The chained this() call runs first, so the default configuration and the running state
        /// exist before any argument is checked. A null dependency makes the constructor throw
        /// ArgumentNullException naming that parameter.
        /// </summary>
        internal OperationServiceCore(
            OperationKey key,
            ILog log,
            INonPeriodicTimer timer,
            IThreadStarter threadStarter,
            IAttemptCorrector attemptCorrector,
            IAttemptRegistrator attemptRegistrator,
            IForceAttemptCalculator forceAttemptCalculator,
            IRetryAttemptCalculator<RetryOptions> retryAttemptCalculator,
            IScheduleAttemptCalculator<ScheduleOptions> scheduleAttemptCalculator)
            : this()
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            else
            {
                this.key = key;
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            else
            {
                this.log = log;
            }

            if (timer == null)
            {
                throw new ArgumentNullException("timer");
            }
            else
            {
                this.timer = timer;
            }

            if (threadStarter == null)
            {
                throw new ArgumentNullException("threadStarter");
            }
            else
            {
                this.threadStarter = threadStarter;
            }

            this.attemptCorrector = attemptCorrector ?? throw new ArgumentNullException("attemptCorrector");
            this.attemptRegistrator = attemptRegistrator ?? throw new ArgumentNullException("attemptRegistrator");
            this.forceAttemptCalculator = forceAttemptCalculator ?? throw new ArgumentNullException("forceAttemptCalculator");
            this.retryAttemptCalculator = retryAttemptCalculator ?? throw new ArgumentNullException("retryAttemptCalculator");
            this.scheduleAttemptCalculator = scheduleAttemptCalculator ?? throw new ArgumentNullException("scheduleAttemptCalculator");
        }

        /// <summary>
        /// The constructor every operation service calls (MasterOperationService and 060's
        /// services): the system timer, thread starter and clock, the attempt kept in
        /// currentAttemptStorage, and the force, retry and schedule calculators, each logging its
        /// result to log.
        /// </summary>
        /// <param name="log">Receives the service's events and the calculators' results.</param>
        /// <param name="key">Key of the operation.</param>
        /// <param name="currentAttemptStorage">Keeps the last attempt between runs and restarts.</param>
        protected OperationServiceCore(ILog log, OperationKey key, IStorage<Attempt> currentAttemptStorage)
            : this(
                key,
                log,
                new SystemNonPeriodicTimer(),
                SystemThreadStarter.Instance,
                new AttemptCorrector(SystemDateTime.Instance),
                new StorageAttemptRegistrator(currentAttemptStorage, SystemDateTime.Instance),
                new ForceAttemptCalculatorLogDecorator(new ForceAttemptCalculator(SystemDateTime.Instance), log ?? throw new ArgumentNullException("log")),
                new RetryAttemptCalculatorLogDecorator<RetryOptions>(
                    new RetryAttemptCalculatorCompositor(
                        NoRetryCalculator.Instance,
                        new PereodicRetryCalculator(SystemDateTime.Instance),
                        new ScalableRetryCalculator(SystemDateTime.Instance)),
                    log),
                new ScheduleAttemptCalculatorLogDecorator<ScheduleOptions>(
                    new ScheduleAttemptCalculatorCompositor(
                        SystemDateTime.Instance,
                        NoScheduleCalculator.Instance,
                        new DailyScheduleCalculator(SystemDateTime.Instance),
                        new PereodicScheduleCalculator(SystemDateTime.Instance)),
                    log))
        {
        }

        /// <summary>
        /// Starts with the service disabled, token 0, stopEvent signaled so that a Stop before any
        /// run does not wait, and no cancellation source until the first arming.
        /// </summary>
        private OperationServiceCore()
        {
            // OnStart compares against this exact instance, so a service that has never received
            // SetConfiguration arms no timer when it starts.
            configurationActual = DefaultConfiguration;
            disposingState = new DisposingState() { disposed = false, disposingStarted = false };
            runningState = new RunningState()
            {
                enabled = false,
                operationExecuting = false,
                forced = false,
                token = 0,
                lockObject = new object(),
                stopEvent = new ManualResetEvent(true),
                stopTokenSource = null
            };
        }

        /// <summary>
        /// Enabled, with no schedule and no retries for aborts or failures. It is only a
        /// placeholder until SetConfiguration supplies a real configuration.
        /// </summary>
        private static readonly ServiceConfiguration DefaultConfiguration =
            new ServiceConfiguration(
                true,
                ThreadPolicy.NewBackgroundThread,
                new NoScheduleOptions(false),
                NoRetryOptions.Instance,
                NoRetryOptions.Instance);

        /// <summary>
        /// A second Start while already started does nothing. Exceptions from onStart are logged
        /// rather than thrown, and they leave the started flag false.
        /// </summary>
        public void Start()
        {
            throwIfDisposed();

            try
            {
                if (!disposingState.disposingStarted)
                {
                    onStart();

                    disposingState.disposingStarted = true;
                }
            }
            catch (Exception ex)
            {
                log.StartFailed(ex);
            }
        }

        /// <summary>
        /// A null configuration is logged through SetConfigurationFailed rather than thrown,
        /// because setConfiguration throws inside the try.
        /// </summary>
        public void SetConfiguration(ServiceConfiguration configuration)
        {
            throwIfDisposed();
            throwIfNotDisposingStarted();

            try
            {
                setConfiguration(configuration);
            }
            catch (Exception ex)
            {
                log.SetConfigurationFailed(ex);
            }
        }

        /// <summary>
        /// Failures in onForce are logged, not thrown. Only the disposed and not-started checks
        /// throw to the caller.
        /// </summary>
        public void Force()
        {
            throwIfDisposed();
            throwIfNotDisposingStarted();

            try
            {
                onForce();
            }
            catch (Exception ex)
            {
                log.ForceFailed(ex);
            }
        }

        /// <summary>
        /// Stop when not started does nothing. If onStop throws, the failure is logged and the
        /// started flag stays true.
        /// </summary>
        public void Stop()
        {
            throwIfDisposed();

            try
            {
                if (disposingState.disposingStarted)
                {
                    onStop();

                    disposingState.disposingStarted = false;
                }
            }
            catch (Exception ex)
            {
                log.StopFailed(ex);
            }
        }

        /// <summary>
        /// Stop runs before onDispose so that the timer is stopped and a running operation has been
        /// asked to cancel before the event and token source are disposed. The disposed flag is set
        /// in finally, so a failing dispose is not retried. Throws from either step are logged.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (!disposingState.disposed)
                {
                    try
                    {
                        Stop();
                        onDispose();
                    }
                    finally
                    {
                        disposingState.disposed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.DisposeFailed(ex);
            }
        }

        /// <summary>
        /// Returns null when no attempt has been stored yet. OnStart and scheduleOrdinalExecution
        /// both handle that case.
        /// </summary>
        protected Attempt GetLastAttemptCore()
        {
            return attemptRegistrator.GetLastAttempt();
        }

        private void raiseOperationFinishedMessageOnMessageAvailableEvent(OperationResult result)
        {
            RaiseOnMessageAvailableEvent(new OperationFinishedMessage(result, key));
        }

        /// <summary>
        /// Runs handlers on a thread-pool thread. This matters because the finish message is raised
        /// while runningState.lockObject is held, and a handler that ran inline could call back
        /// into this service while the lock is still taken.
        /// </summary>
        protected void RaiseOnMessageAvailableEvent(Message message)
        {
            threadStarter.StartThread(ThreadPolicy.ThreadPool, () => raiseOnMessageAvailableEventInThreadPool(message));
        }

        /// <summary>
        /// A handler exception is logged together with the message and does not reach the thread
        /// that raised it.
        /// </summary>
        private void raiseOnMessageAvailableEventInThreadPool(Message message)
        {
            try
            {
                onMessageAvailable?.Invoke(this, new MessageEventArgs(message, key));
            }
            catch (Exception ex)
            {
                log.RaiseOnMessageAvailableEventFailed(ex, message);
            }
        }

        private void onStart()
        {
            log.Starting();

            OnStart();

            log.Started();
        }

        /// <summary>
        /// An attempt whose stored state is still Initiated or Running at start is dropped as
        /// unknown before anything is scheduled. scheduleOrdinalExecution then decides from that
        /// stored attempt whether to resume it.
        /// </summary>
        protected virtual void OnStart()
        {
            AttemptState? state = GetLastAttemptCore()?.State;
            switch (state)
            {
                case AttemptState.Initiated:
                case AttemptState.Running:

                    attemptRegistrator.DropAsUnknown();
                    break;
            }

            // Enabling and re-arming happen under one lock, so a timer callback cannot observe the
            // enabled flag without the new arming. Re-arming is skipped while an operation runs,
            // because its completion schedules the next run itself.
            lock (runningState.lockObject)
            {
                runningState.enabled = true;

                // After a Stop the timer is stopped, so re-arm it from the current configuration.
                if (!ReferenceEquals(configurationActual, DefaultConfiguration) && !runningState.operationExecuting)
                {
                    restartSchedule();
                }
            }
        }

        /// <summary>
        /// The new configuration is stored even when it equals the old one. Only a change causes a
        /// log entry and a reschedule, so repeating the same configuration keeps the pending timer
        /// as it is.
        /// </summary>
        private void setConfiguration(ServiceConfiguration configuration)
        {
            ServiceConfiguration configurationOld = configurationActual;
            configurationActual = configuration ?? throw new ArgumentNullException("configuration");

            if (!configuration.Equals(configurationOld))
            {
                log.NewConfigurationDetected(configuration);

                restartScheduleIfNotExecuting();
            }
        }

        /// <summary>
        /// When an operation is running, the new configuration is not lost: the end of
        /// executeOperation calls restartSchedule, which reads configurationActual at that moment.
        /// </summary>
        private void restartScheduleIfNotExecuting()
        {
            lock (runningState.lockObject)
            {
                if (!runningState.operationExecuting)
                {
                    restartSchedule();
                }
            }
        }

        /// <summary>
        /// During a run the force is only recorded and takes effect when the run ends. Otherwise
        /// the timer is re-armed at once for the forced start.
        /// </summary>
        private void onForce()
        {
            log.Forcing();

            lock (runningState.lockObject)
            {
                if (runningState.operationExecuting)
                {
                    runningState.forced = true;

                    log.ForceDeffered();
                }
                else
                {
                    forceOrdinaryExecution();

                    log.Forced();
                }
            }
        }

        private void onStop()
        {
            log.Stopping();

            OnStop();

            log.Stopped();
        }

        /// <summary>
        /// The timer is stopped before the lock is taken, so no new firing is queued while the flag
        /// changes. Cancelling stopTokenSource asks a running OperationCore to end. The wait
        /// happens outside the lock because the finishing operation must take the lock to set
        /// stopEvent. Example: an operation that ignores cancellation makes Stop return after 5000
        /// ms with StopEventTimeoutExpired logged, while the operation keeps running.
        /// </summary>
        protected virtual void OnStop()
        {
            timer.Stop();

            lock (runningState.lockObject)
            {
                runningState.enabled = false;

                var stopTokenSource = runningState.stopTokenSource;
                if (stopTokenSource != null)
                {
                    stopTokenSource.Cancel();
                }
            }

            bool waited = runningState.stopEvent.WaitOne(stopAwaitTimeoutMs);
            if (!waited)
            {
                log.StopEventTimeoutExpired(stopAwaitTimeoutMs);
            }
        }

        private void onDispose()
        {
            log.Disposing();

            // Following code locked by object which is used for updating operationExecuting and related fields to avoid exceptions.
            // Also if operation execution is canceled and there is waiting for result processing - it allows to process result before exit.
            // If there is nore operation execution, then it allows to avoid event and/or token usage in disposed state.
            lock (runningState.lockObject)
            {
                timer.Dispose();
                runningState.stopEvent.Dispose();
                runningState.stopEvent = null;

                var stopTokenSource = runningState.stopTokenSource;
                if (stopTokenSource != null)
                {
                    stopTokenSource.Dispose();
                }

                runningState.stopTokenSource = null;
            }

            log.Disposed();
        }

        /// <summary>
        /// Timer callback. It only hands the work to a thread chosen by threadPolicy, so the
        /// timer's thread is never held by the operation. A failure to start that thread is logged.
        /// </summary>
        private void onTimedExecution(object sender, System.Timers.ElapsedEventArgs e, ThreadPolicy threadPolicy, DateTime expectedStart, int token)
        {
            try
            {
                threadStarter.StartThread(threadPolicy, () => onTimedExecutionHandled(threadPolicy, expectedStart, token));
            }
            catch (Exception ex)
            {
                log.InitiateOperationFailed(ex);
            }
        }

        /// <summary>
        /// Catches anything executeOperation throws outside the operation itself, such as a
        /// registrator or log failure, so that the started thread never ends with an unhandled
        /// exception.
        /// </summary>
        private void onTimedExecutionHandled(ThreadPolicy threadPolicy, DateTime expectedStart, int token)
        {
            try
            {
                executeOperation(threadPolicy, expectedStart, token);
            }
            catch (Exception ex)
            {
                log.ExecuteOperationErrorHandlingFailed(ex);
            }
        }

        /// <summary>
        /// Runs in three phases: a locked admission check, the unlocked OperationCore call, and a
        /// locked step that processes the result and reschedules. Running the operation outside the
        /// lock lets Force, SetConfiguration and Stop proceed while it executes.
        /// </summary>
        private void executeOperation(ThreadPolicy threadPolicy, DateTime expectedStart, int token)
        {
            ICancellationToken operationTokenInstance = null;
            lock (runningState.lockObject)
            {
                // The checks run in this order: disabled by Stop, superseded by a newer arming,
                // then already running. Example: armed with token 5, then SetConfiguration re-arms
                // with token 6. A firing from the first arming that was already queued sees 5 != 6
                // and returns without running.
                if (!runningState.enabled)
                {
                    log.ExecuteOperationAbortedDueItHasBeenDeactivated();
                    return;
                }

                if (token != runningState.token)
                {
                    log.ExecuteOperationAbortedDueTokenIsExceeded(token, runningState.token);
                    return;
                }

                if (runningState.operationExecuting)
                {
                    log.ExecuteOperationAbortedDueOperationIsExecuting();
                    return;
                }

                int intervalToStart;
                // When the corrector reports a corrected interval, the run is not started. The
                // timer is re-armed for that interval with the same expectedStart and policy,
                // which also advances the token.
                if (attemptCorrector.CorrectExecutionInterval(expectedStart, out intervalToStart))
                {
                    log.ExecuteOperationIntervalHasBeenCorrected(expectedStart, intervalToStart);

                    restartSchedule(threadPolicy, expectedStart, intervalToStart);
                    return;
                }

                // Not null here: the firing came from an arming that created a source, and after
                // Stop the enabled check above has already returned.
                operationTokenInstance = runningState.stopTokenSource.Token;

                // stopEvent is reset and operationExecuting is set inside the same lock as the
                // checks. A concurrent Stop therefore either prevents the run or waits for it.
                runningState.stopEvent.Reset();
                runningState.operationExecuting = true;

                log.ExecuteOperationStarted(token);

                attemptRegistrator.Start();
            }

            Exception operationException = null;
            try
            {
                // A stop requested between leaving the lock and this line ends the run here,
                // before OperationCore starts.
                operationTokenInstance.ThrowIfCancellationRequested();
                OperationCore(operationTokenInstance);
            }
            catch (Exception ex)
            {
                operationException = ex;
            }

            lock (runningState.lockObject)
            {
                // The null-conditional covers an operation that finishes after onDispose has set
                // stopEvent to null.
                runningState.stopEvent?.Set();
                runningState.operationExecuting = false;

                // Advancing the token here makes any callback armed before or during this run
                // stale. Example: a run admitted with token 5 leaves token 6, and restartSchedule
                // below then arms with token 7.
                incrementToken();

                // After a Stop during the run, the attempt registered by Start is left without a
                // finish call. No message is raised and nothing is scheduled.
                if (!runningState.enabled)
                {
                    log.OperationResultHasNotBeenProcessedDueItHasBeenDeactivated();
                    return;
                }

                RescheduleOperationException needScheduleIn = null;
                if (operationException == null)
                {
                    attemptRegistrator.FinishSuccessfully();
                    raiseOperationFinishedMessageOnMessageAvailableEvent(OperationResult.Succeeded);

                    log.ExecuteOperationSucceeded();
                }
                else
                {
                    switch (operationException)
                    {
                        case OperationCanceledException operationCancelledException:
                            attemptRegistrator.Cancel();
                            raiseOperationFinishedMessageOnMessageAvailableEvent(OperationResult.Cancelled);

                            log.ExecuteOperationCancelled(operationCancelledException);

                            break;

                        case AbortOperationException abortOperationException:
                            attemptRegistrator.Abort();
                            raiseOperationFinishedMessageOnMessageAvailableEvent(OperationResult.Aborted);

                            log.ExecuteOperationAborted(abortOperationException);

                            break;

                        case RescheduleOperationException rescheduleOperationException:
                            attemptRegistrator.Reschedule();
                            raiseOperationFinishedMessageOnMessageAvailableEvent(OperationResult.Rescheduled);

                            log.ExecuteOperationRescheduled(rescheduleOperationException);

                            needScheduleIn = rescheduleOperationException;
                            break;

                        case InternallyHandledOperationException internallyHandledOperationException:
                            attemptRegistrator.Fail();
                            raiseOperationFinishedMessageOnMessageAvailableEvent(OperationResult.Failed);

                            log.ExecuteOperationFailedInternallyHandled(internallyHandledOperationException);

                            break;

                        default:
                            attemptRegistrator.Fail();
                            raiseOperationFinishedMessageOnMessageAvailableEvent(OperationResult.Failed);

                            log.ExecuteOperationFailed(operationException);

                            break;
                    }
                }

                // A force recorded during the run takes precedence over both a requested
                // reschedule and the regular schedule.
                if (runningState.forced)
                {
                    runningState.forced = false;

                    forceOrdinaryExecution();
                    return;
                }

                if (needScheduleIn != null)
                {
                    // Uses the schedule options carried by the exception for this one scheduling
                    // pass only. The stored configuration is not changed.
                    performSchedule(needScheduleIn.RescheduleOptions);

                    return;
                }

                restartSchedule();
            }
        }

        /// <summary>
        /// Failures are logged rather than thrown. Callers hold the running lock, and a throw from
        /// here would also skip the logging of Forced.
        /// </summary>
        private void forceOrdinaryExecution()
        {
            try
            {
                scheduleForceExecution();
            }
            catch (Exception ex)
            {
                log.ScheduleForceExecutionFailed(ex);
            }
        }

        /// <summary>
        /// Reads configurationActual once, so the enabled check and the thread policy come from the
        /// same configuration. If the service is disabled or the calculator returns false, the
        /// current timer arming is left untouched.
        /// </summary>
        private void scheduleForceExecution()
        {
            ServiceConfiguration configuration = configurationActual;
            if (!configuration.Enabled)
            {
                log.ScheduleForceExecutionAbortedDueServiceIsDisabled();
                return;
            }

            DateTime executionStart;
            int interval;
            if (forceAttemptCalculator.CalculateForceAttemptInterval(out executionStart, out interval))
            {
                attemptRegistrator.SetForced(executionStart);

                restartSchedule(configuration.ThreadPolicy, executionStart, interval);
                return;
            }

            log.ScheduleForceExecutionHasBeenMissed();
        }

        /// <summary>
        /// Every caller holds runningState.lockObject. A scheduling failure is logged, so a
        /// caller's post-processing is not interrupted.
        /// </summary>
        private void restartSchedule()
        {
            ServiceConfiguration configuration = configurationActual;
            try
            {
                scheduleOrdinalExecution(configuration);
            }
            catch (Exception ex)
            {
                log.ScheduleOrdinalExecutionFailed(ex);
            }
        }

        /// <summary>
        /// Builds a configuration that differs from the current one only in its schedule options
        /// and schedules from that copy.
        /// </summary>
        private void performSchedule(ScheduleOptions scheduleOptions)
        {
            try
            {
                ServiceConfiguration configuration = configurationActual;
                ServiceConfiguration configurationChanged = new ServiceConfiguration(
                    configuration.Enabled,
                    configuration.ThreadPolicy,
                    scheduleOptions,
                    configuration.OnAbortRetryOptions,
                    configuration.OnFailedRetryOptions);

                scheduleOrdinalExecution(configurationChanged);
            }
            catch (Exception ex)
            {
                log.ScheduleRescheduleExcecutionFailed(ex);
            }
        }

        /// <summary>
        /// Chooses the next start from the last stored attempt, in priority order. First, a forced,
        /// schedule or retry attempt with an unknown result is resumed when its calculator allows
        /// it. Next, a retry attempt that did not succeed gets its next retry under its own
        /// options. Then an aborted or failed result gets a retry under the configuration's options
        /// for that result. Last comes the next regular schedule slot. Each branch arms the timer
        /// and then records the new attempt. If no branch yields an interval, the timer is not
        /// re-armed.
        /// </summary>
        private void scheduleOrdinalExecution(ServiceConfiguration configuration)
        {
            if (!configuration.Enabled)
            {
                log.ScheduleOrdinalExecutionAbortedDueServiceIsDisabled();
                return;
            }

            Attempt attempt = GetLastAttemptCore(); // Note, there may be history not only Reschedule, Retry or Schedule attempt
            if (attempt != null)
            {
                ForcedAttempt forceAttempt = attempt as ForcedAttempt;
                if (forceAttempt != null)
                {
                    DateTime endTime;
                    int interval;
                    if (forceAttempt.Result.IsUnknown() && forceAttemptCalculator.CalculateAttemptResurrectionInterval(forceAttempt, out endTime, out interval))
                    {
                        restartSchedule(configuration.ThreadPolicy, endTime, interval);
                        attemptRegistrator.SetForced(endTime);
                        return;
                    }
                }

                ScheduleAttempt scheduleAttempt = attempt as ScheduleAttempt;
                if (scheduleAttempt != null)
                {
                    DateTime endTime;
                    int interval;

                    if (scheduleAttempt.Result.IsUnknown() && scheduleAttemptCalculator.CalculateAttemptResurrectionInterval(scheduleAttempt, configuration.ScheduleOptions, out endTime, out interval))
                    {
                        restartSchedule(configuration.ThreadPolicy, endTime, interval);
                        attemptRegistrator.SetScheduled(endTime, configuration.ScheduleOptions);
                        return;
                    }
                }

                RetryAttempt retryAttempt = attempt as RetryAttempt;
                if (retryAttempt != null)
                {
                    DateTime endTime;
                    int interval;

                    if (retryAttempt.Result.IsUnknown() && retryAttemptCalculator.CalculateAttemptResurrectionInterval(retryAttempt, retryAttempt.RetryOptions, out endTime, out interval))
                    {
                        restartSchedule(configuration.ThreadPolicy, endTime, interval);
                        attemptRegistrator.SetRetry(endTime, retryAttempt.RetryOptions);
                        return;
                    }

                    // A failed retry attempt whose own options allow no further retry falls
                    // through to the aborted and failed checks below, which use the
                    // configuration's current retry options.
                    if (!retryAttempt.Result.IsSucceeded())
                    {
                        if (retryAttemptCalculator.CalculateNextAttemptInterval(retryAttempt, retryAttempt.RetryOptions, out endTime, out interval))
                        {
                            restartSchedule(configuration.ThreadPolicy, endTime, interval);
                            attemptRegistrator.SetRetry(endTime, retryAttempt.RetryOptions);
                            return;
                        }
                    }
                }

                // Example: the last attempt was aborted and OnAbortRetryOptions yields no next
                // interval. The failed check is false for it, so it continues to the regular
                // schedule block.
                if (attempt.Result.IsAborted())
                {
                    DateTime endTime;
                    int interval;

                    if (retryAttemptCalculator.CalculateNextAttemptInterval(attempt, configuration.OnAbortRetryOptions, out endTime, out interval))
                    {
                        restartSchedule(configuration.ThreadPolicy, endTime, interval);
                        attemptRegistrator.SetRetry(endTime, configuration.OnAbortRetryOptions);
                        return;
                    }
                }

                if (attempt.Result.IsFailed())
                {
                    DateTime endTime;
                    int interval;

                    if (retryAttemptCalculator.CalculateNextAttemptInterval(attempt, configuration.OnFailedRetryOptions, out endTime, out interval))
                    {
                        restartSchedule(configuration.ThreadPolicy, endTime, interval);
                        attemptRegistrator.SetRetry(endTime, configuration.OnFailedRetryOptions);
                        return;
                    }
                }

                {
                    DateTime endTime;
                    int interval;

                    if (scheduleAttemptCalculator.CalculateNextAttemptInterval(attempt, configuration.ScheduleOptions, out endTime, out interval))
                    {
                        restartSchedule(configuration.ThreadPolicy, endTime, interval);
                        attemptRegistrator.SetScheduled(endTime, configuration.ScheduleOptions);
                        return;
                    }
                }

                log.ScheduleOrdinalExecutionNextAttemptMissed();
                return;
            }

            {
                DateTime startTime;
                int interval;

                // Reached only when nothing has been stored yet. The first start comes from the
                // schedule options alone.
                if (scheduleAttemptCalculator.CalculateFirstAttemptInterval(configuration.ScheduleOptions, out startTime, out interval))
                {
                    restartSchedule(configuration.ThreadPolicy, startTime, interval);
                    attemptRegistrator.SetScheduled(startTime, configuration.ScheduleOptions);
                    return;
                }
            }

            log.ScheduleOrdinalExecutionFirstAttemptMissed();
        }

        /// <summary>
        /// Every caller holds runningState.lockObject, so the token, the cancellation source and
        /// the timer change together. Cancelling the old source signals a still-running operation
        /// from an earlier arming. The lambda captures the new token, so the firing can be matched
        /// against the current arming in executeOperation.
        /// </summary>
        private void restartSchedule(ThreadPolicy threadPolicy, DateTime startTime, int interval)
        {
            incrementToken();

            runningState.stopTokenSource?.Cancel();
            runningState.stopTokenSource?.Dispose();
            runningState.stopTokenSource = new CancellationTokenSource();

            int token = runningState.token;

            // The timer is stopped before it gets a new handler and interval, so the old handler
            // cannot fire with the new settings.
            timer.Stop();
            timer.SetNextHandler((o, e) => onTimedExecution(o, e, threadPolicy, startTime, token));
            timer.Interval = interval;
            timer.Start();

            log.OperationHasBeenScheduled(interval, threadPolicy);
        }

        /// <summary>
        /// Reads and writes the counter without Interlocked. Both callers hold the running lock.
        /// </summary>
        private void incrementToken()
        {
            int token = runningState.token;
            runningState.token = token + 1;
        }

        private void throwIfDisposed()
        {
            if (disposingState.disposed)
            {
                throw new ObjectDisposedException(GetType().FullName + " is disposed.");
            }
        }

        /// <summary>
        /// Precondition for SetConfiguration and Force: Start must have succeeded with no Stop
        /// since.
        /// </summary>
        private void throwIfNotDisposingStarted()
        {
            if (!disposingState.disposingStarted)
            {
                throw new InvalidOperationException(GetType().FullName + " is disposing already (or disposing start has not been executed) and configuration could not be set.");
            }
        }
    }
}
