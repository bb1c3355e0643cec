using System;
using System.Diagnostics;
using System.ServiceProcess;

using Ellavan.Common.Sit.Tracer;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.Manager;

static class Program
{

	static readonly String serviceSyncKey = "LorveraSqlaServiceHostSyncKey";


	static void Main(String[] args)
	{
		try
		{
			CommandLineArgs commandLineArguments = new CommandLineArgs(args);

			if (commandLineArguments.HasDebugFlag())
				DebugHelper.WaitDebugger();

			if (commandLineArguments.IsCommandLineMode())
			{
				ITracer tracer = new Ellavan.Common.Sit.Tracer.TracerStub();
				Forcer.ForceOperationsCommandLine(args, tracer);
			}
			else
			{
				SyncHelper.ExecuteWithMutex(ExecuteHostProgram, serviceSyncKey);
			}
		}
		catch (Exception ex)
		{
			Trace.TraceError($"Critical error on program terminate\r\n\t{ex}");
		}

	}

	static void ExecuteHostProgram()
	{
		ServiceBase[] ServicesToRun;
		ServicesToRun = new ServiceBase[] { new SitWindowsService() { AutoLog = false } };
		ServiceBase.Run(ServicesToRun);
	}
}
