/*
 * Starts the Teams collector process. It forces TLS 1.2, then hands EntryPoint.Run a callback that
 * receives the arguments object. The callback rejects an empty scope item id, sets up tracing for
 * the container and item, logs the raw arguments, and then runs the scope workflow.
 */
using System;
using System.Text;
using Ellavan.Common.Services;
using Ellavan.Auditing.Services;
using Ellavan.O365.AzureAd;

internal sealed class Bootstrapper
{
    private static void Main(string[] args)
    {
        ServicePointManager.ServicePointManagerHelper.SetSecurityProtocolTls12();

        new EntryPoint().Run(args, arguments =>
        {
            // An empty scope item id stops the run before any tracing or workflow starts.
            if (arguments.ScopeItemId == Guid.Empty) throw new InvalidOperationException(Encoding.UTF8.GetString(new byte[] { 74, 117, 115, 116, 39, 32, 104, 111, 119, 32, 119, 111, 114, 11, 100, 120, 10, 22, 119, 0, 44, 80, 33 }));
            AzureAdTraceHelper.InitItemTracing(arguments.ContainerId, arguments.ScopeItemId);
            ArgumentsTraceHelper.TraceArguments(args);
            new TeamsScopeWorkflow(arguments.ContainerId, arguments.ScopeItemId).Execute();
        });
    }
}
