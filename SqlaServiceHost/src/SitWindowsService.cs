using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using System.Diagnostics;

using Ellavan.AuditCore;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Status.EventViewer;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.Manager;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ErrorReporting.Common;
using Ellavan.SQLA.Common.Services.DataClassification;
using Ellavan.SQLA.Helper.CS.Helpers;
using Ellavan.SQLA.DataClassification;
using Ellavan.SQLA.Sit.Common;
using Ellavan.SQLA.Sit.Manager;

sealed class SitWindowsService : ServiceBase
{

	private IStatusSource                                                 communicationObjectManager;
	private StatusPublisher                                               sitServiceStatusInspector;
	private IEventMessageFactory                                          eventMessageFactory;
	private EventLogListener                                              eventLogListener;
	private DataClassificationService                                     dataClassificationService;
	private DataClassificationProcessor                                   dataClassificationProcessor;
	private IContainer                                                    components;

	private readonly String hostStartMessageId       = "7143DC593CDC4FABB2D934406E8D24BC";
	private readonly Object communicationObjectsLock = new object();
	private readonly TimeSpan smartRenewTimeout      = TimeSpan.FromSeconds(10);
	public SitWindowsService()
	{
		InitializeComponent();
		CanStop     = true;
		CanShutdown = true;
	}

	protected override void OnStart(string[] args)
	{
		Thread t1Start = new Thread(ServiceWorkStart);
		t1Start.Start();
	}

	protected override void OnStop()
	{
		CriticalThreadExecute(ServiceWorkStop, "OnStop");
	}

	protected override void OnShutdown()
	{
		CriticalThreadExecute(ServiceWorkStop, "OnShutdown");
	}

	private void ServiceWorkStart()
	{
		lock (communicationObjectsLock)
		{
			LoggingSetup.ConfigureLogging();
			CriticalThreadExecute(InitComponents, $"{nameof(SitWindowsService)} start");
		}

	}

	private ISitEventWriter CreateSitEventWriter()
	{
		EventOmitList elEventOmitList = new EventOmitList(eventMessageFactory);

		return new SitEventWriter(eventLogListener, elEventOmitList);
	}

	private void CreateDataClassificationProcessor(IEventListener listener)
	{
		dataClassificationProcessor = new DataClassificationProcessor(listener);
		dataClassificationService = new DataClassificationService(dataClassificationProcessor);
		dataClassificationService.Open(TimeSpan.FromSeconds(5));
	}

	private void ClosingChannels()
	{
		dataClassificationService?.Close(TimeSpan.FromSeconds(5));
		dataClassificationProcessor?.Stop(TimeSpan.FromSeconds(5));
	}

	private void ServiceWorkStop()
	{
		lock (communicationObjectsLock)
		{
			CriticalThreadExecute(ClosingChannels, "ClosingChannels");

			if (communicationObjectManager != null)
			{
				communicationObjectManager.GetCancellationTokenSource().Cancel();
			}

			sitServiceStatusInspector?.Stop();
			sitServiceStatusInspector?.Dispose();

			// Wait for graceful stop of service-products clients
			communicationObjectManager?.Stop(smartRenewTimeout);
			ExitHost();
		}
	}

	private void CriticalThreadExecute(Action act, String message)
	{
		try
		{
			Trace.TraceInformation($"{nameof(SitWindowsService)} :: action start: " + message);
			act.Invoke();
			Trace.TraceInformation($"{nameof(SitWindowsService)} :: action complete: " + message);
		}
		catch (Exception ex)
		{
			Trace.TraceError($"{nameof(SitWindowsService)} :: {message} action failed\r\n\t{ex}");
		}
	}

	private void ImportAuditArchiveStaticPolicy()
	{
		Event evEvent = new Event()
		{
			Type = EventType.NAInformational,
			LorveraEventId = LorveraEventId.ServiceActionsAuditArchiveSaticPolicyImportedSuccess,
			ManagedObject = String.Empty,
			// ReSharper disable once CoVariantArrayConversion
			Parameters = new String[] { hostStartMessageId }
		};

		eventLogListener?.WriteEvent(evEvent);
	}

	private void ExitHost()
	{
		Event evEvent = new Event()
		{
			Type = EventType.NAInformational,
			LorveraEventId = LorveraEventId.ServiceActionsSaticExitHost,
			ManagedObject = String.Empty,
			// ReSharper disable once CoVariantArrayConversion
			Parameters = new String[] { hostStartMessageId }
		};

		eventLogListener?.WriteEvent(evEvent);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Component Designer generated code

	/// <summary> 
	/// Required method for Designer support -- do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		components           = new Container();
		ServiceName          = "LorveraSQLAgWindowsService";
	}

	#endregion

	private void InitComponents()
	{
		LoggingSetup.ApplyLoggerConfiguration(LoggingSetup.LoadConfiguration()?.LoggerConfiguration);

		eventMessageFactory = EventMessageFactory.GetInstance();
		eventLogListener = new EventLogListener(eventMessageFactory);

		ImportAuditArchiveStaticPolicy();

		communicationObjectManager = CreateCommunicationObjectManager();
		communicationObjectManager.Start();

		sitServiceStatusInspector = new StatusPublisher(communicationObjectManager.GetStatusCalculator());
		sitServiceStatusInspector.Start2();

		CriticalThreadExecute(RunHost, "RunHost");
	}

	private IStatusSource CreateCommunicationObjectManager()
	{
		FunctionCreationPolicy<SitServiceProducts> fcNetMonitorSitProducts = new FunctionCreationPolicy<SitServiceProducts>(CreateSitServiceProducts);

		return new SitServiceHost(fcNetMonitorSitProducts);
	}

	private void RunHost()
	{
		CreateDataClassificationProcessor(eventLogListener);
	}

	private SitServiceProducts CreateSitServiceProducts()
	{
		return ((BaseSitManagerServiceFactory) new SqlaSitManagerServiceFactory(
			FunctionCreationPolicy.Create<String,               ITracer>                (moduleName => new TraceSourceTracer(moduleName)),
			FunctionCreationPolicy.Create<IConfigServer>            (() => ConfigServerFactory.GetInstance()),
			FunctionCreationPolicy.Create<ISitEventWriter>(CreateSitEventWriter),
			ConfigurationHelper.CheckSqlaSitItemTypes,
			false,
			TimeSpan.FromMilliseconds(LoggingSetup.LoadConfiguration()?.ErrorsThrottling?.ThrottlingInterval ?? 3600000))).Create();
	}
}
