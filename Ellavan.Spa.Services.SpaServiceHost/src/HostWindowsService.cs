/*
 * Runs the SPA service under the Windows service control manager. The base class receives a
 * factory that builds a ServiceHostProxy on demand. Start work runs on a separate thread that
 * initializes startup state and logging, opens the host management endpoint, then runs the base
 * start, while stop and shutdown close the base host first and the endpoint after. All start,
 * stop, shutdown and error handlers take the same lock, so a stop arriving during a slow start
 * waits until that start finishes.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Threading;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.SpaServiceHost.HostManagement;
using Ellavan.Spa.Services.SpaServiceHost.Services;
using Ellavan.Spa.Core.Services;
using SystemServiceProcessServiceBase = System.ServiceProcess.ServiceBase;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    internal class HostWindowsService : WindowsService
    {
        private readonly object m_SyncRoot = new object();
        private static ILog m_Log;
        private HostManagementCommandProvider m_HostManagementCommandProvider;
        private HostManagementService m_HostManagementService;
        private System.ComponentModel.IContainer components;


        /// <summary>
        /// The base initializer may only call static members, which is why the host factory is
        /// built by a static method from the constructor arguments.
        /// </summary>
        public HostWindowsService(HostManagementCommandProvider hostManagementCommandProvider, ILockPolicy lockPolicy, CancellationTokenSource cancellationTokenSource)
            : base(CreateHostFactory(hostManagementCommandProvider, lockPolicy, cancellationTokenSource.Token), cancellationTokenSource)
        {
            m_HostManagementCommandProvider = hostManagementCommandProvider;
            InitializeComponent();
        }

        #region Protected Methods

        /// <summary>
        /// Handles OnStart call
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void OnStartCore(string[] args)
        {
            // Start work runs on its own thread so this call returns to the service control
            // manager at once instead of blocking for the whole startup.
            new Thread(() => HandleOnStart(args)).Start();
        }

        private void HandleOnStart(string[] args)
        {
            try
            {
                lock (m_SyncRoot)
                {
                    // StartUtils.Init runs before anything else here. GetLog is also first called
                    // in this block, so the static m_Log field is set before SetupHostManagement
                    // uses it directly.
                    StartUtils.Init();
                    GetLog().InfoFormat(GetOnStartMessage());
                    SystemInfoLogger.LogCommonInfo(ProductInfo.Get());
                    SetupHostManagement(m_HostManagementCommandProvider);

                    base.OnStartCore(args);

                    GetLog().Info(GetOnStartOkMessage());
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in the locked block is logged and the service stops itself,
                // since this thread has no caller to report the error to.
                ExceptionHelper.LogException(GetLog(), ex, GetOnStartErrorMessage());
                Stop();
                return;
            }
        }

        /// <summary>
        /// Handles start error
        /// </summary>
        /// <param name="args">Arguments</param>
        /// <param name="ex">Errror</param>
        /// <returns>Flag of error handling</returns>
        protected override bool HandleStartError(string[] args, Exception ex)
        {
            lock (m_SyncRoot)
            {
                ExceptionHelper.LogException(GetLog(), ex, GetOnStartErrorMessage());

                // we don't wont to stop - manager can start service again according restart settings
                return false;
            }
        }

        /// <summary>
        /// Handles OnStop call
        /// </summary>
        protected override void OnStopCore()
        {
            lock (m_SyncRoot)
            {
                GetLog().Info(GetOnStopMessage());

                // The base host is stopped before the host management endpoint is closed, so the
                // endpoint stays open while the host winds down.
                base.OnStopCore();
                ShutdownHostManagement();

                GetLog().Info(GetOnStopOkMessage());
            }
        }

        /// <summary>
        /// Handles stop error
        /// </summary>
        /// <param name="ex">error</param>
        protected override void HandleStopError(Exception ex)
        {
            lock (m_SyncRoot)
            {
                ExceptionHelper.LogException(GetLog(), ex, GetOnStopErrorMessage());
            }
        }

        protected override void OnShutdownCore()
        {
            lock (m_SyncRoot)
            {
                GetLog().Info(GetOnStopMessage());

                // Shutdown follows the same order and log messages as a stop.
                base.OnShutdownCore();
                ShutdownHostManagement();

                GetLog().Info(GetOnStopOkMessage());
            }
        }

        #endregion

        private static string GetOnStartErrorMessage()
        {
            return GetOnStartMessage() + "Errors occured.";
        }

        private static string GetOnStartOkMessage()
        {
            return GetOnStartMessage() + "Completed OK.";
        }

        private static string GetOnStartMessage()
        {
            return "Starting SPA Service...";
        }

        private static string GetOnStopMessage()
        {
            return "Stopping SPA Service...";
        }

        private static string GetOnStopErrorMessage()
        {
            return GetOnStopMessage() + "Errors occured.";
        }

        private static string GetOnStopOkMessage()
        {
            return GetOnStopMessage() + "Completed OK.";
        }


        /// <summary>
        /// Construction of the host is deferred: the adapter holds only a lambda, and CreateHost
        /// runs when the base class asks the creation policy for a host.
        /// </summary>
        private static ICreationPolicy<Ellavan.Spa.Common.Core.IServiceHost> CreateHostFactory(HostManagementCommandProvider hostManagementCommandProvider, ILockPolicy lockPolicy, CancellationToken cancellationToken)
        {
            return new CreationPolicyAdapter<Ellavan.Spa.Common.Core.IServiceHost>(
              () => CreateHost(hostManagementCommandProvider, lockPolicy, cancellationToken)
            );
        }

        /// <summary>
        /// Builds the same proxy as console mode, but with the shared command provider so
        /// force-collect requests reach it. The throttling interval is used both by the event log
        /// factory and by the proxy itself.
        /// </summary>
        private static Ellavan.Spa.Common.Core.IServiceHost CreateHost(HostManagementCommandProvider hostManagementCommandProvider, ILockPolicy lockPolicy, CancellationToken cancellationToken)
        {
            var hostConfigurationManager =
              StartUtils.GetHostConfigurationManager(lockPolicy);

            var errorsIntervalToThrottle = StartUtils.GetErrorsThrotlingInterval();

            var eventLogFactory = StartUtils.GetEventLogFactory(errorsIntervalToThrottle);
            var sitEventLogFactory = StartUtils.GetSitEventLogFactory();

            var pingConfiguration = StartUtils.GetTaskServicePingConfiguration();

            var result = new ServiceHostProxy(
              hostConfigurationManager,
              eventLogFactory, sitEventLogFactory, pingConfiguration,
              hostManagementCommandProvider,
              errorsIntervalToThrottle,
              cancellationToken
            );

            return result;
        }

        private void SetupHostManagement(HostManagementCommandProvider cp)
        {
            try
            {
                var parameters = new HostManagementParams(cp);

                m_HostManagementService = new HostManagementService(parameters);
                // The open is limited to five seconds. If it fails or times out, the field is left
                // null so shutdown skips the close.
                m_HostManagementService.Open(TimeSpan.FromSeconds(5));
            }
            catch (Exception ex)
            {
                // host management is not a key functionality of the service
                // simply ignore the error
                m_Log.Warn(string.Format("Host management setup failed: {0}", ex));
                m_HostManagementService = null;
            }
        }

        private void ShutdownHostManagement()
        {
            try
            {
                // The field is null when setup failed or never ran.
                if (m_HostManagementService == null)
                    return;

                var timeout = TimeSpan.FromSeconds(5);
                m_HostManagementService.Close(timeout);
            }
            catch (Exception ex)
            {
                // it is not a key functionality of the service
                // simply ignore the error
                m_Log.Warn(string.Format("Host management cleanup failed: {0}", ex));
                return;
            }
        }

        private static ILog GetLog()
        {
            // The logger is created on first use and cached in the static field, shared by all
            // instances.
            return m_Log ?? (m_Log = LogManager.GetCurrentClassLogger());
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
        /// Creates the container released by Dispose and sets the service name reported to the
        /// service control manager.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "SPA Service";
        }
    }
}
