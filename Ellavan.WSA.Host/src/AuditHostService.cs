/*
 * Hosts the audit service on a worker thread and ties its components together. ThreadImpl loops
 * until a stop is requested, and each pass calls RunApplicationRoot. RunApplicationRoot waits for
 * the self-test to pass and builds the configuration manager. It then checks the certificate and
 * starts the watcher, archive uploader, server monitor, state-in-time managers, DCS shim monitor
 * and message handler. It blocks until a stop request or a failed self-test, then stops and joins
 * them in a fixed order. The fields keep these components so the shutdown half of the method can
 * reach what the startup half created.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.UsageStatistics;
using Ellavan.WSA.HostLibrary;
using SCMLib;
using SCMLib.Agent.Http.Impl;
using SCMLib.ConfigurationManagement;
using SCMLib.ConfServer;
using SCMLib.DcsShim;
using SCMLib.HostImpl;
using SCMLib.HostImpl.AuditArchive;
using SCMLib.ServerAnalysis;
using SCMLib.SSLCertification;
using SCMLib.StateInTime.Library.Common.ConfigurationProvider;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.Library.SnapshotSync;
using SCMLib.StateInTime.ProviderManager;
using SCMLib.StateInTime.SessionProvider;
using SCMLib.StateInTime.StorageAudit;
using SCMLib.StateInTime.StorageManager;
using SCMLib.StaticReports;
using SCMLib.UsageStatistics;
using System.ServiceProcess;
using SCMLib.RiskAssessment;
using Ellavan.WSA.Common;

/// <summary>
/// ThreadImpl is the body run by the ThreadWrapper base, and IsStopRequested from the base is
/// checked between phases and while waiting.
/// </summary>
public sealed class AuditHostService : ThreadWrapper
{
#region Fields
    /// <summary>
    /// WaitSystemIsReady pauses this long between self-test attempts, so a failing check is retried
    /// every 15 seconds until it passes or a stop is requested.
    /// </summary>
    private readonly TimeSpan _waitTimeout = TimeSpan.FromSeconds(15);// Wait until DB is ready. Re-try every 15s.

    private ServiceBase                   _hostService;

    /// <summary>
    /// These fields are assigned again on every pass of the outer loop and are read by the shutdown
    /// sequence of the same pass.
    /// </summary>
    private ServerMonitor                 _serverMonitor;
    private DcsShimMonitor                _dcsShimMonitor;

    private AuditArchiveUploader          _auditArchiveUploader;

    private ConfigurationManager          _configurationManager;
    private MessageHandler                _messageHandler;

    /// <summary>
    /// Can be null; ThreadImpl checks this before scanning for the install switch.
    /// </summary>
    private string[]                      _startParams;
#endregion

#region Construct&destroy

    /// <summary>
    /// Only stores the arguments; nothing is started until the thread body runs.
    /// </summary>
    public AuditHostService(ServiceBase hostService, string[] startParams)
    {
        _hostService = hostService;
        _startParams = startParams;
    }

#endregion


#region Methods

    protected override void ThreadImpl()
    {
        // Tracing is set up before anything else so every later step can log.
        Tracer.Init(25);
        // SEM_FAILCRITICALERRORS is the Windows error mode that reports critical errors to the
        // process instead of showing a dialog, which a service cannot answer.
        ServerHelper.SetErrorMode(ServerHelper.ErrorModes.SEM_FAILCRITICALERRORS);
        //Main service loop during its lifetime
        while( !IsStopRequested)
        {
            // The scan runs on every pass of the loop, not just the first. "/install" is matched
            // case-insensitively, and the break stops after the first match, so the category is
            // set up at most once per pass.
            if (_startParams != null)
            {
                foreach (var param in _startParams)
                {
                    if (string.Equals(param, "/install", StringComparison.OrdinalIgnoreCase))
                    {
                        Ellavan.WSA.Common.PerformanceCounters.SetupCategory();
                        break;
                    }
                }
            }
            // Returns after a stop request, which ends the loop. It also returns after a failed
            // self-test, and the next pass then rebuilds every component from scratch.
            RunApplicationRoot();
            //if stop requested then quit
            if (IsStopRequested)
                break;
        }//while endless loop
        
    }

    /// <summary>
    /// Service application main flow.
    /// Service is initialized here according to global config options.
    /// </summary>
    private void RunApplicationRoot()
    {
        // If a stop arrives while waiting, return before anything is created, so the shutdown code
        // never touches components that were never built.
        WaitSystemIsReady();
        if (IsStopRequested)
            return;
        //initialize service components
        try
        {
            // If construction fails and the self-test now fails too, the method returns quietly
            // and ThreadImpl retries. If the self-test still passes, the exception is rethrown out
            // of the thread.
            var configManager = new ConfigurationManager(
                initWorkers:true,
                configServer: Ellavan.AuditCore.ConfigServerFactory.GetInstance(),
                subscriptionMgr: ConfigSubscriptionsMgrFactory.GetInstance());
            _configurationManager = configManager;

            // Handlers are registered before any component that reads configuration is created.
            _configurationManager.AddCustomSettingsHandler(new WsaConfigurationHandler());
            _configurationManager.AddCustomSettingsHandler(new AgentFineTuningHandler());
            _configurationManager.AddCustomSettingsHandler(new AuditedSitPlacesHandler());
            _configurationManager.AddCustomSettingsHandler(new WsaSitReportingHandler());
            _configurationManager.AddCustomSettingsHandler(new WsaSoftwareProviderHandler());
        }
        catch (Exception exc)
        {
            Tracer.TraceFormatInfo("Failed to read global config from CS: {0}",
                exc);

            if (!CheckSCMRequiredServices())
                return;

            throw;
        }
        Tracer.TraceFormatInfo("Successfully initialized parameters from CS or from calm down period");

        // A custom certificate is checked when the global config marks one as set; otherwise the
        // default WSA certificate is checked. Exceptions from either check are not caught here.
        var collectorConfig = CollectorConfigLoader.ReadWsaGlobalConfigFromCs();
        if (collectorConfig.CustomCertificateInfo.Setted)
        {
            CertificationHelper.CheckCustomCertificate(collectorConfig.CustomCertificateInfo);
        }
        else
        {
            CertificationHelper.CheckWSACertificate();
        }
        Tracer.TraceFormatInfo("Successfully checked certificate");

        Tracer.TraceFormatInfo("Running watcher thread");
        // The watcher is only started if it is not already alive.
        var ws = new Watcher();
        if (!ws.IsAlive)
        {
            ws.Start();
            Tracer.TraceFormatInfo(
                string.Format("Watcher thread started. Thread Id: {0}", ws.ThreadId)
            );
        }

        // The path provider is installed before Globals.ShortTermDir is read below.
        Globals.SetPathInfoProvider(HostGlobals.PathInfoProviderInstance);
        // Leftover temporary files under the short-term directory are removed on each start, and a
        // failure is only logged.
        RemoveTemporaryDirectory(Globals.ShortTermDir);
        Tracer.TraceFormatInfo("Removed temporary directories");

        //init archive 
        _auditArchiveUploader = new AuditArchiveUploader();
        // The returned seconds-to-midnight value is used only for logging here.
        int backupSecondsToMidnight = _auditArchiveUploader.Start();
        Tracer.TraceFormatInfo($"Archive upload thread started, seconds to midnight: {backupSecondsToMidnight}");

        var usageStatistic = new UsageStatisticUpdater(new UsageStatisticSender(), _configurationManager,  Funcs.GetSCMLibDirectory(), HostServices.GetWSABackupDir(Globals.ShortTermDir));

        // The server monitor's HealthLogger is handed to several components created below, so the
        // monitor must be built first.
        _serverMonitor = new ServerMonitor(Ellavan.AuditCore.ConfigServerFactory.GetInstance(), _configurationManager, _auditArchiveUploader, usageStatistic);

        var traceLogger = new SourceIdTraceLogger("EllavanStateInTimeManager");

        // The proxy starts empty; its HealthLogger is attached only after the server monitor has
        // been started.
        var sshHealthLoggerProxy = new HealthLoggerProxy();
        var sshTracerAdapter = new SmartHealthLoggerTracer(traceLogger);
        var sshAdapter = new SmartHealthLoggerToHealthLoggerAdapter(sshHealthLoggerProxy);
        var logger = new SmartHealthLoggerCompositor(sshTracerAdapter, sshAdapter);


        Tracer.TraceFormatInfo("Initializing State In Time Manager");
        var bulkStateManagerProvider = new BulkStateManagerProvider(traceLogger);


        var riskAssessmentManagerLogger = new SourceIdTraceLogger("RiskAssessmentManager");
        var riskAssessmentManager = new RiskAssessmentManager(_configurationManager, _serverMonitor.HealthLogger, riskAssessmentManagerLogger);

        // Layers lazy caching over a wrapper that logs configuration changes, over the
        // configuration manager. It is disposed right after the provider manager stops.
        var configProvider = new LazyCachingConfigurationProvider(
            new LoggingChangesConfigurationProviderWrapper(
                new ConfigManagerConfigurationProvider(_configurationManager),
                traceLogger));

        // The two SessionProviderFactory methods are passed as delegates, not called here.
        var stateInTimeManager = new StateInTimeProviderManager(
                _configurationManager,
                configProvider,
                bulkStateManagerProvider,
                _serverMonitor.HealthLogger,
                _serverMonitor.SmartHealthLogger,
                traceLogger,
                SessionProviderFactory.GetLocalAuditedSystemSitSessionsProvider,
                SessionProviderFactory.GetRemoteAuditedSystemSitSessionsProvider,
                riskAssessmentManager,
                usageStatistic);


        stateInTimeManager.Start();
        Tracer.TraceFormatInfo($"State In Time Manager thread started, thread Id: {stateInTimeManager.ThreadId}");

        Tracer.TraceFormatInfo("Starting Server Monitor thread");
        // The consumer is set before Start, so sessions go to the state-in-time manager from the
        // monitor's first run.
        _serverMonitor.ServerSessionConsumer = stateInTimeManager;
        _serverMonitor.Start();
        // Publishes a plan manager bound to this monitor through the HostServices singleton.
        HostServices.Instance.AgentPlanManager = new AgentPlanManager(_serverMonitor);
        Tracer.TraceFormatInfo($"Server Monitor thread started, thrad Id: {_serverMonitor.ThreadId}");
        sshHealthLoggerProxy.HealthLogger = _serverMonitor.HealthLogger;

        Tracer.TraceFormatInfo("Starting DCS Shim Monitor thread");
        _dcsShimMonitor = new DcsShimMonitor(_serverMonitor);
        _dcsShimMonitor.Start();
        Tracer.TraceFormatInfo($"DCS Shim Monitor thread started. Thread Id: {_dcsShimMonitor.ThreadId}");

        Tracer.TraceFormatInfo("Starting Message Handler thread");
        // The worker thread count comes from the global collector config read earlier.
        _messageHandler = new MessageHandler(9011, collectorConfig.HostHttpThreadCount, _serverMonitor.RemoteAgentStates, true);
        _messageHandler.Start();
        Tracer.TraceFormatInfo($"Message Handler thread started. Thread ID: {_messageHandler.ThreadId}");

        //---------------
        // State in Time Manager
        //---------------
        Tracer.TraceFormatInfo("Initializing State In Time Storage Manager");

        var stateInTimeProviderManagerLogger = new SourceIdTraceLogger("EllavanStateInTimeStorageManager");
        // A second provider over the same manager, without the change-logging wrapper, owned by
        // the storage manager and disposed after it stops.
        var auditConfigProvider = new LazyCachingConfigurationProvider(
            new ConfigManagerConfigurationProvider(_configurationManager));
        var stateInTimeAudit = new StateInTimeManager(
            stateInTimeManager,
            auditConfigProvider,
            bulkStateManagerProvider,
            ConfigServerFactory.GetInstance(),
            _serverMonitor.HealthLogger,
            stateInTimeProviderManagerLogger,
            SessionProviderFactory.GetRemoteAuditedSystemSitSessionsProvider);

        // Start runs on its own background thread so a slow start does not block this one. A
        // failure is traced and ends that thread, and IsBackground keeps it from holding the
        // process open.
        var stateInTimeThread = new System.Threading.Thread(() =>
        {
            try
            {
                stateInTimeAudit.Start();
            }
            catch (Exception exc)
            {
                var errMsg = $"Failed to start State In Time Audit Time Manager: {exc}.";
                Trace.TraceError(errMsg);
                return;
            }
        })
        { IsBackground = true };
        stateInTimeThread.Start();

        // All three events trigger the same display refresh on the storage manager.
        stateInTimeManager.ZeroSessionUpdatedOnDatabase += (sender, args) => stateInTimeAudit.UpdateDisplayState();
        stateInTimeManager.SessionUploadedToRemoteStorage += (sender, args) => stateInTimeAudit.UpdateDisplayState();
        stateInTimeManager.SessionRemovedFromRemoteStorage += (sender, args) => stateInTimeAudit.UpdateDisplayState();

        // --------------
        //	end of State In Time Manager
        // --------------
        Tracer.TraceFormatInfo($"State In Time Storage Manager thread started. Thread Id: {stateInTimeThread.ManagedThreadId}");

        //block until stop called (times to 3s). Important to block here!
        while (!IsStopRequested)
        {
            // Join current thread until stop is requested
            if (!CheckSCMRequiredServices())
                break;
            // A thread joining itself never finishes, so this simply waits 3000 ms. The self-test
            // is re-run each time round, and a failure breaks out into shutdown.
            System.Threading.Thread.CurrentThread.Join(3000);
            //if stop requested then quit
            if (IsStopRequested)
            {
                break;
            }
        }

        // Shutdown starts with the state-in-time managers, then the message handler, DCS shim
        // monitor, server monitor, archive uploader and watcher. Each config provider is disposed
        // after the component that uses it.
        Tracer.TraceFormatInfo("Stopping State In Time Manager");
        stateInTimeManager.Stop();
        configProvider.Dispose();

        Tracer.TraceFormatInfo("Stopping State In Time Storage Manager");
        stateInTimeAudit.Stop();
        auditConfigProvider.Dispose();

        Tracer.TraceFormatInfo("Stopping Message Handler");
        _messageHandler.Stop();

        //stop dcs shim monitor wia SCM thread wrapper using method
        Tracer.TraceFormatInfo("Stopping DCS Shim Monitor");
        _dcsShimMonitor.Stop();

        //stop server monitor via SCM thread wrapper using method
        Tracer.TraceFormatInfo("Stopping Server Monitor");
        _serverMonitor.Stop();

        Tracer.TraceFormatInfo("Stopping Archive Upload");
        _auditArchiveUploader.Stop();

        // cleanup and wait for all threads to finish
        Tracer.TraceFormatInfo("Stopping Watcher");
        // Each Join below waits up to 3000 ms, and the result is only logged. Dispose is called
        // whether or not the thread finished.
        if (ws.IsAlive)
            ws.Stop();
        //wait while message handler thread finishes
        if (_messageHandler.Join(3000))
        {
            Tracer.TraceFormatInfo("HTTP Message Handler Thread is stopped gracefully.");
        }
        else
        {
            Tracer.TraceFormatInfo("Failed to gracefully shutdown HTTP Message Handler Thread.");
        }

        _messageHandler.Dispose();

        // wait for DCS Shim Monitor
        if (_dcsShimMonitor.Join(3000))
        {
            Tracer.TraceFormatInfo("DCS Shim Monitor Thread is stopped gracefully.");
        }
        else
        {
            Tracer.TraceFormatInfo("Failed to gracefully shutdown DCS Shim Monitor Thread.");
        }

        //wait for server monitor
        if (_serverMonitor.Join(3000))
        {
            Tracer.TraceFormatInfo("Server Monitor Thread is stopped gracefully.");
        }
        else
        {
            Tracer.TraceFormatInfo("Failed to gracefully shutdown Server Monitor Thread.");
        }

        _serverMonitor.Dispose();


        //wait for archive uploader
        if (_auditArchiveUploader.Join(3000))
        {
            Tracer.TraceFormatInfo("Archive Upload Thread is stopped gracefully.");
        }
        else
        {
            Tracer.TraceFormatInfo("Failed to gracefully shutdown Archive Upload Thread.");
        }

        _auditArchiveUploader.Dispose();


        //wait while watcher finishes
        if (ws.Join(3000))
        {
            Tracer.TraceFormatInfo("SCM Watcher Thread is stopped gracefully.");
        }
        else
        {
            Tracer.TraceFormatInfo("Failed to gracefully shutdown SCM Watcher Thread.");
        }
        //de-init config manager
        _configurationManager.Dispose();
    }


    /// <summary>
    /// Wait database is ready.
    /// </summary>
    private void WaitSystemIsReady()
    {
        // Returns at once if the self-test passes on the first try.
        while (!IsStopRequested && !CheckSCMRequiredServices())
        {
            Thread.CurrentThread.Join(_waitTimeout);
        }
    }

    /// <summary>
    /// Check all required services are started.
    /// </summary>
    /// <returns>True if all required services are started, otherwise false</returns>
    private bool CheckSCMRequiredServices()
    {
        // Any exception from CheckNaRoot counts as a failure, and only its message is logged.
        // Callers use false to wait, to retry, or to leave the blocking loop.
        try
        {
            //perform self tests
            CollectorConfigLoader.CheckNaRoot();

            //all tests passed
            return true;
        }
        //self-test failed
        catch (Exception exc)
        {
            Tracer.TraceFormatInfo("Failed to finish self-test: {0}", exc.Message);
        }

        return false;
    }

    /// <summary>
    /// Removes temporary directories.
    /// </summary>
    /// <param name="i_directory"></param>
    private void RemoveTemporaryDirectory(string i_directory)
    {
        // The directory is deleted recursively if it exists. Errors are logged and swallowed so
        // startup continues.
        string tempDir = HostServices.GetTempDir(i_directory);
        try
        {
            if (System.IO.Directory.Exists(tempDir))
                System.IO.Directory.Delete(tempDir, true);
        }
        catch (Exception e)
        {
            Tracer.TraceFormatInfo("Failed to clean directory '{0}': {1}", tempDir, e);
        }
    }

#endregion
}
