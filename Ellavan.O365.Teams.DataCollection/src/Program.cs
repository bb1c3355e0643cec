/*
 * Parses the command line and passes a callback to the auditing entry point. A non-empty scope
 * item id runs the scope-item workflow with the validation flag, and an empty one runs the
 * container workflow with the timeout from the threading settings.
 */
using System;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.Settings;

internal sealed class Program
{
    private static void Main(string[] args)
    {
        bool isValidate = false;

        Ellavan.Common.Services.ServicePointManager.ServicePointManagerHelper.SetSecurityProtocolTls12();

        // Read from the raw args before the callback, which captures it; only the scope-item
        // branch uses it.
        isValidate = TeamsValidationCmdLineParameters.IsValidate(args);

        new Ellavan.Auditing.Services.EntryPoint().Run(TeamsValidationCmdLineParameters.GetStandardArguments(args), arguments =>
        {
            // если есть item, значит коллекция для scope item
            // иначе всего container
            if (arguments.ScopeItemId != Guid.Empty)
            {
                // A looked-up label goes to item tracing only in validation mode, otherwise null.
                AzureAdTraceHelper.InitItemTracing(arguments.ContainerId, arguments.ScopeItemId, isValidate ? StringLookup.bo(2011056947) : null);

                Ellavan.Common.Services.ArgumentsTraceHelper.TraceArguments(args);
                new Ellavan.O365.AzureAd.Workflow.MsTeamsDataCollectionScopeItemWorkflow(arguments.ContainerId
                    , arguments.ScopeItemId
                    , isValidate)
                    .Execute();
            }
            else
            {
                AzureAdTraceHelper.InitContainerTracing(arguments.ContainerId, null);

                Ellavan.Common.Services.ArgumentsTraceHelper.TraceArguments(args);

                TimeSpan timeout;
                // Fills the timeout passed to the container workflow.
                AzureModuleSettingsManager.ApplyContainerThreadingSettings(out timeout);

                new Ellavan.O365.AzureAd.Workflow.MsTeamsDataCollectionContainerWorkflow(arguments.ContainerId
                    , timeout)
                    .Execute();
            }
        });
    }
}
