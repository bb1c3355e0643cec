/*
 * Runs a command line on a remote computer through WMI and blocks until it ends, turning a
 * non-zero exit code into an exception. Stop-event monitoring starts before the launch, so an end
 * that comes quickly is not missed. Stop events that arrive before the launcher returns the
 * process id are queued under a lock and matched once the id is known. The stop-event callback and
 * the waiting thread share the process id, the started flag and ExitCode.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Ellavan.UAVR.Common.WMI;
using Ellavan.UAVR.ConfigServer;
using static UAVR.TraceService;
using ProcessStopEventTracker = Ellavan.UAVR.Common.WMI.RemoteProcess.ProcessStopEventTracker;

namespace UAVRServer.AgentInstallation
{
    internal class RemoteProcess
    {
        private readonly string computerName;
        private readonly string commandLine;
        private readonly RemoteProcessLauncher launcher;
        private readonly ProcessStopEventTracker stopTracker;
        private readonly TimeSpan timeout;
        /// <summary>
        /// Written under syncRoot by the calling thread and read by the stop-event callback.
        /// Volatile also covers the unlocked read in the log line after the lock.
        /// </summary>
        private volatile uint processId;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Holds stop events for processes with the configured name that arrive before
        /// processStarted is set. Only entries whose id equals the launched id are used; the others
        /// stay in the list.
        /// </summary>
        private readonly List<StopEventProperties> earlyStopEvents = new List<StopEventProperties>();
        private bool processStarted;

        /// <summary>
        /// Stays null when no matching stop event carried an ExitStatus. It is set either by the
        /// callback or from a queued early event.
        /// </summary>
        public uint? ExitCode;

        public RemoteProcess(string computerName, string processName, string commandLine, SecuredAccount account, TimeSpan timeout)
        {
            this.computerName = computerName;
            this.commandLine = commandLine;
            launcher = new RemoteProcessLauncher(computerName, commandLine, account.AccountName, account.CleanPassword);
            stopTracker = new ProcessStopEventTracker(computerName, account.AccountName, account.CleanPassword, processName, new ProcessStopEventTracker.ProcessEvent(OnProcessStopped));
            this.timeout = timeout;
        }

        public void StartAndWaitToComplete()
        {
            InstallationRemoteProcessLogger.Debug("Starting remote process on {0}", new object[] { computerName });
            // Monitoring starts before Start so that a process that exits immediately still
            // produces an event, either queued as early or matched by the callback.
            stopTracker.StartMonitoring();
            uint startedProcessId = launcher.Start();
            bool stoppedBeforeStartReturned = false;
            // The id is published and the early queue scanned under the same lock the callback
            // uses. So each stop event is either queued and found here, or seen after
            // processStarted and compared in the callback; none falls between.
            lock (syncRoot)
            {
                processId = startedProcessId;
                processStarted = true;
                foreach (StopEventProperties early in earlyStopEvents)
                {
                    if (early.ProcessId == startedProcessId)
                    {
                        ExitCode = early.ExitStatus;
                        stoppedBeforeStartReturned = true;
                    }
                }
            }
            InstallationRemoteProcessLogger.Debug("Remote process has been started on {0}, process id {1}", new object[] { computerName, processId });

            // If the process already ended, the wait uses zero and its result is ignored.
            // Otherwise a false return after the timeout means no matching stop event, and a
            // TimeoutException is raised.
            if (!stopTracker.WaitEvent(stoppedBeforeStartReturned ? TimeSpan.Zero : timeout) && !stoppedBeforeStartReturned)
            {
                throw new TimeoutException(InstallationMessages.RemoteProcessTimeout);
            }

            // A missing exit code is only logged, not treated as a failure.
            if (!ExitCode.HasValue)
            {
                InstallationRemoteProcessLogger.Warning("Exit code of the remote process on {0} has not been received", new object[] { computerName });
                return;
            }

            if (ExitCode != 0)
            {
                InstallationRemoteProcessLogger.Error(string.Format("Remote process '{0}' on {1} finished with exit code {2}", commandLine, computerName, ExitCode));
                throw new Exception(string.Format(InstallationMessages.RemoteProcessExitCodeException, commandLine, ExitCode));
            }

            InstallationRemoteProcessLogger.Info("Remote process '{0}' on {1} finished with exit code {2}", new object[] { commandLine, computerName, ExitCode });
        }

        /// <summary>
        /// Returns true only for the stop of the launched process, after storing its exit status.
        /// Events that arrive before the start, and same-named processes with another id, return
        /// false.
        /// </summary>
        private bool OnProcessStopped(ManagementBaseObject eventData)
        {
            StopEventProperties properties = new StopEventProperties(eventData.Properties);
            uint? currentProcessId;
            lock (syncRoot)
            {
                if (!processStarted)
                {
                    earlyStopEvents.Add(properties);
                    return false;
                }
                currentProcessId = processId;
            }
            InstallationRemoteProcessLogger.Debug("Process stop event received for {0}", new object[] { properties.ProcessName });

            if (properties.ProcessId == currentProcessId)
            {
                ExitCode = properties.ExitStatus;
                return true;
            }

            return false;
        }

        private sealed class StopEventProperties
        {
            public string ProcessName;
            public uint? ProcessId;
            public uint? ExitStatus;

            /// <summary>
            /// Matches property names case-insensitively. Absent properties leave the fields null,
            /// and a value that is not a boxed uint makes the cast throw.
            /// </summary>
            public StopEventProperties(PropertyDataCollection properties)
            {
                foreach (PropertyData property in properties)
                {
                    if (StringComparer.InvariantCultureIgnoreCase.Compare(property.Name, "ProcessID") == 0)
                    {
                        ProcessId = (uint)property.Value;
                    }
                    else if (StringComparer.InvariantCultureIgnoreCase.Compare(property.Name, "ExitStatus") == 0)
                    {
                        ExitStatus = (uint)property.Value;
                    }
                    else if (StringComparer.InvariantCultureIgnoreCase.Compare(property.Name, "ProcessName") == 0)
                    {
                        ProcessName = (string)property.Value;
                    }
                }
            }
        }
    }
}
