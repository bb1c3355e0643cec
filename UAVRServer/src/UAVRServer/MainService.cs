/*
 * Runs as a Windows service that builds the server's runtime on start and tears it down on stop.
 * OnStart sets COM security, the data path resolver and thread-pool limits. It then creates the
 * event log writer, an instant and a composite task processor, a computer registry and managed
 * object collection restored from files, periodic deferred tasks and a configuration tracker, and
 * opens the WCF facade last. Configuration changes become reconfiguration tasks on the instant
 * processor. OnStop stops listening, drains both processors, stops the tracker, persists state and
 * disposes the collection.
 */
using System;
using System.Linq;
using static System.Math;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using Ellavan.Common.DataPathResolver;
using Ellavan.UAVR.Common;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.Common.Helpers;
using Ellavan.UAVR.ServerLib;
using Ellavan.UAVR.ServerLib.Configuration;
using Ellavan.UAVR.ServerLib.Configuration.Loaders;
using Ellavan.UAVR.ServerLib.Configuration.Tracker;
using Ellavan.UAVR.ServerLib.EventLog;
using TaskLib;
using UAVR;
using UAVR.Common.Helpers;
using UAVR.Common.InstalledProductsSearcher;
using UAVR.Facades.Handlers;
using UAVR.Facades.Interfaces;
using UAVR.Tasks.Common;
using UavrServer.ManagedObjectManagement;
using UavrServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UavrServer.Tasks;
using UAVRServer.AgentInstallation;
using UAVRServer.Facades;
using UAVRServer.Facades.Handlers;
using UAVRServer.ManagedObjectManagement;
using UAVRServer.ManagedObjectManagement.ComputerIdentification;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.Persistence;


namespace UAVRServer
{
	/// <summary>
	/// Service host whose fields are created in OnStart and used again in OnStop, so OnStop relies
	/// on OnStart having completed.
	/// </summary>
	public class MainService : ServiceBase
	{
		private WcfServerFacade _wcfServerFacade;       

		private InstantTaskProcessor _instantTasksProcessor;
		private CompositeProcessor _compositeProcessor;
		private ConfigurationTracker<UavrServerConfiguration> _configurationTracker;
		private UavrServer.ManagedObjectManagement.ManagedObjectCollection _managedObjectCollection;
		private UavrServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry.GlobalComputerRegistry _computerRegistry;
		private Ellavan.UAVR.Common.EventLog.ILogWriter _logWriter;
		private System.ComponentModel.IContainer components;

		public MainService()
		{
			InitializeComponent();
		}

		protected override void OnStart(string[] args)
		{
			// Logs any unhandled exception in the process as fatal.
			AppDomain.CurrentDomain.UnhandledException +=
				(x, y) =>
					{
						TraceService.CommonLogger.Fatal(Constants.ServerErrUnhandledException, (Exception)y.ExceptionObject);
					};

			// Runs before anything below, so FileLocations.DataPathResolver is set before any
			// FileLocations path is read.
			InitializeStartupProperties();



			TraceService.CommonLogger.Info(Properties.UavrServer.Constants.ServiceStartInfo);

			var eventLog = new EventLogWrapper(Ellavan.UAVR.ServerLib.Constants.EVENT_LOG_UAVR, Ellavan.UAVR.ServerLib.Constants.EVENT_LOG_UAVR_SOURCE);
			// The writer gets the configured interval used to skip duplicate event log messages.
			_logWriter = new EventLogWriter(eventLog, ServerEngineConfiguration.Instance.EventlogMessageSkipDuplicationInterval); 

			_logWriter.AppendRecord(EventsHelper.GetStartServiceEvent());

			//instant task processor for urgent workflow actions
			_instantTasksProcessor = new InstantTaskProcessor(TraceService.TaskLogger, 2);
			// Started early so it already has its two workers when the tracker begins raising
			// Changed.
			_instantTasksProcessor.Start();

			//workers count will be cpu total count - 1 reserved for win internal stuff, additional for other
			int workersCount = Max(1, Environment.ProcessorCount - 1) + ServerEngineConfiguration.Instance.AdditionalWorkersCount;
			_compositeProcessor = new CompositeProcessor(TraceService.TaskLogger, workersCount,
				ServerEngineConfiguration.Instance.DeferredTaskReadyCheckInterval,
				 ServerEngineConfiguration.Instance.DefaultReDeferrPeriod
				 );
			_compositeProcessor.Start();

			_computerRegistry = new GlobalComputerRegistry(
				new DefaultPersistanceProvider<SharedComputerRegistryRecord>(TraceService.GlobalRegistryLogger, FileLocations.AgentStorage)
			);
			// Loaded before it is registered and handed to the factory, the installation task and
			// the WCF handler.
			_computerRegistry.Load();
			IServiceFactory.Instance.RegisterService<IComputerRegistry>(_computerRegistry);

			var agentStatusResolver = new AgentStatusByConfigResolver(TraceService.ComputerCollectionLogger);

			// The factory shares the registry, composite processor and status resolver with the
			// installation and reconfiguration tasks.
			var objectFactory = new ManagedObjectFactory(
				TraceService.ManagedObjectCollectionLogger,
				_computerRegistry,
				_compositeProcessor,
				new RegistryIdentityProvider(_logWriter),
				agentStatusResolver,
				new MonitorResourceLock(),
				_logWriter);

			_managedObjectCollection = new ManagedObjectCollection(TraceService.ManagedObjectCollectionLogger,
				objectFactory,
				new DefaultPersistanceProvider<ManagedObjectPersistenceRecord>(TraceService.ManagedObjectCollectionLogger, FileLocations.ManagedObjectStateStorage),
				_logWriter
			);
			// Restores persisted state only after the factory and persistence provider exist.
			_managedObjectCollection.LoadState();

			// Not enqueued here; it is passed to StartServiceTask along with the other deferred
			// tasks.
			var instatllationTask = new GenericDeferredTask(TraceService.TaskLogger,
				new InstallationManagementTask(_computerRegistry, _compositeProcessor, new AgentInstaller(
					Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), true),
					new InstalledProductSearcherFactory(), agentStatusResolver, _logWriter),
					ServerEngineConfiguration.Instance.AgentInstallationTaskInterval);

			var computersCollectionRefreshTask = new GenericDeferredTask(TraceService.TaskLogger, new ComputerSourceRefreshTask(_managedObjectCollection, _logWriter),
				ServerEngineConfiguration.Instance.ComputerSourceRefreshInterval);


			_configurationTracker = new ConfigurationTracker<UavrServerConfiguration>(TraceService.ConfigurationLogger, _logWriter,
				new UavrConfigurationProvider(TraceService.ConfigurationLogger, _logWriter), ServerEngineConfiguration.Instance.ConfigurationCheckInterval);

			// Changes go to the instant processor, so reconfiguration does not wait behind the
			// composite processor's queue.
			_configurationTracker.Changed +=
				x =>
				{
					_instantTasksProcessor.EnqueueTask(new ReconfigurationTask(x, agentStatusResolver, _managedObjectCollection));
				};

			// Fixed 30-second interval, unlike the other tasks, whose intervals come from
			// configuration.
			var updateStatusLog = new GenericDeferredTask(TraceService.TaskLogger, new UpdateStatusTask(_managedObjectCollection), new TimeSpan(0, 0, 30));

			// The tracker's Start is passed as a delegate, so tracking starts from inside
			// StartServiceTask on the composite processor rather than here.
			_compositeProcessor.EnqueueTask(new StartServiceTask(_configurationTracker.Start, _compositeProcessor, instatllationTask, computersCollectionRefreshTask, updateStatusLog, _logWriter));

			// Opened last because its handlers need the registry, collection and tracker; if it
			// throws, OnStart fails.
			SetupWcfServerFacade();

			TraceService.CommonLogger.Info(Properties.UavrServer.Constants.ServiceStartedInfo);
		}

		private void InitializeStartupProperties()
		{
			ComInitializeHelper.InitializeCOMSecurity();
			InitializeDataPathResolver();
			LogDataLocations();
			//wcf calback channel will wait for finishing task can consume tens of tens
			ThreadPool.SetMaxThreads(800, 800);
		}

		private static void InitializeDataPathResolver()
		{
			// Initialize the common DataPathResolver to resolve relative paths from the registry
			FileLocations.DataPathResolver = RegistryDataPathResolver.CreateInstance();
		}

		private static void LogDataLocations()
		{
			// Failures here are only logged, so startup goes on even when a path cannot be
			// resolved.
			try
			{
				// Log the resolved data path (base AppData path from registry)
				TraceService.CommonLogger.Info("Data path location: " + FileLocations.DataPathResolver.GetBaseDataPath() + " (this directory will be appended with installation-specific subdirectory)");

				// Log logs location
				TraceService.CommonLogger.Info(Ellavan.Common.DataPathResolver.WellKnownDataPath.Logs +
					" location: " + FileLocations.DataPathResolver.ResolveDataPath(Ellavan.Common.DataPathResolver.WellKnownDataPath.Logs)
					 + " (this directory will be appended with installation-specific subdirectory)");

				// Log short term data location
				TraceService.CommonLogger.Info(Ellavan.Common.DataPathResolver.WellKnownDataPath.ShortTerm +
					" location: " + FileLocations.DataPathResolver.ResolveDataPath(Ellavan.Common.DataPathResolver.WellKnownDataPath.ShortTerm)
					 + " (this directory will be appended with installation-specific subdirectory)");
			}
			catch (Exception ex)
			{
				TraceService.CommonLogger.Error(string.Format("{0}{1}{2}", "Failed to log data locations.", Environment.NewLine, ex));
			}
		}

		/// <summary>
		/// Logs the exception object as fatal, the same way as the handler attached in OnStart.
		/// </summary>
		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			TraceService.CommonLogger.Fatal(Constants.ServerErrUnhandledException, (Exception)e.ExceptionObject);
		}

		protected override void OnStop()
		{
			TraceService.CommonLogger.Info(Properties.UavrServer.Constants.ServiceStopInfo);
			// Stops listening first, so no new agent or remote requests arrive while the
			// processors drain.
			_wcfServerFacade.StopListening();
			// Each processor gets a graceful-stop timeout and then an interrupt timeout from the
			// engine configuration.
			_instantTasksProcessor.Stop(true, ServerEngineConfiguration.Instance.WorkersCorrectStopTimeout, ServerEngineConfiguration.Instance.WorkersInteruptTimeout);
			_compositeProcessor.Stop(true, ServerEngineConfiguration.Instance.WorkersCorrectStopTimeout, ServerEngineConfiguration.Instance.WorkersInteruptTimeout);

			// Stopped after the processors, so no further reconfiguration tasks are queued.
			_configurationTracker.Stop();
			_managedObjectCollection.SaveState();
			// Wrapped in DoSafe with a callback that logs errors, so a failure here is reported
			// without skipping the registry save below.
			SafeMethodHelper.DoSafe(m => _managedObjectCollection.UpdateManagedObjectsState(m), true, ex => TraceService.CommonLogger.Error(Constants.ServerErrUpdatedManagedObjectStateFailed, ex));
			_computerRegistry.Save();
			// Disposed only after its state has been saved and updated.
			_managedObjectCollection.Dispose();

			_logWriter.AppendRecord(EventsHelper.GetStopServiceEvent());
			TraceService.CommonLogger.Info(Properties.UavrServer.Constants.ServiceStopedInfo);
		}

		private void SetupWcfServerFacade()
		{
			try
			{
				var serverHandler = new UavrWCFServerHandler(TraceService.AgentRequestLogger, _computerRegistry, _managedObjectCollection);

				var managedAgentsHandler = new ManagedAgentsHandler(TraceService.CommonRemoteRequestsLogger, _managedObjectCollection, _configurationTracker);

				// Both handlers are served through one facade instance.
				_wcfServerFacade = new WcfServerFacade(new IServerFacadeHandler[] { serverHandler, managedAgentsHandler });
				_wcfServerFacade.StartListening();
			}
			catch (Exception ex)
			{
				TraceService.CommonLogger.ErrorInner(Properties.UavrServer.Constants.ServerErrFacadeServiceInitializationFailed, ex);
				// Rethrown after logging, so the exception leaves OnStart and the service does not
				// start.
				throw;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets the service name from Constants.UavrControlServiceName.
		/// </summary>
		private void InitializeComponent()
		{
			ServiceName = Constants.UavrControlServiceName; //searched for by other products
		}
	}
}
