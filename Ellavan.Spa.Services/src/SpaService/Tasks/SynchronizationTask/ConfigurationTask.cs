/*
 * Runs one configuration pass for a managed object. It refreshes and logs the configuration, reads
 * the common settings under the configuration's lock and updates the event exclude filter. Agent
 * deployment, the farm id check and synchronization run only when ExecutePreConditions accepts the
 * provider-enabled flag. A CommunicationException from the farm id check or from synchronization
 * is logged and reported to health data, not propagated. ValidateConfiguration runs in both
 * branches.
 */
using System;

using Ellavan.Spa.Common;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

using HostConfigurationEx = Ellavan.Spa.Common.Core.Configurations.HostConfigurationManager<Ellavan.Spa.Common.Core.Configurations.HostItemKey, Ellavan.Spa.Core.Configurations.SpaServiceConfiguration>;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    class ConfigurationTask : SynchronizationTask
    {
        private readonly IConfigurationSynchronizer configurationSynchronizer;

        public ConfigurationTask(
            IManagedObject managedObject,
            IManagedObjectConfiguration configuration,
             ISharePointServiceProvider serviceProvider,
             IAgentManager agentManager,
             ILicenseManager licenseManager,
             IConfigurationSynchronizer configurationSynchronizer,
             IHealthDataProvider healthDataProvider, HostItemKey hostItemKey, HostConfigurationEx hostConfiguration,
             CancellationToken cancellationToken)
            : base(managedObject, configuration, serviceProvider, agentManager, licenseManager, healthDataProvider, hostItemKey, hostConfiguration, cancellationToken)
        {
            this.configurationSynchronizer = configurationSynchronizer;
        }

        protected override void ExecuteCore()
        {
            logger.Info("Starting configuration task");

            TryUpdateConfiguration();

            ConfigurationLogger.Log(managedObject.DisplayName, configuration, logger);

            // The CommonConfiguration is built while holding the configuration's lock, so
            // IsProviderEnabled below is read from this object and not from the shared
            // configuration.
            CommonConfiguration commonConfig = Ellavan.Spa.Common.Utils.ExecuteWithLock(configuration
                , () => new CommonConfiguration(configuration.CommonConfiguration));

            UpdateEventExcludeFilter();

            if (ExecutePreConditions(commonConfig.IsProviderEnabled))
            {
                DeployAgentIfNeeded();

                // This catch also receives CommunicationException from Synchronize, because
                // LogAndThrow rethrows that type.
                try
                {
                    ValidateFarmId();
                    SyncWithRetry();
                }
                catch (System.ServiceModel.CommunicationException exc)
                {
                    ExceptionHelper.LogException(logger, exc, "Agent can not connect to auditcore. Please check SPA Service and Audit Core services are running.");
                    LogUtils.LogUnexpectedError(healthDataProvider, exc);
                }
            }

            ValidateConfiguration();

            logger.Info("Configuration task completed");
        }

        private void SyncWithRetry()
        {
            // Errors raised by Synchronize are handed to LogAndThrow.
            ActionHelper.ExecuteNoThrowAction(
                () => { configurationSynchronizer.Synchronize(); },
                exc => { LogAndThrow(exc); },
                ExceptionHelper.OperationCanceledExceptionType);
        }

        /// <summary>
        /// Every error is logged. A CommunicationException is rethrown so ExecuteCore can report
        /// the connection problem. Any other error is recorded as an unexpected-error health event
        /// and is not rethrown here.
        /// </summary>
        private void LogAndThrow(Exception exc)
        {
            ExceptionHelper.LogException(logger, exc, "Unexpected error");
            if (exc is System.ServiceModel.CommunicationException)
            {
                throw exc;
            }
            Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(healthDataProvider, EventsHelper.GetUnexpectedError(exc.Message));
        }
    }
}
