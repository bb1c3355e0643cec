/*
 * Entry point of the analyzer process: it parses the command line, then runs either a single scope
 * item or a whole container, depending on whether a scope item id was given. With a scope item id
 * it initialises settings and singletons and builds the scope item execution manager. It attaches
 * that manager under a tracing execution manager and runs it through a connection execution
 * manager. Without one it applies container threading settings and runs the workflow chosen by
 * ContainerWorkflowFactory. For container runs a named single-instance lock is taken and disposed
 * in Main's finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Tracing;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.Configurations;

internal sealed class Program
{
    /// <summary>
    /// Set only by SummaryCollectionCheck for container runs; stays null for scope item runs.
    /// </summary>
    private static SingleInstance _applicationMutex;

    private static void Main(string[] args)
    {
        try
        {
            #region Initialization
            // Registered first, so exceptions raised during parsing or on other threads are traced
            // too.
            AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;

            AnalyzerArguments analyzerArgs;

            // Parse command-line arguments
            if (!AnalyzerArgumentsParser.TryParse(args, out analyzerArgs))
            {
                // Caught below, traced, and turned into exit code 1.
                throw new Exception("Unable to parse command line arguments");
            }
            #endregion Initialization

            #region SummaryCollection
            // A RealTime container run exits with code 0 when another process already holds the
            // summary lock for this container and system. For other collection types the lock is
            // still attempted, and the run continues even if the lock is held.
            if (SummaryCollectionCheck(analyzerArgs) &&
                analyzerArgs.DataCollectionType == DataCollectionType.RealTime)
            {
                Environment.Exit(0);
            }
            #endregion SummaryCollection

            TakeAction(analyzerArgs, args);
        }
        catch (Exception ex)
        {
            Trace.TraceError("Exception: " + ex.ToString());

            Environment.Exit(1);
        }
        finally
        {
            if (_applicationMutex != null)
            {
                _applicationMutex.Dispose();
            }
        }
    }


    private static void TakeAction(AnalyzerArguments analyzerArgs, string[] args)
    {
        // Setup tracing
        TracingExecutionManager executionManager = new TracingExecutionManager(
            args: args,
            auditSystem: analyzerArgs.AuditSystemId,
            container: analyzerArgs.ContainerId,
            scopeItem: analyzerArgs.ScopeItemId,
            scopeItemName: analyzerArgs.ScopeItemName);

        InitializationManager.InitializeOmitListManager(analyzerArgs.ContainerId, analyzerArgs.AuditSystemId);

        // A non-empty scope item id selects a single scope item run; Guid.Empty selects the
        // container run.
        if (analyzerArgs.ScopeItemId != Guid.Empty)
        {
            InitializationManager.InitializeServiceAccountSettings(analyzerArgs.ContainerId, analyzerArgs.AuditSystemId, analyzerArgs.ScopeItemId);

            ////Setup thread pool size
            ThreadPool.SetMaxThreads(10, 10);
            // Together with the line above, this limits the pool to 10 worker and 10
            // completion-port threads and keeps 5 of each ready.
            ThreadPool.SetMinThreads(5, 5);

            InitializeSingletonEntities(analyzerArgs);

            // Create an ExecutionManager to process this scope item
            IExecutionManager scopeExecutionManager = new ExecutionManagerFactory().CreateExecutionManager(analyzerArgs);

            // Attach the scope item execution manager to the parent
            executionManager.AddExecutionManager(scopeExecutionManager);

            // Service Account Calculation
            InitializationManager.InitializeSingletonAdConnectionFactories(analyzerArgs.ContainerId, analyzerArgs.AuditSystemId, analyzerArgs.ScopeItemId, true);
            // In this branch only the connection manager is executed; the tracing manager, which
            // now holds the scope item manager, is handed to it rather than executed directly.
            ConnectionExecutionManager connectionenecutionmanager = new ConnectionExecutionManager(analyzerArgs.ScopeItemName, executionManager);

            try
            {
                try
                {
                    connectionenecutionmanager.Execute();
                }
                catch (Exception ex)
                {
                    // The status is written only if the error file already exists, and the
                    // exception is rethrown either way, so Main traces it and exits with code 1.
                    if (File.Exists(analyzerArgs.ErrorFileName))
                    {// Generate  message in case of service account error.
                        string servicerrormessage = "Error connecting domain " + analyzerArgs.ScopeItemName + " " + ex.Message;
                        (new IpcWorkflowResultStatusClient(analyzerArgs.ErrorFileName)).SetStatus(WorkflowComponentStatus.Error, servicerrormessage);
                    }
                    throw;
                }
                finally
                {
                    // PowerShell session connections are released whether or not execution failed,
                    // before the outer finally disposes the connection manager.
                    Singleton<AALValidPowerShellSessionCreator>.Instance.ReleaseAllConnections();
                }
            }
            finally
            {
                connectionenecutionmanager.Dispose();
            }
        }
        else
        {
            #region Registry.Settings
            TimeSpan managedTimeout;
            // Besides applying threading settings, this yields the managed timeout that the
            // container workflow is built with.
            ADCRModuleSettingsManager.ApplyContainerThreadingSettings(analyzerArgs.ContainerId, analyzerArgs.AuditSystemId, out managedTimeout);
            #endregion Registry.Settings

            // Throws ArgumentException for an unknown audited system id, which Main reports as
            // exit code 1.
            IExecutionManager containerExecutionManager = ContainerWorkflowFactory.CreateContainerWorkflow(analyzerArgs, managedTimeout);

            // Attach the container execution manager to the parent
            executionManager.AddExecutionManager(containerExecutionManager);

            // Execute
            executionManager.Execute();
        }
    }


    private static void InitializeSingletonEntities(AnalyzerArguments analyzerArgs)
    {
        Singleton<AdminAuditLogSettingsManager>.Instance.Initialize(analyzerArgs.ScopeItemName);
        Singleton<RegistryKeysManager>.Instance.InitializeMORegistryNode(analyzerArgs.ScopeItemName);
        Singleton<SuperSettings>.Instance.Initialize(analyzerArgs.ScopeItemName, analyzerArgs.DataCollectionType);

        TraceMonitoredServerRegistryKeys(analyzerArgs.ScopeItemName);
    }


    /// <summary>
    /// Failures while tracing registry nodes are logged as warnings and do not stop the run; the
    /// initialisation call before the try has no such protection.
    /// </summary>
    private static void TraceMonitoredServerRegistryKeys(string scopeItemName)
    {
        Singleton<RegistryKeysManager>.Instance.InitializeMORegistryNode(scopeItemName);

        try
        {
            Trace.TraceInformation("MO {0}", scopeItemName);

            RegistryTracer.TraceRegistryNodes();
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("Exception: {0}", ex);
        }
    }

    /// <summary>
    /// Traces the sender and the exception, then whether the runtime is terminating; the outcome
    /// itself is not changed.
    /// </summary>
    private static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        Trace.TraceError("Sender: " + sender.ToString() + Environment.NewLine + e.ExceptionObject.ToString());
        Trace.TraceInformation(e.IsTerminating.ToString());
    }

    /// <summary>
    /// Returns true only when a container run finds the summary lock already held; scope item runs
    /// never touch the lock.
    /// </summary>
    private static bool SummaryCollectionCheck(AnalyzerArguments analyzerArgs)
    {
        if (analyzerArgs.ScopeItemId != Guid.Empty)
            return false;

        try
        {
            // The name joins container id and audited system id, so runs for different containers
            // or systems take different locks.
            _applicationMutex = new SingleInstance(String.Format(@"SummaryAnalyze_{0}_{1}", analyzerArgs.ContainerId, analyzerArgs.AuditSystemId));
            // A zero wait is passed; a lock that is already held shows up as
            // OperationAlreadyExecutingException, which is turned into true.
            _applicationMutex.MakeSingleInstance(TimeSpan.Zero);
        }
        catch (OperationAlreadyExecutingException)
        {
            return true;
        }

        return false;
    }
}
