/*
 * Periodically reloads data classification settings on a background worker and keeps two inner
 * observers, one for core settings and one for user settings, in step with them. The worker runs
 * SettingsReadToken on each tick at the configured read interval. Each tick first reloads the user
 * configuration and core settings, then starts the user settings observer once. New core settings
 * reset the worker's period, and a reloaded user configuration restarts the user settings observer
 * with it. Failures are logged, not rethrown, so later ticks retry.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCore.ConfigurationManager;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DataClassification.Resources;

namespace Ellavan.DataClassification.Core
{
    public class DataClassificationSettingsEventsObserver : IDataClassificationSettingsEventsObserver, IDisposable
    {
        private readonly BackgroundWorker _backgroundWorker;
        private readonly ILogWriter _log;
        private readonly IDataDiscoveryConfigurationReader _configurationReader;
        private readonly IConfigurationSubscription _sitStatusSubscription;
        private readonly DataClassificationUserSettingsEventObserver _userSettingsEventObserver;
        private readonly DataClassificationCoreSettingsReaderEventsObserver _coreSettingReaderEventsObserver;
        /// <summary>
        /// Becomes true only after the user settings observer has started, and guards both that
        /// one-time start and the disposal of that observer.
        /// </summary>
        private bool _isStarted;

        /// <summary>
        /// Configuration
        /// </summary>
        protected DataDiscoveryConfiguration _configuration;

        public DataClassificationSettingsEventsObserver(DataDiscoveryConfiguration configuration,
            Interfaces.IDataClassificationEventsObserver dataClassificationEventsObserver,
            IWorkerController workerController,
            IDataDiscoveryConfigurationReader configurationReader,
            IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> coreSettingsReader,
            IConfigurationSubscription sitStatusSubscription,
            IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes,
            ILogWriter logWriter)
        {
            _configuration = configuration;
            _configurationReader = configurationReader;
            _sitStatusSubscription = sitStatusSubscription;
            // Nothing runs until Start. The constructor only wires up the worker and observers,
            // all of which receive the same starting configuration.
            _backgroundWorker = new BackgroundWorker(SettingsReadToken, configuration.CoreConfiguration.MatchingSettings.DataSettingsReadInterval, workerController);
            _coreSettingReaderEventsObserver = new DataClassificationCoreSettingsReaderEventsObserver(configuration,
                dataClassificationEventsObserver,
                workerController,
                coreSettingsReader,
                logWriter);
            _userSettingsEventObserver = new DataClassificationUserSettingsEventObserver(configuration, dataClassificationEventsObserver, 
                                                                                         configurationReader, 
                                                                                         sitStatusSubscription, 
                                                                                         supportedMonitoringPlanItemTypes,
                                                                                         logWriter);
            _log = logWriter;
        }

        private BackgroundWorker BackgroundWorker => _backgroundWorker;
        private ILogWriter Log => _log;

        public void Start()
        {
            BackgroundWorker.Start();
        }

        public void Dispose()
        {
            // The worker is disposed first so no tick runs while the observers are torn down.
            BackgroundWorker.Dispose();
            _coreSettingReaderEventsObserver.Dispose();
            if (_isStarted)
                _userSettingsEventObserver.Dispose();
        }

        private void SettingsReadToken()
        {
            try
            {
                // ReadRestOfTheSettings catches its own exceptions, so a failed reload still lets
                // ReadSettings attempt the start.
                ReadRestOfTheSettings();
                ReadSettings();
            }
            catch (Exception ex)
            {
                var message = string.Format(EventLog.DataClassificationSettingsReader_ReadSettings__0__1_TException_has_occurred, EventLog.DataClassificationSettingsReader_ReadSettings, EventLog.DataClassificationSettingsReader_ReadSettings_Object_to_be_classified_on_settings_reading_were_not_cleared_, ex);
                Log.TraceError(message);
            }
        }

        private void ReadSettings()
        {
            try
            {
                if (false == _isStarted)
                {
                    // If Start throws Hrx, the flag stays false, the failure is logged and the
                    // next tick tries again. Other exceptions reach the handler in
                    // SettingsReadToken.
                    _userSettingsEventObserver.Start();
                    _isStarted = true;
                }
            }
            catch (Hrx ex)
            {
                Log.TraceError(EventLog.DataClassificationSettingsReader_ReadSettings_DataClassification_download_settings_notification_was_not_configured + ex.Message);
            }
        }

        private void ReadRestOfTheSettings()
        {
            try
            {
                if (IsNeedReadUserSettings())
                {
                    var newConfiguration = _configurationReader.ReadConfiguration();
                    // The freshly read configuration replaces the stored one, and later reads,
                    // such as the interval below, use it.
                    _configuration = newConfiguration;
                    _userSettingsEventObserver.Restart(_configuration);
                }

                if (_coreSettingReaderEventsObserver.TryReadNewSettings())
                {
                    BackgroundWorker.SignalPeriod = _configuration.CoreConfiguration.MatchingSettings.DataSettingsReadInterval;
                }
            }
            catch (Exception ex)
            {
                Log.TraceError(string.Format(EventLog.DataClassificationSettingsReader_SettingsWatcherOnChanegedHandler_An_exception_has_occurred_while_trying_to_download_data_classification_settings, ex));
            }
        }

        private bool IsSqlServerConnectionSettingsExistInUserSettings()
        {
            // Returns true when either SQL Server connection string is empty, checking the auditor
            // connection first and then the data classification one. Only when both are set does
            // it return false, and then no reload happens.
            if (string.IsNullOrEmpty(_configuration.UserConfiguration.EllavanAuditorSettings.Connection.SqlServer))
                return true;
            return string.IsNullOrEmpty(_configuration.UserConfiguration.DataClassificationSettings.Connection.SqlServer);
        }

        /// <summary>
        /// Virtual so a subclass can decide differently when the user configuration must be reread
        /// on a tick.
        /// </summary>
        protected virtual bool IsNeedReadUserSettings()
        {
            return IsSqlServerConnectionSettingsExistInUserSettings();
        }
    }
}
