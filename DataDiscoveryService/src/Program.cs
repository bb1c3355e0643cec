/*
 * Starts the data discovery services either under the Windows service control manager or as a
 * console debug run. Run takes the cached data sources and reads each one's core configuration to
 * set its log writer's trace level. It then builds a composite log writer over all of them and
 * routes unhandled exceptions to it. ProcessArgs picks the mode, and both modes pass the same
 * service list to DataDiscoveryWindowsService.
 */
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Diagnostic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

internal sealed class ServiceHost : IDisposable
{
	private IEnumerable<DataClassificationServices> _services;		
	private CompositeFileLogWriter _compositeLogWriter;
	private Ellavan.DataClassification.TraceDiagnostic _traceDiagnostic = new Ellavan.DataClassification.TraceDiagnostic { TraceLevel = Ellavan.DataClassification.TraceLevel.Error };
	private readonly DataSourceProvider _diagnosticFactory = new DataSourceProvider();

	public void Run(string[] args)
	{
		try
		{
			this._services = GetAllServices(_diagnosticFactory.GetCachedDataSources());

			Init();

			ProcessArgs(args);
		}
		catch (Exception ex)
		{
			// A failure before Init has built the writer leaves it null, so the exception is only
			// rethrown.
			if (_compositeLogWriter != null)
				_compositeLogWriter.TraceError(ex.ToString());

			throw;
		}
	}

	private void Init()
	{
		this._compositeLogWriter = CreateCompositeLogWriter(_services);
		AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
	}

	private IEnumerable<DataClassificationServices> GetAllServices(IEnumerable<DataClassificationServices> diagnostics)
	{
		// ToList runs GetServiceBase once per service right away, so every trace level is set
		// before Init builds the composite writer; a lazy Select would re-read configuration on
		// each enumeration.
		return diagnostics.Select(GetServiceBase).ToList();
	}

	private void SetupLogWriter(DataClassificationServices serviceBase, DataDiscoveryCoreConfiguration configuration)
	{
		TraceLevel traceLevel = configuration.TraceDiagnostic.TraceLevel;
		serviceBase.GetLogWriter().LogTraceLevel = TraceManager.ConvertTraceLevel(traceLevel);
	}
			
	private CompositeFileLogWriter CreateCompositeLogWriter(IEnumerable<DataClassificationServices> services)
	{
		return new CompositeFileLogWriter(TraceManager.DefaultTraceLevel, services.Select(s => s.GetLogWriter()));
	}

	private void ProcessArgs(string[] args)
	{
		// Non-interactive means the service control manager started the process, so the service
		// loop runs unless the debug flag asks for the console run.
		if (!Environment.UserInteractive && !IsDebugFlagSet(args))
		{
			RunAnotherService();
			return;
		}

		// An interactive run without the flag only logs the usage message.
		if (IsDebugFlagSet(args))
		{
			RunAsDebugService();
			return;
		}
		_compositeLogWriter.TraceError(StringResources.GetUsageMessage());
	}

	private bool IsDebugFlagSet(string[] args)
	{

		if (args.Length > 0)
		{
			// Only the first argument is checked, and it must match exactly, case included.
			if (args[0] == "--debug")
			{
				return true;
			}
		}

		return false;
	}

	private void RunAnotherService()
	{
		ServiceBase[] ServicesToRun = new ServiceBase[]
		{
			new DataDiscoveryWindowsService(this._services)
		};

		ServiceBase.Run(ServicesToRun);
	}

	private void RunAsDebugService()
	{
		DataDiscoveryWindowsService service = new DataDiscoveryWindowsService(this._services);
		service.StartServices();

		// Keeps the process alive after StartServices, so a debug run ends only when the process
		// is killed.
		while (true)
		{
			System.Threading.Thread.Sleep(1000);
		}
	}

	private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		Exception ex = (Exception)e.ExceptionObject;
		_compositeLogWriter.TraceError("Unhandled exception: " + ex.ToString());
		_compositeLogWriter.TraceError("Terminating: " + e.IsTerminating);
	}

	public void Dispose()
	{
		
	}

	private DataClassificationServices GetServiceBase(DataClassificationServices serviceBase)
	{
		DataDiscoveryCoreConfiguration configuration = serviceBase.GetDiscoveryConfigurationReader().ReadConfiguration().CoreConfiguration;
		SetupLogWriter(serviceBase, configuration);
		return serviceBase;
	}
}
