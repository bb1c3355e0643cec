/*
 * Drives the upload proxy through a state machine with eight states: Idle, Uploading, Retrying,
 * Busy, Error, Unreachable, Cancelling and Stopped. GetAct turns the current state into a delegate
 * that calls the proxy's Wait, Upload or Cancel. ProcessSignal takes the RaServiceProxyResult such
 * a delegate returns and moves to the next state, so the two are used in alternation. The only
 * mutable state is the current-state field, and the waiting acts read their retry periods from the
 * settings provider each time one is built. Stopped is final: once it is reached, both GetAct and
 * ProcessSignal throw.
 */
using System;
using Common.Logging;
using Ellavan.Spa.Common.Sit.Config;
// using Ellavan.Spa.Common.Utils; (Ellavan.Spa.Common.Utils is a class; Throw stands in 055, see GlobalUsings.cs)

namespace Ellavan.Spa.Common.Sit.RiskAssessmentService
{
    internal class RaServiceProxyStateProcessor : IRaServiceProxyStateProcessor<RaServiceProxyState, RaServiceProxyResult>
    {
        private readonly IRaServiceProxy proxy;
        private readonly IProvider<RiskAssessmentProxySettings> settingsProvider;
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Starts as Idle and is changed only through SetState.
        /// </summary>
        private RaServiceProxyState state;

        public RaServiceProxyStateProcessor(IRaServiceProxy proxy, IProvider<RiskAssessmentProxySettings> settingsProvider)
        {
            this.proxy = proxy;
            this.settingsProvider = settingsProvider;
            this.SetState(RaServiceProxyState.Idle);
        }

        public RaServiceProxyState State
        {
            get { return this.state; }
        }

        private void SetState(RaServiceProxyState newState)
        {
            this.state = newState;
        }

        /// <summary>
        /// Dispatches on the state held before the signal, and the chosen handler decides the next
        /// state. A state value outside the eight cases throws InvalidOperationException.
        /// </summary>
        public void ProcessSignal(RaServiceProxyResult x)
        {
            // Logged for every signal, before dispatch.
            Log.Debug((object)string.Format(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentStateIgnoresSignal, (object)x));
            switch (this.State)
            {
                case RaServiceProxyState.Idle:
                    this.ProcessIdleSignal(x);
                    return;
                case RaServiceProxyState.Uploading:
                    this.ProcessUploadingSignal(x);
                    return;
                case RaServiceProxyState.Retrying:
                    this.ProcessRetryingSignal(x);
                    return;
                case RaServiceProxyState.Busy:
                    this.ProcessBusySignal(x);
                    return;
                case RaServiceProxyState.Error:
                    this.ProcessErrorSignal(x);
                    return;
                case RaServiceProxyState.Unreachable:
                    this.ProcessUnreachableSignal(x);
                    return;
                case RaServiceProxyState.Cancelling:
                    this.ProcessCancellingSignal(x);
                    return;
                case RaServiceProxyState.Stopped:
                    this.ProcessStoppedSignal(x);
                    return;
                default:
                    throw new InvalidOperationException(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentUnknownState);
            }
        }

        /// <summary>
        /// Idle treats Successful as the go-ahead to upload and Cancelled as a request to stop. Any
        /// other result, such as a failure returned by Wait, keeps it Idle.
        /// </summary>
        private void ProcessIdleSignal(RaServiceProxyResult x)
        {
            switch (x)
            {
                case RaServiceProxyResult.Successful:
                    this.ChangeState(RaServiceProxyState.Uploading);
                    break;
                case RaServiceProxyResult.Cancelled:
                    this.ChangeState(RaServiceProxyState.Cancelling);
                    break;
                default:
                    this.ChangeState(RaServiceProxyState.Idle);
                    break;
            }
        }

        /// <summary>
        /// Maps each upload result to a state. Success returns to Idle, and each failure kind goes
        /// to its own waiting state, so the next act waits that failure's retry period. Any result
        /// not listed throws.
        /// </summary>
        private void ProcessUploadingSignal(RaServiceProxyResult x)
        {
            switch (x)
            {
                case RaServiceProxyResult.Successful:
                    this.ChangeState(RaServiceProxyState.Idle);
                    break;
                case RaServiceProxyResult.Cancelled:
                    this.ChangeState(RaServiceProxyState.Cancelling);
                    break;
                case RaServiceProxyResult.FailedDueToBusy:
                    this.ChangeState(RaServiceProxyState.Busy);
                    break;
                case RaServiceProxyResult.FailedDueToUnreachable:
                    this.ChangeState(RaServiceProxyState.Unreachable);
                    break;
                case RaServiceProxyResult.FailedDueToError:
                    this.ChangeState(RaServiceProxyState.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentUploadingWaitAlgorithmUnexpectedResultExceptionMessage);
            }
        }

        /// <summary>
        /// Uses the same mapping as Uploading. Retrying differs only in being entered from a
        /// waiting state, so a retried upload that succeeds returns to Idle and one that fails
        /// again re-enters a waiting state.
        /// </summary>
        private void ProcessRetryingSignal(RaServiceProxyResult x)
        {
            switch (x)
            {
                case RaServiceProxyResult.Successful:
                    this.ChangeState(RaServiceProxyState.Idle);
                    break;
                case RaServiceProxyResult.Cancelled:
                    this.ChangeState(RaServiceProxyState.Cancelling);
                    break;
                case RaServiceProxyResult.FailedDueToBusy:
                    this.ChangeState(RaServiceProxyState.Busy);
                    break;
                case RaServiceProxyResult.FailedDueToUnreachable:
                    this.ChangeState(RaServiceProxyState.Unreachable);
                    break;
                case RaServiceProxyResult.FailedDueToError:
                    this.ChangeState(RaServiceProxyState.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentUploadingWaitAlgorithmUnexpectedResultExceptionMessage);
            }
        }

        /// <summary>
        /// Busy, Error and Unreachable share one shape: Successful (the wait finished) leads to
        /// Retrying, Cancelled leads to Cancelling, and any other result repeats the same wait. For
        /// example, Uploading gets FailedDueToBusy and becomes Busy, GetAct waits
        /// RetryPeriodOnBusy, and a Successful wait moves to Retrying, whose act is Upload again.
        /// </summary>
        private void ProcessBusySignal(RaServiceProxyResult x)
        {
            switch (x)
            {
                case RaServiceProxyResult.Successful:
                    this.ChangeState(RaServiceProxyState.Retrying);
                    break;
                case RaServiceProxyResult.Cancelled:
                    this.ChangeState(RaServiceProxyState.Cancelling);
                    break;
                default:
                    this.ChangeState(RaServiceProxyState.Busy);
                    break;
            }
        }

        private void ProcessErrorSignal(RaServiceProxyResult x)
        {
            switch (x)
            {
                case RaServiceProxyResult.Successful:
                    this.ChangeState(RaServiceProxyState.Retrying);
                    break;
                case RaServiceProxyResult.Cancelled:
                    this.ChangeState(RaServiceProxyState.Cancelling);
                    break;
                default:
                    this.ChangeState(RaServiceProxyState.Error);
                    break;
            }
        }

        private void ProcessUnreachableSignal(RaServiceProxyResult x)
        {
            switch (x)
            {
                case RaServiceProxyResult.Successful:
                    this.ChangeState(RaServiceProxyState.Retrying);
                    break;
                case RaServiceProxyResult.Cancelled:
                    this.ChangeState(RaServiceProxyState.Cancelling);
                    break;
                default:
                    this.ChangeState(RaServiceProxyState.Unreachable);
                    break;
            }
        }

        /// <summary>
        /// The signal value is ignored: whatever Cancel returns, the machine ends in Stopped.
        /// </summary>
        private void ProcessCancellingSignal(RaServiceProxyResult x)
        {
            this.ChangeState(RaServiceProxyState.Stopped);
        }

        /// <summary>
        /// Reached only after Cancelling has run, and any further signal throws.
        /// </summary>
        private void ProcessStoppedSignal(RaServiceProxyResult x)
        {
            throw new InvalidOperationException(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentAttemptToSetStateWhichIsFinal);
        }

        /// <summary>
        /// Returns the work to run rather than its result, so the caller invokes the delegate.
        /// Unknown state values throw ArgumentOutOfRangeException here, while ProcessSignal throws
        /// InvalidOperationException for them.
        /// </summary>
        public Func<RaServiceProxyResult> GetAct()
        {
            switch (this.State)
            {
                case RaServiceProxyState.Idle:
                    return this.GetIdleAct();
                case RaServiceProxyState.Uploading:
                    return this.GetUploadingAct();
                case RaServiceProxyState.Retrying:
                    return this.GetRetryingAct();
                case RaServiceProxyState.Busy:
                    return this.GetBusyAct();
                case RaServiceProxyState.Error:
                    return this.GetErrorAct();
                case RaServiceProxyState.Unreachable:
                    return this.GetUnreachableAct();
                case RaServiceProxyState.Cancelling:
                    return this.GetCancellingAct();
                case RaServiceProxyState.Stopped:
                    return this.GetStoppedAct();
                default:
                    throw new ArgumentOutOfRangeException(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentUnknownState);
            }
        }

        private Func<RaServiceProxyResult> GetIdleAct()
        {
            // The -1 is passed straight to proxy.Wait, and the proxy decides what it means.
            int timeout = -1;
            Log.Debug((object)string.Format(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentRunForTimeoutWithState, (object)this.State, (object)timeout));
            return () => this.proxy.Wait(timeout);
        }

        private Func<RaServiceProxyResult> GetUploadingAct()
        {
            Log.Debug((object)string.Format(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentProxyUseUpload, (object)this.State));
            // Uploading and Retrying both map to proxy.Upload and differ only in the transitions
            // ProcessSignal applies afterwards.
            return new Func<RaServiceProxyResult>(this.proxy.Upload);
        }

        private Func<RaServiceProxyResult> GetRetryingAct()
        {
            Log.Debug((object)string.Format(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentProxyUseUpload, (object)this.State));
            return new Func<RaServiceProxyResult>(this.proxy.Upload);
        }

        private Func<RaServiceProxyResult> GetBusyAct()
        {
            // The settings are fetched when the act is built and the lambda captures the period,
            // so a configuration change applies from the next GetAct call and not to a wait
            // already handed out. The Error and Unreachable acts below work the same way with
            // their own periods.
            RiskAssessmentProxySettings settings = this.settingsProvider.Get();
            int timeout = settings.RetryPeriodOnBusy;
            Log.Debug((object)string.Format(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentRunForTimeoutWithState, (object)this.State, (object)timeout));
            return () => this.proxy.Wait(timeout);
        }

        private Func<RaServiceProxyResult> GetErrorAct()
        {
            RiskAssessmentProxySettings settings = this.settingsProvider.Get();
            int timeout = settings.RetryPeriodOnFail;
            Log.Debug((object)string.Format(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentRunForTimeoutWithState, (object)this.State, (object)timeout));
            return () => this.proxy.Wait(timeout);
        }

        private Func<RaServiceProxyResult> GetUnreachableAct()
        {
            RiskAssessmentProxySettings settings = this.settingsProvider.Get();
            int timeout = settings.RetryPeriodOnUnreachable;
            Log.Debug((object)string.Format(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentRunForTimeoutWithState, (object)this.State, (object)timeout));
            return () => this.proxy.Wait(timeout);
        }

        private Func<RaServiceProxyResult> GetCancellingAct()
        {
            Log.Debug((object)string.Format(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentProxyUseCancel, (object)this.State));
            // Cancel is called once, from Cancelling, and its result then moves the machine to
            // Stopped.
            return new Func<RaServiceProxyResult>(this.proxy.Cancel);
        }

        private Func<RaServiceProxyResult> GetStoppedAct()
        {
            Log.Debug((object)string.Format(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentRunForTimeoutWithState, (object)this.State));
            // Logs and then throws, because Stopped has no act.
            throw new InvalidOperationException(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentAttemptToSetStateWhichIsFinal);
        }

        /// <summary>
        /// Every transition goes through here, so each one is logged with its old and new state,
        /// including transitions that keep the same state.
        /// </summary>
        private void ChangeState(RaServiceProxyState newState)
        {
            Log.Debug((object)string.Format(Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentStateChangesInFormat, (object)this.State, (object)newState));
            this.SetState(newState);
        }
    }
}
