/*
 * Tracks the install, upgrade or uninstall operation for one computer and turns failures into a
 * retry schedule written back onto that computer. Callers start an operation through one of the
 * Start methods. Each checks the current operation type and status, then resets the state through
 * StartOperation, and the operation later ends through Complete or Fail. Every status change goes
 * through the Status setter, which picks the computer's next attempt time from a failure counter
 * and sets its failed flag. The public methods and the State snapshot take the same lock, and
 * failure messages are kept without duplicates until the next start or completion.
 */
using System;
using System.Linq;
using UAVR;
using UAVR.AgentStatuses;
using Ellavan.UAVR.Common.Extensions;
using UAVR.ManagedObjectManagement;
using static UAVR.TraceService;
using UAVR.Utils;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;
using InstallationState = Ellavan.UAVR.Server.Interfaces.AgentStatuses.InstallationState;

namespace UAVRServer.ManagedObjectManagement.ComputerManagement.Installation
{
    public class InstallationInfo : IInstallableItem
    {
        /// <summary>
        /// Failure messages for the current operation. StartOperation and Complete clear them, and
        /// only Fail adds to them, skipping text already held.
        /// </summary>
        private readonly RollingQueue<Message> _messages = new RollingQueue<Message>(50);
        private readonly IComputer _computer;
        private DateTime? _completeTime;
        private DateTime? _startOperationTime;
        private InstallationOperationType _operationType;
        private InstallationStatus _status;
        private readonly object _locker = new object();
        /// <summary>
        /// Grace period after an operation starts, during which a non-upgrade failure keeps the
        /// status InProgress instead of Fail. It is read once from server configuration at
        /// construction.
        /// </summary>
        private readonly TimeSpan _attemptInterval = ServerEngineConfiguration.Instance.InstallationRetryingPeriod;
        /// <summary>
        /// Consecutive failures, counted by the Status setter to choose the back-off delay. Only a
        /// switch to NotPerformed resets it.
        /// </summary>
        private int _failureCount;
        private ComputerSettings _currentComputerSettings;

        public InstallationInfo(IComputer computer)
        {
            _computer = computer;
        }

        /// <summary>
        /// Rebuilds the tracker from a saved state. Assigning Status runs its setter, so a restored
        /// Fail schedules a retry one minute out and counts one failure, while a restored
        /// NotPerformed clears the computer's failed flag.
        /// </summary>
        public InstallationInfo(InstallationState state, ComputerSettings settings, IComputer computer)
        {
            _computer = computer;
            OperationType = state.Type;
            Status = state.Status;
            StartOperationTime = state.StartTime;
            CompleteTime = state.CompleteTime;
            Settings = settings;
        }

        private DateTime? CompleteTime
        {
            get { return _completeTime; }
            set { _completeTime = value; }
        }

        private DateTime? StartOperationTime
        {
            get { return _startOperationTime; }
            set { _startOperationTime = value; }
        }

        private InstallationOperationType OperationType
        {
            get { return _operationType; }
            set { _operationType = value; }
        }

        private InstallationStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;

                if (value == InstallationStatus.Fail)
                {
                    // Back-off grows with the failure count: 0 gives 1 minute, 1 gives 10 minutes,
                    // 2 gives 30 minutes, 3 gives 1 hour, 4 gives 12 hours, and any later failure
                    // gives 1 day. For example, a third failure in a row (count 2) sets the next
                    // task to now plus 30 minutes and raises the count to 3.
                    switch (_failureCount)
                    {                        
                        case 0: 
                            _computer.NextInstallationManagementTask = DateTime.Now.AddMinutes(1);
                            break;
                        case 1: 
                            _computer.NextInstallationManagementTask = DateTime.Now.AddMinutes(10);
                            break;
                        case 2: 
                            _computer.NextInstallationManagementTask = DateTime.Now.AddMinutes(30);
                            break;
                        case 3: 
                            _computer.NextInstallationManagementTask = DateTime.Now.AddHours(1);
                            break;
                        case 4: 
                            _computer.NextInstallationManagementTask = DateTime.Now.AddHours(12);
                            break;                        
                        default: 
                            _computer.NextInstallationManagementTask = DateTime.Now.AddDays(1);
                            break;
                    }
                    _failureCount++;

                    _computer.IsFailed = true;
                    InstallationInfoLogger.Info("Next attempt will be on [{0}] [{1}]", _status, _computer.NextInstallationManagementTask);
                }
                else if (value == InstallationStatus.NotPerformed)
                {
                    // NotPerformed means the operation finished, so the next failure starts the
                    // back-off again at one minute.
                    _failureCount = 0;
                    _computer.IsFailed = false;
                    InstallationInfoLogger.Info("Operation is disabled due to [{0}]  [{1}]", _status, CompleteTime);
                }
                else 
                {
                    // InProgress leaves the counter and schedule untouched, so failures across
                    // restarted operations keep escalating the delay.
                    InstallationInfoLogger.Info("Next attempt will be on [{0}] [{1}]", _status, _computer.NextInstallationManagementTask);
                }
            }
        }
        
        public ComputerSettings Settings
        {
            get { return _currentComputerSettings; }
            private set { _currentComputerSettings = value; }
        }

        /// <summary>
        /// Install is skipped only when a completed install is on record. Any other state,
        /// including a failed or running install, restarts it.
        /// </summary>
        public void StartInstallation(ComputerSettings settings)
        {
            lock (_locker)
            {
                if (settings == null) throw new InvalidOperationException("Cannot start installation: settings is null");

                if (Status == InstallationStatus.NotPerformed && OperationType == InstallationOperationType.Install)
                {
                    InstallationInfoLogger.Warning("Already installed: operation [{0}] status [{1}]", OperationType, Status);
                    return;
                }

                StartOperation(InstallationOperationType.Install, settings);
            }
        }

        public void StartUpgrade(ComputerSettings settings)
        {
            lock (_locker)
            {
                if (settings == null) throw new InvalidOperationException("Cannot start upgrade: settings is null");

                // An upgrade starts only on top of a completed install or to retry a failed
                // upgrade. Every other state just logs a warning.
                if (Status == InstallationStatus.NotPerformed && OperationType == InstallationOperationType.Install ||
                    Status == InstallationStatus.Fail && OperationType == InstallationOperationType.Upgrade)
                {
                    StartOperation(InstallationOperationType.Upgrade, settings);
                    return;
                }

                InstallationInfoLogger.Warning("Already upgraded: operation [{0}] status [{1}]", OperationType, Status);
            }
        }

        public void StartUnInstallation(ComputerSettings settings)
        {
            lock (_locker)
            {
                if (settings == null) throw new InvalidOperationException("Cannot start uninstall: settings is null");

                if (Status == InstallationStatus.NotPerformed && OperationType == InstallationOperationType.Uninstall)
                {
                    InstallationInfoLogger.Warning("Already uninstalled");
                    return;
                }

                // After a failed install the uninstall request is dropped without logging.
                if (_status == InstallationStatus.Fail && OperationType == InstallationOperationType.Install)
                {
                    return;
                }

                StartOperation(InstallationOperationType.Uninstall, settings);
            }
        }

        private void StartOperation(InstallationOperationType type, ComputerSettings settings)
        {
            // Callers already hold _locker, and C# locks are reentrant, so this nested lock does
            // not block.
            lock (_locker)
            {
                // Status is set before the type and time, so its log line still shows the previous
                // next-attempt time. The failure count is not reset here.
                Status = InstallationStatus.InProgress;
                OperationType = type;
                StartOperationTime = DateTime.Now;
                Settings = settings;
                CompleteTime = null;
                _messages.Clear();

                InstallationInfoLogger.Info("Starting operation [{0}] with [{1}]", type, settings.ToString());
            }
        }

        public void Complete()
        {
            lock (_locker)
            {
                InstallationInfoLogger.Info("Complete operation [{0}] with [{1}]", OperationType, Settings.ToString());
                // A finished upgrade is recorded as Install, so StartInstallation treats the
                // computer as installed and StartUpgrade can run again later.
                if (OperationType == InstallationOperationType.Upgrade)
                {
                    OperationType = InstallationOperationType.Install;
                }
                Status = InstallationStatus.NotPerformed;
                CompleteTime = DateTime.Now;
                _messages.Clear();
            }
        }

        public void Fail(string message)
        {
            lock (_locker)
            {
                // Upgrade failures become Fail at once. Other operations stay InProgress until the
                // retry period since start has passed. With a start at 10:00 and a 30 minute
                // period, a failure at 10:20 keeps InProgress, and one at 10:31 sets Fail and
                // schedules the back-off.
                if (OperationType == InstallationOperationType.Upgrade)
                {
                    Status = InstallationStatus.Fail;
                }
                else if (CanReachNextInstallationAttempt())
                {
                    Status = InstallationStatus.Fail;
                }
                else
                {
                    Status = InstallationStatus.InProgress;
                }

                InstallationInfoLogger.Info("Failed operation [{0}] with [{1}] and message: {2}", OperationType, Settings.ToString(), message);
                StoreMessageIfItIsNotSimilarToTheLastOne(message);
            }
        }

        private bool CanReachNextInstallationAttempt()
        {
            // Adding to a null start time yields null, which the check below maps to false. A
            // missing start time therefore keeps non-upgrade failures InProgress.
            DateTime? nextInstallationTime = StartOperationTime + _attemptInterval;

            DateTime currentTime = DateTime.Now;

            if (nextInstallationTime == null)
            {
                return false;
            }

            return nextInstallationTime.Value< currentTime;            
        }        

        private void StoreMessageIfItIsNotSimilarToTheLastOne(string message)
        {
            // The check compares against every held message, not only the newest, so text already
            // recorded in this operation is not added again.
            if (_messages.Count == 0 || !HasMessageInQueue(message))
            {
                _messages.Enqueue(new Message(DateTime.Now, message));
            }
        }

        private bool HasMessageInQueue(string message)
        {
            return _messages.Any(m=>m.Data == message);
        }

        public InstallationState State
        {
            get
            {
                lock (_locker)
                {
                    // The snapshot is built under the lock, and messages are copied into a new
                    // array, so later queue changes do not show in it.
                    return new InstallationState
                        {
                            CompleteTime = CompleteTime,
                            StartTime = StartOperationTime,
                            Messages = _messages.Select(x=>x.Data).ToArray(),
                            Status = Status,
                            Type = OperationType
                        };
                }
            }
        }
    }

    /// <summary>
    /// Failure message text with the time it was recorded. State exposes only Data, and the
    /// timestamp appears only through ToString.
    /// </summary>
    internal class Message
    {
        private readonly DateTime _timeStamp;

        public readonly string Data;

        public Message(DateTime timeStamp, string message)
        {
            _timeStamp = timeStamp;
            Data = message;
        }

        public override string ToString()
        {
            return string.Format("{0} | {1}", _timeStamp, Data);
        }
    }
}
