/*
 * Entry point for the Azure AD reporter process. It parses the command line, sets up tracing, and
 * then runs one of four workflows, chosen by two things: whether a scope item id was given, and
 * whether this is an initial run. Workflows for a single scope item are disposed after they run.
 * Container workflows first get a threading TimeSpan from the settings manager. A failed parse, an
 * exception on the main thread, or an unhandled exception ends the process with exit code 1.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.Settings;
using Ellavan.O365.AzureAd.Workflow;
using System;
using System.Diagnostics;

internal sealed class ReporterProgram
{
    private static void Main(string[] args)
    {
        // This is registered before the try block, so unhandled exceptions that the catch below
        // never sees are still traced and exit with code 1.
        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ReporterProgram.CurrentDomain_UnhandledException);
        try
        {
            ServicePointManager.ServicePointManagerHelper.SetSecurityProtocolTls12();
            AzureAdReporterArguments arguments;
            // Parse failure exits at once, before tracing is set up.
            if (!AzureAdReporterArgumentsParser.TryParseArguments(args, out arguments))
                Environment.Exit(1);
            // Guid.Empty means no scope item was given, so the run covers the whole container.
            if (arguments.ScopeItemId != Guid.Empty)
            {
                if (arguments.InitialRun)
                {
                    Guid containerId = arguments.ContainerId;
                    Guid scopeItemId = arguments.ScopeItemId;
                    string initItemId = AzureAdTraceHelper.InitItemIds.InitItemId;
                    AzureAdTraceHelper.InitItemTracing(containerId, scopeItemId, initItemId);
                    ArgumentsTraceHelper.TraceArguments(args);
                    using (InitialScopeItemWorkflow scopeItemWorkflow = new InitialScopeItemWorkflow(arguments.ContainerId, arguments.ScopeItemId, arguments.ErrorFileName))
                        scopeItemWorkflow.Execute();
                }
                else
                {
                    // Summary runs pass null as the trace item id; initial runs pass InitItemId.
                    AzureAdTraceHelper.InitItemTracing(arguments.ContainerId, arguments.ScopeItemId, (string)null);
                    ArgumentsTraceHelper.TraceArguments(args);
                    // The using block disposes the workflow even when Execute throws.
                    using (SummaryScopeItemWorkflow scopeItemWorkflow = new SummaryScopeItemWorkflow(arguments.ContainerId, arguments.ScopeItemId, arguments.ErrorFileName))
                        scopeItemWorkflow.Execute();
                }
            }
            else
            {
                if (arguments.InitialRun)
                {
                    AzureAdTraceHelper.InitContainerTracing(arguments.ContainerId, AzureAdTraceHelper.InitItemIds.InitItemId);
                    ArgumentsTraceHelper.TraceArguments(args);
                    TimeSpan threadingSettings;
                    // The TimeSpan filled in here is passed to the container workflow, so this
                    // call must come first.
                    AzureModuleSettingsManager.ApplyContainerThreadingSettings(out threadingSettings);
                    new InitialContainerWorkflow(arguments.ContainerId, threadingSettings).Execute();
                }
                else
                {
                    AzureAdTraceHelper.InitContainerTracing(arguments.ContainerId, (string)null);
                    ArgumentsTraceHelper.TraceArguments(args);
                    TimeSpan threadingSettings;
                    AzureModuleSettingsManager.ApplyContainerThreadingSettings(out threadingSettings);
                    new SummaryContainerWorkflow(arguments.ContainerId, threadingSettings).Execute();
                }
            }
            // This line is reached only when the chosen workflow returns normally.
            Trace.TraceInformation("AzureAD processing done.");
        }
        catch (Exception ex)
        {
            // Exceptions on the main thread are logged here, and the process then ends with
            // exit code 1.
            Trace.TraceError("Program application failed with exception. Details '{0}'", (object)ex);
            Environment.Exit(1);
        }
    }

    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        Trace.TraceError("Unhandled exception occured. Details {0}", e.ExceptionObject);
        Environment.Exit(1);
    }
}
