/*
 * Hosts an audit service as a Windows service. On start it sets process-wide COM security and
 * waits up to a minute for the trace-log parent directory and the short-term directory to exist
 * and be listable. It then creates a ServiceWorker and starts it on its own thread. The worker
 * waits three seconds, registers a host log listener and two verbose listeners bound to their own
 * trace sources, then starts an AuditHostService. Start and stop both lock on the worker, so a
 * stop request waits until a start in progress has finished.
 */
using global::System;
using global::System.Collections.Concurrent;
using global::System.ComponentModel;
using global::System.Diagnostics;
using global::System.Globalization;
using global::System.IO;
using global::System.Reflection;
using global::System.Runtime.CompilerServices;
using global::System.ServiceProcess;
using global::System.Text;
using global::System.Threading;
using global::SCMLib;
using global::SCMLib.ComSec;
using global::SCMLib.LogManagement;

public sealed class ServiceHost : ServiceBase
{
	/// <summary>
	/// Writes events to the Windows event log under eventLogSource and swallows any failure, so a
	/// logging error never reaches the caller.
	/// </summary>
	private sealed class ServiceEventWriter : EventLogWrapper
	{
		public override void WriteEvent(int eventId, int category, EventLogEntryType entryType, string[] parameters)
		{
			EventInstance instance = new EventInstance(eventId, category, entryType);
			try
			{
				object[] values = parameters;
				EventLog.WriteEvent(eventLogSource, instance, values);
			}
			catch
			{
			}
		}
	}

	private ServiceWorker worker;

	private IContainer components;

	public ServiceHost()
	{
		InitializeComponent();
		// Assigned after InitializeComponent, so this value replaces the name set there.
		ServiceName = StringResources.DecodeString(1399024316);
		// Stops ServiceBase from writing its own start and stop entries to the event log.
		AutoLog = false;
	}

	protected override void OnStart(string[] args)
	{
		// COM accepts CoInitializeSecurity only once per process, so it runs here before the
		// worker makes any COM calls. It uses Identify-level impersonation with dynamic cloaking.
		NativeMethods.CoInitializeSecurity(IntPtr.Zero, -1, IntPtr.Zero, IntPtr.Zero, RpcAuthNLevel.Default, RpcImpLevel.Identify, IntPtr.Zero, EoAuthNCap.DynamicCloaking | EoAuthNCap.AppID, IntPtr.Zero);
		// Throws when the directories are not ready, so in that case no worker is created and the
		// service start fails.
		CheckDirectories();
		worker = new ServiceWorker(this, args);
		// Starting the worker on another thread lets OnStart return promptly to the service
		// controller while the delayed start runs.
		new Thread(StartWorker).Start();
	}

	protected override void OnStop()
	{
		// Shares the lock with StartWorker, so a stop that arrives during the delayed start blocks
		// until hostService has been created and started.
		lock (worker)
		{
			worker.StopWorker();
		}
		GC.WaitForPendingFinalizers();
	}

	private void CheckDirectories()
	{
		// The check targets the directory that contains the trace-log path, not the trace-log path
		// itself.
		string fullName = new DirectoryInfo(Ellavan.WSA.HostLibrary.HostGlobals.PathInfoProviderInstance.TraceLogPath).Parent.FullName;
		if (WaitForDirectories(TimeSpan.FromMinutes(1.0), new string[2]
		{
			fullName,
			Ellavan.WSA.HostLibrary.HostGlobals.PathInfoProviderInstance.ShortTermPath
		}))
		{
			return;
		}
		// Exit code reported to the service controller when the directories never become usable.
		ExitCode = 3;
		string text = StringResources.DecodeString(1399024080) + Ellavan.WSA.HostLibrary.HostGlobals.PathInfoProviderInstance.TraceLogPath + StringResources.DecodeString(1399024044) + Ellavan.WSA.HostLibrary.HostGlobals.PathInfoProviderInstance.ShortTermPath + StringResources.DecodeString(1399023706);
		new ServiceEventWriter().WriteGeneralEvent(GeneralEvents.ErrorDataLossWoMp(text));
		throw new DirectoryNotFoundException(text);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		components = new Container();
		ServiceName = StringResources.DecodeString(1399023698);
	}

	private void StartWorker()
	{
		lock (worker)
		{
			worker.DelayedStart();
		}
	}

	/// <summary>
	/// Polls every 3 s. For the one-minute timeout, 60000 / 3000 = 20 polls, about 60 s in the
	/// worst case. A timeout between 0 and 3 s still polls once, because i = 0 is below the
	/// fraction. A zero timeout returns false without checking, and an empty path list returns true
	/// on the first poll.
	/// </summary>
	internal static bool WaitForDirectories(TimeSpan timeout, string[] paths)
	{
		double pollCount = timeout.TotalMilliseconds / 3000.0;
		for (int i = 0; i < pollCount; i++)
		{
			bool allReady = true;
			foreach (string text in paths)
			{
				if (!Directory.Exists(text))
				{
					allReady = false;
					break;
				}
				try
				{
					// Acts as a readability probe: any exception it raises counts as not ready for
					// this round.
					new DirectoryInfo(text).EnumerateFiles();
				}
				catch
				{
					allReady = false;
					break;
				}
			}
			if (allReady)
			{
				return true;
			}
			Thread.Sleep(3000);
		}
		return false;
	}
}
/// <summary>
/// Owns the AuditHostService; hostService stays null until StartHost runs.
/// </summary>
public sealed class ServiceWorker
{
	private AuditHostService hostService;

	private ServiceBase service;

	private string[] args;

	public ServiceWorker(ServiceBase service, string[] args)
	{
		this.service = service;
		this.args = args;
	}

	public void DelayedStart()
	{
		Thread.Sleep(3000);
		StartHost();
	}

	public void DelayedStartAndJoin()
	{
		Thread.Sleep(3000);
		StartHost();
		// Blocks the caller until the host exits.
		hostService.Join();
	}

	/// <summary>
	/// If the host is not alive, it returns early and does not close Trace. Otherwise the host gets
	/// 20 s to stop on its own before it is aborted. An abort failure is traced and ignored.
	/// </summary>
	public void StopWorker()
	{
		Tracer.TraceInfo(StringResources.DecodeString(1399024303));
		if (hostService.IsAlive)
		{
			hostService.Stop();
			hostService.Join(20000);
		}
		else
		{
			return;
		}
		if (!hostService.IsStopped)
		{
			Tracer.TraceInfo(StringResources.DecodeString(1399023958));
			try
			{
				hostService.Abort();
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo(StringResources.DecodeString(1399023997), ex);
			}
		}
		// Flushes and closes the trace listeners after the host has stopped.
		Trace.Close();
	}

	private void StartHost()
	{
		// Logging is set up before the host is created, so the host's startup traces reach the
		// listeners.
		ConfigureLogging();
		hostService = new AuditHostService(service, args);
		hostService.Start();
	}

	private void ConfigureLogging()
	{
		Ellavan.Common.Logger.ObjectModel.DirectoryListenerInfo hostListenerInfo = new Ellavan.Common.Logger.ObjectModel.DirectoryListenerInfo
		{
			Path = Ellavan.WSA.HostLibrary.HostGlobals.PathInfoProviderInstance.TraceLogPath
		};
		// File count and size limits come from the stored logger settings for the Host listener.
		hostListenerInfo.FilesCount = LoggerSettingReader.GetFileCount(LoggerSettingReader.WellKnownDirectoryListener.Host);
		hostListenerInfo.LogSize = LoggerSettingReader.GetFileSizeMB(LoggerSettingReader.WellKnownDirectoryListener.Host);
		Ellavan.Common.Logger.Client.Logger.AddDirectoryListener(hostListenerInfo);
		Ellavan.Common.Logger.ObjectModel.TraceSourceId dbDataSourceId = new Ellavan.Common.Logger.ObjectModel.TraceSourceId(StringResources.DecodeString(1399023894));
		// A fresh key per run identifies this listener when it is bound to its trace source.
		Guid dbDataListenerKey = Guid.NewGuid();
		Ellavan.Common.Logger.ObjectModel.DirectoryListenerInfo dbDataListenerInfo = new Ellavan.Common.Logger.ObjectModel.DirectoryListenerInfo();
		dbDataListenerInfo.Name = string.Format(CultureInfo.InvariantCulture, StringResources.DecodeString(1399023935), Funcs.GetProcessFileName(), dbDataSourceId.Name);
		dbDataListenerInfo.Path = Ellavan.WSA.HostLibrary.HostGlobals.PathInfoProviderInstance.TraceLogPath;
		dbDataListenerInfo.Level = Ellavan.Common.Logger.ObjectModel.TraceLevel.Verbose;
		dbDataListenerInfo.FilesCount = LoggerSettingReader.GetFileCount(LoggerSettingReader.WellKnownDirectoryListener.WrnDbData);
		dbDataListenerInfo.LogSize = LoggerSettingReader.GetFileSizeMB(LoggerSettingReader.WellKnownDirectoryListener.WrnDbData);
		dbDataListenerInfo.HasDefaultSource = false;
		dbDataListenerInfo.HeaderOptions = new Ellavan.Common.Logger.ObjectModel.HeaderFormatting.HeaderOptions(Ellavan.Common.Logger.ObjectModel.HeaderFormatting.HeaderConditions.TimeOnly, new Ellavan.Common.Logger.ObjectModel.HeaderFormatting.DefaultHeaderMessageProvider());
		Ellavan.Common.Logger.Client.Logger.AddDirectoryListener(dbDataListenerKey, dbDataListenerInfo);
		// The binding uses the key just registered, so it must come after AddDirectoryListener.
		Tracer.BindTraceSourceIdToDirectoryListener(dbDataListenerKey, dbDataSourceId);
		// Second listener with its own source id, key and size settings, set up the same way as
		// the first.
		Ellavan.Common.Logger.ObjectModel.TraceSourceId prepareDataSourceId = new Ellavan.Common.Logger.ObjectModel.TraceSourceId(StringResources.DecodeString(1399023917));
		Guid prepareDataListenerKey = Guid.NewGuid();
		Ellavan.Common.Logger.ObjectModel.DirectoryListenerInfo prepareDataListenerInfo = new Ellavan.Common.Logger.ObjectModel.DirectoryListenerInfo
		{
			Name = string.Format(CultureInfo.InvariantCulture, StringResources.DecodeString(1399023935), Funcs.GetProcessFileName(), prepareDataSourceId.Name),
			Path = Ellavan.WSA.HostLibrary.HostGlobals.PathInfoProviderInstance.TraceLogPath,
			Level = Ellavan.Common.Logger.ObjectModel.TraceLevel.Verbose,
			FilesCount = LoggerSettingReader.GetFileCount(LoggerSettingReader.WellKnownDirectoryListener.WrnPrepareData),
			LogSize = LoggerSettingReader.GetFileSizeMB(LoggerSettingReader.WellKnownDirectoryListener.WrnPrepareData),
			HasDefaultSource = false,
			HeaderOptions = new Ellavan.Common.Logger.ObjectModel.HeaderFormatting.HeaderOptions(Ellavan.Common.Logger.ObjectModel.HeaderFormatting.HeaderConditions.TimeOnly, new Ellavan.Common.Logger.ObjectModel.HeaderFormatting.DefaultHeaderMessageProvider())
		};
		Ellavan.Common.Logger.Client.Logger.AddDirectoryListener(prepareDataListenerKey, prepareDataListenerInfo);
		Tracer.BindTraceSourceIdToDirectoryListener(prepareDataListenerKey, prepareDataSourceId);
	}
}
