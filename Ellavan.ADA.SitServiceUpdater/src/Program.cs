/*
 * Runs an update job as a console process: it parses the command line, wraps the work in a tracing
 * execution manager and sets up the omit list for the container and audit system. A non-empty
 * scope item id runs one scope item; otherwise the whole container workflow runs with a sleep
 * interval read from container settings. Any failure is traced and ends the process with exit code
 * 1.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.SitServiceWorkflow;
using Ellavan.ADA.Workflow.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

class Program
{
    static void Main(string[] args)
    {
        TracingExecutionManager taskManager = null;
        try
        {
            // Caps the thread pool at 10 worker and 10 completion-port threads and keeps at least
            // 5 of each ready.
            ThreadPool.SetMaxThreads(10, 10);
            ThreadPool.SetMinThreads(5, 5);

            // Exceptions thrown on other threads skip the catch below, so this handler makes them
            // end the process with code 1 as well.
            AppDomain.CurrentDomain.UnhandledException += HandleMainUnhandledException;
            CommonCommandLineArguments commonArgs;
            if (!CommonCommandLineArgumentsParser.TryParse(args, out commonArgs))
                throw new Exception("In incorrect command line");

            taskManager = new TracingExecutionManager(args, commonArgs.AuditSystemId, commonArgs.ContainerId,
                commonArgs.ScopeItemId, commonArgs.ScopeItemName, null);

            InitializationManager.InitializeOmitListManager(commonArgs.ContainerId, commonArgs.AuditSystemId);

            // Guid.Empty means no scope item was given, so the else branch runs the container.
            if (commonArgs.ScopeItemId != Guid.Empty)
            {
                var scopeItemManager = new SitServiceUpdaterScopeItemExecutionManager(commonArgs.ContainerId,
                    commonArgs.ScopeItemId, commonArgs.ErrorFileName);
                taskManager.AddExecutionManager(scopeItemManager);
                try
                {
                    taskManager.Execute();
                }
                catch (Exception e)
                {
                    // The stopped status is written only when the error file already exists;
                    // either way the exception is rethrown so the outer catch exits with code 1.
                    if (File.Exists(commonArgs.ErrorFileName))
                    {
                        string errorMessage = "Failed to populate with user activity data for managed object " + commonArgs.ScopeItemName + ". Error details: " + e.Message;
                        new Ellavan.Auditing.Workflow.IpcWorkflowResultStatusClient(commonArgs.ErrorFileName).SetStatus(Ellavan.Auditing.Workflow.WorkflowComponentStatus.Stopped, errorMessage);
                    }
                    throw;
                }
            }
            else
            {
                TimeSpan sleepTime;
                // Applies the container's threading settings and returns the sleep interval passed
                // to the container workflow.
                ADCRModuleSettingsManager.ApplyContainerThreadingSettings(commonArgs.ContainerId,
                    commonArgs.AuditSystemId, out sleepTime);
                var containerManager = new SitServiceUpdaterContainerWorkflow(commonArgs.ContainerId,
                    "--console", sleepTime);
                taskManager.AddExecutionManager(containerManager);
                taskManager.Execute();
            }
        }
        catch (Exception ex)
        {
            // This is traced at information level, not as an error.
            Trace.TraceInformation("Error: " + ex.Message +
                Environment.NewLine + ex.StackTrace + Environment.NewLine);
            Environment.Exit(1);
        }
    }

    private static void HandleMainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        System.Diagnostics.Trace.TraceError("Unhandled exception has occurred.", e);
        Environment.Exit(1);
    }
}
