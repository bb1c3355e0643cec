using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;


namespace Ellavan.Powershell
{
    /// <summary>
    /// Powershell Command class for execute powersehll commands in particular runspace
    /// </summary>
    public class PowershellCommand : IPowershellCommand
    {
        private readonly Runspace _runspace;
        private int _retryCount = 3;
        private int _retryPause = 60;
        private int _retryPauseDelta = 30;

        public PowershellCommand(Runspace runspace, int retrCnt, int retrPause, int retyrPDelta)
        {
            _runspace = runspace;
            _retryCount = retrCnt;
            _retryPause = retrPause;
            _retryPauseDelta = retyrPDelta;
        }

        /// <summary>
        /// Execute the specifed command
        /// </summary>
        /// <param name="command">The powershell command to execute</param>
        public Collection<PSObject> Execute(string command)
        {
            Collection<PSObject> result;
            // The using block disposes the pipeline even if every retry throws.
            using (var pipeline = _runspace.CreatePipeline())
            {
                pipeline.Commands.AddScript(command);
                result = InvokePipelineWithRetry(pipeline);

            }
            return result;
        }

        /// <summary>
        /// Execute the specifed script and command
        /// </summary>
        /// <param name="script">The script to execute</param>
        /// <param name="command">The powershell command to execute</param>
        public Collection<PSObject> Execute(string script, string command)
        {
            Collection<PSObject> result;
            using (var pipeline = _runspace.CreatePipeline())
            {
                pipeline.Commands.AddScript(script);
                pipeline.Commands.Add(command);
                result = InvokePipelineWithRetry(pipeline);
            }
            return result;
        }

        /// <summary>
        /// Executes the specifed script with data
        /// </summary>
        /// <param name="script"></param>
        /// <param name="commands"></param>
        public Collection<PSObject> Execute(string script, IEnumerable<string> commands)
        {
            using (var pipeline = _runspace.CreatePipeline())
            {
                pipeline.Commands.AddScript(script);
                foreach (var command in commands)
                {
                    pipeline.Commands.Add(command);
                }
                return InvokePipelineWithRetry(pipeline);
            }
        }

        private Collection<PSObject> InvokePipeline(Pipeline pipeline)
        {
            Collection<PSObject> output = pipeline.Invoke();
            pipeline.Dispose();
            return output;
        }

        /// <summary>
        /// Makes up to _retryCount attempts. The pause grows by _retryPauseDelta after each
        /// failure, so the defaults sleep 60 s and then 90 s before the last try. The final failure
        /// is rethrown. A retry count of zero or less runs nothing and returns an empty collection.
        /// </summary>
        private Collection<PSObject> InvokePipelineWithRetry(Pipeline pipeline)
        {
            int cpn;
            var retryPause = _retryPause;
            var success = false;
            var result = new Collection<PSObject>();


            for (cpn = 1; cpn <= _retryCount && !success; ++cpn)
            {
                try
                {
                    result = InvokePipeline(cpn == 1 ? pipeline : CopyPipeline(pipeline));
                    success = true;
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Pipeline invocation failed on try #{0}: {1}", cpn.ToString(), ex.ToString());
                    if (cpn == _retryCount)
                        throw;    //no more retries

                    Trace.TraceInformation("Sleeping for " + retryPause.ToString());
                    // The pause values are in seconds and are converted to milliseconds here.
                    Thread.Sleep(retryPause * 1000);
                    retryPause += _retryPauseDelta;
                }
            }

            return result;
        }

        /// <summary>
        /// A pipeline can be invoked only once, so a retry runs a new pipeline on the same runspace
        /// with the same commands.
        /// </summary>
        private Pipeline CopyPipeline(Pipeline pipeline)
        {
            var copy = _runspace.CreatePipeline();
            foreach (var command in pipeline.Commands)
                copy.Commands.Add(command);
            return copy;
        }

        public virtual void Dispose()
        {
        }
    }
}
