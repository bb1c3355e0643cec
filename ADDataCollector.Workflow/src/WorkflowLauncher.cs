/*
 * Starts an initial data-collection run for one audited system, chosen from parsed command-line
 * arguments. A zero scope item id runs a container-wide workflow, and any other id runs a workflow
 * for that single scope item through a connection manager. In both cases the selected workflow is
 * registered with a shared tracing execution manager, which is built first from the same
 * arguments. Failures from parsing, setup or execution reach one outer handler, which traces the
 * error and ends the process with exit code 1.
 */
#define TRACE
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.Exchange.Workflow;
using Ellavan.ADA.GroupPolicy;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Workflow;

public sealed class WorkflowLauncher
{
	private static void Main(string[] args)
	{
		TracingExecutionManager tracingExecutionManager = null;
		ScopeItemWorkflowExecutionManager scopeItemWorkflowExecutionManager = null;
		try
		{
			// Waits ten seconds before any setup, including before the unhandled-exception handler
			// is attached below.
			Thread.Sleep(10000);
			ThreadPool.SetMaxThreads(10, 10);
			ThreadPool.SetMinThreads(5, 5);
			AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;
			CommonCommandLineArguments commonCommandLineArguments;
			// A parsing failure is turned into an exception so that it takes the same
			// trace-and-exit path as every other failure.
			if (!CommonCommandLineArgumentsParser.TryParse(args, out commonCommandLineArguments))
			{
				throw new Exception("Invalid command line arguments.");
			}
			tracingExecutionManager = new TracingExecutionManager(args, commonCommandLineArguments.AuditSystemId, commonCommandLineArguments.ContainerId, commonCommandLineArguments.ScopeItemId, commonCommandLineArguments.ScopeItemName, null);
			// Runs in both modes, before the branch on the scope item id.
			InitializationManager.InitializeOmitListManager(commonCommandLineArguments.ContainerId, commonCommandLineArguments.AuditSystemId);
			// Guid.Empty means no single scope item was given, so the else branch runs the
			// container workflow instead.
			if (commonCommandLineArguments.ScopeItemId != Guid.Empty)
			{
				InitializationManager.InitializeServiceAccountSettings(commonCommandLineArguments.ContainerId, commonCommandLineArguments.AuditSystemId, commonCommandLineArguments.ScopeItemId);
				InitializeScopeItem(commonCommandLineArguments.ScopeItemName);
				scopeItemWorkflowExecutionManager = null;
				// The audited system id decides which scope-item workflow is built, and the error
				// file name passed here is also where a failure status is written below.
				if (commonCommandLineArguments.AuditSystemId == ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid)
				{
					scopeItemWorkflowExecutionManager = new AdInitialScopeItemWorkflow(commonCommandLineArguments.ContainerId, commonCommandLineArguments.ScopeItemId, commonCommandLineArguments.ErrorFileName);
				}
				if (commonCommandLineArguments.AuditSystemId == GroupPolicySettings.GroupPolicyAuditedSystemGuid)
				{
					scopeItemWorkflowExecutionManager = new GpDirSyncInitialScopeItemWorkflow(commonCommandLineArguments.ContainerId, commonCommandLineArguments.ScopeItemId, DataCollectionType.Initial, commonCommandLineArguments.ErrorFileName);
				}
				if (commonCommandLineArguments.AuditSystemId == ExchangeSettings.ExchangAuditedSystemGuid)
				{
					scopeItemWorkflowExecutionManager = new ExchangeInitialScopeItemWorkflow(commonCommandLineArguments.ContainerId, commonCommandLineArguments.ScopeItemId, commonCommandLineArguments.ErrorFileName);
				}
				tracingExecutionManager.AddExecutionManager(scopeItemWorkflowExecutionManager);
				ScopeProcessInitializer.InitializeAdConnection(commonCommandLineArguments.ContainerId, commonCommandLineArguments.AuditSystemId, commonCommandLineArguments.ScopeItemId);
				// In this mode the tracing manager is not executed directly; instead it is handed
				// to the connection manager along with the scope item name.
				ConnectionExecutionManager connectionExecutionManager = new ConnectionExecutionManager(commonCommandLineArguments.ScopeItemName, tracingExecutionManager);
				try
				{
					connectionExecutionManager.Execute();
				}
				catch (Exception ex)
				{
					// A Failed status is written only when the error file already exists, and the
					// exception is then rethrown so the outer handler still traces it and exits
					// with code 1.
					if (File.Exists(commonCommandLineArguments.ErrorFileName))
					{
						string status = "Initial Data Collection for scope item '" + commonCommandLineArguments.ScopeItemName + "'  has been finished with error. Exception: " + ex.Message;
						new IpcWorkflowResultStatusClient(commonCommandLineArguments.ErrorFileName).SetStatus(WorkflowComponentStatus.Failed, status);
					}
					throw;
				}
				finally
				{
					((IDisposable)connectionExecutionManager)?.Dispose();
				}
			}
			else
			{
				TimeSpan containerThreadingSettings;
				// Fills containerThreadingSettings, which each container workflow below receives
				// as its third argument.
				ADCRModuleSettingsManager.ApplyContainerThreadingSettings(commonCommandLineArguments.ContainerId, commonCommandLineArguments.AuditSystemId, out containerThreadingSettings);
				ContainerWorkflowExecutionManager containerWorkflowExecutionManager = null;
				if (commonCommandLineArguments.AuditSystemId == ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid)
				{
					containerWorkflowExecutionManager = new AdInitialContainerWorkflow(commonCommandLineArguments.ContainerId, "Data collection has been initiated", containerThreadingSettings);
				}
				if (commonCommandLineArguments.AuditSystemId == GroupPolicySettings.GroupPolicyAuditedSystemGuid)
				{
					containerWorkflowExecutionManager = new GpInitialContainerWorkflow(commonCommandLineArguments.ContainerId, StringResources.ci(2147000096), containerThreadingSettings);
				}
				if (commonCommandLineArguments.AuditSystemId == ExchangeSettings.ExchangAuditedSystemGuid)
				{
					// The Exchange container reads its audited system id from the subsystem text.
					containerWorkflowExecutionManager = new ExchangeInitialContainerWorkflow(commonCommandLineArguments.ContainerId, ExchangeSettings.ExchangAuditedSystemGuid.ToString(), containerThreadingSettings);
				}
				tracingExecutionManager.AddExecutionManager(containerWorkflowExecutionManager);
				tracingExecutionManager?.Execute();
			}
		}
		catch (Exception ex)
		{
			// Every exception caught here ends the process with exit code 1, while returning
			// normally from Main gives exit code 0.
			Trace.TraceError("Initial Data Collection finished with error:" + ex);
			Environment.Exit(1);
		}
	}

	private static void InitializeScopeItem(string scopeItemName)
	{
		ScopeProcessInitializer.Initialize(scopeItemName);
	}

	/// <summary>
	/// Only traces the sender, the exception and whether the runtime is terminating; it does not
	/// stop a terminating exception from ending the process.
	/// </summary>
	private static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		string message = "Unhandled exception was thrown by sender " + sender.ToString() + Environment.NewLine + e.ExceptionObject.ToString();
		Trace.TraceError(message);
		Trace.TraceInformation(e.IsTerminating.ToString());
	}
}
