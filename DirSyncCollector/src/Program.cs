/*
 * Runs one collection pass for either Active Directory or Group Policy data, choosing between a
 * single scope item scan and a whole-container workflow by whether a scope item id is given. The
 * factory picks the variant by comparing the audit system id with two registration ids, and
 * returns null for any other id. The chosen manager is registered with a tracing execution
 * manager. On the scope item path, connection factories are set up first and the run goes through
 * a connection manager. Any failure is traced and ends the process with exit code 1.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Workflow.Common;

public sealed class ExecutionManagerFactory
{
    public static IExecutionManager CreateWorkflowManager(CommonCommandLineArguments commandLine)
    {
        ScopeItemWorkflowExecutionManager scopeItemManager = null;
        // Left at its default value and passed unchanged to the Group Policy scope item workflow.
        DataCollectionType dataCollectionType = default(DataCollectionType);
        if (commandLine.AuditSystemId.Equals(EventSources.ActiveDirectoryRegistrationId))
        {
            scopeItemManager = new DirSyncScopeItemWorkflow(commandLine.ContainerId, commandLine.ScopeItemId, commandLine.ErrorFileName);                        
        }                    
        else if (commandLine.AuditSystemId.Equals(EventSources.GroupPolicyRegistrationId))
        {
            scopeItemManager = new GpDirSyncScopeItemWorkflow(commandLine.ContainerId, commandLine.ScopeItemId, dataCollectionType, commandLine.ErrorFileName);
        }
        else
        {
            // Only a warning is traced, so the method returns null to the caller.
            Trace.TraceWarning("DirSyncCollectorContainerWorkflow.CreateExecutionManager() Failed to recognize declared system id.");
        }
        return scopeItemManager;
    }
    
    public static IExecutionManager CreateContainerWorkflow(CommonCommandLineArguments commandLine)
    {
        StatusContainerWokflow childManager = null;
        TimeSpan containerGroupIdleTimeout;

        // Must run before either workflow is built, since its out value is the idle timeout passed
        // to both constructors.
        ADCRModuleSettingsManager.ApplyContainerThreadingSettings(commandLine.ContainerId, commandLine.AuditSystemId, 
            out containerGroupIdleTimeout);

        if (commandLine.AuditSystemId.Equals(EventSources.ActiveDirectoryRegistrationId))
        {
            childManager = new DirSyncContainerWorkflow(commandLine.ContainerId, System.AppDomain.CurrentDomain.FriendlyName, 
                containerGroupIdleTimeout);                        
        }
        else if (commandLine.AuditSystemId.Equals(EventSources.GroupPolicyRegistrationId))
        {
            childManager = new GpDirSyncContainerWorkflow(commandLine.ContainerId, System.AppDomain.CurrentDomain.FriendlyName,
                containerGroupIdleTimeout);
        }
        else
        {
            Trace.TraceWarning("DirSyncCollectorContainerWorkflow.CreateContainerWorkflow() Failed to recognize declared system id.");
        }

        return childManager;
    }
}

internal sealed class ProgramEntry
{
    private static void Main(string[] args)
    {
        TracingExecutionManager traceExecutionManager = null;

        try
        {
            // Caps the pool at 10 worker and 10 completion-port threads. Setting the maximum first
            // keeps the minimum of 5 below it.
            ThreadPool.SetMaxThreads(10, 10);
            ThreadPool.SetMinThreads(5, 5);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

            CommonCommandLineArguments commandLine;

            // A parse failure becomes an exception, which the outer catch traces before exiting
            // with 1.
            if (!CommonCommandLineArgumentsParser.TryParse(args, out commandLine))
                throw new Exception("Unable to parse command line");

            traceExecutionManager = new TracingExecutionManager(args, commandLine.AuditSystemId,
               commandLine.ContainerId, commandLine.ScopeItemId, commandLine.ScopeItemName, null);

            Guid containerId = commandLine.ContainerId;
            Guid auditSystemId = commandLine.AuditSystemId;
            InitializationManager.InitializeOmitListManager(containerId, auditSystemId);
            
            // A non-empty scope item id selects a single item scan, and Guid.Empty selects the
            // container workflow.
            if (commandLine.ScopeItemId != Guid.Empty)
            {
                CommonCommandLineArguments arguments = commandLine;

                IExecutionManager scopeItemManager = ExecutionManagerFactory.CreateWorkflowManager(arguments);

                traceExecutionManager.AddExecutionManager(scopeItemManager);

                // Runs after the scope item manager is registered and before the connection
                // manager is created, so the factories exist when Execute opens connections.
                InitializationManager.InitializeSingletonAdConnectionFactories(commandLine.ContainerId, commandLine.AuditSystemId, 
                    commandLine.ScopeItemId, true);

                ConnectionExecutionManager connectionManager = new ConnectionExecutionManager(commandLine.ScopeItemName, traceExecutionManager);
                
                try
                {
                    connectionManager.Execute();
                }
                catch (Exception e)
                {
                    // The failure status is written only when the error file already exists. The
                    // rethrow then lets the outer catch trace the error and exit with 1.
                    if (File.Exists(commandLine.ErrorFileName))
                    {
                        string message = "DirSyncCollector item scan failed. ItemName: " 
                            + commandLine.ScopeItemName + ". Message: " + e.Message;

                        new IpcWorkflowResultStatusClient(commandLine.ErrorFileName)
                            .SetStatus(WorkflowComponentStatus.Failure, message);
                    }
                    throw;
                }
                finally
                {
                    // Disposes the connection manager whether Execute succeeded or threw.
                    connectionManager.Dispose();
                }
            }
            else
            {
                IExecutionManager containerManager = ExecutionManagerFactory.CreateContainerWorkflow(commandLine);

                traceExecutionManager.AddExecutionManager(containerManager);

                traceExecutionManager.Execute();
            }
        }
        catch (Exception exception)
        {
            Trace.TraceError("DirSyncCollector execution failed. Error: " + exception.ToString());

            // Only failures reach this call. A normal return from Main ends the process with exit
            // code 0.
            Environment.Exit(1);
        }
    }
    
    private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {                
        System.Diagnostics.Trace.TraceError(@"DirSyncCollector unhandled exception: {0}", args);
        // Ends the process with exit code 1, the same code Main's catch uses for failures.
        System.Environment.Exit(1);
    }
}
