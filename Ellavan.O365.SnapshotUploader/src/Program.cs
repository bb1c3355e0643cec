/*
 * Parses the command line and runs one of two snapshot-upload workflows, chosen by matching the
 * workload id against two fixed GUIDs. Each runner first sets up tracing for the container, traces
 * the raw arguments and applies threading settings, and only then executes its workflow. Any
 * failure ends the process with exit code 1.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.Settings;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.Settings;

internal sealed class Program
{
	private static readonly Guid AzureAdWorkloadId = new Guid("3b7fe85f-cdb0-4004-acef-c05f8036c49b");

	private static readonly Guid ExchangeOnlineWorkloadId = new Guid("599052be-ebda-469f-a842-d3d64aeb294d");

	private static void Main(string[] args)
	{
		// Registered before parsing so that an exception thrown outside the runners' try blocks is
		// still traced and turned into exit code 1.
		AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
		if (!CommandLine.TryParse(args, out var item))
		{
			Environment.Exit(1);
		}
		// If the id matches neither GUID, Main returns without doing any work or reporting an
		// error.
		if (AzureAdWorkloadId == item.GetWorkloadId())
		{
			RunAzureAd(item);
		}
		else if (ExchangeOnlineWorkloadId == item.GetWorkloadId())
		{
			RunExchangeOnline(item);
		}
	}

	private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		Trace.TraceError("Unhandled exception in Container workload: {0}", new object[1] { e.ExceptionObject });
		Environment.Exit(1);
	}

	private static void RunExchangeOnline(CommandLine context)
	{
		try
		{
			Guid containerId = context.GetContainerId();
			Guid guid = context.GetWorkloadId();
			string tracePrefix = guid.ToString();
			ExchangeOnlineTraceHelper.InitContainerTracing(containerId, tracePrefix);
			string[] args = context.GetArgs();
			ArgumentsTraceHelper.TraceArguments(args);
			// Unlike the Azure AD runner, this settings call takes the container id; the out
			// result is discarded.
			ExchangeOnlineModuleSettingsManager.ApplyContainerThreadingSettings(context.GetContainerId(), out _);
			new Ellavan.O365.ExchangeOnline.Workflow.ExecutionManagers.SnapshotUploaderContainerWorkflow(context.GetContainerId()).Execute();
		}
		catch (Exception ex)
		{
			// The full exception is traced before exiting.
			Trace.TraceError("Container: exited with exception: {0}.", new object[1] { ex });
			Environment.Exit(1);
		}
	}

	private static void RunAzureAd(CommandLine context)
	{
		try
		{
			Guid containerId = context.GetContainerId();
			Guid guid = context.GetWorkloadId();
			string tracePrefix = guid.ToString();
			AzureAdTraceHelper.InitContainerTracing(containerId, tracePrefix);
			string[] args = context.GetArgs();
			ArgumentsTraceHelper.TraceArguments(args);
			AzureModuleSettingsManager.ApplyContainerThreadingSettings(out _);
			new Ellavan.O365.AzureAd.Workflow.SnapshotUploaderContainerWorkflow(context.GetContainerId()).Execute();
		}
		catch (Exception ex)
		{
			Trace.TraceError("Container: exited with exception: {0}.", new object[1] { ex });
			Environment.Exit(1);
		}
	}
}
