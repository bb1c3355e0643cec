/*
 * Process entry point that prepares data paths, logging and TLS, then runs in one of three modes
 * chosen from the command line. A '/connectonlysitbox' argument is stripped and turns on Teams
 * handling, which changes the data path resolver, log folder and event log writers. Collect-only
 * and interactive starts each take a named mutex derived from the config path, writing Active
 * heartbeats while they wait, then write one final collector status; otherwise a ServiceHost runs
 * until an inherited stop handle signals or a key is pressed. Exceptions escaping any mode end in
 * LogFatal.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

using Microsoft.Win32.SafeHandles;

using Common.Logging;

using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.O365.Spa.App.Configurations;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Core.Teams;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Properties;
using Ellavan.Spa.Common.Core.Storage;

using CancellationTokenSource = Ellavan.Common.Sit.Cancellation.CancellationTokenSource;
// The host configuration section is read through System.Configuration (120 has its own ConfigurationManager).
using ConfigurationManager = System.Configuration.ConfigurationManager;

internal sealed class HostLauncher
{
	private const long LocalEventLogMaxEntries = 2010;

	/// <summary>
	/// Null until Main has configured logging; LogFatal checks this and falls back to the console
	/// for failures before that point.
	/// </summary>
	private static ILog logger;

	private static ConfigSectionHandler onlineServiceConfiguration;

	#region Main

	private static void Main(string[] args)
	{
		try
		{
			// Removes every exact, case-sensitive match of the flag; Teams mode is inferred from
			// the length change, e.g. ['cfg', '/connectonlysitbox'] filters to ['cfg'], 2 != 1, so
			// isTeams is true.
			var filteredArgs = args.Where(a => !"/connectonlysitbox".Equals(a)).ToArray();
			bool isTeams = args.Length != filteredArgs.Length;
			if (isTeams)
			{
				TeamsHelper.SetForTeams();
			}
			args = filteredArgs;

			var startupParameters = StartupOptions.Parse(args);
			string mutexName = startupParameters.GetConfigPath();

			// Runs before the class logger is fetched and before SetupTls and GetTeamsStopHandle,
			// both of which log through it.
			SetupLogging(mutexName, startupParameters.IsInteractive(), isTeams);
			logger = LogManager.GetCurrentClassLogger();

			SetupTls();
			// Read in every mode, not only Teams; null when the environment variable is absent or
			// cannot be turned into a handle.
			WaitHandle teamsStopHandle = GetTeamsStopHandle();
			try
			{
				if (startupParameters.IsCollectOnly())
				{
					RunConfigTool(mutexName, startupParameters.ShouldWaitForCompletion(), teamsStopHandle);
					return;
				}

				if (startupParameters.IsInteractive())
				{
					RunAsRegisteredService(mutexName, teamsStopHandle);
					return;
				}

				// Only operational mode takes the host configuration lock policy; it is disposed
				// once Run returns or throws.
				MutexLockPolicy lockPolicy = new MutexLockPolicy(ServiceConfiguration.HostConfigMutexName);
				try
				{
					var hostConfigurationManager = CreateHostConfigurationManager(lockPolicy);

					Run(mutexName, hostConfigurationManager, teamsStopHandle, isTeams);
				}
				finally
				{
					lockPolicy.Dispose();
				}
			}
			finally
			{
				teamsStopHandle?.Dispose();
			}
		}
		catch (Exception ex)
		{
			LogFatal(ex);
		}
	}

	/// <summary>
	/// Holds the lock while resolving the file name and creating the file if it is absent, so the
	/// existence check and the creation happen as one step for every holder of the same mutex; the
	/// same lock policy is also handed to the manager.
	/// </summary>
	private static HostConfigurationManager<HostItemKey, InstanceConfiguration> CreateHostConfigurationManager(ILockPolicy lockPolicy)
	{
		string configFileName;
		ContextStorageDecorator<string, HostConfiguration<InstanceConfiguration>> configurationStorage;
		using (new AutoLock(lockPolicy))
		{
			configFileName = ProductConfigurationHelper.GetHostConfigurationFileName(ProductInfo.Get());
			configurationStorage = new ContextStorageDecorator<string, HostConfiguration<InstanceConfiguration>>(new XmlFileContextStorage<HostConfiguration<InstanceConfiguration>>(), configFileName);

			var hostConfigurationManager = new HostConfigurationManager<HostItemKey, InstanceConfiguration>(lockPolicy, configurationStorage);
			if (!File.Exists(configFileName))
			{
				hostConfigurationManager.Create();
			}
			return hostConfigurationManager;
		}
	}

	private static ICreationPolicy<IEventLogWriter> CreateOperationalEventLogWriterFactory(TeamsEventLogProcessor processor, bool isTeams)
	{
		// The lifetime is configured in milliseconds, e.g. 60000 becomes a one-minute TimeSpan,
		// and is shared by both writer kinds.
		TimeSpan expirationTimeout = TimeSpan.FromMilliseconds(OnlineServiceConfiguration.ErrorsThrottling.LocalEventLogLifetimeMs);
		logger.Info(string.Format("Event Log upload interval {0}", expirationTimeout));
		if (isTeams)
		{
			var teamsEventLogWriterFactory = new TeamsEventLogWriterFactory(processor, expirationTimeout, LocalEventLogMaxEntries);
			return teamsEventLogWriterFactory;
		}
		var throttlingEventLogWriterFactory = new ThrottlingEventLogWriterFactory(expirationTimeout, LocalEventLogMaxEntries, ProductInfo.Get());
		return throttlingEventLogWriterFactory;
	}

	private static ICreationPolicy<IEventLogWriter> CreateDiagnosticEventLogWriterFactory(TeamsEventLogProcessor processor, bool isTeams)
	{
		return isTeams
			       ? new TeamsSitEventLogWriterFactory(processor)
			       : (ICreationPolicy<IEventLogWriter>)new EventLogWriterFactory(ProductInfo.Get());
	}

	private static void LogFatal(Exception ex)
	{
		if (logger != null)
		{
			logger.Fatal(Resources.UnhandledError, ex);
		}
		else
		{
			Console.WriteLine(Resources.FatalError + ex);
		}
	}

	#region Operational mode

	private static void Run(string mutexName, IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager, WaitHandle stopWaitHandle, bool isTeams)
	{
		using (CancellationTokenSource applicationCanClose = new CancellationTokenSource())
		using (TeamsEventLogProcessor logProcessor = new TeamsEventLogProcessor(mutexName, hostConfigurationManager, applicationCanClose.Token))
		using (ServiceHost service = new ServiceHost(
			mutexName,
			hostConfigurationManager,
			CreateOperationalEventLogWriterFactory(logProcessor, isTeams),
			CreateDiagnosticEventLogWriterFactory(logProcessor, isTeams),
			OnlineServiceConfiguration,
			applicationCanClose.Token))
		{
			try
			{
				if (isTeams)
				{
					logProcessor.Start();
				}
				service.Open();
				if (stopWaitHandle != null)
				{
					// Blocks indefinitely; a failure here is rethrown past the TimeoutException
					// handler to Main, skipping both Cancel and Close.
					WaitForStopSignal(stopWaitHandle);
				}
				else
				{
					HoldUntilPressAnyKey();
				}
				// Cancels the shared token before Close so the service host and log processor see
				// termination while the host stops within the default timeout.
				applicationCanClose.Cancel();
				service.Close(ServiceConfiguration.DefaultStopTimeout);
			}
			catch (TimeoutException ex)
			{
				Console.WriteLine(ex.Message);
			}
		}
	}

	#endregion

	#region Node runtime mode

	/// <summary>
	/// Writes an Active heartbeat, waits for the host marker mutex, writes another heartbeat, then
	/// gets a status from CollectorStatusWaiter, honouring waitForCompletion, and writes it as the
	/// final status.
	/// </summary>
	private static void RunConfigTool(string mutexName, bool waitForCompletion, WaitHandle stopHandle)
	{
		logger.Info("Running in configuration tool mode");
		try
		{
			IConfigServer configServer = ConfigServerFactory.GetInstance();
			var notifier = new CollectorNodeStore(
				configServer,
				mutexName,
				DailyTaskConfig.SharePointOnlineCollectorDailyName);
			try
			{
				LogNodeEnvironment(notifier);

				logger.Info("Node registration started");
				// Blocks until the named mutex is owned, heartbeating on each timeout; a stop
				// signal during the wait throws OperationCanceledException, caught below.
				using (Mutex host = CreateHostMarkerMutex(mutexName, notifier, stopHandle))
				{
					try
					{
						LogNodeEnvironment(notifier);

						TimeSpan timeout = CollectorStatusBuilder.DefaultTimeout;
						var nodeNotifier = new CollectorStatusWaiter(
							configServer,
							ConfigSubscriptionsMgrFactory.GetInstance(),
							mutexName,
							stopHandle);
						nodeNotifier.SetTimeout(timeout);
						nodeNotifier.SetCompleted(true);
						nodeNotifier.AddCompleted((s, e) => LogNodeEnvironment(notifier));
						CollectorStatus status = nodeNotifier.GetStatus(waitForCompletion);

						notifier.WriteCollectorStatus(status, true, true);
						logger.Info("Node Registration has finished");
					}
					finally
					{
						// Must run on this thread, which acquired the mutex, and before the using
						// block disposes it.
						host.ReleaseMutex();
					}
				}
			}
			finally
			{
				notifier?.Dispose();
			}
		}
		catch (OperationCanceledException)
		{
			// Neither this handler nor the general one rethrows, so Main's fatal handler never
			// sees errors from this mode.
			logger.Info("The Spa runtime node termination in config tool mode was requested before the config tool process has completed");
		}
		catch (Exception ex)
		{
			logger.Fatal("Run in configuration tool mode stopped with error:", ex);
		}
	}
	#endregion

	#region Registered service mode

	/// <summary>
	/// Same flow as RunConfigTool, except the final status comes from GetCurrentStatus and no
	/// completion wait is requested.
	/// </summary>
	private static void RunAsRegisteredService(string mutexName, WaitHandle stopWaitHandle)
	{
		logger.InfoFormat("Running in service mode");
		try
		{
			IConfigServer configServer = ConfigServerFactory.GetInstance();
			var notifier = new CollectorNodeStore(
				configServer,
				mutexName,
				DailyTaskConfig.SharePointOnlineCollectorDailyName);
			try
			{
				LogNodeEnvironment(notifier);

				logger.Info("Node registration and scheduled data collection process have started");
				using (Mutex host = CreateHostMarkerMutex(mutexName, notifier, stopWaitHandle))
				{
					try
					{
						LogNodeEnvironment(notifier);

						TimeSpan timeout = CollectorStatusBuilder.DefaultTimeout;
						var nodeNotifier = new CollectorStatusWaiter(
							configServer,
							ConfigSubscriptionsMgrFactory.GetInstance(),
							mutexName,
							stopWaitHandle);
						nodeNotifier.SetTimeout(timeout);
						nodeNotifier.SetCompleted(true);
						nodeNotifier.AddCompleted((s, e) => LogNodeEnvironment(notifier));
						CollectorStatus status = nodeNotifier.GetCurrentStatus();

						notifier.WriteCollectorStatus(status, true, true);
						logger.Info("Node Registration and data collection has finished");
					}
					finally
					{
						host.ReleaseMutex();
					}
				}
			}
			finally
			{
				notifier?.Dispose();
			}
		}
		catch (OperationCanceledException)
		{
			logger.InfoFormat("The Spa runtime node termination has been requested");
		}
		catch (Exception ex)
		{
			logger.Fatal("Run stopped with error:", ex);
		}
	}

	/// <summary>
	/// Writes an Active state with the current UTC time; used as a heartbeat before and after
	/// taking the mutex, while waiting for it, and on completion events.
	/// </summary>
	private static void LogNodeEnvironment(CollectorNodeStore nodeNotifier)
	{
		nodeNotifier.WriteCollectorStatus(new CollectorStatus { State = NcConstants.NodeState.Active, Time = DateTime.UtcNow }, true, false);
	}

	private static Mutex CreateHostMarkerMutex(string mutexName, CollectorNodeStore notifier, WaitHandle userInteractionHandle)
	{
		// The mutex starts unowned and is acquired by the wait below; Detach returns it to the
		// caller, who releases and disposes it.
		using (var host = WrappersHelper.CreateResourceWrapper(new Mutex(false, DailyTaskConfig.FormatSystemKey(mutexName)), true))
		{
			var handlesList = userInteractionHandle == null
						   ? new[] { host.Get() }
						   : new[] { host.Get(), userInteractionHandle };

			int waitResult;
			// Waits in slices of CollectorStatusBuilder.DefaultTimeout with a heartbeat after each
			// timeout. If both handles are signalled, WaitAny returns the lower index, so the
			// mutex wins; an abandoned mutex throws AbandonedMutexException, which callers log as
			// fatal.
			while ((waitResult = WaitHandle.WaitAny(handlesList, (int)CollectorStatusBuilder.DefaultTimeout.TotalMilliseconds)) == WaitHandle.WaitTimeout)
			{
				LogNodeEnvironment(notifier);
			}
			switch (waitResult)
			{
				case 1: //userInteractionHandle
					throw new OperationCanceledException();
			}

			return host.Detach();
		}
	}

	#endregion

	#endregion

	/// <summary>
	/// SetupTracing must run first, since the next two steps resolve paths through the resolver it
	/// installs; console mode then keeps only Fatal and Error output.
	/// </summary>
	private static void SetupLogging(string ruleName, bool isConsole, bool isTeams)
	{
		SetupTracing(isTeams);
		SetupTraceLogging(ruleName, isConsole, isTeams);
		if (isConsole)
		{
			AddLogLevels(new List<NLog.LogLevel>
						 {
							 NLog.LogLevel.Fatal,
							 NLog.LogLevel.Error
						 });
		}

		SetupLoggingPaths();
	}

	public static void SetupTraceLogging(string ruleName, bool isConsole, bool isTeams)
	{
		// Normalises the logs path, e.g. 'C:\Data\Logs\' becomes 'C:/Data/Logs', before appending
		// the online log folder and, for Teams, the Teams host folder.
		string fullLogsPath = ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.Logs).Replace('\\', '/').TrimEnd('/');
		if (isTeams)
		{
			fullLogsPath = Path.Combine(fullLogsPath, Const.OnlineLogFolder, Const.OnlineTeamsHost);
		}
		else
		{
			fullLogsPath = Path.Combine(fullLogsPath, Const.OnlineLogFolder);
		}

		Environment.SetEnvironmentVariable(Const.OnlineLoggingPathVariable, fullLogsPath, EnvironmentVariableTarget.Process);
		Environment.SetEnvironmentVariable(Const.OnlineLoggingRuleVariable, ruleName, EnvironmentVariableTarget.Process);
	}

	private static void AddLogLevels(List<NLog.LogLevel> logLevels)
	{
		// Despite the name, disables every level not in the list on every rule, e.g. given Fatal
		// and Error, a rule with Info, Warn and Error keeps only Error. Levels are copied to a
		// list first so the rule is not changed while being enumerated.
		foreach (var loggingRoute in NLog.LogManager.Configuration.LoggingRules)
		{
			foreach (var logLevel in loggingRoute.Levels.Except(logLevels).ToList())
			{
				loggingRoute.DisableLoggingForLevel(logLevel);
			}
		}
	}

	private static void SetupTracing(bool isTeams)
	{
		IDataPathResolver dataPathResolver;
		if (isTeams)
		{
			dataPathResolver = new TeamsDataPathResolver();
		}
		else
		{
			dataPathResolver = RegistryDataPathResolver.CreateInstance();
		}
		ProductConfigurationHelper.DataPathResolver = dataPathResolver;
	}

	private static void SetupTls()
	{
		TlsProtocolHelper.EnableTls(OnlineServiceConfiguration.ServicePointProperties);
		logger.Info($"SecurityProtocol is set to {ServicePointManager.SecurityProtocol}");
	}

	private static void SetupLoggingPaths()
	{
		try
		{
			Trace.TraceInformation("Base data path: '" + ProductConfigurationHelper.DataPathResolver.GetBaseDataPath() + "'");
			Trace.TraceInformation(WellKnownDataPath.Logs + " data path: '" + ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.Logs) + "'");
			Trace.TraceInformation(WellKnownDataPath.ShortTerm + " data path: '" + ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm) + "'");
		}
		catch (Exception ex)
		{
			Trace.TraceError(string.Format("{0}{1}{2}", "Failed to trace data paths.", Environment.NewLine, ex));
		}
	}

	/// <summary>
	/// Reads a numeric handle value from an environment variable, e.g. '1234' becomes IntPtr 1234,
	/// and wraps it in a new event. Unparsable or overflowing values and wrapping failures are
	/// logged and return null.
	/// </summary>
	private static WaitHandle GetTeamsStopHandle()
	{
		WaitHandle stopWaitHandle = null;
		string stopHandleValue = null;
		try
		{
			var markerHandleValue = Environment.GetEnvironmentVariable(Const.StopHandleMarker);
			if (markerHandleValue == null)
			{
				logger.Warn("No stop handle passed via startup parameters");
				return stopWaitHandle;
			}

			stopHandleValue = markerHandleValue;
			// The SafeWaitHandle owns the inherited handle and closes it at the end of the using
			// block; only the handle produced in WrapHandle outlives it.
			using (SafeWaitHandle safeWaitHandle = new SafeWaitHandle(new IntPtr(Convert.ToInt64(stopHandleValue, CultureInfo.InvariantCulture)), true))
			{
				stopWaitHandle = WrapHandle(safeWaitHandle);
			}
		}
		catch (Exception e)
		{
			logger.Warn("Stop handle initialization failed for handle value " + (stopHandleValue ?? "null"), e);
			stopWaitHandle = null;
		}
		return stopWaitHandle;
	}

	/// <summary>Creates a new EventWaitHandle object that represents an existing system event.</summary>
	/// <param name="safeHandle">Identifies the existing system event.</param>
	/// <returns>A new EventWaitHandle object that represents the specified system event.</returns>
	private static EventWaitHandle WrapHandle(SafeWaitHandle safeHandle)
	{
		EventWaitHandle eventHandle;
		using (var r = WrappersHelper.CreateResourceWrapper(new AutoResetEvent(false), true))
		{
			// Swaps in the handle returned by DuplicateCurrentProcessHandle, so the returned event
			// waits on that handle rather than on its own.
			r.Get().SafeWaitHandle = Utils.DuplicateCurrentProcessHandle(safeHandle);
			AutoResetEvent rt = r.Detach();
			eventHandle = rt;
		}
		return eventHandle;
	}

	private static void WaitForStopSignal(WaitHandle stopWaitHandle)
	{
		try
		{
			stopWaitHandle.WaitOne();
			logger.Info("Stop signal wait handle got signaled. Terminating...");
		}
		catch (Exception ex)
		{
			logger.Warn("Stop signal wait handle terminated with error", ex);
			throw;
		}
	}

	private static void HoldUntilPressAnyKey()
	{
		Console.WriteLine(Resources.PressAnyKeyMessage);
		// Console.ReadKey throws InvalidOperationException when input is redirected, which reaches
		// Main's fatal handler.
		Console.ReadKey();
	}

	private static ConfigSectionHandler OnlineServiceConfiguration
	{
		get
		{
			// Lazily caches the section on first use, which is SetupTls in Main; a missing section
			// yields null and is looked up again on each access.
			if (onlineServiceConfiguration == null)
			{
				onlineServiceConfiguration = (ConfigSectionHandler)ConfigurationManager.GetSection(OnlineService.SectionHandler.SectionName);
			}
			return onlineServiceConfiguration;
		}
	}
}
