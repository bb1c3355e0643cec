/*
 * Starts an external process and polls it every 100 ms until it exits, is cancelled or runs past
 * its timeout. On timeout or cancellation it kills the process and throws, TimeoutException or the
 * token's cancellation exception. Otherwise an exit code of 0 maps to Completed and any other code
 * to Failed, with no description.
 */
using Ellavan.Common.Services.Threading;
using System;
using System.Diagnostics;

namespace Ellavan.Auditing.Workflow
{
    public class ProcessWorkflowComponent : WorkflowComponent
    {
        private System.Diagnostics.Process process;
        private TimeSpan waitTimeout;

        public ProcessWorkflowComponent(System.Diagnostics.Process process, TimeSpan waitTimeout)
        {
            this.process = process;
            this.waitTimeout = waitTimeout;
        }

        /// <summary>
        /// Runs a process started from the given start info (the form every caller uses).
        /// </summary>
        public ProcessWorkflowComponent(ProcessStartInfo startInfo, TimeSpan waitTimeout)
            : this(new System.Diagnostics.Process { StartInfo = startInfo }, waitTimeout)
        {
        }

        public override WorkflowComponentExecutionResult Run(ICancellationToken cancellationToken)
        {
            Trace.TraceInformation("Executing: {0} {1}", this.process.StartInfo.FileName, this.process.StartInfo.Arguments );
            var waitTimeoutInSeconds = this.waitTimeout.TotalSeconds.ToString();

            Trace.TraceInformation( "Timeout is: " + waitTimeoutInSeconds);
            this.process.Start();

            // Elapsed time is measured against the local clock from just after Start.
            var startTime = DateTime.Now;

            while( !this.process.WaitForExit(100) )
            {
                // Breaking out here leads to the kill and throw below, since the loop also ends on
                // a normal exit.
                if (cancellationToken.IsCancellationRequested)
                    break;

                // InfiniteTimeSpan switches the timeout check off, so only exit or cancellation
                // ends the loop.
                if (this.waitTimeout != TimeSpanTimeout.InfiniteTimeSpan)
                {
                    // With a 30 s timeout, the first poll after 30 s has passed kills the process,
                    // so it ends at about 30.1 s at most.
                    if( DateTime.Now - startTime > this.waitTimeout)
                    {
                        Trace.TraceInformation("Process '{0}' Time out", this.process.Id);
                        this.process.Kill();
                        throw new TimeoutException();
                    }
                }
            }

            // Cancellation is checked again here because the loop may have ended either through
            // the break or through a normal exit.
            if (cancellationToken.IsCancellationRequested)
            {
                Trace.TraceInformation("Process '{0}' Cancel", this.process.Id);
                this.process.Kill();
                cancellationToken.ThrowIfCancellationRequested();
            }
            

            return new WorkflowComponentExecutionResult
            {
                Status = this.process.ExitCode == 0 ? WorkflowComponentStatus.Completed : WorkflowComponentStatus.Failed
            };
        }
    }
}
