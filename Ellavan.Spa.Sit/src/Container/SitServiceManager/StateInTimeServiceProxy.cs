/*
 * Keeps a state-in-time collection task on one remote service instance in step with start, cancel
 * and stop requests. A dedicated thread polls the instance and relays its state changes as events.
 * Public calls only set volatile flags and signal an AutoResetEvent. The thread wakes on that
 * signal or after a timeout chosen from the current state, sends any cancel before any start,
 * retries failures up to a configured count, and then polls task state and status level. Each
 * service call creates a wrapper from the policy for the host key and disposes it; connection
 * problems surface as OperationCanceledException, which the loop logs and survives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces.StateInTime;

namespace Ellavan.Spa.Sit.Container.SitServiceManager
{
    internal class StateInTimeServiceProxy : IDisposable
    {
        /// <summary>
        /// Default wait in milliseconds after a failed start or cancel attempt; UpdateConfiguration
        /// replaces it with UpdateStatePeriodOnFail seconds times 1000.
        /// </summary>
        private int _periodToRetrySitStateExtraction = 10000;
        /// <summary>
        /// Wait in milliseconds between passes until the first setup pass against the host
        /// succeeds; nothing here reassigns it.
        /// </summary>
        private int _periodOnServiceConnectionFail = 10000;
        /// <summary>
        /// Limit on failed start or cancel attempts before an error is logged; both steps share
        /// _retryCount.
        /// </summary>
        private int _defaultAttemptsCount = 10;
        /// <summary>
        /// Polling period in milliseconds after a successful start or cancel, replaced from
        /// UpdateStatePeriod seconds times 1000.
        /// </summary>
        private int _defaultFrequenceCountUpdateSitState = 60000;

        private readonly HostItemKey _hostItemKey;
        private IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> _stateInTimeServicePolicy;
        /// <summary>
        /// Proxy-side view of the task, derived from _instanceTaskStates; volatile because
        /// CancelCollect reads it on the caller's thread.
        /// </summary>
        private volatile ProxyTaskStates _taskStates;
        private InstanceTaskStates _instanceTaskStates;
        /// <summary>
        /// Auto-reset signal the public methods set to wake the proxy thread; one Set releases one
        /// wait, and a Set made while the thread is busy is kept for the next wait.
        /// </summary>
        private AutoResetEvent _taskStatesInvalid;

        private EventHandler<HostItemKeyEventArgs> _collectStarted;
        private EventHandler<HostItemKeyEventArgs> _collectFinished;
        private EventHandler<HostItemKeyEventArgs> _collectFailed;
        private EventHandler<HostItemKeyEventArgs> _collectCancelled;
        private EventHandler<HostItemCollectStatusLevelEventArgs> _collectStatusLevelChanged;
        private ItemConfiguration _configuration;
        private readonly IContextCreationPolicy<ItemConfiguration, HostItemKey> _configurationPolicy;

        /// <summary>
        /// Set once the first pass has loaded configuration and read the instance state without
        /// throwing; until then every pass repeats that setup.
        /// </summary>
        private bool _hostAvailabilityChecked;
        /// <summary>
        /// Current wait used while the task is starting, active or canceling: the failure period
        /// after a failed attempt, the update period after a success.
        /// </summary>
        private int _periodCheckInstanceTaskState;
        private int _retryCount;
        private volatile bool _startCollect;
        private volatile bool _cancelCollect;
        private volatile bool _stopProxy;
        private volatile bool _isBackOff;
        /// <summary>
        /// Records a start request made under backoff, so ClearFinishingState issues it once the
        /// task finishes.
        /// </summary>
        private volatile bool _changeCancelTaskState;
        /// <summary>
        /// Guards the configuration reload in UpdateConfiguration.
        /// </summary>
        private object _hostStatesLock;
        private ILog _logger;

        /// <summary>
        /// The accessors combine and remove delegates in the backing fields; the proxy thread
        /// raises these events through RetranslateEvent.
        /// </summary>
        public event EventHandler<HostItemKeyEventArgs> CollectStarted
        {
            add { _collectStarted = (EventHandler<HostItemKeyEventArgs>) Delegate.Combine(_collectStarted, value); }
            remove { _collectStarted = (EventHandler<HostItemKeyEventArgs>) Delegate.Remove(_collectStarted, value); }
        }

        public event EventHandler<HostItemKeyEventArgs> CollectFailed
        {
            add { _collectFailed = (EventHandler<HostItemKeyEventArgs>) Delegate.Combine(_collectFailed, value); }
            remove { _collectFailed = (EventHandler<HostItemKeyEventArgs>) Delegate.Remove(_collectFailed, value); }
        }

        public event EventHandler<HostItemKeyEventArgs> CollectFinished
        {
            add { _collectFinished = (EventHandler<HostItemKeyEventArgs>) Delegate.Combine(_collectFinished, value); }
            remove { _collectFinished = (EventHandler<HostItemKeyEventArgs>) Delegate.Remove(_collectFinished, value); }
        }

        public event EventHandler<HostItemKeyEventArgs> CollectCancelled
        {
            add { _collectCancelled = (EventHandler<HostItemKeyEventArgs>) Delegate.Combine(_collectCancelled, value); }
            remove { _collectCancelled = (EventHandler<HostItemKeyEventArgs>) Delegate.Remove(_collectCancelled, value); }
        }

        public event EventHandler<HostItemCollectStatusLevelEventArgs> CollectStatusLevelChanged
        {
            add
            {
                _collectStatusLevelChanged =
                    (EventHandler<HostItemCollectStatusLevelEventArgs>) Delegate.Combine(_collectStatusLevelChanged,
                        value);
            }
            remove
            {
                _collectStatusLevelChanged =
                    (EventHandler<HostItemCollectStatusLevelEventArgs>) Delegate.Remove(_collectStatusLevelChanged,
                        value);
            }
        }
        
        #region Public Methods

        /// <summary>
        /// Only stores dependencies; nothing talks to the service until Start runs the thread. The
        /// check period starts at the retry default, 10000 ms.
        /// </summary>
        public StateInTimeServiceProxy(
            HostItemKey hostItemKey,
            IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> stateInTimeServicePolicy,
            IContextCreationPolicy<ItemConfiguration, HostItemKey> configurationPolicy, ILog logger)
        {
            _hostItemKey = hostItemKey;
            _stateInTimeServicePolicy = stateInTimeServicePolicy;
            _logger = logger;
            _configurationPolicy = configurationPolicy;

            _hostStatesLock = new object();
            _taskStatesInvalid = new AutoResetEvent(false);
            _periodCheckInstanceTaskState = _periodToRetrySitStateExtraction;
        }

        /// <summary>
        /// Runs ProxyThreading on a new thread; its first pass comes after
        /// _periodOnServiceConnectionFail (10000 ms) unless a public method signals earlier.
        /// </summary>
        public void Start()
        {
            Thread stateInTimeProxyThread = new Thread(ProxyThreading);
            stateInTimeProxyThread.Start();
        }

        /// <summary>
        /// Callable from other threads because it only sets volatile flags and signals the proxy
        /// thread. Under backoff (a task already started or running) the request is remembered in
        /// _changeCancelTaskState instead and replayed by ClearFinishingState after the task
        /// reaches Faulted, Backoff or Cancelled.
        /// </summary>
        public void StartCollect()
        {
            if (_isBackOff)
            {
                _changeCancelTaskState = true;
                HostTrace($"Skip starting collect because service is under backoff.");
                return;
            }

            HostTrace($"Start collect requested.");
            _startCollect = true;
            InvalidTaskState();
        }

        public void CancelCollect()
        {
            Trace($"Cancel collect requested.");

            // When the proxy sees no starting, active or canceling task there is nothing to
            // cancel, so the request is dropped.
            if (_taskStates == ProxyTaskStates.Unavailable)
            {
                return;
            }

            try
            {
                _cancelCollect = true;
                InvalidTaskState();
            }
            catch (OperationCanceledException ex)
            {
                Trace($"Request service instance to cancel state in time task failed.\r\n{ex.Message}");
            }
        }

        /// <summary>
        /// The flag is set before signaling so the woken thread sees it and leaves the loop; a pass
        /// already running checks it again before its start step.
        /// </summary>
        public void Stop()
        {
            _stopProxy = true;

            Trace($"Stop proxy requested.");
            InvalidTaskState();
        }

        /// <summary>
        /// Asks the service directly on the caller's thread with its own wrapper; a connection
        /// failure mapped to OperationCanceledException yields an empty list, while other
        /// exceptions reach the caller.
        /// </summary>
        public List<string> GetAvailableSnapshots()
        {
            try
            {
                using (var policy = GetCustomServiceResourcePolicy())
                {
                    return policy.Get().GetAvailableSnapshots();
                }
            }
            catch (OperationCanceledException)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Closes the wait handle only; Stop is what ends the proxy thread.
        /// </summary>
        public void Dispose()
        {
            _taskStatesInvalid.Close();
        }

        #endregion

        #region Proxy logic

        /// <summary>
        /// Loop of the proxy thread: wait, then run one ProxyLogic pass, until _stopProxy is seen
        /// before or after the wait. An exception ends only the current pass:
        /// OperationCanceledException is logged as info, anything else as an error, and the next
        /// wait follows.
        /// </summary>
        private void ProxyThreading()
        {
            while (true)
            {
                if (_stopProxy)
                {
                    Trace($"Stopping proxy flow.");
                    break;
                }

                // Timeout in milliseconds, or -1 to wait until signaled.
                int availableState = GetAvailableTaskStatesChange();

                var waitTimeChangeAvailable =
                    availableState == -1 ? "?" : availableState.ToString(); // for debug and naming purprose

                Trace($"Wait available state changes: {waitTimeChangeAvailable} - manualy, {_periodCheckInstanceTaskState} - by timeout.");
                // WaitAny returns 0 when the event was set and WaitHandle.WaitTimeout when the
                // period elapsed; a timeout of -1 means Timeout.Infinite.
                int signal = WaitHandle.WaitAny(new[] {_taskStatesInvalid}, availableState);
                    
                Trace($"End waiting because {(signal == WaitHandle.WaitTimeout ? "timeout period is expire." : "signal")} ( {signal} ).");
                    

                try
                {
                    // Rechecked after the wait because Stop usually wakes the thread through this
                    // same signal.
                    if (_stopProxy)
                        break;

                    ProxyLogic();
                }
                catch (OperationCanceledException ex)
                {
                    HostTrace($"Proxy thread iteration is failed because service connection failed.{Environment.NewLine}{ex.Message}");
                }
                catch (Exception ex)
                {
                    HostError($"{"Proxy thread iteration is failed."} with exception {ex}");
                }
            }
        }

        /// <summary>
        /// One pass does first-time setup, then any pending cancel, then any pending start, then a
        /// poll of the instance. A failed attempt returns early so the next pass, after the retry
        /// period, tries again. With defaults, a retry count of 0 logs attempt 1/10; after ten
        /// failures the count reaches 10 and the error is logged instead.
        /// </summary>
        private void ProxyLogic()
        {
            // If any of these calls throws, the flag stays false and the next pass, after 10000
            // ms, repeats the whole setup.
            if (!_hostAvailabilityChecked)
            {
                UpdateConfiguration();
                ActualizeInstanceTaskStates();
                // May call StartCollect, which sets _startCollect so the start step below runs in
                // this same pass; the signal it also sets makes the next wait return at once.
                CheckInstanceState();
                _hostAvailabilityChecked = true;
            }

            // CancelCollect sets _cancelCollect and signals this thread, so the cancel request is
            // sent and retried here.
            if (_cancelCollect)
            {
                // Cancel is handled before start so a pending cancel goes out first; the shared
                // _retryCount counts failures of whichever step is failing.
                if (CancelTaskInInstance())
                {
                    ResetParametersWhenFinishActiveState();
                }
                else
                {
                    if (_retryCount < _defaultAttemptsCount)
                    {
                        HostTrace($"Active task state cancel attempt {_retryCount + 1}/{_defaultAttemptsCount}");
                        AfterFailedAttempt();
                        return;
                    }

                    // Once the limit is reached the error is logged and the pass goes on;
                    // _cancelCollect and _retryCount stay as they are until a success or
                    // ClearFinishingState resets them.
                    HostError($"Active task was not cancelled after {_defaultAttemptsCount} attempts. Host wont response.");
                }
            }

            // Skips starting a task once Stop was requested, even if a start is pending.
            if (_stopProxy)
                return;

            if (_startCollect)
            {
                if (StartStateInTimeInInstance())
                {
                    ResetParametersWhenStartCollect();
                }
                else
                {
                    if (_retryCount < _defaultAttemptsCount)
                    {
                        HostTrace($"Start task attempt {_retryCount + 1}/{_defaultAttemptsCount}");
                        AfterFailedAttempt();
                        return;
                    } 

                    HostError($"Start task failed after {_defaultAttemptsCount} attempts. Host wont response.");
                }
            }

            // Reached after a success or after the attempt limit; polls the instance and raises
            // events for any state change.
            RefreshInstanceTaskStates();
            TriggerStatusLevelChanged();
        }

        /// <summary>
        /// Reloads configuration from the policy and converts the settings given in seconds to
        /// milliseconds, e.g. UpdateStatePeriod 60 gives 60000 and UpdateStatePeriodOnFail 5 gives
        /// 5000. It runs at first setup and before every start.
        /// </summary>
        private void UpdateConfiguration()
        {
            lock (_hostStatesLock)
            {
                _configuration = GetConfiguration();
                _periodToRetrySitStateExtraction = _configuration.ProxySettings.UpdateStatePeriodOnFail*1000;
                _defaultAttemptsCount = _configuration.ProxySettings.FailedAttemptsCount;
                _defaultFrequenceCountUpdateSitState = _configuration.ProxySettings.UpdateStatePeriod*1000;

                HostTrace($"Configuration is updated UpdateStatePeriod: {_defaultFrequenceCountUpdateSitState}, UpdateStatePeriodOnFail: {_periodToRetrySitStateExtraction}, FailedAttemptsCount: {_defaultAttemptsCount}");
            }
        }

        /// <summary>
        /// Only an Idle instance triggers an automatic start; any other state leaves the task as it
        /// is.
        /// </summary>
        private void CheckInstanceState()
        {
            if (_instanceTaskStates == InstanceTaskStates.Idle)
            {
                HostTrace($"Check instance state: Disabled. Staring active state.");
                StartCollect();
            }
        }

        /// <summary>
        /// Picks the wait timeout for the next loop pass. Before the first successful setup it is
        /// 10000 ms. While the task is starting, active or canceling it is the current check
        /// period. Otherwise it is -1, so the thread sleeps until a public method signals it.
        /// Example: Active after a successful start with UpdateStatePeriod 60 waits 60000 ms.
        /// </summary>
        private int GetAvailableTaskStatesChange()
        {
            if (!_hostAvailabilityChecked)
                return _periodOnServiceConnectionFail;

            if (_taskStates == ProxyTaskStates.Active)
            {
                return _periodCheckInstanceTaskState;
            }

            if ((_taskStates == ProxyTaskStates.Starting) || (_taskStates == ProxyTaskStates.Canceling))
            {
                return _periodCheckInstanceTaskState;
            }

            return -1;
        }

        private void InvalidTaskState()
        {
            _taskStatesInvalid.Set();
        }

        /// <summary>
        /// Copies the collection, AD resolution and period settings of the item configuration into
        /// the request sent to the service.
        /// </summary>
        private SitConfiguration ConstructStartCollectTaskParameters(ItemConfiguration itemConfiguration)
        {
            var configuration = new SitConfiguration
                     {
                         AllFarm = itemConfiguration.AllFarm,
                         CollectListItems = itemConfiguration.ItemCollectSettings.CollectListItems,
                         CollectShareByLinkObjects = itemConfiguration.ItemCollectSettings.CollectShareByLinkObjects,
                         ListItemQueryRowLimit = itemConfiguration.ItemCollectSettings.ListItemQueryRowLimit,
                         ResolveAdThreadCount = itemConfiguration.ResolveAdSettings.ThreadCount,
                         ResolveAdOnAgent = itemConfiguration.ResolveAdSettings.ResolveOnAgent,
                         ResolveAdRowLimit = itemConfiguration.ResolveAdSettings.RowLimit,
                         ResolveAdRetryTimeout = itemConfiguration.ResolveAdSettings.ResolveAdRetryTimeout,
                         ThreadCount = itemConfiguration.ItemCollectSettings.ThreadCount,
                         CollectPeriod = itemConfiguration.CollectPeriod,
                     };

            return configuration;
        }

        /// <summary>
        /// Marks both state fields as Starting before the call, so a pass that fails or returns
        /// early still polls on the check period instead of waiting indefinitely.
        /// </summary>
        private bool StartStateInTimeInInstance()
        {
            UpdateConfiguration();
            _taskStates = ProxyTaskStates.Starting;
            _instanceTaskStates = InstanceTaskStates.Starting;
            var startCollectTaskParameters = ConstructStartCollectTaskParameters(_configuration);

            return StartStateInTime(startCollectTaskParameters);
        }

        /// <summary>
        /// Marks both state fields as Canceling before the request, so the next wait uses the check
        /// period instead of waiting indefinitely.
        /// </summary>
        private bool CancelTaskInInstance()
        {
            _taskStates = ProxyTaskStates.Canceling;
            _instanceTaskStates = InstanceTaskStates.Canceling;

            return CancelStateInTimeTaskInInstance();
        }

        /// <summary>
        /// Switches polling to the failure period and counts the attempt; with
        /// UpdateStatePeriodOnFail 5 the next pass comes after 5000 ms unless signaled.
        /// </summary>
        private void AfterFailedAttempt()
        {
            _periodCheckInstanceTaskState = _periodToRetrySitStateExtraction;
            HostTrace($"Attempt was failed waiting until {_periodToRetrySitStateExtraction}");
            _retryCount++;
        }

        /// <summary>
        /// After a successful start, backoff is set so further StartCollect calls are deferred
        /// until the task reaches a finishing state; polling returns to the normal update period.
        /// </summary>
        private void ResetParametersWhenStartCollect()
        {
            _periodCheckInstanceTaskState = _defaultFrequenceCountUpdateSitState;
            _isBackOff = true;
            _startCollect = false;
            _retryCount = 0;
            Trace($"Start state in time requested on the service side.");
        }

        /// <summary>
        /// Clears only the cancel request; _isBackOff stays set until the instance reports a
        /// finishing state.
        /// </summary>
        private void ResetParametersWhenFinishActiveState()
        {
            _periodCheckInstanceTaskState = _defaultFrequenceCountUpdateSitState;
            _retryCount = 0;
            _cancelCollect = false;
            Trace($"Active stated? is canceled.");
        }

        /// <summary>
        /// Read once at setup: an instance already starting, active or canceling puts the proxy
        /// under backoff, so a later StartCollect is deferred instead of restarting it.
        /// </summary>
        private void ActualizeInstanceTaskStates()
        {
            var taskState = GetTaskStateInInstance();

            if (taskState == InstanceTaskStates.Starting ||
                taskState == InstanceTaskStates.Active ||
                taskState == InstanceTaskStates.Canceling)

            {
                _isBackOff = true;
            }

            Trace($"Request instance state: {taskState}");
            UpdateInstanceTaskState(taskState);
        }

        /// <summary>
        /// Events fire only on change, so a polled state equal to the known one raises nothing.
        /// Example: a known Active and a polled Backoff set the proxy state to Unavailable and
        /// raise CollectFinished.
        /// </summary>
        private void RefreshInstanceTaskStates()
        {
            var taskState = GetTaskStateInInstance();

            Trace($"Request instance state: {taskState}, known state: {_instanceTaskStates}");
            if (_instanceTaskStates == taskState)
                return;

            UpdateInstanceTaskState(taskState);
            UpdateFinishingState(_instanceTaskStates);
        }
        
        /// <summary>
        /// With no subscriber the null-conditional call skips its arguments too, so the status
        /// level is requested from the service only when someone listens.
        /// </summary>
        private void TriggerStatusLevelChanged()
        {
            _collectStatusLevelChanged?.Invoke(this, new HostItemCollectStatusLevelEventArgs(
                _hostItemKey, GetCollectStatusLevelFromInstance()));
        }

        /// <summary>
        /// Transform task state from instance format to proxy format.
        /// </summary>
        /// <param name="instanceTaskStates">Current instance task state.</param>
        /// <returns>Task state in proxy format.</returns>
        private ProxyTaskStates InstanceToProxyTaskStates(InstanceTaskStates instanceTaskStates)
        {
            if (instanceTaskStates == InstanceTaskStates.Starting)
                return ProxyTaskStates.Starting;

            if (instanceTaskStates == InstanceTaskStates.Active)
                return ProxyTaskStates.Active;

            if (instanceTaskStates == InstanceTaskStates.Canceling)
                return ProxyTaskStates.Canceling;

            // Every remaining instance state, including Idle, Faulted, Backoff and Cancelled, maps
            // to Unavailable, which makes the loop wait until signaled.
            return ProxyTaskStates.Unavailable;
        }

        private void UpdateInstanceTaskState(InstanceTaskStates newState)
        {
            _instanceTaskStates = newState;
            _taskStates = InstanceToProxyTaskStates(_instanceTaskStates);

            Trace($"Update instance state: {_instanceTaskStates}. Proxy task state update to {_taskStates}");
        }

        /// <summary>
        /// Faulted, Backoff and Cancelled end the task, so they raise their event and clear request
        /// state. Active only raises CollectStarted, and other states raise nothing.
        /// </summary>
        private void UpdateFinishingState(InstanceTaskStates instanceTaskStates)
        {
            Trace($"Raising finishing states event for {instanceTaskStates}");

            switch (instanceTaskStates)
            {
                case InstanceTaskStates.Faulted:
                    RetranslateEvent(_hostItemKey, _collectFailed);
                    ClearFinishingState();
                    break;
                case InstanceTaskStates.Backoff:
                    RetranslateEvent(_hostItemKey, _collectFinished);
                    ClearFinishingState();
                    break;
                case InstanceTaskStates.Cancelled:
                    RetranslateEvent(_hostItemKey, _collectCancelled);
                    ClearFinishingState();
                    break;
                case InstanceTaskStates.Active:
                    RetranslateEvent(_hostItemKey, _collectStarted);
                    break;
            }
        }

        /// <summary>
        /// Resets flags and backoff after a finished task; a start deferred under backoff is issued
        /// here, which signals the loop for another pass.
        /// </summary>
        private void ClearFinishingState()
        {
            _retryCount = 0;
            _startCollect = false;
            _cancelCollect = false;
            _isBackOff = false;

            if (_changeCancelTaskState)
            {
                Trace($"Start deferred startCollect task");
                _changeCancelTaskState = false;
                StartCollect();
            }
        }

        /// <summary>
        /// OperationCanceledException is rethrown so the loop ends the pass. Any other failure is
        /// reported as Faulted, which RefreshInstanceTaskStates treats as a finished task and
        /// relays as CollectFailed when the known state differs.
        /// </summary>
        private InstanceTaskStates GetTaskStateInInstance()
        {
            try
            {
                using (var policy = GetCustomServiceResourcePolicy())
                {
                    return policy.Get().GetTaskState();
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HostError($"Failed to retrive instance state because {ex}");
                return InstanceTaskStates.Faulted;
            }
        }

        /// <summary>
        /// Same error handling as GetTaskStateInInstance; a failure other than a lost connection
        /// reports the level as Error.
        /// </summary>
        public LogEventLevel GetCollectStatusLevelFromInstance()
        {
            try
            {
                using (var policy = GetCustomServiceResourcePolicy())
                {
                    return policy.Get().GetCollectStatusLevel();
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HostError($"Failed to retrive data collection status because {ex}");
                return LogEventLevel.Error;
            }
        }

        /// <summary>
        /// Returns the service's result. False, whether from the service or from a logged
        /// exception, makes ProxyLogic count a failed attempt, while connection failures propagate.
        /// </summary>
        private bool StartStateInTime(SitConfiguration sitConfiguration)
        {
            try
            {
                using (var policy = GetCustomServiceResourcePolicy())
                {
                    return policy.Get().StartCollect(sitConfiguration);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HostError($"Dispatch start state in time command failed because {ex}");
                return false;
            }
        }

        /// <summary>
        /// Same contract as StartStateInTime: false leads to a retry, and
        /// OperationCanceledException ends the pass.
        /// </summary>
        private bool CancelStateInTimeTaskInInstance()
        {
            try
            {
                using (var policy = GetCustomServiceResourcePolicy())
                {
                    return policy.Get().CancelCollect();
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HostError($"Stop state in time task request failed because {ex}");
                return false;
            }
        }

        /// <summary>
        /// A missing configuration for the key becomes OperationCanceledException, so the loop logs
        /// it as info and the setup is retried.
        /// </summary>
        private ItemConfiguration GetConfiguration()
        {
            try
            {
                return _configurationPolicy.Create(_hostItemKey);
            }
            catch (KeyNotFoundException exception)
            {
                throw new OperationCanceledException($"Not found service instance." +
                                                     Environment.NewLine + exception.Message);
            }
        }

        /// <summary>
        /// Translates disposal, missing key and ping failures into OperationCanceledException, the
        /// exception callers treat as a lost connection. Each caller disposes the returned wrapper
        /// with using.
        /// </summary>
        private CustomResourceWrapper<IStateInTimeService> GetCustomServiceResourcePolicy()
        {
            try
            {
                return _stateInTimeServicePolicy.Create(_hostItemKey);
            }
            catch (ObjectDisposedException exception)
            {
                throw new OperationCanceledException($"Proxy is disposed and cant response because" +
                                                     Environment.NewLine + exception.Message);
            }
            catch (KeyNotFoundException exception)
            {
                throw new OperationCanceledException($"Not found service agent to dispatch command." +
                                                     Environment.NewLine + exception.Message);
            }
            catch (Common.Services.PingServiceFailedException ex)
            {
                throw new OperationCanceledException($"PING request failed because of exception:" +
                                                     Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Retranslate event to client.
        /// </summary>
        /// <param name="hostItemKey"></param>
        /// <param name="eventInvoker"></param>
        private void RetranslateEvent(HostItemKey hostItemKey, EventHandler<HostItemKeyEventArgs> eventInvoker)
        {
            // Handlers run synchronously on the proxy thread; with no subscribers the invoker is
            // null and only the trace is written.
            Trace($"Retranslate event {eventInvoker?.Method.Name}");

            var eventArgs = new HostItemKeyEventArgs(hostItemKey);
            eventInvoker?.Invoke(this, eventArgs);
        }

        private void HostError(string message)
        {
            _logger?.Error(GetHostTraceMessage(message));
        }

        private void HostTrace(string message)
        {
            _logger?.Info(GetHostTraceMessage(message));
        }

        private void Trace(string message)
        {
            _logger?.Debug(GetHostTraceMessage(message));
        }

        /// <summary>
        /// Prefixes each message with the host item value; HostError, HostTrace and Trace log it at
        /// Error, Info and Debug levels.
        /// </summary>
        private string GetHostTraceMessage(string message)
        {
            var logMessage = $"[SPA_Statein_Time][SIT_PROXY][{this._hostItemKey.ItemValue}]:{message}";
            return logMessage;
        }

        #endregion
    }
}
