/*
 * Starts a process hidden and without the shell, then polls every 100 ms until it exits, the token
 * is cancelled or the timeout passes. A timeout kills the process and throws TimeoutException.
 * Cancellation kills it and throws through the token. Otherwise exit code 0 gives Completed and
 * any other code gives Failed.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.Services.Threading;

namespace Ellavan.Auditing.Workflow
{
    public class ImpersonatedProcessWorkflowComponent : WorkflowComponent
    {
        private ProcessStartInfo _startInfo;
        private TimeSpan _timeout;

        public ImpersonatedProcessWorkflowComponent(ProcessStartInfo startInfo, TimeSpan waitTimeout)
        {
            _startInfo = startInfo;
            _timeout = waitTimeout;
        }

        public override WorkflowComponentExecutionResult Run(ICancellationToken cancellationToken)
        {
            Trace.TraceInformation("ImpersonatedProcessWorkflowComponent: start process {0} {1}", _startInfo.FileName, _startInfo.Arguments);
            var timeout = _timeout.TotalSeconds.ToString();
            Trace.TraceInformation("ImpersonatedProcessWorkflowComponent: start process {0} {1}" + timeout);
            using (Process process = new Process())
            {
                // Only the file name, arguments and working directory are copied from the given
                // start info; no other setting on it reaches the started process.
                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.Arguments = _startInfo.Arguments;
                processInfo.FileName = _startInfo.FileName;
                processInfo.WorkingDirectory = _startInfo.WorkingDirectory;
                processInfo.CreateNoWindow = true;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processInfo.UseShellExecute = false;

                process.StartInfo = processInfo;
                process.Start();

                var result = new WorkflowComponentExecutionResult();
                var start = DateTime.Now;

                // With a 5-second timeout, the check after each 100 ms wait kills the process on
                // the first poll where more than 5 seconds have passed since the start.
                while (!process.WaitForExit(100) && !cancellationToken.IsCancellationRequested)
                {
                    // A timeout equal to TimeSpanTimeout.InfiniteTimeSpan disables the limit, so
                    // only exit or cancellation ends the loop.
                    if (_timeout != Ellavan.Common.Services.Threading.TimeSpanTimeout.InfiniteTimeSpan && (DateTime.Now - start) > _timeout)
                    {
                        Trace.TraceInformation("ImpersonatedProcessWorkflowComponent: timeout passed for process {0}", process.Id);
                        process.Kill();
                        throw new TimeoutException();
                    }
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    Trace.TraceInformation("ImpersonatedProcessWorkflowComponent: terminating process {0} due to termination request", process.Id);
                    process.Kill();
                    cancellationToken.ThrowIfCancellationRequested();
                }

                int exitCode = process.ExitCode;
                // Only Status is set; Description keeps its default.
                result.Status = exitCode == 0 ? WorkflowComponentStatus.Completed : WorkflowComponentStatus.Failed;
                Trace.TraceInformation("ImpersonatedProcessWorkflowComponent: process {0}", result.Status);

                return result;
            }
        }
    }
}
