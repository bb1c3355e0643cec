/*
 * Hosts six WCF services and a background task manager for one service instance, and opens and
 * closes them as a unit. The constructor holds a static lock while it does three things: it adds a
 * process-wide server certificate callback, puts a HostParameters bundle into the static
 * ParametersHolder dictionary, and builds the six CustomServiceHost instances while that entry
 * exists, removing the entry afterwards. Open starts the hosts and then the task manager, and logs
 * a start event. Close shuts everything down, stops the task manager with the caller's timeout,
 * and logs a stop event. Dispose calls Close with a zero timeout, and only does so after a
 * complete Open.
 */
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using LogUtils = Ellavan.Spa.Core.Logging.LogUtils;
using Ellavan.Spa.Services.SpaService.Properties;
using Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager;
using System;
using System.Globalization;
using System.Net;
using System.ServiceModel.Description;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager;
using Ellavan.Spa.Sit.CollectUsageStatistics;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using IBackgroundTaskManager = Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager.IBackgroundTaskManager;

namespace Ellavan.Spa.Services.SpaService
{
    internal sealed class SpaInstanceHost : IServiceHost, IDisposable
    {
        /// <summary>
        /// Static, so the constructors of all instances are serialized. This keeps one constructor
        /// from overwriting or removing the shared ParametersHolder entry while another constructor
        /// is still building its hosts.
        /// </summary>
        private static readonly object SyncRoot = new object();

        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all instances; the certificate callback writes its warnings here, created with
        /// a 24-hour period.
        /// </summary>
        private static readonly PeriodicalLogger PeriodicalLogger = new PeriodicalLogger(Log, TimeSpan.FromHours(24));

        private readonly ServiceHost _managementService;
        private readonly ServiceHost _configurationService;
        private readonly ServiceHost _taskService;
        private readonly ServiceHost _healthService;
        private readonly ServiceHost _stateInTimeService;
        private readonly ServiceHost _statisticsCollectorService;
        private readonly IBackgroundTaskManager _backgroundTaskManager;
        private readonly IDataSetWriter<LogEventInfo> _dataSetWriter;
        /// <summary>
        /// Becomes true only when every step of Open has finished, and false again in Close.
        /// Dispose reads it to decide whether a Close is needed.
        /// </summary>
        private bool _isOpened;
        private readonly string _itemValue;
        private readonly SitInstanceManager _sitInstanceManager;

        public SpaInstanceHost(IManagedObjectConfiguration configuration, ICreationPolicy<IEventProcessor<Event>> eventProcessorPolicy, IBackgroundTaskManager backgroundTaskManager, ICreationPolicy<IHealthDataProvider> healthProviderPolicy, ICreationPolicy<IConsoleConfiguration> consoleConfigurationPolicy, IDataSetWriter<LogEventInfo> logEventWriter, string itemValue, SitInstanceManager sitInstanceManager, IContextCreationPolicy<IStatisticsCollector, Guid> statisticsCollectorPolicy)
        {
            lock (SyncRoot)
            {
                // ServicePointManager is process-wide, so each constructor call adds this callback
                // for every outgoing HTTPS request in the process, not just for this host.
                SetServerCertificateValidation();

                IManagedObjectConfiguration managedObjectConfiguration = configuration;

                _backgroundTaskManager = backgroundTaskManager;
                _dataSetWriter = logEventWriter;
                _itemValue = itemValue;
                _sitInstanceManager = sitInstanceManager;
                _isOpened = false;

                HostParameters parameters = new HostParameters(managedObjectConfiguration, eventProcessorPolicy, _backgroundTaskManager, healthProviderPolicy, consoleConfigurationPolicy, sitInstanceManager, statisticsCollectorPolicy);
                // The key is the host type, not each service type, so this one entry serves all
                // six hosts. The entry is removed in the finally below, which means it exists only
                // while the six constructors run.
                ParametersHolder.Register(typeof(CustomServiceHost<ParametersHolder>), parameters);
                try
                {
                    _managementService = new CustomServiceHost<ParametersHolder>(typeof(ManagementService));
                    _configurationService = new CustomServiceHost<ParametersHolder>(typeof(ConfigurationService));
                    _taskService = new CustomServiceHost<ParametersHolder>(typeof(TaskService));
                    _healthService = new CustomServiceHost<ParametersHolder>(typeof(HealthService));
                    _stateInTimeService = new CustomServiceHost<ParametersHolder>(typeof(StateInTimeService));
                    _statisticsCollectorService = new CustomServiceHost<ParametersHolder>(typeof(StatisticsCollectorService));
                }
                finally
                {
                    // Runs even when a host constructor throws, so one instance's parameters never
                    // remain for the next construction.
                    ParametersHolder.Dispose(typeof(CustomServiceHost<ParametersHolder>));
                }
            }
        }

        /// <summary>
        /// If any Open or Start throws, _isOpened stays false, and Dispose will then not close the
        /// hosts that did open.
        /// </summary>
        public void Open()
        {
            Log.Info(@"Starting service host...");

            _managementService.Open();
            _configurationService.Open();
            _taskService.Open();
            _healthService.Open();
            _stateInTimeService.Open();
            _statisticsCollectorService.Open();
            _backgroundTaskManager.Start();

            LogUtils.LogEvent(_dataSetWriter, EventsHelper.GetStartServiceEvent(ItemValue));
            _isOpened = true;
        }

        /// <summary>
        /// The timeout is passed only to the background task manager; the hosts use their
        /// parameterless Close. The statistics collector host closes before the state-in-time host,
        /// which is the reverse of their order in Open. The SitInstanceManager is disposed before
        /// the task manager stops.
        /// </summary>
        public void Close(TimeSpan timeout)
        {
            Log.Info(@"Stopping service host...");
            _managementService.Close();
            Log.Trace(@"Management service closed.");
            _configurationService.Close();
            Log.Trace(@"Configuration service closed.");
            _taskService.Close();
            Log.Trace(@"Task service closed.");
            _healthService.Close();
            Log.Trace(@"Health service closed.");
            _statisticsCollectorService.Close();
            Log.Trace(@"Statistics collector service closed.");
            _stateInTimeService.Close();
            Log.Trace(@"State-In-Time service closed.");
            _sitInstanceManager.Dispose();

            _backgroundTaskManager.Stop(timeout);
            _isOpened = false;
            LogUtils.LogEvent(_dataSetWriter, EventsHelper.GetStopServiceEvent(ItemValue));
        }

        private string ItemValue
        {
            get { return _itemValue; }
        }

        /// <summary>
        /// new TimeSpan() is zero, so a Dispose after Open gives the task manager no wait time when
        /// it stops.
        /// </summary>
        public void Dispose()
        {
            if (_isOpened)
            {
                this.Close(new TimeSpan());
            }
        }

        private static void SetServerCertificateValidation()
        {
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
        }

        /// <summary>
        /// Only the first matching flag in the order chain errors, certificate missing, name
        /// mismatch produces a warning. For example, chain errors plus a name mismatch log one
        /// warning per chain status and nothing about the name, and the method returns false. It
        /// returns true only when there are no errors at all.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                foreach (var status in chain.ChainStatus)
                {
                    PeriodicalLogger.WriteWarning(string.Format(CultureInfo.InvariantCulture, @"Certifiacte [{0}] could not be validated: [{1}]: {2}", certificate.Subject, status.Status, status.StatusInformation));
                }
            }
            else if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                PeriodicalLogger.WriteWarning(Resources.SSLCertrificateNoAvailableMessage);
            }
            else if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                PeriodicalLogger.WriteWarning(Resources.SSLCertrificateNameMismatchMessage);
            }

            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Static lookup from a type to HostParameters. Register and Dispose are called only inside
        /// the owning constructor's lock.
        /// </summary>
        private sealed class ParametersHolder : IServiceParametersProvider
        {
            private static readonly IDictionary<Type, HostParameters> Parameters = new Dictionary<Type, HostParameters>();
            public HostParameters GetParameters(Type serviceType)
            {
                HostParameters parameters;
                // A missing key gives null instead of an exception.
                if (!Parameters.TryGetValue(serviceType, out parameters))
                {
                    return null;
                }

                return parameters;
            }

            public static void Register(Type serviceType, HostParameters parameters)
            {
                // A second registration for the same type replaces the first.
                if (Parameters.ContainsKey(serviceType))
                {
                    Parameters[serviceType] = parameters;
                }
                else
                {
                    Parameters.Add(serviceType, parameters);
                }
            }

            public static bool Dispose(Type serviceType)
            {
                // Returns false when nothing was registered for the type.
                return Parameters.Remove(serviceType);
            }
        }
    }
}
