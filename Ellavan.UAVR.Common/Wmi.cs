// Part of Ellavan.UAVR.Common, missing from the tree and written from its caller (175
// AgentInstallation.RemoteProcess): starting a process on a computer through WMI and waiting for
// its end.
using System;
using System.Management;
using System.Threading;

namespace Ellavan.UAVR.Common.WMI
{
    static class Scopes
    {
        public static ManagementScope Connect(string computerName, string account, string password)
        {
            var options = new ConnectionOptions { Impersonation = ImpersonationLevel.Impersonate, EnablePrivileges = true };
            if (!string.IsNullOrEmpty(account))
            {
                options.Username = account;
                options.Password = password;
            }
            var scope = new ManagementScope($@"\\{computerName}\root\cimv2", options);
            scope.Connect();
            return scope;
        }
    }

    /// <summary>Starts a command line on a computer (Win32_Process.Create).</summary>
    public class RemoteProcessLauncher
    {
        readonly string computerName;
        readonly string commandLine;
        readonly string account;
        readonly string password;

        public RemoteProcessLauncher(string computerName, string commandLine, string account, string password)
        {
            this.computerName = computerName;
            this.commandLine = commandLine;
            this.account = account;
            this.password = password;
        }

        /// <summary>The id of the started process; throws when WMI refuses.</summary>
        public uint Start()
        {
            using (var process = new ManagementClass(Scopes.Connect(computerName, account, password), new ManagementPath("Win32_Process"), null))
            using (var inParams = process.GetMethodParameters("Create"))
            {
                inParams["CommandLine"] = commandLine;
                using (var outParams = process.InvokeMethod("Create", inParams, null))
                {
                    var returnValue = (uint)outParams["ReturnValue"];
                    if (returnValue != 0)
                        throw new InvalidOperationException($"Win32_Process.Create on {computerName} returned {returnValue}");
                    return (uint)outParams["ProcessId"];
                }
            }
        }
    }

    public static class RemoteProcess
    {
        /// <summary>Watches a computer for the end of processes of a name (Win32_ProcessStopTrace).</summary>
        public class ProcessStopEventTracker
        {
            /// <summary>True when the event is the one waited for.</summary>
            public delegate bool ProcessEvent(ManagementBaseObject eventData);

            readonly string computerName;
            readonly string account;
            readonly string password;
            readonly string processName;
            readonly ProcessEvent callback;
            readonly ManualResetEvent stopped = new ManualResetEvent(false);
            ManagementEventWatcher watcher;

            public ProcessStopEventTracker(string computerName, string account, string password, string processName, ProcessEvent callback)
            {
                this.computerName = computerName;
                this.account = account;
                this.password = password;
                this.processName = processName;
                this.callback = callback;
            }

            public void StartMonitoring()
            {
                watcher = new ManagementEventWatcher(Scopes.Connect(computerName, account, password),
                    new WqlEventQuery($"SELECT * FROM Win32_ProcessStopTrace WHERE ProcessName = '{processName}'"));
                watcher.EventArrived += (sender, e) =>
                {
                    if (callback(e.NewEvent))
                        stopped.Set();
                };
                watcher.Start();
            }

            /// <summary>Whether the awaited event came within the timeout; the watching ends either way.</summary>
            public bool WaitEvent(TimeSpan timeout)
            {
                try
                {
                    return stopped.WaitOne(timeout);
                }
                finally
                {
                    watcher?.Stop();
                    watcher?.Dispose();
                }
            }
        }
    }
}
