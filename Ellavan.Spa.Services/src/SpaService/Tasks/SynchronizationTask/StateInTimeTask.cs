/*
 * Runs one state-in-time synchronization pass for a managed object. It validates and refreshes the
 * configuration, logs it, and takes a copy of the common settings under the configuration lock.
 * When the base class preconditions pass for the provider-enabled flag, it deploys the agent if
 * needed, checks the farm id and makes sure the export folder named by the console configuration
 * exists. Agent communication failures in the farm check or export are logged and reported to the
 * health provider, while other exceptions leave ExecuteCore.
 */
using System;
using System.IO;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;

using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;

using HostConfigurationEx = Ellavan.Spa.Common.Core.Configurations.HostConfigurationManager<Ellavan.Spa.Common.Core.Configurations.HostItemKey, Ellavan.Spa.Core.Configurations.SpaServiceConfiguration>;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using IStateInTimeService = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.IStateInTimeService;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    /// <summary>
    /// Validates and refreshes settings, then prepares the state-in-time export folder when the
    /// provider's preconditions pass.
    /// </summary>
    class StateInTimeTask : SynchronizationTask
    {
        /// <summary>
        /// Supplies SitDataPath, the folder created by the export step.
        /// </summary>
        readonly IConsoleConfiguration consoleConfiguration;

        public StateInTimeTask(IManagedObject managedObject,
            IManagedObjectConfiguration configuration,
            IConsoleConfiguration consoleConfiguration,
            ISharePointServiceProvider serviceProvider,
            IAgentManager agentManager,
            ILicenseManager licenseManager,
            IHealthDataProvider healthDataProvider, HostItemKey hostItemKey, HostConfigurationEx hostConfiguration,
            CancellationToken cancellationToken)
            : base(managedObject, configuration, serviceProvider, agentManager, licenseManager, healthDataProvider, hostItemKey, hostConfiguration, cancellationToken)
        {
            // Only the console configuration is kept here; every other dependency goes to the base
            // task.
            this.consoleConfiguration = consoleConfiguration;
        }

        protected override void ExecuteCore()
        {
            logger.Info("Executing state in time task");

            // Unlike the configuration task, validation runs before the settings are refreshed.
            ValidateConfiguration();

            TryUpdateConfiguration();

            // Logging after the refresh means the logged values are the updated settings, not the
            // ones loaded before this pass.
            ConfigurationLogger.Log(managedObject.DisplayName, configuration, logger);

            // Read while holding the configuration lock; the precondition check uses this object.
            CommonConfiguration commonConfig = Ellavan.Spa.Common.Utils.ExecuteWithLock(configuration
                , () => new CommonConfiguration(configuration.CommonConfiguration));

            // When the preconditions fail, agent deployment, the farm check and the export are all
            // skipped, but the completion message is still logged.
            if (ExecutePreConditions(commonConfig.IsProviderEnabled))
            {
                // Deployment sits outside the try block, so a CommunicationException thrown here
                // is not caught by this method.
                DeployAgentIfNeeded();

                try
                {
                    // The farm check runs before the export, so if it throws, the export folder is
                    // not prepared in this pass.
                    ValidateFarmId();
                    logger.Info("Exporting state in time data");
                    ExportStateInTimeData();
                }
                catch (System.ServiceModel.CommunicationException exc)
                {
                    // The failure goes to the task log first and is then recorded as an unexpected
                    // error for health reporting.
                    ExceptionHelper.LogException(logger, exc, "Agent can not connect to auditcore. Please check SPA Service and Audit Core services are running.");
                    LogUtils.LogUnexpectedError(healthDataProvider, exc);
                }
            }

            logger.Info("State in time task completed");
        }

        private ICreationPolicy<ICreationPolicy<CustomResourceWrapper<IStateInTimeService>>> GetStateInTimeServiceFactory()
        {
            // The `as` cast yields null instead of throwing when the shared factory does not
            // implement this exact nested creation-policy shape.
            return ServiceHelper.GetSharePointServiceProviderFactory(configuration) as ICreationPolicy<ICreationPolicy<CustomResourceWrapper<IStateInTimeService>>>;
        }

        private ICreationPolicy<ICreationPolicy<CustomResourceWrapper<IGroupMembersPagedAsyncLookupService>>> GetGroupMembersPagedLookupFactory()
        {
            return ServiceHelper.GetSharePointServiceProviderFactory(configuration) as ICreationPolicy<ICreationPolicy<CustomResourceWrapper<IGroupMembersPagedAsyncLookupService>>>;
        }

        private void ExportStateInTimeData()
        {
            CreateDirectoryIfNotExist(consoleConfiguration.SitDataPath);
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders and does not fail when
        /// the folder already exists.
        /// </summary>
        private void CreateDirectoryIfNotExist(string path)
        {
            // The existence check skips the create call for folders that are already there.
            if (!Directory.Exists(path))
            {
                DirectoryInfo di = Directory.CreateDirectory(path);
            }
        }

        private string CreateFullPath(string fileName)
        {
            // The suffix is the local time as year, day, month, then hour and minute, joined to
            // the name with an underscore.
            string fullPath = fileName + "_" + DateTime.Now.ToString("yyyy-dd-MM_HH-mm");
            return fullPath;
        }
    }
}
