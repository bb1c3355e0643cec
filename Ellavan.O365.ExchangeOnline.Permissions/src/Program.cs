/*
 * Entry point that parses the command line and runs one of two workflows for a container. An empty
 * scope item id selects the container-wide workflow. Any other id runs the executor for that
 * single item, which also gets the error file name. In both branches tracing is set up before the
 * arguments are traced.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.Settings;
using Ellavan.O365.ExchangeReportingLibrary;
using Ellavan.O365.ExchangeReportingLibrary.Helpers;
using System;

sealed class Program
{
    /// <summary>
    /// Entry point module.
    /// </summary>
    /// <param name="args">Command line arguments.</param>
    static void Main(string[] args)
    {
        ServicePointManager.ServicePointManagerHelper.SetSecurityProtocolTls12();
        ExchangeOnlinePermissionsArguments arguments;
        // If parsing fails, the process exits with code 1, so the later code never reads an
        // unparsed arguments value.
        if (!ExchangeOnlinePermissionsArgumentParser.TryParseArguments(args, out arguments))
            Environment.Exit(1);

        if (arguments.ScopeItemId == Guid.Empty)
        {
            ExchangeOnlineTraceHelper.InitContainerTracing(arguments.ContainerId, null);
            ArgumentsTraceHelper.TraceArguments(args);

            TimeSpan avgResultItemProcessingTime;
            // The average per-item processing time is read from the container's settings and
            // passed on to the workflow below.
            ExchangeOnlineModuleSettingsManager.ApplyContainerThreadingSettings(arguments.ContainerId, out avgResultItemProcessingTime);
            var workflow = new StateInTimeContainerWorkflow(
                arguments.ContainerId, arguments.ExecutionMode, avgResultItemProcessingTime);
            workflow.Execute();
        }
        else
        {
            ExchangeOnlineTraceHelper.InitItemTracing(arguments.ContainerId, arguments.ScopeItemId, null);
            ArgumentsTraceHelper.TraceArguments(args);

            var executor = new StateInTimeWorkflowExecutor(arguments.ContainerId, arguments.ScopeItemId, arguments.ErrorFileName, arguments.ExecutionMode);
            executor.Execute();
        }
    }
}
